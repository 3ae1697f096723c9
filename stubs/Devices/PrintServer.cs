// Stand-in for WPF's System.Printing (PrintServer, PrintQueue), which Mono has none of, written for
// this project's PrinterImpl: the queues are those System.Drawing.Printing reports (CUPS under Mono).
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace System.Printing
{
    public enum EnumeratedPrintQueueTypes
    {
        Local,
        Connections
    }

    public enum PrintQueueStatus
    {
        None,
        NotAvailable
    }

    public class PrintQueue
    {
        public string Name { get; set; }
        public PrintQueueStatus QueueStatus { get; set; }
    }

    public class PrintServer
    {
        public IEnumerable<PrintQueue> GetPrintQueues(EnumeratedPrintQueueTypes[] tipos)
        {
            return PrinterSettings.InstalledPrinters.Cast<string>().Select(nombre => new PrintQueue
            {
                Name = nombre,
                QueueStatus = new PrinterSettings { PrinterName = nombre }.IsValid ? PrintQueueStatus.None : PrintQueueStatus.NotAvailable
            }).ToList();
        }
    }
}
