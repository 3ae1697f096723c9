/*
 * Printing contract for a sale's tickets and vouchers, a QR result, service reports and Peru
 * vouchers; four methods return strings and two return nothing.
 */
using Jaldatia.Totem.Core.DataTransferObjects;

namespace Jaldatia.Totem.Core.Interfaces.Outputs
{
    public interface IPrinter
    {
        string PrintTickets(DataVisor dataVisor, string idInsert);
        string PrintTicketsFirst(DataVisor dataVisor);
        string PrintVoucher(string voucher, DataVisor dataVisor);
        void PrintQR(ValidaQRDto dto, string token, string ticketImage);
        void PrintReportService(ReportServiceDto reporte);
        string PrintVoucherPeru(PinPadPeruDto dto);
    }
}
