using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    /// <summary>
    /// Represents a control that displays the current application and document names.
    /// </summary>
    public class WindowTitle : Control
    {
        /// <summary>
        /// Identifies the <see cref="ApplicationName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ApplicationNameProperty = DependencyProperty.Register("ApplicationName", typeof(string), typeof(WindowTitle), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="IsActive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(WindowTitle), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(WindowTitle), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="DividerVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DividerVisibilityProperty = DependencyProperty.Register("DividerVisibility", typeof(Visibility), typeof(WindowTitle), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Private mirror of the parent window's WindowState, kept in sync by the binding created
        /// in OnApplyTemplate so that state changes reach OnParentWindowStateChanged.
        /// </summary>
        private static readonly DependencyProperty ParentWindowStateProperty = DependencyProperty.Register("ParentWindowState", typeof(WindowState), typeof(WindowTitle), new PropertyMetadata(OnParentWindowStateChanged));

        /// <summary>
        /// Initializes the <see cref="WindowTitle"/> class.
        /// </summary>
        static WindowTitle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowTitle), new FrameworkPropertyMetadata(typeof(WindowTitle)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowTitle"/> class.
        /// </summary>
        public WindowTitle()
        {
            TelerikLicense.Verify(this);
        }

        /// <summary>
        /// Gets or sets the name of the current application.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return (string)this.GetValue(ApplicationNameProperty);
            }

            set
            {
                this.SetValue(ApplicationNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is currently active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return (bool)this.GetValue(IsActiveProperty);
            }

            set
            {
                this.SetValue(IsActiveProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the title.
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
        /// Gets or sets a value indicating whether the divider should be visible.
        /// </summary>
        public Visibility DividerVisibility
        {
            get
            {
                return (Visibility)this.GetValue(DividerVisibilityProperty);
            }

            set
            {
                this.SetValue(DividerVisibilityProperty, value);
            }
        }

        private RadRibbonWindow ParentWindow
        {
            get
            {
                return this.ParentOfType<RadRibbonWindow>();
            }
        }

        private WindowState ParentWindowState
        {
            get
            {
                return (WindowState)this.GetValue(ParentWindowStateProperty);
            }

            set
            {
                this.SetValue(ParentWindowStateProperty, value);
            }
        }

        #region Overrides
        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var window = this.ParentWindow;
            if (window != null)
            {
                // The "luna" theme uses a fixed margin of 4 top and 8 bottom; other themes start
                // at 6 and 6 and are adjusted later when the window state changes.
                this.Margin = window.Theme == "luna" ? new Thickness(0, 4, 2, 8) : new Thickness(0, 6, 2, 6);
                // Seed the mirror before binding so the binding's first transfer does not push the
                // default Normal state onto the window.
                this.ParentWindowState = window.WindowState;
                Binding binding = new Binding();
                binding.Path = new PropertyPath(WindowTitle.ParentWindowStateProperty);
                binding.Source = this;
                // The binding is set on the window's WindowState with this control as its source,
                // and it uses the default binding mode for that property. Each template
                // application creates a new binding that replaces the previous one on the window.
                window.SetBinding(Window.WindowStateProperty, binding);
            }
        }

        /// <summary>
        /// Returns the Title and ApplicationName as a string
        /// </summary>
        public override string ToString()
        {
            // The divider is visible only when both names are non-empty (see OnPropertyChanged),
            // so this yields, for example, "Doc1 - App".
            if (this.DividerVisibility == Visibility.Visible)
            {
                return this.Title + " - " + this.ApplicationName;
            }

            // When only one name is set, that name is returned. When both are empty,
            // ApplicationName is returned and may be null or empty.
            return string.IsNullOrEmpty(this.Title) ? this.ApplicationName : this.Title;
        }

        /// <summary>
        /// Raises the Initialized event. This method is invoked whenever IsInitialized is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(WindowTitle));
        }


        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to use for the <see cref="T:System.Windows.FrameworkElement"/> subclass.
        /// </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WindowTitleAutomationPeer(this);
        }
        #endregion

        /// <summary>
        /// Shared by Title and ApplicationName. It recomputes the divider so that it appears only
        /// when both strings are non-empty.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            WindowTitle windowTitle = d as WindowTitle;
            if (windowTitle != null)
            {
                windowTitle.DividerVisibility = string.IsNullOrEmpty(windowTitle.Title) || string.IsNullOrEmpty(windowTitle.ApplicationName) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private static void OnParentWindowStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only registered on WindowTitle, so the cast cannot yield null for this property.
            var title = sender as WindowTitle;
            var window = title.ParentWindow;

            // The "luna" margin is fixed in OnApplyTemplate and never depends on the window state.
            if (window != null && window.Theme != "luna")
            {
                var state = title.ParentWindowState;
                if (state == WindowState.Maximized)
                {
                    // When the window is maximized, 2 units move from the bottom margin to the top
                    // (8/4 instead of 6/6), so the total height stays 12.
                    title.Margin = new Thickness(0, 8, 2, 4);
                }
                else
                {
                    title.Margin = new Thickness(0, 6, 2, 6);
                }
            }
        }
    }
}
