/*
 * Serves a kiosk web front end: Visor loads the totem's configuration and catalog from the web
 * service into ViewBag, and the three POST pin pad actions charge a card for Chile, Peru or
 * Paraguay, print tickets and vouchers, report the transaction and update the sale. Each action
 * returns a GenericJsonResult as JSON. Flags from appSettings decide which steps run at all.
 * Within one payment action, the pin pad response and transaction response live in instance
 * fields, so the printing, sending, UpdateSales and catch steps all read the same objects.
 * Anticipa validates, prints and confirms a QR token, ValidateRuc looks up a taxpayer, and
 * Transparency converts a fixed image file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Threading;
using System.Web.Mvc;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Implementations.Outputs;
using Jaldatia.Totem.Core.Implementations.PinPad;
using Jaldatia.Totem.Core.Implementations.Reports;
using Jaldatia.Totem.Core.Implementations.WebServices;
using Jaldatia.Totem.Core.Interfaces.Outputs;
using Jaldatia.Totem.Core.Interfaces.PinPad;
using Jaldatia.Totem.Core.Interfaces.WebServices;
using Jaldatia.Totem.Resources.Core;
using Jaldatia.Totem.Resources.Web;
using Jaldatia.Totem.Web.Models;

namespace Jaldatia.Totem.Web.Controllers
{
    public class TotemController : Controller
    {

        /// <summary>
        /// Concrete implementations are created directly here. _visanet and _mastercard are two
        /// separate PinPadPeruImpl objects. The response fields start as empty DTOs, so when a pin
        /// pad or transaction step is skipped by configuration, UpdateSales and the catch blocks
        /// still read properties of a default object instead of a null.
        /// </summary>
        public TotemController()
        {
            _service = new ServiceImpl();
            _transbank = new PinPadChileImpl();
            _bancard = new PinPadParaguayImpl();
            _visanet = new PinPadPeruImpl();
            _mastercard = new PinPadPeruImpl();
            _print = new PrinterImpl();
            _report = new ReportImpl();

            transaccion = new TransaccionesResponseDto();
            pinPad = new PinPadChileDto();
            pinPadPeru = new PinPadPeruDto();
            pinPadParaguay = new PinPadParaguayDto();
        }

        #region Defined

        /// <summary>
        /// A missing key falls back to "false" through the ?? operator. Any other text that is not
        /// a boolean makes bool.Parse throw while the controller is being built, so every action
        /// would fail. Field initializers run before the constructor body.
        /// </summary>
        private readonly bool isPinPad = bool.Parse(ConfigurationManager.AppSettings["IsPinPad"] ?? "false");
        private readonly bool isPrinter = bool.Parse(ConfigurationManager.AppSettings["IsPrinter"] ?? "false");
        private readonly bool isServer = bool.Parse(ConfigurationManager.AppSettings["IsServer"] ?? "false");
        private readonly bool isTransaction = bool.Parse(ConfigurationManager.AppSettings["IsTransaction"] ?? "false");
        /// <summary>
        /// The MAC value is the only key Visor passes to GetInitialConfig; every other setting for
        /// the page is derived from that response.
        /// </summary>
        private readonly string mac = ConfigurationManager.AppSettings["TotemMac"];
        private readonly string puertoSdkParaguay = ConfigurationManager.AppSettings["PuertoSdkParaguay"];
        private readonly string version = ConfigurationManager.AppSettings["Version"];
        private readonly IService _service;
        private readonly ITransBank _transbank;
        private readonly IBancard _bancard;
        private readonly IVisaNet _visanet;
        private readonly IProcesosMC _mastercard;
        private readonly IPrinter _print;
        private readonly Core.Interfaces.Reports.IReport _report;

        /// <summary>
        /// These catalog lists are filled only by Visor and reach the page only through ViewBag.
        /// </summary>
        private List<AdicionalesDto> extras;
        private List<PaymentDto> payment;
        private List<CategoryDto> categorias;
        private List<ProductoDto> productos;
        /// <summary>
        /// Holds the web service reply for the current action; the Chile and Peru paths read
        /// id_transaction from it after the send step, whether or not that step ran.
        /// </summary>
        private TransaccionesResponseDto transaccion;
        private PinPadChileDto pinPad;
        private PinPadPeruDto pinPadPeru;
        private PinPadParaguayDto pinPadParaguay;
        #endregion

        #region Index

        /// <summary>
        /// The page gets all its settings through ViewBag. Branches later in this method compare
        /// against pais.ToUpper(), so a null pais from the service throws here.
        /// </summary>
        public ActionResult Visor()
        {

            ViewBag.IsInternet = _report.IsInternet();
            ViewBag.Version = version;

            // GetInitialConfig is called first because its id_productor and id_totem are the
            // inputs to every catalog call below.
            var initial = _service.GetInitialConfig(mac);
            var idProductor = initial.id_productor;
            var idTotem = initial.id_totem;
            var pais = initial.pais;
            var imgBanner = initial.img_banner;
            var imgVoucher = initial.img_voucher;
            var codigoAcceso = initial.codigo_acceso;

            categorias = _service.GetCategories(idProductor);
            productos = _service.GetProduct(idProductor, idTotem);
            extras = _service.GetExtras(idProductor);
            payment = _service.GetPayment(idTotem);

            ViewBag.Banner = imgBanner;
            ViewBag.IdCategoria = categorias;
            ViewBag.IdProducto = productos;
            ViewBag.IdExtra = extras;
            ViewBag.IdTotem = idTotem;
            ViewBag.idProductor = idProductor;
            ViewBag.Pais = pais.ToUpper();
            ViewBag.TicketImage = imgVoucher;
            ViewBag.FacturaNo = 0;
            ViewBag.Payment = payment;
            ViewBag.CodigoAcceso = codigoAcceso;
            ViewBag.IsPinPad = isPinPad;
            ViewBag.IsPrinter = isPrinter;
            ViewBag.CodigoValidacion = initial.codigo_validacion;
            ViewBag.TipoVoucher = initial.tipo_voucher;
            // Epson1 is the default printer label, and only the Paraguay branch below replaces it
            // with Star.
            ViewBag.PrinterType = LabelPrinter.Epson1;
            ViewBag.Invoice = initial.permite_factura;
            ViewBag.SolicitarNombre = initial.solicitar_nombre;
            ViewBag.SolicitarRut = initial.solicitar_rut;
            ViewBag.PrintFirst = initial.print_first;
            ViewBag.CodigoComercio = initial.codigo_comercio_interno;
            ViewBag.PinpadVersion = initial.pinpad_version;
            ViewBag.IsDecimal = initial.decimales;

            // The three country checks are independent. A country that matches none of them leaves
            // ViewBag.Moneda unset, and the printer type stays Epson1.
            if (pais.ToUpper() == Country.Chile)
            {
                ViewBag.Moneda = Moneda.SimboloPesoDolar;
            }
            if (pais.ToUpper() == Country.Peru)
            {
                ViewBag.Moneda = Moneda.SimboloPesoPeruano;
            }
            if (pais.ToUpper() == Country.Paraguay)
            {
                ViewBag.Moneda = Moneda.SimboloPesoParaguayo;
                ViewBag.PrinterType = LabelPrinter.Star;
                ViewBag.PuertoSdkParaguay = puertoSdkParaguay;
            }

            return View();

        }

        #endregion

        #region PinPad CL, PE, PY

        /// <summary>
        /// If dataVisor is null, every step is skipped and the result is returned exactly as
        /// constructed. Otherwise the order is card, then printing, then sending the transaction,
        /// then UpdateSales. The catch block also calls UpdateSales, so a sale is updated on
        /// failure as well.
        /// </summary>
        [HttpPost]
        public JsonResult PinPadPeru(DataVisor dataVisor)
        {

            var result = new GenericJsonResult(true, false, "", "", null);

            if (dataVisor != null)
            {
                try
                {
                    // Pinpad
                    if (isPinPad)
                    {
                        // MedioPago picks the processor. Any value other than these two strings
                        // charges nothing, and pinPadPeru stays the empty DTO from the
                        // constructor.
                        if (dataVisor.MedioPago == "ProcesosMC")
                        {
                            pinPadPeru = _mastercard.RunVerifone(dataVisor);
                            // Any Estado other than "00" counts as a failure. The processor's
                            // status is kept in ErrorLog, while the client sees only the generic
                            // exception message through the catch block.
                            if (pinPadPeru.Estado != "00")
                            {
                                dataVisor.ErrorLog = pinPadPeru.Estado;
                                throw new Exception("No fue posible realizar\nla transacción.");
                            }
                            result.IsTransValid = true;
                        }
                        if (dataVisor.MedioPago == "VisaNet")
                        {
                            pinPadPeru = _visanet.RunPinPad(dataVisor);
                            if (!pinPadPeru.Estado.Contains("Aceptada"))
                            {
                                dataVisor.ErrorLog = pinPadPeru.Estado;
                                throw new Exception("No fue posible realizar\nla transacción.");
                            }
                            result.IsTransValid = true;
                        }
                    }
                    // Voucher
                    if (isPrinter)
                    {
                        // A null or "0" from ticket printing counts as success, and only then is
                        // the voucher printed. In that case ErrorLog ends up holding the voucher's
                        // result instead of the ticket's.
                        dataVisor.ErrorLog = _print.PrintTicketsFirst(dataVisor);
                        if (dataVisor.ErrorLog == null || dataVisor.ErrorLog == "0")
                        {
                            dataVisor.ErrorLog = _print.PrintVoucherPeru(pinPadPeru);
                        }

                        // A print failure sets Ok to false and exposes the error in Data, but it
                        // does not stop the send or UpdateSales steps.
                        if (dataVisor.ErrorLog != null && dataVisor.ErrorLog != "0")
                        {
                            result.Ok = false;
                            result.Data = dataVisor.ErrorLog;
                        }
                    }
                    // Webservice
                    if (dataVisor.ErrorLog != "0")
                    {
                        if (isPinPad && isTransaction)
                        {
                            // The send is retried once after a one second pause. Only a second
                            // failure copies its error into ErrorLog.
                            transaccion = _service.SendTransactionsPeru(dataVisor, pinPadPeru);
                            if (transaccion.ErrorLog != null)
                            {
                                Thread.Sleep(1000);
                                transaccion = _service.SendTransactionsPeru(dataVisor, pinPadPeru);
                                if (transaccion.ErrorLog != null)
                                {
                                    dataVisor.ErrorLog = transaccion.ErrorLog;
                                }
                            }
                        }
                    }
                    else
                    {
                        dataVisor.ErrorLog = "Test";
                    }

                    if (isServer)
                    {
                        _service.UpdateSales(dataVisor, pinPadPeru.IdAutorizacion, transaccion.id_transaccion, pinPadPeru.TecnologiaTarjeta);
                    }
                }
                catch (Exception ex)
                {
                    result.Ok = false;
                    result.Data = ex.Message;
                    if (isServer)
                    {
                        _service.UpdateSales(dataVisor, pinPadPeru.IdAutorizacion, transaccion.id_transaccion, pinPadPeru.TecnologiaTarjeta);
                    }
                }
            }

            return Json(result);

        }

        /// <summary>
        /// Cash sales skip the Bancard terminal entirely. The transaction is still sent when
        /// isPinPad and isTransaction are set, and tickets are printed only for cash.
        /// </summary>
        [HttpPost]
        public JsonResult PinPadParaguay(DataVisor dataVisor, DataRucDto ruc)
        {
            var result = new GenericJsonResult(true, false, "", "", null);

            try
            {
                if (!dataVisor.IsCash && isPinPad)
                {
                    // RunBackend is called immediately before each Bancard charge, inside the same
                    // non-cash branch.
                    _service.RunBackend();
                    pinPadParaguay = _bancard.RunPinPad(dataVisor.Total, dataVisor.FacturaNo);
                    if (pinPadParaguay.ErrorLog != null)
                    {
                        dataVisor.ErrorLog = pinPadParaguay.ErrorLog;
                        throw new Exception("No fue posible realizar\nla transacción.");
                    }
                }
                if (isPinPad && isTransaction)
                {
                    // This path also retries once after one second. Unlike Peru, ErrorLog is
                    // overwritten with the retry's result even when that result is null, which
                    // clears any earlier value.
                    transaccion = _service.SendTransactionsParaguay(dataVisor, pinPadParaguay, ruc);
                    if (transaccion.ErrorLog != null)
                    {
                        Thread.Sleep(1000);
                        transaccion = _service.SendTransactionsParaguay(dataVisor, pinPadParaguay, ruc);
                        dataVisor.ErrorLog = transaccion.ErrorLog;
                    }
                }

                if (dataVisor.IsCash && isPrinter)
                {
                    // transaccion?.id_transaccion passes null if transaccion is null. Any non-null
                    // string returned by PrintTickets is treated as a print failure.
                    var resultTicket = _print.PrintTickets(dataVisor, transaccion?.id_transaccion);
                    if (resultTicket != null)
                    {
                        result.Ok = false;
                        dataVisor.ErrorLog = resultTicket;
                    }
                }

                if (isServer)
                {
                    _service.UpdateSales(dataVisor, pinPadParaguay?.codigoAutorizacion, transaccion?.id_transaccion, pinPadParaguay.nombreTarjeta);
                }

                // Data carries ErrorLog only when some step cleared Ok. On success, Data keeps its
                // constructed value.
                if (!result.Ok)
                {
                    result.Ok = false;
                    result.Data = dataVisor.ErrorLog;
                }
                else
                {
                    result.Ok = true;
                }
            }
            catch (Exception ex)
            {
                result.Ok = false;
                result.Data = ex.Message;
                if (isServer)
                {
                    _service.UpdateSales(dataVisor, pinPadParaguay?.codigoAutorizacion, transaccion?.id_transaccion, pinPadParaguay.nombreTarjeta);
                }
            }

            return Json(result);
        }

        /// <summary>
        /// The card is approved only when estado contains the exact text checked below. PrintFirst
        /// chooses the order of the remaining steps: 1 prints before the send and UpdateSales,
        /// while any other value sends and updates first, then prints using the new transaction id.
        /// </summary>
        [HttpPost]
        public JsonResult PinPadChile(DataVisor dataVisor)
        {
            var result = new GenericJsonResult(true, false, "", "", null);

            try
            {
                // Si es pinpad
                if (isPinPad)
                {
                    pinPad = _transbank.RunPinPad(dataVisor);
                    if (!pinPad.estado.Contains("Transacción Aprobada"))
                    {
                        dataVisor.ErrorLog = pinPad.estado;
                        throw new Exception("No fue posible realizar\nla transacción.");
                    }
                    result.IsTransValid = true;
                }

                // Si es print
                if (dataVisor.PrintFirst == 1)
                {
                    if (isPrinter)
                    {
                        // As in the Peru path, the voucher is printed only when the tickets return
                        // null or "0", and its result replaces the ticket result in ErrorLog.
                        dataVisor.ErrorLog = _print.PrintTicketsFirst(dataVisor);
                        if (dataVisor.ErrorLog == null || dataVisor.ErrorLog == "0")
                        {
                            var voucher = _print.PrintVoucher(pinPad.response, dataVisor);
                            dataVisor.ErrorLog = voucher;
                        }
                        if (dataVisor.ErrorLog != null && dataVisor.ErrorLog != "0")
                        {
                            result.Ok = false;
                            result.Data = dataVisor.ErrorLog;
                        }
                    }
                    // The same "0" rule applies here: if ErrorLog is exactly "0", the send is
                    // skipped and ErrorLog becomes "Test".
                    if (dataVisor.ErrorLog != "0")
                    {
                        // Si es transaccion
                        if (isTransaction)
                        {
                            transaccion = _service.SendTransactionsChile(dataVisor, pinPad);
                            if (transaccion.ErrorLog != null)
                            {
                                Thread.Sleep(1000);
                                transaccion = _service.SendTransactionsChile(dataVisor, pinPad);
                                dataVisor.ErrorLog = transaccion.ErrorLog;
                            }
                        }
                    }
                    else
                    {
                        dataVisor.ErrorLog = "Test";
                    }

                    if (isServer)
                    {
                        _service.UpdateSales(dataVisor, pinPad.codigo_autorizacion, transaccion.id_transaccion, pinPad.marca);
                    }

                }
                else
                {
                    // In this order, a failed send is not retried and its ErrorLog is not copied.
                    // The tickets printed below use whatever id_transaccion the reply carries.
                    if (dataVisor.ErrorLog != "0")
                    {
                        if (isTransaction)
                        {
                            transaccion = _service.SendTransactionsChile(dataVisor, pinPad);
                        }
                    }
                    else
                    {
                        dataVisor.ErrorLog = "Test";
                    }

                    if (isServer)
                    {
                        _service.UpdateSales(dataVisor, pinPad.codigo_autorizacion, transaccion.id_transaccion, pinPad.marca);
                    }

                    if (isPrinter)
                    {
                        // The voucher is printed only when the pin pad returned a response.
                        // Because of the ?? operator, a ticket error takes precedence. For
                        // example, tickets returning null and the voucher returning "E1" leaves
                        // "E1", while tickets returning "T1" keeps "T1".
                        dataVisor.ErrorLog = _print.PrintTickets(dataVisor, transaccion.id_transaccion);
                        if (pinPad.response != null)
                        {
                            var voucher = _print.PrintVoucher(pinPad.response, dataVisor);
                            dataVisor.ErrorLog = dataVisor.ErrorLog ?? voucher;
                        }
                        // Null, empty and "0" all count as success; any other text marks the
                        // result as failed.
                        if (!string.IsNullOrEmpty(dataVisor.ErrorLog) && dataVisor.ErrorLog != "0") { result.Ok = false; }
                    }
                }

                if (!result.Ok)
                {
                    result.Ok = false;
                    result.Data = dataVisor.ErrorLog;
                }
                else
                {
                    result.Ok = true;
                }
            }
            catch (Exception ex)
            {
                result.Ok = false;
                result.Data = ex.Message;
                if (isServer)
                {
                    _service.UpdateSales(dataVisor, pinPad.codigo_autorizacion, transaccion.id_transaccion, pinPad.marca);
                }

            }

            return Json(result);
        }

        #endregion

        #region Anticipa

        /// <summary>
        /// The steps run in a fixed order: validate the token, print the QR, then confirm. A
        /// non-"0" codigo_respuesta from either call throws, so if validation fails nothing is
        /// printed. If confirmation fails, the QR has already been printed. The service message is
        /// returned in ErrorMessage.
        /// </summary>
        public JsonResult Anticipa(string token, int idProductor, int idTotem, string ticketImage, string printerType)
        {
            var result = new GenericJsonResult(true, false, "", "", null);

            try
            {
                var validaQr = _service.ValidaQR(token, idProductor);

                if (validaQr.codigo_respuesta != "0")
                {
                    throw new Exception(validaQr.mensaje_respuesta);
                }

                _print.PrintQR(validaQr, token, ticketImage);

                var confirmaQr = _service.ConfirmaQR(token, idProductor, idTotem);
                if (confirmaQr.codigo_respuesta != "0")
                {
                    throw new Exception(confirmaQr.mensaje_respuesta);
                }

                result.Ok = true;

            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
                result.Ok = false;
            }

            return Json(result);
        }

        #endregion

        #region Validar Ruc

        [HttpPost]
        public JsonResult ValidateRuc(string ruc)
        {
            var result = new GenericJsonResult(true, false, "", "", null);

            try
            {
                // A null lookup is turned into an exception, so the client gets Ok false and a
                // "not found" ErrorMessage instead of empty Data.
                var data = _service.GetContribuyenteByRuc(ruc) ?? throw new Exception("Contribuyente no encontrado.");

                result.Data = data;
                result.Ok = true;
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
                result.Ok = false;
            }

            return Json(result);
        }

        #endregion

        #region Image Transparency

        /// <summary>
        /// Reads a fixed file and writes a PNG copy next to it. Any pixel whose three channels are
        /// all at least 220 is made fully transparent. For example, (230, 225, 240) is cleared,
        /// while (230, 219, 240) is kept because green is below 220. The pixels are visited one at
        /// a time with GetPixel and SetPixel.
        /// </summary>
        public void Transparency()
        {
            var fileName = "C:/Temp/cafe.jpg";
            using (var image = new Bitmap(fileName))
            {
                image.MakeTransparent();

                for (var i = 0; i < image.Width; i++)
                {
                    for (var j = 0; j < image.Height; j++)
                    {
                        var color = image.GetPixel(i, j);
                        if (color.R >= 220 && color.G >= 220 && color.B >= 220)
                        {
                            image.SetPixel(i, j, Color.Transparent);
                        }
                    }
                }

                image.Save("C:/Temp/cafe.png", System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        #endregion
    }
}
