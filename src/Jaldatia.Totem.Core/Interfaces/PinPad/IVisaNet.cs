/*
 * Takes a DataVisor sale and returns PinPadPeruDto, like IProcesosMC.
 */
using Jaldatia.Totem.Core.DataTransferObjects;

namespace Jaldatia.Totem.Core.Interfaces.PinPad
{
    public interface IVisaNet
    {
        PinPadPeruDto RunPinPad(DataVisor dataVisor);
    }
}
