namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System.Collections.Generic;
    using System.Windows;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Approximates a cubic Bezier curve by a polyline, halving the curve until each piece lies within the tolerance of its chord.
    /// </summary>
    internal static class BezierCurveFlattener
    {
        /// <summary>
        /// At most 2^10 pieces per curve, so a zero or negative tolerance still ends.
        /// </summary>
        private const int MaxDepth = 10;

        /// <summary>
        /// Appends the polyline points of the curve <paramref name="points"/> (start, two control points, end) to <paramref name="resultPolyline"/>,
        /// and the curve parameter of each appended point to <paramref name="resultParameters"/> when it is not null.
        /// </summary>
        /// <param name="skipFirst">True when the start point is already the last point of the polyline.</param>
        public static void FlattenCubic(Point[] points, double tolerance, IList<Point> resultPolyline, bool skipFirst, IList<double> resultParameters)
        {
            if (!skipFirst)
            {
                Add(points[0], 0.0, resultPolyline, resultParameters);
            }

            Subdivide(points[0], points[1], points[2], points[3], 0.0, 1.0, tolerance, MaxDepth, resultPolyline, resultParameters);
        }

        private static void Subdivide(Point p0, Point p1, Point p2, Point p3, double t0, double t1, double tolerance, int depth, IList<Point> resultPolyline, IList<double> resultParameters)
        {
            if (depth == 0 || (DistanceToChord(p1, p0, p3) <= tolerance && DistanceToChord(p2, p0, p3) <= tolerance))
            {
                Add(p3, t1, resultPolyline, resultParameters);
                return;
            }

            // De Casteljau at the middle: both halves are exact cubics of the same curve.
            Point p01 = Utils.Lerp(p0, p1, 0.5);
            Point p12 = Utils.Lerp(p1, p2, 0.5);
            Point p23 = Utils.Lerp(p2, p3, 0.5);
            Point p012 = Utils.Lerp(p01, p12, 0.5);
            Point p123 = Utils.Lerp(p12, p23, 0.5);
            Point middle = Utils.Lerp(p012, p123, 0.5);
            double tm = (t0 + t1) / 2;
            Subdivide(p0, p01, p012, middle, t0, tm, tolerance, depth - 1, resultPolyline, resultParameters);
            Subdivide(middle, p123, p23, p3, tm, t1, tolerance, depth - 1, resultPolyline, resultParameters);
        }

        private static double DistanceToChord(Point point, Point start, Point end)
        {
            Vector chord = end - start;
            Vector offset = point - start;
            double length = chord.Length;
            return length == 0 ? offset.Length : System.Math.Abs((chord.X * offset.Y) - (chord.Y * offset.X)) / length;
        }

        private static void Add(Point point, double parameter, IList<Point> resultPolyline, IList<double> resultParameters)
        {
            resultPolyline.Add(point);
            if (resultParameters != null)
            {
                resultParameters.Add(parameter);
            }
        }
    }
}
