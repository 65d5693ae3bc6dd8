using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    /// <summary>
    /// Represents a custom GroupChrome.
    /// </summary>
    [TemplateVisualState(GroupName = "InteractionState", Name = "Pushed")]
    [TemplateVisualState(GroupName = "DialogLauncherState", Name = "HideDialogLauncher")]
    [TemplateVisualState(GroupName = "InteractionState", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "InteractionState", Name = "Normal")]
    [TemplateVisualState(GroupName = "SizeState", Name = "Collapsed")]
    [TemplateVisualState(GroupName = "SizeState", Name = "Expanded")]
    public class GroupChrome : HeaderedContentControl
    {
        /// <summary>
        /// Identifies the DialogLauncherVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty DialogLauncherVisibilityProperty = DependencyProperty.Register(
            "DialogLauncherVisibility", typeof(Visibility), typeof(GroupChrome), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Identifies the DialogLauncherButtonStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty DialogLauncherButtonStyleProperty = DependencyProperty.Register(
            "DialogLauncherButtonStyle", typeof(Style), typeof(GroupChrome), null);

        /// <summary>
        /// Identifies the DialogLauncherCommandParameter dependency property.
        /// </summary>
        public static readonly DependencyProperty DialogLauncherCommandParameterProperty =
            DependencyProperty.Register("DialogLauncherCommandParameter", typeof(object), typeof(GroupChrome), null);

        /// <summary>
        /// Identifies the DialogLauncherCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty DialogLauncherCommandProperty =
            DependencyProperty.Register("DialogLauncherCommand", typeof(ICommand), typeof(GroupChrome), null);

        /// <summary>
        /// Identifies the DialogLauncherCommandTarget dependency property.
        /// </summary>
        public static readonly DependencyProperty DialogLauncherCommandTargetProperty =
            DependencyProperty.Register("DialogLauncherCommandTarget", typeof(UIElement), typeof(GroupChrome), null);

        /// <summary>
        /// Identifies the IsCollapsed dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register(
            "IsCollapsed", typeof(bool), typeof(GroupChrome), null);

        /// <summary>
        /// Identifies the IsPushed dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPushedProperty =
            DependencyProperty.Register("IsPushed", typeof(bool), typeof(GroupChrome), new PropertyMetadata(false, OnIsPushedChanged));

        /// <summary>
        /// Template part that raises LaunchDialog; it is detached and re-attached whenever the
        /// template changes.
        /// </summary>
        private RadRibbonButton dialogLauncherButton;

        static GroupChrome()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupChrome), new FrameworkPropertyMetadata(typeof(GroupChrome)));
        }

        /// <summary>
        /// Event is fired when DialogLauncherButton (if any) is Activated.
        /// </summary> 
        public event EventHandler LaunchDialog;

        /// <summary>
        /// Gets or sets the visibility of DialogLauncherButton.
        /// </summary>
        /// <value>The dialog launcher visibility.</value>
        public Visibility DialogLauncherVisibility
        {
            get
            {
                return (Visibility)this.GetValue(DialogLauncherVisibilityProperty);
            }
            set
            {
                this.SetValue(DialogLauncherVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the button for DialogLauncher.
        /// </summary>
        /// <value>The dialog launcher button style.</value>
        public Style DialogLauncherButtonStyle
        {
            get
            {
                return (Style)this.GetValue(DialogLauncherButtonStyleProperty);
            }
            set
            {
                this.SetValue(DialogLauncherButtonStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The dialog launcher command.</value>
        [System.ComponentModel.TypeConverter(typeof(System.Windows.Input.CommandConverter))]
        public ICommand DialogLauncherCommand
        {
            get
            {
                return (ICommand)this.GetValue(DialogLauncherCommandProperty);
            }
            set
            {
                this.SetValue(DialogLauncherCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the dialog launcher command parameter.
        /// </summary>
        /// <value>The dialog launcher command parameter.</value>
        public object DialogLauncherCommandParameter
        {
            get
            {
                return this.GetValue(DialogLauncherCommandParameterProperty);
            }
            set
            {
                this.SetValue(DialogLauncherCommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the dialog launcher command target.
        /// </summary>
        /// <value>The dialog launcher command target.</value>
        public UIElement DialogLauncherCommandTarget
        {
            get
            {
                return (UIElement)this.GetValue(DialogLauncherCommandTargetProperty);
            }
            set
            {
                this.SetValue(DialogLauncherCommandTargetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is collapsed.
        /// </summary>
        /// <value><c>true</c> if this instance is collapsed; otherwise, <c>false</c>.</value>
        public bool IsCollapsed
        {
            get
            {
                return (bool)this.GetValue(IsCollapsedProperty);
            }
            set
            {
                this.SetValue(IsCollapsedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is pushed.
        /// </summary>
        /// <value><c>true</c> if this instance is pushed; otherwise, <c>false</c>.</value>
        public bool IsPushed
        {
            get
            {
                return (bool)this.GetValue(IsPushedProperty);
            }
            set
            {
                this.SetValue(IsPushedProperty, value);
            }
        }

        internal RadRibbonButton DialogLauncherButton
        {
            get
            {
                return this.dialogLauncherButton;
            }
        }

        /// <summary>
        /// Header chrome for a ribbon group, with Pushed, MouseOver or Normal states and a
        /// Collapsed or Expanded size state.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Unhook the handler from the old template's button so a replaced template cannot
            // raise LaunchDialog twice.
            if (this.dialogLauncherButton != null)
            {
                this.dialogLauncherButton.Activate -= this.OnDialogLauncherActived;
            }

            this.dialogLauncherButton = this.GetTemplateChild("DialogLauncher") as RadRibbonButton;
            if (this.dialogLauncherButton != null)
            {
                this.dialogLauncherButton.Activate += this.OnDialogLauncherActived;
                // The chrome's screen tip values are moved onto the launcher button and then
                // cleared here, so the tip appears on the button only.
                this.dialogLauncherButton.SetValue(ScreenTip.DescriptionProperty, ScreenTip.GetDescription(this));
                this.dialogLauncherButton.SetValue(ScreenTip.TitleProperty, ScreenTip.GetTitle(this));
                this.dialogLauncherButton.SetValue(ScreenTip.IconProperty, ScreenTip.GetIcon(this));
                // Clearing happens only when a launcher button exists; otherwise the screen tip
                // stays on the chrome itself.
                this.ClearValue(ScreenTip.DescriptionProperty);
                this.ClearValue(ScreenTip.TitleProperty);
                this.ClearValue(ScreenTip.IconProperty);
            }

            // Initial states are set without transitions so the freshly applied template does not
            // animate into place.
            this.UpdateVisualState(false);
            // The size state is applied only here; changing IsCollapsed afterwards does not change
            // the visual state by itself.
            this.UpdateCollapsedState();
        }

        /// <summary>
        /// Raises the <see cref="E:LaunchDialog"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnLaunchDialog(EventArgs e)
        {
            // The handler is copied to a local first so a concurrent unsubscribe cannot null it
            // between the check and the call.
            EventHandler handler = this.LaunchDialog;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(GroupChrome));
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.UpdateVisualState(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.UpdateVisualState(true);
        }

        private static void OnIsPushedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((GroupChrome)obj).UpdateVisualState(true);
        }

        /// <summary>
        /// The routed event args are passed on as the event's EventArgs.
        /// </summary>
        private void OnDialogLauncherActived(object sender, RadRoutedEventArgs args)
        {
            this.OnLaunchDialog(args);
        }

        private void UpdateCollapsedState()
        {
            if (this.IsCollapsed)
            {
                VisualStateManager.GoToState(this, "Collapsed", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Expanded", false);
            }
        }

        /// <summary>
        /// Pushed takes precedence over mouse-over, which takes precedence over Normal.
        /// </summary>
        private void UpdateVisualState(bool useTransitions)
        {
            if (this.IsPushed)
            {
                VisualStateManager.GoToState(this, "Pushed", useTransitions);
            }
            else if (this.IsMouseOver)
            {
                VisualStateManager.GoToState(this, "MouseOver", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", useTransitions);
            }
        }
    }
}
