/*
 * One sale record with a timestamp, a 64-bit grand total and an item quantity; the totem, producer
 * and transaction ids are strings here, although AdminLteDto and ReportServiceDto hold the totem
 * id as an int.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class SalesDto
    {
        public int IdSales { get; set; }
        public DateTime Date { get; set; }
        public string IdTotem { get; set; }
        public Int64 GrandTotal { get; set; }
        public string WichPaid { get; set; }
        public string IdTransaccion { get; set; }
        public int Qty { get; set; }
        public string IdProductor { get; set; }
        public string Country { get; set; }
        public string ErrorLog { get; set; }
    }
}
