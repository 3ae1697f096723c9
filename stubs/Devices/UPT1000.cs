// Stand-in for the VisaNet UPT1000 card terminal driver (UPT1000_VISANET_PE), written for this project's
// PinPadPeruImpl.RunPinPad: no device here, so the sale whose amount the VisaNet key carries ("...:monto")
// is accepted and answered as the hex tag frame (tag 1Bxx, 2-byte length, ASCII value) that RunPinPad parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UPT1000_VISANET_PE
{
    public class UPT1000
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

        public bool SendSale(string key, ref string sresponse, ref int iRetCode)
        {
            if (!abierto)
            {
                return false;
            }

            var separador = (key ?? "").LastIndexOf(':');
            if (separador < 0 || !int.TryParse(key.Substring(separador + 1), out var monto) || monto <= 0)
            {
                sresponse = "";
                iRetCode = 2;
                return true;
            }

            var ahora = DateTime.Now;
            var numero = System.Threading.Interlocked.Increment(ref operacion);
            var tarjeta = "424242******" + (1000 + (monto + numero) % 9000);
            var trama = new List<byte>();
            // Cabecera de la trama: el terminal repite la etiqueta 1B01 antes del número de tarjeta.
            Etiqueta(trama, 0x01, "");
            Etiqueta(trama, 0x01, "");
            Etiqueta(trama, 0x01, tarjeta);
            Etiqueta(trama, 0x02, "\x0003");
            Etiqueta(trama, 0x04, (ahora.Second * 10000 + numero % 10000).ToString("D6"));
            Etiqueta(trama, 0x05, numero.ToString("D6"));
            Etiqueta(trama, 0x06, ahora.ToString("MMddHHmmss"));
            Etiqueta(trama, 0x07, (100000 + numero).ToString());
            Etiqueta(trama, 0x09, ahora.ToString("yyMMddHHmmss"));
            Etiqueta(trama, 0x0A, (monto / 100m).ToString("F2", CultureInfo.InvariantCulture));
            Etiqueta(trama, 0x0B, "650123456");
            Etiqueta(trama, 0x0C, "UPT" + CommPort.ToString("D5"));
            Etiqueta(trama, 0x0D, "APROBADO");
            Etiqueta(trama, 0x0E, ahora.ToString("HHmmss"));
            Etiqueta(trama, 0x0F, ahora.ToString("yyMMdd"));
            Etiqueta(trama, 0x10, "CRED");
            Etiqueta(trama, 0x11, "CRED");
            Etiqueta(trama, 0x12, "0002");
            Etiqueta(trama, 0x13, "Aprobada");
            Etiqueta(trama, 0x14, "VISANET");
            Etiqueta(trama, 0x15, "00");
            Etiqueta(trama, 0x16, "ONLINE");
            Etiqueta(trama, 0x17, "Aprobada");

            sresponse = BitConverter.ToString(trama.ToArray());
            iRetCode = 1;
            return true;
        }

        private static void Etiqueta(List<byte> trama, byte etiqueta, string valor)
        {
            var bytes = Encoding.ASCII.GetBytes(valor);
            trama.Add(0x1B);
            trama.Add(etiqueta);
            trama.Add((byte)(bytes.Length >> 8));
            trama.Add((byte)bytes.Length);
            trama.AddRange(bytes);
        }
    }
}
