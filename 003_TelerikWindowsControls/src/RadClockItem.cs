using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents an item of a clock control.
    /// </summary>
    [Themable]
    public class RadClockItem : RadListBoxItem, IThemable
    {
        /// <summary>
        /// Initializes static members of the <see cref="RadClockItem"/> class.
        /// </summary>
        static RadClockItem()
        {
            // Lets implicit styles keyed on RadClockItem find this type instead of the list box
            // item style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadClockItem), new FrameworkPropertyMetadata(typeof(RadClockItem)));
        }

        #region IThemable Members
        /// <summary>
        /// Resets the theme.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }
        #endregion

        /// <summary>
        /// Responds to the Initialized event.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The style key is set after base initialization so the theme set on the element is
            // already known.
            this.SetDefaultStyleKey();
        }

        /// <summary>
        /// ResetTheme and OnInitialized both use this, so a theme reset gives the same key as
        /// startup.
        /// </summary>
        private void SetDefaultStyleKey()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadClockItem));
        }
    }
}
