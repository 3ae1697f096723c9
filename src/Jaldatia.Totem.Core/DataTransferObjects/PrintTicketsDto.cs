/*
 * Inputs for printing tickets after a sale: the Chile pin-pad result, the stored transaction with
 * its product rows, a ticket image as a string, a cash flag, voucher settings, currency, token and
 * country.
 */
namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class PrintTicketsDto
    {
        public PinPadChileDto pinPadResponse { get; set; }
        public TransaccionesResponseDto transaccionesResponse { get; set; }
        public string ticketImage { get; set; }
        public bool isCash { get; set; }
        public string codigoValidacion { get; set; }
        public string tipoVoucher { get; set; }
        public string moneda { get; set; }
        public string token { get; set; }
        public string country { get; set; }
    }
}
