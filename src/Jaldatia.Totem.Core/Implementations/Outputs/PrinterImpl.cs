/*
 * Prints tickets, payment vouchers and a transaction report in two ways. One draws pages with GDI+
 * through PrintDocument (PrintTickets, PrintQR). The other sends text lines through the shared
 * EscPOSPrinter object (ActionPrint, PrintVoucher, PrintVoucherPeru, PrintReportService). The
 * ESC/POS paths follow the order InitPrinter, line writes, CutPaper, SendBuffertoPrt, CloseComm,
 * and the fields sMessage and bRet carry the device's last status text and result between those
 * calls. Barcodes come from BarcodeLib, QR codes from QRCoder, and header images are downloaded
 * from the UrlVoucherImage setting. Some methods log a failure through IReport and return its
 * message; others throw.
 */
using BarcodeLib;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Helpers;
using Jaldatia.Totem.Core.Implementations.Reports;
using Jaldatia.Totem.Core.Interfaces.Outputs;
using Jaldatia.Totem.Core.Interfaces.Reports;
using Jaldatia.Totem.Resources.Core;
using QRCoder;
using System;
using System.IO;
using System.Net;
using System.Printing;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace Jaldatia.Totem.Core.Implementations.Outputs
{
    public class PrinterImpl : IPrinter
    {
        /// <summary>
        /// Set only when a page is drawn with a non-null ticketImage, and kept on the instance
        /// afterwards, so a later page without an image name draws the last downloaded header
        /// again.
        /// </summary>
        private Image headImage;
        /// <summary>
        /// Passed by ref to every device call, so it holds whatever text the last call left.
        /// PrintTicketsFirst and PrintVoucher return it, which makes that text their result.
        /// </summary>
        private string sMessage;
        /// <summary>
        /// Result of the latest InitPrinter or SendBuffertoPrt call; false makes the calling method
        /// abort.
        /// </summary>
        private bool bRet;
        /// <summary>
        /// Read once per instance from app settings; image URLs are built as this value + "/" + the
        /// image name.
        /// </summary>
        private readonly string urlVoucherImage = System.Configuration.ConfigurationManager.AppSettings["UrlVoucherImage"];
        /// <summary>
        /// One device object shared by all ESC/POS methods on this instance; PrintReportService
        /// replaces it after a failed init.
        /// </summary>
        EscPOSPrinter.EPSONTMPrinter.EscPOSPrinter TMPrinter;
        private readonly IReport _report;

        public PrinterImpl()
        {
            TMPrinter = new EscPOSPrinter.EPSONTMPrinter.EscPOSPrinter();
            bRet = false;
            sMessage = "";
            _report = new ReportImpl();
        }

        /// <summary>
        /// Returns null on success or the exception message on failure, which is also logged.
        /// Prints through one PrintDocument, either one page per product unit (TicketPorProducto)
        /// or one page for the whole cart (TicketGeneral).
        /// </summary>
        public string PrintTickets(DataVisor dataVisor, string idInsert)
        {
            Image codeImage = null;
            int i = 0;
            string nombre = "";
            string descripcion = "";
            int cantidad = 0;
            string precio = "";

            // Reused for every barcode; IncludeLabel false means the encoded text is not drawn
            // under the bars.
            var generadorCodigoBarras = new Barcode
            {
                IncludeLabel = false,
                LabelPosition = LabelPositions.BOTTOMCENTER,
                Alignment = AlignmentPositions.LEFT
            };
            try
            {
                // Both settings are required up front; throwing here lands in the catch below, so
                // the caller gets the Spanish message back as the return value.
                if (dataVisor.CodigoValidacion == null)
                {
                    throw new Exception("No se ha configurado el código de validación.");
                }

                if (dataVisor.TipoVoucher == null)
                {
                    throw new Exception("No se ha configurado el tipo de voucher.");
                }
                // Looks at local and connected queues; the first one reporting NotAvailable aborts
                // the print, even if it is not the printer that would be used.
                var printServer = new PrintServer();
                var printQueue =
                printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                foreach (var x in printQueue)
                {
                    if (x.QueueStatus.ToString() == "NotAvailable")
                    {
                        throw new Exception("Impresora no Disponible.");
                    }
                }
                using (PrintDocument pd = new PrintDocument())
                {
                    // Per-product mode: one page per unit of each cart line, with precio set to
                    // the cart total rather than the item's own price.
                    if (dataVisor.TipoVoucher == LabelPrinter.TicketPorProducto)
                    {
                        foreach (var dr in dataVisor.CartDto)
                        {
                            nombre = dr.name;
                            descripcion = dr.summary;
                            cantidad = dr.quantity;
                            precio = dataVisor.Total.ToString();

                            for (int j = 0; j < dr.quantity; j++)
                            {
                                if (dataVisor.CodigoValidacion == LabelPrinter.CodigoBarras)
                                {/*Crea código de barra o QR*/
                                    // The counter runs across all products and units, so each
                                    // barcode in one call gets a different suffix.
                                    i++;
                                    // Example: idInsert "12345" and i = 1 give "123451", padded on
                                    // the right with zeros to "123451000000". Strings already 12
                                    // or more characters long are left unchanged.
                                    String data = (idInsert + i).PadRight(12, '0');
                                    codeImage = generadorCodigoBarras.Encode(TYPE.CODE128,
                                      data, Color.Black, Color.Transparent);/*Codigo Barra Super Mercado*/
                                }

                                // The lambda captures the local variables themselves, so the
                                // values drawn are the ones they hold when Print raises PrintPage.
                                pd.PrintPage += (sender, args) => PrintTickets(nombre, descripcion, cantidad, precio, idInsert,
                                   dataVisor.TicketImage, dataVisor.Moneda, codeImage, dataVisor.TipoVoucher, args);
                                pd.Print();
                            }
                        }
                    }

                    // General mode: one page listing every cart line. The QR code encodes only
                    // idInsert, while the barcode case keeps only the code for the last value of
                    // i. If CodigoValidacion matches neither option, codeImage stays null and no
                    // code is drawn.
                    if (dataVisor.TipoVoucher == LabelPrinter.TicketGeneral)
                    {
                        foreach (var dr in dataVisor.CartDto)
                        {
                            if (dataVisor.CodigoValidacion == LabelPrinter.CodigoQR)
                            {/*Crea código de barra o QR*/
                                QRCodeGenerator qrGenerator = new QRCodeGenerator();
                                QRCodeData qrCodeData = qrGenerator.CreateQrCode(idInsert, QRCodeGenerator.ECCLevel.Q);
                                QRCode qrCode = new QRCode(qrCodeData);
                                codeImage = qrCode.GetGraphic(20);/*Codigo QR Aeropuerto*/
                            }

                            if (dataVisor.CodigoValidacion == LabelPrinter.CodigoBarras)
                            {/*Crea código de barra o QR*/
                                i++;
                                String data = (idInsert + i).PadRight(12, '0');
                                codeImage = generadorCodigoBarras.Encode(TYPE.CODE128,
                                  data, Color.Black, Color.Transparent);/*Codigo Barra Super Mercado*/
                            }

                            // Appends one line per product, for example "Tour (Adulto)  x2\n", so
                            // the page shows the whole cart as a multi-line block.
                            nombre = nombre + dr.name + " (" + dr.summary + ")  x" + dr.quantity + "\n";
                        }

                        pd.PrintPage += (sender, args) => PrintTickets(nombre, descripcion, cantidad, precio, idInsert,
                                        dataVisor.TicketImage, dataVisor.Moneda, codeImage, dataVisor.TipoVoucher, args);
                        pd.Print();
                    }
                }
                // A null return is how callers tell success from an error message.
                return null;
            }
            catch (Exception ex)
            {
                _report.WriteLog("PrinterImpl", ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// PrintPage handler that draws one ticket at fixed coordinates. TicketGeneral uses smaller
        /// fonts with the code image at y = 180; every other type uses larger fonts with the image
        /// at y = 200.
        /// </summary>
        public void PrintTickets(string nombre, string descripcion, int cantidad, string precio,
        string idTransaccion, string ticketImage, string moneda, Image codeImage, string tipoVoucher, PrintPageEventArgs e)
        {

            if (ticketImage != null)
            {
                WebClient webClient = new WebClient();
                // The image is fetched synchronously for every page that has a name, and decoded
                // from memory.
                var qr = new MemoryStream(webClient.DownloadData(urlVoucherImage + "/" + ticketImage));
                headImage = Image.FromStream(qr);
            }

            if (headImage != null) { e.Graphics.DrawImage(headImage, 0, 0, 280, 60); }/*Imagen con Numero de Ticket*/
            e.Graphics.DrawString("FECHA: " + DateTime.Now.ToShortDateString(), new Font("Agency FB", 10),
                                                                   Brushes.Black, 0f, 80f);
            e.Graphics.DrawString("HORA: " + DateTime.Now.ToString("HH:mm:ss"), new Font("Agency FB", 10),
                                                          Brushes.Black, 170f, 80f);
            e.Graphics.DrawString("ID COMPRA: " + idTransaccion, new Font("Arial", 10),
                                               Brushes.Black, 60f, 110f);

            if (tipoVoucher == LabelPrinter.TicketGeneral)
            {
                e.Graphics.DrawString(nombre, new Font("Arial", 10),/*Nombre del ticket y Servicio*/
                              Brushes.Black, 20f, 150f);
                e.Graphics.DrawString(descripcion, new Font("Arial", 8),
                                                   Brushes.Black, 20f, 180f);
                // The code image is skipped when none was generated or when the transaction id is
                // the literal "SIN SERVICIO".
                if (codeImage != null && idTransaccion != "SIN SERVICIO") { e.Graphics.DrawImage(codeImage, 40, 180, 300, 60); }
            }
            else
            {
                e.Graphics.DrawString(nombre, new Font("Arial", 15),/*Nombre del ticket y Precio*/
                                             Brushes.Black, 20f, 140f);
                e.Graphics.DrawString(descripcion, new Font("Arial", 12),
                                                   Brushes.Black, 20f, 165f);
                if (codeImage != null && idTransaccion != "SIN SERVICIO") { e.Graphics.DrawImage(codeImage, 40, 200, 300, 60); }
            }

            e.Graphics.DrawString("Ticket válido sólo para la fecha indicada.", new Font("Arial", 8),
                                                       Brushes.Black, 40f, 270f);
            e.Graphics.DrawString("https://www.tickets.example", new Font("Arial", 12),
                                                   Brushes.Black, 45f, 290f);

        }

        /// <summary>
        /// ESC/POS variant of ticket printing: one receipt for the whole cart, or one receipt per
        /// unit, each produced by ActionPrint. sMessage is seeded from ErrorLog, but the device
        /// calls overwrite it, so the return value is the device's last text. It becomes "Error de
        /// Impresión" only when a failure occurs and ErrorLog is neither "" nor "0".
        /// </summary>
        public string PrintTicketsFirst(DataVisor dataVisor)
        {
            String itemSeleccionado = "";
            sMessage = dataVisor.ErrorLog;
            List<string> reporteImpresion = new List<string>();
            try
            {

                if (dataVisor.TipoVoucher == LabelPrinter.TicketGeneral)
                {
                    reporteImpresion.Add("");
                    reporteImpresion.Add("FECHA: " + DateTime.Now.ToString("dd-MM-yyyy") + "          HORA: " + DateTime.Now.ToString("hh:mm:ss"));
                    reporteImpresion.Add("");
                    reporteImpresion.Add("                  TICKET DE CANJE");
                    reporteImpresion.Add("");

                    foreach (var dr in dataVisor.CartDto)
                    {
                        // Each product becomes a four-line block, for example "Tour\n (Adulto)
                        // \n$5000 x2\n\n".
                        itemSeleccionado = itemSeleccionado + dr.name + "\n" + " (" + dr.summary + ") " + "\n" + dataVisor.Moneda + dr.price + " x" + dr.quantity + "\n" + "" + "\n";
                    }
                    reporteImpresion.Add(itemSeleccionado);
                    reporteImpresion.Add("");
                    reporteImpresion.Add("");
                    reporteImpresion.Add("Ticket valido solo para la fecha indicada.");
                    reporteImpresion.Add("         https://www.tickets.example");
                    reporteImpresion.Add("");

                    // Only the accumulated text is printed. With nombre and descripcion null,
                    // ActionPrint's "  " + null lines come out as two blank spaces.
                    ActionPrint(dataVisor.ErrorLog, itemSeleccionado, null, null);
                }

                if (dataVisor.TipoVoucher == LabelPrinter.TicketPorProducto)
                {
                    foreach (var dr in dataVisor.CartDto)
                    {
                        String nombre = dr.name;
                        String descripcion = dr.summary;
                        // One receipt per unit: a quantity of 3 sends three complete receipts,
                        // each with its own init, cut and close.
                        for (int j = 0; j < dr.quantity; j++)
                        {
                            ActionPrint(dataVisor.ErrorLog, null, nombre, descripcion);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes the port here because ActionPrint throws before reaching its own
                // CloseComm.
                TMPrinter.CloseComm(ref sMessage);
                _report.WriteLog("PrinterImpl => PrintTicketsFirst => ", ex.Message);
                if (ex.InnerException != null) { _report.WriteLog("PrinterImpl => PrintTicketsFirst => ", ex.InnerException.Message); }
                /*2 Dato es que si existe un error anterior no se mostrará este mensaje erroneo*/

                if (dataVisor.ErrorLog != "" && dataVisor.ErrorLog != "0")
                {
                    sMessage = "Error de Impresión";
                }
            }

            return sMessage;
        }

        /// <summary>
        /// Prints one complete receipt and throws on an init or send failure; the caller's catch is
        /// left to close the port. When errorLog is "0", the thrown message is replaced with "0".
        /// </summary>
        public void ActionPrint(string errorLog, string resumen, string nombre, string descripcion)
        {
            bRet = TMPrinter.InitPrinter(0, "5", ref sMessage);

            if (!bRet)
            {
                /*2 Dato es que si existe un error anterior no se mostrará este mensaje erroneo*/
                if (errorLog == "0") { sMessage = errorLog; }
                throw new Exception(sMessage);
            }

            TMPrinter.ResetPrinter(ref sMessage);

            TMPrinter.PrintLogo(1);

            TMPrinter.setFontType(0, ref sMessage);//A Normal - B Mas pequeño
            TMPrinter.setEmphasizedMode(0, ref sMessage);
            TMPrinter.setDoubleWidth(0, ref sMessage);

            // The quoted slashes make the date print with a literal "/" whatever the culture's
            // date separator is.
            List<string> reporteImpresion = new List<string> { "" };
            reporteImpresion.Add("FECHA: " + DateTime.Now.ToString("dd'/'MM'/'yyyy") + "           HORA: " + DateTime.Now.ToString("HH:mm:ss"));
            reporteImpresion.Add("");
            reporteImpresion.Add("             TICKET DE CANJE");
            reporteImpresion.Add("");
            reporteImpresion.Add("");

            foreach (var dr in reporteImpresion)
            {
                TMPrinter.WriteLine(dr, ref sMessage);
            }
            // Double width is turned on only for the detail block and switched off again before
            // the footer.
            TMPrinter.setDoubleWidth(1, ref sMessage);

            List<string> detalle = new List<string>();
            // Each detail line is indented by two spaces; a null argument yields a line of just
            // those spaces.
            detalle.Add("  " + resumen);
            detalle.Add("  " + nombre);
            detalle.Add("  " + descripcion);
            foreach (var dr in detalle)
            {
                TMPrinter.WriteLine(dr, ref sMessage);
            }

            TMPrinter.setDoubleWidth(0, ref sMessage);

            List<string> resumenesParrafos = new List<string> { "", "" };
            resumenesParrafos.Add("Ticket valido solo para la fecha indicada.");
            resumenesParrafos.Add("         https://www.tickets.example");
            resumenesParrafos.Add("");

            foreach (var dr in resumenesParrafos)
            {
                TMPrinter.WriteLine(dr, ref sMessage);
            }


            TMPrinter.CutPaper(1, 5, ref sMessage);

            // Its result decides success; on failure the method throws before CloseComm, as with
            // InitPrinter.
            bRet = TMPrinter.SendBuffertoPrt(ref sMessage);

            if (!bRet)
            {
                /*2 Dato es que si existe un error anterior no se mostrará este mensaje erroneo*/
                if (errorLog == "0") { sMessage = errorLog; }
                throw new Exception(sMessage);
            }
            TMPrinter.CloseComm(ref sMessage);
        }

        /// <summary>
        /// Prints a card payment voucher from a pipe-delimited response, whose field at index 15
        /// holds the receipt text as 40-character rows. When sresponse is null, or ErrorLog is "0",
        /// a fixed response string is used instead. Returns sMessage: the device's last text on
        /// success, or the exception message on failure.
        /// </summary>
        public string PrintVoucher(string sresponse, DataVisor dataVisor)
        {
            string ReadVoucherTmp = string.Empty;
            string Rs_fechaTransmision = DateTime.Now.ToString("dd'/'MM'/'yy");
            string Rs_horaTransmision = DateTime.Now.ToString("HH:mm:ss");
            // Next business date: one day ahead, or three on Friday and two on Saturday, so it
            // always falls on Monday to Friday. DayOfWeek.ToString gives the English enum name
            // regardless of culture.
            string Rs_fechaLocal = DateTime.Now.AddDays(1).ToString("dd'-'MM'-'yyyy");
            string day = DateTime.Now.DayOfWeek.ToString();
            if (day == "Friday")
            {
                Rs_fechaLocal = DateTime.Now.AddDays(3).ToString("dd'-'MM'-'yyyy");
            }
            if (day == "Saturday")
            {
                Rs_fechaLocal = DateTime.Now.AddDays(2).ToString("dd'-'MM'-'yyyy");
            }
            string rs_importe = dataVisor.Total.ToString();
            // Pads the TOTAL row to 40 columns. For example, a total of 15000 (5 chars) gives 27
            // spaces, and 6 + 27 + 2 + 5 = 40. A total longer than 32 characters makes PadRight
            // throw, which ends up as the returned message.
            string space = "".PadRight(32 - rs_importe.Length);
            int i = 0;

            try
            {
                string linea = string.Empty;

                if (sresponse == null && dataVisor.ErrorLog != "0")
                {
                    sresponse = "0210|00|COMMERCECODE|E1100136|00000000000000000001|001517|000000000|9674|001517|DB|090818|        ********999|VI|09082018|130845|          COMPROBANTE DE VENTA                      PRUEBA  NO VALIDO                   AVENIDA EJEMPLO 1234 10                         SANTIAGO                       COMMERCECODE   -RS 15.12.1       FECHA            HORA           TERMINAL01/01/01        01:01:01        E0000001FECHA CONTABLE                01-01-0001NUMERO DE TARJETA    Num Cuenta    MarcaXXXXXXXXXXXX0001        ********001   XXTOTAL:                       $ 000000000NUMERO DE BOLETA:   00000000000000000001NUMERO DE OPERACION:              000001CODIGO DE AUTORIZACION:           000001         GRACIAS POR SU COMPRA           ACEPTO PAGAR SEGUN CONTRATO CON EMISOR ";
                }

                // When ErrorLog is "0", this built response replaces any sresponse passed in. It
                // inserts the current date and time, the next business date, the padded total, the
                // milliseconds as operation number, and the seconds plus minutes as authorization
                // code.
                if (dataVisor.ErrorLog == "0")
                {
                    sresponse = "0210|00|COMMERCECODE|E1100214|00000000000000000000|968148|000000002|2328|000003|DB|161019|        ********648|VI|15102019|144948|          COMPROBANTE DE VENTA                     TARJETA DE CREDITO                   AVENIDA EJEMPLO 1234 10                         SANTIAGO                       COMMERCECODE   -RS 15.12.1       FECHA            HORA           TERMINAL"
                          + Rs_fechaTransmision + "        " + Rs_horaTransmision + "        E1100386FECHA CONTABLE                " + Rs_fechaLocal + "NUMERO DE TARJETA    Num Cuenta    MarcaXXXXXXXXXXXX3600        ********262   CRTOTAL:" + space + "$ " + rs_importe + "NUMERO DE BOLETA:                 000000NUMERO DE OPERACION:              000"
                          + DateTime.Now.ToString("fff") + "CODIGO DE AUTORIZACION:           00" + DateTime.Now.ToString("ss") + DateTime.Now.ToString("mm")
                          + "         GRACIAS POR SU COMPRA           ACEPTO PAGAR SEGUN CONTRATO CON EMISOR ";
                }

                string[] campos = sresponse.Split('|');

                // Cuts field 15 into 40-character rows. A length of 80 or 81 gives two rows (one
                // extra character is dropped), while 82 to 119 makes Substring throw
                // ArgumentOutOfRangeException. Fewer than 16 fields throws
                // IndexOutOfRangeException.
                for (i = 0; i < campos[15].Length - 1; i += 40)
                {
                    linea = campos[15].Substring(i, 40);
                    // On TOTAL rows, the leading zeros after "$" become spaces, so "$0012" prints
                    // as "$  12". The longest patterns run first because "$0" applied early would
                    // break the longer matches.
                    if (linea.Substring(0, 6) == "TOTAL:")
                    {
                        linea = linea.Replace("$000.000.00", "$          ");
                        linea = linea.Replace("$000.000.0", "$         ");
                        linea = linea.Replace("$000.000.", "$        ");
                        linea = linea.Replace("$000.00", "$      ");
                        linea = linea.Replace("$000.0", "$     ");
                        linea = linea.Replace("$000.", "$    ");
                        linea = linea.Replace("$00", "$  ");
                        linea = linea.Replace("$0", "$ ");
                    }
                    // Rows are joined with "^"; the trailing separator makes Split yield one final
                    // empty element, printed as a blank line.
                    ReadVoucherTmp = ReadVoucherTmp + linea + "^";
                }

                // The device is opened only after parsing succeeds, so parse errors never start a
                // print job.
                bRet = TMPrinter.InitPrinter(0, "5", ref sMessage);

                if (!bRet)
                {
                    throw new Exception(sMessage);
                }

                TMPrinter.ResetPrinter(ref sMessage);


                // Nothing is written or cut when no row text was produced, but the port is still
                // closed below.
                if (ReadVoucherTmp.Trim() != "")
                {
                    String[] sReadVoucher = ReadVoucherTmp.Split('^');

                    TMPrinter.setFontType(0, ref sMessage);//A Normal - B Mas pequeño
                    TMPrinter.setDoubleWidth(0, ref sMessage);
                    TMPrinter.setEmphasizedMode(0, ref sMessage);
                    for (i = 0; i < sReadVoucher.Count(); i++)
                    {
                        TMPrinter.WriteLine(sReadVoucher[i], ref sMessage);
                    }

                    TMPrinter.CutPaper(0, 2, ref sMessage);

                    bRet = TMPrinter.SendBuffertoPrt(ref sMessage);

                    if (!bRet)
                    {
                        throw new Exception(sMessage);
                    }


                }
                TMPrinter.CloseComm(ref sMessage);
            }
            catch (Exception ex)
            {
                TMPrinter.CloseComm(ref sMessage);
                sMessage = ex.Message;
                _report.WriteLog("PrinterImpl => PrintVoucher => ", ex.Message);
                if (ex.InnerException != null) { _report.WriteLog("PrinterImpl => PrintVoucher => ", ex.InnerException.Message); }
            }

            return sMessage;
        }

        /// <summary>
        /// Returns null without printing when there is no response. Otherwise it returns null after
        /// a successful print or sMessage when InitPrinter fails. Parse errors and send failures
        /// are thrown to the caller, since nothing here catches them.
        /// </summary>
        public string PrintVoucherPeru(PinPadPeruDto dto)
        {
            if (dto.Response == null)
            {
                return null;
            }


            #region FORMATEO
            List<string> responseOut = new List<string>();

            // The first 12 characters are split into six 2-character groups. The first three print
            // in reverse order with slashes and the last three print with colons, so
            // "231015144830" gives "15/10/23" and "14:48:30". A shorter value makes Substring
            // throw.
            string date = dto.FechaAutorizacion.Substring(0, 6);
            string time = dto.FechaAutorizacion.Substring(6, 6);
            string a = date.Substring(0, 2);
            string m = date.Substring(2, 2);
            string d = date.Substring(4);
            string h = time.Substring(0, 2);
            string i = time.Substring(2, 2);
            string s = time.Substring(4);
            date = d + "/" + m + "/" + a;
            time = h + ":" + i + ":" + s;
            responseOut.Add("                  VISANET");
            responseOut.Add("            COMPROBANTE DE VENTA");
            responseOut.Add("                  JALDATIA");
            responseOut.Add("          CAL. EJEMPLO NRO.100");
            responseOut.Add("                 LIMA - PERU");
            responseOut.Add("TER                REF                  AP");
            responseOut.Add(dto.Ter + "         " + dto.IdOperacion + "             " + dto.IdAutorizacion);
            responseOut.Add("FECHA             HORA            TERMINAL");
            responseOut.Add(date + "        " + time + "           UPT1000");
            responseOut.Add("NUMERO TARJETA:           " + dto.NumeroTarjeta);
            // Right-aligns the value at column 42. For example, "CHIP" (4 chars) pads "CAPTURA:"
            // to 38, and 38 + 4 = 42.
            responseOut.Add("CAPTURA:".PadRight(42 - dto.TecnologiaTarjeta.Length) + dto.TecnologiaTarjeta);
            // Also ends at column 42. For example, Importe "25.00" gives 34 + 3 ("S/ ") + 5 = 42.
            responseOut.Add("TOTAL: ".PadRight(39 - dto.Importe.Length) + "S/ " + dto.Importe);
            responseOut.Add("NUMERO BOLETA:             " + dto.IdTransaccion); 
            responseOut.Add("ID DE COMPRA:                       " + dto.IdPurchase);
            responseOut.Add("COMERCIO:                        " + dto.CodigoComercio);
            responseOut.Add("STATUS:".PadRight(42 - dto.Status.Length) + dto.Status);
            responseOut.Add("           GRACIAS POR SU COMPRA");
            responseOut.Add( "  ACEPTO PAGAR SEGUN CONTRATO CON EMISOR");
            responseOut.Add("");

            #endregion
            // Unlike the other paths, a failed init here returns the message instead of throwing,
            // and CloseComm is not called.
            bRet = TMPrinter.InitPrinter(0, "5", ref sMessage);

            if (bRet)

            {
                if (responseOut.Count > 0)
                {
                    TMPrinter.setFontType(0, ref sMessage);//A Normal - B Mas pequeño
                    TMPrinter.setDoubleWidth(0, ref sMessage);
                    TMPrinter.setEmphasizedMode(0, ref sMessage);
                    for (int e = 0; e < responseOut.Count(); e++)
                    {
                        TMPrinter.WriteLine(responseOut[e], ref sMessage);
                    }
                    TMPrinter.CutPaper(1, 5, ref sMessage);
                    bRet = TMPrinter.SendBuffertoPrt(ref sMessage);
                    if (!bRet)
                    {
                        // Closes the port before throwing, because nothing in this method catches
                        // the exception.
                        TMPrinter.CloseComm(ref sMessage);
                        throw new Exception(sMessage);
                    }
                }
                TMPrinter.CloseComm(ref sMessage);
                return null;
            }
            else
            {
                return sMessage;
            }
        }
              
        /// <summary>
        /// Prints one page per product through a single PrintDocument. The lambda captures the
        /// locals, so each page sees their values at the time of Print. Any failure is rethrown as
        /// a new Exception that carries only the message.
        /// </summary>
        public void PrintQR(ValidaQRDto dto, string token, string ticketImage)
        {
            string qty = "";
            string name = "";
            string summary = "";

            try
            {

                using (PrintDocument pd = new PrintDocument())
                {
                    foreach (var dr in dto.productos)
                    {
                        qty = dr.cantidad;
                        name = dr.descripcion;
                        summary = dr.precio_unitario;

                        pd.PrintPage += (sender, args) => PrintQR(token, qty, name, summary, ticketImage, args);
                        pd.Print();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Draws a QR ticket page. The header image is downloaded on every page, and the QR encodes
        /// only the token, so every page in one call gets the same code.
        /// </summary>
        public void PrintQR(string token, string qty, string name, string summary, string ticketImage, PrintPageEventArgs e)
        {

            WebClient webClient = new WebClient();
            var qr = new MemoryStream(webClient.DownloadData(urlVoucherImage + "/" + ticketImage));
            Image headImage = Image.FromStream(qr);

            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(token, QRCodeGenerator.ECCLevel.Q);
            QRCode qrCode = new QRCode(qrCodeData);
            // GetGraphic(20) renders 20 pixels per module; the bitmap is scaled down to 200 by 200
            // when drawn below.
            Image codeImage = qrCode.GetGraphic(20);

            e.Graphics.DrawImage(headImage, 0, 0, 260, 80);
            e.Graphics.DrawString("FECHA: " + DateTime.Now.ToShortDateString(), new Font("Agency FB", 8),
                                                                  Brushes.Black, 0f, 90f);
            e.Graphics.DrawString("HORA: " + DateTime.Now.ToString("HH:mm:ss"), new Font("Agency FB", 8),
                                                          Brushes.Black, 200f, 90f);


            e.Graphics.DrawImage(codeImage, 40, 120, 200, 200);

            e.Graphics.DrawString(name, new Font("Arial", 10),/*Nombre del ticket y Servicio*/
                          Brushes.Black, 40f, 320f);

            e.Graphics.DrawString("Ticket válido sólo para la fecha indicada.", new Font("Arial", 8),
                                                       Brushes.Black, 40f, 370f);
            e.Graphics.DrawString("https://anticipa.tickets.example", new Font("Arial", 12),
                                                   Brushes.Black, 35f, 385f);
        }

        /// <summary>
        /// Prints a transaction summary and then a per-product table, throwing on any failure
        /// instead of returning a message. The local sMessage hides the field, so device messages
        /// from this method never reach the shared field.
        /// </summary>
        public void PrintReportService(ReportServiceDto reporte)
        {
            List<String> reporteImpresion = new List<String>();
            string sMessage = "";
            int total = 0;
            // The reset runs before the init, in addition to the reset the other paths do after
            // init.
            TMPrinter.ResetPrinter(ref sMessage);
            bRet = TMPrinter.InitPrinter(0, "5", ref sMessage);

            // On a failed init, the port is closed and reset, and TMPrinter is replaced with a new
            // instance so the next call starts from a fresh device object. The init message is
            // thrown either way.
            if (!bRet)
            {
                try
                {
                    TMPrinter.CloseComm(ref sMessage);
                    TMPrinter.ResetPrinter(ref sMessage);
                    TMPrinter = new EscPOSPrinter.EPSONTMPrinter.EscPOSPrinter();
                }
                catch
                {
                    throw new Exception(sMessage);
                }

                throw new Exception(sMessage);
            }

            try
            {
                reporteImpresion.Add("");
                reporteImpresion.Add("");
                reporteImpresion.Add("                REPORTE DE TRANSACCIONES");
                reporteImpresion.Add("--------------------------------------------------------");

                reporteImpresion.Add("FECHA/HORA EMISION:                  " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                reporteImpresion.Add("TOTEM NUMERO:                                       " + reporte.idTotem.ToString().PadLeft(4));

                reporteImpresion.Add("--------------------------------------------------------");

                reporteImpresion.Add("INFORME NUMERO:                               " + reporte.id_informe.PadLeft(10));
                reporteImpresion.Add("FECHA INICIO PERIODO:                " + reporte.fechaInicio);
                reporteImpresion.Add("FECHA CIERRE PERIODO:                " + reporte.fechaCierre);
                reporteImpresion.Add("");
                reporteImpresion.Add("CANTIDAD DE TRANSACCIONES:           " + reporte.cantidad.PadLeft(19));
                reporteImpresion.Add("TOTAL:                               " + (reporte.moneda + " " + reporte.total).PadLeft(19));

                reporteImpresion.Add("--------------------------------------------------------");
                reporteImpresion.Add("");
                // Fixed columns: label padded to 30, count zero-padded to 3 then space-padded to
                // 6, amount right-aligned in 20, giving 56 characters. For example,
                // cantidad_debito "7" becomes "   007".
                reporteImpresion.Add("DEBITO".PadRight(30) + reporte.cantidad_debito.PadLeft(3, '0').PadLeft(6) + (reporte.moneda + " " + reporte.total_debito).PadLeft(20));
                reporteImpresion.Add("VISA".PadRight(30) + reporte.cantidad_credito_vi.PadLeft(3, '0').PadLeft(6) + (reporte.moneda + " " + reporte.total_credito_vi).PadLeft(20));
                reporteImpresion.Add("AMEX".PadRight(30) + reporte.cantidad_credito_ax.PadLeft(3, '0').PadLeft(6) + (reporte.moneda + " " + reporte.total_credito_ax).PadLeft(20));
                reporteImpresion.Add("DINERS".PadRight(30) + reporte.cantidad_credito_dn.PadLeft(3, '0').PadLeft(6) + (reporte.moneda + " " + reporte.total_credito_dn).PadLeft(20));
                reporteImpresion.Add("MASTERCARD".PadRight(30) + reporte.cantidad_credito_mc.PadLeft(3, '0').PadLeft(6) + (reporte.moneda + " " + reporte.total_credito_mc).PadLeft(20));
                reporteImpresion.Add("OTRAS".PadRight(30) + reporte.cantidad_credito_otras.PadLeft(3, '0').PadLeft(6) + (reporte.moneda + " " + reporte.total_credito_otras).PadLeft(20));
                reporteImpresion.Add("--------------------------------------------------------");

                reporteImpresion.Add("TOTAL CAPTURAS".PadRight(30) + reporte.cantidad.PadLeft(3, '0').PadLeft(6) + (reporte.moneda + " " + reporte.total).PadLeft(20));

                reporteImpresion.Add("");
                reporteImpresion.Add("                 DETALLE DE PRODUCTOS");
                reporteImpresion.Add("--------------------------------------------------------");
                reporteImpresion.Add("DESCRIPCION                   CANTIDAD             TOTAL");
                reporteImpresion.Add("--------------------------------------------------------");

                foreach (ReportProduct item in reporte.productos)
                {
                    string subtotalOriginal = item.subtotal;
                    // Overwrites subtotal on the caller's item. Zero or negative values become
                    // "0", and others get culture-formatted thousands separators. A non-integer
                    // string makes Convert.ToInt32 throw, which the catch turns into a closed port
                    // and a rethrow.
                    item.subtotal = Convert.ToInt32(subtotalOriginal) > 0 ? Convert.ToDecimal(subtotalOriginal).ToString("N0") : "0";
                    if (reporte.pais == "PERU")
                    {
                        // For PERU the value is read as cents: "150000" becomes 1500 with two
                        // decimals, using the culture's decimal separator.
                        item.subtotal = Convert.ToInt32(subtotalOriginal) > 0 ? (Convert.ToDecimal(subtotalOriginal) / 100).ToString("F") : "0";
                    }
                    // The item count is zero-padded to 4, so "12" prints as "  0012" in its
                    // 6-character column.
                    reporteImpresion.Add(item.nombre.PadRight(30) + item.cantidad.PadLeft(4, '0').PadLeft(6) + (reporte.moneda + " " + item.subtotal).PadLeft(20));
                    reporteImpresion.Add("--------------------------------------------------------");

                    // Only the quantities are summed here; the TOTALES amount is the report's own
                    // total, as given.
                    total += Convert.ToInt32(item.cantidad);
                }

                reporteImpresion.Add("TOTALES".PadRight(30) + total.ToString().PadLeft(4, '0').PadLeft(6) + (reporte.moneda + " " + reporte.total).PadLeft(20));
                reporteImpresion.Add("");
            }
            catch (Exception ex)
            {
                TMPrinter.CloseComm(ref sMessage);
                throw new Exception(ex.Message);

            }

            if (bRet)
            {
                if (reporteImpresion.Count > 0)
                {
                    TMPrinter.PrintLogo(1);
                    // The report uses font type 1, while every other ESC/POS path uses 0.
                    TMPrinter.setFontType(1, ref sMessage);

                    for (int i = 0; i < reporteImpresion.Count(); i++)
                    {
                        TMPrinter.WriteLine(reporteImpresion[i], ref sMessage);
                    }
                    TMPrinter.CutPaper(1, 5, ref sMessage);
                    bRet = TMPrinter.SendBuffertoPrt(ref sMessage);
                    if (!bRet)
                    {
                        TMPrinter.CloseComm(ref sMessage);
                        // The device message is replaced with a fixed "printer not ready" text
                        // when the send fails.
                        throw new Exception("La impresora no está lista.");
                    }
                }
                TMPrinter.CloseComm(ref sMessage);
            }
            else
            {
                TMPrinter.CloseComm(ref sMessage);
                throw new Exception(sMessage);
            }
        }
    }
}
