using System;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Represents a ToggleButton whose appearance can be based on a Geometry.
    /// </summary>
    public class RadGeometryToggleButton : RadToggleButton, IGeometryButton
    {
        /// <summary>
        /// Identifies the <see cref="Geometry"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(RadGeometryToggleButton), null);
        /// <summary>
        /// Gets or sets the Geometry of the GeometryToggleButton.
        /// </summary>
        public Geometry Geometry
        {
            get
            {
                // Registered with null metadata, so the default is null and nothing is drawn until
                // a Geometry is assigned.
                return (Geometry)base.GetValue(RadGeometryToggleButton.GeometryProperty);
            }
            set
            {
                base.SetValue(RadGeometryToggleButton.GeometryProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="EllipseVisibility"/> property.
        /// </summary>
        [System.Obsolete("use the extensions:GeometryButtons.EllipseVisibility attached property.")]
        public static readonly DependencyProperty EllipseVisibilityProperty = DependencyProperty.Register("EllipseVisibility", typeof(Visibility), typeof(RadGeometryToggleButton), null);
        /// <summary>
        /// Determines whether the Ellipse of the button should be visible.
        /// </summary>
        [System.Obsolete("use the extensions:GeometryButtons.EllipseVisibility attached property.")]
        public Visibility EllipseVisibility
        {
            get
            {
                // With null metadata the default is Visibility.Visible, the enum's zero value.
                return (Visibility)base.GetValue(RadGeometryToggleButton.EllipseVisibilityProperty);
            }
            set
            {
                base.SetValue(RadGeometryToggleButton.EllipseVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="GeometryVisibility" /> property.
        /// </summary>
        [System.Obsolete("use the extensions:GeometryButtons.GeometryVisibility attached property.")]
        public static readonly DependencyProperty GeometryVisibilityProperty = DependencyProperty.Register("GeometryVisibility", typeof(Visibility), typeof(RadGeometryToggleButton), null);
        /// <summary>
        /// Determines whether the Geometry of the button should be visible.
        /// </summary>
        [System.Obsolete("use the extensions:GeometryButtons.GeometryVisibility attached property.")]
        public Visibility GeometryVisibility
        {
            get
            {
                // Defaults to Visibility.Visible for the same reason as EllipseVisibility.
                return (Visibility)base.GetValue(RadGeometryToggleButton.GeometryVisibilityProperty);
            }
            set
            {
                base.SetValue(RadGeometryToggleButton.GeometryVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event occurs.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Also sets the StyleManager default style key, so Telerik theming picks the style for
            // this type rather than the RadToggleButton one.
            StyleManager.SetDefaultStyleKey(this, typeof (RadGeometryToggleButton));
        }

        static RadGeometryToggleButton()
        {
            // Makes WPF look up a style keyed by this type instead of reusing the RadToggleButton
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGeometryToggleButton), new FrameworkPropertyMetadata(typeof(RadGeometryToggleButton)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadGeometryToggleButton"/> class.
        /// </summary>
        public RadGeometryToggleButton()
        {
        }
    }
}
