/*
 * Maps payment methods between Payment and PaymentDto, one or many. On the way out, the image URL
 * is built from the UrlPaymentImage app setting.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Data.Entities;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Jaldatia.Totem.Core.ModelMappers.WebServices
{
    public class PaymentMapper
    {
        #region ToDto
        internal static PaymentDto ToDto(Payment service)
        {
            var UrlPaymentImage = ConfigurationManager.AppSettings["UrlPaymentImage"];

            return new PaymentDto
            {
                idmedio = service.IdPayment,
                imagen = UrlPaymentImage + "/" + service.Imagen,
                nombre = service.Nombre
            };
        }

        internal static List<PaymentDto> ToDto(List<Payment> service)
        {
            return service.Select(ToDto).ToList();
        }

        #endregion

        #region ToEntity
        internal static Payment ToEntity(PaymentDto dto)
        {
            return new Payment()
            {
                IdPayment = dto.idmedio,
                Imagen = dto.imagen,
                Nombre = dto.nombre
            };
        }

        internal static List<Payment> ToEntity(List<PaymentDto> dto)
        {
            return dto.Select(ToEntity).ToList();
        }

        #endregion
    }
}
