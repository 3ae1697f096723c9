using System;
using System.IO;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Configuration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Jaldatia.Totem.Tests
{
    // Points the Epson printer stand-in at a fresh folder and reads back what each test printed.
    public static class TestPrinter
    {
        public static string Folder { get; } = Path.Combine(Path.GetTempPath(), "jaldatia-tests-printer");

        static TestPrinter()
        {
            // Under Mono, System.Web takes ConfigurationManager over once it starts (EF and HTML encoding start it):
            // start it here and give the tests' own configuration back.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            var config = configSystem.GetValue(null);
            RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(WebConfigurationManager).TypeHandle);
            configSystem.SetValue(null, config);
            Environment.SetEnvironmentVariable("JALDATIA_PRINTER_DIR", Folder);
        }

        public static void Clear()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "epson.txt"), "");
        }

        public static string[] Lines()
        {
            return File.ReadAllLines(Path.Combine(Folder, "epson.txt"));
        }

        public static int Cuts()
        {
            return Lines().Count(l => l == "[CORTE]");
        }
    }
}
