using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Rating;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a single item of a rating control.
    /// </summary>
    [TelerikToolboxCategoryAttribute(ToolboxCategoryAttribute.Input)]
    [Themable]
    public class RadRatingItem : ContentControl, IThemable, IUpdateVisualState
    {
        /// <summary>
        /// Identifies the RatioVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty RatioVisibleProperty = DependencyProperty.Register("RatioVisible", typeof(double), typeof(RadRatingItem), new PropertyMetadata(0d, OnRatioVisibleChanged));
        
        /// <summary>
        /// Identifies the IsReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(RadRatingItem), new PropertyMetadata());
        
        /// <summary>
        /// Identifies the IsMouseOverItem dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverItemProperty = DependencyProperty.Register("IsMouseOverItem", typeof(bool), typeof(RadRatingItem), new PropertyMetadata());
       
        /// <summary>
        /// Identifies the IsSelected dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(RadRatingItem), new PropertyMetadata());
       
        /// <summary>
        /// Identifies the ValueRatio dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueRatioProperty = DependencyProperty.Register("ValueRatio", typeof(double), typeof(RadRatingItem), new PropertyMetadata());

        /// <summary>
        /// Initializes static members of the <see cref="RadRatingItem"/> class.
        /// </summary>
        static RadRatingItem()
        {
            // Lets implicit styles keyed on RadRatingItem find this type instead of the
            // ContentControl style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRatingItem), new FrameworkPropertyMetadata(typeof(RadRatingItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadRatingItem"/> class.
        /// </summary>
        public RadRatingItem()
        {
            // Created before any visual state update, since UpdateVisualState calls into this
            // helper.
            this.InteractionHelper = new InteractionHelper(this);
        }

        /// <summary>
        /// Gets or sets the visible part of the item as a ratio.
        /// </summary>
        public double RatioVisible
        {
            get { return (double)this.GetValue(RatioVisibleProperty); }
            set { this.SetValue(RatioVisibleProperty, value); }
        }
       
        /// <summary>
        /// Gets or sets whether the mouse is over the item.
        /// </summary>
        public bool IsMouseOverItem
        {
            get { return (bool)this.GetValue(IsMouseOverItemProperty); }
            set { this.SetValue(IsMouseOverItemProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets whether the item is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }
       
        /// <summary>
        /// Gets or sets the value ratio of the item.
        /// </summary>
        public double ValueRatio
        {
            get { return (double)this.GetValue(ValueRatioProperty); }
            set { this.SetValue(ValueRatioProperty, value); }
        }
        
        internal bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Set once in the constructor; the visual state update relies on it being non-null.
        /// </summary>
        private InteractionHelper InteractionHelper { get; set; }

        void IUpdateVisualState.UpdateVisualState(bool useTransitions)
        {
            this.InteractionHelper.UpdateVisualStateBase(useTransitions);
        }

        /// <summary>
        /// Resets the theme.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        /// <summary>
        /// Picks the default style for the theme set through StyleManager, so ResetTheme applies a
        /// theme change.
        /// </summary>
        internal virtual void SetDefaultStyleKey()
        {
            Theme theme = StyleManager.GetTheme(this);
            this.DefaultStyleKey = ThemeResourceKey.GetDefaultStyleKey(theme, typeof(RadRatingItem));
        }

        /// <summary>
        /// Responds to the Initialized event.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after base initialization so the style key set here replaces the one from the
            // static metadata.
            StyleManager.SetDefaultStyleKey(this, typeof(RadRatingItem));
        }

        /// <summary>
        /// Shows the state of the ratio set before the template was applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.OnRatioVisibleChanged(this.RatioVisible);
        }

        /// <summary>
        /// Creates the automation peer of the item.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadRatingItemAutomationPeer(this);
        }

        /// <summary>
        /// Static property callback; the sender is always a RadRatingItem because the property is
        /// registered on that type.
        /// </summary>
        private static void OnRatioVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRatingItem ratingItem = (RadRatingItem)sender;
            ratingItem.OnRatioVisibleChanged((double)e.NewValue);
        }

        /// <summary>
        /// Maps the ratio onto three visual states: 0 or below is Empty, 1 or above is Filled,
        /// anything in between is Partial. For example, 0.4 gives Partial and 1.2 gives Filled.
        /// </summary>
        private void OnRatioVisibleChanged(double newValue)
        {
            // Edge cases
            if (newValue <= 0)
            {
                VisualStateManager.GoToState(this, "Empty", true);
                return;
            }

            if (newValue >= 1)
            {
                VisualStateManager.GoToState(this, "Filled", true);
                return;
            }

            // Only values strictly between 0 and 1 reach this line.
            VisualStateManager.GoToState(this, "Partial", true);
        }
    }
}
