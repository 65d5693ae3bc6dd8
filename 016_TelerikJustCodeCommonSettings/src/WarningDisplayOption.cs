/*
 * How a code marker warning is displayed, or hidden, by default.
 */
namespace Telerik.JustCode.CommonSettings
{
    public enum WarningDisplayOption
    {
        DontShow,
        ShowAsWarning,
        ShowAsError,
    }
}
