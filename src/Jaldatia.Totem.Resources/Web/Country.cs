/*
 * Upper-case country names held as string constants.
 */
namespace Jaldatia.Totem.Resources.Web
{
    public struct Country
    {
        public const string Chile = "CHILE";
        public const string Peru = "PERU";
        public const string Paraguay = "PARAGUAY";
    }
}
