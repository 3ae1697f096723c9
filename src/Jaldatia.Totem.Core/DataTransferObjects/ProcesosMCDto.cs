/*
 * Response fields kept as strings, including print_data and an ErrorLog; IProcesosMC.RunVerifone
 * returns PinPadPeruDto rather than this type.
 */
namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class ProcesosMCDto
    {
        public string response_code { get; set; }
        public string message { get; set; }
        public string approval_code { get; set; }
        public string amount { get; set; }
        public string print_data { get; set; }
        public string ErrorLog { get; set; }

    }
}
