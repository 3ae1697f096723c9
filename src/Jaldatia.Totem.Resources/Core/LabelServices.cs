namespace Jaldatia.Totem.Resources.Core
{
    /// <summary>
    /// Each route is appended to UrlServices. Routes ending in "/" take an id, e.g. soporte/ plus
    /// 12 gives soporte/12.
    /// </summary>
    public struct LabelServices
    {
        // Rutas de la API de servicios, se concatenan a UrlServices
        public const string Configuracion = "configuracion/";
        public const string Categorias = "categorias/";
        public const string Productos = "productos/";
        public const string Extras = "extras/";
        public const string MediosPago = "mediospago/";
        public const string Transaction = "transaccion";
        public const string Cierre = "cierre/";
        public const string Ventas = "ventas/";
        public const string Soporte = "soporte/";
    }
}
