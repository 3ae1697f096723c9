/*
 * Checks PrinterImpl output as recorded by TestPrinter, both the printed lines and the number of
 * paper cuts. Tickets, vouchers and reports are printed for the shared fixture sale. The last test
 * points JALDATIA_PRINTER_DIR at a path where nothing can be written. It checks how each method
 * reports the failure, then restores the variable.
 */
using System.Linq;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Implementations.Outputs;
using Jaldatia.Totem.Core.Implementations.PinPad;
using Xunit;

namespace Jaldatia.Totem.Tests
{
    public class PrinterTests
    {
        public PrinterTests()
        {
            TestPrinter.Clear();
        }

        [Fact]
        public void GeneralTicketPrintsTheWholeCartInOneCut()
        {
            var venta = PinPadChileTests.Venta(11500);

            // A null return means PrintTicketsFirst succeeded. The fixture's voucher type "2"
            // prints the whole cart in a single cut.
            var error = new PrinterImpl().PrintTicketsFirst(venta);

            Assert.Null(error);
            Assert.Equal(1, TestPrinter.Cuts());
            var impreso = string.Join("\n", TestPrinter.Lines());
            Assert.Contains("TICKET DE CANJE", impreso);
            Assert.Contains("Entrada General", impreso);
            // Each line shows the unit price and quantity, as in $5000 x2.
            Assert.Contains("$5000 x2", impreso);
            Assert.Contains("Bebida", impreso);
        }

        [Fact]
        public void TicketPorProductoPrintsOneCutPerUnit()
        {
            var venta = PinPadChileTests.Venta(11500);
            // Voucher type "1" prints per unit: two entries plus one drink give three cuts, with
            // the entry name printed twice.
            venta.TipoVoucher = "1";

            new PrinterImpl().PrintTicketsFirst(venta);

            Assert.Equal(3, TestPrinter.Cuts());
            Assert.Equal(2, TestPrinter.Lines().Count(l => l == "  Entrada General"));
        }

        [Fact]
        public void VoucherPrintsTheTerminalTextInFortyColumnLines()
        {
            var venta = PinPadChileTests.Venta(11500);
            var pinPad = new PinPadChileImpl().RunPinPad(venta);

            // PrintVoucher signals success with an empty string, not null.
            var error = new PrinterImpl().PrintVoucher(pinPad.response, venta);

            Assert.Equal("", error);
            var lineas = TestPrinter.Lines();
            var total = lineas.Single(l => l.StartsWith("TOTAL:"));
            Assert.EndsWith("$     11.500", total);
            Assert.Contains(lineas, l => l.Contains(pinPad.codigo_autorizacion));
            // Every non-blank line other than the [CORTE] marker must be exactly 40 columns wide.
            Assert.All(lineas.Where(l => l != "" && l != "[CORTE]"), l => Assert.Equal(40, l.Length));
        }

        [Fact]
        public void TicketsPrintWithoutAVoucherImage()
        {
            var venta = PinPadChileTests.Venta(11500);
            venta.TicketImage = null;

            Assert.Null(new PrinterImpl().PrintTickets(venta, "1001"));
        }

        [Fact]
        public void PrinterThatCannotBeWrittenReportsItsErrorAndPrintsOnceItCan()
        {
            var impresora = new PrinterImpl();
            var carpeta = System.Environment.GetEnvironmentVariable("JALDATIA_PRINTER_DIR");
            // New files cannot be created under /proc, so printing fails while this value is set.
            System.Environment.SetEnvironmentVariable("JALDATIA_PRINTER_DIR", "/proc/no-printer");
            try
            {
                var error = impresora.PrintTicketsFirst(PinPadChileTests.Venta(11500));

                Assert.Equal("Error de Impresión", error);
                // PrintReportService throws on failure, whereas PrintTicketsFirst returns the
                // error text.
                Assert.ThrowsAny<System.Exception>(() => impresora.PrintReportService(new ReportServiceDto()));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("JALDATIA_PRINTER_DIR", carpeta);
            }

            // The same instance prints normally once the variable is restored, so the failure
            // leaves no lasting state.
            Assert.Null(impresora.PrintTicketsFirst(PinPadChileTests.Venta(11500)));
        }
    }
}
