/*
 * Wraps a new IMetroTheme in event data and declares a contract to toggle the Metro theme and
 * announce theme changes.
 */
using System;
using Telerik.JustTrace.UI.VisualStudioMetroColors;

namespace Telerik.JustTrace.VS.Theme
{
    public partial class ThemeChangedEventArgs : EventArgs
    {
        public ThemeChangedEventArgs(IMetroTheme newTheme)
        {
            // The theme is stored as given; null is not rejected.
            this.NewTheme = newTheme;
        }
    }

    public interface IVisualStudio2012Integrator
    {
        bool IsMetroThemeEnabled { get; set; }
        event EventHandler<ThemeChangedEventArgs> ThemeChanged;
    }
}
