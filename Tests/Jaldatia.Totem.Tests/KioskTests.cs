/*
 * Drives the totem controller through the kiosk flow. It loads the visor for each country's MAC,
 * sells through the Chile, Peru and Paraguay pin pads, prints, redeems Anticipa tokens and
 * validates a Paraguayan RUC. Totem builds a controller with its mac field set through
 * TestSettings.Set, Result unwraps the GenericJsonResult, and Venta adapts the fixture cart from
 * PinPadChileTests to a country, totem and producer. Other test classes reuse these helpers. Sent
 * transactions are counted before and after each sale, so the checks hold however many sales
 * earlier tests added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Data.Entities;
using Jaldatia.Totem.Web.Controllers;
using Jaldatia.Totem.Web.Models;
using Xunit;

namespace Jaldatia.Totem.Tests
{
    public class KioskTests
    {
        /// <summary>
        /// MAC addresses of the three seeded totems: Chile, Peru and Paraguay.
        /// </summary>
        public const string MacChile = "00-11-22-33-44-01";
        public const string MacPeru = "00-11-22-33-44-02";
        public const string MacParaguay = "00-11-22-33-44-03";

        public KioskTests()
        {
            TestPrinter.Clear();
        }

        public static TotemController Totem(string mac = MacChile)
        {
            // Sets the controller's mac field, which is how the tests choose a country's totem;
            // Chile is the default.
            return TestSettings.Set(new TotemController(), "mac", mac);
        }

        public static GenericJsonResult Result(JsonResult json)
        {
            return (GenericJsonResult)json.Data;
        }

        public static DataVisor Venta(string pais, int total, string idTotem, string idProductor)
        {
            // Starts from the fixed cart and settings of PinPadChileTests.Venta and overrides only
            // country, totem and producer.
            var venta = PinPadChileTests.Venta(total);
            venta.Country = pais;
            venta.IdTotem = idTotem;
            venta.IdProductor = idProductor;
            return venta;
        }

        [Theory]
        [InlineData(MacChile, "CHILE", "$", "Tarjeta")]
        [InlineData(MacPeru, "PERU", "S/", "VisaNet,ProcesosMC")]
        [InlineData(MacParaguay, "PARAGUAY", "Gs", "Tarjeta,Efectivo")]
        public void VisorShowsTheTotemsCatalogueAndPayments(string mac, string pais, string moneda, string pagos)
        {
            var totem = Totem(mac);

            Assert.IsType<ViewResult>(totem.Visor());

            Assert.Equal(pais, totem.ViewBag.Pais);
            Assert.Equal(moneda, totem.ViewBag.Moneda);
            // Each totem must show two categories and three products; extras only need to be
            // non-empty.
            Assert.Equal(2, ((List<CategoryDto>)totem.ViewBag.IdCategoria).Count);
            Assert.Equal(3, ((List<ProductoDto>)totem.ViewBag.IdProducto).Count);
            Assert.NotEmpty((List<AdicionalesDto>)totem.ViewBag.IdExtra);
            // Payment names are joined in list order, so the order is checked too, for example
            // "Tarjeta,Efectivo" for Paraguay.
            Assert.Equal(pagos, string.Join(",", ((List<PaymentDto>)totem.ViewBag.Payment).Select(p => p.nombre)));
            // Only Peru uses decimal prices.
            Assert.Equal(pais == "PERU", (bool)totem.ViewBag.IsDecimal);
        }

        [Fact]
        public void VisorWithAnUnknownMacAndAnEmptyCacheCannotStart()
        {
            using (var local = new LocalEntities())
            {
                // Emptying the local InitialConfig cache leaves an unknown MAC with nothing to
                // fall back on, so Visor must throw.
                local.InitialConfig.RemoveRange(local.InitialConfig);
                local.SaveChanges();
            }

            var ex = Assert.Throws<Exception>(() => Totem("00-00-00-00-00-00").Visor());
            Assert.Equal("No se puede iniciar la App.", ex.Message);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(0)]
        public void PinPadChileSellsPrintsAndSendsTheTransaction(int printFirst)
        {
            var antes = TestSettings.Transacciones().Count;
            var venta = Venta("CHILE", 11500, "1", "10");
            // With PrintFirst 1, the exchange ticket header is printed. With 0, the header must be
            // absent from the captured lines.
            venta.PrintFirst = printFirst;

            var result = Result(Totem().PinPadChile(venta));

            Assert.True(result.Ok, venta.ErrorLog);
            Assert.True(result.IsTransValid);
            var transacciones = TestSettings.Transacciones();
            Assert.Equal(antes + 1, transacciones.Count);
            Assert.Equal("11500", (string)transacciones.Last()["monto"]);
            Assert.Equal("VI", (string)transacciones.Last()["marca"]);
            // The Chile total prints as whole pesos with a dot group separator, right-aligned
            // after the $ sign.
            Assert.Contains(TestPrinter.Lines(), l => l.StartsWith("TOTAL:") && l.EndsWith("$     11.500"));
            Assert.Equal(printFirst == 1, TestPrinter.Lines().Contains("             TICKET DE CANJE"));
        }

        [Fact]
        public void PinPadChileWithoutPrintFirstReportsOnlyPrintErrors()
        {
            var sinPinPad = Venta("CHILE", 11500, "1", "10");
            sinPinPad.PrintFirst = 0;
            var sinCodigo = Venta("CHILE", 11500, "1", "10");
            sinCodigo.PrintFirst = 0;
            sinCodigo.CodigoValidacion = null;

            // The first sale runs with the controller's isPinPad field turned off. The second
            // keeps the pin pad but has no validation code. Only that missing code must produce an
            // error, and its message is returned in Data.
            var impreso = Result(TestSettings.Set(Totem(), "isPinPad", false).PinPadChile(sinPinPad));
            var noImpreso = Result(Totem().PinPadChile(sinCodigo));

            Assert.True(impreso.Ok, (string)impreso.Data);
            Assert.False(noImpreso.Ok);
            Assert.Equal("No se ha configurado el código de validación.", noImpreso.Data);
        }

        [Fact]
        public void CashSalesWithoutACardResultAreSent()
        {
            // Cash sales pass null for the card result and must still come back with a transaction
            // id.
            var service = new Core.Implementations.WebServices.ServiceImpl();
            var chile = Venta("CHILE", 3000, "1", "10");
            chile.IsCash = true;
            var peru = Venta("PERU", 1550, "2", "20");
            peru.IsCash = true;

            Assert.NotNull(service.SendTransactionsChile(chile, null).id_transaccion);
            Assert.NotNull(service.SendTransactionsPeru(peru, null).id_transaccion);
        }

        [Theory]
        [InlineData("VisaNet")]
        [InlineData("ProcesosMC")]
        public void PinPadPeruSellsWithEachTerminal(string medioPago)
        {
            var antes = TestSettings.Transacciones().Count;
            var venta = Venta("PERU", 1550, "2", "20");
            // TipoVoucher "1" prints one exchange ticket per unit, so the cart's three units give
            // three TICKET DE CANJE headers.
            venta.TipoVoucher = "1";
            venta.MedioPago = medioPago;

            var result = Result(Totem(MacPeru).PinPadPeru(venta));

            Assert.True(result.Ok, venta.ErrorLog);
            Assert.True(result.IsTransValid);
            Assert.Equal(antes + 1, TestSettings.Transacciones().Count);
            Assert.Equal(3, TestPrinter.Lines().Count(l => l == "             TICKET DE CANJE"));
            // The 1550 amount prints as "S/ 15.50" after "TOTAL: " padded to 34 columns. Only the
            // VisaNet voucher contains that line.
            Assert.Equal(medioPago == "VisaNet", TestPrinter.Lines().Contains("TOTAL: ".PadRight(34) + "S/ 15.50"));
        }

        [Fact]
        public void PinPadParaguayByCardAndInCashWithRuc()
        {
            var antes = TestSettings.Transacciones().Count;
            // A card sale with no RUC comes first, then a cash sale invoiced to the RUC that
            // ValidateRuc found.
            var tarjeta = Result(Totem(MacParaguay).PinPadParaguay(Venta("PARAGUAY", 66000, "3", "30"), null));
            var ruc = (DataRucDto)Result(Totem(MacParaguay).ValidateRuc("80012345")).Data;
            var venta = Venta("PARAGUAY", 66000, "3", "30");
            venta.IsCash = true;
            var efectivo = Result(Totem(MacParaguay).PinPadParaguay(venta, ruc));

            Assert.True(tarjeta.Ok, (string)tarjeta.Data);
            Assert.True(efectivo.Ok, venta.ErrorLog);
            var transacciones = TestSettings.Transacciones();
            Assert.Equal(antes + 2, transacciones.Count);
            // transacciones[antes] is the first of the two new entries, the card sale, and it must
            // carry an authorization code.
            Assert.Equal("Tarjeta", (string)transacciones[antes]["wich_pay"]);
            Assert.False(string.IsNullOrEmpty((string)transacciones[antes]["codigo_autorizacion"]));
            Assert.Equal("Efectivo", (string)transacciones.Last()["wich_pay"]);
            Assert.Equal("Factura", (string)transacciones.Last()["documento"]);
            // The invoice rut is the RUC and its check digit "6" joined by a hyphen.
            Assert.Equal("80012345-6", (string)transacciones.Last()["rut"]);
        }

        [Fact]
        public void PinPadParaguayShowsTheBackendsRefusal()
        {
            // A zero amount is refused by the backend. The user sees a generic two-line message,
            // while the backend's reason goes into ErrorLog.
            var venta = Venta("PARAGUAY", 0, "3", "30");

            var result = Result(Totem(MacParaguay).PinPadParaguay(venta, null));

            Assert.False(result.Ok);
            Assert.Equal("No fue posible realizar\nla transacción.", result.Data);
            Assert.Equal("Monto no permitido.", venta.ErrorLog);
        }

        [Fact]
        public void AnticipaTokenPrintsOnceAndIsThenRefused()
        {
            // The same token is redeemed twice: the first call must succeed, and the second must
            // fail with a message.
            var primera = Result(Totem().Anticipa("ANT-CL-0001", 10, 1, "voucher.png", "EPSON1"));
            var segunda = Result(Totem().Anticipa("ANT-CL-0001", 10, 1, "voucher.png", "EPSON1"));

            Assert.True(primera.Ok, primera.ErrorMessage);
            Assert.False(segunda.Ok);
            Assert.False(string.IsNullOrEmpty(segunda.ErrorMessage));
        }

        [Fact]
        public void ValidateRucFindsCompaniesAndPeople()
        {
            // A company RUC returns check digit "6". A personal number returns no check digit but
            // echoes the cédula. An unknown number fails with a message.
            var empresa = (DataRucDto)Result(Totem(MacParaguay).ValidateRuc("80012345")).Data;
            var persona = (DataRucDto)Result(Totem(MacParaguay).ValidateRuc("1234567")).Data;
            var ninguno = Result(Totem(MacParaguay).ValidateRuc("99999999"));

            Assert.Equal("6", empresa.dv);
            Assert.Null(persona.dv);
            Assert.Equal("1234567", persona.resultado.cedula);
            Assert.False(ninguno.Ok);
            Assert.Equal("Contribuyente no encontrado.", ninguno.ErrorMessage);
        }
    }
}
