/*
 * Sales report summary for one totem: transaction count as an int, transaction total as a 64-bit
 * Int64, and start and close dates as strings.
 */
using System;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class ReporteVentasDto
    {
        public int IdTotem { get; set; }
        public int IdInforme { get; set; }
        public string FechaInicio { get; set; }
        public string FechaCierre { get; set; }
        public int CdadTransacciones { get; set; }
        public Int64 TotalTransacciones { get; set; }
        public int Totales { get; set; }
    }
}
