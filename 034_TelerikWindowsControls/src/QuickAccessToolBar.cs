using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.RibbonView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents the toolbar in the top-left corner of the RadRibbonView control.
    /// </summary>
    [Themable]
    public class QuickAccessToolBar : RadToolBar, IThemable
    {
        #region Constants

        /// <summary>
        /// These visual state names must match the states defined in the control template, or
        /// GoToState silently does nothing.
        /// </summary>
        private const string VisualStateNotHosted = "NotHosted";
        private const string VisualStateHostedAboveRibbon = "HostedAboveRibbon";
        private const string VisualStateHostedBelowRibbon = "HostedBelowRibbon";

        private const string VisualStateNotMinimized = "NotMinimized";
        private const string VisualStateMinimized = "Minimized";

        #endregion

        /// <summary>
        /// Identifies the <see cref="QuickAccessToolBar.Position"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(QuickAccessToolBarPosition), typeof(QuickAccessToolBar), new PropertyMetadata(OnPossitionChanged));

        /// <summary>
        /// Identifies the CustomizationMenuVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty CustomizationMenuVisibilityProperty = DependencyProperty.Register("CustomizationMenuVisibility", typeof(Visibility), typeof(QuickAccessToolBar), null);

        static QuickAccessToolBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QuickAccessToolBar), new FrameworkPropertyMetadata(typeof(QuickAccessToolBar)));
            RegisterCommands();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickAccessToolBar"/> class.
        /// </summary>
        public QuickAccessToolBar()
        {
            TelerikLicense.Verify(this);
        }

        /// <summary>
        /// Gets or sets the Position of the toolbar. Takes values from the <see cref="QuickAccessToolBarPosition"/> enumeration.
        /// </summary>
        public QuickAccessToolBarPosition Position
        {
            get
            {
                return (QuickAccessToolBarPosition)this.GetValue(PositionProperty);
            }

            set
            {
                this.SetValue(PositionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item for customizing the toolbar is visible.
        /// </summary>
        public Visibility CustomizationMenuVisibility
        {
            get
            {
                return (Visibility)GetValue(CustomizationMenuVisibilityProperty);
            }
            set
            {
                SetValue(CustomizationMenuVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the reference to the parent <see cref="RadRibbonView">RadRibbonView</see>
        /// </summary>
        internal RadRibbonView RibbonView { get; set; }

        #region Methods

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call System.Windows.Controls.Control.ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Detach any logical children left from an earlier template before the base class
            // builds the new one. Otherwise re-templating would find elements that already have a
            // logical parent.
            foreach (FrameworkElement item in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(LogicalTreeHelper.GetChildren(this))))
            {
                this.RemoveLogicalChild(item);
            }

            base.OnApplyTemplate();

            // The visual states are only meaningful once template parts exist, so they are applied
            // after base.OnApplyTemplate.
            this.UpdateStates();
        }

        /// <summary>
        /// Resets IThemable to its default value.
        /// </summary>
        void IThemable.ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(QuickAccessToolBar));
        }

        /// <summary>
        /// Gets the width that the toolbar will occupy when it is expanded.
        /// </summary>
        /// <returns>The width that the toolbar would occupy if it where expanded.</returns>
        internal double GetFullSizeWidth()
        {
            double width = 0;

            foreach (object item in this.Items)
            {
                var control = item as FrameworkElement;
                if (control != null)
                {
                    width += control.ActualWidth;
                }
            }

            // The 30 added to the items' summed ActualWidth is fixed extra room beyond the items
            // themselves. Items that have not been laid out yet report 0 width, and items that are
            // not FrameworkElements are skipped.
            return width + 30;
        }

        /// <summary>
        /// Updates the visual state of the toolbar acording to the minimized state of the RibbonView
        /// </summary>
        internal void UpdateMinimizedState()
        {
            // Without a RibbonView the minimized state is left unchanged.
            if (this.RibbonView != null)
            {
                if (this.RibbonView.IsMinimized)
                {
                    VisualStateManager.GoToState(this, VisualStateMinimized, false);
                }
                else
                {
                    VisualStateManager.GoToState(this, VisualStateNotMinimized, false);
                }
            }
        }

        /// <summary>
        /// Raises the Initialized event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(QuickAccessToolBar));
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            StyleManager.SetThemeFromParent(element, this);
        }

        /// <summary>
        /// Called when the value in the <see cref="RadToolBar.IsOverflowOpen"/> value changed.
        /// </summary>
        protected override void OnIsOverflowOpened(bool oldValue, bool newValue)
        {
            // Opening or closing the overflow changes which command sources are visible, so WPF is
            // asked to re-evaluate CanExecute for all commands.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer" /> for the <see cref="T:System.Windows.Controls.ItemsControl" /> object.
        /// </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer" />.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new QuickAccessToolBarAutomationPeer(this);
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Any change of Position, including from the default value, re-runs both the hosting and
        /// the minimized state updates.
        /// </summary>
        private static void OnPossitionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            QuickAccessToolBar toolbar = (QuickAccessToolBar)obj;
            toolbar.UpdateStates();
        }
        #endregion

        #region Commands

        private static void RegisterCommands()
        {
            // Registered once per class in the static constructor, so every instance handles these
            // commands without binding them per instance.
            CommandBinding minimizeCommandBinding = new CommandBinding(RibbonCommands.MinimizeRibbonCommand, OnMinimizeExecuted, OnMinimizeCanExecute);

            CommandManager.RegisterClassCommandBinding(typeof(QuickAccessToolBar), minimizeCommandBinding);

            CommandBinding changeQATPositionCommandBinding = new CommandBinding(RibbonCommands.ToggleQATPositionCommand, OnToggleToolbarPositionCommand, OnToggleToolbarPositionCanExecute);

            CommandManager.RegisterClassCommandBinding(typeof(QuickAccessToolBar), changeQATPositionCommandBinding);
        }

        private static void OnToggleToolbarPositionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var toolbar = sender as QuickAccessToolBar;
            if (toolbar != null && toolbar.RibbonView != null)
            {
                if (toolbar.RibbonView.QuickAccessToolBarPosition == QuickAccessToolBarPosition.AboveRibbon)
                {
                    toolbar.RibbonView.QuickAccessToolBarPosition = QuickAccessToolBarPosition.BelowRibbon;
                }
                else
                {
                    toolbar.RibbonView.QuickAccessToolBarPosition = QuickAccessToolBarPosition.AboveRibbon;
                }
            }
        }

        private static void OnToggleToolbarPositionCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Toggling is always allowed. Execution still does nothing while RibbonView is unset.
            e.CanExecute = true;
        }

        private static void OnMinimizeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var toolbar = sender as QuickAccessToolBar;
            // CanExecute is left at its default of false when the toolbar has no RibbonView.
            if (toolbar != null && toolbar.RibbonView != null)
            {
                e.CanExecute = toolbar.RibbonView.IsMinimizable;
            }
        }

        private static void OnMinimizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var toolbar = sender as QuickAccessToolBar;
            if (toolbar != null && toolbar.RibbonView != null)
            {
                // The toggle is only attempted and may be refused by the ribbon. UpdateStates
                // afterwards reflects whatever minimized state results.
                toolbar.RibbonView.TryToggleIsMinimized();

                toolbar.UpdateStates();
                // The overflow is closed so the menu that issued the command does not stay open
                // over the resized ribbon.
                toolbar.IsOverflowOpen = false;
            }
        }

        /// <summary>
        /// This sets two independent visual state groups, position first and then minimized. Any
        /// Position value other than Above or Below maps to NotHosted.
        /// </summary>
        private void UpdateStates()
        {
            if (this.Position == QuickAccessToolBarPosition.AboveRibbon)
            {
                VisualStateManager.GoToState(this, VisualStateHostedAboveRibbon, false);
            }
            else if (this.Position == QuickAccessToolBarPosition.BelowRibbon)
            {
                VisualStateManager.GoToState(this, VisualStateHostedBelowRibbon, false);
            }
            else
            {
                VisualStateManager.GoToState(this, VisualStateNotHosted, false);
            }

            this.UpdateMinimizedState();
        }
        #endregion
    }
}
