/*
 * Pairs a category id with its name; ProductoDto carries an idcategoria field of the same name.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Spatial;
using System.Web;
using System.Web.Mvc;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class CategoryDto
    {
        public int idcategoria { get; set; }
        public string nombre { get; set; }
    }
}
