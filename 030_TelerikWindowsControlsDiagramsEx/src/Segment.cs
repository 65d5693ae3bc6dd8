namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System.Collections.Generic;
    using System.Windows;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Encapsulates individual segment and allows to encode line or flatten series of polyline-points into it.
    /// </summary>
    internal class Segment
    {
        /// <summary>
        /// Line segments hold 2 points and CubicBeizer segments hold 4. Flatten reads Points by
        /// position according to this type.
        /// </summary>
        public enum SegmentType { Line, CubicBeizer }
        /// <summary>
        /// A private constructor leaves the Create overloads as the only way in, so Type and the
        /// matching Points length are always set together.
        /// </summary>
        private Segment() { }

        /// <summary>
        /// Line stores the destination point as 2nd, and the 1st is implicitly the previous destination point.
        /// Beizer stores destination point at the end, first 2 being control points and 3rd is implicitly the previous destination point.
        /// </summary>
        /// <value>The points.</value>
        public Point[] Points { get; private set; }
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public SegmentType Type { get; private set; }

        /// <summary>
        /// Creates line segment.
        /// </summary>
        /// <param name="point0">The point0.</param>
        /// <param name="point1">The point1.</param>
        /// <returns>Segment.</returns>
        public static Segment Create(Point point0, Point point1)
        {
            var segment = new Segment();
            segment.Type = SegmentType.Line;
            //  Naming to be clear, although only the 2nd is used for line. 
            segment.Points = new Point[2] { point0, point1 };
            return segment;
        }

        /// <summary>
        /// Creates beizer segment from 2 implicit control points and explicit destination point. Suitable for flattening approximation with <see cref="Flatten"/> method.
        /// </summary>
        /// <param name="point0">The point0.</param>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <returns>Segment.</returns>
        public static Segment Create(Point point0, Point point1, Point point2)
        {
            //  Attraction toward the center variant: http://stackoverflow.com/questions/3526385/computing-control-points-of-cubic-bezier-curves-to-approximate-arc-radius-of-a-si
            //  Simple flattering is done, even though other would probably fit better in some corners.
            Point control1 = Utils.Lerp(point0, point1, 2.0 / 3.0);
            // Together with control1, this turns the quadratic curve point0, point1, point2 into
            // an exact cubic. Its controls lie 2/3 of the way from each end point toward point1.
            // For example, (0,0), (3,0), (3,3) give controls (2,0) and (3,1).
            Point control2 = Utils.Lerp(point1, point2, 1.0 / 3.0);
            var bezier = new Segment();
            bezier.Type = SegmentType.CubicBeizer;
            bezier.Points = new Point[4] { point0, control1, control2, point2 };
            return bezier;
        }

        /// <summary>
        /// Creates beizer segment. Suitable for flattening with approximation with <see cref="Flatten"/> method.
        /// </summary>
        /// <param name="point0">The point0.</param>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <param name="point3">The point3.</param>
        /// <returns>Segment.</returns>
        public static Segment Create(Point point0, Point point1, Point point2, Point point3)
        {
            var bezier = new Segment();
            bezier.Type = SegmentType.CubicBeizer;
            bezier.Points = new Point[4] { point0, point1, point2, point3 };
            return bezier;
        }

        /// <summary>
        /// Flattens the segment to produce series of polygon points.
        /// </summary>
        /// <param name="resultPolyline">Either empty list or the first point of the polyline.</param>
        /// <param name="tolerance">Higher value means less computation, but lower approximation.</param>
        /// <param name="resultParameters">Either empty list or the beizer-curve parameter, 2 for the middle curve point, for example: 0.5</param>
        public void Flatten(IList<Point> resultPolyline, double tolerance, IList<double> resultParameters)
        {
            // A Type outside these two cases appends nothing to either list.
            switch (this.Type)
            {
                case SegmentType.Line:
                    // Only the destination is appended, because the start point is expected to be
                    // in the list already, either from the caller or from the previous segment.
                    // Adding Points[0] as well would duplicate it.
                    resultPolyline.Add(this.Points[1]);
                    if (resultParameters != null)
                    {
                        // 1.0 marks the segment's end, matching the single point just added.
                        resultParameters.Add(1.0);
                    }

                    break;

                case SegmentType.CubicBeizer:
                    BezierCurveFlattener.FlattenCubic(this.Points, tolerance, resultPolyline, true, resultParameters);
                    break;
            }
        }
    }
}
