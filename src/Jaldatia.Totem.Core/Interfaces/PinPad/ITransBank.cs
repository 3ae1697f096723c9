/*
 * Runs a card payment for a DataVisor sale, returning PinPadChileDto.
 */
using Jaldatia.Totem.Core.DataTransferObjects;

namespace Jaldatia.Totem.Core.Interfaces.PinPad
{
    public interface ITransBank
    {
        PinPadChileDto RunPinPad(DataVisor dataVisor);
    }
}
