/*
 * Shapes for a QR validation and confirmation exchange: ValidaQRDto holds a transaction id, a
 * total and its product lines, and ConfirmaQRDto a response code, message and token.
 * IPrinter.PrintQR takes a ValidaQRDto with a separate token.
 */
using System.Collections.Generic;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class ValidaQRDto
    {
        public string codigo_respuesta { get; set; }
        public string mensaje_respuesta { get; set; }
        public string id_transaccion { get; set; }
        public string total_transaccion { get; set; }
        /// <summary>
        /// Declared as a public field, not a property, so reflection over properties skips it; its
        /// amounts, like every amount in these types, are strings.
        /// </summary>
        public List<AnticipaProducto> productos;
    }

    public class ConfirmaQRDto
    {
        public string codigo_respuesta { get; set; }
        public string mensaje_respuesta { get; set; }
        public string token { get; set; }
    }
    public class AnticipaProducto
    {
        public string codigo_producto { get; set; }
        public string descripcion { get; set; }
        public string cantidad { get; set; }
        public string precio_unitario { get; set; }
        public string precio_total { get; set; }
    }
}
