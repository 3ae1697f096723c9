/*
 * Drives card payments on a serial terminal through the UPT1000 driver and, separately, through
 * the HCOMHEPSLib Caja component, filling a shared PinPadPeruDto. RunPinPad opens the port,
 * fetches a sale key for the amount from a web service, sends the sale and maps the return code to
 * a status text. When the sale is approved, it also decodes marked hex segments of the response
 * into ticket fields. RunVerifone sets request fields on Caja, sends the transaction and copies
 * its reply fields. Both write into the dto field, so values from an earlier call stay unless
 * overwritten.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Interfaces.PinPad;
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using HCOMHEPSLib;
using UPT1000_VISANET_PE;

namespace Jaldatia.Totem.Core.Implementations.PinPad
{
    public class PinPadPeruImpl : IVisaNet, IProcesosMC
    {
        #region Declaration Variables
        public bool bComPort;
        /// <summary>
        /// Driver bound to COM3 in the constructor. RunPinPad sets it to null after closing it, so
        /// an instance completes at most one sale through it.
        /// </summary>
        public UPT1000 _visaNet;
        internal ProcesosMCDto procesos;
        internal PinPadPeruDto dto;
        internal string token = ConfigurationManager.AppSettings["Token"];
        internal string urlServicePeru = ConfigurationManager.AppSettings["UrlServicePeru"];
        internal int iRetCode = -1;
        internal string sresponse = "";
        internal string estado = "";
        #endregion

        #region Constructor
        public PinPadPeruImpl()
        {
            _visaNet = new UPT1000 { CommPort = 3 };
            procesos = new ProcesosMCDto();
            dto = new PinPadPeruDto();
        }
        #endregion

        public PinPadPeruDto RunPinPad(DataVisor dataVisor)
        {
            // On open failure the port is closed and released. The method then returns the dto
            // with only this status, without contacting the service.
            if (!_visaNet.PinpadOpen())
            {
                _visaNet.PinpadClose();
                _visaNet = null;
                estado = "No fue posible abrir el puerto COM.";
            }
            else
            {
                var Key = "";
                // The URL has the form {UrlServicePeru}/{Token}/monto/{Total}. Every double quote
                // is stripped from the reply, so a JSON string body becomes its bare text.
                var url = $"{urlServicePeru}/{token}/monto/{dataVisor.Total}";
                using (var client = new WebClientTimeout())
                {
                    try
                    {
                        Key = client.DownloadString(url).Replace("\"", string.Empty);
                    }
                    catch
                    {
                        // A failed download closes the port before rethrowing the original
                        // exception unchanged.
                        _visaNet.PinpadClose();
                        throw;
                    }
                }
                Thread.Sleep(500);

                // A false return from SendSale sets iRetCode to 99, which the switch maps to the
                // default failure text.
                if (!_visaNet.SendSale(Key, ref sresponse, ref iRetCode))
                {
                    iRetCode = 99;
                }
                switch (iRetCode)
                {
                    case 1:
                        estado = "Aceptada";
                        break;
                    case 2:
                        estado = "Denegada";
                        break;
                    case 3:
                        estado = "Cancelada por el Usuario";
                        break;
                    case 4:
                        estado = "Anulada tarjeta";
                        break;
                    case 5:
                        estado = "No responde el Host";
                        break;
                    case 6:
                        estado = "Error conexión Host";
                        break;
                    default:
                        estado = "No fue posible realizar\nla transacción.";
                        break;
                }

                // The port is closed after every send, whatever the status.
                _visaNet.PinpadClose();
                _visaNet = null;

                // Dashes are removed so the response becomes one continuous hex string for the
                // marker search and ConvertHexStringToByteArray.
                var search = sresponse.Replace("-", "");

                // Fields are decoded only for an approved sale. Other outcomes keep just the
                // status and the raw search string.
                if (estado == "Aceptada")
                {
                    //-- Data shown on ticket.
                    var newPatterns = new[]
                    {
                        "1B01", //-- Número de Tarjeta
                        "1B02", //-- Src (Chip, Banda, Ingreso Manual).
                        "1B04", //-- Autorization Code
                        "1B05", //-- Operation number
                        "1B06", //-- Purchase Number
                        "1B07", //-- ID Transacción
                        "1B09", //-- Date/Time (fecha conciliada)
                        "1B0A", //-- Amount
                        "1B0B", //-- Commerce Code
                        "1B0C", //-- Terminal
                        "1B0D", //-- Mensaje Error
                        "1B0E", //-- Hora y Fecha
                        "1B0F", //-- Hora y Fecha
                        "1B10", //-- Credenciales
                        "1B11", //-- Credenciales
                        "1B12", //-- Código banco adquiriente
                        "1B13", //-- Código banco adquiriente
                        "1B14", //-- Código interbancario
                        "1B15", //-- Código Mensaje (00 aprobada)
                        "1B16", //-- Tipo de autorización
                        "1B17", //-- Status

                    };

                    // For each marker in list order, every index where it occurs is collected,
                    // ignoring case. The result is grouped by marker, not sorted by position. The
                    // len check drops windows that would run past the end. The query is deferred,
                    // so each Count and ElementAt below runs the search again.
                    var split = newPatterns.SelectMany(pattern => Enumerable.Range(0, search.Length)
                        .Select(index => new { index = index, len = index + pattern.Length > search.Length ? search.Length - index : pattern.Length })
                        .Where(searchbit => searchbit.len == pattern.Length && pattern.Equals(search.Substring(searchbit.index, searchbit.len), StringComparison.OrdinalIgnoreCase))
                        .Select(searchbit => searchbit.index));

                    var len = 0;

                    // Each segment starts 8 hex digits after its match (the 4-digit marker plus 4
                    // more) and ends at the next match in the list. The last match is therefore
                    // never decoded. For example, matches at 10 and 30 give start 18 and length
                    // 12, which decode to 6 ASCII bytes. With no matches, ElementAt(0) throws.
                    for (var i = 0; i <= split.Count(); i++)
                    {

                        var start = split.ElementAt(i) + 8;

                        if (i == split.Count() - 1)
                        {
                            break;
                        }

                        len = split.ElementAt(i + 1) - start;

                        var SubStr = search.Substring(start, len);
                        var Result = Encoding.ASCII.GetString(ConvertHexStringToByteArray(SubStr));

                        // The DTO field is chosen by the position i in the match list, not by
                        // which marker matched; i == 2 is the third match found.
                        if (i == 2)
                            dto.NumeroTarjeta = Result;
                        else if (i == 3)
                        {
                            // A single control character in this segment is replaced by the
                            // entry-mode label below; any other value is stored as decoded.
                            if (Result == "\0")
                                Result = "Sin Tarjeta";
                            if (Result == "\x0001")
                                Result = "Tecleo";
                            if (Result == "\x0002")
                                Result = "Banda";
                            if (Result == "\x0003")
                                Result = "Chip";
                            if (Result == "\x0004")
                                Result = "Contactless Chip";
                            if (Result == "\x0005")
                                Result = "Contactless Banda";
                            if (Result == "\x0006")
                                Result = "Contactless Movil Chip";
                            if (Result == "\x0007")
                                Result = "Contactless Movil Banda";

                            dto.TecnologiaTarjeta = Result;
                        }
                        else if (i == 4)
                            dto.IdAutorizacion = Result;
                        else if (i == 5)
                            dto.IdOperacion = Result;
                        else if (i == 6)
                            dto.IdPurchase = Result;
                        else if (i == 7)
                            dto.IdTransaccion = Result;
                        else if (i == 8)
                            dto.FechaAutorizacion = Result;
                        else if (i == 9)
                            dto.Importe = Result;
                        else if (i == 10)
                            dto.CodigoComercio = Result;
                        else if (i == 11)
                            dto.Ter = Result;
                        else if (i == 12)
                            dto.Mensaje = Result;
                        else if (i == 18)
                            dto.Status = Result;
                        else if (i == 19)
                            dto.Adquiriente = Result;
                    }
                }

                // Response is set for every sale that reached the device, approved or not.
                dto.Response = search;
            }
            // Estado is set on both paths, including the open-failure one.
            dto.Estado = estado;
            return dto;
        }

        /// <summary>
        /// Every SetField result is checked before sending. Any non-zero result leaves the error
        /// text in Result, which becomes Estado, and SendTran is skipped.
        /// </summary>
        public PinPadPeruDto RunVerifone(DataVisor dataVisor)
        {
            var Result = "";

            //call to dispatch interface
            Caja caja = new Caja();
            caja.Clear();

            //set pedestal aplicacion
            if (0 != caja.SetField("ecr_aplicacion", "POS"))
                Result = "Error al setear variable";

            //set pedestal transaccion
            if (0 != caja.SetField("ecr_transaccion", "01"))
                Result = "Error al setear variable";

            //set pedestal amount
            if (0 != caja.SetField("ecr_amount", dataVisor.Total.ToString()))
                Result = "Error al setear variable";

            //set pedestal currency_code
            if (0 != caja.SetField("ecr_currency_code", "604"))
                Result = "Error al setear variable";

            if (Result.Length != 0)
            {
                dto.Estado = Result;
            }
            else if (0 != caja.SendTran())
            {
                // A failed send reports caja.Error, or "Error en Envio" when that text is empty.
                Result = caja.Error;
                dto.Estado = Result;
                if (Result.Length == 0)
                {
                    dto.Estado = "Error en Envio";
                }

            }
            else
            {
                //retorna parametro con codigo de error
                if (0 != caja.GetField("response_code", out Result))
                {
                    // When response_code cannot be read, this fixed text is used. Otherwise Estado
                    // holds the raw code string, not a description.
                    dto.Estado = "Sin código de respuesta.";
                }
                else
                {
                    //06 TRANSACCIÓN RECHAZADA
                    dto.Estado = Result;
                }

                // 01AUTORIZACION ACEPTADA
                caja.GetField("message", out Result);
                // These GetField calls ignore their return value, so each property gets whatever
                // Result holds after the call.
                dto.Mensaje = Result;

                // MUESTRA EL CODE DE APROBACION
                caja.GetField("approval_code", out Result);
                dto.IdAutorizacion = Result;

                // MUESTRA EL MONTO DEVUELTO
                caja.GetField("amount", out Result);
                dto.Importe = Result;

                // MUESTRA EL VOUCHER
                caja.GetField("print_data", out Result);
                dto.Response = Result;
            }

            return dto;
        }

        /// <summary>
        /// Reads the string two characters at a time as hex bytes; for example, "4142" gives {0x41,
        /// 0x42}. An odd trailing character is ignored, and a non-hex pair throws FormatException.
        /// </summary>
        public byte[] ConvertHexStringToByteArray(string hexString)
        {
            var buffer = new byte[hexString.Length / 2];

            for (var i = 0; i < buffer.Length; i++)
            {
                var byteValue = hexString.Substring(i * 2, 2);

                buffer[i] = byte.Parse(byteValue, NumberStyles.HexNumber, CultureInfo.CurrentCulture);
            }

            return buffer;
        }

        /// <summary>
        /// The same 5000 ms timeout wrapper, used for the key download in RunPinPad.
        /// </summary>
        public class WebClientTimeout : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                if (request != null) request.Timeout = 5000;

                return request;
            }
        }

    }
}
