/*
 * Serves the admin panel for one kiosk: a dashboard, product and sales listing pages, chart data,
 * a printed shift report, a support request, and actions that shut the host down or end local
 * processes. Each action takes the kiosk and producer ids, country and currency from the request,
 * and reads data through the report, service and printer objects the constructor creates. Amounts
 * come back as strings. They are shown as whole numbers with "N0", or as hundredths divided by 100
 * with "F", depending on isDecimal or the country. The constructor works out a business-day window
 * that ReportService stamps on the printed report.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Implementations.Outputs;
using Jaldatia.Totem.Core.Implementations.Reports;
using Jaldatia.Totem.Core.Implementations.WebServices;
using Jaldatia.Totem.Core.Interfaces.Outputs;
using Jaldatia.Totem.Core.Interfaces.Reports;
using Jaldatia.Totem.Core.Interfaces.WebServices;
using Jaldatia.Totem.Resources.Core;
using Jaldatia.Totem.Web.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Web.Mvc;

namespace Jaldatia.Totem.Web.Controllers
{
    /// <summary>
    /// ASP.NET MVC builds a new controller for each request, so the window fields below are
    /// computed at the time of that request.
    /// </summary>
    public class AdminLteController : Controller
    {
        private readonly IReport _report;
        private readonly IService _service;
        private readonly IPrinter _print;

        public string fechaService;
        /// <summary>
        /// Bounds of the business day as preformatted strings, filled by the constructor and copied
        /// into the report DTO by ReportService.
        /// </summary>
        public string fechaInicio;
        public string fechaCierre;

        /// <summary>
        /// Read from appSettings for each controller instance; a missing key leaves the field null,
        /// and it is then passed to the views as is.
        /// </summary>
        private readonly string version = ConfigurationManager.AppSettings["Version"];
        private readonly string urlServices = ConfigurationManager.AppSettings["UrlServices"];

        public AdminLteController()
        {
            _report = new ReportImpl();
            _service = new ServiceImpl();
            _print = new PrinterImpl();

            // The business day runs from 09:00 to 08:59:59 the next day. At 10:30 on the 5th the
            // window is the 5th 09:00:00 to the 6th 08:59:59. At 03:00 on the 5th it is the 4th
            // 09:00:00 to the 5th 08:59:59.
            if (DateTime.Now.Hour >= 9)
            {
                fechaInicio = DateTime.Now.ToString("yyyy-MM-dd 09:00:00");
                fechaCierre = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd 08:59:59");
            }
            else
            {
                fechaInicio = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 09:00:00");
                fechaCierre = DateTime.Now.ToString("yyyy-MM-dd 08:59:59");
            }
        }

        // GET: AdminLte
        public ActionResult Dashboard(int idTotem, int idProductor, string pais, string moneda, bool isDecimal)
        {
            // The default image is used when the country matches none of the three names; the
            // comparisons are exact and case-sensitive.
            var bandera = "../Content/Totem/Images/sin_imagen.png";
            if (pais == "CHILE")
            {
                bandera = "../Content/Totem/Images/bandera_chile.png";
            };
            if (pais == "PARAGUAY")
            {
                bandera = "../Content/Totem/Images/bandera_paraguay.png";
            };
            if (pais == "PERU")
            {
                bandera = "../Content/Totem/Images/bandera_peru.png";
            };

            
            ViewBag.Version = version;
            ViewBag.IdTotem = idTotem;
            ViewBag.idProductor = idProductor;
            ViewBag.Pais = pais;
            ViewBag.Moneda = moneda;
            ViewBag.Bandera = bandera;
            ViewBag.IsDecimal = isDecimal;

            var products = _service.GetProduct(idProductor, idTotem);

            ViewBag.TotalProduct = products.Count();

            var ventas = _report.GetTotalSales(idProductor, idTotem);
            // Keeps only sales whose date falls on today, by comparing yyyyMMdd strings, and then
            // counts them, so this is a number of sales rather than an amount.
            ViewBag.TotalSales = ventas.Where(s => s.fecha.ToString("yyyyMMdd") ==DateTime.Now.ToString("yyyyMMdd")).Select(s => s.total).Count();

            string Hoy = DateTime.Now.ToString("yyyy-MM-dd");
            var informe = _report.GetReportService(idTotem, Hoy);
            // The total arrives as a string and anything not above zero shows as "0". "N0" groups
            // thousands by the current culture, so "1500000" shows as "1,500,000" under en-US.
            ViewBag.TodaySales = Convert.ToInt32(informe.total) > 0 ? Convert.ToDecimal(informe.total).ToString("N0") : "0";
            if (isDecimal)
            {
                // With isDecimal the stored value is taken as hundredths: "1550" becomes 15.50,
                // shown as "15.50".
                ViewBag.TodaySales = Convert.ToInt32(informe.total) > 0 ? (Convert.ToDecimal(informe.total) / 100).ToString("F") : "0";
            }


            string Ayer = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            var yesterday = _report.GetReportService(idTotem, Ayer);
            // Same formatting as today's figure, applied to the report for the previous calendar
            // day.
            ViewBag.YesterdaySales = Convert.ToInt32(yesterday.total) > 0 ? Convert.ToDecimal(yesterday.total).ToString("N0") : "0";

            if (isDecimal)
            {
                ViewBag.YesterdaySales = Convert.ToInt32(yesterday.total) > 0 ? (Convert.ToDecimal(yesterday.total) / 100).ToString("F") : "0";
            }

            // The same product list that was counted above becomes the view model.
            return View(products);

        }

        public JsonResult ForMorris(int idProductor, int idTotem)
        {
            List<DayTotalVM> ventasDia = _report.MonthlySalesByDate_forCharts(DateTime.Today.Year, DateTime.Today.Month, idProductor, idTotem);
            // Each day of the current month becomes a two-element array of day text and total, so
            // the JSON is nested arrays such as [["1", 1200], ["2", 980]].
            object[][] datos = ventasDia.Select(i => new object[] { i.Day.ToString(), i.Total }).ToArray();
            return Json(datos, JsonRequestBehavior.AllowGet);
        }

        public JsonResult ForMorris2(int idProductor, int idTotem)
        {
            List<MonthTotalVM> ventasMes = _report.YearlySalesByMonth_forCharts(idProductor, idTotem);
            // Each month becomes a one-element array holding only its grand total, in the order
            // the report returns them.
            object[][] datos = ventasMes.Select(i => new object[] { i.GrandTotal }).ToArray();
            return Json(datos, JsonRequestBehavior.AllowGet);
        }

        


        public ActionResult ApagarEquipo()
        {

            // Runs the Windows shutdown command with -s -t 00, which powers the host off with no
            // delay. Returning null makes MVC send an empty response.
            Process.Start("ShutDown", "-s -t 00");

            return null;

            

        }

        public void CloseAllTabs()
        {

            try
            {
                // Ends every local process with this name. An exception from any kill is logged
                // and stops the loop, so processes later in the array are left running.
                Process[] chromeInstances = Process.GetProcessesByName("chrome");
                foreach (Process proc in chromeInstances)
                {
                    proc.Kill();
                }
            }
            catch (Exception e)
            {
                _report.WriteLog("CloseAllTabs", " => " + e.Message);
            }

            
            

        }

        public ActionResult ReportService(int idTotem, string moneda,string pais, string fecha)
        {
            var oJsonResult = new GenericJsonResult(true, false, "", "", null);
            try
            {


                // Loads the report for the requested date, then overwrites its kiosk, currency,
                // window and country fields with the request values and the constructor's window.
                var model = _report.GetReportService(idTotem, fecha);

                model.idTotem = idTotem;
                model.moneda = moneda;
                model.fechaInicio = fechaInicio;
                model.fechaCierre = fechaCierre;
                model.pais = pais;


                // For Paraguay the DTO is rebuilt with each amount formatted as a whole number
                // with "N0" and the currency fixed to "Gs". Counts, report id and product lines
                // are copied unchanged.
                if (pais == "PARAGUAY")
                {
                    model = new ReportServiceDto
                    {
                        cantidad = model.cantidad,
                        cantidad_credito_ax = model.cantidad_credito_ax,
                        cantidad_credito_dn = model.cantidad_credito_dn,
                        cantidad_credito_mc = model.cantidad_credito_mc,
                        cantidad_credito_otras = model.cantidad_credito_otras,
                        cantidad_credito_vi = model.cantidad_credito_vi,
                        cantidad_debito = model.cantidad_debito,
                        total = Convert.ToInt32(model.total) > 0 ? Convert.ToDecimal(model.total).ToString("N0") : "0",
                        total_credito_ax = Convert.ToInt32(model.total_credito_ax) > 0 ? Convert.ToDecimal(model.total_credito_ax).ToString("N0") : "0",
                        total_credito_dn = Convert.ToInt32(model.total_credito_dn) > 0 ? Convert.ToDecimal(model.total_credito_dn).ToString("N0") : "0",
                        total_credito_mc = Convert.ToInt32(model.total_credito_mc) > 0 ? Convert.ToDecimal(model.total_credito_mc).ToString("N0") : "0",
                        total_credito_otras = Convert.ToInt32(model.total_credito_otras) > 0 ? Convert.ToDecimal(model.total_credito_otras).ToString("N0") : "0",
                        total_credito_vi = Convert.ToInt32(model.total_credito_vi) > 0 ? Convert.ToDecimal(model.total_credito_vi).ToString("N0") : "0",
                        total_debito = Convert.ToInt32(model.total_debito) > 0 ? Convert.ToDecimal(model.total_debito).ToString("N0") : "0",
                        idTotem = idTotem,
                        moneda = "Gs",
                        fechaCierre = fechaCierre,
                        fechaInicio = fechaInicio,
                        id_informe = model.id_informe,
                        productos = model.productos
                    };
                }



                // For Peru each amount is taken as hundredths, so "12345" becomes "123.45", while
                // amounts not above zero become "0". The requested currency is kept. Any other
                // country, such as Chile, reaches the printer with the raw totals.
                if (pais == "PERU")
                {
                    model = new ReportServiceDto
                    {
                        cantidad = model.cantidad,
                        cantidad_credito_ax = model.cantidad_credito_ax,
                        cantidad_credito_dn = model.cantidad_credito_dn,
                        cantidad_credito_mc = model.cantidad_credito_mc,
                        cantidad_credito_otras = model.cantidad_credito_otras,
                        cantidad_credito_vi = model.cantidad_credito_vi,
                        cantidad_debito = model.cantidad_debito,
                        total = Convert.ToInt32(model.total) > 0 ? (Convert.ToDecimal(model.total) / 100).ToString("F") : "0",
                        total_credito_ax = Convert.ToInt32(model.total_credito_ax) > 0 ? (Convert.ToDecimal(model.total_credito_ax) / 100).ToString("F") : "0",
                        total_credito_dn = Convert.ToInt32(model.total_credito_dn) > 0 ? (Convert.ToDecimal(model.total_credito_dn) / 100).ToString("F") : "0",
                        total_credito_mc = Convert.ToInt32(model.total_credito_mc) > 0 ? (Convert.ToDecimal(model.total_credito_mc) / 100).ToString("F") : "0",
                        total_credito_otras = Convert.ToInt32(model.total_credito_otras) > 0 ? (Convert.ToDecimal(model.total_credito_otras) / 100).ToString("F") : "0",
                        total_credito_vi = Convert.ToInt32(model.total_credito_vi) > 0 ? (Convert.ToDecimal(model.total_credito_vi) / 100).ToString("F") : "0",
                        total_debito = Convert.ToInt32(model.total_debito) > 0 ? (Convert.ToDecimal(model.total_debito) / 100).ToString("F") : "0",
                        idTotem = idTotem,
                        moneda = moneda,
                        fechaCierre = fechaCierre,
                        fechaInicio = fechaInicio,
                        id_informe = model.id_informe,
                        productos = model.productos
                    };
                }



                // Prints the report. Any exception thrown from the lookup, the formatting or the
                // printer is caught below and reported to the client as false.
                _print.PrintReportService(model);

                oJsonResult.Ok = true;
            }
            catch
            {
                return Json(false, JsonRequestBehavior.DenyGet);
            }

            return Json(true, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Support(int idTotem)
        {

            // Appends the kiosk id to the configured base address and the support label, then
            // issues a plain GET.
            string url = urlServices + LabelServices.Soporte + idTotem.ToString();

            using (WebClient webClient = new WebClient())
            {

                string response;
                try
                {
                    // A network or HTTP error status raises WebException, which is turned into a
                    // false result instead of an error page.
                    response = webClient.DownloadString(url);
                }
                catch (WebException)
                {
                    return Json(false, JsonRequestBehavior.AllowGet);
                }

                // The call counts as a success only when the body contains the literal ["OK"]; any
                // other body yields false.
                if (response.Contains("[\"OK\"]"))
                {
                    return Json(true, JsonRequestBehavior.AllowGet);
                }

                return Json(false, JsonRequestBehavior.DenyGet);

            }

        }

        [HttpGet]
        public PartialViewResult GetProducts(int idTotem, int idProductor)
        {
            // Returns only the product markup, rendered through the _Products partial, so a page
            // can refresh the list without a full reload.
            List<ProductoDto> model = _service.GetProduct(idProductor, idTotem);
            return PartialView("_Products", model);
        }

        

        /// <summary>
        /// Sets up the same flag and ViewBag values as Dashboard but passes no model; the rows come
        /// later from GetProductValues.
        /// </summary>
        public ActionResult Products(int idProductor, int IdTotem, string pais, string moneda, bool isDecimal)
        {
            var bandera = "../Content/Totem/Images/sin_imagen.png";
            if (pais == "CHILE")
            {
                bandera = "../Content/Totem/Images/bandera_chile.png";
            };
            if (pais == "PARAGUAY")
            {
                bandera = "../Content/Totem/Images/bandera_paraguay.png";
            };
            if (pais == "PERU")
            {
                bandera = "../Content/Totem/Images/bandera_peru.png";
            };

            
            ViewBag.Version = version;
            ViewBag.Bandera = bandera;
            ViewBag.IdProductor = idProductor;
            ViewBag.IdTotem = IdTotem;
            ViewBag.Pais = pais;
            ViewBag.Moneda = moneda;
            ViewBag.IsDecimal = isDecimal;

            return View();
        }


        /// <summary>
        /// Shell page for the sales table. It sets the same ViewBag values as Products, and its
        /// rows come from GetSalesValues.
        /// </summary>
        public ActionResult Sales(int idProductor, int IdTotem, string pais, string moneda, bool isDecimal)
        {

            var bandera = "../Content/Totem/Images/sin_imagen.png";
            if (pais == "CHILE")
            {
                bandera = "../Content/Totem/Images/bandera_chile.png";
            };
            if (pais == "PARAGUAY")
            {
                bandera = "../Content/Totem/Images/bandera_paraguay.png";
            };
            if (pais == "PERU")
            {
                bandera = "../Content/Totem/Images/bandera_peru.png";
            };


            ViewBag.Version = version;
            ViewBag.Bandera = bandera;
            ViewBag.IdProductor = idProductor;
            ViewBag.IdTotem = IdTotem;
            ViewBag.Pais = pais;
            ViewBag.Moneda = moneda;
            ViewBag.IsDecimal = isDecimal;


            return View();
        }

        public ActionResult GetProductValues(DataTableFilterDto filter, int idProductor, int idTotem, string moneda, bool isDecimal)
        {
            // "N0" shows whole units with grouping; "F" shows fixed decimals once the value has
            // been divided by 100.
            var formato = "N0";

            if (isDecimal)
            {
                formato = "F";
            }
            var sortColumnIndex = Convert.ToInt32(Request["iSortCol_0"]);
            var sortDirection = Request["sSortDir_0"];

            // The sort direction is read from the sSortDir_0 request field and passed to the
            // service with the filter. The full result is counted before paging.
            var result = _service.GetProductValues(filter, sortDirection, idProductor, idTotem, moneda);
            var count = result.Count();

            // Pages the rows in memory: with iDisplayStart 20 and iDisplayLength 10, rows 21 to 30
            // are returned.
            var values = result.Skip(filter.iDisplayStart).Take(filter.iDisplayLength);
            // The price is prefixed with the currency and a space. With currency "$" and stored
            // price "1990", isDecimal gives "$ 19.90", and otherwise it gives "$ 1,990" under
            // en-US.
            var data = values.Select(a => new { a.idproducto, a.nombre, a.descripcion, precio = isDecimal ? (moneda + " "  + (Convert.ToDecimal(a.precio) / 100).ToString(formato)): (moneda + " " + Convert.ToDecimal(a.precio).ToString(formato)), a.idcategoria, a.imagen });
            // sEcho is echoed back so the client can match the reply to its request. Both totals
            // are the count of the unpaged result.
            return Json(new { sEcho = filter.sEcho, iTotalRecords = count, iTotalDisplayRecords = result.Count(), aaData = data }, JsonRequestBehavior.AllowGet);
        }


        public ActionResult GetSalesValues(DataTableFilterDto filter,string idtotem, string moneda, bool isDecimal)
        {
            var formato = "N0";

            if (isDecimal)
            {
                formato = "F";
            }
            var sortColumnIndex = Convert.ToInt32(Request["iSortCol_0"]);
            var sortDirection = Request["sSortDir_0"];

            // Unlike products, sales are looked up by the kiosk id alone, passed on as a string.
            var result = _service.GetSalesValues(filter, sortDirection , idtotem);
            var count = result.Count();

            var values = result.Skip(filter.iDisplayStart).Take(filter.iDisplayLength);
            // The quoted separators in the date pattern keep the slashes and " - " fixed whatever
            // the culture, giving day/month/year - hours:minutes:seconds. GrandTotal is formatted
            // the same way as product prices.
            var data = values.Select(a => new { a.IdSales, Date = a.Date.ToString("dd'/'MM'/'yyyy' - 'HH:mm:ss"), a.IdTransaccion, a.Qty, GrandTotal = isDecimal? ( moneda + " "+ (Convert.ToDecimal(a.GrandTotal) / 100).ToString(formato)): (moneda + " " + Convert.ToDecimal(a.GrandTotal).ToString(formato)), a.WichPaid, a.ErrorLog });
            return Json(new { sEcho = filter.sEcho, iTotalRecords = count, iTotalDisplayRecords = result.Count(), aaData = data }, JsonRequestBehavior.AllowGet);
        }
    }
}
