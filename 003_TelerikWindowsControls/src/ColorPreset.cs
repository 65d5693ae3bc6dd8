/*
 * Lists the predefined color sets as one public enum. None is the first member, so it is the zero
 * value and the default for any unset field of this type.
 */
namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies a predefined set of colors.
    /// </summary>
    public enum ColorPreset
    {
        None,
        Default,
        Standard,
        Grayscale,
        Web216,
        ReallyWebSafe,
        Office,
        Apex,
        Aspect,
        Civic,
        Concourse,
        Equity,
        Flow,
        Foundry,
        Median,
        Metro,
        Module,
        Opulent,
        Oriel,
        Origin,
        Paper,
        Solstice,
        Technique,
        Trek,
        Urban,
        Verve
    }
}
