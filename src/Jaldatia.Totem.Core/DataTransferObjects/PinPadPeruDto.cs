/*
 * Result of a Peru pin-pad run, returned by both IVisaNet.RunPinPad and IProcesosMC.RunVerifone
 * and printed through IPrinter.PrintVoucherPeru.
 */
namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class PinPadPeruDto
    {
        public string Response { get; set; }
        public string Estado { get; set; }
        public string NumeroTarjeta { get; set; }
        public string IdAutorizacion { get; set; }
        public string IdOperacion { get; set; }
        public string IdTransaccion { get; set; }
        public string IdPurchase { get; set; }
        public string FechaAutorizacion { get; set; }
        /// <summary>
        /// The amount is a string here, unlike PinPadChileDto.monto, which is an int.
        /// </summary>
        public string Importe { get; set; }
        public string CodigoComercio { get; set; }
        public string Mensaje { get; set; }
        public string TecnologiaTarjeta { get; set; }
        public string Adquiriente { get; set; }
        public string Ter { get; set; }
        public string Status { get; set; }
    }
}
