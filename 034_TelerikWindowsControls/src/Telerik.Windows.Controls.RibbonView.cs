namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Telerik.Windows;
    using Telerik.Windows.Automation.Peers;
    using Telerik.Windows.Controls.RibbonView;
    using Telerik.Windows.Controls.RibbonView.Primitives;
    using Telerik.Windows.Controls.TabControl;

    /// <summary>
    /// RadRibbonView is an MS Office 2010-like control that provides a set of tasks-oriented panels for accomplishing different actions within an application. 
    /// The tasks are grouped into logical tabs of tools that are represented by the different panels. 
    /// A portion of the application called 'quick access toolbar' is located above or below these panels by default and keeps a set of tools that should always be available. 
    /// RadRibbonView also provides the possibility to minimize the panels if a bigger working area is needed.
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(RadRibbonTab))]
    [StyleTypedProperty(Property = "ApplicationButtonStyle", StyleTargetType = typeof(RadRibbonDropDownButton))]
    [StyleTypedProperty(Property = "MinimizeButtonStyle", StyleTargetType = typeof(RadRibbonToggleButton))]
    [StyleTypedProperty(Property = "WindowTitleStyle", StyleTargetType = typeof(WindowTitle))]
    [StyleTypedProperty(Property = "ContextualTabsStyle", StyleTargetType = typeof(RadRibbonTab))]
    [StyleTypedProperty(Property = "ContextualGroupsStyle", StyleTargetType = typeof(RadRibbonContextualGroup))]
    [StyleTypedProperty(Property = "HelpButtonStyle", StyleTargetType = typeof(RadRibbonButton))]
    [TemplatePart(Name = "RootPanel", Type = typeof(Grid))]
    [TemplatePart(Name = "AboveToolBarHost", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "BelowToolBarHost", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "SelectedTabContent", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "SelectedTabContentPopup", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "ContextualGroupsHeaders", Type = typeof(StackPanel))]
    [TemplatePart(Name = "TabsScrollViewer", Type = typeof(RibbonScrollViewer))]
    [TemplatePart(Name = "titleBarBackground", Type = typeof(Border))]
    [TemplatePart(Name = "WindowTitle", Type = typeof(WindowTitle))]
    [TemplatePart(Name = "ApplicationButton", Type = typeof(RadRibbonDropDownButton))]
    [TemplatePart(Name = "HelpButton", Type = typeof(RadRibbonButton))]
    [Themable]
    [TelerikToolboxCategory("Navigation")]
    public class RadRibbonView : RadTabControlBase, IThemable
    {
        /// <summary>
        /// DependencyProperty for the HelpCommand property
        /// </summary>
        public static readonly DependencyProperty HelpCommandProperty
            = DependencyProperty.Register(
            "HelpCommand",
            typeof(ICommand),
            typeof(RadRibbonView),
            null);

        /// <summary>
        /// DependencyProperty for the HelpCommandParameter property
        /// </summary>
        public static readonly DependencyProperty HelpCommandParameterProperty
            = DependencyProperty.Register(
             "HelpCommandParameter",
             typeof(object),
             typeof(RadRibbonView),
             null);

        /// <summary>
        /// DependencyProperty for the HelpCommandTarget property
        /// </summary>
        public static readonly DependencyProperty HelpCommandTargetProperty
            = DependencyProperty.Register(
                "HelpCommandTarget",
                typeof(UIElement),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty SelectedTab property
        /// </summary>
        public static readonly DependencyProperty SelectedTabProperty =
            DependencyProperty.Register(
                "SelectedTab",
                typeof(RadRibbonTab),
                typeof(RadRibbonView),
                new PropertyMetadata(OnSelectedTabChanged));

        /// <summary>
        /// DependencyProperty for the IsMinimized property
        /// </summary>
        public static readonly DependencyProperty IsMinimizedProperty =
            DependencyPropertyExtensions.Register(
                "IsMinimized",
                typeof(bool),
                typeof(RadRibbonView),
                new PropertyMetadata(false, OnIsMinimizedChanged, OnCoerceIsMinimized));

        /// <summary>
        /// DependencyProperty for the IsCollapsed property
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty =
            DependencyProperty.Register(
                "IsCollapsed",
                typeof(bool),
                typeof(RadRibbonView),
                new PropertyMetadata(OnIsCollapsedChanged));

        /// <summary>
        /// DependencyProperty for the ContextualGroups property
        /// </summary>
        public static readonly DependencyProperty ContextualGroupsProperty =
            DependencyProperty.Register(
                "ContextualGroups",
                typeof(ContextualGroupCollection),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the QuickAccessToolBarPosition property
        /// </summary>
        public static readonly DependencyProperty QuickAccessToolBarPositionProperty =
            DependencyProperty.Register(
                "QuickAccessToolBarPosition",
                typeof(QuickAccessToolBarPosition),
                typeof(RadRibbonView),
                new PropertyMetadata(QuickAccessToolBarPosition.AboveRibbon, OnQuickAccessToolBarPositionChanged));

        /// <summary>
        /// DependencyProperty for the QuickAccessToolBar property
        /// </summary>
        public static readonly DependencyProperty QuickAccessToolBarProperty =
            DependencyProperty.Register(
                "QuickAccessToolBar",
                typeof(QuickAccessToolBar),
                typeof(RadRibbonView),
                new PropertyMetadata(OnQuickAccessToolBarChanged));

        /// <summary>
        /// RoutedEvent for the ToolBarPositionChanged event
        /// </summary>
        public static readonly RoutedEvent ToolBarPositionChangedEvent =
            EventManager.RegisterRoutedEvent("ToolBarPositionChanged", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadRibbonView));

        /// <summary>
        /// DependencyProperty for the ApplicationButtonImageSource property
        /// </summary>
        public static readonly DependencyProperty ApplicationButtonImageSourceProperty =
            DependencyProperty.Register(
                "ApplicationButtonImageSource",
                typeof(ImageSource),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the ApplicationButtonContent property
        /// </summary>
        public static readonly DependencyProperty ApplicationButtonContentProperty =
            DependencyProperty.Register(
                "ApplicationButtonContent",
                typeof(object),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the ApplicationButtonStyle property
        /// </summary>
        public static readonly DependencyProperty ApplicationButtonStyleProperty =
            DependencyPropertyExtensions.Register(
                "ApplicationButtonStyle",
                typeof(Style),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the HelpButtonStyle property
        /// </summary>
        public static readonly DependencyProperty HelpButtonStyleProperty =
            DependencyPropertyExtensions.Register(
                "HelpButtonStyle",
                typeof(Style),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the MinimizeButtonStyle property
        /// </summary>
        public static readonly DependencyProperty MinimizeButtonStyleProperty =
            DependencyPropertyExtensions.Register(
                "MinimizeButtonStyle",
                typeof(Style),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the WindowTitleStyle property
        /// </summary>
        public static readonly DependencyProperty WindowTitleStyleProperty =
            DependencyPropertyExtensions.Register(
                "WindowTitleStyle",
                typeof(Style),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the RibbonGroupsPresenterStyle property
        /// </summary>
        public static readonly DependencyProperty RibbonGroupsPresenterStyleProperty
            = DependencyPropertyExtensions.Register(
            "RibbonGroupsPresenterStyle",
            typeof(Style),
            typeof(RadRibbonView),
            null);

        /// <summary>
        /// DependencyProperty for the ApplicationButtonVisibility property
        /// </summary>
        public static readonly DependencyProperty ApplicationButtonVisibilityProperty =
            DependencyProperty.Register(
                "ApplicationButtonVisibility",
                typeof(Visibility),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the TitleBarVisibility property
		/// </summary>
        public static readonly DependencyProperty TitleBarVisibilityProperty =
            DependencyProperty.Register(
                "TitleBarVisibility",
                typeof(Visibility),
                typeof(RadRibbonView),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// DependencyProperty for the MinimizeButtonVisibility property
        /// </summary>
        public static readonly DependencyProperty MinimizeButtonVisibilityProperty =
            DependencyProperty.Register(
                "MinimizeButtonVisibility",
                typeof(Visibility),
                typeof(RadRibbonView),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// DependencyProperty for the HelpButtonVisibility property
        /// </summary>
        public static readonly DependencyProperty HelpButtonVisibilityProperty =
            DependencyProperty.Register(
                "HelpButtonVisibility",
                typeof(Visibility),
                typeof(RadRibbonView),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// DependencyProperty for the HelpButtonImageSource property
        /// </summary>
        public static readonly DependencyProperty HelpButtonImageSourceProperty =
            DependencyProperty.Register(
                "HelpButtonImageSource",
                typeof(ImageSource),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the ApplicationName property
        /// </summary>
        public static readonly DependencyProperty ApplicationNameProperty =
            DependencyProperty.Register(
                "ApplicationName",
                typeof(string),
                typeof(RadRibbonView),
                new PropertyMetadata("My Application"));

        /// <summary>
        /// DependencyProperty for the ApplicationMenu property
        /// </summary>
        public static readonly DependencyProperty ApplicationMenuProperty =
            DependencyProperty.Register(
                "ApplicationMenu",
                typeof(ApplicationMenu),
                typeof(RadRibbonView),
                new PropertyMetadata(null, OnApplicationMenuChanged));

        /// <summary>
        /// DependencyProperty for the Backstage property
        /// </summary>
        public static readonly DependencyProperty BackstageProperty =
            DependencyProperty.Register(
                "Backstage",
                typeof(RadRibbonBackstage),
                typeof(RadRibbonView),
                new PropertyMetadata(null, OnBackstageChanged));

        /// <summary>
        /// DependencyProperty for the BackstageClippingElement property
        /// </summary>
        public static readonly DependencyProperty BackstageClippingElementProperty =
            DependencyProperty.Register(
                "BackstageClippingElement",
                typeof(FrameworkElement),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the IsApplicationMenuOpen property
        /// </summary>
        public static readonly DependencyProperty IsApplicationMenuOpenProperty =
            DependencyProperty.Register(
                "IsApplicationMenuOpen",
                typeof(bool),
                typeof(RadRibbonView),
                new PropertyMetadata(OnIsApplicationMenuOpenChanged));

        /// <summary>
        /// DependencyProperty for the IsMinimizable property
        /// </summary>
        public static readonly DependencyProperty IsMinimizableProperty =
            DependencyProperty.Register(
                "IsMinimizable",
                typeof(bool),
                typeof(RadRibbonView),
                new PropertyMetadata(true, OnIsMinimizableChanged));

        /// <summary>
        /// DependencyProperty for the IsMouseWheelTabScrollingEnabled property
        /// </summary>
        public static readonly DependencyProperty IsMouseWheelTabScrollingEnabledProperty =
            DependencyProperty.Register(
                "IsMouseWheelTabScrollingEnabled",
                typeof(bool),
                typeof(RadRibbonView),
                new PropertyMetadata(true));

        /// <summary>
        /// DependencyProperty for the IsMinimizedPopupOpen property
        /// </summary>
        public static readonly DependencyProperty IsMinimizedPopupOpenProperty =
            DependencyProperty.Register(
                "IsMinimizedPopupOpen",
                typeof(bool),
                typeof(RadRibbonView),
                new PropertyMetadata(OnIsMinimizedPopupOpenChanged));

        /// <summary>
        /// DependencyProperty for the IsBackstageOpen property
        /// </summary>
        public static readonly DependencyProperty IsBackstageOpenProperty =
            DependencyProperty.Register(
                "IsBackstageOpen",
                typeof(bool),
                typeof(RadRibbonView),
                new PropertyMetadata(OnIsBackstageOpenChanged));

        /// <summary>
        /// DependencyProperty for the IsApplicationButtonEnabled property
        /// </summary>
        public static readonly DependencyProperty IsApplicationButtonEnabledProperty =
            DependencyProperty.Register(
                "IsApplicationButtonEnabled",
                typeof(bool),
                typeof(RadRibbonView),
                new PropertyMetadata(true));

        /// <summary>
        /// DependencyProperty for the CollapseThresholdSize property
        /// </summary>
        public static readonly DependencyProperty CollapseThresholdSizeProperty =
            DependencyProperty.Register(
                "CollapseThresholdSize",
                typeof(Size),
                typeof(RadRibbonView),
                new PropertyMetadata(new Size(300, 250), OnCollapseThresholdSizeChanged));

        /// <summary>
        /// DependencyProperty for the Title property
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title",
                typeof(string),
                typeof(RadRibbonView),
                new PropertyMetadata(string.Empty, null, OnCoerceTitle));

        /// <summary>
        /// DependencyProperty for the TabStripAdditionalContent property
        /// </summary>
        public static readonly DependencyProperty TabStripAdditionalContentProperty =
            DependencyProperty.Register(
                "TabStripAdditionalContent",
                typeof(object),
                typeof(RadRibbonView),
                new PropertyMetadata());

        /// <summary>
        /// DependencyProperty for the TitleBarBackground property
        /// </summary>
        public static readonly DependencyProperty TitleBarBackgroundProperty =
            DependencyProperty.Register(
                "TitleBarBackground",
                typeof(Brush),
                typeof(RadRibbonView),
                new PropertyMetadata());

        /// <summary>
        /// DependencyProperty for the ContextualTabsStyle property
        /// </summary>
        public static readonly DependencyProperty ContextualTabsStyleProperty =
            DependencyPropertyExtensions.Register(
                "ContextualTabsStyle",
                typeof(Style),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// DependencyProperty for the ContextualGroupsStyle property
        /// </summary>
        public static readonly DependencyProperty ContextualGroupsStyleProperty =
            DependencyPropertyExtensions.Register(
                "ContextualGroupsStyle",
                typeof(Style),
                typeof(RadRibbonView),
                null);

        /// <summary>
        /// RoutedEvent for the HelpRequested event
        /// </summary>
        public static readonly RoutedEvent HelpRequestedEvent =
            EventManager.RegisterRoutedEvent("HelpRequested", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadRibbonView));

        /// <summary>
        /// RoutedEvent for the CollapsedChanged event
        /// </summary>
        public static readonly RoutedEvent CollapsedChangedEvent =
            EventManager.RegisterRoutedEvent("CollapsedChanged", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadRibbonView));

        /// <summary>
        /// RoutedEvent for the MinimizedChanged event
        /// </summary>
        public static readonly RoutedEvent MinimizedChangedEvent =
            EventManager.RegisterRoutedEvent("MinimizedChanged", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadRibbonView));

        /// <summary>
        /// RoutedEvent for the PreviewMinimizedChanged event
        /// </summary>
        public static readonly RoutedEvent PreviewMinimizedChangedEvent =
           EventManager.RegisterRoutedEvent("PreviewMinimizedChanged", RoutingStrategy.Tunnel, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadRibbonView));

        /// <summary>
        /// RoutedEvent for the MinimizedPopupStateChanged event
        /// </summary>
        public static readonly RoutedEvent MinimizedPopupStateChangedEvent =
            EventManager.RegisterRoutedEvent("MinimizedPopupStateChanged", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadRibbonView));

        /// <summary>
        /// RoutedEvent for the ApplicationButtonDoubleClick event
        /// </summary>
        public static readonly RoutedEvent ApplicationButtonDoubleClickEvent =
            EventManager.RegisterRoutedEvent("ApplicationButtonDoubleClick", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadRibbonView));

        /// <summary>
        /// RoutedEvent for the ApplicationMenuOpenStateChanged event
        /// </summary>
        public static readonly RoutedEvent ApplicationMenuOpenStateChangedEvent =
            EventManager.RegisterRoutedEvent("ApplicationMenuOpenStateChanged", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadRibbonView));

        /// <summary>
        /// RoutedEvent for the PreviewPopupOpened event
        /// </summary>
        public static readonly RoutedEvent PreviewPopupOpenedEvent =
            EventManager.RegisterRoutedEvent("PreviewPopupOpened", RoutingStrategy.Tunnel, typeof(RadRoutedEventHandler), typeof(RadRibbonView));

        /// <summary>
        /// RoutedEvent for the PopupOpenedEvent event
        /// </summary>
        public static readonly RoutedEvent PopupOpenedEvent =
            EventManager.RegisterRoutedEvent("PopupOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadRibbonView));

        /// <summary>
        /// DependencyProperty for the ContentHeight property
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register(
                "ContentHeight",
                typeof(double),
                typeof(RadRibbonView),
                new PropertyMetadata(DefaultWidth));

        /// <summary>
        /// DependencyProperty for the IsHostedInRibbonWindow property
        /// </summary>
        public static readonly DependencyProperty IsHostedInRibbonWindowProperty;


        /// <summary>
        /// DependencyProperty for the WindowIconVisibility property
        /// </summary>
        public static readonly DependencyProperty WindowIconVisibilityProperty =
            DependencyProperty.Register(
                "WindowIconVisibility",
                typeof(Visibility),
                typeof(RadRibbonView),
                new UIPropertyMetadata(Visibility.Visible, OnWindowIconVisibilityChanged));

        /// <summary>
        /// DependencyProperty for the PropagateItemDataContextToContent property
        /// </summary>
        public static readonly DependencyProperty PropagateItemDataContextToContentProperty =
            DependencyProperty.Register("PropagateItemDataContextToContent", typeof(bool), typeof(RadRibbonView), new PropertyMetadata(true));

        private const double DefaultWidth = double.NaN;
        // Measured in DateTime ticks of 100 ns, so 5,000,000 ticks is 0.5 s between two presses of
        // the application button.
        internal static readonly long DoubleClickDuration = 5000000;

        private static readonly DependencyPropertyKey IsHostedInRibbonWindowPropertyKey;
        private ResizeMode windowResizeMode = ResizeMode.CanResize;
        private BackstageAdorner backstageAdorner;
        private double lastWindowWidth;
        private double lastWindowHeight;
        private double initialWindowMinHeight;
        private double initialWindowMinWidth;
        private FrameworkElement topLevelElement;
        private bool isBackstageAdornerCreated;
        private Window parentWindow;
        private int lastSelectedIndex = -1;
        private bool isBackstageInitiallyOpen;
        private bool isToolBarEnabled = true;
        private bool shouldChangeIsRibbonMinimizable = true;

        private bool isInitialSelection = true;
        private Grid rootPanel;
        private ContentPresenter aboveToolBarHostElement;
        private ContentPresenter belowToolBarHostElement;
        private ContentPresenter selectedTabContent;
        private ContentPresenter selectedTabContentPopup;
        private RibbonScrollViewer tabsScrollViewer;
        private Panel contextualGroupsHeadersPanel;
        private List<Brush> contextualColors;
        private int contextualGroupColorIndex;
        private long lastAppButtonDown;
        private bool isRibbonMinimizable;
        private bool isCollectionChanged;
        private RadRibbonTab firstVisibleContextualTab;
        private bool isLoaded;
        private Panel ribbonTitleBarPanel;

        static RadRibbonView()
        {
            IsHostedInRibbonWindowPropertyKey = DependencyProperty.RegisterReadOnly(
                "IsHostedInRibbonWindow",
                typeof(bool),
                typeof(RadRibbonView),
                new FrameworkPropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonView), new FrameworkPropertyMetadata(typeof(RadRibbonView)));
            IsHostedInRibbonWindowProperty = IsHostedInRibbonWindowPropertyKey.DependencyProperty;
        }

        /// <summary>
        /// Initializes a new instance of the RadRibbonView class.
        /// </summary>
        public RadRibbonView()
        {
            TelerikLicense.Verify(this);

            base.CanSelectMultipleItems = false;
            // This keeps the value that is restored after the backstage in line with the default
            // of IsMinimizable.
            this.isRibbonMinimizable = this.IsMinimizable;
            ContextualGroupCollection contextualGroups = new ContextualGroupCollection();
            this.SetValue(RadRibbonView.ContextualGroupsProperty, contextualGroups);
            ((INotifyCollectionChanged)contextualGroups).CollectionChanged += this.ContextualGroups_CollectionChanged;

            this.contextualColors = new List<Brush>() 
            {
                new SolidColorBrush() { Color = Color.FromArgb(255, 255, 100, 100) },
                new SolidColorBrush() { Color = Color.FromArgb(255, 135, 174, 211) }, 
                new SolidColorBrush() { Color = Color.FromArgb(255, 228, 107, 107) },
                new SolidColorBrush() { Color = Color.FromArgb(255, 193, 237, 63) }, 
                new SolidColorBrush() { Color = Color.FromArgb(255, 26, 239, 255) } 
            };
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.RadRibbonView_SizeChanged);
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
            this.AddHandler(Mouse.MouseWheelEvent, new MouseWheelEventHandler(this.OnMouseWheel), false);
        }

		/// <summary>
		/// Occurs when the drop-down is opened. 
		/// </summary>
		[Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override event DropDownEventHandler DropDownOpened
        {
            add
            {
                base.AddHandler(RadTabControlBase.DropDownOpenedEvent, value);
            }
            remove
            {
                base.RemoveHandler(RadTabControlBase.DropDownOpenedEvent, value);
            }
        }

		/// <summary>
		/// Occurs when the drop-down is closed. 
		/// </summary>
		[Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override event DropDownEventHandler DropDownClosed
        {
            add
            {
                base.AddHandler(RadTabControlBase.DropDownClosedEvent, value);
            }
            remove
            {
                base.RemoveHandler(RadTabControlBase.DropDownClosedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the quick access toolbars position is changed. 
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> ToolBarPositionChanged
        {
            add
            {
                base.AddHandler(ToolBarPositionChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(ToolBarPositionChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the IsCollapsed value is changed. 
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> CollapsedChanged
        {
            add
            {
                base.AddHandler(CollapsedChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(CollapsedChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the IsMinimized value is changed. 
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> MinimizedChanged
        {
            add
            {
                base.AddHandler(MinimizedChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(MinimizedChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs before the IsMinimized value is changed. 
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> PreviewMinimizedChanged
        {
            add
            {
                base.AddHandler(PreviewMinimizedChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(PreviewMinimizedChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the IsMinimizedPopupOpen value is changed. 
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> MinimizedPopupOpenStateChanged
        {
            add
            {
                base.AddHandler(MinimizedPopupStateChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(MinimizedPopupStateChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the Application Button is double-clicked. 
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> ApplicationButtonDoubleClick
        {
            add
            {
                base.AddHandler(ApplicationButtonDoubleClickEvent, value);
            }
            remove
            {
                base.RemoveHandler(ApplicationButtonDoubleClickEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the IsApplicationMenuOpen property is changed. 
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> ApplicationMenuOpenStateChanged
        {
            add
            {
                base.AddHandler(ApplicationMenuOpenStateChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(ApplicationMenuOpenStateChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the HelpButton is clicked. 
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> HelpRequested
        {
            add
            {
                base.AddHandler(HelpRequestedEvent, value);
            }
            remove
            {
                base.RemoveHandler(HelpRequestedEvent, value);
            }
        }

        /// <summary>
        /// Occurs before the tab content popup is opened if the IsMinimized property is true 
        /// </summary>
        public event RadRoutedEventHandler PreviewPopupOpened
        {
            add
            {
                base.AddHandler(PreviewPopupOpenedEvent, value);
            }
            remove
            {
                base.RemoveHandler(PreviewPopupOpenedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the tab content popup is opened if the IsMinimized property is true
        /// </summary>
        public event RoutedEventHandler PopupOpened
        {
            add
            {
                base.AddHandler(PopupOpenedEvent, value);
            }
            remove
            {
                base.RemoveHandler(PopupOpenedEvent, value);
            }
        }

        /// <summary>
        /// Gets or sets the HelpCommand 
        /// </summary>
        public ICommand HelpCommand
        {
            get { return (ICommand)GetValue(HelpCommandProperty); }
            set { SetValue(HelpCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HelpCommandParameter.
        /// </summary>
        public object HelpCommandParameter
        {
            get { return GetValue(HelpCommandParameterProperty); }
            set { SetValue(HelpCommandParameterProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HelpCommandTarget.
        /// </summary>
        public UIElement HelpCommandTarget
        {
            get { return (UIElement)GetValue(HelpCommandTargetProperty); }
            set { SetValue(HelpCommandTargetProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the RadRibbonView is in minimized mode
        /// </summary>
        public bool IsMinimized
        {
            get { return (bool)this.GetValue(IsMinimizedProperty); }
            set { this.SetValue(IsMinimizedProperty, value); }
        }

        /// <summary>
        /// Gets whether RadRibbonView is collapsed
        /// </summary>
        public bool IsCollapsed
        {
            get { return (bool)this.GetValue(IsCollapsedProperty); }
            private set { this.SetValue(IsCollapsedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the QuickAccessToolBar associated with the RadRibbonView
        /// </summary>
        public QuickAccessToolBar QuickAccessToolBar
        {
            get { return (QuickAccessToolBar)this.GetValue(QuickAccessToolBarProperty); }
            set { this.SetValue(QuickAccessToolBarProperty, value); }
        }

        /// <summary>
        /// Gets or sets the position of the associated QuickAccessToolBar
        /// </summary>
        public QuickAccessToolBarPosition QuickAccessToolBarPosition
        {
            get { return (QuickAccessToolBarPosition)this.GetValue(QuickAccessToolBarPositionProperty); }
            set { this.SetValue(QuickAccessToolBarPositionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image source of the ApplicationButton
        /// </summary>
        public ImageSource ApplicationButtonImageSource
        {
            get { return (ImageSource)this.GetValue(ApplicationButtonImageSourceProperty); }
            set { this.SetValue(ApplicationButtonImageSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content of the ApplicationButton
        /// </summary>
        public object ApplicationButtonContent
        {
            get { return this.GetValue(ApplicationButtonContentProperty); }
            set { this.SetValue(ApplicationButtonContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the ApplicationButton
        /// </summary>
        public Style ApplicationButtonStyle
        {
            get { return (Style)this.GetValue(ApplicationButtonStyleProperty); }
            set { this.SetValue(ApplicationButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets a collection of RadRibbonContextualGroup instances
        /// </summary>
        public ContextualGroupCollection ContextualGroups
        {
            get { return (ContextualGroupCollection)this.GetValue(ContextualGroupsProperty); }
        }

        /// <summary>
        /// Gets or sets the style of the HelpButton
        /// </summary>
        public Style HelpButtonStyle
        {
            get { return (Style)this.GetValue(HelpButtonStyleProperty); }
            set { this.SetValue(HelpButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content at the right side of the items. 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        public override ControlTemplate RightTemplate
        {
            get
            {
                return base.RightTemplate;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the content alignment on the whole TabStrip
        /// </summary>
        [Obsolete("This property will be removed.", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override TabStripAlign Align
        {
            get
            {
                return base.Align;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether re-ordering can occur for tabs
        /// </summary>
        [Obsolete("This property will be removed.", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool AllowDragOverTab
        {
            get
            {
                return base.AllowDragOverTab;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether the action "drag to re-arrange" should be enabled. 
        /// </summary>
        [Obsolete("This property will be removed.", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool AllowDragReorder
        {
            get
            {
                return base.AllowDragReorder;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether all tabs should have equal height. 
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property will be removed.", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool AllTabsEqualHeight
        {
            get
            {
                return base.AllTabsEqualHeight;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to display the content of the selected tab. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override DataTemplate ContentTemplate
        {
            get
            {
                return base.ContentTemplate;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets a custom DataTemplateSelector that lets you substitute a data template based on custom rules. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override DataTemplateSelector ContentTemplateSelector
        {
            get
            {
                return base.ContentTemplateSelector;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the Style property of the DropDown Button of the RadTabControl in the RightTemplate, usually a ComboBox or Listbox. 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        override public Style DropDownButtonStyle
        {
            get
            {
                return base.DropDownButtonStyle;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets a property path to the value for the control to display in the popup. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        [Browsable(false)]
        public override string DropDownDisplayMemberPath
        {
            get
            {
                return base.DropDownDisplayMemberPath;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets how the drop-down should work. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        [Browsable(false)]
        public override TabControlDropDownDisplayMode DropDownDisplayMode
        {
            get
            {
                return base.DropDownDisplayMode;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the Style property of the Drop Down Panel
        /// </summary>
        [Obsolete("This property will be removed.", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override Style DropDownStyle
        {
            get
            {
                return base.DropDownStyle;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether the content in inactive state should be kept in its current state or be deactivated. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool IsContentPreserved
        {
            get
            {
                return base.IsContentPreserved;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether the drop-down is already opened. 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        public override bool IsDropDownOpen
        {
            get
            {
                return base.IsDropDownOpen;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to display the content popup of the corresponding item. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        [Browsable(false)]
        public override DataTemplate ItemDropDownContentTemplate
        {
            get
            {
                return base.ItemDropDownContentTemplate;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets a custom DataTemplateSelector that lets you substitute a data template based on custom rules. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        [Browsable(false)]
        public override DataTemplateSelector ItemDropDownContentTemplateSelector
        {
            get
            {
                return base.ItemDropDownContentTemplateSelector;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the content above or at left side of the items depending on the tab direction. 
        /// </summary>
        [Obsolete("This property will be removed.", false)]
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
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets how tabs should react when not enough space is available. 
        /// </summary>
        [Obsolete("This property will be removed.", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override TabOverflowMode OverflowMode
        {
            get
            {
                return base.OverflowMode;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether tabs should be reordered in more row below the content. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool ReorderTabRows
        {
            get
            {
                return base.ReorderTabRows;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether Long, Tablet mode is enabled for scrolling. 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        public override TabControlScrollMode ScrollMode
        {
            get
            {
                return base.ScrollMode;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the content below the ButtonsPanel, Usually used by the Tablet or the Scroller mode. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override object SelectedContent
        {
            get
            {
                return base.SelectedContent;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to display SelectedContent. 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override DataTemplate SelectedContentTemplate
        {
            get
            {
                return base.SelectedContentTemplate;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets a custom DataTemplateSelector that lets you substitute a data template based on custom rules. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override DataTemplateSelector SelectedContentTemplateSelector
        {
            get
            {
                return base.SelectedContentTemplateSelector;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether the SelectedContentTemplate should be reapplied after selection changed. 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool SupressSelectedContentTemplateReapplying
        {
            get
            {
                return base.SupressSelectedContentTemplateReapplying;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the direction tabbing is taking place in. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Obsolete("This property will be removed.", false)]
        public override Orientation TabOrientation
        {
            get
            {
                return base.TabOrientation;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the location of the tab items in the control. 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This property will be removed.", false)]
        public override Dock TabStripPlacement
        {
            get
            {
                return base.TabStripPlacement;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the content above or at left side of the items depending on the tab direction. 
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property will be removed.", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override ControlTemplate TopTemplate
        {
            get
            {
                return base.TopTemplate;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the content below or at the right side of the items depending on the tab direction. 
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property will be removed.", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override ControlTemplate BottomTemplate
        {
            get
            {
                return base.BottomTemplate;
            }
            set
            {
                //not supported in RVM
                return;
            }
        }

        /// <summary>
        /// Gets or sets the style for the tabs associated with a contextual group
        /// </summary>
        public Style ContextualTabsStyle
        {
            get { return (Style)this.GetValue(ContextualTabsStyleProperty); }
            set { this.SetValue(ContextualTabsStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style for the contextual groups
        /// </summary>
        public Style ContextualGroupsStyle
        {
            get { return (Style)this.GetValue(ContextualGroupsStyleProperty); }
            set { this.SetValue(ContextualGroupsStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the windows minimize button
        /// </summary>
        public Style MinimizeButtonStyle
        {
            get { return (Style)this.GetValue(MinimizeButtonStyleProperty); }
            set { this.SetValue(MinimizeButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the window title
        /// </summary>
        public Style WindowTitleStyle
        {
            get { return (Style)this.GetValue(WindowTitleStyleProperty); }
            set { this.SetValue(WindowTitleStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the ribbon groups presenter
        /// </summary>
        public Style RibbonGroupsPresenterStyle
        {
            get { return (Style)this.GetValue(RibbonGroupsPresenterStyleProperty); }
            set { this.SetValue(RibbonGroupsPresenterStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the clipping element for the backstage.
        /// If set backstage will be cliped to this element.
        /// Otherwise if it's left null we will clip the backstage to the root.
        /// </summary>
        public FrameworkElement BackstageClippingElement
        {
            get { return (FrameworkElement)this.GetValue(BackstageClippingElementProperty); }
            set { this.SetValue(BackstageClippingElementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility of the ApplicationButton
        /// </summary>
        public Visibility ApplicationButtonVisibility
        {
            get { return (Visibility)this.GetValue(ApplicationButtonVisibilityProperty); }
            set { this.SetValue(ApplicationButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility of the titleBar
        /// </summary>
        public Visibility TitleBarVisibility
        {
            get { return (Visibility)this.GetValue(TitleBarVisibilityProperty); }
            set { this.SetValue(TitleBarVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility of the window minimize button
        /// </summary>
        public Visibility MinimizeButtonVisibility
        {
            get { return (Visibility)this.GetValue(MinimizeButtonVisibilityProperty); }
            set { this.SetValue(MinimizeButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the application that is used if the IconTemplate is not set
        /// </summary>
        public string ApplicationName
        {
            get { return (string)this.GetValue(ApplicationNameProperty); }
            set { this.SetValue(ApplicationNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ApplicationMenu to be used for the RadRibbonView
        /// </summary>
        public ApplicationMenu ApplicationMenu
        {
            get { return (ApplicationMenu)this.GetValue(ApplicationMenuProperty); }
            set { this.SetValue(ApplicationMenuProperty, value); }
        }

        /// <summary>
        /// Gets or sets a <see cref="RadRibbonBackstage">Backstage</see>.
        /// </summary>
        public RadRibbonBackstage Backstage
        {
            get { return (RadRibbonBackstage)this.GetValue(BackstageProperty); }
            set { this.SetValue(BackstageProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the RadRibbonView is currently showing the Backstage/ApplicationMenu.
        /// </summary>
        public bool IsApplicationMenuOpen
        {
            get { return (bool)GetValue(IsApplicationMenuOpenProperty); }
            set { SetValue(IsApplicationMenuOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the RadRibbonView's tabs can be minimized by calling the ToggleButtons method/command
        /// </summary>
        public bool IsMinimizable
        {
            get { return (bool)this.GetValue(IsMinimizableProperty); }
            set { this.SetValue(IsMinimizableProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the RadRibbonView will change its state in response to a MouseWheel action
        /// </summary>
        public bool IsMouseWheelTabScrollingEnabled
        {
            get { return (bool)this.GetValue(IsMouseWheelTabScrollingEnabledProperty); }
            set { this.SetValue(IsMouseWheelTabScrollingEnabledProperty, value); }
        }

        /// <summary>
        /// Gets whether the RadRibbonView is showing a tabItem content when in Minimized mode
        /// </summary>
        public bool IsMinimizedPopupOpen
        {
            get { return (bool)this.GetValue(IsMinimizedPopupOpenProperty); }
            internal set { this.SetValue(IsMinimizedPopupOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the RadRibbonView is showing the Backstage
        /// </summary>
        public bool IsBackstageOpen
        {
            get { return (bool)this.GetValue(IsBackstageOpenProperty); }
            set { this.SetValue(IsBackstageOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the RadRibbonView's application button is enabled
        /// </summary>
        public bool IsApplicationButtonEnabled
        {
            get { return (bool)this.GetValue(IsApplicationButtonEnabledProperty); }
            set { this.SetValue(IsApplicationButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the parent window at which the RadRibbonView will collapse.
        /// </summary>
        public Size CollapseThresholdSize
        {
            get { return (Size)this.GetValue(CollapseThresholdSizeProperty); }
            set { this.SetValue(CollapseThresholdSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility of the window's help button
        /// </summary>
        public Visibility HelpButtonVisibility
        {
            get { return (Visibility)this.GetValue(HelpButtonVisibilityProperty); }
            set { this.SetValue(HelpButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image source of the HelpButton
        /// </summary>
        public ImageSource HelpButtonImageSource
        {
            get { return (ImageSource)this.GetValue(HelpButtonImageSourceProperty); }
            set { this.SetValue(HelpButtonImageSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title of the RadRibbonView, can be used with a RadRibbonWindow
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the additional content of a RadRibbonView's TabStrip
        /// </summary>
        public object TabStripAdditionalContent
        {
            get { return this.GetValue(TabStripAdditionalContentProperty); }
            set { this.SetValue(TabStripAdditionalContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background of the TitleBar
        /// </summary>
        public Brush TitleBarBackground
        {
            get { return (Brush)this.GetValue(TitleBarBackgroundProperty); }
            set { this.SetValue(TitleBarBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets the currently selected tab
        /// </summary>
        public RadRibbonTab SelectedTab
        {
            get { return (RadRibbonTab)this.GetValue(SelectedTabProperty); }
            private set { this.SetValue(SelectedTabProperty, value); }
        }

        /// <summary>
        /// Gets the effective height of the Content of the RadRibbonView
        /// </summary>
        public double ContentHeight
        {
            get { return (double)this.GetValue(ContentHeightProperty); }
            set { this.SetValue(ContentHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility of the WindowIcon from RadRibbonWindow when the ribbon view is hosted in one.
        /// </summary>
        public Visibility WindowIconVisibility
        {
            get { return (Visibility)this.GetValue(WindowIconVisibilityProperty); }
            set { this.SetValue(WindowIconVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the selected tab's content, when it has no DataContext of its own, takes the tab's.
        /// </summary>
        public bool PropagateItemDataContextToContent
        {
            get { return (bool)this.GetValue(PropagateItemDataContextToContentProperty); }
            set { this.SetValue(PropagateItemDataContextToContentProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the RadRibbonView is hosted in a RadRibbonWindow.
        /// </summary>
        public bool IsHostedInRibbonWindow
        {
            get { return (bool)this.GetValue(IsHostedInRibbonWindowProperty); }
            private set { this.SetValue(RadRibbonView.IsHostedInRibbonWindowPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the button in the RadRibbonView's title that toggles the application menu/backstage
        /// </summary>
        internal RadDropDownButton ApplicationButtonElement { get; private set; }

        /// <summary>
        /// Gets or sets the Popup used for showing the minimized version of the TabItem's content
        /// </summary>
        internal Popup RealPopup { get; set; }

        /// <summary>
        /// Gets a collection of all the contextual groups that are displaying their associated contextual tabs
        /// </summary>
        internal IEnumerable<RadRibbonContextualGroup> ActiveContextualGroups
        {
            get { return this.ContextualGroups.Where(g => g.IsActive); }
        }

        internal bool IsSelectionChanging { get; set; }
        internal WindowTitle WindowTitle { get; set; }
        internal RadToggleButton MinimizeButton { get; set; }
        internal RadButton HelpButton { get; set; }

        private Window Window
        {
            get { return Window.GetWindow(this); }
        }

        private bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary>
        /// Gets the template parts and attaches their handlers
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.IsHostedInRibbonWindow = this.CheckIsHostedInRibbonWindow();

            // The old template parts are detached before the new ones are read. This stops
            // content, contextual headers and handlers from staying on the old parts or being
            // attached twice when the template is reapplied.
            if (this.selectedTabContent != null)
            {
                this.selectedTabContent.Content = null;
            }

            if (this.contextualGroupsHeadersPanel != null)
            {
                foreach (RadRibbonContextualGroup group in this.ContextualGroups)
                {
                    if (this.contextualGroupsHeadersPanel.Children.Contains(group))
                    {
                        this.contextualGroupsHeadersPanel.Children.Remove(group);
                    }
                }
            }

            if (this.HelpButton != null)
            {
                this.HelpButton.Activate -= this.HelpButton_Click;
            }

            if (this.belowToolBarHostElement != null)
            {
                this.belowToolBarHostElement.Content = null;
            }

            if (this.aboveToolBarHostElement != null)
            {
                this.aboveToolBarHostElement.Content = null;
            }

            if (this.ApplicationButtonElement != null)
            {
                this.ApplicationButtonElement.DropDownContent = null;
                // A new delegate instance is used for removal, which works because delegates for
                // the same target and method compare equal.
                this.ApplicationButtonElement.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.AppButtonMouseDown));
            }

            if (this.tabsScrollViewer != null)
            {
                this.tabsScrollViewer.OffsetChanged -= this.TabsScrollViewer_OffsetChanged;
            }

            this.rootPanel = this.GetTemplateChild("RootPanel") as Grid;
            this.aboveToolBarHostElement = this.GetTemplateChild("AboveToolBarHost") as ContentPresenter;
            this.belowToolBarHostElement = this.GetTemplateChild("BelowToolBarHost") as ContentPresenter;
            this.HelpButton = this.GetTemplateChild("HelpButton") as RadRibbonButton;
            this.ApplicationButtonElement = this.GetTemplateChild("ApplicationButton") as RadRibbonDropDownButton;
            this.selectedTabContent = this.GetTemplateChild("SelectedTabContent") as ContentPresenter;
            this.selectedTabContentPopup = this.GetTemplateChild("SelectedTabContentPopup") as ContentPresenter;
            this.contextualGroupsHeadersPanel = this.GetTemplateChild("ContextualGroupsHeaders") as Panel;
            this.ribbonTitleBarPanel = this.GetTemplateChild("RibbonTitleBarPanel") as Panel;
            this.tabsScrollViewer = this.GetTemplateChild("TabsScrollViewer") as RibbonScrollViewer;
            this.WindowTitle = this.GetTemplateChild("WindowTitle") as WindowTitle;
            this.MinimizeButton = this.GetTemplateChild("MinimizeButton") as RadToggleButton;

            if (this.Window != null)
            {
                this.ChangeRibbonWindowIconVisibility();
                if (this.aboveToolBarHostElement != null && this.Window is RadRibbonWindow)
                {
                    Binding marginBinding = new Binding()
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RadRibbonWindow), 1),
                        Path = new PropertyPath("IconVisibility"),
                        Converter = new VisibilityToThicknessConverter(),
                        FallbackValue = 0
                    };
                    BindingOperations.SetBinding(this.aboveToolBarHostElement, FrameworkElement.MarginProperty, marginBinding);
                }

                // The window minimum sizes are captured here so that HideBackstage can restore
                // them after the backstage has raised them.
                this.initialWindowMinHeight = this.Window.MinHeight;
                this.initialWindowMinWidth = this.Window.MinWidth;
            }

            if (this.tabsScrollViewer != null)
            {
                this.tabsScrollViewer.OffsetChanged += this.TabsScrollViewer_OffsetChanged;
            }

            if (this.HelpButton != null)
            {
                this.HelpButton.Activate += this.HelpButton_Click;
            }

            if (this.contextualGroupsHeadersPanel != null)
            {
                foreach (RadRibbonContextualGroup group in this.ContextualGroups)
                {
                    this.contextualGroupsHeadersPanel.Children.Add(group);
                }
            }

            this.InitializePopup();
            this.InitializeApplicationButton();
            this.ShowActiveContextualGroup();
            this.RenderQuickAccessToolBar();
            this.PropagateTheme();
            // Selection content and the backstage state are applied at Loaded priority, after the
            // item containers are generated.
            this.Dispatch(() =>
                {
                    this.ShowSelectedTab();
                    this.ToggleIsBackstageOpen();
                });
        }

        /// <summary>
        /// Re-applies the default style key of the RadRibbonView
        /// </summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonView));
        }

        /// <summary>
        /// Toggles the IsMiminized property
        /// </summary>
        internal void TryToggleIsMinimized()
        {
            if (IsMinimizable)
            {
                // Toggling is only requested here. The coercion still applies and can veto the
                // change through PreviewMinimizedChanged.
                this.IsMinimized = !this.IsMinimized;
            }
        }

        /// <summary>
        /// Hides the contextual group visually;
        /// </summary>
        internal void HideContextualGroup(RadRibbonContextualGroup contextualGroup)
        {
            // The group Name must match the tabs' ContextualGroupName. A null Name throws in
            // ToString.
            string groupName = contextualGroup.GetValue(FrameworkElement.NameProperty).ToString();
            var tabs = this.GetContextualTabs(groupName).ToList();

            foreach (var tab in tabs)
            {
                tab.IsContextualTabVisible = false;
            }

            this.SetFirstContextualTab();
            // If the selected tab belonged to the hidden group, selecting index 0 forces a real
            // selection change so SelectedTab is updated. Otherwise only the index to restore
            // later is reset to 0.
            if (this.SelectedTab != null && this.SelectedTab.ContextualGroupName == groupName)
            {
                // this ensures the SelectedTab is updated properly by triggering selection change
                base.SelectedIndex = 0;
            }
            else
            {
                this.lastSelectedIndex = 0;
            }
            
            contextualGroup.Visibility = Visibility.Collapsed;
            this.RefreshTitleBar();
        }

        /// <summary>
        /// This method is called when the backstage is hidden
        /// </summary>
        internal void HideBackstage()
        {
            if (this.IsInDesignMode)
            {
                return;
            }

            if (this.topLevelElement != null && this.backstageAdorner != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this.topLevelElement);
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(this.backstageAdorner);
                }

                this.isBackstageAdornerCreated = false;
            }

            if (this.Window != null && this.Backstage != null)
            {
                this.Window.MinHeight = this.initialWindowMinHeight;
                this.Window.MinWidth = this.initialWindowMinWidth;

                // The earlier size is restored only if the window still sits exactly at the
                // backstage minimum and was smaller than that before in both directions. That is
                // the case where opening the backstage forced the window to grow. If the user
                // resized the window while the backstage was open, that size is kept.
                if (this.Window.ActualHeight == this.Backstage.WindowMinHeight &&
                    this.Window.ActualWidth == this.Backstage.WindowMinWidth + 15 &&
                    this.lastWindowHeight < this.Window.ActualHeight &&
                    this.lastWindowWidth < this.Window.ActualWidth)
                {
                    this.Window.Height = this.lastWindowHeight;
                    this.Window.Width = this.lastWindowWidth;
                }

                // The grip mode was recorded by CalculateWindowSize. After it is reapplied, the
                // field is reset to CanResize so a later close does not reapply it again.
                if (this.windowResizeMode == ResizeMode.CanResizeWithGrip)
                {
                    this.Window.ResizeMode = ResizeMode.CanResizeWithGrip;
                    this.windowResizeMode = ResizeMode.CanResize;
                }
            }

            if (this.ApplicationButtonElement != null)
            {
                // KeepOpen is dropped for a moment so that IsOpen = false can take effect. It is
                // then set back so the backstage button stays open on later clicks.
                this.ApplicationButtonElement.KeepOpen = false;
                this.ApplicationButtonElement.IsOpen = false;
                this.ApplicationButtonElement.KeepOpen = true;
            }

            if (this.QuickAccessToolBar != null)
            {
                this.QuickAccessToolBar.IsEnabled = this.isToolBarEnabled;
            }

            // This restores the minimizable state that ShowBackstage saved before it forced
            // IsMinimizable to false.
            this.IsMinimizable = this.isRibbonMinimizable;
            if (!this.IsMinimized)
            {
                this.RestoreSelectionState();
            }
        }

        /// <summary>
        /// Sets the Background property of the associated tabs
        /// </summary>
        internal void ChangeContextualGroupColor(RadRibbonContextualGroup contextualGroup, Brush groupColor = null)
        {
            string groupName = contextualGroup.GetValue(FrameworkElement.NameProperty).ToString();
            // An explicit color wins. Only a null color takes the next one in turn from the
            // palette.
            groupColor = groupColor ?? this.GetContextualGroupColor();

            foreach (RadRibbonTab tab in this.GetContextualTabs(groupName))
            {
                tab.Background = groupColor;
            }
        }

        internal Brush GetContextualGroupColor()
        {
            // Colors are handed out in turn and wrap around the five brushes. For example, the 8th
            // request uses index 7 % 5 = 2. The counter only grows.
            return this.contextualColors[this.contextualGroupColorIndex++ % this.contextualColors.Count];
        }

        /// <summary>
        /// Shows teh contextual group's associated tabs and updates the set header properties
        /// </summary>
        internal void ShowContextualGroup(RadRibbonContextualGroup contextualGroup)
        {
            string groupName = contextualGroup.GetValue(FrameworkElement.NameProperty).ToString();

            bool selectionSet = false;
            int selectedIndex = 0;
            var itemContainers = this.GetContainers<RadRibbonTab>().ToList();

            foreach (RadRibbonTab tab in this.GetContextualTabs(groupName))
            {
                tab.IsContextualTabVisible = true;

                // manually cloning the style is the only way to bind to the ContextualTabsStyle
                Style tabStyle = new Style(typeof(RadRibbonTab));
                tabStyle.BasedOn = this.ContextualTabsStyle;
                if (tab.Style != null)
                {
                    foreach (var setter in tab.Style.Setters)
                    {
                        if (!tabStyle.Setters.Contains(setter))
                        {
                            tabStyle.Setters.Add(setter);
                        }
                    }
                }

                tab.Style = tabStyle;

                if (contextualGroup.Color != null)
                {
                    tab.Background = contextualGroup.Color;
                }

                // The first contextual tab becomes the selection candidate unless the ribbon is
                // minimized. A tab of the group that is already selected always overrides the
                // candidate.
                if ((!selectionSet && !this.IsMinimized) || tab.IsSelected)
                {
                    selectedIndex = itemContainers.IndexOf(tab);
                    selectionSet = true;
                }
            }

            // The selection moves only when the backstage is closed, the ribbon is not minimized
            // and the group asks for it. If the candidate tab is hidden, selection falls back to
            // index 0.
            if (!this.IsBackstageOpen && !this.IsMinimized && contextualGroup.SelectFirstTabOnActivation &&
                itemContainers != null && selectedIndex > -1 && selectedIndex < itemContainers.Count)
            {
                var tab = itemContainers.ElementAt(selectedIndex);
                if (tab != null && tab.IsContextualTabVisible != null && tab.IsContextualTabVisible.Value)
                {
                    base.SelectedIndex = selectedIndex;
                }
                else
                {
                    base.SelectedIndex = 0;
                }
            }

            this.SetFirstContextualTab();
            contextualGroup.Visibility = Visibility.Visible;
            this.RefreshTitleBar();
            this.UpdateContextualGroupsMarginOffset();
        }

        /// <summary>
        /// Sets the first tablike contextual group for selection
        /// </summary>
        internal void SelectContextualGroup(RadRibbonContextualGroup contextualGroup)
        {
            RadRibbonTab tab =
                this.GetContainers<RadRibbonTab>().FirstOrDefault(t => t.ContextualGroupName == contextualGroup.Name);

            if (tab != null)
            {
                tab.IsSelected = true;
            }
        }

        /// <summary>
        /// Moves the contextual header to stay on top of the tabs.
        /// </summary>
        internal void ContextualTabSizeChanged(RadRibbonTab tab)
        {
            // Tabs that are not yet measured (width 0) are skipped, so the header does not shrink
            // to nothing during layout.
            if (tab.ActualWidth > 0)
            {
                double width = 0;
                var tabs = GetContextualTabs(tab.ContextualGroupName).ToArray();
                foreach (var contextualTab in tabs)
                {
                    width += contextualTab.ActualWidth + contextualTab.Margin.Left + contextualTab.Margin.Right;
                }

                if (tabs.Length > 0)
                {
                    // The summed width includes every tab's margins. The outer left margin of the
                    // first tab and the outer right margin of the last tab are removed, and they
                    // become the group's own margin below. For example, tabs 50 and 60 wide with
                    // margins of 2 on each side give 116 - 4 = 112.
                    width -= tabs[0].Margin.Left + tabs[tabs.Length - 1].Margin.Right;
                }

                var contextualGroup = this.ContextualGroups.FirstOrDefault(g => g.Name == tab.ContextualGroupName);
                if (contextualGroup != null)
                {
                    if (contextualGroup.IsFixedSize)
                    {
                        contextualGroup.Width = width;
                    }

                    if (tabs.Length > 0)
                    {
                        contextualGroup.Margin = new Thickness(tabs[0].Margin.Left, 0, tabs[tabs.Length - 1].Margin.Right, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the currently active contextual group and brings its tabs to the front
        /// </summary>
        internal void ShowActiveContextualGroup()
        {
            RadRibbonContextualGroup activeGroup = this.ContextualGroups.FirstOrDefault(g => g.IsActive);
            if (activeGroup != null)
            {
                // Showing the group is deferred until the tab containers exist and can be found.
                this.Dispatcher.BeginInvoke(new Action(() => this.ShowContextualGroup(activeGroup)));
            }
        }

        /// <summary>
        /// Gets the top of the first visible contextual tab
        /// </summary>
        internal double GetContextualTabsPosition()
        {
            double position = 0;
            if (this.firstVisibleContextualTab != null)
            {
                RibbonTabStripPanel tabStrip = this.tabsScrollViewer.FindChildByType<RibbonTabStripPanel>();

                if (tabStrip != null)
                {
                    try
                    {
                        // TransformToVisual can throw when the two elements do not share a visual
                        // tree. In that case the scroll viewer offset is just left out.
                        double offset = this.tabsScrollViewer.TransformToVisual(this).Transform(new Point(0, 0)).X;
                        position += offset;
                    }
                    catch
                    {
                        //handled for silverlight
                    }

                    foreach (var tab in tabStrip.Children.OfType<RadRibbonTab>())
                    {
                        // Hidden contextual tabs take no room, so they are not counted in the
                        // running width.
                        if (tab.IsContextualTab && tab.IsContextualTabVisible != null && !tab.IsContextualTabVisible.Value)
                        {
                            continue;
                        }

                        if (this.firstVisibleContextualTab == tab)
                        {
                            position += tab.Margin.Left;
                            break;
                        }
                        else
                        {
                            // Every visible tab before the first visible contextual tab adds its
                            // desired width. The first contextual tab adds only its left margin.
                            position += tab.DesiredSize.Width;
                        }
                    }
                }
            }

            // The result is in ribbon coordinates, shifted by the current horizontal scroll offset
            // of the tab strip, so contextual headers follow the scrolled tabs.
            return position - (this.tabsScrollViewer != null ? this.tabsScrollViewer.Offset : 0);
        }

        internal void ShowSelectedTab()
        {
            if (this.selectedTabContent == null || this.selectedTabContentPopup == null)
            {
                return;
            }

            if (this.IsMinimized)
            {
                // The popup content is sized to the ribbon's current width. SizeChanged closes the
                // popup, so a stale width is not kept on screen.
                this.selectedTabContentPopup.Width = this.ActualWidth;
                this.selectedTabContent.Content = null;
                this.selectedTabContent.Visibility = Visibility.Collapsed;
                if (this.SelectedTab != null)
                {
                    this.IsMinimizedPopupOpen = true;
                    this.SetTabContent(this.selectedTabContentPopup);
                    // Remembering the index lets the tab shown in the popup be selected again
                    // after the ribbon is restored.
                    this.lastSelectedIndex = base.SelectedIndex;
                }
                else
                {
                    this.IsMinimizedPopupOpen = false;
                }
            }
            else
            {
                this.IsMinimizedPopupOpen = false;
                this.selectedTabContentPopup.Content = null;
                this.selectedTabContent.Visibility = Visibility.Visible;
                if (this.SelectedTab != null)
                {
                    this.SetTabContent(this.selectedTabContent);
                }
                else
                {
                    // While the item collection is changing and items remain, the old content is
                    // left in place. This avoids a blank flash before the selection is restored.
                    if (this.Items.Count == 0 || !this.isCollectionChanged)
                    {
                        this.selectedTabContent.Content = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all tab items associated with a contextual category
        /// </summary>
        internal IEnumerable<RadRibbonTab> GetContextualTabs(string groupName)
        {
            foreach (RadRibbonTab container in this.GetContainers<RadRibbonTab>())
            {
                if (container != null && container.ContextualGroupName == groupName)
                {
                    yield return container;
                }
            }
        }

        /// <summary>
        /// Raises the ToolBarPositionChanged event
        /// </summary>
        protected internal virtual void OnToolBarPositionChanged(RadRoutedEventArgs e)
        {
            base.RaiseEvent(e);
        }

        /// <summary>
        /// Raises the MinimizedChanged event 
        /// </summary>
        protected internal virtual void OnMinimizedChanged(RadRoutedEventArgs e)
        {
            base.RaiseEvent(e);
        }

        /// <summary>
        /// Raises the CollapsedChanged event 
        /// </summary>
        protected internal virtual void OnCollapsedChanged(RadRoutedEventArgs e)
        {
            base.RaiseEvent(e);
        }

        /// <summary>
        /// Raises the HelpRequested event 
        /// </summary>
        protected internal virtual void OnHelpRequested(RadRoutedEventArgs e)
        {
            base.RaiseEvent(e);
        }

        /// <summary>
        /// Raises the ApplicationMenuOpenStateChanged event 
        /// </summary>
        protected internal virtual void OnApplicationMenuOpenStateChanged(RadRoutedEventArgs e)
        {
            base.RaiseEvent(e);
        }

        /// <summary>
        /// Raises the MinimizedPopupStateChanged event 
        /// </summary>
        protected internal virtual void OnMinimizedPopupStateChanged(RadRoutedEventArgs e)
        {
            base.RaiseEvent(e);
        }

        /// <summary>
        /// Creates a new RadRibbonTab
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadRibbonTab();
        }

        /// <summary>
        /// Checks if the specified item is of the correct type
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadRibbonTab;
        }

        /// <summary>
        /// Prepares the item container by setting its parent and binding it to the SelectedTab property
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            StyleManager.SetThemeFromParent(element, this);

            RadRibbonTab tab = element as RadRibbonTab;
            if (tab != null)
            {
                tab.ParentRibbon = this;

                // A contextual tab whose group is already active may be generated after the group
                // was shown. The group is shown again so this tab becomes visible.
                if (tab.IsContextualTab)
                {
                    if (this.ActiveContextualGroups.Any(g => g.Name == tab.ContextualGroupName))
                    {
                        this.ShowActiveContextualGroup();
                    }
                }
            }

            // Items that are selected before their container exists get SelectedTab set here, once
            // the container is prepared.
            if (base.SelectedItem == item)
            {
                this.SelectedTab = tab;
            }
        }

        /// <summary>
        /// Updates the collapsed state of RadRibbonView
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size result = base.MeasureOverride(availableSize);
            // The collapsed state is updated after the measure pass instead of inside it. Changing
            // IsCollapsed hides the root panel, which would itself invalidate layout.
            base.Dispatcher.BeginInvoke(new Action(() => this.UpdateCollapsedState()));

            return result;
        }

        /// <summary>
        /// Sets the SelectedTab
        /// </summary>
        protected override void OnSelectionChanged(RadSelectionChangedEventArgs e)
        {
            // IsSelectionChanging stops RestoreSelectionState from setting SelectedIndex again
            // while a selection change is in progress.
            this.IsSelectionChanging = true;
            // When a tab is picked while the backstage is open in minimized mode, the backstage
            // closes and the selection is cleared again. A minimized ribbon shows no selected tab
            // without its popup.
            if (this.IsBackstageOpen && this.IsMinimized && base.SelectedIndex >= 0)
            {
                this.IsBackstageOpen = false;
                this.PreserveAndResetSelectionState();
                this.IsMinimizedPopupOpen = false;
            }
            else
            {
                if (base.SelectedIndex >= 0)
                {
                    this.SelectedTab = base.ItemContainerGenerator.ContainerFromIndex(base.SelectedIndex) as RadRibbonTab;
                }
                else
                {
                    this.SelectedTab = null;
                }

                // Selecting a tab closes the backstage, except for the very first selection and
                // except when the backstage was requested open before loading. In those cases the
                // initial open state would be lost.
                if (this.SelectedTab != null && (!this.isBackstageInitiallyOpen || this.Backstage == null) && !this.isInitialSelection)
                {
                    this.IsBackstageOpen = false;
                }

                if (this.IsBackstageOpen)
                {
                    this.IsMinimizedPopupOpen = false;
                }
            }

            this.IsSelectionChanging = false;
            this.isInitialSelection = false;

            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Updates the shown tab content when no tab is selected
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // The flag tells ShowSelectedTab, which is reached through selection changes during
            // the base call, not to clear the shown content while items are being changed. It only
            // holds for the duration of base.OnItemsChanged.
            this.isCollectionChanged = true;
            base.OnItemsChanged(e);
            this.isCollectionChanged = false;

            // With no selection, nothing else refreshes the content area, so it is refreshed here.
            if (base.SelectedIndex == -1)
            {
                this.ShowSelectedTab();
            }
        }

        /// <summary>
        /// Closes the minimized popup on Escape key
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape is marked handled only in minimized mode. Otherwise it still bubbles up
                // to the host.
                e.Handled = this.IsMinimized;
                this.IsMinimizedPopupOpen = false;
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// Creates a new RadRibbonTab container
        /// </summary>
        protected override IRadTabItem GetContainer()
        {
            return new RadRibbonTab();
        }

        /// <summary>
        /// Sets the DefaultThemeStyle key
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonView));
        }

        /// <summary>
        /// Creates the automation peer for the RadRibbonView
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RibbonViewAutomationPeer(this);
        }

        /// <summary>
        /// Shows the newly selected select tab content
        /// </summary>
        private static void OnSelectedTabChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonView ribbon = d as RadRibbonView;
            if (ribbon != null)
            {
                ribbon.ShowSelectedTab();
            }
        }

        private static void OnIsMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonView ribbon = d as RadRibbonView;
            // Change handling and the MinimizedChanged event run only while IsMinimizable is true.
            // The coercion above keeps the value false otherwise.
            if (ribbon != null && ribbon.IsMinimizable)
            {
                ribbon.OnIsMinimizedChanged();
                ribbon.OnMinimizedChanged(new RadRoutedEventArgs(MinimizedChangedEvent, ribbon));
            }
        }


        private static void OnIsMinimizableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ribbon = d as RadRibbonView;
            // Only a user change is stored as the value to restore after the backstage. The
            // temporary change made by ShowBackstage is ignored.
            if (ribbon.shouldChangeIsRibbonMinimizable)
            {
                ribbon.isRibbonMinimizable = (bool)e.NewValue;
            }
        }

        private static void OnIsCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonView ribbon = d as RadRibbonView;
            if (ribbon != null)
            {
                ribbon.OnIsCollapsedChanged();
            }
        }

        /// <summary>
        /// Renders the QuickAccessToolBar and unrenders the old one
        /// </summary>
        private static void OnQuickAccessToolBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonView rv = (RadRibbonView)d;

            QuickAccessToolBar oldToolbar = e.OldValue as QuickAccessToolBar;
            if (oldToolbar != null)
            {
                // The old toolbar is marked as no longer hosted before the new one is rendered
                // into the hosts.
                oldToolbar.Position = QuickAccessToolBarPosition.NotHosted;
            }

            QuickAccessToolBar newToolBar = e.NewValue as QuickAccessToolBar;
            if (newToolBar != null)
            {
                newToolBar.RibbonView = rv;
            }

            rv.RenderQuickAccessToolBar();
        }

        /// <summary>
        /// Renders the QuickAccessToolBar
        /// </summary>
        private static void OnQuickAccessToolBarPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonView rv = (RadRibbonView)d;
            rv.RenderQuickAccessToolBar();
            rv.OnToolBarPositionChanged(new RadRoutedEventArgs(ToolBarPositionChangedEvent, rv));
        }

        /// <summary>
        /// Sets the RadRibbonView as the ApplicationMenu's Ribbon
        /// </summary>
        private static void OnApplicationMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var rv = (RadRibbonView)d;

            if (rv.Backstage != null)
            {
                // An application menu and a backstage are mutually exclusive. Setting one while
                // the other is set throws.
                throw new ArgumentException("You should not add a backstage if you use an application menu.");
            }

            ApplicationMenu menu = args.NewValue as ApplicationMenu;
            if (menu != null)
            {
                menu.Ribbon = rv;
            }

            if (rv.ApplicationButtonElement != null)
            {
                rv.ApplicationButtonElement.DropDownContent = menu;
            }
        }

        /// <summary>
        /// Sets the RadRibbonView as RadRibbonBackstage's Parent
        /// </summary>
        private static void OnBackstageChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var rv = (RadRibbonView)d;

            if (rv.ApplicationMenu != null)
            {
                // The same rule holds from the backstage side.
                throw new ArgumentException("You should not add an application menu if you use a backstage.");
            }

            RadRibbonBackstage backstage = args.NewValue as RadRibbonBackstage;
            if (backstage != null)
            {
                backstage.ParentRibbonView = rv;
            }
        }

        /// <summary>
        /// Closes the tab content popup and raises the ApplicationMenuOpenStateChanged event
        /// </summary>
        private static void OnIsApplicationMenuOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonView rv = d as RadRibbonView;
            if ((bool)e.NewValue)
            {
                rv.IsMinimizedPopupOpen = false;
            }

            rv.OnApplicationMenuOpenStateChanged(new RadRoutedEventArgs(ApplicationMenuOpenStateChangedEvent, rv));
            if (rv.ApplicationButtonElement != null)
            {
                ApplicationButtonAutomationPeer peer = UIElementAutomationPeer.FromElement(rv.ApplicationButtonElement) as ApplicationButtonAutomationPeer;

                if (peer != null)
                {
                    // The automation peer is given expanded and collapsed states. Expanded equals
                    // open, so each state is the negation of the open flag.
                    peer.RaiseExpandCollapseAutomationEvent(!(bool)e.OldValue, !(bool)e.NewValue);
                }
            }
        }

        /// <summary>
        /// Opens/Closes the RealPopup and invokes the necessary events
        /// </summary>
        private static void OnIsMinimizedPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonView rv = d as RadRibbonView;
            bool popupOpen = (bool)e.NewValue;
            if (popupOpen)
            {
                RadRoutedEventArgs args = rv.RaisePreviewPopupOpened();
                // A handled preview vetoes the opening. The property is set straight back to
                // false, which re-enters this callback on the closing path and raises the state
                // event for it.
                if (args.Handled)
                {
                    rv.IsMinimizedPopupOpen = false;
                    return;
                }

                if (rv.RealPopup != null)
                {
                    rv.RealPopup.IsOpen = true;
                }

                rv.RaiseEvent(new RadRoutedEventArgs(PopupOpenedEvent, rv));
            }
            else if (rv.RealPopup != null)
            {
                rv.RealPopup.IsOpen = false;
            }

            rv.OnMinimizedPopupStateChanged(new RadRoutedEventArgs(MinimizedPopupStateChangedEvent, rv));
        }

        /// <summary>
        /// Opens/Closes the Backstage if there is any
        /// </summary>
        private static void OnIsBackstageOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rv = d as RadRibbonView;
            if (rv != null)
            {
                // Before Loaded, or before the template provides the application button, an open
                // request is only recorded. OnLoaded then shows the backstage once.
                if (rv.ApplicationButtonElement != null && rv.isLoaded)
                {
                    rv.ToggleIsBackstageOpen();
                    ApplicationButtonAutomationPeer peer = UIElementAutomationPeer.FromElement(rv.ApplicationButtonElement) as ApplicationButtonAutomationPeer;

                    if (peer != null)
                    {
                        peer.RaiseExpandCollapseAutomationEvent(!(bool)e.OldValue, !(bool)e.NewValue);
                    }
                }
                else if (rv.IsBackstageOpen)
                {
                    // The flag is consumed in OnLoaded and also keeps the first selection change
                    // from closing the backstage.
                    rv.isBackstageInitiallyOpen = true;
                }
            }
        }

        /// <summary>
        /// Updates the RadRibbonView's Collapsed state
        /// </summary>
        private static void OnCollapseThresholdSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonView ribbon = d as RadRibbonView;
            if (ribbon != null)
            {
                ribbon.UpdateCollapsedState();
            }
        }

        private static object OnCoerceIsMinimized(DependencyObject sender, object value)
        {
            RadRibbonView ribbon = (RadRibbonView)sender;
            bool newValue = (bool)value;
            // While not minimizable, IsMinimized is always coerced to false, whatever value is
            // set.
            if (!ribbon.IsMinimizable)
            {
                return false;
            }

            RadRoutedEventArgs args = ribbon.RaisePreviewMinimizedChanged();
            if (args.Handled)
            {
                // A handled preview returns the opposite of the requested value, which is the
                // current value, so the change is cancelled. The MinimizedChanged callback then
                // does not fire, because the effective value does not change.
                return !newValue;
            }
            else
            {
                return value;
            }
        }

        private static object OnCoerceTitle(DependencyObject sender, object value)
        {
            RadRibbonView ribbon = (RadRibbonView)sender;
            Window window = ribbon.Window;

            // When no title is set, the hosting window's title is used. Coercion runs only when
            // Title is set or re-coerced, so a later change of the window title is not followed.
            if (window != null && string.IsNullOrEmpty(value as string))
            {
                return window.Title;
            }
            else
            {
                return value;
            }
        }

        private static void OnWindowIconVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ribbon = (RadRibbonView)d;

            // The window icon is only changed once the ribbon knows it is hosted in a ribbon
            // window. OnApplyTemplate sets that value.
            if (ribbon != null && ribbon.IsHostedInRibbonWindow)
            {
                ribbon.ChangeRibbonWindowIconVisibility();
            }
        }

        private void ToggleIsBackstageOpen()
        {
            if (this.Backstage != null)
            {
                if (this.IsBackstageOpen)
                {
                    this.ShowBackstage();
                }
                else
                {
                    this.HideBackstage();
                }
            }
        }

        private void UpdateContextualGroupsMarginOffset()
        {
            if (this.contextualGroupsHeadersPanel != null && this.tabsScrollViewer != null)
            {
                // The negative bottom margin pulls the contextual headers down over the tab strip
                // by its height, so headers sit above their tabs.
                this.contextualGroupsHeadersPanel.Margin = new Thickness(0, 0, 0, -this.tabsScrollViewer.ActualHeight);
            }
        }

        /// <summary>
        /// Gets the first visible contextual tab
        /// </summary>
        private void SetFirstContextualTab()
        {
            this.firstVisibleContextualTab = (from t in this.GetContainers<RadRibbonTab>()
                                              where t != null && t.IsContextualTab && t.IsContextualTabVisible != null && t.IsContextualTabVisible.Value == true 
                                              select t).FirstOrDefault();
        }

        /// <summary>
        /// Gets the content of the selected tab and sets it to the provided content presenter
        /// </summary>
        private void SetTabContent(ContentPresenter presenter)
        {
            // Content is assigned at Loaded priority, after the tab's container and template
            // exist. TryGetContent can fail on a tab that is not yet ready.
            this.Dispatch(() =>
                {
                    FrameworkElement content;
                    if (this.SelectedTab != null && presenter != null && this.SelectedTab.TryGetContent(out content))
                    {
                        presenter.Content = content;
                        // DataContext is bound to the tab only when the content has none of its
                        // own and propagation is enabled, so an explicit context is never
                        // overwritten.
                        if (content != null && content.DataContext == null && this.PropagateItemDataContextToContent)
                        {
                            Binding binding = new Binding()
                            {
                                Path = new PropertyPath("DataContext"),
                                Source = this.SelectedTab
                            };
                            content.SetBinding(FrameworkElement.DataContextProperty, binding);
                        }
                    }
                });
        }

        private RadRoutedEventArgs RaisePreviewPopupOpened()
        {
            RadRoutedEventArgs args = new RadRoutedEventArgs(PreviewPopupOpenedEvent, this);
            this.RaiseEvent(args);

            return args;
        }

        private RadRoutedEventArgs RaisePreviewMinimizedChanged()
        {
            RadRoutedEventArgs args = new RadRoutedEventArgs(PreviewMinimizedChangedEvent, this);
            this.RaiseEvent(args);

            return args;
        }

        /// <summary>
        /// Calculates the Window's MinHeight & MinWidth and adds the Adorner
        /// </summary>
        private void ShowBackstage()
        {
            if (this.IsInDesignMode)
            {
                return;
            }

            if (!this.isBackstageAdornerCreated)
            {
                this.CreateBackstageAdorner();
            }

            this.CalculateWindowSize();

            if (this.ApplicationButtonElement != null)
            {
                this.ApplicationButtonElement.IsOpen = true;
            }

            if (this.QuickAccessToolBar != null)
            {
                this.isToolBarEnabled = this.QuickAccessToolBar.IsEnabled;
                this.QuickAccessToolBar.IsEnabled = false;
            }

            this.isRibbonMinimizable = this.IsMinimizable;
            // The guard makes OnIsMinimizableChanged skip the save. Without it, the temporary
            // false would overwrite isRibbonMinimizable, and HideBackstage would restore false
            // instead of the user's value.
            this.shouldChangeIsRibbonMinimizable = false;
            this.IsMinimizable = false;
            this.shouldChangeIsRibbonMinimizable = true;
            // The tab selection is cleared while the backstage is shown. The last index is kept so
            // that HideBackstage can restore it.
            this.PreserveAndResetSelectionState();
        }

        /// <summary>
        /// Calculates the Window's MinHeight & MinWidth
        /// </summary>
        private void CalculateWindowSize()
        {
            if (this.Window != null)
            {
                this.lastWindowHeight = this.Window.ActualHeight;
                this.lastWindowWidth = this.Window.ActualWidth;

                if (this.Backstage != null)
                {
                    this.Window.MinHeight = this.Backstage.WindowMinHeight;
                    // The extra 15 must match the "+ 15" test in HideBackstage, or the window size
                    // is never restored when the backstage closes.
                    this.Window.MinWidth = this.Backstage.WindowMinWidth + 15;
                }

                if (this.Window.ResizeMode == ResizeMode.CanResizeWithGrip)
                {
                    this.windowResizeMode = ResizeMode.CanResizeWithGrip;
                }
            }
        }

        /// <summary>
        /// Creates the Adorner that will be used to show the Backstage
        /// </summary>
        private void CreateBackstageAdorner()
        {
            FrameworkElement parent = this;
            this.topLevelElement = this;

            // this is to ensure the Backstage if not clipped if this.BackstageClippingElement is not set
            if (this.BackstageClippingElement == null)
            {
                // Without a clipping element, the adorner goes on the last element whose Parent is
                // not null, the one just below the logical root. The backstage is then clipped
                // only by that element.
                while (parent.Parent != null)
                {
                    this.topLevelElement = parent;
                    parent = parent.Parent as FrameworkElement;
                }
            }
            else
            {
                this.topLevelElement = this.BackstageClippingElement;
            }


            if (this.ApplicationButtonElement != null)
            {
                // The backstage is placed just below the application button, measured in the
                // coordinates of the adorned element.
                double yOffset = this.ApplicationButtonElement.TranslatePoint(
                    new Point(0, this.ApplicationButtonElement.ActualHeight), this.topLevelElement).Y;

                this.backstageAdorner = new BackstageAdorner(this.topLevelElement, this.Backstage, yOffset);

                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this.topLevelElement);
                if (adornerLayer != null)
                {
                    adornerLayer.Add(this.backstageAdorner);
                }

                // The flag is set only when the button exists. Without the button, every open
                // attempts to create the adorner again.
                this.isBackstageAdornerCreated = true;
            }
        }

        /// <summary>
        /// Handles RadRibbonView resizing
        /// </summary>
        private void RadRibbonView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // when the RadRibbonView's size is changed the popup is not positioned properly
            this.IsMinimizedPopupOpen = false;
            this.UpdateContextualGroupsMarginOffset();
        }

        /// <summary>
        /// Handles the HelpButton click event
        /// </summary>
        private void HelpButton_Click(object sender, RadRoutedEventArgs args)
        {
            this.OnHelpRequested(new RadRoutedEventArgs(HelpRequestedEvent, this));
        }

        /// <summary>
        /// Refreshes the TitleBarPanel
        /// </summary>
        private void TabsScrollViewer_OffsetChanged(object sender, EventArgs e)
        {
            this.RefreshTitleBar();
        }

        /// <summary>
        /// Invalidates the RibbonTitleBarPanel's measure
        /// </summary>
        private void RefreshTitleBar()
        {
            if (this.ribbonTitleBarPanel != null)
            {
                this.ribbonTitleBarPanel.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Handles the Popup's opening
        /// </summary>
        private void InitializePopup()
        {
            if (this.IsInDesignMode)
            {
                return;
            }

            if (this.RealPopup != null)
            {
                this.RealPopup.Opened -= this.RealPopup_Opened;
                this.RealPopup.Closed -= this.RealPopup_Closed;
                this.RealPopup.KeyDown -= this.RealPopup_KeyDown;
            }

            this.RealPopup = this.GetTemplateChild("TabContentPopup") as Popup;
            if (this.RealPopup != null)
            {
                // StaysOpen is true, so the popup does not close on outside clicks. Closing is
                // done explicitly on Escape, window deactivation, resize, collapse and menu
                // opening.
                this.RealPopup.StaysOpen = true;
                this.RealPopup.Opened += this.RealPopup_Opened;
                this.RealPopup.Closed += this.RealPopup_Closed;
                this.RealPopup.KeyDown += this.RealPopup_KeyDown;
            }
        }

        /// <summary>
        /// Sets the IsMinimizedPopupOpen to true when RealPopup is opened
        /// </summary>
        private void RealPopup_Opened(object sender, EventArgs e)
        {
            this.IsMinimizedPopupOpen = true;
        }

        /// <summary>
        /// Renders the QuickAccessToolBar in the proper position
        /// </summary>
        private void RenderQuickAccessToolBar()
        {
            if (this.aboveToolBarHostElement != null)
            {
                this.aboveToolBarHostElement.Content = null;
            }

            if (this.belowToolBarHostElement != null)
            {
                this.belowToolBarHostElement.Content = null;
            }

            if (this.QuickAccessToolBar != null)
            {
                if (this.aboveToolBarHostElement != null && this.QuickAccessToolBarPosition == QuickAccessToolBarPosition.AboveRibbon)
                {
                    this.aboveToolBarHostElement.Content = this.QuickAccessToolBar;
                }
                else if (this.belowToolBarHostElement != null && this.QuickAccessToolBarPosition == QuickAccessToolBarPosition.BelowRibbon)
                {
                    this.belowToolBarHostElement.Content = this.QuickAccessToolBar;

                    // Below the ribbon the toolbar gets NaN, meaning auto width, instead of a
                    // width left over from the above position.
                    this.QuickAccessToolBar.Width = RadRibbonView.DefaultWidth;
                }

                // Any value other than AboveRibbon, including NotHosted, is reported to the
                // toolbar as BelowRibbon.
                this.QuickAccessToolBar.Position = this.QuickAccessToolBarPosition == QuickAccessToolBarPosition.AboveRibbon ? QuickAccessToolBarPosition.AboveRibbon : QuickAccessToolBarPosition.BelowRibbon;
            }
        }

        /// <summary>
        /// Re-evaluates the ThemeName property for named styles
        /// </summary>
        private void PropagateTheme()
        {
            if (this.ApplicationMenu != null)
            {
                StyleManager.SetThemeFromParent(this.ApplicationMenu, this);
            }

            if (this.Backstage != null)
            {
                StyleManager.SetThemeFromParent(this.Backstage, this);
            }

            if (this.QuickAccessToolBar != null)
            {
                StyleManager.SetThemeFromParent(this.QuickAccessToolBar, this);
            }
        }

        /// <summary>
        /// Closes the RealPopup on Escape key
        /// </summary>
        private void RealPopup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = this.IsMinimized;
                this.IsMinimizedPopupOpen = false;
            }
        }

        /// <summary>
        /// Closes the RealPopup on Window Deactivation
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.IsMinimizedPopupOpen = false;
        }

        /// <summary>
        /// Updates the backstage adorner rendering
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.IsBackstageOpen && this.backstageAdorner != null)
            {
                // The adorner is measured again after the window state change has been laid out.
                this.Dispatcher.BeginInvoke(new Action(() => this.backstageAdorner.InvalidateMeasure()));
            }
        }

        /// <summary>
        /// Handles the ApplicationButton's double click
        /// </summary>
        private void AppButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            long currentTicks = System.DateTime.Now.Ticks;
            // The first press compares against 0 and so never counts as a double click. The
            // backstage still toggles on every press, including the second press of a double
            // click.
            if (currentTicks - this.lastAppButtonDown < RadRibbonView.DoubleClickDuration)
            {
                base.RaiseEvent(new RadRoutedEventArgs(ApplicationButtonDoubleClickEvent, this));
            }

            if (this.Backstage != null)
            {
                this.IsBackstageOpen = !this.IsBackstageOpen;
            }

            this.lastAppButtonDown = currentTicks;
        }

        /// <summary>
        /// Updates the IsCollapsed property
        /// </summary>
        private void UpdateCollapsedState()
        {
            // when the backstage is open we do not want to collapse the ribbon
            if (this.IsBackstageOpen)
            {
                return;
            }

            FrameworkElement window = null;
            if (this.Window != null)
            {
                window = this.Window;
            }
            else
            {
                // Outside a Window, the size of the nearest FrameworkElement ancestor is used
                // instead.
                window = this.ParentOfType<FrameworkElement>();
            }

            if (window != null)
            {
                // The ribbon collapses if the window is below the threshold in either dimension.
                // With the default 300×250, a window 280 wide and 600 high collapses.
                this.IsCollapsed = window.ActualWidth < this.CollapseThresholdSize.Width || window.ActualHeight < this.CollapseThresholdSize.Height;
            }
        }

        /// <summary>
        /// Closes the TabContentPopup, unrenders the SelectedTabContentPopup
        /// or shows the SelectedTabContentPopup depending on the value of IsMinimized.
        /// </summary>
        private void OnIsMinimizedChanged()
        {
            // Minimizing clears the selection so no tab looks active until the user opens one in
            // the popup. Restoring brings back the last selected tab.
            if (this.IsMinimized)
            {
                this.IsDefaultItemSelected = false;
                this.PreserveAndResetSelectionState();
            }
            else
            {
                this.RestoreSelectionState();
            }

            if (this.QuickAccessToolBar != null)
            {
                this.QuickAccessToolBar.UpdateMinimizedState();
            }

            this.ShowSelectedTab();
        }

        /// <summary>
        /// Collapses/Shows the RadRibbonView's RootPanel
        /// </summary>
        private void OnIsCollapsedChanged()
        {
            if (this.rootPanel != null)
            {
                this.rootPanel.Visibility = this.IsCollapsed ? Visibility.Collapsed : Visibility.Visible;
                if (this.IsCollapsed)
                {
                    // A collapsed ribbon hides its root panel. Open popups and the menu are closed
                    // with it, so they are not left floating.
                    this.IsMinimizedPopupOpen = false;
                    this.IsApplicationMenuOpen = false;
                }
                
                this.OnCollapsedChanged(new RadRoutedEventArgs(CollapsedChangedEvent));
            }
        }

        private void PreserveAndResetSelectionState()
        {
            // Only a real index is remembered. A repeated reset while already at -1 keeps the
            // earlier saved index.
            if (base.SelectedIndex >= 0)
            {
                this.lastSelectedIndex = base.SelectedIndex;
            }

            base.SelectedIndex = -1;
        }

        private void RestoreSelectionState()
        {
            // Nothing is restored during a selection change or when a tab is already selected.
            // With no saved index, the first tab is used.
            if (this.IsSelectionChanging || base.SelectedIndex >= 0)
            {
                return;
            }

            if (this.lastSelectedIndex >= 0)
            {
                base.SelectedIndex = this.lastSelectedIndex;
            }
            else
            {
                base.SelectedIndex = 0;
            }
        }

        private void ContextualGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<RadRibbonContextualGroup>())
                {
                    item.RibbonView = this;
                    if (this.contextualGroupsHeadersPanel != null)
                    {
                        this.contextualGroupsHeadersPanel.Children.Add(item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<RadRibbonContextualGroup>())
                {
                    item.RibbonView = null;
                    if (this.contextualGroupsHeadersPanel != null)
                    {
                        this.contextualGroupsHeadersPanel.Children.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the IsMinimizedPopupOpen
        /// </summary>
        private void RealPopup_Closed(object sender, EventArgs e)
        {
            if (this.IsMinimized)
            {
                // When the minimized popup closes, the selection is cleared as well, so no tab
                // stays highlighted.
                base.SelectedIndex = -1;
            }

            this.IsMinimizedPopupOpen = false;
        }

        /// <summary>
        /// Initializes the ApplicationButtonElement DependencyProperty
        /// </summary>
        private void InitializeApplicationButton()
        {
            // binds the backstage DataContext to the ribbonview.DataContext so you may place the 
            // SelectedTa binding in the ribbonview and all children will inherit it
            if (this.ApplicationButtonElement != null)
            {
                if (this.Backstage != null)
                {
                    // KeepOpen stays true with a backstage, so the button does not close itself.
                    // The backstage is closed only through IsBackstageOpen.
                    this.ApplicationButtonElement.KeepOpen = true;
                    var binding = new Binding() { Source = this, Path = new PropertyPath("DataContext") };
                    this.Backstage.SetBinding(FrameworkElement.DataContextProperty, binding);
                }
                else if (this.ApplicationMenu != null)
                {
                    this.ApplicationButtonElement.KeepOpen = false;
                    this.ApplicationButtonElement.DropDownContent = this.ApplicationMenu;
                }

                // handledEventsToo is true because the drop-down button handles its own mouse
                // down. Without it, the double-click detection and backstage toggling would never
                // run.
                this.ApplicationButtonElement.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.AppButtonMouseDown), true);
            }
        }

        /// <summary>
        /// Calls base.OnMouseWheel and decides whether the event should be marked as handled
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs args)
        {
            // The handled flag is set before the base call, so base handling sees whether a tab
            // switch took place.
            args.Handled = this.ShouldHandleMouseWheel(args.Delta);
            base.OnMouseWheel(args);
        }

        private bool HandleMouseWheel(int delta)
        {
            // A positive delta, which is wheel up, moves to the previous tab. A negative delta
            // moves to the next tab.
            int change = delta > 0 ? -1 : 1;

            int newIndex = base.SelectedIndex + change;

            // At either end the wheel does nothing and the event stays unhandled, so an outer
            // scroller can still use it.
            if (newIndex < 0 || newIndex >= base.Items.Count)
            {
                return false;
            }

            // Hidden, disabled and inactive contextual tabs are skipped. A tab with no container
            // yet counts as selectable.
            while (!this.IsNextItemVisibleAndEnabled(newIndex))
            {
                newIndex += change;
                if (newIndex < 0 || newIndex >= base.Items.Count)
                {
                    return false;
                }
            }

            base.SelectedIndex = newIndex;
            return true;
        }

        private bool IsNextItemVisibleAndEnabled(int index)
        {
            RadRibbonTab tab = base.ItemContainerGenerator.ContainerFromIndex(index) as RadRibbonTab;
            bool isContextualTabVisible = false;
            if (tab != null)
            {
                if (tab.IsContextualTabVisible != null)
                {
                    isContextualTabVisible = tab.IsContextualTabVisible.Value;
                }
            }

            if (tab != null)
            {
                if (tab.Visibility != Visibility.Visible || !tab.IsEnabled || (tab.IsContextualTab && !isContextualTabVisible))
                {
                    return false;
                }
            }

            return true;
        }

        private bool ShouldHandleMouseWheel(int mouseWheelDelta)
        {
            // While the toolbar overflow is open, the wheel is left to it.
            bool isKeyTipsBackstageOpen = this.QuickAccessToolBar != null && this.QuickAccessToolBar.IsOverflowOpen;

            return !this.IsMinimized
                && this.IsMouseWheelTabScrollingEnabled
                && !this.IsBackstageOpen
                && !this.IsApplicationMenuOpen
                && !isKeyTipsBackstageOpen
                && this.HandleMouseWheel(mouseWheelDelta);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;

            // The window is kept so the same instance can be unsubscribed in OnUnloaded, even if
            // the ribbon has already left that window.
            this.parentWindow = Window.GetWindow(this);
            if (this.parentWindow != null)
            {
                this.parentWindow.Deactivated += this.Window_Deactivated;
                this.parentWindow.StateChanged += this.Window_StateChanged;
            }

            if (this.isBackstageInitiallyOpen)
            {
                this.ToggleIsBackstageOpen();
                this.isBackstageInitiallyOpen = false;
            }

            // The key tip service is created on every load when enabled.
            bool isRVKeyTipsEnabled = Telerik.Windows.Controls.RibbonView.KeyTipService.GetIsKeyTipsEnabled(this);
            if(isRVKeyTipsEnabled)
            {
                Telerik.Windows.Controls.RibbonView.KeyTipService.CreateKeyTipService(this);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.parentWindow != null)
            {
                this.parentWindow.Deactivated -= this.Window_Deactivated;
                this.parentWindow.StateChanged -= this.Window_StateChanged;
            }

            this.parentWindow = null;
        }

        private bool CheckIsHostedInRibbonWindow()
        {
            if (this.Window is RadRibbonWindow radRibbonWindow)
            {
                // Hosting is detected when the template is applied. The ribbon window is given the
                // chance to adjust this ribbon first.
                radRibbonWindow.ModifyRibbonView(this);
                return true;
            }

            return false;
        }

        private void ChangeRibbonWindowIconVisibility()
        {
            if (this.Window is RadRibbonWindow radRibbonWindow)
            {
                radRibbonWindow.IconVisibility = this.WindowIconVisibility;
            }
        }

        private void Dispatch(Action action)
        {
            this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
