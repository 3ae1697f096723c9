/*
 * DataVisor gathers what the pin-pad and printer interfaces take for one sale: cart lines,
 * quantity, total, totem and producer ids, country, currency, cash flag, voucher and print
 * options, payment medium and error text.
 */
using System.Collections.Generic;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class DataVisor
    {
        public List<CartDto> CartDto { get; set; }
        public int Qty { get; set; }
        public int Total { get; set; }
        public string IdTotem { get; set; }
        public string IdProductor { get; set; }
        public string Country { get; set; }
        public string Moneda { get; set; }
        public bool IsCash { get; set; }
        public string TipoVoucher { get; set; }
        /// <summary>
        /// An int, like the facturaNo that IBancard.RunPinPad takes.
        /// </summary>
        public int FacturaNo { get; set; }
        public string ErrorLog { get; set; }
        public string CodigoComercio { get; set; }
        public string CodigoValidacion { get; set; }
        public string TicketImage { get; set; }
        /// <summary>
        /// An int here, though InitialConfigDto.print_first is a string.
        /// </summary>
        public int PrintFirst { get; set; }
        public string MedioPago { get; set; }
    }
}
