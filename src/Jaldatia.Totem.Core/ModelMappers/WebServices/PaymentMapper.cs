using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Data.Entities;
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

        internal static System.Collections.Generic.List<PaymentDto> ToDto(System.Collections.Generic.List<Payment> service)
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

        internal static System.Collections.Generic.List<Payment> ToEntity(System.Collections.Generic.List<PaymentDto> dto)
        {
            return dto.Select(ToEntity).ToList();
        }

        #endregion
    }
}
