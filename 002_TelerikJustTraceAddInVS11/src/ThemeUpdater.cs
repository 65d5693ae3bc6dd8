/*
 * Forwards Visual Studio color theme changes to its own ThemeChanged event while it is enabled.
 * Activate subscribes to VSColorTheme.ThemeChanged and raises the event immediately, and
 * Deactivate removes that subscription; the IsMetroThemeEnabled setter calls one or the other.
 * Separately, GetAlternativeColor reads the text editor's Plain Text background through the DTE
 * automation model and converts the OLE color value into a WPF Color.
 */
using System;

namespace Telerik.JustTrace.AddIn.VS11
{
    using Color = System.Windows.Media.Color;

    using EnvDTE;
    
    using Microsoft.VisualStudio.PlatformUI;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;

    using Telerik.JustTrace.VS.Theme;

    public partial class ThemeUpdater : IVisualStudio2012Integrator
    {
        /// <summary>
        /// Lazy postpones the DTE lookup until GetAlternativeColor first needs it; if the lookup
        /// yields null, the catch there turns the failure into a null result.
        /// </summary>
        private static Lazy<DTE> dte = new Lazy<DTE>(() => Package.GetGlobalService(typeof(DTE)) as DTE);

        /// <summary>
        /// OLE colors store red in the low byte, green in the next byte and blue in the third, so
        /// each shift selects one channel.
        /// </summary>
        private const int RedShift = 0;
        private const int GreenShift = 8;
        private const int BlueShift = 16;

        private bool isEnabled;

        /// <summary>
        /// The as cast leaves this field null when the service is absent or does not implement
        /// IVsUIShell5.
        /// </summary>
        readonly IVsUIShell5 shell = Package.GetGlobalService(typeof(SVsUIShell)) as IVsUIShell5;

        public bool IsMetroThemeEnabled
        {
            get
            {
                return this.isEnabled;
            }

            // The setter always calls Activate or Deactivate, even when the value has not changed.
            set
            {
                this.isEnabled = value;

                if (value)
                {
                    this.Activate();
                }
                else
                {
                    this.Deactivate();
                }
            }
        }

        public event EventHandler<Telerik.JustTrace.VS.Theme.ThemeChangedEventArgs> ThemeChanged;

        public void Activate()
        {
            // Raises the event once right away, so listeners get the current theme without waiting
            // for the first theme change. Unhooking first keeps one subscription when activated twice.
            this.Deactivate();
            VSColorTheme.ThemeChanged += this.OnVSColorThemeChanged;
            this.RaiseThemeChanged();
        }

        public void Deactivate()
        {
            VSColorTheme.ThemeChanged -= this.OnVSColorThemeChanged;
        }

        private void OnVSColorThemeChanged(Microsoft.VisualStudio.PlatformUI.ThemeChangedEventArgs e)
        {
            this.RaiseThemeChanged();
        }
        
        private static Color? GetAlternativeColor()
        {
            try
            {
                // Any failure along this chain, such as a missing category, property or item,
                // falls into the catch and returns null.
                var properties = dte.Value.get_Properties("FontsAndColors", "TextEditor");

                var fontsAndColorsItemsProperty = properties.Item("FontsAndColorsItems");

                // The item collection is treated as dynamic, so the "Plain Text" indexer and the
                // Background property are resolved at run time.
                dynamic fontsAndColorsItems = fontsAndColorsItemsProperty.Object;
                
                var plainTextItem = fontsAndColorsItems["Plain Text"];

                var colorObject = plainTextItem.Background;

                // Because colorObject is dynamic, the call to FromOle(uint) binds at run time; a
                // value that cannot bind to uint throws, and the method returns null.
                return FromOle(colorObject);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// For example, 0x00336699 gives red 0x99, green 0x66 and blue 0x33; bits above the third
        /// byte are ignored.
        /// </summary>
        private static Color FromOle(uint oleColor)
        {
            return Color.FromRgb(
                (byte)((oleColor >> RedShift) & 0xFF),
                (byte)((oleColor >> GreenShift) & 0xFF),
                (byte)((oleColor >> BlueShift) & 0xFF));
        }
    }
}
