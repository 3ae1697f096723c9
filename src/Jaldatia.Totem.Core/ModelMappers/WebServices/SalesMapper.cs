/*
 * Converts recorded sales to SalesDto. It also builds a new Sales entity from the DataVisor
 * purchase state plus the authorization code, insert id, payment method and version passed in by
 * the caller.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Data.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Jaldatia.Totem.Core.ModelMappers.WebServices
{
    public class SalesMapper
    {
        #region ToDto
        internal static SalesDto ToDto(Sales dto)
        {
            return new SalesDto()
            {
                IdTotem = dto.IdTotem,
                Date = dto.Date,
                GrandTotal = dto.GrandTotal,
                WichPaid = dto.WichPaid,
                IdProductor = dto.IdProductor,
                Country = dto.Country,
                IdTransaccion = dto.Transaccion,
                Qty = (int)dto.Qty.Value,
                ErrorLog = dto.ErrorLog
            };
        }

        internal static List<SalesDto> ToDto(List<Sales> dto)
        {
            return dto.Select(ToDto).ToList();
        }
        #endregion

        #region ToEntity

        internal static Sales ToEntity(DataVisor dataVisor, string codigoAutorizacion, string idInsert, string medioPago, string version)
        {
            return new Sales
            {
                Date = System.DateTime.Now,
                IdTotem = dataVisor.IdTotem,
                GrandTotal = dataVisor.Total,
                Transaccion = codigoAutorizacion,
                Insercion = idInsert,
                WichPaid = dataVisor.IsCash ? "Efectivo" : "Tarjeta",
                Qty = dataVisor.Qty,
                IdProductor = dataVisor.IdProductor,
                Country = dataVisor.Country,
                ErrorLog = dataVisor.ErrorLog,
                MedioPago = dataVisor.MedioPago == null ? medioPago : dataVisor.MedioPago,
                Version = version
            };
        }
        #endregion
    }
}
