using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.Primitives;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Represents the Setting pane control.
    /// </summary>
    public class SettingsPane : SettingsPaneBase, IPopupWrapperOwner
    {
        /// <summary>
        /// Identifies the <see cref="SettingsPaneViewWidth"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="SettingsPaneViewWidth"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty SettingsPaneViewWidthProperty =
            DependencyProperty.Register(
            "SettingsPaneViewWidth",
            typeof(double),
            typeof(SettingsPane),
            new PropertyMetadata(double.NaN));

        /// <summary>
        /// Identifies the <see cref="SettingsPaneViewHeight"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="SettingsPaneViewHeight"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty SettingsPaneViewHeightProperty =
            DependencyProperty.Register(
            "SettingsPaneViewHeight",
            typeof(double),
            typeof(SettingsPane),
            new PropertyMetadata(double.NaN, OnSettingsPaneViewHeightPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="SettingsPaneViewStyle"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="SettingsPaneViewStyle"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty SettingsPaneViewStyleProperty =
            DependencyProperty.Register(
            "SettingsPaneViewStyle",
            typeof(Style),
            typeof(SettingsPane),
            null);

        /// <summary>
        /// Selection items from the latest activation; they are handed to the view in
        /// OnApplyTemplate and again whenever new items arrive.
        /// </summary>
        private IEnumerable<IDiagramItem> contextItems;

        private SettingsPaneView settingsPaneView;

        private Popup popup;

        private IPopupWrapper popupWrapper;

        static SettingsPane()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingsPane), new FrameworkPropertyMetadata(typeof(SettingsPane)));
        }

        /// <summary>
        /// Gets or sets the settings pane view height.
        /// </summary>
        /// <value>
        /// The settings pane view height.
        /// </value>
        public double SettingsPaneViewHeight
        {
            get { return (double)this.GetValue(SettingsPaneViewHeightProperty); }
            set { this.SetValue(SettingsPaneViewHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the settings pane view width.
        /// </summary>
        /// <value>
        /// The settings pane view width.
        /// </value>
        public double SettingsPaneViewWidth
        {
            get { return (double)this.GetValue(SettingsPaneViewWidthProperty); }
            set { this.SetValue(SettingsPaneViewWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the settings pane view style.
        /// </summary>
        /// <value>
        /// The settings pane view style.
        /// </value>
        public Style SettingsPaneViewStyle
        {
            get { return (Style)this.GetValue(SettingsPaneViewStyleProperty); }
            set { this.SetValue(SettingsPaneViewStyleProperty, value); }
        }

        internal SettingsPaneView SettingsPaneView
        {
            get
            {
                return this.settingsPaneView;
            }
            set
            {
                if (value != this.settingsPaneView)
                {
                    this.settingsPaneView = value;
                }
            }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A re-applied template may bring a new popup, so the old popup drops its child and
            // the old wrapper is unhooked and disposed before the new parts are looked up.
            if (this.popup != null)
            {
                this.popup.Child = null;
            }

            if (this.popupWrapper != null)
            {
                this.popupWrapper.Closed -= this.DropDownPopupClosed;
                this.popupWrapper.Dispose();
                this.popupWrapper = null;
            }

            this.popup = this.GetTemplateChild("Popup") as Popup;

            if (this.popup != null)
            {
                // The wrapper closes the popup on outside input, asking this pane through the
                // IPopupWrapperOwner methods below; its Closed event resets IsActive so the state
                // stays in step with what is shown.
                this.popupWrapper = new AutoClosePopupWrapper(this.popup, this, false);
                this.popupWrapper.Closed += this.DropDownPopupClosed;
            }

            // Items that arrived before the template existed are pushed now; if the template has
            // no part named SettingsPaneView, the view stays null and the items are not pushed.
            this.settingsPaneView = this.GetTemplateChild("SettingsPaneView") as SettingsPaneView;
            SetSettingsPaneViewContextItems(this.contextItems);
            // Centring again here covers a height set before the popup part existed, when
            // CenterContent had nothing to move.
            this.CenterContent();
        }

        bool IPopupWrapperOwner.ShouldCloseOnKeyboardFocusWithinChanged(UIElement eventOriginalSource)
        {
            return false;
        }

        /// <summary>
        /// Only a press whose source is the pane itself closes the popup; presses on its child
        /// controls keep it open.
        /// </summary>
        bool IPopupWrapperOwner.ShouldCloseOnMouseButtonDown(UIElement eventOriginalSource)
        {
            SettingsPane settingsPane = eventOriginalSource as SettingsPane;
            if (this == settingsPane)
            {
                return true;
            }

            return false;
        }

        bool IPopupWrapperOwner.ShouldCloseOnMouseButtonUp(UIElement eventOriginalSource)
        {
            return false;
        }

        /// <summary>
        /// Mouse capture is taken back only for sources inside this pane while it is inactive.
        /// </summary>
        bool IPopupWrapperOwner.ShouldRecaptureMouse(DependencyObject eventOriginalSource)
        {
            SettingsPane settingsPane = eventOriginalSource.ParentOfType<SettingsPane>();
            if (this.Equals(settingsPane) && !this.IsActive)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises the Initialized event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Registers the default style key with StyleManager as well, so themed styles resolve
            // for this type.
            StyleManager.SetDefaultStyleKey(this, typeof(SettingsPane));
        }

        /// <summary>
        /// Invoked when an unhandled Mouse.MouseUp routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The MouseButtonEventArgs that contains the event data.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Marking mouse input handled keeps clicks and wheel turns on the pane from reaching
            // the diagram beneath it.
            e.Handled = true;
        }

        /// <summary>
        /// Invoked when an unhandled Mouse.MouseDown routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The MouseButtonEventArgs that contains the event data.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
        }

        /// <summary>
        /// Invoked when an unhandled Mouse.MouseWheel routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseWheelEventArgs"/> that contains the event data.</param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            e.Handled = true;
        }

        /// <summary>
        /// Called when [is active property changed].
        /// </summary>
        /// <param name="oldValue">if set to <c>true</c> [old value].</param>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        protected override void OnIsActivePropertyChanged(bool oldValue, bool newValue)
        {
            // Before a template with a popup is applied there is nothing to open, so the new
            // IsActive value is not acted upon.
            if (this.popupWrapper == null)
            {
                return;
            }

            this.popupWrapper.IsOpen = newValue;
        }

        /// <summary>
        /// Called when [diagram selection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnDiagramSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any change in selection makes the shown settings stale, so the pane deactivates,
            // which closes the popup through OnIsActivePropertyChanged.
            this.IsActive = false;
        }

        protected override void OnDiagramAdditionalContentActivated(object sender, AdditionalContentActivatedEventArgs e)
        {
            base.OnDiagramAdditionalContentActivated(sender, e);
            // Items are stored and pushed to the view when one exists.
            if (e != null)
            {
                this.contextItems = e.ContextItems;
                this.SetSettingsPaneViewContextItems(this.contextItems);
            }
        }

        protected override void OnDiagramPropertyChanged(Telerik.Windows.Controls.RadDiagram oldValue, Telerik.Windows.Controls.RadDiagram newValue)
        {
            base.OnDiagramPropertyChanged(oldValue, newValue);
            if (newValue != null)
            {
                // The pane is shown only while the diagram's IsAdditionalContentVisible is true;
                // the binding is replaced each time a new diagram is set.
                this.SetBinding(VisibilityProperty, new Binding()
                {
                    Source = newValue,
                    Path = new PropertyPath("IsAdditionalContentVisible"),
                    Converter = new BooleanToVisibilityConverter()
                });
            }
        }

        private static void OnSettingsPaneViewHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingsPane settingsPaneView = d as SettingsPane;
            if (settingsPaneView != null)
            {
                settingsPaneView.CenterContent();
            }
        }

        private void CenterContent()
        {
            if (this.popup != null)
            {
                // A negative half-height offset centres the popup vertically on its anchor, e.g. a
                // height of 300 gives -150. With the default NaN height the offset is also NaN.
                double offset = -this.SettingsPaneViewHeight / 2;
                this.popup.VerticalOffset = offset;
            }
        }

        private void DropDownPopupClosed(object sender, System.EventArgs e)
        {
            this.IsActive = false;
        }

        private void SetSettingsPaneViewContextItems(IEnumerable<IDiagramItem> contextItems)
        {
            if (this.SettingsPaneView != null)
            {
                this.SettingsPaneView.ContextItems = contextItems;
            }
        }
    }
}
