/*
 * Three ints, Factura, Cuotas and Plan, mirroring FirstRequestDto's fields.
 */
namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class VentaDto
    {
        public int Factura { get; set; }
        public int Cuotas { get; set; }
        public int Plan { get; set; }
    }
}
