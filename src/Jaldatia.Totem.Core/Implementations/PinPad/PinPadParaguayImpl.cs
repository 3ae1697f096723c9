/*
 * Performs a card sale through two JSON POSTs to endpoints read from app settings, using one
 * shared WebClient. The first sends the invoice number with zero cuotas and plan, and its reply
 * supplies bin and nsu. The second sends the amount with those values, and its reply is returned
 * as the result. HTTP errors become a DTO whose ErrorLog holds the server's message or a fallback
 * text.
 */
using Newtonsoft.Json;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Interfaces.PinPad;
using System.Configuration;
using System.IO;
using System.Net;

namespace Jaldatia.Totem.Core.Implementations.PinPad
{
    public class PinPadParaguayImpl : IBancard
    {
        internal readonly WebClient _client;
        internal string urlVentaParaguay = ConfigurationManager.AppSettings["UrlVentaParaguay"];
        internal string urlDescuentoParaguay = ConfigurationManager.AppSettings["UrlDescuentoParaguay"];
        internal string urlEcoParaguay = ConfigurationManager.AppSettings["UrlEcoParaguay"];

        public PinPadParaguayImpl()
        {
            _client = new WebClient();
        }

        public PinPadParaguayDto RunPinPad(int monto,int facturaNo)
        {
          
            try
            {
                //-- Primera conexión POS Paraguay
                var jsonRequest = new FirstRequestDto();
                jsonRequest.facturaNro = facturaNo;
                jsonRequest.cuotas = 0;
                jsonRequest.plan = 0;

                _client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var jsonString = JsonConvert.SerializeObject(jsonRequest);

                // UploadString throws WebException on a failed connection or a non-success status,
                // which skips straight to the catch.
                var response = _client.UploadString(urlVentaParaguay, jsonString);

                //-- Segunda conexión POS Paraguay
                var responseFirstRequest = JsonConvert.DeserializeObject<SecondRequestDto>(response);
                var jsonVenta = new SecondRequestDto()
                {
                    monto = monto,
                    bin = responseFirstRequest.bin,
                    nsu = responseFirstRequest.nsu
                };

                _client.Headers[HttpRequestHeader.ContentType] = "application/json";
                jsonString = JsonConvert.SerializeObject(jsonVenta);

                var secondResponse = _client.UploadString(urlDescuentoParaguay, jsonString);
                return JsonConvert.DeserializeObject<PinPadParaguayDto>(secondResponse);

            }
            catch (WebException exc)
            {
                // Only WebException is caught; a reply that fails to deserialize propagates to the
                // caller.
                var posResponse = new PinPadParaguayDto();
                var message = "";
                // Response is null when no HTTP reply arrived, for example on a refused
                // connection, and that case takes the fallback message.
                var stream = exc.Response?.GetResponseStream();
                if (stream != null)
                {
                    using (var sReader = new StreamReader(stream))
                    {
                        message = sReader.ReadToEnd();
                    }
                    // Only a body starting with "{" is parsed as a PosErrorResponse. Any other
                    // body, or a JSON body without a message, falls back to the generic text.
                    var responseErrorDto = message.StartsWith("{") ? JsonConvert.DeserializeObject<PosErrorResponse>(message) : null;
                    posResponse.ErrorLog = responseErrorDto?.message ?? "Error al conectarse a la interfaz.";
                }
                else
                {
                    posResponse.ErrorLog = "Error al conectarse a la interfaz.";
                }
                return posResponse;
            }
        }
    }
}
