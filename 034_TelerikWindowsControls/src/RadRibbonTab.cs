namespace Telerik.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Represents the container for the RadRibbon groups in the RadRibbonView control.
    /// </summary>
    [TemplatePart(Name = "HeaderPanel", Type = typeof(Grid))]
    [TemplatePart(Name = "TabSeparator", Type = typeof(Rectangle))]
    [TemplatePart(Name = "ContentPanel", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "RootPanel", Type = typeof(Grid))]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Selected")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "NotSelected")]
    [TemplateVisualState(GroupName = "EnabledStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "EnabledStates", Name = "Enabled")]
    [TemplateVisualState(GroupName = "ContextualTabStates", Name = "NotContextualTab")]
    [TemplateVisualState(GroupName = "ContextualTabStates", Name = "ActiveContextualTab")]
    [TemplateVisualState(GroupName = "ContextualTabStates", Name = "InactiveContextualTab")]
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(RadRibbonGroup))]
    [TelerikToolboxCategory("Navigation")]
    [Themable]
    public class RadRibbonTab : HeaderedItemsControl, TabControl.IRadTabItem, IThemable
    {
        public static readonly DependencyProperty MinimizedBackgroundProperty = DependencyProperty.Register("MinimizedBackground", typeof(Brush), typeof(RadRibbonTab), null);

        public static readonly DependencyProperty ContextualGroupNameProperty = DependencyProperty.Register("ContextualGroupName", typeof(string), typeof(RadRibbonTab), new PropertyMetadata(string.Empty, OnContextulGroupChanged));

        public static readonly DependencyProperty IsContextualTabVisibleProperty = DependencyProperty.Register("IsContextualTabVisible", typeof(bool?), typeof(RadRibbonTab), new PropertyMetadata(null, OnIsContextulTabVisibleChanged));

        public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register("HeaderVisibility", typeof(Visibility), typeof(RadRibbonTab), null);

        public static readonly DependencyProperty IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(
            typeof(RadRibbonTab), new FrameworkPropertyMetadata(OnIsSelectedChanged));

        private static readonly Size emptySize = new Size();

        private long lastTicks;

        private bool isArranged;

        private Grid headerPanel;

        /// <summary>
        /// Initializes static members of the <see cref="RadRibbonTab"/> class.
        /// </summary>
        static RadRibbonTab()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonTab), new FrameworkPropertyMetadata(typeof(RadRibbonTab)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadRibbonTab"/> class.
        /// </summary>
        public RadRibbonTab()
        {
            TelerikLicense.Verify(this);
            this.SizeChanged += new SizeChangedEventHandler(this.RadRibbonTab_SizeChanged);
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(this.RadRibbonTab_IsEnabledChanged);
        }

        /// <summary>
        /// Gets or sets the visibility of the header.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get
            {
                return (Visibility)this.GetValue(HeaderVisibilityProperty);
            }

            set
            {
                this.SetValue(HeaderVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the MinimizedBackground property.
        /// </summary>
        public Brush MinimizedBackground
        {
            get
            {
                return (Brush)this.GetValue(MinimizedBackgroundProperty);
            }

            set
            {
                this.SetValue(MinimizedBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ContextualGroupName property.
        /// </summary>
        public string ContextualGroupName
        {
            get
            {
                return (string)this.GetValue(ContextualGroupNameProperty);
            }

            set
            {
                this.SetValue(ContextualGroupNameProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the contextual tab is visible.
        /// </summary>
        public bool? IsContextualTabVisible
        {
            get
            {
                return (bool?)this.GetValue(IsContextualTabVisibleProperty);
            }

            internal set
            {
                this.SetValue(IsContextualTabVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this tab is selected.
        /// </summary>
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
        /// Gets the TabStripPlacement.
        /// </summary>
        public Dock TabStripPlacement
        {
            get
            {
                // Ribbon tabs always report their strip at the top.
                return Dock.Top;
            }
        }

        Control TabControl.IRadTabItem.Control
        {
            get
            {
                return this;
            }
        }

        internal RadRibbonView ParentRibbon { get; set; }

        internal bool IsContextualTab
        {
            get
            {
                // A null or empty group name means the tab is an ordinary tab.
                return !string.IsNullOrEmpty(this.ContextualGroupName);
            }
        }

        private FrameworkElement ContentElement { get; set; }

        private Grid RootPanel { get; set; }

        private Rectangle TabSeparator { get; set; }

        /// <summary>
        /// Called when template parts should be connected to fields.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are taken off the old header panel before a new template is read, so
            // applying a template again does not attach them twice.
            if (this.headerPanel != null)
            {
                this.headerPanel.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
                this.headerPanel.MouseLeftButtonUp -= new MouseButtonEventHandler(this.OnMouseLeftButtonUp);
            }

            this.ContentElement = this.GetTemplateChild("ContentPanel") as FrameworkElement;
            this.RootPanel = this.GetTemplateChild("RootPanel") as Grid;
            this.TabSeparator = this.GetTemplateChild("TabSeparator") as Rectangle;

            this.headerPanel = this.GetTemplateChild("HeaderPanel") as Grid;

            if (this.headerPanel != null)
            {
                this.headerPanel.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
                this.headerPanel.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnMouseLeftButtonUp);
            }

            // A contextual tab whose visibility was never set becomes "not visible" (false) rather
            // than staying null. A value that is already set, true or false, is left as it is.
            if (this.IsContextualTab)
            {
                if (!this.IsContextualTabVisible.HasValue)
                {
                    this.IsContextualTabVisible = false;
                }
            }

            // The state groups are visited in a fixed order: focus, contextual, enabled, selected,
            // then mouse over. When a group does not match, nothing changes for that group.
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Sets the tab orientation.
        /// </summary>
        /// <param name="orientation">The orientation.</param>
        public void SetTabOrientation(Orientation orientation)
        {
        }

        /// <summary>
        /// Updates the content of the header presenter.
        /// </summary>
        public void UpdateHeaderPresenterContent()
        {
        }

        /// <summary>
        /// Updates the tab strip placement.
        /// </summary>
        /// <param name="placement">The placement of the new tab strip.</param>
        public void UpdateTabStripPlacement(Dock placement)
        {
        }

        /// <summary>
        /// Resets the theme.
        /// </summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonTab));
        }

        internal bool TryGetContent(out FrameworkElement content)
        {
            // Content is only handed out after the first arrange pass, so the popup never takes an
            // element that has not been laid out yet.
            if (this.isArranged && this.RootPanel != null && this.ContentElement != null)
            {
                // The element is detached from RootPanel only the first time; later calls return
                // the same element without touching it again.
                if (this.RootPanel.Children.Contains(this.ContentElement))
                {
                    this.RootPanel.Children.Remove(this.ContentElement);
                    // Width and height are set to NaN (auto) so the element sizes itself in its
                    // new host rather than keeping sizes from this tab.
                    this.ContentElement.Width = double.NaN;
                    this.ContentElement.Height = double.NaN;
                }
                content = this.ContentElement;
                return true;
            }
            else
            {
                content = null;
                return false;
            }
        }

        internal void ToggleTabSeparatorVisibility(Visibility visibility)
        {
            // The last item in the ribbon never changes its separator, so the separator after the
            // final tab keeps the visibility set by the template.
            int itemIndex = this.ParentRibbon.ItemContainerGenerator.IndexFromContainer(this);

            if ((itemIndex != (this.ParentRibbon.Items.Count - 1)) && (this.TabSeparator != null))
            {
                this.TabSeparator.Visibility = visibility;
            }
        }

        /// <summary>
        /// Updates the visual state of the tab.
        /// </summary>
        /// <param name="useTransitions">If true the transitions will be applied</param>
        protected internal void ChangeVisualState(bool useTransitions)
        {
            if (this.IsFocused)
            {
                VisualStateManager.GoToState(this, "Focused", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Unfocused", useTransitions);
            }

            if (this.IsContextualTab)
            {
                // A null IsContextualTabVisible counts as false here, so the tab shows as
                // inactive.
                if (this.IsContextualTabVisible.GetValueOrDefault())
                {
                    VisualStateManager.GoToState(this, "ActiveContextualTab", useTransitions);
                }
                else
                {
                    VisualStateManager.GoToState(this, "InactiveContextualTab", useTransitions);
                }
            }
            else if (this.HeaderVisibility == Visibility.Visible)
            {
                VisualStateManager.GoToState(this, "NotContextualTab", useTransitions);
            }

            if (this.IsEnabled)
            {
                VisualStateManager.GoToState(this, "Enabled", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Disabled", useTransitions);
            }

            if (this.IsSelected)
            {
                VisualStateManager.GoToState(this, "Selected", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "NotSelected", useTransitions);
            }

            if (this.IsMouseOver)
            {
                VisualStateManager.GoToState(this, "MouseOver", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", useTransitions);
            }
        }

        /// <summary>
        /// Called when IUIElement.MouseEnter is called.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Called when IUIElement.OnMouseLeave is called.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.UIElement.ArrangeCore(System.Windows.Rect)"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, refer to Remarks.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = base.ArrangeOverride(finalSize);
            // The flag is set once and never cleared; TryGetContent relies on it.
            this.isArranged = true;

            return size;
        }

        /// <summary>
        /// Called when the selected state has been changed.
        /// </summary>
        /// <param name="oldValue">if set to <c>true</c> the tab has been previously selected.</param>
        /// <param name="newValue">if set to <c>true</c> the tab will be selected shortly.</param>
        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            this.NotifyOwnerAboutChangedSelection(newValue);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// In implementing styles in a derived class, used to prepare the specified element to display the specified item.
        /// </summary>
        /// <param name="element">Element used to display the specified item.</param>
        /// <param name="item">Specified item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            RadRibbonGroup ribbonGroup = element as RadRibbonGroup;
            if (ribbonGroup != null)
            {
                // The group gets a reference back to this tab, and then the theme is passed down
                // to every container, whether or not it is a group.
                ribbonGroup.ParentTab = this;
            }

            StyleManager.SetThemeFromParent(element, this);
        }

        /// <summary>
        /// When implemented in a derived class, returns a new instance of the container element that is used to display an item.
        /// </summary>
        /// <returns>
        /// A new instance of the container element that is used to display an item.
        /// </returns>
        protected sealed override DependencyObject GetContainerForItemOverride()
        {
            return new RadRibbonGroup();
        }

        /// <summary>
        /// When implemented in a derived class, determines whether the specified item is an instance that should be displayed in a container.
        /// </summary>
        /// <param name="item">Specified item.</param>
        /// <returns>
        /// True, if the specified item is an instance that should be display in a container, otherwise false.
        /// </returns>
        protected sealed override bool IsItemItsOwnContainerOverride(object item)
        {
            // A RadRibbonGroup item is used as its own container; every other item is wrapped in a
            // new RadRibbonGroup.
            return item is RadRibbonGroup;
        }

        /// <summary>
        /// This method is invoked when the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event occurs to allow you to track when this event has occurred. Typically used to accomplish a task a single time during the application execution lifetime of a specific <see cref="T:System.Windows.FrameworkElement"/> instance.
        /// </summary>
        /// <param name="e">The event data for the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The default style key is set through StyleManager so theming can resolve the style
            // for this tab; ResetTheme applies the same key again.
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonTab));
        }

        private static void OnContextulGroupChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonTab ribbonTab = obj as RadRibbonTab;

            if (ribbonTab != null && ribbonTab.ParentRibbon != null)
            {
                // The ribbon is asked to show the active contextual group again only when the tab
                // is already attached to a ribbon. Until then, a change of group name has no
                // effect on the ribbon.
                ribbonTab.ParentRibbon.ShowActiveContextualGroup();
            }
        }

        private static void OnIsContextulTabVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonTab ribbonTab = obj as RadRibbonTab;

            if (ribbonTab != null)
            {
                ribbonTab.ChangeVisualState(true);
            }
        }

        private static void OnIsSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        { 
            RadRibbonTab tab = sender as RadRibbonTab;
            // The cast is not checked, because this property belongs to this type through
            // AddOwner.
            tab.OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void RadRibbonTab_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Changes to the enabled state switch visual states without transitions.
            this.ChangeVisualState(false);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement content;

            // TryGetContent is called only as a check here; if it succeeds, the content panel has
            // already been detached and the ribbon is asked to show the selected tab.
            if (this.IsSelected && this.ParentRibbon != null && this.TryGetContent(out content))
            {
                this.ParentRibbon.ShowSelectedTab();
            }
            this.ChangeVisualState(true);
        }

        private void Select()
        {
            if (this.ParentRibbon.IsMinimized)
            {
                // StaysOpen is set to true so the popup is not closed by this same press; the
                // matching mouse-up handler sets it back to false.
                this.ParentRibbon.RealPopup.StaysOpen = true;
                // Setting the value to false and then to true forces a real change, so the popup
                // reopens even when it was already open for another tab.
                this.ParentRibbon.IsMinimizedPopupOpen = false;
                this.ParentRibbon.IsMinimizedPopupOpen = true;
            }

            // Selection happens after the popup is reopened, so the selected tab's content is
            // shown in the freshly opened popup.
            this.IsSelected = true;
        }

        private void RadRibbonTab_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For a contextual tab, the owning ribbon is told about every size change. This path
            // reads ParentRibbon without a null check, so the parent must be assigned before the
            // tab is sized.
            if (!string.IsNullOrEmpty(this.ContextualGroupName))
            {
                this.ParentRibbon.ContextualTabSizeChanged(this);
            }

            // The ribbon is asked to show the selected tab only on the first change from an empty
            // size to a real size, which is the first time the tab gets laid out. Later resizes do
            // not trigger it.
            if (this.IsSelected && e.PreviousSize == emptySize && e.NewSize != emptySize)
            {
                this.ParentRibbon.ShowSelectedTab();
            }
        }

        /// <summary>
        /// Raises Selector.Selected or Selector.Unselected, starting from this tab, so that an
        /// owning selector can track the change.
        /// </summary>
        private void NotifyOwnerAboutChangedSelection(bool newValue)
        {
            RoutedEventArgs args;

            if (!newValue)
            {
                args = new RoutedEventArgs(Selector.UnselectedEvent, this);
            }
            else
            {
                args = new RoutedEventArgs(Selector.SelectedEvent, this);
            }

            this.RaiseEvent(args);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.ParentRibbon != null)
            {
                // Releasing the button turns StaysOpen back off, which was set on by Select, so
                // the popup can close again when the user clicks outside it.
                this.ParentRibbon.RealPopup.StaysOpen = false;
            }

            base.OnMouseLeftButtonUp(e);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ParentRibbon == null)
            {
                return;
            }

            bool isDoubleClick = false;
            long currentTicks = DateTime.Now.Ticks;

            // Ticks are 100-nanosecond units, so DoubleClickDuration is compared in the same unit;
            // for example two presses 2,000,000 ticks apart are 0.2 seconds apart. lastTicks
            // starts at zero, so the very first press is never treated as a double click.
            if (currentTicks - this.lastTicks < RadRibbonView.DoubleClickDuration)
            {
                isDoubleClick = true;
            }

            // The time is stored on every press, including the second press of a double click, so
            // a third quick press counts as another double click against the second one.
            this.lastTicks = currentTicks;

            if (isDoubleClick)
            {
                // A double click on an unselected tab in an expanded ribbon does nothing here; its
                // first press has already selected the tab, and the second press is left
                // unhandled.
                if (this.ParentRibbon.IsMinimized || this.IsSelected)
                {
                    this.ParentRibbon.TryToggleIsMinimized();
                    e.Handled = true;
                }
            }
            else
            {
                if (this.IsSelected)
                {
                    if (this.ParentRibbon.IsMinimized)
                    {
                        this.ParentRibbon.IsMinimizedPopupOpen = !this.ParentRibbon.IsMinimizedPopupOpen;
                    }
                }
                else
                {
                    this.Select();
                }

                // Every single press on the header is marked handled, whether it selects the tab
                // or toggles the minimized popup.
                e.Handled = true;
            }
        }
    }
}
