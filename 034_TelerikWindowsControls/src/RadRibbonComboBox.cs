using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a combobox in the RadRibbonView.
    /// </summary>
    [TelerikToolboxCategoryAttribute("Navigation")]
    [Themable]
    public class RadRibbonComboBox : RadComboBox, IThemable
    {
        /// <summary>
        /// Points the default style lookup at this type, so the ribbon combo box theme is used
        /// instead of the RadComboBox one.
        /// </summary>
        static RadRibbonComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonComboBox), new FrameworkPropertyMetadata(typeof(RadRibbonComboBox)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadRibbonComboBox"/> class.
        /// </summary>
        public RadRibbonComboBox()
        {
        }

        /// <summary>
        /// IThemable member.
        /// </summary>
        public void ResetTheme()
        {
            // Reapplying the default style key lets a theme change resolve this control's own
            // style again.
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonComboBox));
        }

        /// <summary>
        /// Returns a new <see cref="Telerik.Windows.Controls.RadRibbonComboBoxItem"/> object.
        /// </summary>
        /// <returns>A new <see cref="Telerik.Windows.Controls.RadRibbonComboBoxItem"/> object.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Generated items are wrapped in RadRibbonComboBoxItem so they pick up the ribbon item
            // style.
            return new RadRibbonComboBoxItem();
        }

        /// <summary>
        /// Creates appropriate automation peer for the <see cref="Telerik.Windows.Controls.RadRibbonComboBox"/> class.
        /// </summary>
        /// <returns>An automation peer.</returns>

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadComboBoxAutomationPeer(this);
        }
      
        /// <summary>
        /// Gets whether the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if the item is a <see cref="RadRibbonComboBoxItem"/>; otherwise false.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Must agree with GetContainerForItemOverride: items that are already
            // RadRibbonComboBoxItem are used directly rather than wrapped again.
            return item is RadRibbonComboBoxItem;
        }
      
        /// <summary>
        /// Raises the <see cref="FrameworkElement.Initialized"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Re-applies the default style key at initialization so the theming system resolves
            // this type's style.
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonComboBox));
        }
    }
}
