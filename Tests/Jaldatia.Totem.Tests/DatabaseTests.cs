/*
 * Checks how ServiceImpl stores sales in the central TotemEntities database and in the
 * LocalEntities copy. It also checks how ServiceImpl lists today's sales and how it answers from
 * cached data when the web services cannot be reached. Sales are made either through the totem
 * controller or directly through UpdateSales, and rows are then found by their Insercion value.
 * One test breaks the central sales table by renaming it and restores it in a finally block, so
 * later tests see the table again.
 */
using System;
using System.Linq;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Implementations.WebServices;
using Jaldatia.Totem.Data.Entities;
using Xunit;

namespace Jaldatia.Totem.Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            TestPrinter.Clear();
        }

        [Fact]
        public void SaleLandsInBothDatabasesWithItsTransactionId()
        {
            var venta = KioskTests.Venta("CHILE", 12345, "1", "10");

            Assert.True(KioskTests.Result(KioskTests.Totem().PinPadChile(venta)).Ok, venta.ErrorLog);

            // The newest sent transaction's id_transaccion is the Insercion key stored with the
            // sale in both databases.
            var id = (string)TestSettings.Transacciones().Last()["id_transaccion"];
            using (var totem = new TotemEntities())
            using (var local = new LocalEntities())
            {
                // Rows are pulled into memory before ordering by IdSales, because several rows may
                // share an Insercion; Last takes the one with the highest IdSales.
                var central = totem.Sales.Where(s => s.Insercion == id).ToList().OrderBy(s => s.IdSales).Last();
                var propia = local.Sales.Where(s => s.Insercion == id).ToList().OrderBy(s => s.IdSales).Last();
                Assert.Equal(12345, central.GrandTotal);
                Assert.Equal("Tarjeta", central.WichPaid);
                Assert.Equal("VI", central.MedioPago);
                // Both databases must hold the same six-character transaction code.
                Assert.Equal(central.Transaccion, propia.Transaccion);
                Assert.Equal(6, central.Transaccion.Length);
            }
        }

        [Fact]
        public void SaleIsKeptLocallyWhenTheCentralDatabaseFails()
        {
            // Ticks give an Insercion value unique to this run, so Single below finds only this
            // sale.
            var insercion = DateTime.Now.Ticks.ToString();
            using (var totem = new TotemEntities())
            {
                // Renaming the table makes the central insert fail while the local database stays
                // usable.
                totem.Database.ExecuteSqlCommand("ALTER TABLE sales RENAME TO sales_fuera");
                try
                {
                    // The local row must still carry transaction code 654321 under this Insercion
                    // after the central write fails.
                    new ServiceImpl().UpdateSales(KioskTests.Venta("CHILE", 4000, "1", "10"), "654321", insercion, "VI");
                }
                finally
                {
                    // Restoring inside finally puts the table back even when UpdateSales throws.
                    totem.Database.ExecuteSqlCommand("ALTER TABLE sales_fuera RENAME TO sales");
                }
            }

            using (var local = new LocalEntities())
            {
                Assert.Equal("654321", local.Sales.Single(s => s.Insercion == insercion).Transaccion);
            }
        }

        [Fact]
        public void GetSalesValuesListsTodaysSalesWithAnInsertionId()
        {
            var service = new ServiceImpl();
            // Three sales are recorded: cash with Insercion 9001, a Paraguay card sale with 9002,
            // and one of 900 with no Insercion at all.
            var efectivo = KioskTests.Venta("CHILE", 500, "1", "10");
            efectivo.IsCash = true;
            service.UpdateSales(efectivo, null, "9001", null);
            service.UpdateSales(KioskTests.Venta("PARAGUAY", 700, "1", "10"), "123456", "9002", "VISA");
            service.UpdateSales(KioskTests.Venta("CHILE", 900, "1", "10"), null, null, null);

            // Empty filters list totem "1" in ascending or descending order. The sSearch filters
            // narrow the list by country or by payment kind.
            var todas = service.GetSalesValues(new DataTableFilterDto(), "asc", "1").ToList();
            var inversa = service.GetSalesValues(new DataTableFilterDto(), "desc", "1").ToList();
            var paraguay = service.GetSalesValues(new DataTableFilterDto { sSearch = "PARAGUAY" }, "asc", "1").ToList();
            var enEfectivo = service.GetSalesValues(new DataTableFilterDto { sSearch = "Efectivo" }, "asc", "1").ToList();

            // The 900 sale has no Insercion, so it must be left out of the list.
            Assert.DoesNotContain(todas, s => s.GrandTotal == 900);
            Assert.All(todas, s => Assert.Equal(DateTime.Today, s.Date.Date));
            // Descending order must be the exact reverse of ascending.
            Assert.Equal(todas.Select(s => s.GrandTotal).Reverse(), inversa.Select(s => s.GrandTotal));
            // Every row found by the PARAGUAY search must total 700. Distinct allows several such
            // rows from repeated runs of this test.
            Assert.Equal(new long[] { 700 }, paraguay.Select(s => s.GrandTotal).Distinct());
            Assert.All(enEfectivo, s => Assert.Equal("Efectivo", s.WichPaid));
            Assert.Contains(enEfectivo, s => s.GrandTotal == 500);
        }

        [Fact]
        public void WithoutTheServicesTheCacheAnswers()
        {
            // The online calls answer first, so the cache holds their data. The second instance
            // has urlServices pointed at a closed local port, so its answers can only come from
            // that cache.
            var online = new ServiceImpl();
            var config = online.GetInitialConfig(KioskTests.MacChile);
            var categorias = online.GetCategories(10);
            var productos = online.GetProduct(10, 1);
            var extras = online.GetExtras(10);
            var pagos = online.GetPayment(1);

            var offline = TestSettings.Set(new ServiceImpl(), "urlServices", "http://127.0.0.1:9/api/");

            var offlineConfig = offline.GetInitialConfig(KioskTests.MacChile);
            Assert.Equal(config.id_totem, offlineConfig.id_totem);
            Assert.Equal("1", config.anticipa);
            Assert.Equal("1", offlineConfig.qr);
            Assert.Equal(categorias.Select(c => c.nombre), offline.GetCategories(10).Select(c => c.nombre));
            // Products and extras are compared after sorting, so the cache may return them in
            // another order. Categories and payments must keep their order.
            Assert.Equal(productos.Select(p => p.nombre).OrderBy(n => n), offline.GetProduct(10, 1).Select(p => p.nombre).OrderBy(n => n));
            Assert.Equal(extras.Select(e => e.imagen).OrderBy(n => n), offline.GetExtras(10).Select(e => e.imagen).OrderBy(n => n));
            Assert.Equal(pagos.Select(p => p.nombre), offline.GetPayment(1).Select(p => p.nombre));
        }
    }
}
