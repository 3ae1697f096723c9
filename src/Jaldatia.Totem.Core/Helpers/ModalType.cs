/*
 * Sizes for Modal: Small adds modal-sm, Large modal-lg, Default neither.
 */
namespace Jaldatia.Totem.Core.Helpers
{
    public enum ModalType
    {
        Default,
        Small,
        Large
    }
}
