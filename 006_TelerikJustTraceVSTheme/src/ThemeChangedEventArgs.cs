/*
 * Event data carrying the new IMetroTheme; only this class can set it.
 */
using Telerik.JustTrace.UI.VisualStudioMetroColors;

namespace Telerik.JustTrace.VS.Theme
{
    public partial class ThemeChangedEventArgs
    {
        public IMetroTheme NewTheme { get; private set; }
    }
}
