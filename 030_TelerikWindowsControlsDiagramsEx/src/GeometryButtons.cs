/*
 * Defines attached properties that any element can carry to style a geometry button's drawn shape,
 * its backing ellipse, their fills, strokes, sizes, stretch and visibility. Each property is
 * registered on this static class with no metadata, and a Get/Set pair reads and writes it on the
 * target element. Templates or styles are expected to bind to these values. No change callbacks,
 * coercion or validation run, so whatever is set is stored as given.
 */
using System.Windows;
using System.Windows.Media;
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>Represents an the attached properties used to customize the UI of RadGeometryButton.</summary>
    public static class GeometryButtons
    {
        /// <summary>Identifies the GeometryFill avatched property.</summary>
        public static readonly DependencyProperty GeometryFillProperty =
          DependencyProperty.RegisterAttached("GeometryFill", typeof(Brush), typeof(GeometryButtons), null);

        /// <summary>Identifies the EllipseWidth avatched property.</summary>
        public static readonly DependencyProperty EllipseWidthProperty =
          DependencyProperty.RegisterAttached("EllipseWidth", typeof(double), typeof(GeometryButtons), null);

        /// <summary>Identifies the EllipseHeight avatched property.</summary>
        public static readonly DependencyProperty EllipseHeightProperty =
          DependencyProperty.RegisterAttached("EllipseHeight", typeof(double), typeof(GeometryButtons), null);

        /// <summary>Identifies the EllipseVisibility avatched property.</summary>
        public static readonly DependencyProperty EllipseVisibilityProperty =
          DependencyProperty.RegisterAttached("EllipseVisibility", typeof(Visibility), typeof(GeometryButtons), null);

        /// <summary>Identifies the GeometryStretch avatched property.</summary>
        public static readonly DependencyProperty GeometryStretchProperty =
          DependencyProperty.RegisterAttached("GeometryStretch", typeof(Stretch), typeof(GeometryButtons), null);

        /// <summary>Identifies the GeometryVisibility avatched property.</summary>
        public static readonly DependencyProperty GeometryVisibilityProperty =
          DependencyProperty.RegisterAttached("GeometryVisibility", typeof(Visibility), typeof(GeometryButtons), null);

        /// <summary>Identifies the GeometryStroke avatched property.</summary>
        public static readonly DependencyProperty GeometryStrokeProperty =
          DependencyProperty.RegisterAttached("GeometryStroke", typeof(Brush), typeof(GeometryButtons), null);

        /// <summary>
        /// Identifies the GeometryStrokeThickness avatched property.
        /// </summary>
        public static readonly DependencyProperty GeometryStrokeThicknessProperty =
          DependencyProperty.RegisterAttached("GeometryStrokeThickness", typeof(double), typeof(GeometryButtons), null);

        /// <summary>
        /// The static Get/Set pairs follow the WPF attached-property naming pattern, which is what
        /// lets XAML write GeometryButtons.GeometryFill on an element. Each accessor dereferences
        /// obj directly, so a null element throws NullReferenceException.
        /// </summary>
        public static Brush GetGeometryFill(DependencyObject obj)
        {
            return (Brush)obj.GetValue(GeometryFillProperty);
        }

        public static void SetGeometryFill(DependencyObject obj, Brush value)
        {
            obj.SetValue(GeometryFillProperty, value);
        }
        /// <summary>
        /// An unset width reads back as 0.0 rather than NaN, because no default value was supplied
        /// at registration.
        /// </summary>
        public static double GetEllipseWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(EllipseWidthProperty);
        }

        public static void SetEllipseWidth(DependencyObject obj, double value)
        {
            obj.SetValue(EllipseWidthProperty, value);
        }

        public static double GetEllipseHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(EllipseHeightProperty);
        }

        public static void SetEllipseHeight(DependencyObject obj, double value)
        {
            obj.SetValue(EllipseHeightProperty, value);
        }

        /// <summary>
        /// Unset, this reports Visibility.Visible, so the ellipse shows unless something sets this
        /// to Collapsed or Hidden.
        /// </summary>
        public static Visibility GetEllipseVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(EllipseVisibilityProperty);
        }

        public static void SetEllipseVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(EllipseVisibilityProperty, value);
        }

        /// <summary>
        /// Unset, this reports Stretch.None, the enum's zero value, rather than a fill mode.
        /// </summary>
        public static Stretch GetGeometryStretch(DependencyObject obj)
        {
            return (Stretch)obj.GetValue(GeometryStretchProperty);
        }

        public static void SetGeometryStretch(DependencyObject obj, Stretch value)
        {
            obj.SetValue(GeometryStretchProperty, value);
        }

        public static Visibility GetGeometryVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(GeometryVisibilityProperty);
        }

        public static void SetGeometryVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(GeometryVisibilityProperty, value);
        }

        public static Brush GetGeometryStroke(DependencyObject obj)
        {
            return (Brush)obj.GetValue(GeometryStrokeProperty);
        }

        public static void SetGeometryStroke(DependencyObject obj, Brush value)
        {
            obj.SetValue(GeometryStrokeProperty, value);
        }

        /// <summary>
        /// The thickness is stored as any double, including negatives or NaN; nothing here
        /// restricts the range.
        /// </summary>
        public static double GetGeometryStrokeThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(GeometryStrokeThicknessProperty);
        }

        public static void SetGeometryStrokeThickness(DependencyObject obj, double value)
        {
            obj.SetValue(GeometryStrokeThicknessProperty, value);
        }
    }
}
