/*
 * Entity holding an integer key plus an image string and name.
 */
namespace Jaldatia.Totem.Data.Entities
{
    public class Payment
    {
        public int IdPayment { get; set; }

        public string Imagen { get; set; }

        public string Nombre { get; set; }
    }
}
