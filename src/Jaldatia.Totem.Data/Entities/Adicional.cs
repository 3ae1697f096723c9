/*
 * Holds an add-on's name, description, image, integer price and stock, keyed by IdAdicional.
 */
namespace Jaldatia.Totem.Data.Entities
{
    public class Adicional
    {

        public int IdAdicional { get; set; }

        public string Nombre { get; set; }

        public string Descripcion { get; set; }

        public int Precio { get; set; }

        public int Stock { get; set; }

        public string Imagen { get; set; }
    }
}
