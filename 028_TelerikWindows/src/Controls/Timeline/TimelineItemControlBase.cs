using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Represents a control visualizing a TimelineItem instance.
    /// All controls that display this type of items need to derive from this control type.
    /// </summary>
    [TemplateVisualState(Name = MouseOverState, GroupName = "FocusStates")]
    [TemplateVisualState(Name = PressedState, GroupName = "FocusStates")]
    [TemplateVisualState(Name = NormalState, GroupName = "CommonStates")]
    public abstract class TimelineItemControlBase : Control
    {
        /// <summary>
        /// Identifies the IsHovered dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHoveredProperty;

        /// <summary>
        /// Identifies the IsSelected dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;

        private const string MouseOverState = "MouseOver";
        private const string NormalState = "Normal";
        private const string PressedState = "Pressed";

        /// <summary>
        /// Kept private so only this class can write IsHovered; the public field is the read-only
        /// property.
        /// </summary>
        private static readonly DependencyPropertyKey IsHoveredPropertyKey;

        static TimelineItemControlBase()
        {
            IsSelectedProperty = DependencyPropertyExtensions.Register("IsSelected", typeof(bool), typeof(TimelineItemControlBase), new PropertyMetadata(false, OnIsSelectedChanged));
            IsHoveredPropertyKey = DependencyPropertyExtensions.RegisterReadOnly("IsHovered", typeof(bool), typeof(TimelineItemControlBase), new PropertyMetadata(OnIsHoveredChanged));
            IsHoveredProperty = IsHoveredPropertyKey.DependencyProperty;
        }

        /// <summary>
        /// Initializes a new instance of the TimelineItemControlBase class.
        /// </summary>
        protected TimelineItemControlBase()
        {
            // Binds IsSelected two ways to the DataContext's IsSelected, so selection made in the
            // data or in the control updates the other side.
            this.SetBinding(IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });       
        }

        /// <summary>
        /// Gets a value that indicates whether the mouse is over the TimelineItemControlBase.
        /// </summary>
        [Description("Gets a value that indicates whether the mouse is over the TimelineItemControlBase.")]
        public bool IsHovered
        {
            get
            {
                return (bool)this.GetValue(IsHoveredProperty);
            }
            // Set by the mouse enter and leave handlers; outside code can only read it.
            internal set
            {
                this.SetValue(IsHoveredPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the TimelineItemControlBase is selected.
        /// </summary>
        [Description("Gets or sets a value that indicates whether the TimelineItemControlBase is selected.")]
        public bool IsSelected
        {
            get
            {
                return (bool)this.GetValue(IsSelectedProperty);
            }
            set
            {
                this.SetValue(IsSelectedProperty, value);
            }
        }
        
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a 
        /// rebuilding layout pass) call System.Windows.Controls.Control.ApplyTemplate(). 
        /// In simplest terms, this means the method is called just before a UI element displays in an application. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Applies the visual state matching the current selection and hover as soon as the
            // template parts exist.
            this.ToggleStates();
        }

        /// <summary>
        /// Provides class handling for the MouseEnter routed event that occurs when the mouse is positioned over this control. 
        /// </summary>
        /// <param name="e">The event data for the MouseEnter event.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.IsHovered = true;
            
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Provides class handling for the MouseLeave routed event that occurs when this control is left.
        /// </summary>
        /// <param name="e">The event data for the MouseLeave event.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.IsHovered = false;
            
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Creates the appropriate TimelineItemControlBaseAutomationPeer for this control as part of the 
        /// automation infrastructure.
        /// </summary>
        /// <returns>The TimelineItemControlBaseAutomationPeer for this control.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new TimelineItemControlBaseAutomationPeer(this);
        }

        private static void OnIsHoveredChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var tic = sender as TimelineItemControlBase;
            tic.ToggleStates();
        }

        private static void OnIsSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var tic = sender as TimelineItemControlBase;
            tic.ToggleStates();
        }

        /// <summary>
        /// Selection wins over hover: a selected item stays in the Pressed state even when hovered,
        /// and MouseOver shows only on unselected items.
        /// </summary>
        private void ToggleStates()
        {
            if (this.IsSelected)
            {
                VisualStateManager.GoToState(this, PressedState, true);
            }
            else if (this.IsHovered)
            {
                VisualStateManager.GoToState(this, MouseOverState, true);
            }
            else
            {
                VisualStateManager.GoToState(this, NormalState, true);
            }
        }
    }
}
