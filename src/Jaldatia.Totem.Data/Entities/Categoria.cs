/*
 * Plain entity holding a category's integer key and its name.
 */
namespace Jaldatia.Totem.Data.Entities
{
    public class Categoria
    {

        public int IdCategoria { get; set; }

        public string Nombre { get; set; }
    }
}
