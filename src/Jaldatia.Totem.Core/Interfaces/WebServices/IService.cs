/*
 * Declares the contract a totem uses to reach its web service. Calls fetch startup configuration
 * by MAC address, the catalog of products, categories and extras, ticket images, payment methods
 * and taxpayer data by RUC, and validate or confirm QR tokens. Other calls record sales and send
 * country-specific transactions.
 */
using System.Collections.Generic;
using System.Drawing;
using Jaldatia.Totem.Core.DataTransferObjects;

namespace Jaldatia.Totem.Core.Interfaces.WebServices {
    public interface IService {
        #region Métodos al WS
        InitialConfigDto GetInitialConfig(string mac);
        List<ProductoDto> GetProduct(int idProductor, int idTotem);
        List<CategoryDto> GetCategories(int idProductor);
        List<AdicionalesDto> GetExtras(int idProductor);
        Image GetTicketImage(string ticketImageName);
        List<PaymentDto> GetPayment(int idTotem);
        ValidaQRDto ValidaQR(string token, int idProductor);
        /// <summary>
        /// Takes the same token and producer id as ValidaQR, plus the totem id.
        /// </summary>
        ConfirmaQRDto ConfirmaQR(string token, int idProductor, int idTotem);
        DataRucDto GetContribuyenteByRuc(string ruc);
        #endregion

        void RunBackend();
        void UpdateSales(DataVisor dataVisor, string codigoAutorizacion, string idInsert, string medioPago);
        TransaccionesResponseDto SendTransactionsChile(DataVisor dataVisor, PinPadChileDto pinPad);
        TransaccionesResponseDto SendTransactionsPeru(DataVisor dataVisor, PinPadPeruDto pinPad);
        /// <summary>
        /// Unlike the Chile and Peru variants, also takes a DataRucDto, the type
        /// GetContribuyenteByRuc returns.
        /// </summary>
        TransaccionesResponseDto SendTransactionsParaguay(DataVisor dataVisor, PinPadParaguayDto pinPad, DataRucDto ruc);
        IEnumerable<ProductoDto> GetProductValues(DataTableFilterDto filter, string sortDirection, int idProductor,int idTotem, string moneda);
        /// <summary>
        /// The totem id is a string here, but an int in the other calls.
        /// </summary>
        IEnumerable<SalesDto> GetSalesValues(DataTableFilterDto filter, string sortDirection, string idTotem);
    }
}
