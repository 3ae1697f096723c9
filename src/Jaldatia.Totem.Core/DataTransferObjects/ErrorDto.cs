/*
 * Error body with status code, error and message, all kept as strings.
 */
namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class PosErrorResponse
    {
        public string statusCode { get; set; }
        public string error { get; set; }
        public string message { get; set; }
    }
}
