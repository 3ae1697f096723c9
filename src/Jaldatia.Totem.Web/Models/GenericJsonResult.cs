/*
 * Carries a JSON reply's success flag, transaction-validity flag, error text, message and any
 * payload; the constructor sets all five, and each stays settable afterwards.
 */
namespace Jaldatia.Totem.Web.Models
{
    public class GenericJsonResult
    {
        public GenericJsonResult(bool ok, bool isTransValid, string errorMessage, string message, object data)
        {
            Ok = ok;
            IsTransValid = isTransValid;
            ErrorMessage = errorMessage;
            Message = message;
            Data = data;
        }

        public bool Ok { get; set; }
        public bool IsTransValid { get; set; }
        public string ErrorMessage { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
