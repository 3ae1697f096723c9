/*
 * Gives all tests one temporary folder for printed output, so test parallelization is switched off
 * because the folder and its environment variable are process-wide. The static constructor routes
 * the printer there, Clear empties epson.txt, and Lines and Cuts read it back.
 */
using System;
using System.IO;
using System.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Jaldatia.Totem.Tests
{
    // Points the Epson printer stand-in at a fresh folder and reads back what each test printed.
    public static class TestPrinter
    {
        public static string Folder { get; } = Path.Combine(Path.GetTempPath(), "jaldatia-tests-printer");

        static TestPrinter()
        {
            TestSettings.KeepConfiguration();
            Environment.SetEnvironmentVariable("JALDATIA_PRINTER_DIR", Folder);
        }

        public static void Clear()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "epson.txt"), "");
        }

        public static string[] Lines()
        {
            // Throws if epson.txt was never created by Clear or by a printer run.
            return File.ReadAllLines(Path.Combine(Folder, "epson.txt"));
        }

        public static int Cuts()
        {
            return Lines().Count(l => l == "[CORTE]");
        }
    }
}
