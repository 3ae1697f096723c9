/*
 * One dated int total; IReport.GetTotalSales returns a list of these.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class VentasDto
    {
        public DateTime fecha { get; set; }
        public int total { get; set; }
    }
}
