/*
 * Draws a circular arc as a WPF shape. On each render, DefiningGeometry builds one of three
 * results from the angles, Diameter and StrokeThickness: a full ellipse, an empty geometry, or a
 * single open PathFigure holding one clockwise ArcSegment. PointAt turns an angle in degrees,
 * measured clockwise from the top, into a point on that circle.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Shapes
{
    /// <summary>
    /// An arc of a circle of the given <see cref="Diameter"/>, drawn clockwise from
    /// <see cref="StartAngle"/> to <see cref="EndAngle"/> (degrees, 0 at the top).
    /// </summary>
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndAngleProperty =
            DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Diameter also marks measure dirty because it changes the box the arc occupies; the two
        /// angles only affect rendering.
        /// </summary>
        public static readonly DependencyProperty DiameterProperty =
            DependencyProperty.Register("Diameter", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double StartAngle
        {
            get { return (double)this.GetValue(StartAngleProperty); }
            set { this.SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)this.GetValue(EndAngleProperty); }
            set { this.SetValue(EndAngleProperty, value); }
        }

        public double Diameter
        {
            get { return (double)this.GetValue(DiameterProperty); }
            set { this.SetValue(DiameterProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // The radius is reduced by half the stroke so the stroke stays inside the Diameter
                // box. For example, Diameter 100 and StrokeThickness 10 give radius 45 around
                // (50,50). A stroke thicker than the diameter clamps the radius to 0.
                double radius = Math.Max(0, (this.Diameter - this.StrokeThickness) / 2);
                Point center = new Point(this.Diameter / 2, this.Diameter / 2);
                double sweep = this.EndAngle - this.StartAngle;
                // A sweep of a full turn or more draws the whole circle, since an ArcSegment whose
                // start and end points coincide draws nothing.
                if (sweep >= 360)
                {
                    return new EllipseGeometry(center, radius, radius);
                }

                // A zero or negative sweep, where EndAngle is not past StartAngle, or a zero
                // radius gives no geometry at all.
                if (sweep <= 0 || radius == 0)
                {
                    return Geometry.Empty;
                }

                var figure = new PathFigure { StartPoint = PointAt(center, radius, this.StartAngle), IsClosed = false };
                // isLargeArc is set once the sweep passes 180 degrees. For example, start 0 and
                // end 270 give sweep 270, so the long clockwise way from the top round to the left
                // point is drawn.
                figure.Segments.Add(new ArcSegment(PointAt(center, radius, this.EndAngle), new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true));
                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                return geometry;
            }
        }

        private static Point PointAt(Point center, double radius, double angle)
        {
            double radians = angle * Math.PI / 180;
            // Sine for X and minus cosine for Y put 0 degrees at the top and run clockwise,
            // because screen Y grows downward. For example, angle 90, radius 45 and center (50,50)
            // give (95,50), the right edge.
            return new Point(center.X + radius * Math.Sin(radians), center.Y - radius * Math.Cos(radians));
        }
    }
}
