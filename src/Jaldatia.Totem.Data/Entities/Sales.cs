/*
 * Sale record used by both the LocalEntities and TotemEntities contexts, so one row shape serves
 * both stores.
 */
using System;

namespace Jaldatia.Totem.Data.Entities
{
    public class Sales
    {

        public int IdSales { get; set; }

        public string Transaccion { get; set; }

        public string Insercion { get; set; }

        public string IdTotem { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Qty may be null while GrandTotal must hold a value, so code summing quantities has to
        /// handle missing ones.
        /// </summary>
        public Nullable<long> Qty { get; set; }

        public long GrandTotal { get; set; }
 
        public string WichPaid { get; set; }

        public string IdProductor { get; set; }

        public string Country { get; set; }

        public string ErrorLog { get; set; }
 
        public string Version { get; set; }

        public string MedioPago { get; set; }
    }
}
