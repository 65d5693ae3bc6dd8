using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls.Internal
{
    /// <summary>
    /// Represents a base class for Resizer controls.
    /// </summary>
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    public class ResizerBase : Control
    {
        /// <summary>
        /// Internal constructor, so only classes in this assembly can derive.
        /// </summary>
        internal ResizerBase()
        {
            this.IsEnabledChanged += this.OnIsEnabledChanged;
        }

        /// <summary>
        /// Called when the template has been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The first state is applied without transitions so the template does not animate on
            // load.
            this.ChangeVisualState(false);
        }

        internal void ChangeVisualState(bool useTransitions)
        {
            if (!this.IsEnabled)
            {
                // The names are tried in order, so a template without "Disabled" falls back to
                // "Normal".
                this.GoToState(useTransitions, "Disabled", "Normal");
            }
            else if (this.IsMouseOver)
            {
                this.GoToState(useTransitions, "MouseOver", "Normal");
            }
            else
            {
                this.GoToState(useTransitions, "Normal");
            }

            // A disabled control shows Unfocused even while it holds keyboard focus.
            if (FocusManagerHelper.IsKeyboardFocusWithin(this) && this.IsEnabled)
            {
                this.GoToState(useTransitions, "Focused");
            }
            else
            {
                this.GoToState(useTransitions, "Unfocused");
            }
        }

        /// <summary>
        /// Handles the MouseEnter event.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Handles the MouseLeave event.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Handles the GotFocus event.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Handles the LostFocus event.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.ChangeVisualState(true);
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Stops at the first state the template accepts; VisualStateManager.GoToState returns
        /// false for a state it cannot find.
        /// </summary>
        private void GoToState(bool useTransitions, params string[] stateNames)
        {
            if (stateNames != null)
            {
                foreach (string stateName in stateNames)
                {
                    if (VisualStateManager.GoToState(this, stateName, useTransitions))
                    {
                        break;                        
                    }
                }
            }
        }
    }
}
