/*
 * Currency symbols held as string constants, one per named currency.
 */
namespace Jaldatia.Totem.Resources.Web
{
    public struct Moneda
    {
        public const string SimboloPesoDolar = "$";
        public const string SimboloPesoPeruano = "S/";
        public const string SimboloPesoParaguayo = "Gs";
    }
}
