/*
 * A catalogue product with its category id, a string price, an integer stock and an image;
 * productos_asociados is a single string, not a list.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Spatial;
using System.Web;
using System.Web.Mvc;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class ProductoDto
    {
        public int idproducto { get; set; }
        public int idcategoria { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public string precio { get; set; }
        public int stock { get; set; }
        public string imagen { get; set; }
        public string productos_asociados { get; set; }
    }
}
