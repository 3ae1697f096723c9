/*
 * Runs one card sale on a serial PIN pad through the UX100 driver and turns the device's result
 * into a PinPadChileDto. RunPinPad opens the port and polls the device, then sends the sale. It
 * then returns early on the ErrorLog shortcut, throws for any non-zero return code, or splits the
 * pipe-delimited response into receipt fields. Every path that ends the sale closes the port and
 * sets _pinPad to null, so an instance drives a single sale. iRetCode, sresponse and estado are
 * fields that the driver fills by reference and the switch reads.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Interfaces.PinPad;
using System;
using System.Configuration;
using System.Net;
using System.Threading;
using UX100C_TBK_CL;

namespace Jaldatia.Totem.Core.Implementations.PinPad
{
    public class PinPadChileImpl : ITransBank
    {
        #region Declaration Variables
        /// <summary>
        /// Driver bound to COM1 by the constructor; it is null once RunPinPad has closed the port.
        /// </summary>
        internal UX100 _pinPad;
        internal PinPadChileDto pinPad;
        internal string token = ConfigurationManager.AppSettings["Token"];
        internal string urlServiceChile = ConfigurationManager.AppSettings["UrlServiceChile"];
        /// <summary>
        /// Return code written through ref by PinPadPool and SendSale; it starts at -1 and is
        /// forced to 99 when SendSale returns false.
        /// </summary>
        internal int iRetCode = -1;
        /// <summary>
        /// Raw device response, also filled by ref; after an approval it holds the pipe-delimited
        /// fields parsed below the switch.
        /// </summary>
        internal string sresponse = "";
        internal string estado = "";
        #endregion

        #region Constructor
        public PinPadChileImpl()
        {
            _pinPad = new UX100 { CommPort = 1 };
            pinPad = new PinPadChileDto();
        }
        #endregion

        public PinPadChileDto RunPinPad(DataVisor dataVisor)
        {
            try
            {
                // The || short-circuits, so PinPadPool runs only after PinpadOpen succeeds. Either
                // failure closes the port and returns a DTO holding only the error estado, without
                // throwing.
                if (!_pinPad.PinpadOpen() || !_pinPad.PinPadPool(ref sresponse, ref iRetCode))
                {
                    _pinPad.PinpadClose();
                    _pinPad = null;
                    return new PinPadChileDto { estado = "Error: abriendo el puerto COM." };
                }
                Thread.Sleep(500);

                // A false return from SendSale sets iRetCode to 99, which has no case of its own
                // and lands in the default branch with the generic message.
                if (!_pinPad.SendSale(dataVisor.Total, "TBK", dataVisor.FacturaNo, 0, "", "JALDATIA", "YOUR_TERMINAL_ID", ref sresponse, ref iRetCode))
                {
                    iRetCode = 99;
                }

                // If the caller's ErrorLog is "0" and the device did not report cancellation (7),
                // the sale counts as approved without reading sresponse. The returned DTO then has
                // no authorization, card or date fields.
                if (dataVisor.ErrorLog == "0" && iRetCode != 7)
                {
                    _pinPad.PinpadClose();
                    _pinPad = null;
                    return new PinPadChileDto { response = dataVisor.ErrorLog, estado = "Transacción Aprobada", monto = dataVisor.Total, productos = dataVisor.CartDto };
                }


                // Only code 0 reaches the response parsing below. Every other code closes the
                // port, stores its text in estado and throws an Exception with that text.
                switch (iRetCode)
                {
                    case 0:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Transacción Aprobada";
                        break;
                    case 1:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Transacción Rechazada";
                        throw new Exception(estado);
                    case 2:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Sin Respuesta";
                        throw new Exception(estado);
                    case 3:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Fallo Conexion";
                        throw new Exception(estado);
                    case 6:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Tarjeta No Soportada";
                        throw new Exception(estado);
                    case 7:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Transacción Cancelada";
                        throw new Exception(estado);
                    case 9:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Error de Lectura";
                        throw new Exception(estado);
                    case 10:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Sigue las instrucciones en el PinPad";
                        throw new Exception(estado);
                    case 20:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Monto no permitido.";
                        throw new Exception(estado);
                    case 21:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Transacción no soportada.";
                        throw new Exception(estado);
                    case 22:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Se debe ejecutar cierre.";
                        throw new Exception(estado);
                    case 23:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "El PinPad requiere cierre.";
                        throw new Exception(estado);
                    case 31:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Imprimiendo comprobantes.";
                        throw new Exception(estado);
                    case 32:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Error en impresora.";
                        throw new Exception(estado);
                    case 35:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "Gracias por tu preferencia!";
                        throw new Exception(estado);
                    default:
                        _pinPad.PinpadClose();
                        _pinPad = null;
                        estado = "No fue posible realizar la operación.";
                        throw new Exception(estado);
                }

                // Only fixed positions of the pipe-separated response are read, and indices 0, 1,
                // 3 and 6 are skipped. A response with fewer than 15 fields throws
                // IndexOutOfRangeException, which the catch rewraps.
                string[] responses = sresponse.Split('|');
                string codigoAutorizacion = responses[5];
                string comprobante = responses[4];
                string cuenta = responses[11];
                string fechaContable = responses[10];
                string horaTBK = responses[14];
                string fechaTBK = responses[13];
                string marca = responses[12];
                string tipo = responses[9];
                // The transaction number is the invoice number passed in, not a value from the
                // device.
                string transaccion = dataVisor.FacturaNo.ToString();
                string transaccionTbk = responses[8];
                string ultimosCuatroDigitos = responses[7];
                string codigoComercio = responses[2];

                return new PinPadChileDto
                {
                    response = sresponse,
                    estado = estado,
                    codigo_autorizacion = codigoAutorizacion,
                    comprobante = comprobante,
                    cuenta = cuenta,
                    fecha_contable = fechaContable,
                    marca = marca,
                    tipo = tipo,
                    transaccion = transaccion,
                    transaccion_tbk = transaccionTbk,
                    ultimos_cuatro_digitos = ultimosCuatroDigitos,
                    monto = dataVisor.Total,
                    productos = dataVisor.CartDto,
                    codigo_comercio = codigoComercio,
                    hora_tbk = horaTBK,
                    fecha_tbk = fechaTBK
                };
            }
            catch (Exception exc)
            {
                // Callers get a new plain Exception with only the message, so the status texts
                // from the switch arrive as its Message, without the original type or stack trace.
                throw new Exception(exc.Message);
            }
        }

        /// <summary>
        /// WebClient whose requests time out after 5000 ms; the null check covers a base call that
        /// yields no request.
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
