/*
 * PaymentDto describes a payment method with id, name and image; PinPadChileDto holds a Chile
 * pin-pad result with card, authorization and *_tbk fields plus the cart lines it paid for.
 */
using System;
using System.Collections.Generic;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    /// <summary>
    /// [Serializable] opts this type, and PinPadChileDto below, into .NET runtime serialization.
    /// </summary>
    [Serializable]
    public class PaymentDto
    {
        public int idmedio { get; set; }
        public string nombre { get; set; }
        public string imagen { get; set; }
    }

    [Serializable]
    public class PinPadChileDto
    {
        public string response { get; set; }
        public string estado { get; set; }
        public string transaccion { get; set; }
        public string comprobante { get; set; }
        public string codigo_autorizacion { get; set; }
        public string ultimos_cuatro_digitos { get; set; }
        public string transaccion_tbk { get; set; }
        public string tipo { get; set; }
        public string fecha_contable { get; set; }
        public string hora_tbk { get; set; }
        public string fecha_tbk { get; set; }
        public string cuenta { get; set; }
        public string marca { get; set; }
        /// <summary>
        /// monto is an int, unlike the string amounts in the Peru and QR results.
        /// </summary>
        public int monto { get; set; }
        public string codigo_comercio { get; set; }
        /// <summary>
        /// The paid cart lines travel with the result as an IList of CartDto.
        /// </summary>
        public IList<CartDto> productos { get; set; }
    }

}
