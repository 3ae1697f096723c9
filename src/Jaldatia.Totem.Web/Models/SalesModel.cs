/*
 * View models for sales reports: per-day totals shown with a date, and per-month totals grouped
 * into a yearly report.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace Jaldatia.Totem.Web.Models
{
    public class DayTotalVM
    {
        public int Day { get; set; }

        /// <summary>
        /// N0 shows whole numbers with the current culture's group separators, such as 1,234,567
        /// under English formatting. ApplyFormatInEditMode false on GrandTotal keeps it unformatted
        /// in edit fields.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:N0}")]
        public long Total { get; set; }
    }

    public class SalesVM
    {
        [DataType(DataType.Date)]
        [Display(Name = "Fecha y Hora")]
        public DateTime Date { get; set; }

        public List<DayTotalVM> Days { get; set; }
    }


    public class MonthTotalVM
    {
        public int Year { get; set; }
        public int Month { get; set; }

        [DisplayFormat(DataFormatString = "{0:N0}", ApplyFormatInEditMode = false)]
        public long GrandTotal { get; set; }
    }

    public class YearlyReportVM
    {
        public List<MonthTotalVM> MonthTotals { get; set; }
    }
}
