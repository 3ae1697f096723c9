/*
 * Runs the Paraguay pin pad for an amount and invoice number.
 */
using Jaldatia.Totem.Core.DataTransferObjects;

namespace Jaldatia.Totem.Core.Interfaces.PinPad
{
    public interface IBancard
    {
        PinPadParaguayDto RunPinPad(int monto, int facturaNo);
    }
}
