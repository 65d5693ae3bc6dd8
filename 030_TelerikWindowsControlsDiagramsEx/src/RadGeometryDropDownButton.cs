using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Represents a DropDown button whose appearance can be based on a Geometry.
    /// </summary>
    public class RadGeometryDropDownButton : RadDropDownButton, IGeometryButton
    {
        /// <summary>
        /// Identifies the <see cref="Geometry"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(RadGeometryDropDownButton), null);
        /// <summary>
        /// Gets or sets the Geometry of the GeometryDropDownButton.
        /// </summary>
        public Geometry Geometry
        {
            get
            {
                return (Geometry)this.GetValue(RadGeometryDropDownButton.GeometryProperty);
            }
            set
            {
                this.SetValue(RadGeometryDropDownButton.GeometryProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="EllipseVisibility"/> property.
        /// </summary>
        [System.Obsolete("use the extensions:GeometryButtons.EllipseVisibility attached property.")]
        public static readonly DependencyProperty EllipseVisibilityProperty = DependencyProperty.Register("EllipseVisibility", typeof(Visibility), typeof(RadGeometryDropDownButton), null);
        /// <summary>
        /// Determines whether the Ellipse of the button should be visible.
        /// </summary>
        [System.Obsolete("use the extensions:GeometryButtons.EllipseVisibility attached property.")]
        public Visibility EllipseVisibility
        {
            get
            {
                return (Visibility)this.GetValue(RadGeometryDropDownButton.EllipseVisibilityProperty);
            }
            set
            {
                this.SetValue(RadGeometryDropDownButton.EllipseVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="GeometryVisibility" /> property.
        /// </summary>
        [System.Obsolete("use the extensions:GeometryButtons.GeometryVisibility attached property.")]
        public static readonly DependencyProperty GeometryVisibilityProperty = DependencyProperty.Register("GeometryVisibility", typeof(Visibility), typeof(RadGeometryDropDownButton), null);
        /// <summary>
        /// Determines whether the Geometry of the button should be visible.
        /// </summary>
        [System.Obsolete("use the extensions:GeometryButtons.GeometryVisibility attached property.")]
        public Visibility GeometryVisibility
        {
            get
            {
                return (Visibility)this.GetValue(RadGeometryDropDownButton.GeometryVisibilityProperty);
            }
            set
            {
                this.SetValue(RadGeometryDropDownButton.GeometryVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DropDownPopupHorizontalOffset dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownPopupHorizontalOffsetProperty = DependencyProperty.Register("DropDownPopupHorizontalOffset", typeof(double), typeof(RadGeometryDropDownButton), new PropertyMetadata(0.0, new PropertyChangedCallback(OnHorizontalPopupOffsetChanged)));
        private static void OnHorizontalPopupOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The Horizontal Offset of the DropDown Popup.
        /// </summary>
        public double DropDownPopupHorizontalOffset
        {
            get
            {
                return (double)this.GetValue(RadGeometryDropDownButton.DropDownPopupHorizontalOffsetProperty);
            }
            set
            {
                this.SetValue(RadGeometryDropDownButton.DropDownPopupHorizontalOffsetProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DropDownPopupVerticalOffsetProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownPopupVerticalOffsetProperty = DependencyProperty.Register("DropDownPopupVerticalOffset", typeof(double), typeof(RadGeometryDropDownButton), new PropertyMetadata(0.0, new PropertyChangedCallback(OnVerticalPopupOffsetChanged)));
        private static void OnVerticalPopupOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// The Vertical Offset of the DropDown Popup.
        /// </summary>
        public double DropDownPopupVerticalOffset
        {
            get
            {
                return (double)this.GetValue(RadGeometryDropDownButton.DropDownPopupVerticalOffsetProperty);
            }
            set
            {
                this.SetValue(RadGeometryDropDownButton.DropDownPopupVerticalOffsetProperty, value);
            }
        }

        /// <summary>
        /// Identifies the CloseOnClick dependency property.
        /// </summary>
        public static readonly DependencyProperty CloseOnClickProperty = DependencyProperty.Register("CloseOnClick", typeof(bool), typeof(RadGeometryDropDownButton), new System.Windows.PropertyMetadata(true));
        /// <summary>
        /// Close the popup when the user clicks on a button in it.
        /// </summary>
        public bool CloseOnClick
        {
            get
            {
                return (bool)this.GetValue(RadGeometryDropDownButton.CloseOnClickProperty);
            }
            set
            {
                this.SetValue(RadGeometryDropDownButton.CloseOnClickProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ShouldCenterPopup property.
        /// </summary>
        public static readonly DependencyProperty ShouldCenterPopupProperty = DependencyProperty.Register("ShouldCenterPopup", typeof(bool), typeof(RadGeometryDropDownButton), new PropertyMetadata(true));
        /// <summary>
        /// Center the popup horizontally over the drop down button.
        /// </summary>
        public bool ShouldCenterPopup
        {
            get
            {
                return (bool)this.GetValue(RadGeometryDropDownButton.ShouldCenterPopupProperty);
            }
            set
            {
                this.SetValue(RadGeometryDropDownButton.ShouldCenterPopupProperty, value);
            }
        }

        static RadGeometryDropDownButton()
        {
            // Makes WPF look up a style keyed by this type instead of reusing the
            // RadDropDownButton style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGeometryDropDownButton), new FrameworkPropertyMetadata(typeof(RadGeometryDropDownButton)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadGeometryDropDownButton"/> class.
        /// </summary>
        public RadGeometryDropDownButton()
        {
            // Registered with handledEventsToo, so the handler also runs for clicks already marked
            // Handled. It then ignores them because of the Handled check.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.HidePopupOnChildItemActivated), true);
            this.DropDownOpened += new RoutedEventHandler(this.OnDropDownOpened);
        }

        /// <summary>
        /// Handles Click events that bubble up from buttons inside the drop-down content. Clicks
        /// whose OriginalSource is this button itself are ignored, as are clicks already handled.
        /// With CloseOnClick the popup closes and the event keeps bubbling. Otherwise the event is
        /// marked Handled and stops here.
        /// </summary>
        private void HidePopupOnChildItemActivated(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs routedEventArgs = e;
            if (routedEventArgs != null)
            {
                object originalSource = routedEventArgs.OriginalSource;
                if (!routedEventArgs.Handled && originalSource != this)
                {
                    if (this.CloseOnClick)
                    {
                        this.IsOpen = false;
                        return;
                    }
                    routedEventArgs.Handled = true;
                }
            }
        }
        /// <summary>
        /// Template part named "PART_DropDownPopup", the popup the base drop-down button opens and places. It stays null until
        /// the template is applied, or if the template has no such part or it is not a Popup.
        /// </summary>
        private Popup popup;
        /// <summary>
        /// Called when the button's template gets applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as-cast keeps a template without this part from throwing. Centring in
            // OnDropDownOpened is then skipped.
            this.popup = (base.GetTemplateChild("PART_DropDownPopup") as Popup);
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Also sets the StyleManager default style key, so Telerik theming resolves this type
            // rather than the base button.
            StyleManager.SetDefaultStyleKey(this, typeof(RadGeometryDropDownButton));
        }

        /// <summary>
        /// Centres the popup horizontally on the button by writing DropDownPopupHorizontalOffset.
        /// Example: button 40 wide, drop-down 100 wide gives (40 - 100) / 2 = -30, shifting the
        /// popup 30 to the left.
        /// </summary>
        private void OnDropDownOpened(object sender, RoutedEventArgs e)
        {
            // Without a popup, a FrameworkElement child or ShouldCenterPopup, the offset keeps
            // whatever value it already had.
            if (this.popup != null && this.popup.Child is FrameworkElement && this.ShouldCenterPopup)
            {
                double dropDownWidth = base.DropDownWidth;
                // A NaN or infinite DropDownWidth cannot be used in the arithmetic, so the popup's
                // child's rendered ActualWidth is used instead.
                double horizontalOffset = Utils.IsNanOrInfinity(dropDownWidth) ? ((FrameworkElement)this.popup.Child).ActualWidth : dropDownWidth;
                this.DropDownPopupHorizontalOffset = (base.ActualWidth - horizontalOffset) / 2.0;
            }
        }
    }
}
