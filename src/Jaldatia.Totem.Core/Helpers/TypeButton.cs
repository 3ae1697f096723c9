/*
 * Button styles for ButtonAdminLte; Xs members render btn-xs, the others btn-sm.
 */
namespace Jaldatia.Totem.Core.Helpers
{
    public enum TypeButton
    {
        Default,
        Primary,
        Success,
        Warning,
        Danger,
        Info,
        XsDefault,
        XsPrimary,
        XsSuccess,
        XsWarning,
        XsDanger,
        XsInfo
    }
}
