/*
 * Runs end-to-end checks over HTTP against the locally served site. It compares pages and JSON
 * with the seeded data in stubs/services/data.json. Get downloads a path and HTML-decodes it, and
 * Datos finds the data file by climbing from the test assembly's folder to the one holding
 * serve.sh. Some tests check side effects outside the pages: a shutdown log file, a process named
 * chrome ending, and a PNG written next to the server.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaldatia.Totem.Tests
{
    // Over HTTP against the site that serve.sh serves (with the services stand-in on 127.0.0.1:5080).
    public class SiteTests
    {
        /// <summary>
        /// Shared admin query; %24 is the URL-encoded "$".
        /// </summary>
        private const string Admin = "idProductor=10&idTotem=1&moneda=%24&isDecimal=false";

        private static string Get(string ruta)
        {
            using (var wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                return WebUtility.HtmlDecode(wc.DownloadString("http://127.0.0.1:8080/" + ruta));
            }
        }

        private static string Env(string nombre, string porDefecto)
        {
            return Environment.GetEnvironmentVariable(nombre) ?? porDefecto;
        }

        private static JToken Datos()
        {
            var dir = Path.GetDirectoryName(typeof(SiteTests).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "serve.sh"))) dir = Path.GetDirectoryName(dir);
            return JObject.Parse(File.ReadAllText(Path.Combine(dir, "stubs", "services", "data.json")));
        }

        private static JToken Productos()
        {
            // Products of producer 10, the producer the Chile totem uses.
            return Datos()["productores"].First(p => (int)p["id_productor"] == 10)["productos"];
        }

        [Fact]
        public void VisorListsTheProductsAndPaymentMethodsOfTheChileTotem()
        {
            var totem = Datos()["totems"].First(t => (string)t["mac"] == "00-11-22-33-44-01");

            var html = Get("");

            Assert.All(Productos(), p => Assert.Contains((string)p["nombre"], html, StringComparison.OrdinalIgnoreCase));
            Assert.All(totem["mediospago"], m => Assert.Contains("Pagar con " + m["nombre"], html));
            // The page must embed the sale's totem, producer and country as this exact JSON
            // fragment.
            Assert.Contains("\"IdTotem\":\"1\",\"IdProductor\":\"10\",\"Country\":\"CHILE\"", html);
        }

        [Fact]
        public void DashboardShowsTheProductCount()
        {
            var html = Get("AdminLte/Dashboard?pais=CHILE&" + Admin);

            Assert.Contains("<strong id=\"totalProductos\">" + Productos().Count() + "</strong>", html);
            Assert.Contains("bandera_chile.png", html);
        }

        [Fact]
        public void GetProductValuesAnswersTheTablePage()
        {
            var json = JObject.Parse(Get("AdminLte/GetProductValues?sEcho=7&iDisplayStart=0&iDisplayLength=1&sSearch=Entrada&iSortCol_0=0&sSortDir_0=asc&" + Admin));

            Assert.Equal("7", (string)json["sEcho"]);
            // iTotalDisplayRecords must equal the number of seeded product names containing
            // "Entrada". aaData holds one row because iDisplayLength is 1.
            Assert.Equal(Productos().Count(p => ((string)p["nombre"]).Contains("Entrada")), (int)json["iTotalDisplayRecords"]);
            Assert.Single(json["aaData"]);
            Assert.StartsWith("$ ", (string)json["aaData"][0]["precio"]);
        }

        [Fact]
        public void GetSalesValuesAnswersTheTablePage()
        {
            var json = JObject.Parse(Get("AdminLte/GetSalesValues?sEcho=5&iDisplayStart=0&iDisplayLength=10&sSearch=&iSortCol_0=0&sSortDir_0=asc&idtotem=1&moneda=%24&isDecimal=false"));

            Assert.Equal("5", (string)json["sEcho"]);
            Assert.IsType<JArray>(json["aaData"]);
        }

        [Fact]
        public void GetProductsRendersThePartial()
        {
            var html = Get("AdminLte/GetProducts?idTotem=1&idProductor=10");

            Assert.StartsWith("<table class=\"productos\"", html.Trim());
            Assert.All(Productos(), p => Assert.Contains((string)p["nombre"], html, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void ApagarEquipoReachesTheShutDownStandIn()
        {
            // The log path comes from JALDATIA_SHUTDOWN_LOG when it is set. The file is deleted
            // first so that only this request can create it.
            var log = Env("JALDATIA_SHUTDOWN_LOG", "/tmp/jaldatia-shutdown.log");
            File.Delete(log);

            Get("AdminLte/ApagarEquipo");

            // Waits up to 50 × 100 ms = 5 seconds for the log to appear. The log must end with the
            // shutdown arguments "-s -t 00".
            for (var i = 0; i < 50 && !File.Exists(log); i++) System.Threading.Thread.Sleep(100);
            Assert.EndsWith(" -s -t 00", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void CloseAllTabsEndsChrome()
        {
            // A copy of /bin/sleep named chrome, in a fresh temp folder and run for 60 seconds,
            // gives the action a process by that name to end.
            var chrome = Path.Combine(Path.GetTempPath(), "jaldatia-" + Guid.NewGuid().ToString("N"), "chrome");
            Directory.CreateDirectory(Path.GetDirectoryName(chrome));
            File.Copy("/bin/sleep", chrome);
            Process.Start("chmod", "+x " + chrome).WaitForExit();
            var proceso = Process.Start(chrome, "60");
            try
            {
                // The short pause lets the process start before the request is sent.
                System.Threading.Thread.Sleep(300);
                Get("AdminLte/CloseAllTabs");

                // The process must exit within 5 seconds. The finally block kills it if it has not
                // exited and removes the folder.
                Assert.True(proceso.WaitForExit(5000));
            }
            finally
            {
                if (!proceso.HasExited) proceso.Kill();
                Directory.Delete(Path.GetDirectoryName(chrome), true);
            }
        }

        [Fact]
        public void TransparencyMakesTheWhiteOfCafeJpgTransparent()
        {
            // The server runs in $JALDATIA_SERVE_DIR (serve.sh), where "C:/Temp/..." is a relative path.
            var carpeta = Path.Combine(Env("JALDATIA_SERVE_DIR", "/tmp/jaldatia-serve"), "C:", "Temp");
            Directory.CreateDirectory(carpeta);
            // Deleting the old PNG makes sure the check reads the file this request writes.
            File.Delete(Path.Combine(carpeta, "cafe.png"));
            using (var jpg = new Bitmap(16, 16))
            {
                using (var g = Graphics.FromImage(jpg))
                {
                    g.Clear(Color.White);
                    // The 16×16 image is white on its left half and black on its right half.
                    g.FillRectangle(Brushes.Black, 8, 0, 8, 16);
                }
                jpg.Save(Path.Combine(carpeta, "cafe.jpg"), ImageFormat.Jpeg);
            }

            Get("Totem/Transparency");

            using (var png = new Bitmap(Path.Combine(carpeta, "cafe.png")))
            {
                // A pixel from the white half must be fully transparent, and one from the black
                // half fully opaque.
                Assert.Equal(0, png.GetPixel(2, 2).A);
                Assert.Equal(255, png.GetPixel(13, 2).A);
            }
        }
    }
}
