/*
 * Takes a DataVisor sale and returns PinPadPeruDto, like IVisaNet.
 */
using Jaldatia.Totem.Core.DataTransferObjects;

namespace Jaldatia.Totem.Core.Interfaces.PinPad
{
    public interface IProcesosMC
    {
        PinPadPeruDto RunVerifone(DataVisor dataVisor);
    }
}
