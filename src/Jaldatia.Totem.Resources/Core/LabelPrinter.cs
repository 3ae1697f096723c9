namespace Jaldatia.Totem.Resources.Core
{
    /// <summary>
    /// Tipos de voucher and Códigos de validación reuse "1" and "2". Compare each value only
    /// against its own setting.
    /// </summary>
    public struct LabelPrinter
    {
        // Tipos de impresora
        public const string Epson1 = "EPSON1";
        public const string Star = "STAR";

        // Tipos de voucher
        public const string TicketPorProducto = "1";
        public const string TicketGeneral = "2";

        // Códigos de validación
        public const string CodigoBarras = "1";
        public const string CodigoQR = "2";
    }
}
