using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.ColorPicker.PaletteView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a selectable item, part of the <see cref="RadColorPaletteView"/> control.
    /// </summary>
    [TemplatePart(Name = "presenter", Type = typeof(ContentPresenter))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TelerikToolboxCategory("Input")]
    public class RadColorPaletteViewItem : RadListBoxItem
    {
        /// <summary>
        /// Identifies the <see cref="Color"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyPropertyExtensions.Register("Color", typeof(Color), typeof(RadColorPaletteViewItem), new PropertyMetadata(Colors.Black, null));

        /// <summary>
        /// Identifies the <see cref="PositionState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionStateProperty = DependencyPropertyExtensions.Register("PositionState", typeof(PositionState), typeof(RadColorPaletteViewItem), new PropertyMetadata(PositionState.Single, null));

        /// <summary>
        /// Initializes a new instance of the <see cref="RadColorPaletteViewItem"/> class.
        /// </summary>
        public RadColorPaletteViewItem()
        {
        }

        static RadColorPaletteViewItem()
        {
            // This default style key is replaced in OnInitialized by the StyleManager key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadColorPaletteViewItem), new FrameworkPropertyMetadata(typeof(RadColorPaletteViewItem)));       
        }

        /// <summary>
        /// Gets or sets a value which defines the default appearance of a <see cref="RadColorPaletteView"/> item: single, top, bottom or middle.
        /// </summary>
        /// <value>The position state.</value>
        public PositionState PositionState
        {
            get
            {
                return (PositionState)GetValue(PositionStateProperty);
            }
            set
            {
                SetValue(PositionStateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the color associated with an item and used to display its content.
        /// </summary>
        /// <value>The color.</value>
        public Color Color
        {
            get
            {
                return (Color)GetValue(ColorProperty);
            }
            set
            {
                SetValue(ColorProperty, value);
            }
        }

        /// <summary>
        /// Set by the owning view in PrepareContainerForItemOverride. It is null before the item
        /// has been prepared.
        /// </summary>
        internal RadColorPaletteView ColorPaletteViewControl
        {
            get;
            set;
        }

        /// <summary>
        /// Reset the theme used for the control.
        /// </summary>
        public void ResetTheme() 
        { 
            this.SetDefaultStyleKey();            
        }

        /// <summary>
        /// Called when <see cref="RadListBoxItem.CreateAutomationPeer"/> is called.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The peer receives the owning view, which may be null if the item has not been
            // prepared yet.
            return new RadColorPaletteViewItemAutomationPeer(this, ColorPaletteViewControl);
        }

        /// <summary>
        /// Called before the LeftMouseButtonDown event occurs.
        ///</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if(this.ColorPaletteViewControl != null)
            {
                // The flag is raised before the base handler runs, so any selection change caused
                // by this click is seen as user-initiated.
                this.ColorPaletteViewControl.IsUserInitiatedSelection = true;
            }
            base.OnMouseLeftButtonDown(e);
        }

        /// <devdoc>
        /// OnInitialized
        ///</devdoc>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // This runs after base initialization so the theme-aware style key replaces the one
            // set in the static constructor.
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorPaletteViewItem));
        }

        private void SetDefaultStyleKey()
        {
            Theme theme = StyleManager.GetTheme(this);
            this.DefaultStyleKey = ThemeResourceKey.GetDefaultStyleKey(theme, typeof(RadColorPaletteViewItem));
        }
    }
}
