// Stand-in for the Transbank UX100 card terminal driver (UX100C_TBK_CL), written for this project's
// PinPadChileImpl: no device here, so a sale with a positive amount is approved and answered in the
// '|' layout that PinPadChileImpl.RunPinPad and PrinterImpl.PrintVoucher read.
using System;
using System.Globalization;
using System.Text;

namespace UX100C_TBK_CL
{
    public class UX100
    {
        private static int operacion;
        private bool abierto;

        public int CommPort { get; set; }

        public bool PinpadOpen()
        {
            abierto = true;
            return true;
        }

        public void PinpadClose()
        {
            abierto = false;
        }

        public bool PinPadPool(ref string sresponse, ref int iRetCode)
        {
            sresponse = "0510|00";
            iRetCode = abierto ? 0 : 3;
            return abierto;
        }

        public bool SendSale(int monto, string tipo, int boleta, int cuotas, string pago, string comercio, string terminal,
            ref string sresponse, ref int iRetCode)
        {
            if (!abierto)
            {
                iRetCode = 3;
                return false;
            }
            if (monto <= 0)
            {
                sresponse = "0210|20";
                iRetCode = 20;
                return true;
            }

            var ahora = DateTime.Now;
            var numero = System.Threading.Interlocked.Increment(ref operacion);
            var autorizacion = (ahora.Second * 10000 + numero % 10000).ToString("D6");
            var nroOperacion = numero.ToString("D6");
            var digitos = (1000 + (monto + numero) % 9000).ToString();
            var codigoComercio = "5970" + Math.Abs((comercio ?? "").GetHashCode() % 100000000).ToString("D8");
            var nroBoleta = boleta.ToString("D20");
            var total = monto.ToString("D9", CultureInfo.InvariantCulture);
            total = total.Substring(0, 3) + "." + total.Substring(3, 3) + "." + total.Substring(6);

            var voucher = new StringBuilder();
            foreach (var linea in new[]
            {
                "          COMPROBANTE DE VENTA",
                "           TARJETA DE DEBITO",
                "         " + comercio,
                codigoComercio + " " + terminal,
                "FECHA            HORA        TERMINAL",
                ahora.ToString("dd/MM/yy") + "         " + ahora.ToString("HH:mm:ss") + "    " + terminal,
                "NUMERO DE TARJETA: ************" + digitos,
                "TOTAL:" + ("$" + total).PadLeft(34),
                "NUMERO DE BOLETA:" + nroBoleta.PadLeft(23),
                "NUMERO DE OPERACION:" + nroOperacion.PadLeft(20),
                "CODIGO DE AUTORIZACION:" + autorizacion.PadLeft(17),
                "         GRACIAS POR SU COMPRA",
                " ACEPTO PAGAR SEGUN CONTRATO CON EMISOR"
            })
            {
                var texto = linea.Length > 40 ? linea.Substring(0, 40) : linea;
                voucher.Append(texto.PadRight(40));
            }

            sresponse = string.Join("|", "0210", "00", codigoComercio, terminal, nroBoleta, autorizacion, monto.ToString("D9"),
                digitos, nroOperacion, "DB", ahora.ToString("ddMMyy"), "        ********" + digitos.Substring(1), "VI",
                ahora.ToString("ddMMyyyy"), ahora.ToString("HHmmss"), voucher.ToString());
            iRetCode = 0;
            return true;
        }
    }
}
