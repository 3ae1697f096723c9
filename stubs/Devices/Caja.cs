// Stand-in for the Verifone cash-register interface HCOMHEPSLib.Caja (ProcesosMC), written for this
// project's PinPadPeruImpl.RunVerifone: a positive ecr_amount is approved; the terminal prints its own
// voucher, so print_data is never given.
using System;
using System.Collections.Generic;

namespace HCOMHEPSLib
{
    public class Caja
    {
        private static int operacion;
        private readonly Dictionary<string, string> campos = new Dictionary<string, string>();

        public string Error { get; private set; } = "";

        public void Clear()
        {
            campos.Clear();
            Error = "";
        }

        public int SetField(string nombre, string valor)
        {
            campos[nombre] = valor;
            return 0;
        }

        public int GetField(string nombre, out string valor)
        {
            return campos.TryGetValue(nombre, out valor) ? 0 : 1;
        }

        public int SendTran()
        {
            campos.TryGetValue("ecr_amount", out var monto);
            if (!int.TryParse(monto, out var importe) || importe <= 0)
            {
                Error = "Monto no permitido.";
                return 1;
            }

            var numero = System.Threading.Interlocked.Increment(ref operacion);
            campos["response_code"] = "00";
            campos["message"] = "AUTORIZACION ACEPTADA";
            campos["approval_code"] = (DateTime.Now.Second * 10000 + numero % 10000).ToString("D6");
            campos["amount"] = importe.ToString();
            return 0;
        }
    }
}
