/*
 * Builds sales and closing reports from JSON web services whose base URL comes from app settings,
 * and offers network checks and a daily log. GetTotalSales downloads every sale for an idProductor
 * and idTotem. The chart methods filter that list in memory and fill gaps with zero totals per day
 * or per month. Service calls use a 20-second timeout, log failures through WriteLog and rethrow
 * them keeping only the message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Interfaces.Reports;
using Jaldatia.Totem.Resources.Core;
using Jaldatia.Totem.Web.Models;

namespace Jaldatia.Totem.Core.Implementations.Reports
{
    public class ReportImpl : IReport
    {
        #region Declare Variables Connection
        readonly string urlServices = ConfigurationManager.AppSettings["UrlServices"];
        /// <summary>
        /// A missing IsLocal setting reads as false; a value bool.Parse cannot read throws when the
        /// class is constructed.
        /// </summary>
        readonly bool isLocal = bool.Parse(ConfigurationManager.AppSettings["IsLocal"] ?? "false");
        #endregion


        /// <summary>
        /// Pings PingHost, or google.com when that setting is unset, with a 32-byte buffer and a
        /// 1-second timeout.
        /// </summary>
        public bool IsInternet()
        {
            try
            {
                using (var pingSender = new Ping())
                {
                    var host = ConfigurationManager.AppSettings["PingHost"] ?? "google.com";
                    var buffer = new byte[32];
                    var timeout = 1000;
                    var pingOptions = new PingOptions();
                    var reply = pingSender.Send(host, timeout, buffer, pingOptions);
                    // A TimedOut reply also counts as online. False therefore comes only from
                    // other statuses or from an exception, such as a failed host lookup.
                    return reply != null && (reply.Status == IPStatus.Success || reply.Status == IPStatus.TimedOut);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Test

        public List<DayTotalVM> MonthlySalesByDate_forCharts(int year, int month,int idProductor,int idTotem)
        {
            // DaysInMonth throws for a month outside 1 to 12.
            var numDays = DateTime.DaysInMonth(year, month);

            IEnumerable<int> days = Enumerable.Range(1, numDays);

            // All sales are downloaded on every call and filtered here to the requested year and
            // month.
            var dates = GetTotalSales(idProductor,idTotem)
                .Where(x => x.fecha.Date.Year == year && x.fecha.Date.Month == month)
                .Select(g => new { Day = g.fecha.Date.Day, Total = g.total });

            // GroupJoin over days 1..numDays gives one entry per calendar day, and a day without
            // sales sums an empty group to 0. February 2024 therefore yields 29 entries, however
            // many days had sales.
            var totalSaleByDateRange =
                new SalesVM
                {
                    Date = new DateTime(year, month, 1),
                    Days = days.GroupJoin(dates,
                            d => d,
                            q => q.Day,
                            (d, q) =>
                                new DayTotalVM
                                {
                                    Day = d,
                                    Total = q.Sum(x => x.Total)
                                })
                        .ToList()
                }.Days;

            return totalSaleByDateRange.ToList();
        }
        public List<MonthTotalVM> YearlySalesByMonth_forCharts(int idProductor, int idTotem)
        {
            // The year resolves to DateTime.Today.Year on every path, because that value always
            // formats to a non-empty string. The range is therefore the current year up to, but
            // not including, the next year.
            var year = string.IsNullOrEmpty(Convert.ToString(DateTime.Today.Year)) ? (int?)null : DateTime.Today.Year;

            var _year = 0;
            var _toYear = 0;

            if (string.IsNullOrWhiteSpace(year?.ToString()))
            {
                _year = DateTime.Now.Year;
                _toYear = _year + 1;
            }
            else
            {
                if (year != null)
                {
                    _year = (int)year;
                    _toYear = _year + 1;
                }
            }

            var ventasAnio = GetTotalSales(idProductor,idTotem)
                .Where(s => s.fecha.Date.Year >= _year && s.fecha.Date.Year < _toYear);

            var getResult = new List<MonthTotalVM>();
            // Produces exactly 12 entries, months 1 to 12. The sum runs over long?, so a month
            // without sales gives null, which GetValueOrDefault turns into 0.
            for (var i = 1; i < 13; i++)
            {
                var totalMes = ventasAnio.Where(x => x.fecha.Date.Month == i).Sum(x => (long?)x.total);

                var objResult = new MonthTotalVM
                {
                    Year = _year,
                    Month = i,
                    GrandTotal = totalMes.GetValueOrDefault()
                };
                getResult.Add(objResult);
            }

            return getResult.ToList();

        }
        public ReportServiceDto GetReportService(int idTotem, string fechaService)
        {
            var reportService = new ReportServiceDto();
            try
            {
                // The URL is built by plain concatenation, with no encoding of fechaService.
                var urlService = urlServices + LabelServices.Cierre + idTotem.ToString() + "/" + fechaService;
                using (var wc = new WebClientTimeout(20000))
                {
                    var resultValue = wc.DownloadString(urlService);

                    // A body containing [""] is treated as no data and leaves the empty
                    // ReportServiceDto in place.
                    if (!resultValue.Contains("[\"\"]"))
                    {
                        reportService = JsonConvert.DeserializeObject<ReportServiceDto>(resultValue);
                    }
                }
            }
            catch (Exception exc)
            {
                // If WriteLog throws here, its exception replaces the original one.
                WriteLog("Service Impl => GetReportService => ", exc.Message);
                if (exc.InnerException != null)
                    WriteLog("Service Impl => GetReportService => ", exc.InnerException.Message);

                throw new Exception(exc.Message);
            }

            return reportService;
        }

        public List<VentasDto> GetTotalSales(int idProductor,int idTotem)
        {
            var ventas = new List<VentasDto>();
            try
            {
                var urlService = urlServices + LabelServices.Ventas + idProductor.ToString()+"/"+idTotem.ToString();
                using (var wc = new WebClientTimeout(20000))
                {
                    var resultValue = wc.DownloadString(urlService);

                    // Same [""] rule as GetReportService; such a body returns an empty list.
                    if (!resultValue.Contains("[\"\"]"))
                    {
                        ventas = JsonConvert.DeserializeObject<List<VentasDto>>(resultValue);
                    }
                }
            }
            catch (Exception exc)
            {
                WriteLog("Service Impl => GetTotalSales => ", exc.Message);
                if (exc.InnerException != null)
                    WriteLog("Service Impl => GetTotalSales => ", exc.InnerException.Message);

                throw new Exception(exc.Message);
            }
            return ventas;
        }
        public string CheckSpeed()
        {
            using (var client = new WebClient())
            {
                var speeds = new double[50];
                // Every download must succeed; any failure returns the 0 KB/s text instead of a
                // partial average.
                try
                {
                    for (var i = 0; i < 50; i++)
                    {
                        // The size is a fixed 261 KB, not the length received. For example, a 0.5
                        // s download records 522 KB/s, and the result is the mean of the 50
                        // rounded values.
                        var kilobytes = 261;
                        var startTime = DateTime.Now;
                        var response = client.DownloadString("https://ajax.googleapis.com/ajax/libs/jquery/1.8.3/jquery.js");
                        var endTime = DateTime.Now;
                        speeds[i] = Math.Round(kilobytes / (endTime - startTime).TotalSeconds);
                    }
                }
                catch
                {
                    return "Velocidad Aproximada: 0 KB/s";
                }

                return $"Velocidad Aproximada: {speeds.Average()}KB/s";
            }
        }


        /// <summary>
        /// Returns the text between the first strStart and the next strEnd after it. It returns ""
        /// when either is absent or strEnd occurs only before it. For example, ("a[b]c", "[", "]")
        /// gives start 2, end 3 and "b".
        /// </summary>
        public string GetBetween(string strSource, string strStart, string strEnd)
        {
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                var start = strSource.IndexOf(strStart, 0) + strStart.Length;
                var end = strSource.IndexOf(strEnd, start);
                return end < 0 ? "" : strSource.Substring(start, end - start);
            }
            return "";
        }
        public void WriteLog(string sStep, string sMessage)
        {
            // One log file per day, named from the current date. Entries are written only when
            // isLocal is true, appending to a fixed directory. Any write failure becomes an
            // Exception with a fixed message.
            var sLogFile = "TOTEM_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            
                try
                {
                    var logText = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fffffff") + " : " + sStep + " => -" + sMessage;

                    if (isLocal)
                    {
                        using (var sw = new StreamWriter(@"c:\passlinepos\logs\" + sLogFile, append:true))
                        {
                            sw.WriteLine(logText);
                        }
                    }
                }
                catch
                {
                    throw new Exception("Ocurrió un error al intentar guardar el archivo Log.");
                }
            
        }
        #endregion

        #region classes

        /// <summary>
        /// WebClient whose requests use the timeout given to the constructor, in milliseconds.
        /// </summary>
        public class WebClientTimeout : WebClient
        {
            public int timeout;
            public WebClientTimeout(int timeout)
            {
                this.timeout = timeout;
            }
            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                if (request != null) request.Timeout = timeout;
                return request;
            }
        }
        #endregion
    }
}
