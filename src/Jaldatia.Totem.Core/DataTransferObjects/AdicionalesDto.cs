/*
 * Shape of an add-on item attached to a cart line or a returned product; unlike ProductoDto and
 * CartDto, its price and stock are both integers.
 */
using Jaldatia.Totem.Core.Helpers;
using System.ComponentModel.DataAnnotations;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class AdicionalesDto
    {
        public int idextra { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public int precio { get; set; }
        public int stock { get; set; }
        public string imagen { get; set; }
    }
}
