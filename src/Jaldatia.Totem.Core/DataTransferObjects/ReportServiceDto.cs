/*
 * Shapes for a service report. ReportServiceDto is what IReport.GetReportService returns and
 * IPrinter.PrintReportService prints: a totem's totals between two dates, split into a debit pair
 * and several credito_* count and total pairs, with a product list. Counts and totals are strings,
 * so any sum needs parsing first.
 */
using System.Collections.Generic;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    /// <summary>
    /// Keeps Total as an int but Cantidad as a string, while ReportProduct keeps both quantity and
    /// subtotal as strings.
    /// </summary>
    public class ProductoCierreDto
    {
        public string Nombre { get; set; }
        public string Cantidad { get; set; }
        public int Total { get; set; }
    }

    public class ReportServiceDto
    {
        public int idTotem { get; set; }
        public string moneda { get; set; }
        public string pais { get; set; }
        public string id_informe { get; set; }
        public string total { get; set; }
        public string cantidad { get; set; }
        /// <summary>
        /// Each cantidad_* field pairs with the total_* field of the same suffix.
        /// </summary>
        public string cantidad_debito { get; set; }
        public string total_debito { get; set; }
        public string cantidad_credito_vi { get; set; }
        public string total_credito_vi { get; set; }
        public string cantidad_credito_mc { get; set; }
        public string total_credito_mc { get; set; }
        public string cantidad_credito_ax { get; set; }
        public string total_credito_ax { get; set; }
        public string cantidad_credito_dn { get; set; }
        public string total_credito_dn { get; set; }
        public string cantidad_credito_otras { get; set; }
        public string total_credito_otras { get; set; }
        /// <summary>
        /// Dates are strings, not DateTime, so nothing here parses or checks their format.
        /// </summary>
        public string fechaInicio { get; set; }
        public string fechaCierre { get; set; }
        /// <summary>
        /// Product lines use ReportProduct, not ProductoCierreDto.
        /// </summary>
        public List<ReportProduct> productos { get; set; }
    }

    public class ReportProduct
    {
        public string nombre { get; set; }
        public string cantidad { get; set; }
        public string subtotal { get; set; }
    }
}
