/*
 * Maps products between Producto and ProductoDto. ToDto builds the image URL from UrlImages, while
 * ToInfoDto builds it from UrlLocalImages. Both title-case the name, lowercase the whole
 * description and turn the integer price into text, which ToEntity parses back.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Data.Entities;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Jaldatia.Totem.Core.ModelMappers.WebServices
{
    public class ProductoMapper
    {
        #region ToDto

        public static ProductoDto ToDto(Producto service)
        {
            var urlImage = ConfigurationManager.AppSettings["UrlImages"];

            return new ProductoDto
            {
                idproducto = service.IdProducto,
                nombre = ToTitleCase(service.Nombre),
                descripcion = service.Descripcion.ToLower(),
                precio = service.Precio.ToString(),
                idcategoria = service.IdCategoria,
                imagen = service.Imagen.Any() ? urlImage + "/" + service.Imagen : "Content/Totem/Images/sin_imagen.png",
                productos_asociados = service.Extras
            };
        }

        public static List<ProductoDto> ToDto(List<Producto> service)
        {
            return service.Select(ToDto).ToList();
        }

        public static ProductoDto ToInfoDto(Producto service)
        {
            var urlImage = ConfigurationManager.AppSettings["UrlLocalImages"];

            return new ProductoDto
            {
                idproducto = service.IdProducto,
                nombre = ToTitleCase(service.Nombre),
                descripcion = service.Descripcion.ToLower(),
                precio = service.Precio.ToString(),
                idcategoria = service.IdCategoria,
                imagen = service.Imagen.Any() ? urlImage + "/" + service.Imagen : (urlImage + "/sin_imagen.png"),
                productos_asociados = service.Extras
            };
        }

        public static List<ProductoDto> ToInfoDto(List<Producto> service)
        {
            return service.Select(ToInfoDto).ToList();
        }

        #endregion

        #region ToEntity
        internal static Producto ToEntity(ProductoDto dto)
        {
            return new Producto()
            {
                IdProducto = dto.idproducto,
                IdCategoria = dto.idcategoria,
                Nombre = dto.nombre,
                Descripcion = dto.descripcion,
                Precio = System.Convert.ToInt32(dto.precio),
                Imagen = dto.imagen,
                Extras = dto.productos_asociados
            };
        }

        internal static List<Producto> ToEntity(List<ProductoDto> dto)
        {
            return dto.Select(ToEntity).ToList();
        }

        #endregion

        /// <summary>
        /// Lowercasing first lets ToTitleCase capitalise words that arrive in all caps, which it
        /// otherwise leaves unchanged. A null name throws.
        /// </summary>
        public static string ToTitleCase(string str)
        {
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }
    }
}
