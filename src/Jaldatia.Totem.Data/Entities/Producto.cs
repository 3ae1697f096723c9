/*
 * Holds a product with its category id, name, description, image, integer price and an Extras
 * string.
 */
namespace Jaldatia.Totem.Data.Entities
{
    public class Producto
    {

        public int IdProducto { get; set; }

        public int IdCategoria { get; set; }

        public string Nombre { get; set; }

        public string Descripcion { get; set; }

        public int Precio { get; set; }

        public string Imagen { get; set; }

        public string Extras { get; set; }
    }
}
