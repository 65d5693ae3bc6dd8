using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A drop-down button that opens a <see cref="RadColorSelector"/>; its default style holds both.
    /// </summary>
    [Themable]
    public class RadColorPicker : Control, IThemable
    {
        static RadColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadColorPicker), new FrameworkPropertyMetadata(typeof(RadColorPicker)));
        }

        /// <summary>Resets the theme.</summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorPicker));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorPicker));
        }
    }
}
