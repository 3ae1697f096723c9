/*
 * Builds the Transacciones record for a finished purchase, combining the cart, total and ids from
 * DataVisor with the payment terminal's reply for Chile, Peru or Paraguay. Each builder reads
 * pinPad fields through null-conditionals, so a cash sale can pass no terminal reply. Each one
 * reads dataVisor.IsCash directly, though, so dataVisor is required. The Peru builder relies on
 * FormatoFecha and FormatoHora to split one authorization timestamp into its date and time fields.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using System;
using System.Configuration;
namespace Jaldatia.Totem.Core.ModelMappers.WebServices
{
    public class TransaccionesMapper
    {
        /// <summary>
        /// Read once when the class is first used, and sent as key on every record.
        /// </summary>
        private static readonly string keyTransaction = ConfigurationManager.AppSettings["KeyTransaction"];
        internal static Transacciones ForEntity(DataVisor dataVisor, PinPadChileDto pinPad)
        {
            return new Transacciones()
            {
                productos = dataVisor?.CartDto,
                key = keyTransaction,
                marca = pinPad?.marca,
                fecha_contable = pinPad?.fecha_contable,
                cuenta = pinPad?.cuenta,
                comprobante = pinPad?.comprobante,
                codigo_autorizacion = pinPad?.codigo_autorizacion,
                tipo = pinPad?.tipo,
                transaccion = pinPad?.transaccion,
                transaccion_tbk = pinPad?.transaccion_tbk,
                ultimos_cuatro_digitos = pinPad?.ultimos_cuatro_digitos,
                hora = pinPad?.hora_tbk,
                fecha = pinPad?.fecha_tbk,
                productora = dataVisor?.IdProductor,
                totem = dataVisor?.IdTotem,
                wich_pay = dataVisor.IsCash ? "Efectivo" : "Tarjeta",
                monto = dataVisor?.Total.ToString(),
                codigo_comercio = pinPad?.codigo_comercio != null ? pinPad.codigo_comercio.Remove(0, 4) : null,
                codigo_comercio_interno = dataVisor?.CodigoComercio
            };
        }

        internal static Transacciones ForEntityPeru(DataVisor dataVisor, PinPadPeruDto pinPad)
        {
            return new Transacciones()
            {
                productos = dataVisor?.CartDto,
                key = keyTransaction,
                comprobante = pinPad?.IdTransaccion,
                codigo_autorizacion = pinPad?.IdAutorizacion,
                transaccion = pinPad?.IdOperacion,
                ultimos_cuatro_digitos = pinPad?.NumeroTarjeta,
                hora = pinPad?.FechaAutorizacion != null ? FormatoHora(pinPad.FechaAutorizacion) : null,
                fecha = pinPad?.FechaAutorizacion != null ? FormatoFecha(pinPad.FechaAutorizacion) : null,
                productora = dataVisor?.IdProductor,
                totem = dataVisor?.IdTotem,
                wich_pay = dataVisor.IsCash ? "Efectivo" : "Tarjeta",
                monto = dataVisor?.Total.ToString(),
                codigo_comercio = pinPad?.CodigoComercio,
                codigo_comercio_interno = dataVisor?.CodigoComercio
            };
        }

        /// <summary>
        /// Reorders the first six characters from yymmdd to ddmmyy. For example, "123456..." gives
        /// yy "12", mm "34" and dd "56", returning "563412"; input under six characters throws.
        /// </summary>
        internal static string FormatoFecha(string fechaAutorizacion)
        {
            var fecha = fechaAutorizacion.Substring(0, 6);
            var yy = fecha.Substring(0, 2);
            var mm = fecha.Substring(2, 2);
            var dd = fecha.Substring(4, 2);

            return dd + mm + yy;
        }

        /// <summary>
        /// Returns characters 6 to 11 as hhmmss, unchanged, so the input needs at least twelve
        /// characters. For example, "123456789012" gives "789012".
        /// </summary>
        internal static string FormatoHora(string horaAutorizacion)
        {
            var hora = horaAutorizacion.Substring(6, 6);
            var hh = hora.Substring(0, 2);
            var mm = hora.Substring(2, 2);
            var ss = hora.Substring(4, 2);

            return hh + mm + ss;
        }

        internal static Transacciones ForEntityParaguay(DataVisor dataVisor, PinPadParaguayDto pinPad, DataRucDto ruc)
        {
            // Without ruc data, the buyer name, id and document type stay empty.
            string nombre = "";
            string rut = "";
            string documento = "";
            if (ruc != null)
            {
                // dv decides the document type. With no dv, it is a Boleta for a person identified
                // by cedula through resultado, which must then be non-null; with a dv, it is a
                // Factura whose id is written as ruc-dv.
                if (ruc.dv == null)
                {
                    nombre = ruc.resultado.NombreCompleto;
                    rut = ruc.resultado.cedula;
                    documento = "Boleta";
                }
                if (ruc.dv != null)
                {
                    nombre = ruc.nombrecompleto;
                    rut = ruc.ruc + "-" + ruc.dv;
                    documento = "Factura";
                }
            }
            return new Transacciones()
            {
                productos = dataVisor?.CartDto,
                key = keyTransaction,
                comprobante = pinPad?.nroBoleta,
                codigo_autorizacion = pinPad?.codigoAutorizacion,
                ultimos_cuatro_digitos = pinPad?.pan,
                hora = DateTime.Now.ToString("HHmmss"),
                fecha = DateTime.Now.ToString("ddMMyyyy"),
                productora = dataVisor?.IdProductor,
                totem = dataVisor?.IdTotem,
                wich_pay = dataVisor.IsCash ? "Efectivo" : "Tarjeta",
                monto = dataVisor?.Total.ToString(),
                codigo_comercio = pinPad?.codigocomercio,
                codigo_comercio_interno = dataVisor?.CodigoComercio,
                marca = pinPad?.nombreTarjeta,
                tipo = pinPad?.issuerId,
                documento = documento,
                nombre = nombre,
                rut = rut
            };
        }
    }
}
