using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Represents the TextControl.
    /// </summary>
    public class SettingsPaneTextControl : Control
    {
        static SettingsPaneTextControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingsPaneTextControl), new FrameworkPropertyMetadata(typeof(SettingsPaneTextControl)));
        }

        /// <summary>
        /// Raises the Initialized event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Registers the default style key with StyleManager as well, so themed styles resolve
            // for this page.
            StyleManager.SetDefaultStyleKey(this, typeof(SettingsPaneTextControl));
        }
    }
}
