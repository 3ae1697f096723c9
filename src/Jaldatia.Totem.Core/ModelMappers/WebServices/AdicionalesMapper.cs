/*
 * Converts add-on extras between the Adicional entity and AdicionalesDto, one item or a whole
 * list. On the way out, the UrlImages app setting turns a stored image file name into a full image
 * URL; on the way in, it is stripped off again.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Data.Entities;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Jaldatia.Totem.Core.ModelMappers.WebServices
{
    public class AdicionalesMapper
    {
        #region ToDto
        internal static AdicionalesDto ToDto(Adicional service)
        {
            // The setting is joined to the file name with no separator. It must therefore already
            // end with whatever divider the URL needs.
            var UrlImage = ConfigurationManager.AppSettings["UrlImages"];

            return new AdicionalesDto()
            {
                idextra = service.IdAdicional,
                nombre = service.Nombre,
                descripcion = service.Descripcion,
                precio = service.Precio,
                stock = service.Stock,
                imagen = UrlImage + service.Imagen
            };
        }

        internal static List<AdicionalesDto> ToDto(List<Adicional> service)
        {
            return service.Select(ToDto).ToList();
        }

        #endregion

        #region ToEntity

        internal static Adicional ToEntity(AdicionalesDto dto)
        {
            var UrlImage = ConfigurationManager.AppSettings["UrlImages"];

            // Replace removes every occurrence of the setting, not only a leading one. For
            // example, setting P and imagen P+"a.png" give "a.png", and an empty imagen maps to an
            // empty name.
            string nameImage = !string.IsNullOrEmpty(dto.imagen) ? dto.imagen.Replace(UrlImage, "") : "";

            return new Adicional
            {
                IdAdicional = dto.idextra,
                Nombre = dto.nombre,
                Descripcion = dto.descripcion,
                Precio = dto.precio,
                Stock = dto.stock,
                Imagen = nameImage
            };
        }

        internal static List<Adicional> ToEntity(List<AdicionalesDto> dto)
        {
            return dto.Select(ToEntity).ToList();
        }

        #endregion
    }
}
