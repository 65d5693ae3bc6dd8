/*
 * Shows gallery items inside a ribbon group, either expanded in the ribbon or compressed behind a
 * drop-down button. The group calls SetVariant, and that with CompressedThreshold decides
 * IsCompressed. A change to IsCompressed swaps the visible parts and moves the shared drop-down
 * content to the button now in view. Setting IsOpen moves the items presenter from the in-ribbon
 * host to the popup host, holding Height fixed, and moves it back on close. The scroll buttons
 * animate a private ScrollViewerPosition property, whose change callback scrolls the viewer and
 * rebuilds the row-range title.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    using Telerik.Windows.Automation.Peers;

    using Event = Telerik.Windows.RadRoutedEventArgs;

    /// <summary>
    /// This is the default control used to plug in the Gallery item into <see cref="RadRibbonGroup"/>.
    /// It  negotiuates some settings with <see cref="Telerik.Windows.Controls.RibbonView.RibbonGroupItemContainerGenerator"/>
    /// to achieve the Gallery behavior.
    /// </summary>
    [Themable]
    public class RadRibbonGallery : RadGallery, IVariantControl
    {
        /// <summary>
        /// <see cref="DependencyProperty"/> CompressedThreshold
        /// </summary>
        public static readonly DependencyProperty CompressedThresholdProperty = DependencyProperty.Register(
            "CompressedThreshold", typeof(CollapseThreshold), typeof(RadRibbonGallery), 
            new PropertyMetadata(CollapseThreshold.WhenGroupIsMedium, OnCompressThresholdChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> IsCompressedProperty
        /// </summary>
        public static readonly DependencyProperty IsCompressedProperty = DependencyProperty.Register(
            "IsCompressed", typeof(bool), typeof(RadRibbonGallery), new PropertyMetadata(false, OnIsCompressedChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> IconProperty
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(ImageSource), typeof(RadRibbonGallery), null);

        /// <summary>
        /// <see cref="DependencyProperty"/> TitleProperty
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(RadRibbonGallery), new PropertyMetadata(string.Empty));

        /// <summary>
        /// <see cref="DependencyProperty"/> PopupViewportWidthProperty
        /// </summary>
        public static readonly DependencyProperty PopupViewportWidthProperty = DependencyProperty.Register(
            "PopupViewportWidth", typeof(double), typeof(RadRibbonGallery), null);

        /// <summary>
        /// <see cref="DependencyProperty"/> PopupViewportHeightProperty
        /// </summary>
        public static readonly DependencyProperty PopupViewportHeightProperty = DependencyProperty.Register(
            "PopupViewportHeight", typeof(double), typeof(RadRibbonGallery), null);

        /// <summary>
        /// <see cref="DependencyProperty"/> PopupContentProperty
        /// </summary>
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            "PopupContent", typeof(object), typeof(RadRibbonGallery), null);

        /// <summary>
        /// <see cref="DependencyProperty"/> ScrollViewerPositionDependencyProperty
        /// </summary>
        public static readonly DependencyProperty ScrollViewerPositionDependencyProperty = DependencyProperty.Register(
            "ScrollViewerPosition", typeof(double), typeof(RadRibbonGallery), new PropertyMetadata(OnScrollViewerPositionChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> PopupLaunchButtonVisibilityProperty
        /// </summary>
        public static readonly DependencyProperty PopupLaunchButtonVisibilityProperty = DependencyProperty.Register(
            "PopupLaunchButtonVisibility", typeof(Visibility), typeof(RadRibbonGallery), null);

        /// <summary>
        /// <see cref="DependencyProperty"/> PopupMenuItemsProperty
        /// </summary>
        public static readonly DependencyProperty PopupMenuItemsProperty = DependencyProperty.Register(
            "PopupMenuItems", typeof(ObservableCollection<UIElement>), typeof(RadRibbonGallery), null);
        
        /// <summary>
        /// <see cref="DependencyProperty"/> MoreButtonTitleProperty
        /// </summary>
        public static readonly DependencyProperty MoreButtonTitleProperty = DependencyProperty.Register(
            "MoreButtonTitle", typeof(string), typeof(RadRibbonGallery), 
            new PropertyMetadata(LocalizationManager.GetString("RibbonViewGalleryButtonMore")));

        /// <summary>
        /// <see cref="DependencyProperty"/> UpDownButtonTitleProperty
        /// </summary>
        public static readonly DependencyProperty UpDownButtonTitleProperty = DependencyProperty.Register(
            "UpDownButtonTitle", typeof(string), typeof(RadRibbonGallery),
            new PropertyMetadata(LocalizationManager.GetString("RibbonViewGalleryButtonUpDown")));

        /// <summary>
        /// <see cref="DependencyProperty"/> IsOpenProperty
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(RadRibbonGallery), new PropertyMetadata(false, OnIsOpenChanged));

        /// <summary>
        /// <see cref="RadRoutedEvent"/> IsOpen
        /// </summary>
        public static readonly RoutedEvent IsOpenChangedEvent = EventManager.RegisterRoutedEvent(
            "IsOpenChanged", RoutingStrategy.Bubble, typeof(EventHandler<Event>), typeof(RadRibbonGallery));

        /// <summary>
        /// Animates ScrollViewerPosition, and so the viewer's vertical offset, between the From and
        /// To values that OnScrollButtonActivated sets on timeline before each Begin.
        /// </summary>
        private readonly Storyboard storyboard;
        private readonly DoubleAnimation timeline;

        /// <summary>
        /// Template parts. OnApplyTemplate detaches from the old ones before it fetches new ones,
        /// so applying the template again does not subscribe a handler twice.
        /// </summary>
        private RadRibbonButton scrollUpButtonElement;
        private RadRibbonDropDownButton collapseButtonElement;
        private RadRibbonDropDownButton popupButtonElement;
        private RadRibbonButton scrollDownButtonElement;
        private ScrollViewer scrollViewerElement;

        /// <summary>
        /// Last size variant passed in by the ribbon group through SetVariant. It is read only by
        /// SetCompressedState.
        /// </summary>
        private RibbonGroupVariant groupVariant;
        private ContentPresenter popupHostElement;
        private ContentPresenter hostElement;
        private FrameworkElement expandedElement;
        private ItemsPresenter itemsPresenterElement;
        /// <summary>
        /// Drop-down content taken from the collapse button's template. AssignPopup hands it to
        /// whichever drop-down button matches the compressed state, so only one button holds it at
        /// a time.
        /// </summary>
        private object popupContainer;
        /// <summary>
        /// Keeps the plain title prefix once ComposeTitleString has first run, so each later call
        /// can start from the prefix again instead of adding text to an already composed title.
        /// </summary>
        private string currentDropDownValue = string.Empty;
        /// <summary>
        /// Offset last passed to ScrollTo. ComposeTitleString reads it to find the top visible row.
        /// </summary>
        private double currentScrollOffset;
        /// <summary>
        /// Local Height value saved when the popup opens, restored on close. Null means nothing is
        /// saved, which keeps only the first open of a cycle recording.
        /// </summary>
        private object heightBeforeOpen;

        /// <summary>
        /// True while the scroll storyboard is playing. A scroll click during the 400 ms animation
        /// is ignored, and the storyboard's Completed handler clears the flag.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Initializes static members of the <see cref="RadRibbonGallery"/> class.
        /// </summary>
        static RadRibbonGallery()
        {
            // Points the framework at the default style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonGallery), new FrameworkPropertyMetadata(typeof(RadRibbonGallery)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadRibbonGallery"/> class.
        /// </summary>
        public RadRibbonGallery()
        {
            TelerikLicense.Verify(this);
            this.PopupMenuItems = new ObservableCollection<UIElement>();
            // Any size change closes the popup, which moves the items back into the ribbon and
            // restores the saved Height.
            this.SizeChanged += (_, __) => this.IsOpen = false;
            this.MouseEnter += this.RadRibbonGallery_MouseEnter;
            this.MouseLeave += this.RadRibbonGallery_MouseLeave;

            this.storyboard = new Storyboard();
            // Clearing the flag here lets the next scroll button click start a new animation.
            this.storyboard.Completed += (_, __) =>
                {
                    this.isRunning = false;
                };

            this.timeline = new DoubleAnimation { Duration = new Duration(TimeSpan.FromMilliseconds(400)) };
            // The animation targets this control's private ScrollViewerPosition, not the
            // ScrollViewer itself. That property's change callback turns each animated value into
            // a ScrollTo call.
            Storyboard.SetTarget(this.timeline, this);
            Storyboard.SetTargetProperty(this.timeline, new PropertyPath(ScrollViewerPositionDependencyProperty));

            this.storyboard.Children.Add(this.timeline);
        }

        /// <summary>
        /// Occurs within the IsOpen changed process
        /// </summary>
        public event EventHandler<Event> IsOpenChanged
        {
            // The event is backed by the routed IsOpenChangedEvent, so handlers on ancestors also
            // see it as it bubbles up.
            add
            {
                this.AddHandler(IsOpenChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(IsOpenChangedEvent, value);
            }
        }

        /// <summary>
        /// Gets or sets the popup's content
        /// </summary>
        public object PopupContent
        {
            get
            {
                return this.GetValue(PopupContentProperty);
            }
            set
            {
                this.SetValue(PopupContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the popup is open
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return (bool)this.GetValue(IsOpenProperty);
            }
            set
            {
                this.SetValue(IsOpenProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the CollapseThreshold
        /// </summary>
        public CollapseThreshold CompressedThreshold
        {
            get
            {
                return (CollapseThreshold)this.GetValue(CompressedThresholdProperty);
            }
            set
            {
                this.SetValue(CompressedThresholdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ribbon Icon
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                return (ImageSource)this.GetValue(IconProperty);
            }
            set
            {
                this.SetValue(IconProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the PopupLaunchButton visibillity
        /// </summary>
        public Visibility PopupLaunchButtonVisibility
        {
            get
            {
                return (Visibility)this.GetValue(PopupLaunchButtonVisibilityProperty);
            }
            set
            {
                this.SetValue(PopupLaunchButtonVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the gallery is compressed.
        /// </summary>
        public bool IsCompressed
        {
            get
            {
                return (bool)this.GetValue(IsCompressedProperty);
            }
            // The setter is private: IsCompressed is only derived by SetCompressedState from the
            // threshold and the group variant.
            private set
            {
                this.SetValue(IsCompressedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the PopupMenuItems collection.
        /// </summary>
        public ObservableCollection<UIElement> PopupMenuItems
        {
            get
            {
                return (ObservableCollection<UIElement>)this.GetValue(PopupMenuItemsProperty);
            }
            set
            {
                this.SetValue(PopupMenuItemsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the gallery's popup width.
        /// </summary>
        public double PopupViewportWidth
        {
            get
            {
                return (double)this.GetValue(PopupViewportWidthProperty);
            }
            set
            {
                this.SetValue(PopupViewportWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the gallery's title (in More popup)
        /// </summary>
        public string Title
        {
            get
            {                
                return (string)this.GetValue(TitleProperty);
            }
            set
            {                
                this.SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the More button title 
        /// </summary>
        public string MoreButtonTitle
        {
            get
            {
                return (string)this.GetValue(MoreButtonTitleProperty);
            }
            set
            {
                this.SetValue(MoreButtonTitleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Up down buttons title prefix.
        /// </summary>
        public string UpDownButtonTitle
        {
            get
            {
                return (string)this.GetValue(UpDownButtonTitleProperty);
            }
            set
            {
                this.SetValue(UpDownButtonTitleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the gallery's popup height.
        /// </summary>
        public double PopupViewportHeight
        {
            get
            {
                return (double)this.GetValue(PopupViewportHeightProperty);
            }
            set
            {
                this.SetValue(PopupViewportHeightProperty, value);
            }
        }

        /// <summary>
        /// Driven by the scroll storyboard. Each value the animation writes scrolls the viewer
        /// through OnScrollViewerPositionChanged.
        /// </summary>
        private double ScrollViewerPosition
        {
            get
            {
                return (double)this.GetValue(ScrollViewerPositionDependencyProperty);
            }
            set
            {
                this.SetValue(ScrollViewerPositionDependencyProperty, value);
            }
        }
        
        /// <summary>
        /// Invoked when the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Fetched before base.OnApplyTemplate, so GetScrollViewerPart already returns the new
            // template's viewer if the base asks for it.
            this.scrollViewerElement = this.GetTemplateChild("ScrollViewer") as ScrollViewer;

            base.OnApplyTemplate();

            // Clears the content that was handed to the old buttons and detaches the handlers, so
            // an old template does not keep the popup content or call back into this control.
            if (this.collapseButtonElement != null)
            {
                this.collapseButtonElement.DropDownContent = null;
                this.collapseButtonElement.DropDownOpening -= this.CollapseButtonElement_DropDownOpening;
            }
            if (this.popupButtonElement != null)
            {
                this.popupButtonElement.DropDownContent = null;
                this.popupButtonElement.DropDownOpening -= this.CollapseButtonElement_DropDownOpening;
            }
            if (this.scrollUpButtonElement != null)
            {
                this.scrollUpButtonElement.Click -= this.OnScrollButtonActivated;
            }
            if (this.scrollDownButtonElement != null)
            {
                this.scrollDownButtonElement.Click -= this.OnScrollButtonActivated;
            }

            this.collapseButtonElement = this.GetTemplateChild("CollapsedButton") as RadRibbonDropDownButton;
            this.popupButtonElement = this.GetTemplateChild("PopupButton") as RadRibbonDropDownButton;
            this.scrollUpButtonElement = this.GetTemplateChild("ScrollUpButton") as RadRibbonButton;
            this.scrollDownButtonElement = this.GetTemplateChild("ScrollDownButton") as RadRibbonButton;
            this.popupHostElement = this.GetTemplateChild("PopupHost") as ContentPresenter;
            this.hostElement = this.GetTemplateChild("InRibbonHost") as ContentPresenter;
            this.itemsPresenterElement = this.GetTemplateChild("ItemsPresenter") as ItemsPresenter;
            this.expandedElement = this.GetTemplateChild("ExpandedBorder") as FrameworkElement;

            if (this.collapseButtonElement != null)
            {
                // The collapse button's template content becomes the shared popup content. It is
                // cleared here, and AssignPopup later gives it to the right button.
                this.popupContainer = this.collapseButtonElement.DropDownContent;
                this.collapseButtonElement.DropDownContent = null;
                this.collapseButtonElement.DropDownOpening += this.CollapseButtonElement_DropDownOpening;
            }
            if (this.scrollUpButtonElement != null)
            {
                this.scrollUpButtonElement.Click += this.OnScrollButtonActivated;
                // The scroll and popup buttons take the screen tip description attached to the
                // gallery itself.
                this.scrollUpButtonElement.SetValue(ScreenTip.DescriptionProperty, ScreenTip.GetDescription(this));
            }
            if (this.scrollDownButtonElement != null)
            {
                this.scrollDownButtonElement.Click += this.OnScrollButtonActivated;
                this.scrollDownButtonElement.SetValue(ScreenTip.DescriptionProperty, ScreenTip.GetDescription(this));
            }
            if (this.popupButtonElement != null)
            {
                // Any content the popup button's template set is dropped. The popup button only
                // ever shows the shared popupContainer.
                this.popupButtonElement.DropDownContent = null;
                this.popupButtonElement.SetValue(ScreenTip.DescriptionProperty, ScreenTip.GetDescription(this));
                // Both drop-down buttons use one handler, which always places the popup button's
                // popup.
                this.popupButtonElement.DropDownOpening += this.CollapseButtonElement_DropDownOpening;
            }

            // Order matters: popup content is placed first, then the items are put in the right
            // host, then the viewer is scrolled to the selection, which also rebuilds the title.
            // Visual states follow, and the title is composed last.
            this.AssignPopup();
            this.SetContent();
            this.BringSelectedItemIntoView();
            this.ChangeVisualState();

            this.ComposeTitleString();
        }

        /// <summary>
        /// Sets a value determining this gallery's group size representation.
        /// </summary>
        /// <param name="variant">The size representation.</param>
        public void SetVariant(RibbonGroupVariant variant)
        {
            // Stores the variant and recomputes IsCompressed at once. The change callback of
            // IsCompressed then updates the visible parts.
            this.groupVariant = variant;
            this.SetCompressedState();
        }

        /// <summary>
        /// Determines the visual state of the control regarding its <see cref="RadRibbonGallery.IsCompressed"/> and <see cref="FrameworkElement.IsMouseOver"/>
        /// </summary>
        protected internal void ChangeVisualState()
        {
            // Two separate visual state groups are set: Collapsed or Expanded from IsCompressed,
            // and MouseOver or Normal from the pointer. The false argument skips transitions.
            if (this.IsCompressed)
            {
                VisualStateManager.GoToState(this, "Collapsed", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Expanded", false);
            }

            if (this.IsMouseOver)
            {
                VisualStateManager.GoToState(this, "MouseOver", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", false);
            }
        }

        /// <summary>
        /// Occurs when the <see cref="Selector.SelectionChanged"/> event occurs.
        /// </summary>
        /// <param name="e">Information about the event.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Choosing an item closes the popup, which moves the items back into the ribbon.
            this.IsOpen = false;
            // Queued on the dispatcher, so the scroll to the new selection runs after the current
            // selection handling and the close have finished.
            this.Dispatcher.BeginInvoke(new Action(() => this.BringSelectedItemIntoView()));
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Also gives the style manager this type as the default style key, next to the
            // framework key set in the static constructor.
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonGallery));            
        }

        /// <summary>
        /// Gets the scroll viewer part.
        /// </summary>
        /// <returns>Gets the scroll viewer part.</returns>
        protected override ScrollViewer GetScrollViewerPart()
        {
            return this.scrollViewerElement;
        }

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to associate with the <see cref="T:Telerik.Windows.Controls.RadRibbonGallery"/>.
        /// </summary>
        /// <returns>Class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RibbonGalleryAutomationPeer(this);
        }
        
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonGallery gallery = d as RadRibbonGallery;

            if (gallery != null)
            {
                // Moves the items presenter between hosts for the new IsOpen value, then raises
                // the bubbling IsOpenChanged event with this gallery as the source.
                gallery.SetContent();
                gallery.RaiseEvent(new Event(IsOpenChangedEvent, gallery));
            }
        }

        /// <summary>
        /// Changing the threshold recomputes IsCompressed against the last variant stored by
        /// SetVariant.
        /// </summary>
        private static void OnCompressThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadRibbonGallery)d).SetCompressedState();
        }

        private static void OnScrollViewerPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonGallery galery = (RadRibbonGallery)d;
            // Runs for each value the storyboard writes. Before a template supplies a scroll
            // viewer, the value changes but nothing scrolls.
            if (galery.scrollViewerElement != null)
            {
                galery.ScrollTo((double)e.NewValue);
            }
        }

        private static void OnIsCompressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonGallery gallery = (RadRibbonGallery)d;
            gallery.OnIsCompressedChanged();
        }

        private void OnIsCompressedChanged()
        {
            // Compressed hides the expanded border and shows the collapse button, and expanded
            // does the reverse. The popup content then moves to the visible button.
            if (this.expandedElement != null)
            {
                this.expandedElement.Visibility = this.IsCompressed ? Visibility.Collapsed : Visibility.Visible;
            }

            if (this.collapseButtonElement != null)
            {
                this.collapseButtonElement.Visibility = this.IsCompressed ? Visibility.Visible : Visibility.Collapsed;
            }

            this.ChangeVisualState();
            this.AssignPopup();
        }

        private void RadRibbonGallery_MouseLeave(object sender, MouseEventArgs e)
        {
            // Both mouse handlers only refresh the visual states, so the MouseOver or Normal state
            // follows IsMouseOver.
            this.ChangeVisualState();
        }

        private void RadRibbonGallery_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ChangeVisualState();
        }

        private void ComposeTitleString()
        {
            // With no items, the title is left unchanged.
            if (this.Items.Count == 0)
            {
                return;
            }
            // Resets the title to the stored prefix before appending a new range. On the first
            // call nothing is stored yet, and the current title is taken as the prefix.
            if (!string.IsNullOrEmpty(this.currentDropDownValue))
            {
                this.UpDownButtonTitle = this.currentDropDownValue;
            }
            this.currentDropDownValue = this.UpDownButtonTitle;
            
            int rowsCount = this.GetRowsCount();
            // Rows are 1-based. Example: offset 45 and ItemHeight 20 give 45 / 20 = 2.25,
            // truncated to 2, so the top row is 3.
            int topItemIndex = ((int) (this.currentScrollOffset / this.ItemHeight)) + 1;

            int bottomItemIndex = topItemIndex;
            string increment = bottomItemIndex.ToString(CultureInfo.InvariantCulture);
            // Uses the control's full ActualHeight, truncated to whole rows. The loop below ends
            // with the bottom row at top plus that count minus one. A count of 0 does not run the
            // loop, so the text becomes "3 - 3".
            var itemsPerVisbileArea = (int) (this.ActualHeight / this.ItemHeight);
            // When exactly one item height fits, only the single index is shown. Otherwise the
            // text is a range. Example: prefix "Row ", position 0, ItemHeight 20, ActualHeight 60,
            // ViewportWidth 80, ItemWidth 20, 24 items gives "Row 1 - 3 of 6".
            if (itemsPerVisbileArea != 1)
            {
                for (int i = 1; i < itemsPerVisbileArea; i++)
                {
                    bottomItemIndex++;
                }

                increment = topItemIndex.ToString(CultureInfo.InvariantCulture) + " - " + bottomItemIndex;
            }
            // The row total comes from GetRowsCount and is 0 when no whole item fits the viewport
            // width.
            string titleString = this.UpDownButtonTitle + increment + " of " + rowsCount.ToString(CultureInfo.InvariantCulture);
            this.UpDownButtonTitle = titleString;
        }    

        private void CollapseButtonElement_DropDownOpening(object sender, RoutedEventArgs e)
        {
            this.PositionScreenPopup();
        }

        /// <summary>
        /// Places the popup below the gallery and then moves it up by the gallery height plus 3, so
        /// it overlaps the gallery. It also moves left so its left edge sits about 2 units past the
        /// gallery's left edge. Example: gallery 200 by 66 with a 15-wide popup button gives a
        /// vertical offset of -69 and a horizontal offset of -200 + 15 - 2 = -187.
        /// </summary>
        private void PositionScreenPopup()
        {
            this.popupButtonElement.DropDownPopup.Placement = PlacementMode.Bottom;
            this.popupButtonElement.DropDownPopup.VerticalOffset = (-1 * this.ActualHeight) - 3;
            this.popupButtonElement.DropDownPopup.HorizontalOffset = (-1 * this.ActualWidth) + this.popupButtonElement.ActualWidth - 2;
        }

        private void OnScrollButtonActivated(object sender, RoutedEventArgs args)
        {
            if (this.scrollViewerElement != null && !this.isRunning)
            {
                // Each click animates from the current offset by one ItemHeight. Example: up from
                // offset 30 with ItemHeight 20 goes to 10, and the next click goes to 0, because
                // the value is clamped at the top.
                this.timeline.From = this.scrollViewerElement.VerticalOffset;
                if (sender == this.scrollUpButtonElement)
                {
                    this.timeline.To = Math.Max(this.scrollViewerElement.VerticalOffset - this.ItemHeight, 0);
                }
                else if (sender == this.scrollDownButtonElement)
                {
                    // Downward scrolling is capped at the in-ribbon host's ActualHeight, or at 0
                    // when there is no host. Example: offset 50, ItemHeight 20 and host height 60
                    // give 60.
                    this.timeline.To = Math.Min(this.scrollViewerElement.VerticalOffset + this.ItemHeight, this.hostElement != null ? this.hostElement.ActualHeight : 0);
                }
                
                this.storyboard.Begin();
                // The flag is set after Begin starts the storyboard. Completed clears it again
                // when the animation ends.
                this.isRunning = true;
            }
        }

        private void AssignPopup()
        {
            // Needs both buttons. The shared content goes to the collapse button when compressed
            // and to the popup button otherwise, and the other button's content is cleared.
            if (this.collapseButtonElement != null && this.popupButtonElement != null)
            {
                if (this.IsCompressed)
                {                    
                    this.popupButtonElement.DropDownContent = null;
                    this.collapseButtonElement.DropDownContent = this.popupContainer;
                }
                else
                {
                    this.collapseButtonElement.DropDownContent = null;
                    this.popupButtonElement.DropDownContent = this.popupContainer;
                }
            }
        }

        private void SetContent()
        {
            if (this.itemsPresenterElement != null && this.popupHostElement != null)
            {
                // Popup viewport defaults are filled in before each open or close.
                this.MeasurePopup();
                if (this.IsOpen)
                {
                    // ReadLocalValue returns UnsetValue, not null, when no local Height exists, so
                    // a value is saved even then. The null check only stops a second open from
                    // overwriting the first saved value.
                    if (this.heightBeforeOpen == null)
                    {
                        this.heightBeforeOpen = this.ReadLocalValue(HeightProperty);
                    }
                    // Pins Height to the current rendered height, so the ribbon layout keeps its
                    // size while the items presenter is out of the in-ribbon host.
                    this.Height = ActualHeight;
                    this.hostElement.Content = null;
                    // A user-supplied PopupContent replaces the items presenter in the popup.
                    // Otherwise the same presenter moves there, so one presenter is never shown in
                    // both hosts.
                    this.popupHostElement.Content = this.PopupContent ?? this.itemsPresenterElement;
                }
                else
                {
                    this.popupHostElement.Content = null;
                    this.hostElement.Content = this.itemsPresenterElement;
                    if (this.heightBeforeOpen != null)
                    {
                        // A saved expression is not written back as a value. UnsetValue is written
                        // instead, and the saved value is then cleared for the next open.
                        this.SetValue(HeightProperty, this.heightBeforeOpen is Expression ? DependencyProperty.UnsetValue : this.heightBeforeOpen);
                        this.heightBeforeOpen = null;
                    }
                }
            }
        }

        /// <summary>
        /// Columns are the whole number of items that fit the viewport width. Rows are items
        /// divided by columns, rounded up. Example: 24 items in 4 columns gives 6 rows. When no whole
        /// item fits, the result is 0.
        /// </summary>
        private int GetRowsCount()
        {
            var columns = (int)(this.ViewportWidth / this.ItemWidth);
            int rowCount = 0;
            if (columns != 0)
            {
                // Integer ceiling: adding columns minus 1 before dividing rounds up any partial
                // row.
                rowCount = (this.Items.Count + columns - 1) / columns;
            }
            return rowCount;
        }

        private void MeasurePopup()
        {
            // Defaults apply only while a value is not positive. Once set, later calls keep the
            // value even if the item count changes.
            if (this.PopupViewportWidth <= 0)
            {
                this.PopupViewportWidth = this.ViewportWidth;
            }

            if (this.PopupViewportHeight <= 0)
            {
                // Shows at least 3 rows. Example: 5 items in 4 columns give 2 rows, so the height
                // is 3 × 20 = 60 for ItemHeight 20; 24 items give 6 × 20 = 120.
                const int minVisibleRows = 3;
                this.PopupViewportHeight = Math.Max(this.GetRowsCount(), minVisibleRows) * this.ItemHeight;
            }
        }

        private void SetCompressedState()
        {
            // With WhenGroupIsMedium the gallery compresses for Medium and Small groups. With
            // WhenGroupIsSmall it compresses only for Small groups. Any other threshold leaves it
            // expanded.
            this.IsCompressed = (this.CompressedThreshold == CollapseThreshold.WhenGroupIsMedium &&
                                (this.groupVariant == RibbonGroupVariant.Medium || this.groupVariant == RibbonGroupVariant.Small)) ||
                                (this.CompressedThreshold == CollapseThreshold.WhenGroupIsSmall &&
                                this.groupVariant == RibbonGroupVariant.Small);
        }

        private void BringSelectedItemIntoView()
        {
            // Scrolls so the selected item's row is at the top. Example: SelectedIndex 9 with 4
            // columns gives row 2, so the offset is 2 × ItemHeight. When no whole column fits, the
            // row is 0 and the viewer goes to the top.
            var columns = (int)(this.ViewportWidth / this.ItemWidth);
            int rowIndex = 0;
            if (columns != 0)
            {
                rowIndex = this.SelectedIndex / columns;
            }

            // With no selection (index -1) the offset and title are left as they are.
            if (this.SelectedIndex > -1)
            {
                this.ScrollTo(rowIndex * this.ItemHeight);
            }
        }

        private void ScrollTo(double offset)
        {
            if (this.scrollViewerElement != null)
            {
                // Jumps straight to the offset, records it for the title, then rebuilds the
                // row-range title. Called once for each animation value, so the title follows the
                // scroll.
                this.scrollViewerElement.ScrollToVerticalOffset(offset);
                this.currentScrollOffset = offset;
                this.ComposeTitleString();
            }
        }
    }
}
