/*
 * Shapes for recording a transaction and reading back its result. TransaccionesDto and
 * Transacciones carry the same card and sale fields and differ only in their product list:
 * TransaccionesDto holds ProductResponse rows, Transacciones CartDto lines.
 * TransaccionesResponseDto returns the transaction id with its product rows and is what
 * PrintTicketsDto carries.
 */
using System.Collections.Generic;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class TransaccionesDto
    {
        public string key { get; set; }
        public string totem { get; set; }
        public string transaccion { get; set; }
        public string comprobante { get; set; }
        public string codigo_autorizacion { get; set; }
        /// <summary>
        /// monto is a string here, while PinPadChileDto.monto is an int.
        /// </summary>
        public string monto { get; set; }
        public string ultimos_cuatro_digitos { get; set; }
        public string transaccion_tbk { get; set; }
        public string tipo { get; set; }
        public string fecha_contable { get; set; }
        public string cuenta { get; set; }
        public string marca { get; set; }
        public string fecha { get; set; }
        public string hora { get; set; }
        public string productora { get; set; }
        public string wich_pay { get; set; }
        /// <summary>
        /// ProductResponse rows, whose price and total are ints rather than strings.
        /// </summary>
        public List<ProductResponse> productos { get; set; }
        public string documento { get; set; }
        public string nombre { get; set; }
        public string rut { get; set; }
        public string id_sales { get; set; }
        public string codigo_comercio { get; set; }
        public string codigo_comercio_interno { get; set; }
    }

    public class TransaccionesResponseDto
    {
        public string id_transaccion { get; set; }
        public List<ProductResponse> data_productos { get; set; }
        /// <summary>
        /// Error text is carried next to the result rather than thrown.
        /// </summary>
        public string ErrorLog { get; set; }
    }

    /// <summary>
    /// Adds id_insert and total to the CartDto fields and keeps price as an int; for example, price
    /// 1500 with quantity 2 fits a total of 3000, but nothing here keeps total consistent with
    /// price and quantity.
    /// </summary>
    public class ProductResponse
    {
        public string id { get; set; }
        public string id_insert { get; set; }
        public int total { get; set; }
        public string name { get; set; }
        public string summary { get; set; }
        public int quantity { get; set; }
        public int price { get; set; }
        public IList<AdicionalesDto> extra { get; set; }
    }

    public class Transacciones
    {
        public string key { get; set; }
        public string totem { get; set; }
        /// <summary>
        /// CartDto lines, so prices stay strings as the cart held them.
        /// </summary>
        public List<CartDto> productos { get; set; }
        public string transaccion { get; set; }
        public string comprobante { get; set; }
        public string codigo_autorizacion { get; set; }
        public string monto { get; set; }
        public string ultimos_cuatro_digitos { get; set; }
        public string transaccion_tbk { get; set; }
        public string tipo { get; set; }
        public string fecha_contable { get; set; }
        public string cuenta { get; set; }
        public string marca { get; set; }
        public string fecha { get; set; }
        public string hora { get; set; }
        public string productora { get; set; }
        public string wich_pay { get; set; }
        public string documento { get; set; }
        public string nombre { get; set; }
        public string rut { get; set; }
        public string id_sales { get; set; }
        public string codigo_comercio { get; set; }
        public string codigo_comercio_interno { get; set; }
    }
}
