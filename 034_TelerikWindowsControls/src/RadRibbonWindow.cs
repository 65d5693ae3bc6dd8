/*
 * Hosts a ribbon view in a WPF window whose title bar and frame come from a WindowChrome object
 * held in a shared resource dictionary. When the static IsWindowsThemeEnabled flag is on, the
 * window picks its control template and chrome from the system theme name and glass state. It runs
 * that choice again when the theme resource or the high-contrast setting changes. When the flag is
 * off, it loads a style for the application-wide theme instead. After loading, it finds a
 * descendant ribbon view, holds it through a weak reference, copies the title-bar style onto it
 * and shifts margins as the ribbon collapses or hides. Maximized windows share a static counter
 * that adds 4 units to the top of the process-wide frame thickness while at least one of them
 * stays maximized.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.RibbonView.Shell;
using Telerik.Windows.Controls.RibbonView.Shell.Standard;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// OnApplyTemplate looks these parts up with GetTemplateChild, plus a decorator named
    /// MaximizedWindowDecorator. A part the template lacks leaves its field null, and each use of
    /// that field checks for null first.
    /// </summary>
    [TemplatePart(Name = "PART_Icon", Type = typeof(Image))]
    [TemplatePart(Name = "PART_ClientAreaBorder", Type = typeof(Border))]
    [TemplatePart(Name = "PART_RootContentPresenter", Type = typeof(ContentPresenter))]
    public class RadRibbonWindow : Window, IThemable
    {
        /// <summary>
        /// The same 4 units serve as the maximized decorator margin, the top frame-thickness offset
        /// on maximize and with glass off, and the upward shift of the system menu when maximized.
        /// </summary>
        private const double MaximizedWindowHeightAddition = 4d;

        #region Fields

        /// <summary>
        /// Read-only. The static constructor fills this from CaptionButtonsReservedWidthPropertyKey
        /// after registering the key, and its default is 0.
        /// </summary>
        public static readonly DependencyProperty CaptionButtonsReservedWidthProperty;
        public static readonly DependencyProperty IconVisibilityProperty;
        public static readonly DependencyProperty IsUsingGlassProperty;
        public static readonly DependencyProperty TitleBarStyleProperty;
        public static readonly DependencyProperty WindowBackgroundProperty;

        /// <summary>
        /// Registered as SPChanged. Its value is never read. The constructor binds it to the
        /// high-contrast resource, so each change of that resource runs the coerce callback
        /// SystemParametersCallback, which reselects the template.
        /// </summary>
        static readonly DependencyProperty SystemPramatersChangedProperty;
        /// <summary>
        /// Private property that holds the theme name. Its change callback reruns template
        /// selection whenever the name actually changes.
        /// </summary>
        static readonly DependencyProperty ThemeProperty;

        private static readonly DependencyPropertyKey CaptionButtonsReservedWidthPropertyKey;
        private static readonly DependencyPropertyKey IsUsingGlassPropertyKey;

        /// <summary>
        /// One dictionary shared by all windows. SetDefaultStyleKey replaces it when the theme flag
        /// is off, and every window constructed after that reads its chrome objects from the
        /// replacement.
        /// </summary>
        private static ResourceDictionary dictionary;
       
        /// <summary>
        /// The default style, keyed by the window type in the dictionary loaded at class setup.
        /// OnCoerceStyle and the constructor use it.
        /// </summary>
        private static Style style;

        /// <summary>
        /// Set once per process and never cleared, so the glass-off frame offset in
        /// SetThemeTemplate is added only one time however many windows run that path.
        /// </summary>
        private static bool isGlassOffFrameOffsetApplied;

        /// <summary>
        /// Counts the windows that currently hold a maximized offset. The shared frame thickness
        /// gains 4 units when the count goes from 0 to 1 and loses them when it goes from 1 to 0.
        /// </summary>
        private static int maximizedWindowCount;
      
        /// <summary>
        /// Each instance reads the four chrome objects from the dictionary in its constructor.
        /// SetThemeTemplate, or the constructor when the flag is off, makes one of them the active
        /// WindowChrome.
        /// </summary>
        private WindowChrome aeroChrome;
        private WindowChrome nonAeroChrome;
        private WindowChrome genericChrome;
        private WindowChrome nonAeroCustomChrome;
        private Image icon;
        private ContentPresenter rootContentPresenter;
        private Border clientAreaBorder;
        /// <summary>
        /// Only when this decorator exists does SizeChanged adjust margins and the frame offset,
        /// and only then does the system menu shift up when maximized.
        /// </summary>
        private FrameworkElement maximizedWindowBorder;
        #endregion

        #region Constructor
        /// <summary>
        /// Setting IsWindowsThemeEnabled from outside runs this constructor first. It sets the flag
        /// to true, so an assignment of false made before the first window is created replaces that
        /// default. The order matters: properties are registered and metadata overridden before the
        /// dictionary and default style are loaded, and the read-only keys are registered before
        /// their public properties are taken from them.
        /// </summary>
        static RadRibbonWindow()
        {
            IconVisibilityProperty = DependencyProperty.Register("IconVisibility", typeof(Visibility), typeof(RadRibbonWindow), new UIPropertyMetadata(Visibility.Visible));
            TitleBarStyleProperty = DependencyProperty.Register("TitleBarStyle", typeof(Style), typeof(RadRibbonWindow), new PropertyMetadata(OnTitleBarStyleChanged));
            WindowBackgroundProperty = DependencyProperty.Register("WindowBackground", typeof(Brush), typeof(RadRibbonWindow), null);
            
            SystemPramatersChangedProperty = DependencyProperty.Register("SPChanged", typeof(bool), typeof(RadRibbonWindow),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null, SystemParametersCallback));
            ThemeProperty = DependencyProperty.Register("Theme", typeof(string), typeof(RadRibbonWindow),
                new FrameworkPropertyMetadata(string.Empty, OnThemeChangedCallback, null));
            CaptionButtonsReservedWidthPropertyKey = DependencyProperty.RegisterReadOnly("CaptionButtonsReservedWidth", typeof(double), typeof(RadRibbonWindow), new UIPropertyMetadata(0.0));
            IsUsingGlassPropertyKey = DependencyProperty.RegisterReadOnly("IsUsingGlass", typeof(bool), typeof(RadRibbonWindow), new UIPropertyMetadata(true));
            dictionary = new ResourceDictionary();
            IsWindowsThemeEnabled = true;
            // Both overrides install coerce callbacks, so every WindowStyle and Style assignment
            // on this type passes through OnCoerceWindowStyle or OnCoerceStyle.
            WindowStyleProperty.OverrideMetadata(typeof(RadRibbonWindow), new FrameworkPropertyMetadata(null, OnCoerceWindowStyle));
            StyleProperty.OverrideMetadata(typeof(RadRibbonWindow), new FrameworkPropertyMetadata(null, OnCoerceStyle));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonWindow), new FrameworkPropertyMetadata(typeof(RadRibbonWindow)));
            // Replaces the empty dictionary created above with the component dictionary. The
            // default style is then read from it by type key.
            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/RibbonWindow.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
            style = (Style)dictionary[typeof(RadRibbonWindow)];
            CaptionButtonsReservedWidthProperty = CaptionButtonsReservedWidthPropertyKey.DependencyProperty;
            IsUsingGlassProperty = IsUsingGlassPropertyKey.DependencyProperty;

            // Class-level bindings apply to every instance. Each handler ignores a sender that is
            // not a RadRibbonWindow.
            CommandManager.RegisterClassCommandBinding(typeof(RadRibbonWindow),
                new CommandBinding(SystemCommands.MinimizeWindowCommand, MinimizeWindowExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(RadRibbonWindow),
                new CommandBinding(SystemCommands.MaximizeWindowCommand, MaximizeWindowExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(RadRibbonWindow),
                new CommandBinding(SystemCommands.RestoreWindowCommand, RestoreWindowExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(RadRibbonWindow),
                new CommandBinding(SystemCommands.CloseWindowCommand, CloseWindowExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(RadRibbonWindow),
                new CommandBinding(SystemCommands.ShowSystemMenuCommand, SystemMenuExecuted));
        }

        /// <summary>
        /// Supplies the current system theme name. The constructor reads it once, and
        /// SetThemeTemplate reads it again on each glass-off pass.
        /// </summary>
        private SystemThemeControl themeName = new SystemThemeControl();
        /// <summary>
        /// Starts with no target, so ribbon lookups return null until ModifyRibbonView stores a
        /// ribbon view. Being weak, it does not keep the ribbon alive.
        /// </summary>
        private WeakReference ribbon = new WeakReference(null);
        /// <summary>
        /// Null until the first SizeChanged, which then records the state for the next comparison.
        /// </summary>
        private WindowState? previousWindowState = null;
        /// <summary>
        /// True while this window is counted in maximizedWindowCount. It keeps increments and
        /// decrements paired, so a repeated maximize or a second release has no effect.
        /// </summary>
        private bool hasMaximizedFrameOffset;

        public RadRibbonWindow()
        {
            TelerikLicense.Verify(this);

            // These lookups read the shared dictionary as it stands at construction, which is the
            // replaced dictionary if a window with the flag off has already initialized.
            this.aeroChrome = (WindowChrome)dictionary["AeroChrome"];
            this.nonAeroChrome = (WindowChrome)dictionary["NonAeroChrome"];
            this.genericChrome = (WindowChrome)dictionary["GenericChrome"];
            this.nonAeroCustomChrome = (WindowChrome)dictionary["NonAeroCustomChrome"];

            if (RadRibbonWindow.IsWindowsThemeEnabled)
            {
                // Theme is first tied to a component resource, then set from the system theme
                // name. Setting Style afterwards goes through OnCoerceStyle with that theme
                // already known.
                this.SetResourceReference(ThemeProperty, new ComponentResourceKey(typeof(RadRibbonWindow), "Theme"));
                this.Theme = this.themeName.Theme;
                this.Style = style;
                // Binding to the high-contrast resource is what triggers SystemParametersCallback
                // on each change of that setting.
                this.SetResourceReference(SystemPramatersChangedProperty, SystemParameters.HighContrastKey);
            }

            // The collapsed-changed event routes up from descendant ribbon views, so a collapse
            // anywhere below the window reaches OnCollapsedChanged.
            this.AddHandler(RadRibbonView.CollapsedChangedEvent, new RoutedEventHandler(this.OnCollapsedChanged));
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.SizeChanged += new SizeChangedEventHandler(this.RadRibbonWindow_SizeChanged);
            this.Closed += new EventHandler(this.RadRibbonWindow_Closed);

            if (!RadRibbonWindow.IsWindowsThemeEnabled)
            {
                // With the theme flag off, this custom chrome is the only one the window uses,
                // because SetThemeTemplate never runs on this path.
                this.SetValue(WindowChrome.WindowChromeProperty, this.nonAeroCustomChrome);   }

            if (RadRibbonWindow.IsWindowsThemeEnabled)
            {
                // Assigning the title style fires OnTitleBarStyleChanged. No ribbon is stored yet,
                // though, so the style reaches the ribbon only later, through ModifyRibbonView or
                // OnApplyTemplate.
                this.TitleBarStyle = dictionary["WindowTitleStyle"] as Style;
            }
        }

        /// <summary>
        /// A static flag shared by all windows, read in the constructor, OnApplyTemplate, the
        /// callbacks and SetDefaultStyleKey. Changing it while windows exist affects only calls
        /// made afterwards.
        /// </summary>
        public static bool IsWindowsThemeEnabled { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// TrySetRibbonTitleBarStyle copies a non-null value to the stored ribbon's
        /// WindowTitleStyle each time this property changes.
        /// </summary>
        public Style TitleBarStyle
        {
            get { return (Style)this.GetValue(TitleBarStyleProperty); }
            set { this.SetValue(TitleBarStyleProperty, value); }
        }

        public Brush WindowBackground
        {
            get { return (Brush)this.GetValue(WindowBackgroundProperty); }
            set { this.SetValue(WindowBackgroundProperty, value); }
        }

        /// <summary>
        /// Read-only from outside, with a default of 0.
        /// </summary>
        public double CaptionButtonsReservedWidth
        {
            get { return (double)this.GetValue(CaptionButtonsReservedWidthProperty); }
            private set { this.SetValue(CaptionButtonsReservedWidthPropertyKey, value); }
        }

        public Visibility IconVisibility
        {
            get { return (Visibility)this.GetValue(IconVisibilityProperty); }
            set { this.SetValue(IconVisibilityProperty, value); }
        }

        /// <summary>
        /// Read-only from outside, with a default of true. OnCoerceWindowStyle reads it under the
        /// aero theme to choose between SingleBorderWindow and None.
        /// </summary>
        public bool IsUsingGlass
        {
            get { return (bool)this.GetValue(IsUsingGlassProperty); }
            private set { this.SetValue(IsUsingGlassPropertyKey, value); }
        }

        /// <summary>
        /// The name compared against aero, luna and classic by the coerce callbacks,
        /// SetThemeTemplate and the margin helpers. Any other value matches no case.
        /// </summary>
        internal string Theme
        {
            get { return (string)this.GetValue(ThemeProperty); }
            private set { this.SetValue(ThemeProperty, value); }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Caches the parts, hooks the icon, pushes the title style and reselects the template.
        /// SetThemeTemplate can replace Template, which applies a new template and calls this
        /// method again. Because each branch of SetThemeTemplate first compares the current
        /// template with its target, that second pass changes nothing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.clientAreaBorder = this.GetTemplateChild("PART_ClientAreaBorder") as Border;
            this.rootContentPresenter = this.GetTemplateChild("PART_RootContentPresenter") as ContentPresenter;
            this.icon = this.GetTemplateChild("PART_Icon") as Image;
            this.maximizedWindowBorder = this.GetTemplateChild("MaximizedWindowDecorator") as FrameworkElement;

            if (this.icon != null)
            {
                this.icon.MouseLeftButtonDown += new MouseButtonEventHandler(this.IconMouseLeftButtonDown);
            }

            this.TrySetRibbonTitleBarStyle();

            if (RadRibbonWindow.IsWindowsThemeEnabled)
            {
                RadRibbonWindow.SetThemeTemplate(this);
            }
        }

        /// <summary>
        /// Reruns SetDefaultStyleKey, which does something only while IsWindowsThemeEnabled is
        /// false.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        #endregion

        /// <summary>
        /// Stores the ribbon, subscribes to its visibility and unload events, and marks it
        /// hit-testable in the chrome so it receives input in the caption area. It then sets the
        /// content top margin from the ribbon's state. When no ribbon is found and the flag is on,
        /// the content presenter still gets the top margin from FixRootContentPresenterMargins.
        /// </summary>
        internal void ModifyRibbonView(RadRibbonView ribbonView)
        {
            if (ribbonView != null)
            {
                this.ribbon = new WeakReference(ribbonView);
                ribbonView.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.RadRibbonWindow_IsVisibleChanged);
                ribbonView.Unloaded += new RoutedEventHandler(this.RibbonBar_Unloaded);
                ribbonView.SetValue(WindowChrome.IsHitTestVisibleInChromeProperty, true);
                this.TrySetRibbonTitleBarStyle();

                // A collapsed or hidden ribbon gives the content presenter a themed top margin. A
                // visible, expanded ribbon gives it zero.
                if (ribbonView.IsCollapsed || ribbonView.Visibility == Visibility.Collapsed)
                {
                    this.FixRootContentPresenterMargins();
                }   
                else if (this.rootContentPresenter != null)
                {
                    this.rootContentPresenter.Margin = new Thickness(0);
                }
                if (RadRibbonWindow.IsWindowsThemeEnabled)
                {
                    this.FixRibbonBarMargins(ribbonView);   
                }
            }
            else if (RadRibbonWindow.IsWindowsThemeEnabled)
            {
                this.FixRootContentPresenterMargins();
            }
        }

        /// <summary>
        /// Runs after the base initialization, so with the theme flag off the theme style chosen
        /// here is applied after the markup has been processed.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.SetDefaultStyleKey(); 
        }

        /// <summary>
        /// A virtual hook that the static property callback calls. The base only pushes the style
        /// onto the ribbon.
        /// </summary>
        protected virtual void OnTitleBarStyleChanged(Style oldValue, Style newValue)
        {
            this.TrySetRibbonTitleBarStyle();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RibbonWindowAutomationPeer(this);
        }

        #region Static Methods

        /// <summary>
        /// Closes only when the command target is a RadRibbonWindow.
        /// </summary>
        private static void CloseWindowExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            RadRibbonWindow ribWin = sender as RadRibbonWindow;
            if (ribWin != null)
            {
                ribWin.Close();
            }
        }

        /// <summary>
        /// A null Style becomes the default style unless Theme is aero, luna or classic. For
        /// example, Theme "" with null gives the default style, while Theme "luna" with null stays
        /// null, leaving the default-style-key lookup to apply.
        /// </summary>
        private static object OnCoerceStyle(DependencyObject o, object value)
        {
            if (value == null)
            {
                string theme = (o as RadRibbonWindow).Theme;
                if (theme != "aero" && theme != "luna" && theme != "classic")
                {
                    value = style;
                }
            }
            return value;
        }

        /// <summary>
        /// Reselects the template on each change of the theme name, but only while the flag is on.
        /// </summary>
        private static void OnThemeChangedCallback(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            RadRibbonWindow window = sender as RadRibbonWindow;
            if (window != null && RadRibbonWindow.IsWindowsThemeEnabled)
            {
                RadRibbonWindow.SetThemeTemplate(window);
            }
        }

        /// <summary>
        /// A coerce callback used only for its side effect: it returns the incoming value unchanged
        /// after reselecting the template.
        /// </summary>
        private static object SystemParametersCallback(System.Windows.DependencyObject sender, object o)
        {
            RadRibbonWindow ribWin = sender as RadRibbonWindow;
            if (RadRibbonWindow.IsWindowsThemeEnabled)
            {
                RadRibbonWindow.SetThemeTemplate(ribWin);
            }

            return o;
        }

        /// <summary>
        /// Maps the theme name to a window style. A null or unrecognized theme keeps the requested
        /// value, classic and luna force None, and aero gives SingleBorderWindow while IsUsingGlass
        /// is true and None otherwise. For example, Theme "aero" with the default IsUsingGlass of
        /// true turns a requested ToolWindow into SingleBorderWindow.
        /// </summary>
        private static object OnCoerceWindowStyle(DependencyObject sender, object value)
        {
            RadRibbonWindow window = sender as RadRibbonWindow;
            string theme = window.Theme;

            if (theme == null)
            {
                return value;
            }
            if (theme == "classic" || theme == "luna")
            {
                return WindowStyle.None;
            }
            else if (theme != "aero")
            {
                return value;
            }

            if (window.IsUsingGlass)
            {
                return WindowStyle.SingleBorderWindow;
            }
            else
            {
                return WindowStyle.None;
            }
        }

        /// <summary>
        /// With glass on, it chooses the Windows 8 or the general glass-on template and the aero
        /// chrome. With glass off, it refreshes the theme name and chooses per theme. A theme other
        /// than aero, classic or luna leaves the template and chrome as they are. Once the target
        /// template is in place, each branch does nothing on later calls.
        /// </summary>
        private static void SetThemeTemplate(RadRibbonWindow ribWin)
        {
            if (SystemParameters2.Current.IsGlassEnabled)
			{
				if (Utility.IsOSWindows8OrNewer)
				{
					if (ribWin.Template != (ControlTemplate)dictionary["RibbonWindowAeroGlassOnWindows8Template"])
					{
						// A template set locally on the window is kept; only the chrome is
						// switched.
						if (ribWin.ReadLocalValue(Control.TemplateProperty) == System.Windows.DependencyProperty.UnsetValue)
						{
							ribWin.Template = (ControlTemplate)dictionary["RibbonWindowAeroGlassOnWindows8Template"];
						}

						ribWin.SetValue(WindowChrome.WindowChromeProperty, ribWin.aeroChrome);
					}
				}
				else 
				{
					if (ribWin.Template != (ControlTemplate)dictionary["RibbonWindowAeroGlassOnTemplate"])
					{
						if (ribWin.ReadLocalValue(Control.TemplateProperty) == System.Windows.DependencyProperty.UnsetValue)
						{
							ribWin.Template = (ControlTemplate)dictionary["RibbonWindowAeroGlassOnTemplate"];
						}

						ribWin.SetValue(WindowChrome.WindowChromeProperty, ribWin.aeroChrome);
					}
				}
			}
			else
			{
				// Setting Theme here can fire OnThemeChangedCallback, which reruns this method
				// before the switch below. The template comparisons keep that nested run and this
				// one from applying anything twice.
				ribWin.Theme = ribWin.themeName.Theme;
				switch (ribWin.Theme)
				{
					case "aero":
						if (ribWin.Template != (ControlTemplate)dictionary["RibbonWindowAeroGlassOffTemplate"])
						{
							// When the glass-on template is still current, the chrome and frame
							// offset are left alone; only the template is swapped below.
							if (ribWin.Template != (ControlTemplate)dictionary["RibbonWindowAeroGlassOnTemplate"])
							{
								ribWin.SetValue(WindowChrome.WindowChromeProperty, ribWin.nonAeroChrome);
                                Thickness windowNonClientFrameThickness = SystemParameters2.Current.WindowNonClientFrameThickness;
                                double offset = MaximizedWindowHeightAddition;
                                // With the aero theme and glass off, the top frame thickness grows
                                // by the same 4 units, once per process. This happens only when the glass-on
                                // template is not the current one.
                                if (!RadRibbonWindow.isGlassOffFrameOffsetApplied)
                                {
                                    RadRibbonWindow.isGlassOffFrameOffsetApplied = true;
                                    SystemParameters2.Current.WindowNonClientFrameThickness = new Thickness(windowNonClientFrameThickness.Left, windowNonClientFrameThickness.Top + offset, windowNonClientFrameThickness.Right, windowNonClientFrameThickness.Bottom);
                                }
							}

							if (ribWin.ReadLocalValue(Control.TemplateProperty) == System.Windows.DependencyProperty.UnsetValue)
							{
								ribWin.Template = (ControlTemplate)dictionary["RibbonWindowAeroGlassOffTemplate"];
							}
						}

						break;
					// Classic uses the generic chrome, while luna and aero use the non-aero
					// chrome.
					case "classic":
						if (ribWin.Template != (ControlTemplate)dictionary["RibbonWindowClassicGlassOffTemplate"])
						{
							if (ribWin.Template != (ControlTemplate)dictionary["RibbonWindowAeroGlassOnTemplate"])
							{
								ribWin.SetValue(WindowChrome.WindowChromeProperty, ribWin.genericChrome);
							}

							if (ribWin.ReadLocalValue(Control.TemplateProperty) == System.Windows.DependencyProperty.UnsetValue)
							{
								ribWin.Template = (ControlTemplate)dictionary["RibbonWindowClassicGlassOffTemplate"];
							}
						}

						break;
					case "luna":
						if (ribWin.Template != (ControlTemplate)dictionary["RibbonWindowLunaGlassOffTemplate"])
						{
							if (ribWin.Template != (ControlTemplate)dictionary["RibbonWindowAeroGlassOnTemplate"])
							{
								ribWin.SetValue(WindowChrome.WindowChromeProperty, ribWin.nonAeroChrome);
							}

							if (ribWin.ReadLocalValue(Control.TemplateProperty) == System.Windows.DependencyProperty.UnsetValue)
							{
								ribWin.Template = (ControlTemplate)dictionary["RibbonWindowLunaGlassOffTemplate"];
							}
						}

						break;
				}        
			}
		}

        /// <summary>
        /// The minimize, maximize and restore handlers mark the command handled only when they
        /// acted on a RadRibbonWindow.
        /// </summary>
        private static void MinimizeWindowExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            RadRibbonWindow ribWin = sender as RadRibbonWindow;
            if (ribWin != null)
            {
                SystemCommands.MinimizeWindow(ribWin);
                args.Handled = true;
            }
        }

        private static void MaximizeWindowExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            RadRibbonWindow ribWin = sender as RadRibbonWindow;
            if (ribWin != null)
            {
                SystemCommands.MaximizeWindow(ribWin);
                args.Handled = true;
            }
        }

        private static void RestoreWindowExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            RadRibbonWindow ribWin = sender as RadRibbonWindow;
            if (ribWin != null)
            {
                SystemCommands.RestoreWindow(ribWin);
                args.Handled = true;
            }
        }

        /// <summary>
        /// Places the menu at the top-left of the client-area border, taken in screen coordinates.
        /// When maximized with the decorator present, it moves 4 units up. The point is then passed
        /// through the composition target's TransformFromDevice. For example, a screen point of
        /// (100, 50) becomes (100, 46) before the transform. Nothing happens when the border part
        /// is absent.
        /// </summary>
        private static void SystemMenuExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            RadRibbonWindow window = sender as RadRibbonWindow;
            if (window.clientAreaBorder != null)
            {
                Point menuPoint;
                if (window != null)
                {
                    menuPoint = window.clientAreaBorder.PointToScreen(new Point(0, 0));

                    if (window.WindowState == WindowState.Maximized && window.maximizedWindowBorder != null)
                    {
                        menuPoint.Y -= RadRibbonWindow.MaximizedWindowHeightAddition;
                    }
                }
                else
                {
                    return;
                }

                CompositionTarget transformToDevice = PresentationSource.FromVisual(window).CompositionTarget;

                SystemCommands.ShowSystemMenu(window, transformToDevice.TransformFromDevice.Transform(menuPoint));   
                args.Handled = true;
            }
        }

        #endregion

        #region Eventhandlers

        /// <summary>
        /// Forwards the old and new styles to the virtual instance hook.
        /// </summary>
        private static void OnTitleBarStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RadRibbonWindow window = obj as RadRibbonWindow;
            Style oldStyle = (Style)args.OldValue;
            Style newStyle = (Style)args.NewValue;

            if (window != null && window.ribbon != null)
            {
                window.OnTitleBarStyleChanged(oldStyle, newStyle);
            }
        }

        /// <summary>
        /// Only windows whose template has the maximize decorator react here. Leaving the maximized
        /// state clears the margin and gives back this window's share of the offset. The state is
        /// recorded on every call, whether or not the decorator exists.
        /// </summary>
        private void RadRibbonWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WindowState state = this.WindowState;
            if (this.maximizedWindowBorder != null)
            {
                Thickness windowNonClientFrameThickness = SystemParameters2.Current.WindowNonClientFrameThickness;
                // Entering the maximized state, including on the first size change when no earlier
                // state is recorded, adds a 4-unit margin around the decorator and, for the first
                // maximized window, 4 units to the top of the shared frame thickness. For example,
                // a top of 8 becomes 12.
                if (state == WindowState.Maximized && (this.previousWindowState != WindowState.Maximized || this.previousWindowState == null))
                {
                    this.maximizedWindowBorder.Margin = new Thickness(MaximizedWindowHeightAddition, MaximizedWindowHeightAddition, MaximizedWindowHeightAddition, MaximizedWindowHeightAddition);
                    double offset = MaximizedWindowHeightAddition;
                    if (!this.hasMaximizedFrameOffset)
                    {
                        this.hasMaximizedFrameOffset = true;
                        maximizedWindowCount++;
                        if (maximizedWindowCount == 1)
                        {
                            SystemParameters2.Current.WindowNonClientFrameThickness = new Thickness(windowNonClientFrameThickness.Left, windowNonClientFrameThickness.Top + offset, windowNonClientFrameThickness.Right, windowNonClientFrameThickness.Bottom);
                        }
                    }
                }
                else if (this.previousWindowState == WindowState.Maximized && state != WindowState.Maximized)
                {
                    this.maximizedWindowBorder.Margin = new Thickness(0);
                    this.ReleaseMaximizedFrameOffset();
                }
            }

            this.previousWindowState = state;
        }

        /// <summary>
        /// Takes this window's share of the maximized frame offset back; the last maximized window
        /// removes the 4 units from the shared frame thickness.
        /// </summary>
        private void ReleaseMaximizedFrameOffset()
        {
            if (!this.hasMaximizedFrameOffset)
            {
                return;
            }

            this.hasMaximizedFrameOffset = false;
            maximizedWindowCount--;
            if (maximizedWindowCount == 0)
            {
                Thickness windowNonClientFrameThickness = SystemParameters2.Current.WindowNonClientFrameThickness;
                SystemParameters2.Current.WindowNonClientFrameThickness = new Thickness(windowNonClientFrameThickness.Left, windowNonClientFrameThickness.Top - MaximizedWindowHeightAddition, windowNonClientFrameThickness.Right, windowNonClientFrameThickness.Bottom);
            }
        }

        /// <summary>
        /// Releasing on close keeps a window closed while maximized from leaving the shared count
        /// raised, which would stop the frame offset from ever being removed.
        /// </summary>
        private void RadRibbonWindow_Closed(object sender, EventArgs e)
        {
            this.ReleaseMaximizedFrameOffset();
        }

        /// <summary>
        /// A single click routes through the class-bound system-menu command, so the menu position
        /// comes from SystemMenuExecuted. A double click closes the window, and higher click counts
        /// do nothing.
        /// </summary>
        private void IconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                if (SystemCommands.ShowSystemMenuCommand.CanExecute(null, this))
                {
                    SystemCommands.ShowSystemMenuCommand.Execute(null, this);
                }
            }
            else if (e.ClickCount == 2)
            {
                this.Close();
            }  
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FindAndModifyRibbonView();
        }   

        /// <summary>
        /// Looks for a ribbon view among the window's children. A null result takes
        /// ModifyRibbonView's no-ribbon branch.
        /// </summary>
        private void FindAndModifyRibbonView()
        {
            RadRibbonView ribbonView = this.FindChildByType<RadRibbonView>();
            this.ModifyRibbonView(ribbonView);
        }

        /// <summary>
        /// A ribbon that has become visible and is not collapsed gives the content a zero margin.
        /// Every other case, including a missing content presenter, goes to
        /// FixRootContentPresenterMargins, which itself skips a null presenter.
        /// </summary>
        private void RadRibbonWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           RadRibbonView ribbonView = sender as RadRibbonView;
           if ((bool)e.NewValue && ribbonView != null && !ribbonView.IsCollapsed && this.rootContentPresenter != null)
           {
               this.rootContentPresenter.Margin = new Thickness(0);
           }
           else
           {
               this.FixRootContentPresenterMargins();
           }
        }

        /// <summary>
        /// Unsubscribes from the unloaded ribbon and searches again, so a replacement ribbon is
        /// picked up. If none exists, the no-ribbon margin path runs instead.
        /// </summary>
        private void RibbonBar_Unloaded(object sender, RoutedEventArgs e)
        {
            RadRibbonView ribbonBar = sender as RadRibbonView;
            if (ribbonBar != null)
            {
                ribbonBar.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(this.RadRibbonWindow_IsVisibleChanged);
                ribbonBar.Unloaded -= new RoutedEventHandler(this.RibbonBar_Unloaded);
            }

            this.FindAndModifyRibbonView();
        }

        /// <summary>
        /// Sets per-theme margins on the ribbon and, for classic and luna, on its quick access
        /// toolbar and application button when present. For example, classic on Windows 8 or newer
        /// gives the ribbon a top of -3, the toolbar a top of 2 and the button a left of 5. Themes
        /// other than these three are left untouched.
        /// </summary>
        private void FixRibbonBarMargins(RadRibbonView ribbonBar)
        {
            switch (this.Theme)
            {
               case "aero":
                    ribbonBar.Margin = new Thickness(0, -7, 0, 0);
                    break;
                case "classic":
					if (Utility.IsOSWindows8OrNewer)
					{
						ribbonBar.Margin = new Thickness(0, -3, 0, 0);
						if (ribbonBar.QuickAccessToolBar != null)
						{
							ribbonBar.QuickAccessToolBar.Margin = new Thickness(0, 2, 0, 0);
						}
						
						if (ribbonBar.ApplicationButtonElement != null)
						{
							ribbonBar.ApplicationButtonElement.Margin = new Thickness(5, 0, 0, 0);
						}
					}
					else
					{
						ribbonBar.Margin = new Thickness(0, -9, 0, 0);
						if (ribbonBar.QuickAccessToolBar != null)
						{
							ribbonBar.QuickAccessToolBar.Margin = new Thickness(0, 8, 0, 0);
						}
						
						if (ribbonBar.ApplicationButtonElement != null)
						{
							ribbonBar.ApplicationButtonElement.Margin = new Thickness(5, 4, 0, 0);
						}
                    }

                    break;
                case "luna":
                    ribbonBar.Margin = new Thickness(0, -7, 0, 0);
                    if (ribbonBar.QuickAccessToolBar != null)
                    {
                        ribbonBar.QuickAccessToolBar.Margin = new Thickness(0, 6, 0, 0);
                    }

                    if (ribbonBar.ApplicationButtonElement != null)
                    {
                        ribbonBar.ApplicationButtonElement.Margin = new Thickness(5, 1, 0, 0);
                    }

                    break;
            }
        }


        /// <summary>
        /// Reads the stored ribbon rather than the event sender. Nothing changes if no ribbon is
        /// stored or it has been collected.
        /// </summary>
        private void OnCollapsedChanged(object sender, RoutedEventArgs e)
        {
            RadRibbonView tempRibbon = this.ribbon.Target as RadRibbonView;
            if (tempRibbon != null)
            {
                if (tempRibbon.IsCollapsed)
                {
                    this.FixRootContentPresenterMargins();
                }
                else if (this.rootContentPresenter != null)
                {
                    this.rootContentPresenter.Margin = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// Sets a top margin of 18 for classic, unless the Windows 8 glass template is active, and
        /// 25 for every other case. For example, Theme "aero" gets 25, and classic with that glass
        /// template also gets 25.
        /// </summary>
        private void FixRootContentPresenterMargins()
        {
            if (this.rootContentPresenter != null)
            {
                if (this.Theme == "classic" && this.Template != (ControlTemplate)dictionary["RibbonWindowAeroGlassOnWindows8Template"])
                {
                    this.rootContentPresenter.Margin = new Thickness(0, 18, 0, 0);
                }
                else
                {
                    this.rootContentPresenter.Margin = new Thickness(0, 25, 0, 0);
                }
            }
        }

        /// <summary>
        /// A null title style is not pushed, so the ribbon keeps its own WindowTitleStyle until a
        /// non-null style is set.
        /// </summary>
        private void TrySetRibbonTitleBarStyle()
        {
            RadRibbonView tempRibbon = this.ribbon.Target as RadRibbonView;
            if (tempRibbon != null && this.GetValue(TitleBarStyleProperty) != null)
            {
                tempRibbon.WindowTitleStyle = this.TitleBarStyle;
            }             
        }
        
        #endregion

        /// <summary>
        /// Works only with the theme flag off. It takes the application theme, falls back to this
        /// window's own theme, and uses the Office_Black file when both are null. The name comes
        /// from ToString, and unknown names also get the Office_Black file. The loaded file
        /// replaces the shared dictionary for every window constructed afterwards.
        /// </summary>
        private void SetDefaultStyleKey()
        {
            if (!RadRibbonWindow.IsWindowsThemeEnabled)
            {
                Theme currentTheme = StyleManager.ApplicationTheme;
                if (currentTheme == null)
                {
                    currentTheme = StyleManager.GetTheme(this);
                }

                if (currentTheme == null)
                {
                    dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/office/black/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                }
                else
                {
                    switch (currentTheme.ToString())
                    {
                        case "Office_Black":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/office/black/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Office_Blue":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/office/blue/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Office_Silver":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/office/silver/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Summer":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/summer/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Transparent":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/transparent/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Vista":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/vista/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Windows7":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/windows7/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Expression_Dark":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/expression/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Metro":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/Metro/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        case "Windows8":
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/Windows8/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;
                        default:
                            dictionary = Application.LoadComponent(new Uri("/Telerik.Windows.Controls.RibbonView.2013.2.0812.1140;component/themes/office/black/RibbonWindow_style.xaml", System.UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                            break;

                    }
                }
   
               // This assignment passes through OnCoerceStyle, which lets any non-null style
               // through unchanged.
               this.Style = (Style)dictionary["RadRibbonWindowStyle"];
            }
        }
    }
}
