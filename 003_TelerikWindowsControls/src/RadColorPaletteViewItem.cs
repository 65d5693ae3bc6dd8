using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The styles for these states are looked up by name, so the names must match the control
    /// template.
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TelerikToolboxCategory("Input")]
    [TemplatePart(Name = "presenter", Type = typeof(System.Windows.Controls.ContentPresenter))]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
    public class RadColorPaletteViewItem : RadListBoxItem
	{
        /// <summary>
        /// Identifies the Color dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyPropertyExtensions.Register("Color", typeof (Color), typeof (RadColorPaletteViewItem), new PropertyMetadata(Colors.Black, null));

        /// <summary>
        /// Identifies the PositionState dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionStateProperty = DependencyPropertyExtensions.Register("PositionState", typeof (ColorPicker.PaletteView.PositionState), typeof (RadColorPaletteViewItem), new PropertyMetadata(ColorPicker.PaletteView.PositionState.Single, null));
        
		static RadColorPaletteViewItem()
		{
			// This maps the item to its default style in generic themes.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadColorPaletteViewItem), new FrameworkPropertyMetadata(typeof(RadColorPaletteViewItem)));
		}

        /// <summary>
        /// Gets or sets the position state.
        /// </summary>
        public ColorPicker.PaletteView.PositionState PositionState
        {
            get
            {
                return(ColorPicker.PaletteView.PositionState)GetValue(PositionStateProperty);
            }
            set
            {
                this.SetValue(PositionStateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the color of this palette item.
        /// </summary>
        public Color Color
        {
            get
            {
                return (Color)GetValue(ColorProperty);
            }
            set
            {
                this.SetValue(ColorProperty, value);
            }
        }

        /// <summary>
        /// The owning view sets this in PrepareContainerForItemOverride. It stays null for an item
        /// that was never prepared by a view.
        /// </summary>
        internal RadColorPaletteView ColorPaletteViewControl
        {
            get;
            set;
        }

        /// <summary>
        /// Resets the visual theme of this control.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to represent the control in the automation tree. 
        /// </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> that is used for the Silverlight automation infrastructure.
        /// </returns>
		protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The peer gets the owning view, which is null before the container has been prepared.
            return new RadColorPaletteViewItemAutomationPeer(this, this.ColorPaletteViewControl);
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> that contains the event data.</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
            // This registers the default style with StyleManager so theme changes can restyle the
            // item.
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorPaletteViewItem));
		}

		private void SetDefaultStyleKey()
		{
            Theme theme = StyleManager.GetTheme(this);
            
			// This switches the default style to the one for the item's current theme.
			this.DefaultStyleKey = ThemeResourceKey.GetDefaultStyleKey(theme, typeof(RadColorPaletteViewItem));
		}
    }
}
