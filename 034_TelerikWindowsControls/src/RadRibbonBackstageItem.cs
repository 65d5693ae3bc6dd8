using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Data;
using Telerik.Windows.Input;
using Telerik.Windows.Controls.RibbonView.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents the tab within a <see cref="RadRibbonView"/> that is shown when the IsApplicationMenu property is true.
    /// Applies styles during runtime.
    /// </summary>
    [TemplatePart(Name = "Image", Type = typeof(Image))]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "TabItemStates", Name = "TabItemMouseOver")]
    [TemplateVisualState(GroupName = "TabItemStates", Name = "TabItemSelected")]
    [TemplateVisualState(GroupName = "TabItemStates", Name = "TabItemUnSelected")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "ButtonStates", Name = "ButtonNormal")]
    [TemplateVisualState(GroupName = "ButtonStates", Name = "ButtonMouseOver")]
    [TemplateVisualState(GroupName = "ButtonStates", Name = "ButtonMouseLeave")]
    [TemplateVisualState(GroupName = "ButtonStates", Name = "ButtonMouseOver")]
    [TelerikToolboxCategoryAttribute("Navigation")]
    public class RadRibbonBackstageItem : RadTabItem
    {
        /// <summary>
        /// Identifies the Command dependency property.
        /// <para>
        /// Gets/sets the Command to execute when the RadRibbonBackstageItem is pressed
        /// </para>
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(RadRibbonBackstageItem), new PropertyMetadata(OnCommandChanged));

        /// <summary>
        /// Identifies the CommandParameter dependency property.
        /// <para>
        /// The parameter to pass to the command
        /// </para>
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(RadRibbonBackstageItem), new PropertyMetadata(OnCommandParameterChanged));

        /// <summary>
        /// Identifies the CommandTarget dependency property.
        /// <para>
        /// The command target of the command
        /// </para>
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(UIElement), typeof(RadRibbonBackstageItem), new PropertyMetadata(OnCommandTargetChanged));

        /// <summary>
        /// Identifies the IsSelectable dependency property.
        /// <para>
        /// Gets/sets whether the backstage item can be selected.
        /// </para>
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register("IsSelectable", typeof(bool), typeof(RadRibbonBackstageItem), new PropertyMetadata(true, OnIsSelectableChanged));

        /// <summary>
        /// Identifies the IsDefault dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault", typeof(bool), typeof(RadRibbonBackstageItem), null);

        /// <summary>
        /// Identifies the IsGroupSeparator dependency property.
        /// </summary>
        public static readonly DependencyProperty IsGroupSeparatorProperty =
            DependencyProperty.Register("IsGroupSeparator", typeof(bool), typeof(RadRibbonBackstageItem), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the CloseOnClick dependency property.
        /// </summary>
        public static readonly DependencyProperty CloseOnClickProperty =
            DependencyProperty.Register("CloseOnClick", typeof(bool), typeof(RadRibbonBackstageItem), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the Icon dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(RadRibbonBackstageItem), new PropertyMetadata(OnIconChanged));

        /// <summary>
        /// Occurs when the RadRibbonBackstageItem is clicked.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(RadRibbonBackstageItem));

        /// <summary>
        /// Holds the delegate subscribed to the current command's CanExecuteChanged so the same
        /// instance can be detached when Command changes.
        /// </summary>
        EventHandler canExecuteChangedEventHandler;
        /// <summary>
        /// Template part named "Image"; stays null until a template supplying it is applied, so
        /// icon updates before that only take effect in OnApplyTemplate.
        /// </summary>
        Image image = null;

        static RadRibbonBackstageItem()
        {
            // Points the default style lookup at this type instead of RadTabItem, so the theme
            // style for backstage items is picked up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonBackstageItem), new FrameworkPropertyMetadata(typeof(RadRibbonBackstageItem)));
        }

        /// <summary>
        /// Initializes a new instance of the RadRibbonBackstageItem class.
        /// </summary>
        public RadRibbonBackstageItem()
        {
            // Clicks are handled on mouse-up through ExecuteClick, which does nothing for
            // selectable items; those act through tab selection instead.
            this.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
        }

        /// <summary>
        /// Occurs when the RadRibbonBackstageItem is clicked.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add
            {
                this.AddHandler(RadRibbonBackstageItem.ClickEvent, value);
            }
            remove
            {
                this.RemoveHandler(RadRibbonBackstageItem.ClickEvent, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the RadRibbonBackstageItem can be selected.
        /// </summary>
        public bool IsSelectable
        {
            get
            {
                return (bool)this.GetValue(IsSelectableProperty);
            }
            set
            {
                this.SetValue(IsSelectableProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the RadRibbonBackstageItem is default.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return (bool)this.GetValue(IsDefaultProperty);
            }
            set
            {
                this.SetValue(IsDefaultProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the RadRibbonBackstageItem is a group separator.
        /// </summary>
        public bool IsGroupSeparator
        {
            get { return (bool)GetValue(IsGroupSeparatorProperty); }
            set { SetValue(IsGroupSeparatorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the RadRibbonBackstageItem closes RadRibbonApplicationMenu when clicked.
        /// </summary>
        public bool CloseOnClick
        {
            get { return (bool)GetValue(CloseOnClickProperty); }
            set { SetValue(CloseOnClickProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon for the RadRibbonBackstageItem.
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Command to execute when the RadRibbonBackstageItem is pressed.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return (ICommand)this.GetValue(RadRibbonBackstageItem.CommandProperty);
            }
            set
            {
                this.SetValue(RadRibbonBackstageItem.CommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets The parameter to pass to the command.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                return (object)this.GetValue(RadRibbonBackstageItem.CommandParameterProperty);
            }
            set
            {
                this.SetValue(RadRibbonBackstageItem.CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets The command target of the command.
        /// </summary>
        public UIElement CommandTarget
        {
            get
            {
                return (UIElement)this.GetValue(RadRibbonBackstageItem.CommandTargetProperty);
            }
            set
            {
                this.SetValue(RadRibbonBackstageItem.CommandTargetProperty, value);
            }
        }

        /// <summary>
        /// Gets the BottomTemplate of the RadRibbonButton, RadRibbonDropDownButton or RadRibbonSplitButton instance to customize its overall appearance.
        /// Not supported in RadRibbonBackstage.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override ControlTemplate BottomTemplate
        {
            get
            {
                return base.BottomTemplate;
            }
            set
            {
                // Setting throws NotSupportedException, so styles or markup that assign this on a
                // backstage item fail at runtime; reading still returns the base value.
                throw new NotSupportedException("BottomTemplate is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Not supported in RadRibbonBackstage.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool IsBreak
        {
            get
            {
                return base.IsBreak;
            }
            set
            {
                // Setting throws NotSupportedException; only the getter is usable on a backstage
                // item.
                throw new NotSupportedException("IsBreak is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Gets the LeftTemplate of the RadRibbonButton, RadRibbonDropDownButton or RadRibbonSplitButton instance to customize its overall appearance.
        /// Not supported in RadRibbonBackstage.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override ControlTemplate LeftTemplate
        {
            get
            {
                return base.LeftTemplate;
            }
            set
            {
                throw new NotSupportedException("LeftTemplate is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Gets the RightTemplate of the RadRibbonButton, RadRibbonDropDownButton or RadRibbonSplitButton instance to customize its overall appearance.
        /// Not supported in RadRibbonBackstage.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override ControlTemplate RightTemplate
        {
            get
            {
                return base.RightTemplate;
            }
            set
            {
                throw new NotSupportedException("RightTemplate is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Gets the TopTemplate of the RadRibbonButton, RadRibbonDropDownButton or RadRibbonSplitButton instance to customize its overall appearance.
        /// Not supported in RadRibbonBackstage.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override ControlTemplate TopTemplate
        {
            get
            {
                return base.TopTemplate;
            }
            set
            {
                throw new NotSupportedException("TopTemplate is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Set by the owning backstage; when null, ExecuteClick falls back to searching the visual
        /// ancestors for a RadRibbonView to close the menu.
        /// </summary>
        internal RadRibbonBackstage ParentBackstage { get; set; }

        /// <summary>
        /// Builds the visual tree for the RadRibbonBackstageItem when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The image is only made visible, never hidden, so clearing Icon later leaves the
            // image element shown.
            image = this.GetTemplateChild("Image") as Image;
            if (this.Icon != null && image != null)
            {
                image.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// RoutedCommand is checked first because it needs a target: CommandTarget when set,
        /// otherwise this item. Other commands get only the parameter. A null Command does nothing.
        /// </summary>
        internal void ExecuteCommand()
        {
            RoutedCommand routedCmd = this.Command as RoutedCommand;
            if (routedCmd != null)
            {
                // Execute runs only when CanExecute returns true, so a disabled command is skipped
                // silently rather than throwing.
                if (this.CommandCanExecute(routedCmd))
                {
                    routedCmd.Execute(this.CommandParameter, this.CommandTarget ?? this);
                }
            }
            else
            {
                ICommand command = this.Command;
                if (command != null && CommandCanExecute(command))
                {
                    command.Execute(this.CommandParameter);
                }
            }
        }

        /// <summary>
        /// Only non-selectable items behave as buttons. Order is fixed: the Click event is raised
        /// first, then the command runs, then the menu closes, so handlers and the command still
        /// see the menu open.
        /// </summary>
        internal void ExecuteClick()
        {
            if (!this.IsSelectable)
            {
                this.RaiseEvent(new RadRoutedEventArgs(RadRibbonBackstageItem.ClickEvent, this));
                this.ExecuteCommand();
                if (this.CloseOnClick)
                {
                    // The parent backstage takes priority; the ribbon view's application menu flag
                    // is the fallback for items hosted without one.
                    if (this.ParentBackstage != null)
                    {
                        this.ParentBackstage.CloseBackstage();
                    }
                    else
                    {
                        RadRibbonView ribbonView = this.ParentOfType<RadRibbonView>();

                        if (ribbonView != null)
                        {
                            ribbonView.IsApplicationMenuOpen = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the visual state according to the state of the control.
        /// </summary>
        /// <param name="useTransitions">Indicates whether the changes of visual state will happen with transitions.</param>
        protected internal override void ChangeVisualState(bool useTransitions)
        {
            // The base states are applied first, so the selection and button states set below take
            // precedence within their own groups.
            base.ChangeVisualState(useTransitions);

            bool isTabStop;

            // Only a selectable item that is selected takes part in keyboard tab order; unselected
            // pages and button-style items always get IsTabStop false.
            if (this.IsSelectable)
            {
                if (this.IsSelected)
                {
                    VisualStateManager.GoToState(this, "TabItemSelected", useTransitions);
                    isTabStop = true;
                }
                else
                {
                    VisualStateManager.GoToState(this, "TabItemUnSelected", useTransitions);
                    isTabStop = false;
                }
            }
            else
            {
                VisualStateManager.GoToState(this, "ButtonNormal", useTransitions);
                isTabStop = false;
            }

            // Hover uses the button state for command items and the tab hover state only for
            // unselected pages, so a selected page keeps its selected look.
            if (this.IsMouseOver)
            {
                if (!this.IsSelectable)
                {
                    VisualStateManager.GoToState(this, "ButtonMouseOver", useTransitions);
                }
                else if (!this.IsSelected)
                {
                    VisualStateManager.GoToState(this, "TabItemMouseOver", useTransitions);
                }
            }

            this.IsTabStop = isTabStop;
        }

        /// <summary>
        /// Raises the Initialized attached event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Re-applies the default style key at initialization so the theming system resolves
            // the backstage item style rather than the base tab style.
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonBackstageItem));
        }

        static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            RadRibbonBackstageItem item = d as RadRibbonBackstageItem;
            // The cast result is not null-checked, so this callback assumes the property is only
            // ever set on a RadRibbonBackstageItem.
            if (item.image != null)
            {
                item.image.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The old and new values are passed on so the CanExecuteChanged subscription moves from
        /// the previous command to the new one.
        /// </summary>
        static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            (d as RadRibbonBackstageItem).ChangeCommand(args.OldValue as ICommand, args.NewValue as ICommand);
        }

        /// <summary>
        /// CanExecute depends on the parameter, so a change re-evaluates IsEnabled.
        /// </summary>
        static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            (d as RadRibbonBackstageItem).CanExecuteChanged();
        }

        /// <summary>
        /// The target feeds RoutedCommand.CanExecute, so a change re-evaluates IsEnabled.
        /// </summary>
        static void OnCommandTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            (d as RadRibbonBackstageItem).CanExecuteChanged();
        }

        static void OnIsSelectableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonBackstageItem item = sender as RadRibbonBackstageItem;
            if (item != null)
            {
                // Switching between page and button mode changes which visual state group applies,
                // so the visual state is refreshed at once.
                item.ChangeVisualState(true);
            }
        }

        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ExecuteClick();
        }

        void ChangeCommand(ICommand oldCommand, ICommand newCommand)
        {
            // Detaches from the previous command first so it no longer updates this item's
            // IsEnabled.
            if (oldCommand != null && this.canExecuteChangedEventHandler != null)
            {
                oldCommand.CanExecuteChanged -= this.canExecuteChangedEventHandler;
                this.canExecuteChangedEventHandler = null;
            }

            if (newCommand != null)
            {
                this.canExecuteChangedEventHandler = new EventHandler(CanExecuteChanged);
                newCommand.CanExecuteChanged += this.canExecuteChangedEventHandler;
            }

            // IsEnabled is recomputed right away, so a new command's current CanExecute takes
            // effect without waiting for its event.
            this.CanExecuteChanged();
        }

        void CanExecuteChanged(object sender, EventArgs e)
        {
            this.CanExecuteChanged();
        }

        /// <summary>
        /// IsEnabled is driven by the command only while a command is set; clearing Command leaves
        /// IsEnabled at its last value.
        /// </summary>
        void CanExecuteChanged()
        {
            if (this.Command != null)
            {
                // The RoutedCommand overload is needed so CanExecute is queried against the
                // command target.
                RoutedCommand command = this.Command as RoutedCommand;

                if (command == null)
                {
                    this.IsEnabled = this.CommandCanExecute(this.Command);
                }
                else
                {
                    this.IsEnabled = this.CommandCanExecute(command);
                }
            }
        }

        bool CommandCanExecute(ICommand command)
        {
            return command.CanExecute(this.CommandParameter);
        }

        bool CommandCanExecute(RoutedCommand routedCommand)
        {
            return routedCommand.CanExecute(this.CommandParameter, this.CommandTarget ?? this);
        }
    }
}
