using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A box of a selected item in a multiple-selection <see cref="RadAutoCompleteBox"/>; its
    /// template's remove button runs <see cref="RadAutoCompleteBoxCommands.RemoveItem"/>.
    /// </summary>
    [Themable]
    public class RadAutoCompleteBoxItem : ContentControl, IThemable
    {
        static RadAutoCompleteBoxItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadAutoCompleteBoxItem), new FrameworkPropertyMetadata(typeof(RadAutoCompleteBoxItem)));
        }

        /// <summary>Resets the theme.</summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadAutoCompleteBoxItem));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadAutoCompleteBoxItem));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadAutoCompleteBoxItemAutomationPeer(this);
        }
    }
}
