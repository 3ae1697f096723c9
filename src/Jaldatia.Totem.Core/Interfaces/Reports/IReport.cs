/*
 * Reporting contract: daily totals within a month and monthly totals for charts, a service report
 * for a date given as a string, total sales, connectivity and speed checks, a substring helper and
 * step logging. Chart results are view models from Jaldatia.Totem.Web.Models.
 */
using System.Collections.Generic;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Web.Models;

namespace Jaldatia.Totem.Core.Interfaces.Reports
{
    public interface IReport
    {
        bool IsInternet();
        List<DayTotalVM> MonthlySalesByDate_forCharts(int year, int month, int idProductor, int idTotem);
        List<MonthTotalVM> YearlySalesByMonth_forCharts(int idProductor, int idTotem);

        ReportServiceDto GetReportService(int idTotem, string fechaService);

        string CheckSpeed();

        string GetBetween(string strSource, string strStart, string strEnd);

        void WriteLog(string sStep, string sMessage);

        List<VentasDto> GetTotalSales(int idProductor, int idTotem);
    }
}
