using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents an item of the RadRibbonComboBox control.
    /// </summary>
    [TelerikToolboxCategoryAttribute("Navigation")]
    public class RadRibbonComboBoxItem : RadComboBoxItem
    {
        static RadRibbonComboBoxItem()
        {
            // Points the default style lookup at this type rather than RadComboBoxItem.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonComboBoxItem), new FrameworkPropertyMetadata(typeof(RadRibbonComboBoxItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadRibbonComboBoxItem"/> class.
        /// </summary>
        public RadRibbonComboBoxItem()
        {
        }

        /// <summary>
        /// Raises the <see cref="FrameworkElement.Initialized"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Re-applies the default style key at initialization so the themed item style is
            // picked up.
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonComboBoxItem));
        }
    }
}
