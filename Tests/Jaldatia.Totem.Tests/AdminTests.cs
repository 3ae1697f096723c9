/*
 * Exercises the AdminLte controller's dashboard, chart, support, product table and closing-report
 * actions against the seeded data. Most tests first record a Chilean card sale through the totem
 * controller with VentaChile, so the admin figures have at least one sale from today to count.
 * GetProductValues is driven through a local helper. That helper parses one query string into both
 * the request and a DataTableFilterDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Web.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaldatia.Totem.Tests
{
    public class AdminTests
    {
        public AdminTests()
        {
            // xUnit builds a new instance for every test, so clearing here leaves only this test's
            // output in TestPrinter.
            TestPrinter.Clear();
        }

        /// <summary>
        /// Records a 20000 sale on totem "1" for producer "10" in Chile. If the pin pad result is
        /// not Ok, it fails the calling test with the sale's ErrorLog. Later assertions rely on
        /// that amount having been stored.
        /// </summary>
        private static void VentaChile()
        {
            var venta = KioskTests.Venta("CHILE", 20000, "1", "10");
            Assert.True(KioskTests.Result(KioskTests.Totem().PinPadChile(venta)).Ok, venta.ErrorLog);
        }

        [Fact]
        public void DashboardCountsProductsAndTodaysSales()
        {
            VentaChile();
            var admin = new AdminLteController();

            var view = (ViewResult)admin.Dashboard(1, 10, "CHILE", "$", false);

            // Three seeded products are expected both in the model list and in
            // ViewBag.TotalProduct.
            Assert.Equal(3, ((List<ProductoDto>)view.Model).Count);
            Assert.Equal(3, admin.ViewBag.TotalProduct);
            // TotalSales is only checked to be at least one, since other tests add sales to the
            // same databases.
            Assert.True(admin.ViewBag.TotalSales >= 1);
            Assert.NotEqual("0", admin.ViewBag.TodaySales);
            Assert.Equal("../Content/Totem/Images/bandera_chile.png", admin.ViewBag.Bandera);
        }

        [Fact]
        public void ForMorrisChartsAddUpTheKeptSales()
        {
            VentaChile();
            var admin = new AdminLteController();

            // ForMorris gives one row per day of the current month and ForMorris2 one row per
            // month. Both are unwrapped from JsonResult.Data as jagged object arrays.
            var dias = (object[][])((JsonResult)admin.ForMorris(10, 1)).Data;
            var meses = (object[][])((JsonResult)admin.ForMorris2(10, 1)).Data;

            Assert.Equal(DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month), dias.Length);
            // Day rows are zero-based, so today's row is Day - 1. Its second column is the day's
            // total, which must include the 20000 sale just made.
            var hoy = (long)dias[DateTime.Today.Day - 1][1];
            Assert.True(hoy >= 20000);
            Assert.Equal(12, meses.Length);
            // The current month's value in the monthly series must equal the sum of all daily
            // totals. For example, days of 20000 and 5000 give a month value of 25000.
            Assert.Equal(dias.Sum(d => (long)d[1]), (long)meses[DateTime.Today.Month - 1][0]);
        }

        [Fact]
        public void SupportIsAcknowledged()
        {
            Assert.Equal(true, ((JsonResult)new AdminLteController().Support(1)).Data);
        }

        [Fact]
        public void GetProductValuesSearchesSortsPagesAndFormatsPrices()
        {
            // Builds a controller whose request carries the whole query string, so parameters not
            // copied into the filter, such as sSortDir_0, are still available from the request.
            // Only sSearch, iDisplayStart and iDisplayLength go into the filter; sEcho, start and
            // length have defaults.
            JObject Valores(string query, int productor, int totem, string moneda, bool isDecimal)
            {
                var admin = TestSettings.WithRequest(new AdminLteController(), query);
                var filtro = new DataTableFilterDto { sEcho = "1", iDisplayStart = 0, iDisplayLength = 10 };
                // Each pair is split on '='. Every query used below gives each pair a value, which
                // the par[1] indexing requires.
                foreach (var par in query.Split('&').Select(p => p.Split('=')))
                {
                    if (par[0] == "sSearch") filtro.sSearch = par[1];
                    if (par[0] == "iDisplayStart") filtro.iDisplayStart = int.Parse(par[1]);
                    if (par[0] == "iDisplayLength") filtro.iDisplayLength = int.Parse(par[1]);
                }
                return TestSettings.Json(admin.GetProductValues(filtro, productor, totem, moneda, isDecimal));
            }

            // The four calls cover a search for VIP, a descending sort, and a one-row page at
            // offset 1. The last is producer 20 on totem 2 with decimal prices in S/.
            var busqueda = Valores("sSearch=VIP&sSortDir_0=asc", 10, 1, "$", false);
            var descendente = Valores("sSortDir_0=desc", 10, 1, "$", false);
            var pagina = Valores("sSortDir_0=asc&iDisplayStart=1&iDisplayLength=1", 10, 1, "$", false);
            var decimales = Valores("sSearch=General&sSortDir_0=asc", 20, 2, "S/", true);

            // iTotalRecords counts rows after the search but before paging: one VIP match here,
            // three for the unsearched page below.
            Assert.Equal(1, (int)busqueda["iTotalRecords"]);
            // Whole-currency prices are the currency, a space and the amount in "N0" format, so
            // 35000 shows group separators and no decimals.
            Assert.Equal("$ " + 35000m.ToString("N0"), (string)busqueda["aaData"][0]["precio"]);
            Assert.Equal(new[] { 103, 102, 101 }, descendente["aaData"].Select(p => (int)p["idproducto"]));
            Assert.Equal(3, (int)pagina["iTotalRecords"]);
            // Descending order gives 103, 102, 101, so ascending order starting at offset 1 with
            // length 1 yields only 102.
            Assert.Equal(102, (int)pagina["aaData"].Single()["idproducto"]);
            // With isDecimal true the price uses "F", giving two decimals such as 15.50.
            Assert.Equal("S/ " + 15.50m.ToString("F"), (string)decimales["aaData"][0]["precio"]);
        }

        [Theory]
        [InlineData(1, "$", "CHILE", "$ ")]
        [InlineData(3, "Gs", "PARAGUAY", "Gs ")]
        [InlineData(2, "S/", "PERU", "S/ ")]
        public void ReportServicePrintsTheClosingReport(int idTotem, string moneda, string pais, string prefijo)
        {
            // A cash sale of 1550 on the given totem, with the producer id ten times the totem id
            // (1→10, 2→20, 3→30).
            var venta = KioskTests.Venta(pais, 1550, idTotem.ToString(), (idTotem * 10).ToString());
            venta.IsCash = true;
            // PinPadParaguay is used for every country here only to record the cash sale; its
            // result is not checked. Clearing the printer afterwards leaves only the report's
            // lines.
            KioskTests.Totem().PinPadParaguay(venta, null);
            TestPrinter.Clear();

            // The report date is today in yyyy-MM-dd form, so the report covers the sale just
            // recorded.
            var result = ((JsonResult)new AdminLteController().ReportService(idTotem, moneda, pais, DateTime.Now.ToString("yyyy-MM-dd"))).Data;

            Assert.Equal(true, result);
            var lineas = TestPrinter.Lines();
            Assert.Contains("                REPORTE DE TRANSACCIONES", lineas);
            Assert.Contains(lineas, l => l.StartsWith("TOTEM NUMERO:") && l.EndsWith(" " + idTotem));
            // The TOTAL line is cut after its six-character "TOTAL:" label and trimmed, leaving
            // the currency prefix and the amount.
            var total = lineas.Single(l => l.StartsWith("TOTAL:")).Substring(6).Trim();
            Assert.StartsWith(prefijo, total);
            // Peru totals must show two decimals after a dot or comma. Other countries only need a
            // prefix, a space, then digits with separators.
            Assert.Matches(pais == "PERU" ? @"^S/ \d+[.,]\d\d$" : @"^\S+ [\d.,]+$", total);
            Assert.Contains(lineas, l => l.StartsWith("Entrada General"));
        }
    }
}
