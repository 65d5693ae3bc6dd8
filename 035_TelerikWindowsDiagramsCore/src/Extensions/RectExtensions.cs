namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Points of a rectangle, also of a rectangle rotated by an angle, and intersection tests.
    /// </summary>
    /// <remarks>
    /// The point methods take the angle in degrees and rotate around the center moved by centerOffset;
    /// offset moves the point inside the rectangle before it is rotated.
    /// </remarks>
    public static class RectExtensions
    {
        public static Point Position(this Rect rect)
        {
            return new Point(rect.X, rect.Y);
        }

        public static Size ToSize(this Rect rect)
        {
            return new Size(rect.Width, rect.Height);
        }

        public static double CenterX(this Rect rect)
        {
            return rect.X + (rect.Width / 2);
        }

        public static double CenterY(this Rect rect)
        {
            return rect.Y + (rect.Height / 2);
        }

        public static Point Center(this Rect rect, double angle = 0, Point centerOffset = default(Point))
        {
            return RotatedPoint(rect, new Point(rect.CenterX(), rect.CenterY()), angle, centerOffset, default(Point));
        }

        public static Point TopLeft(this Rect rect, double angle = 0, Point centerOffset = default(Point), Point offset = default(Point))
        {
            return RotatedPoint(rect, rect.TopLeft, angle, centerOffset, offset);
        }

        public static Point TopRight(this Rect rect, double angle = 0, Point centerOffset = default(Point), Point offset = default(Point))
        {
            return RotatedPoint(rect, rect.TopRight, angle, centerOffset, offset);
        }

        public static Point BottomLeft(this Rect rect, double angle = 0, Point centerOffset = default(Point), Point offset = default(Point))
        {
            return RotatedPoint(rect, rect.BottomLeft, angle, centerOffset, offset);
        }

        public static Point BottomRight(this Rect rect, double angle = 0, Point centerOffset = default(Point), Point offset = default(Point))
        {
            return RotatedPoint(rect, rect.BottomRight, angle, centerOffset, offset);
        }

        public static Point CenterTop(this Rect rect, double angle = 0, Point centerOffset = default(Point), Point offset = default(Point))
        {
            return RotatedPoint(rect, new Point(rect.CenterX(), rect.Top), angle, centerOffset, offset);
        }

        public static Point CenterBottom(this Rect rect, double angle = 0, Point centerOffset = default(Point), Point offset = default(Point))
        {
            return RotatedPoint(rect, new Point(rect.CenterX(), rect.Bottom), angle, centerOffset, offset);
        }

        public static Point CenterLeft(this Rect rect, double angle = 0, Point centerOffset = default(Point), Point offset = default(Point))
        {
            return RotatedPoint(rect, new Point(rect.Left, rect.CenterY()), angle, centerOffset, offset);
        }

        public static Point CenterRight(this Rect rect, double angle = 0, Point centerOffset = default(Point), Point offset = default(Point))
        {
            return RotatedPoint(rect, new Point(rect.Right, rect.CenterY()), angle, centerOffset, offset);
        }

        /// <summary>
        /// Gets the point at an angle in degrees on the ellipse inscribed in the rectangle.
        /// </summary>
        public static Point ArcPoint(this Rect rect, double angle)
        {
            double radians = Utils.ToRadians(angle);
            return new Point(rect.CenterX() + (rect.Width / 2 * Math.Cos(radians)), rect.CenterY() + (rect.Height / 2 * Math.Sin(radians)));
        }

        /// <summary>
        /// Grows the rectangle by the value on every side; a negative value shrinks it.
        /// </summary>
        public static Rect InflateRect(this Rect rect, double value)
        {
            return Rect.Inflate(rect, value, value);
        }

        /// <summary>
        /// Moves each side outward by its own value; negative values move it inward, down to an empty size.
        /// </summary>
        public static Rect InflateRect(this Rect rect, double left, double top, double right, double bottom)
        {
            return new Rect(rect.X - left, rect.Y - top, Math.Max(0, rect.Width + left + right), Math.Max(0, rect.Height + top + bottom));
        }

        /// <summary>
        /// Tells whether the rectangle, rotated around its center by the angle in degrees, contains the point.
        /// </summary>
        public static bool Contains(this Rect rect, Point point, double angle)
        {
            return rect.Contains(point.Rotate(rect.Center(), -angle));
        }

        /// <summary>
        /// Tells whether the bounds of the rectangle rotated around its center by the angle in degrees meet the other rectangle.
        /// </summary>
        public static bool IntersectsWith(this Rect rect, Rect other, double angle)
        {
            return rect.Rotate(angle).IntersectsWith(other);
        }

        /// <summary>
        /// Gets the bounds of the rectangle rotated by the angle in degrees around its center moved by centerOffset.
        /// </summary>
        public static Rect Rotate(this Rect rect, double angle, Point centerOffset = default(Point))
        {
            if (rect.IsEmpty || angle == 0)
            {
                return rect;
            }

            var corners = new[] { rect.TopLeft(angle, centerOffset), rect.TopRight(angle, centerOffset), rect.BottomLeft(angle, centerOffset), rect.BottomRight(angle, centerOffset) };
            return new Rect(new Point(corners.Min(p => p.X), corners.Min(p => p.Y)), new Point(corners.Max(p => p.X), corners.Max(p => p.Y)));
        }

        /// <summary>
        /// Tells whether any segment of the polyline meets the rectangle.
        /// </summary>
        public static bool IntersectsLine(this Rect rect, IList<Point> points)
        {
            return rect.IntersectsLineAtIndex(points) != -1;
        }

        /// <summary>
        /// Gets the index of the end point of the first polyline segment that meets the rectangle, or -1.
        /// </summary>
        public static int IntersectsLineAtIndex(this Rect rect, IList<Point> points)
        {
            for (int i = 1; i < points.Count; i++)
            {
                if (SegmentMeets(rect, points[i - 1], points[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        private static Point RotatedPoint(Rect rect, Point point, double angle, Point centerOffset, Point offset)
        {
            var moved = new Point(point.X + offset.X, point.Y + offset.Y);
            if (angle == 0)
            {
                return moved;
            }

            var center = new Point(rect.CenterX() + centerOffset.X, rect.CenterY() + centerOffset.Y);
            return moved.Rotate(center, angle);
        }

        /// <summary>
        /// Clips the segment against the rectangle (Liang-Barsky).
        /// </summary>
        private static bool SegmentMeets(Rect rect, Point start, Point end)
        {
            if (rect.IsEmpty)
            {
                return false;
            }

            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double t0 = 0;
            double t1 = 1;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { start.X - rect.Left, rect.Right - start.X, start.Y - rect.Top, rect.Bottom - start.Y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0)
                    {
                        return false;
                    }

                    continue;
                }

                double t = q[i] / p[i];
                if (p[i] < 0)
                {
                    t0 = Math.Max(t0, t);
                }
                else
                {
                    t1 = Math.Min(t1, t);
                }

                if (t0 > t1)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
