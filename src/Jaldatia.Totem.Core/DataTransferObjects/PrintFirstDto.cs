/*
 * Bundles cart lines, voucher settings, currency, country and the Chile pin-pad result with a
 * ticket image held as a System.Drawing.Image, not a string as in PrintTicketsDto.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class PrintFirstDto
    {
        public IList<CartDto> cartDto { get; set; }
        public string tipoVoucher { get; set; }
        public string codigoValidacion { get; set; }
        public string moneda { get; set; }
        public string country { get; set; }
        public Image ticketImageFirst { get; set; }
        public PinPadChileDto pinPadResponse { get; set; }
    }
}
