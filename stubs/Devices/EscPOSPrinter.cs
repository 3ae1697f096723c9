// Stand-in for the Epson TM ticket printer driver (EscPOSPrinter.EPSONTMPrinter), written for this
// project's PrinterImpl: each job's lines are appended, when sent, to epson.txt in the folder named by
// the environment variable JALDATIA_PRINTER_DIR, so a run can read what was printed.
using System;
using System.Collections.Generic;
using System.IO;

namespace EscPOSPrinter.EPSONTMPrinter
{
    public class EscPOSPrinter
    {
        private readonly List<string> buffer = new List<string>();
        private string archivo;

        public bool InitPrinter(int puerto, string modelo, ref string sMessage)
        {
            try
            {
                var carpeta = Environment.GetEnvironmentVariable("JALDATIA_PRINTER_DIR");
                if (string.IsNullOrEmpty(carpeta))
                {
                    throw new IOException("JALDATIA_PRINTER_DIR no definido.");
                }
                Directory.CreateDirectory(carpeta);
                archivo = Path.Combine(carpeta, "epson.txt");
                File.AppendAllText(archivo, "");
                buffer.Clear();
                return true;
            }
            catch (Exception ex)
            {
                archivo = null;
                sMessage = "Impresora no disponible: " + ex.Message;
                return false;
            }
        }

        public bool ResetPrinter(ref string sMessage)
        {
            buffer.Clear();
            return true;
        }

        public void PrintLogo(int logo)
        {
            buffer.Add("[LOGO " + logo + "]");
        }

        public bool setFontType(int tipo, ref string sMessage) { return true; }

        public bool setEmphasizedMode(int modo, ref string sMessage) { return true; }

        public bool setDoubleWidth(int modo, ref string sMessage) { return true; }

        public bool WriteLine(string linea, ref string sMessage)
        {
            buffer.Add(linea);
            return true;
        }

        public bool CutPaper(int modo, int lineas, ref string sMessage)
        {
            buffer.Add("[CORTE]");
            return true;
        }

        public bool SendBuffertoPrt(ref string sMessage)
        {
            if (archivo == null)
            {
                sMessage = "Impresora no inicializada.";
                return false;
            }
            File.AppendAllLines(archivo, buffer);
            buffer.Clear();
            return true;
        }

        public bool CloseComm(ref string sMessage)
        {
            buffer.Clear();
            return true;
        }
    }
}
