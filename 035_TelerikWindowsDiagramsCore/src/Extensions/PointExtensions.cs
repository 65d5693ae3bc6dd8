namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Point arithmetic used by the engine.
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// Gets the distance between two points.
        /// </summary>
        public static double Distance(this Point point, Point other)
        {
            return (point - other).Length;
        }

        /// <summary>
        /// Subtracts a point coordinate by coordinate, giving a point.
        /// </summary>
        public static Point Substract(this Point point, Point other)
        {
            return new Point(point.X - other.X, point.Y - other.Y);
        }

        /// <summary>
        /// Subtracts a point, giving the vector between them.
        /// </summary>
        public static Vector Subtract(this Point point, Point other)
        {
            return point - other;
        }

        /// <summary>
        /// Adds a point coordinate by coordinate.
        /// </summary>
        public static Point Add(this Point point, Point other)
        {
            return new Point(point.X + other.X, point.Y + other.Y);
        }

        /// <summary>
        /// Snaps each coordinate to its grid step.
        /// </summary>
        public static Point Snap(this Point point, int snapX, int snapY)
        {
            return new Point(point.X.Snap(snapX), point.Y.Snap(snapY));
        }

        /// <summary>
        /// Rotates a point around a center by an angle in degrees, clockwise on screen.
        /// </summary>
        public static Point Rotate(this Point point, Point center, double angle)
        {
            Matrix matrix = Matrix.Identity;
            matrix.RotateAt(angle, center.X, center.Y);
            return matrix.Transform(point);
        }

        /// <summary>
        /// Tells whether another point lies within the radius of this one.
        /// </summary>
        public static bool AroundPoint(this Point point, Point other, double radius)
        {
            return point.Distance(other) <= radius;
        }
    }
}
