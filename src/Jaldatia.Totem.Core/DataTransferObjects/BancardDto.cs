/*
 * Holds the result of a Paraguay pin-pad run, which IBancard.RunPinPad returns, and two small
 * request shapes.
 */
namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class PinPadParaguayDto
    {
        public string codigoAutorizacion { get; set; }
        public string nroBoleta { get; set; }
        public string codigocomercio { get; set; }
        public string nombreTarjeta { get; set; }
        public string pan { get; set; }
        public string mensajeDisplay { get; set; }
        public string nombreCliente { get; set; }
        public string issuerId { get; set; }
        /// <summary>
        /// Error text travels in the same object as the authorization fields; SalesDto, DataVisor
        /// and several other types carry an ErrorLog of the same name.
        /// </summary>
        public string ErrorLog { get; set; }
    }

    /// <summary>
    /// Carries the same three integers as VentaDto under different names: facturaNro, cuotas and
    /// plan against Factura, Cuotas and Plan.
    /// </summary>
    public class FirstRequestDto
    {
        public int facturaNro { get; set; }
        public int cuotas { get; set; }
        public int plan { get; set; }
    }

    public class SecondRequestDto
    {
        /// <summary>
        /// bin and nsu are strings while monto is an int.
        /// </summary>
        public string bin { get; set; }
        public string nsu { get; set; }
        public int monto { get; set; }
    }
}
