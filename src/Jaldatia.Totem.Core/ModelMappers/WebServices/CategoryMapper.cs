/*
 * Maps product categories between Categoria and CategoryDto in both directions. The name is put
 * into title case each way, so stored and sent names share one casing.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Data.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Jaldatia.Totem.Core.ModelMappers.WebServices
{
    public class CategoryMapper
    {
        #region ToDto

        internal static CategoryDto ToDto(Categoria service)
        {
            return new CategoryDto
            {
                idcategoria = service.IdCategoria,
                nombre = ToTitleCase(service.Nombre)
            };
        }

        internal static List<CategoryDto> ToDto(List<Categoria> service)
        {
            return service.Select(ToDto).ToList();
        }

        #endregion

        #region ToEntity

        internal static Categoria ToEntity(CategoryDto dto)
        {
            return new Categoria
            {
                Nombre = ToTitleCase(dto.nombre),
                IdCategoria = dto.idcategoria
            };
        }

        internal static List<Categoria> ToEntity(List<CategoryDto> dto)
        {
            return dto.Select(ToEntity).ToList();
        }

        #endregion

        /// <summary>
        /// Lowercases first because TextInfo.ToTitleCase leaves all-uppercase words as they are, so
        /// "BEBIDAS FRIAS" becomes "Bebidas Frias". Word rules follow the current culture, and a
        /// null name throws.
        /// </summary>
        public static string ToTitleCase(string str)
        {
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }

    }
}
