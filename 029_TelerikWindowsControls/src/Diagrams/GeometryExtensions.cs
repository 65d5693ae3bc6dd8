/*
 * Turns diagram connection data into WPF path geometries, and provides helpers that build, clone
 * and convert geometries. A connection goes from CreateConnectionGeometry into a
 * PolylineSpecification. CreateLineGeometry then draws the two end caps first, because each cap
 * call moves the line's start or end back to the cap's base. It copies those moved points into the
 * bridge crossing lists, and only then draws the polyline, Bezier or sampled spline body. Polyline
 * bodies go through GetPolylineLineFigures, which may call CreateRoundedPolyline; rounding reads
 * DiagramConstants.ConnectionCornerRadius and bow bridges read DiagramConstants.CrossingRadius.
 * The other public members stand alone: fluent figure builders, type-by-type cloning, conversion
 * of shape geometries to PathGeometry, and parsing of path mini-language text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.Controls.Diagrams.Properties;


namespace Telerik.Windows.Controls.Diagrams
{
    using CommonExtensions = Telerik.Windows.Diagrams.Core.CommonExtensions;

    /// <summary>
    /// Contains extension methods for creating, copying and converting geometries.
    /// </summary>
    public static class GeometryExtensions
    {
        #region Private Fields

        /// <summary>
        /// Culture used when AsPathGeometry writes a StreamGeometry out as text. The en-US culture
        /// uses a '.' decimal separator, so the text does not depend on the current user's culture.
        /// </summary>
        private static readonly CultureInfo FormatProvider = new CultureInfo("en-us");

        /// <summary>
        /// Scale factor that turns an edge thickness into the gap FindIntersection leaves between
        /// an arrow and a shape border. With the constants below it is sqrt(3*3 + 5*5) / 10 =
        /// sqrt(34) / 10, about 0.583. Both inputs are const, so declaring them after this static
        /// field does not affect its value.
        /// </summary>
        private static readonly double ThickCoef = Math.Sqrt(ArrowWidth * ArrowWidth + ArrowHeight * ArrowHeight) / 10;

        /// <summary>
        /// Arrow extent along the line; only used to build ThickCoef.
        /// </summary>
        private const double ArrowHeight = 5;

        /// <summary>
        /// Arrow extent across the line; only used to build ThickCoef.
        /// </summary>
        private const double ArrowWidth = 3;

        /// <summary>
        /// Sampling step for spline approximation. Segment emits about one point per 2 units of
        /// Manhattan distance between a piece's ends, so a larger value gives a coarser polyline.
        /// </summary>
        private const double Tolerance = 2;

        #endregion

        #region Methods

        /// <summary>
        /// Builds a connection's geometry in its own local space and hands the drawing to
        /// CreateLineGeometry. Start and end are shifted by connection.Position, and the cap,
        /// tension and bounds settings are copied into a PolylineSpecification. Crossing data is
        /// only requested when a bridge type is set, because only the bridged polyline path reads
        /// it.
        /// </summary>
        public static Geometry CreateConnectionGeometry(IConnection connection, Telerik.Windows.Diagrams.Core.BridgeType connectionBridge, bool connectionRoundedCorners)
        {

            Point startPoint = connection.StartPoint;
            Point endPoint = connection.EndPoint;

            Point relativeStart = startPoint;
            Point relativeEnd = endPoint;
            var points = ConnectionUtilities.TranslateConnectionPoints(connection, false).ToList();

            relativeStart = relativeStart.Substract(connection.Position);
            relativeEnd = relativeEnd.Substract(connection.Position);

            // crossingsData stays null for BridgeType.None; in that case CreateLineGeometry never
            // touches Crossings.
            CrossingsData crossingsData = null;
            if (connectionBridge != Telerik.Windows.Diagrams.Core.BridgeType.None)
            {
                crossingsData = connection.GetCrossings();
            }
            return CreateLineGeometry(new PolylineSpecification
            {
                StartPoint = relativeStart,
                EndPoint = relativeEnd,
                Points = points,
                ConnectionType = connection.ConnectionType,
                StartCapType = connection.SourceCapType,
                EndCapType = connection.TargetCapType,
                StartCapWidth = connection.SourceCapSize.Width,
                StartCapHeight = connection.SourceCapSize.Height,
                EndCapWidth = connection.TargetCapSize.Width,
                EndCapHeight = connection.TargetCapSize.Height,
                BezierTension = connection.BezierTension,
                BridgeType = connectionBridge,
                Crossings = crossingsData,
                Bounds = connection.GetActualBounds(true),
                RoundedCorners = connectionRoundedCorners
            });
        }

        /// <summary>
        /// Central drawing routine. It returns null when start equals end and there are no
        /// intermediate points; in every other case Points must be non-null. Caps are built before
        /// the body because CreateConnectionCapFigure rewrites the local start and end through ref
        /// to the cap's base point. The body is then drawn from those base points, so it does not
        /// run through a filled cap. Figures are added in this order: source cap, target cap, then
        /// one or more body figures.
        /// </summary>
        public static Geometry CreateLineGeometry(PolylineSpecification specs)
        {
            if (specs == null)
            {
                throw new ArgumentNullException("specs");
            }
            if (specs.StartPoint == specs.EndPoint && specs.Points == null)
            {
                return null;
            }
            var result = new PathGeometry();
            var start = specs.StartPoint;
            var end = specs.EndPoint;
            Point targetCapBase, sourceCapBase;

            // For splines the caps aim along the curve. GetSplineFigureTangents samples a point on
            // the first and last spline pieces, so an arrow follows the bend instead of pointing
            // straight at the next control point.
            if (specs.ConnectionType == Telerik.Windows.Diagrams.Core.ConnectionType.Spline)
            {
                var points = new List<Point> { specs.StartPoint };
                points.AddRange(specs.Points);
                points.Add(specs.EndPoint);
                GetSplineFigureTangents(points, out sourceCapBase, out targetCapBase);
            }
            else
            {
                // For the other types, each cap aims at its nearest intermediate point, or at the
                // opposite end when there are none. Example: start (0,0), Points [(50,0), (50,40)]
                // and end (90,40) give a source direction point of (50,0) and a target direction
                // point of (50,40).
                targetCapBase = specs.Points.Count == 0 ? specs.StartPoint : specs.Points[specs.Points.Count - 1];
                sourceCapBase = specs.Points.Count == 0 ? specs.EndPoint : specs.Points[0];
            }
            // A cap counts as filled when its enum name contains "Filled": Arrow1Filled is filled
            // and Arrow1 is not. A new CapType member is filled only if its name follows that
            // pattern.
            var sourceIsFilled = specs.StartCapType.ToString().Contains("Filled");
            var targetIsFilled = specs.EndCapType.ToString().Contains("Filled");
            // The connection end is the cap's tip, and the second point only sets the direction.
            // On return, start holds where the body should begin; it is unchanged when no cap is
            // drawn.
            var topSrcPathFigure = CreateConnectionCapFigure(
                specs.StartPoint,
                sourceCapBase,
                specs.StartCapType,
                specs.StartCapWidth,
                specs.StartCapHeight,
                ref start, sourceIsFilled);

            if (topSrcPathFigure != null)
            {
                result.Figures.Add(topSrcPathFigure);
            }

            var topTargPathFigure = CreateConnectionCapFigure(
                specs.EndPoint,
                targetCapBase,
                specs.EndCapType,
                specs.EndCapWidth,
                specs.EndCapHeight,
                ref end, targetIsFilled);

            if (topTargPathFigure != null)
            {
                result.Figures.Add(topTargPathFigure);
            }

            // Bridged polylines need Crossings with at least one list, and those lists are edited
            // in place. The caller's CrossingsData ends with the post-cap start as the first point
            // of its first list and the post-cap end as the last point of its last list. With a
            // single segment, both edits land in the same list.
            if (specs.BridgeType != Telerik.Windows.Diagrams.Core.BridgeType.None
                && specs.ConnectionType == Telerik.Windows.Diagrams.Core.ConnectionType.Polyline)
            {
                // Replace the first crossing point with the start calculated after the cap
                if (specs.Crossings.SegmentCrossings[0].Any())
                {
                    // The old first entry is removed only if there is one, so an empty first list
                    // still receives the start point.
                    specs.Crossings.SegmentCrossings[0].RemoveAt(0);
                }

                specs.Crossings.SegmentCrossings[0].Insert(0, start);

                // Replace the last crossing point with the end calculated after the cap
                PointCollection lastCrossings = specs.Crossings.SegmentCrossings[specs.Crossings.SegmentCrossings.Count - 1];
                // Same rule for the end: an empty last list just receives the end point.
                if (lastCrossings.Any())
                {
                    lastCrossings.Remove(lastCrossings.Last());
                }

                lastCrossings.Add(end);
            }

            switch (specs.ConnectionType)
            {
                // A fresh specification carries the cap-adjusted ends. Cap and tension settings
                // are left out because the polyline body does not use them.
                case Telerik.Windows.Diagrams.Core.ConnectionType.Polyline:
                    var lastPathFigures = GetPolylineLineFigures(
                        new PolylineSpecification
                        {
                            StartPoint = start,
                            EndPoint = end,
                            RoundedCorners = specs.RoundedCorners,
                            Points = specs.Points,
                            BridgeType = specs.BridgeType,
                            Crossings = specs.Crossings,
                            Bounds = specs.Bounds
                        });

                    result.Figures.AddRange(lastPathFigures);
                    break;
                case Telerik.Windows.Diagrams.Core.ConnectionType.Bezier:
                    // Bezier handles come from Points only when it holds exactly two entries. With
                    // any other count, both handles are the default Point (0,0).
                    Point startTangentPoint = specs.Points.Count == 2 ? specs.Points[0] : default(Point);
                    Point endTangentPoint = specs.Points.Count == 2 ? specs.Points[1] : default(Point);

                    PathFigure figure = CreateBezierLineFigure(
                        start,
                        end,
                        startTangentPoint,
                        endTangentPoint,
                        specs.BezierTension);

                    figure.IsFilled = false;
                    figure.IsClosed = false;
                    result.Figures.Add(figure);
                    break;
                case Telerik.Windows.Diagrams.Core.ConnectionType.Spline:
                    // The spline passes through the cap-adjusted start, every intermediate point
                    // and the cap-adjusted end. This list always has at least two points, so
                    // CreateSplineFigures returns a figure.
                    var points = new List<Point> { start };
                    points.AddRange(specs.Points);
                    points.Add(end);
                    var splineFigures = CreateSplineFigures(points);
                    result.Figures.AddRange(splineFigures);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Wraps GetPolylineLineFigures in a new PathGeometry. When the bridge type leaves gaps,
        /// the result can hold several figures.
        /// </summary>
        public static PathGeometry CreatePolylineLineFigure(PolylineSpecification specs)
        {
            var result = new PathGeometry();
            var lastPathFigures = GetPolylineLineFigures(specs);
            result.Figures.AddRange(lastPathFigures);
            return result;
        }

        public static Geometry CreateEllipse(Point center, double radiusX, double radiusY)
        {
            return new EllipseGeometry
            {
                Center = center,
                RadiusX = radiusX,
                RadiusY = radiusY
            };
        }

        /// <summary>
        /// Builds one figure that starts at startPoint and holds the given segments in list order;
        /// the figure is left open.
        /// </summary>
        public static Geometry CreatePathGeometry(Point startPoint, IList<PathSegment> pathSegments)
        {
            var geometry = new PathGeometry
            {
                Figures = new PathFigureCollection()
            };
            var pathFigure = new PathFigure { StartPoint = startPoint };
            foreach (PathSegment pathSegment in pathSegments)
            {
                pathFigure.Segments.Add(pathSegment);
            }
            geometry.Figures.Add(pathFigure);
            return geometry;
        }

        /// <summary>
        /// Single-figure Bezier geometry. tension goes to CreateBezierLineFigure, which places the
        /// control points along the lines from each end toward its Bezier point.
        /// </summary>
        public static Geometry CreateBezier(Point startPoint, Point endPoint, Point startBezierPoint, Point endBezierPoint, double tension = 1)
        {
            var geometry = new PathGeometry();
            geometry.Add(CreateBezierLineFigure(startPoint, endPoint, startBezierPoint, endBezierPoint, tension));
            return geometry;
        }

        /// <summary>
        /// Finds where a line from sourcePoint toward targetPoint meets a shape outline around
        /// targetPoint, which is treated as the shape's centre. Ellipse and rectangle geometries
        /// are handled; any other geometry returns targetPoint unchanged. For arrows, the point is
        /// pushed outward by edgeThick * ThickCoef, so a thickness of 2 adds about 1.17 units.
        /// </summary>
        public static Point FindIntersection(Point sourcePoint, Point targetPoint, Geometry geometry, double edgeThick, bool isArrow)
        {
            double coef = isArrow ? edgeThick * ThickCoef : 0;
            var ellipseGeometry = geometry as EllipseGeometry;

            if (ellipseGeometry != null)
            {
                // The angle runs from the centre toward the source, so the result lies on the
                // source's side. The point is (cx + (rx + coef) cos, cy + (ry + coef) sin). For a
                // circle of radius 10 with the source straight to the left and coef 0, the result
                // is 10 units left of the centre.
                double angle = Math.Atan2(sourcePoint.Y - targetPoint.Y, sourcePoint.X - targetPoint.X);
                double sin = Math.Sin(angle), cos = Math.Cos(angle);
                return new Point(
                    targetPoint.X + ((ellipseGeometry.RadiusX + coef) * cos),
                    targetPoint.Y + ((ellipseGeometry.RadiusY + coef) * sin));
            }

            var rectGeometry = geometry as RectangleGeometry;

            if (rectGeometry != null)
            {
                // A vertical line would divide by zero in the slope, so it is handled separately.
                // The point sits on the centre of the top or bottom edge facing the source, offset
                // by half the height plus coef. Example: target (0,0), source (0,-50), height 20
                // and coef 0 give (0,-10).
                if (Math.Abs(targetPoint.X - sourcePoint.X) < Utils.Epsilon)
                {
                    return targetPoint.Y > sourcePoint.Y
                               ? new Point(targetPoint.X, targetPoint.Y - (coef + rectGeometry.Rect.Height / 2))
                               : new Point(targetPoint.X, targetPoint.Y + (coef + rectGeometry.Rect.Height / 2));
                }

                // Slope of the line. sng is +1 when the source is left of the target and -1
                // otherwise, which selects the edge facing the source.
                double tagentGamma = (targetPoint.Y - sourcePoint.Y) / (targetPoint.X - sourcePoint.X);
                int sng = sourcePoint.X < targetPoint.X ? 1 : -1;

                Point newEndPoint;
                // gamma lies between -90° and 90°. When its size is at most 45°, the point goes on
                // the left or right edge, half the width from the centre along x. Otherwise it
                // goes on the top or bottom edge, half the height along y. In both cases the other
                // coordinate follows the slope.
                double gamma = Math.Atan(tagentGamma);

                double cos = Math.Cos(gamma), sin = Math.Sin(gamma);

                if (tagentGamma < 0)
                {
                    if ((gamma <= Math.PI / 4 && gamma >= 0) || (gamma >= -Math.PI / 4 && gamma <= 0))
                    {
                        // Negative slopes use the absolute slope and flip the sign of the y
                        // offset, so the same edge formulas serve lines that fall to the right.
                        tagentGamma = Math.Abs(tagentGamma);
                        double yf = targetPoint.Y + sng * tagentGamma * rectGeometry.Rect.Width / 2,
                               xf = targetPoint.X - sng * rectGeometry.Rect.Width / 2;
                        newEndPoint = new Point(xf, yf);
                    }
                    else
                    {
                        tagentGamma = Math.Abs(tagentGamma);
                        double yf = targetPoint.Y + sng * rectGeometry.Rect.Height / 2,
                               xf = targetPoint.X - sng * rectGeometry.Rect.Height / (tagentGamma * 2);
                        newEndPoint = new Point(xf, yf);
                    }
                }
                else
                {
                    if ((gamma <= Math.PI / 4 && gamma >= 0) || (gamma >= -Math.PI / 4 && gamma <= 0))
                    {
                        // Example: source (-100,0), target (0,0), width 40 give slope 0 and sng 1,
                        // so yf = 0 and xf = 0 - 20, a point of (-20,0) on the left edge.
                        double yf = targetPoint.Y - sng * tagentGamma * rectGeometry.Rect.Width / 2,
                               xf = targetPoint.X - sng * rectGeometry.Rect.Width / 2;
                        newEndPoint = new Point(xf, yf);
                    }
                    else
                    {
                        double yf = targetPoint.Y - sng * rectGeometry.Rect.Height / 2,
                               xf = targetPoint.X - sng * rectGeometry.Rect.Height / (tagentGamma * 2);
                        newEndPoint = new Point(xf, yf);
                    }
                }
                // Moves the border point back along the line toward the source by coef, leaving
                // room for the arrow cap. In the example above, coef 1 gives (-21,0).
                return new Point(newEndPoint.X - (sng * cos * coef), newEndPoint.Y - (sng * sin * coef));
            }

            return targetPoint;
        }

        /// <summary>
        /// Appends straight and arc segments that trace points with every inner corner rounded. No
        /// segment is added for points[0], so the figure's StartPoint must already be that point.
        /// The radius comes from DiagramConstants.ConnectionCornerRadius. A zero radius appends
        /// nothing at all, not even straight lines, and a negative radius throws.
        /// </summary>
        public static void CreateRoundedPolyline(PathFigure figure, IList<Point> points, bool addLastLine)
        {
            if (Math.Abs(DiagramConstants.ConnectionCornerRadius) < Utils.Epsilon)
            {
                return;
            }
            if (DiagramConstants.ConnectionCornerRadius < 0)
            {
                throw new InvalidOperationException(ExceptionResources.NegativeCornerRadius);
            }

            // Scratch outputs filled by the ref-based polar conversions and reused for every
            // corner.
            double rad1 = 0, rad2 = 0, ang1 = 0, ang2 = 0, ang3 = 0, ang4 = 0, kx = 0, ky = 0;

            // Two points have no corner, so a single line to the end is appended whatever
            // addLastLine says.
            if (points.Count == 2)
            {
                figure.Segments.Add(
                new LineSegment
                {
                    Point = points[1],
                });
                return;
            }

            // r carries over between iterations: the recomputation below replaces it with the
            // radius actually used at a corner. A radius shortened at one corner therefore stays
            // shortened for the corners after it.
            double r = DiagramConstants.ConnectionCornerRadius;
            for (int i = 0; i < points.Count - 2; i++)
            {
                var pt1 = points[i];
                var pt2 = points[i + 1];
                var pt3 = points[i + 2];

                // Polar angle in degrees and distance from the corner pt2 to each neighbour; rad1
                // and rad2 are the lengths of the incoming and outgoing legs.
                Utils.CartesianToPolar(pt2, pt1, ref ang1, ref rad1);
                Utils.CartesianToPolar(pt2, pt3, ref ang2, ref rad2);
                Utils.NormalizeAngle(ang1);
                Utils.NormalizeAngle(ang2);

                // A zero-length outgoing leg adds nothing for this corner.
                if (rad2 >= Utils.Epsilon)
                {
                    // Adding 360 keeps ang2 at or above ang1, so diff = ang2 - ang1 falls in the
                    // range 0 to 360.
                    if (ang2 < ang1)
                    {
                        ang2 += 360.0;
                    }

                    double diff = ang2 - ang1;

                    // A diff of 0 or 180 means the legs are in line. No arc is needed and no
                    // segment is added, so the next segment added continues straight past this
                    // point.
                    if (Math.Abs(diff - 0.0) >= Utils.Epsilon && Math.Abs(diff - 180.0) >= Utils.Epsilon)
                    {
                        bool legsSwapped = false;
                        // Angles are kept so the inner angle is at most 180°. legsSwapped records that
                        // the two legs were swapped, so the drawing order is restored later.
                        if (diff > 180.0)
                        {
                            legsSwapped = true;
                            Utils.Swap(ref ang1, ref ang2);
                            Utils.Swap(ref rad1, ref rad2);
                            diff = 360.0 - diff;
                        }

                        // alpha is half the corner angle. rt is the distance from the corner to
                        // where the arc touches each leg, r / tan(alpha). It is capped at half the
                        // shorter leg so neighbouring roundings cannot overlap, and r is then
                        // recomputed to fit the capped rt. Example: a 90° corner (alpha 45°) with
                        // r = 5 and legs of 8 and 20 gives rt = min(5, 4) = 4 and r = 4.
                        double alpha = Utils.ToRadians(diff / 2.0);
                        double radmin = Math.Min(rad1, rad2);
                        double sin_a;
                        double cos_a;
                        sin_a = Math.Sin(alpha);
                        cos_a = Math.Cos(alpha);
                        double rt = r / Math.Tan(alpha);
                        rt = Math.Min(rt, radmin / 2.0);
                        r = sin_a * rt / cos_a;

                        // Tangent points, each rt along its leg from the corner.
                        Point pt01 = Utils.PolarToCartesian(pt2, ang1, rt);
                        Point pt02 = Utils.PolarToCartesian(pt2, ang2, rt);
                        // rc, computed by Utils.Distance from rt and r, is the distance from the
                        // corner to the arc centre. The centre lies on the bisector at angle ang1
                        // + diff / 2.
                        double rc = Utils.Distance(rt, r);

                        Point center = Utils.PolarToCartesian(pt2, ang1 + diff / 2.0, rc);

                        // Angles from the centre to both tangent points. The loop adds 360 to the
                        // smaller one until they are within 180° of each other. The swap below
                        // leaves ang3 <= ang4, so ang4 - ang3 is the arc's extent.
                        Utils.CartesianToPolar(center, pt01, ref ang3, ref rad1);
                        Utils.CartesianToPolar(center, pt02, ref ang4, ref rad2);

                        while (Math.Abs(ang4 - ang3) > 180.0)
                        {
                            if (ang4 < ang3)
                            {
                                ang4 += 360.0;
                            }
                            else
                            {
                                ang3 += 360.0;
                            }
                        }

                        if (ang4 < ang3)
                        {
                            Utils.Swap(ref ang4, ref ang3);
                        }

                        // Restores the drawing order when the legs were swapped, so the line
                        // always goes first to the tangent point on the incoming leg.
                        if (legsSwapped)
                        {
                            Utils.Swap(ref pt01, ref pt02);
                        }

                        figure.Segments.Add(
                            new LineSegment
                            {
                                Point = pt01
                            });

                        // Start angle and signed sweep for AddArc. Without swapped legs, the start
                        // is 360 - ang4 and the sweep is +(ang4 - ang3); with swapped legs, the
                        // start is 360 - ang3 and the sweep is -(ang4 - ang3). The arc lies in a
                        // square of side 2r centred on center, and false leaves the figure's
                        // StartPoint alone.
                        double sweep = 360 - ang3;
                        double ang = -(ang4 - ang3);
                        if (!legsSwapped)
                        {
                            sweep += ang;
                            ang = -ang;
                        }

                        figure.AddArc(center.X - r, center.Y - r, r * 2, r * 2, sweep, ang, false);
                    }
                }
            }
            // Callers that continue the path themselves pass false; GetPolylineLineFigures does
            // this when rounding a corner inside bridge data.
            if (addLastLine)
            {
                figure.Segments.Add(
                    new LineSegment
                    {
                        Point = points[points.Count - 1],
                    });
            }
        }

        /// <summary>
        /// Convenience polyline. With no intermediate points it returns Geometry.Empty, even when
        /// start and end differ, rather than a straight line. No crossing data is supplied.
        /// </summary>
        public static Geometry CreateLineGeometry(Point startPoint, Point endPoint, bool roundedCorners = false, params Point[] points)
        {
            if (points.Length < 1)
            {
                return Geometry.Empty;
            }

            var geometry = CreatePolylineLineFigure(new PolylineSpecification
            {
                StartPoint = startPoint,
                EndPoint = endPoint,
                RoundedCorners = roundedCorners,
                Points = points.ToList()
            });
            return geometry;
        }

        /// <summary>
        /// Outputs one point on the spline near each end, which CreateLineGeometry uses as each
        /// cap's direction. Fewer than two points leave both outputs at (0,0), and exactly two
        /// points make each end aim at the other. Otherwise GetSplineFigureTangentPoint samples the
        /// first and last spline pieces, using the wrap-around neighbours when isClosed is set.
        /// </summary>
        public static void GetSplineFigureTangents(IList<Point> points, out Point startTangentPoint, out Point endTangentPoint, double tension = 0.5, bool isClosed = false)
        {
            startTangentPoint = default(Point);
            endTangentPoint = default(Point);
            if (points.Count < 2)
            {
                return;
            }

            if (points.Count == 2)
            {
                startTangentPoint = points[1];
                endTangentPoint = points[0];
                return;
            }

            var lastPointIndex = points.Count - 1;
            var preLastPointIndex = points.Count - 2;

            // The first piece runs from points[0] to points[1]; an open curve repeats points[0] as
            // its missing previous neighbour.
            startTangentPoint = GetSplineFigureTangentPoint(
                ManipulationPointType.Start,
                isClosed ? points[lastPointIndex] : points[0],
                points[0],
                points[1],
                points[2],
                tension);

            // The last piece runs from the second-to-last point to the last; an open curve repeats
            // the last point as its missing next neighbour.
            endTangentPoint = GetSplineFigureTangentPoint(
                ManipulationPointType.End,
                points[preLastPointIndex - 1],
                points[preLastPointIndex],
                points[preLastPointIndex + 1],
                isClosed ? points[0] : points[preLastPointIndex + 1],
                tension);
        }

        /// <summary>
        /// Approximates a cardinal spline through points with one figure holding a single
        /// PolyLineSegment of sampled points. Null or empty input returns null. A single point
        /// gives a figure with no drawn points. Two points give a straight sampled line, or a
        /// two-piece loop when closed. Each piece from points[i] to points[i + 1] uses its outer
        /// neighbours to set its tangents; at open ends, the end point itself stands in for the
        /// missing neighbour.
        /// </summary>
        public static IList<PathFigure> CreateSplineFigures(IList<Point> points, double tension = 0.5, bool isClosed = false, bool isFilled = false)
        {
            if (points == null || points.Count < 1)
            {
                return null;
            }

            var mainPolyline = new PolyLineSegment();
            var mainFigure = new PathFigure
            {
                IsClosed = isClosed,
                IsFilled = isFilled,
                StartPoint = points[0]
            };
            mainFigure.Segments.Add(mainPolyline);

            var figures = new List<PathFigure> { mainFigure };

            if (points.Count < 2)
            {
                return figures;
            }

            if (points.Count == 2)
            {
                if (!isClosed)
                {
                    // With pt0 = pt1 and pt2 = pt3, both end tangents equal tension times the
                    // chord, so the samples lie on the straight line between the two points.
                    Segment(mainPolyline.Points, points[0], points[0], points[1], points[1], tension, tension, Tolerance);
                }
                else
                {
                    Segment(mainPolyline.Points, points[1], points[0], points[1], points[0], tension, tension, Tolerance);
                    Segment(mainPolyline.Points, points[0], points[1], points[0], points[1], tension, tension, Tolerance);
                }
            }
            else
            {
                // Index roles: i = 0 is the first piece and i = Count - 2 is the last real piece.
                // i = Count - 1 only adds the closing piece back to points[0] for closed curves.
                // Every other index is an inner piece with real neighbours on both sides. With
                // three points, i = 1 is already the last piece.
                for (int i = 0; i < points.Count; i++)
                {
                    if (i == 0)
                    {
                        Segment(mainPolyline.Points, isClosed ? points[points.Count - 1] : points[0], points[0], points[1], points[2], tension, tension, Tolerance);
                    }
                    else if (i == points.Count - 2)
                    {
                        Segment(mainPolyline.Points, points[i - 1], points[i], points[i + 1], isClosed ? points[0] : points[i + 1], tension, tension, Tolerance);
                    }
                    else if (i == points.Count - 1)
                    {
                        if (isClosed)
                        {
                            Segment(mainPolyline.Points, points[i - 1], points[i], points[0], points[1], tension, tension, Tolerance);
                        }
                    }
                    else
                    {
                        Segment(mainPolyline.Points, points[i - 1], points[i], points[i + 1], points[i + 2], tension, tension, Tolerance);
                    }
                }
            }
            return figures;
        }

        /// <summary>
        /// Clones this geometry.
        /// </summary>
        /// <returns>A clonned geometry.</returns>
        public static Geometry Clone(this Geometry geometry)
        {
            // A null geometry is returned as null.
            if (geometry == null)
            {
                return null;
            }
            // Dispatches on the concrete type. GeometryGroup, StreamGeometry and any other type
            // fall through to the ArgumentException.
            var ellipse = geometry as EllipseGeometry;
            if (ellipse != null)
            {
                return ellipse.CloneEllipseGeometry();
            }
            var rectangle = geometry as RectangleGeometry;
            if (rectangle != null)
            {
                return rectangle.CloneRectangleGeometry();
            }
            var line = geometry as LineGeometry;
            if (line != null)
            {
                return line.CloneLineGeometry();
            }
            var combined = geometry as PathGeometry;
            if (combined != null)
            {
                return combined.CloneCustomGeometry();
            }
            throw new ArgumentException("geometry is unknown type");
        }

        public static PathGeometry AsPathGeometry(this Geometry original)
        {
            // A PathGeometry comes back as the same instance, so changes to the result also change
            // the original. ConvertToPathGeometry for groups checks for this case.
            var geometry = original as PathGeometry;

            // A StreamGeometry is written out as path mini-language text using FormatProvider and
            // read back through GetPathGeometry.
            if (original is StreamGeometry && geometry == null)
            {
                geometry = GetPathGeometry(original.ToString(FormatProvider));
            }

            if (geometry == null)
            {
                // Each converter returns null for a null argument, so only the one matching the
                // runtime type can produce a result. null is returned when none does, which
                // includes the case where that converter rejects the geometry's bounds.
                geometry = ConvertToPathGeometry(original as RectangleGeometry)
                           ?? ConvertToPathGeometry(original as EllipseGeometry)
                           ?? ConvertToPathGeometry(original as LineGeometry)
                           ?? ConvertToPathGeometry(original as GeometryGroup);
                if (geometry == null)
                {
                    return null;
                }
            }

            return geometry;
        }

        /// <summary>
        /// Parses path mini-language text into a new PathGeometry. Leading whitespace and an
        /// optional fill-rule prefix are consumed here; the rest, from index i, goes to
        /// InternalGeometryParser. Example: " F1 M0,0 L10,10" sets FillRule.Nonzero and parsing
        /// resumes at index 3.
        /// </summary>
        public static PathGeometry GetPathGeometry(string abbreviatedGeometry)
        {
            if (abbreviatedGeometry == null)
            {
                throw new ArgumentNullException("abbreviatedGeometry");
            }
            var geometry = new PathGeometry
            {
                Figures = new PathFigureCollection()
            };

            int i = 0;
            while (i < abbreviatedGeometry.Length && char.IsWhiteSpace(abbreviatedGeometry, i))
            {
                i++;
            }

            if (i < abbreviatedGeometry.Length && abbreviatedGeometry[i] == 'F')
            {
                i = i + 1;
                while (i < abbreviatedGeometry.Length && char.IsWhiteSpace(abbreviatedGeometry, i))
                {
                    i++;
                }

                // After optional whitespace, 'F' must be followed by '0' (EvenOdd) or '1'
                // (Nonzero). Anything else, or the end of the text, throws FormatException.
                if (i == abbreviatedGeometry.Length ||
                    ((abbreviatedGeometry[i] != '0') && (abbreviatedGeometry[i] != '1')))
                {
                    throw new FormatException();
                }

                geometry.FillRule = ((abbreviatedGeometry[i] == '0') ? FillRule.EvenOdd : FillRule.Nonzero);
                i = i + 1;
            }

            var parser = new InternalGeometryParser(geometry);
            parser.Parse(abbreviatedGeometry, i);

            return geometry;
        }

        /// <summary>
        /// Fluent add method for path geometry.
        /// </summary>
        /// <param name="pathGeometry">Current path geometry to be extended.</param>
        /// <param name="pathFigure">Path figure to be added.</param>
        /// <returns>Extended path geometry.</returns>
        public static PathGeometry Add(this PathGeometry pathGeometry, PathFigure pathFigure)
        {
            pathGeometry.Figures.Add(pathFigure);
            return pathGeometry;
        }

        /// <summary>
        /// Fluent add method for path figure
        /// Added and start point specified.
        /// </summary>
        /// <param name="pathFigure">Current path figure to be extended.</param>
        /// <param name="segment">Path segment to be added.</param>
        /// <param name="startPoint">Start point of the added segment.</param>
        /// <returns>Extended path figure.</returns>
        public static PathFigure Add(this PathFigure pathFigure, PathSegment segment, Point startPoint)
        {
            // Every call overwrites the figure's StartPoint, so after several calls the figure
            // starts at the most recent start point and all its segments are drawn from there.
            pathFigure.StartPoint = startPoint;
            return pathFigure.Add(segment);
        }

        /// <summary>
        /// Adds path segment to specified path figure.
        /// </summary>
        /// <param name="pathFigure">Current path figure to be extended.</param>
        /// <param name="segment">Path segment to be added.</param>
        /// <returns>Extended path figure.</returns>
        public static PathFigure Add(this PathFigure pathFigure, PathSegment segment)
        {
            pathFigure.Segments.Add(segment);
            return pathFigure;
        }

        /// <summary>
        /// Adds arc segment to specified path figure.
        /// </summary>
        /// <param name="pathFigure">Current path figure to be extended.</param>
        /// <param name="x">Starting point x-coordinate.</param>
        /// <param name="y">Starting point y-coordinate.</param>
        /// <param name="width">Sum of arcs' radiusses in x-direction.</param>
        /// <param name="height">Sum of arcs' radiusses in y-direction.</param>
        /// <param name="startAngle">Angle in degrees.</param>
        /// <param name="sweep">Angle in degrees.</param>
        /// <param name="startPoint">If <c>true</c> sets specified figure's StartPoint to the new segment's starting point.</param>
        public static void AddArc(this PathFigure pathFigure, double x, double y, double width, double height, double startAngle, double sweep, bool startPoint)
        {
            AddArc(pathFigure, new Rect(x, y, width, height), startAngle, sweep, startPoint);
        }

        /// <summary>
        /// Adds arc to the figure.
        /// </summary>
        /// <param name="pathFigure">Current path figure to be extended.</param>
        /// <param name="rectangle">Determines the boundaries of the whole ellipse.</param>
        /// <param name="startAngle">Start angle for the added arc segment.</param>
        /// <param name="sweep">Angle difference for the added arc segment.</param>
        /// <param name="setStartingPoint">If <c>true</c> sets specified figure's StartPoint to the new segment's starting point.</param>
        /// <returns>Extended path figure.</returns>
        public static PathFigure AddArc(this PathFigure pathFigure, Rect rectangle, double startAngle, double sweep, bool setStartingPoint)
        {
            Point pt1 = default(Point), pt2 = default(Point);
            bool isLargeArc = false;
            SweepDirection sweepDirection = default(SweepDirection);
            // ArcSegment.Size takes radii, so the rectangle's width and height are halved; a 20 x
            // 10 rectangle gives radii 10 and 5.
            var radiusForSize = new Size(rectangle.Width / 2, rectangle.Height / 2);
            // A full 360° sweep is drawn as two 180° arcs, one to pt2 and one back to pt1, because
            // a single ArcSegment whose end equals its start draws nothing. Both halves reuse the
            // flags computed for 180°.
            if (Math.Abs(sweep - 360) < Utils.Epsilon)
            {
                sweep = 180;
                Utils.ArcConvert(rectangle, startAngle, sweep, out pt1, out pt2, out isLargeArc, out sweepDirection);

                var arcnew = new ArcSegment
                {
                    Point = pt2,
                    Size = radiusForSize,
                    RotationAngle = 0,
                    IsLargeArc = isLargeArc,
                    SweepDirection = sweepDirection
                };

                pathFigure.Add(arcnew);
                arcnew = new ArcSegment
                {
                    Point = pt1,
                    Size = radiusForSize,
                    RotationAngle = 0,
                    IsLargeArc = isLargeArc,
                    SweepDirection = sweepDirection
                };

                pathFigure.Add(arcnew);
            }
            else
            {
                // Otherwise one arc to pt2 is appended. It begins at the figure's current point,
                // which must already be pt1 unless setStartingPoint sets it below.
                Utils.ArcConvert(rectangle, startAngle, sweep, out pt1, out pt2, out isLargeArc, out sweepDirection);

                var arcnew = new ArcSegment
                {
                    Point = pt2,
                    Size = radiusForSize,
                    RotationAngle = 0,
                    IsLargeArc = isLargeArc,
                    SweepDirection = sweepDirection
                };

                pathFigure.Add(arcnew);
            }

            if (setStartingPoint)
            {
                pathFigure.StartPoint = pt1;
            }

            return pathFigure;
        }

        /// <summary>
        /// Adds bezier segment to the figure.
        /// </summary>
        /// <param name="pathFigure">The figure to be extended.</param>
        /// <param name="points">Sequence of single, double or triple points.</param>
        public static void AddBezier(this PathFigure pathFigure, double[] points)
        {
            // Reads points[2] through points[7] as the two control points and the end point.
            // points[0] and points[1] are not read, so the array needs at least eight values.
            var bezierSegment = new BezierSegment
            {
                Point1 = new Point(points[2], points[3]),
                Point2 = new Point(points[4], points[5]),
                Point3 = new Point(points[6], points[7])
            };
            pathFigure.Segments.Add(bezierSegment);
        }

        /// <summary>
        /// Adds bezier segment to the figure.
        /// </summary>
        /// <param name="pathFigure">The figure to be extended.</param>
        /// <param name="points">Sequence of single, double or triple points.</param>
        public static void AddBeziers(this PathFigure pathFigure, Point[] points)
        {
            // Fewer than four points cannot form a cubic and are ignored. The first point becomes
            // the figure's start, and each following group of three makes one BezierSegment. The
            // length must therefore be 1 plus a multiple of 3: seven points give two segments,
            // while eight would index past the end.
            if (points.Length < 4)
            {
                return;
            }

            pathFigure.StartPoint = points[0];
            int count = points.Length;
            for (int i = 1; i < count; i += 3)
            {
                var bezierSegment = new BezierSegment { Point1 = points[i], Point2 = points[i + 1], Point3 = points[i + 2] };
                pathFigure.Segments.Add(bezierSegment);
            }
        }

        /// <summary>
        /// Adds line to the figure.
        /// </summary>
        /// <param name="pathFigure">Path figure to be extended.</param>
        /// <param name="x1">Line starting point x-coordinate.</param>
        /// <param name="y1">Line starting point y-coordinate.</param>
        /// <param name="x2">Line final point x-coordinate.</param>
        /// <param name="y2">Line final point y-coordinate.</param>
        /// <returns>Extended path figure.</returns>
        public static PathFigure AddLine(this PathFigure pathFigure, double x1, double y1, double x2, double y2)
        {
            return pathFigure.AddLine(new Point(x1, y1), new Point(x2, y2));
        }

        /// <summary>
        /// Adds line to the figure.
        /// </summary>
        /// <param name="pathFigure">Path figure to be extended.</param>
        /// <param name="point1">Line starting point.</param>
        /// <param name="point2">Line final point.</param>
        /// <returns>Extended path figure.</returns>
        public static PathFigure AddLine(this PathFigure pathFigure, Point point1, Point point2)
        {
            var lineSegment = new LineSegment
            {
                Point = point2
            };
            // The line's start becomes the figure's StartPoint through Add, replacing any earlier
            // start.
            return pathFigure.Add(lineSegment, point1);
        }

        /// <summary>
        /// Adds connected polyline to the figure.
        /// </summary>
        /// <param name="pathFigure">Current path figure</param>
        /// <param name="points">List of points for the polyline.</param>
        public static void AddPolyLine(this PathFigure pathFigure, IEnumerable<Point> points)
        {
            // The points are copied into a new PointCollection, so later changes to the source
            // sequence do not reach the figure.
            var pointCollection = new PointCollection();
            points.ToList().ForEach(pointCollection.Add);
            pathFigure.AddPolyLine(pointCollection);
        }

        /// <summary>
        /// Adds connected polyline to the figure.
        /// </summary>
        /// <param name="pathFigure">Current path figure</param>
        /// <param name="collection">Collection of points for the polyline.</param>
        public static void AddPolyLine(this PathFigure pathFigure, PointCollection collection)
        {
            var poly = new PolyLineSegment { Points = collection };
            pathFigure.Segments.Add(poly);
        }

        /// <summary>
        /// Adds roundrect to the figure.
        /// </summary>
        /// <param name="pathFigure">Path figure to be extended.</param>
        /// <param name="x">Rectangle base point x-coordinate.</param>
        /// <param name="y">Rectangle base point y-coordinate.</param>
        /// <param name="width">Width of the rectangle.</param>
        /// <param name="height">Height of the rectangle.</param>
        /// <param name="radius">Radius of all four arcs.</param>
        /// <param name="setStartPoint">If <c>true</c> set the main PathFigure start point.</param>
        /// <returns>Extended path figure.</returns>
        public static PathFigure AddRoundRect(this PathFigure pathFigure, double x, double y, double width, double height, double radius, bool setStartPoint)
        {
            return pathFigure.AddRoundRect(new Rect(x, y, width, height), radius, setStartPoint);
        }

        /// <summary>
        /// Adds roundrect to the figure.
        /// </summary>
        /// <param name="pathFigure">Path figure to be extended.</param>
        /// <param name="rectangle">Rectangle boundaries.</param>
        /// <param name="radius">Radius of all four arcs.</param>
        /// <param name="setStartPoint">If <c>true</c> set the main PathFigure start point.</param>
        /// <returns>Extended path figure.</returns>
        public static PathFigure AddRoundRect(this PathFigure pathFigure, Rect rectangle, double radius, bool setStartPoint)
        {
            // radius is clamped so both corners on a side fit: dim = min(2 * radius, width,
            // height) and radius = dim / 2. Straight sides are added only where dim is smaller
            // than that side, and arcs only when radius is positive. Example: 100 x 30 with radius
            // 20 gives dim 30 and radius 15, so top and bottom lines are drawn but the left and
            // right sides are arcs only.
            double x = rectangle.X;
            double y = rectangle.Y;
            double width = rectangle.Width;
            double height = rectangle.Height;

            double dim = Math.Min(2 * radius, Math.Min(width, height));
            radius = dim / 2;
            var arcSize = new Size(radius, radius);

            var pt_TLa = new Point(x + radius, y);
            var pt_TRa = new Point(x + width - radius, y);
            var pt_TRb = new Point(x + width, y + radius);
            var pt_BRa = new Point(x + width, y + height - radius);
            var pt_BRb = new Point(x + width - radius, y + height);
            var pt_BLa = new Point(x + radius, y + height);
            var pt_BLb = new Point(x, y + height - radius);
            var pt_TLb = new Point(x, y + radius);

            // The path runs clockwise from pt_TLa and its last arc returns to pt_TLa; the figure
            // is not closed here. Without setStartPoint, the figure's current point must already
            // be pt_TLa.
            if (setStartPoint)
            {
                pathFigure.StartPoint = pt_TLa;
            }

            if (dim < width)
            {
                var ls = new LineSegment { Point = pt_TRa };
                pathFigure.Segments.Add(ls);
            }

            if (radius > 0)
            {
                var arc = new ArcSegment
                {
                    Point = pt_TRb,
                    Size = arcSize,
                    RotationAngle = 0,
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = false
                };
                pathFigure.Segments.Add(arc);
            }

            if (dim < height)
            {
                var ls = new LineSegment { Point = pt_BRa };
                pathFigure.Segments.Add(ls);
            }

            if (radius > 0)
            {
                var arc = new ArcSegment
                {
                    Point = pt_BRb,
                    Size = arcSize,
                    RotationAngle = 0,
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = false
                };
                pathFigure.Segments.Add(arc);
            }

            if (dim < width)
            {
                var ls = new LineSegment { Point = pt_BLa };
                pathFigure.Segments.Add(ls);
            }

            if (radius > 0)
            {
                var arc = new ArcSegment
                {
                    Point = pt_BLb,
                    Size = arcSize,
                    RotationAngle = 0,
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = false
                };
                pathFigure.Segments.Add(arc);
            }

            if (dim < height)
            {
                var ls = new LineSegment { Point = pt_TLb };
                pathFigure.Segments.Add(ls);
            }

            if (radius > 0)
            {
                var arc = new ArcSegment
                {
                    Point = pt_TLa,
                    Size = arcSize,
                    RotationAngle = 0,
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = false
                };
                pathFigure.Segments.Add(arc);
            }
            return pathFigure;
        }

        /// <summary>
        /// Copies this rectangle geometry.
        /// </summary>
        /// <returns>A copied rectangle geometry.</returns>
        internal static RectangleGeometry CloneRectangleGeometry(this RectangleGeometry geometry)
        {
            var copy = new RectangleGeometry
            {
                Rect = geometry.Rect,
                RadiusX = geometry.RadiusX,
                RadiusY = geometry.RadiusY,
                Transform = geometry.Transform
            };
            return copy;
        }

        /// <summary>
        /// Copies this ellipse geometry.
        /// </summary>
        /// <returns>A copied rellipse geometry.</returns>
        internal static EllipseGeometry CloneEllipseGeometry(this EllipseGeometry geometry)
        {
            var copy = new EllipseGeometry
            {
                Center = geometry.Center,
                RadiusX = geometry.RadiusX,
                RadiusY = geometry.RadiusY,
                Transform = geometry.Transform
            };
            return copy;
        }

        /// <summary>
        /// Copies this line geometry.
        /// </summary>
        /// <returns>A copied line geometry.</returns>
        internal static LineGeometry CloneLineGeometry(this LineGeometry geometry)
        {
            var copy = new LineGeometry
            {
                StartPoint = geometry.StartPoint,
                EndPoint = geometry.EndPoint,
                Transform = geometry.Transform
            };
            return copy;
        }

        /// <summary>
        /// Copies this custom geometry.
        /// </summary>
        /// <returns>A copied custom geometry.</returns>
        internal static PathGeometry CloneCustomGeometry(this PathGeometry geometry)
        {
            // Copies FillRule, Transform, and each figure's StartPoint and IsClosed. IsFilled is
            // not copied, so copied figures keep PathFigure's default; ConvertToPathGeometry for
            // groups restores it from the source. Each segment is rebuilt by type from its
            // geometric properties only.
            var copy = new PathGeometry
            {
                FillRule = geometry.FillRule,
                Transform = geometry.Transform
            };
            foreach (PathFigure figure in geometry.Figures)
            {
                var pf = new PathFigure
                {
                    StartPoint = figure.StartPoint,
                    IsClosed = figure.IsClosed
                };

                foreach (PathSegment segmant in figure.Segments)
                {
                    PathSegment ps = null;

                    if (segmant is ArcSegment)
                    {
                        var arcSeg = segmant as ArcSegment;
                        ps = new ArcSegment
                        {
                            IsLargeArc = arcSeg.IsLargeArc,
                            Point = arcSeg.Point,
                            RotationAngle = arcSeg.RotationAngle,
                            Size = arcSeg.Size,
                            SweepDirection = arcSeg.SweepDirection
                        };
                    }
                    else if (segmant is BezierSegment)
                    {
                        var bSeg = segmant as BezierSegment;
                        ps = new BezierSegment
                        {
                            Point1 = bSeg.Point1,
                            Point2 = bSeg.Point2,
                            Point3 = bSeg.Point3
                        };
                    }
                    else if (segmant is LineSegment)
                    {
                        var lSeg = segmant as LineSegment;
                        ps = new LineSegment
                        {
                            Point = lSeg.Point
                        };
                    }
                    else if (segmant is PolyBezierSegment)
                    {
                        ps = ClonePolyBezierSegment(segmant as PolyBezierSegment);
                    }
                    else if (segmant is PolyLineSegment)
                    {
                        ps = ClonePolyLineSegment(segmant as PolyLineSegment);
                    }
                    else if (segmant is PolyQuadraticBezierSegment)
                    {
                        ps = ClonePolyQuadraticBezierSegment(segmant as PolyQuadraticBezierSegment);
                    }
                    else if (segmant is QuadraticBezierSegment)
                    {
                        var qBSeg = segmant as QuadraticBezierSegment;
                        ps = new QuadraticBezierSegment
                        {
                            Point1 = qBSeg.Point1,
                            Point2 = qBSeg.Point2
                        };
                    }
                    pf.Segments.Add(ps);
                }
                copy.Figures.Add(pf);
            }
            return copy;
        }

        /// <summary>
        /// Copies this polyquadratic bezier geometry.
        /// </summary>
        /// <returns>A copied polyquadratic bezier geometry.</returns>
        internal static PolyQuadraticBezierSegment ClonePolyQuadraticBezierSegment(this PolyQuadraticBezierSegment segment)
        {
            // Points are copied one by one into a new collection, so the copy and the original can
            // be changed independently; the two sibling helpers below do the same.
            var copy = new PolyQuadraticBezierSegment
            {
                Points = new PointCollection()
            };

            foreach (Point point in segment.Points)
            {
                copy.Points.Add(point);
            }

            return copy;
        }

        /// <summary>
        /// Copies this polybezier geometry.
        /// </summary>
        /// <returns>A copied polybezier geometry.</returns>
        internal static PolyBezierSegment ClonePolyBezierSegment(this PolyBezierSegment segment)
        {
            var copy = new PolyBezierSegment
            {
                Points = new PointCollection()
            };

            foreach (Point point in segment.Points)
            {
                copy.Points.Add(point);
            }

            return copy;
        }

        /// <summary>
        /// Copies this polyline geometry.
        /// </summary>
        /// <returns>A copied polyline geometry.</returns>
        internal static PolyLineSegment ClonePolyLineSegment(this PolyLineSegment segment)
        {
            var copy = new PolyLineSegment
            {
                Points = new PointCollection()
            };

            foreach (Point point in segment.Points)
            {
                copy.Points.Add(point);
            }

            return copy;
        }

        internal static PathGeometry ConvertToPathGeometry(EllipseGeometry ellipseGeometry)
        {
            if (ellipseGeometry != null)
            {
                // The ellipse becomes one closed, filled figure from the top-centre of its bounds
                // to the bottom-centre and back. It uses two large clockwise arcs with the ellipse
                // radii, because one arc cannot end where it starts. Bounds rejected by
                // Utils.HasValidArea give null.
                var bounds = ellipseGeometry.Bounds;
                if (Utils.HasValidArea(bounds.ToSize()))
                {
                    var startPoint = Utils.Lerp(bounds.TopLeft, bounds.TopRight, 0.5);
                    var endPoint = Utils.Lerp(bounds.BottomLeft, bounds.BottomRight, 0.5);

                    Size arcSize = new Size(ellipseGeometry.RadiusX, ellipseGeometry.RadiusY);

                    PathGeometry result = new PathGeometry { Transform = ellipseGeometry.Transform };
                    PathFigureCollection figures = new PathFigureCollection();

                    PathFigure figure = new PathFigure { StartPoint = startPoint, IsClosed = true, IsFilled = true };
                    PathSegmentCollection segments = new PathSegmentCollection();

                    ArcSegment arcSegment = new ArcSegment { Point = endPoint, IsLargeArc = true, Size = arcSize, SweepDirection = SweepDirection.Clockwise };
                    segments.Add(arcSegment);

                    arcSegment = new ArcSegment();
                    arcSegment.Point = startPoint;
                    arcSegment.IsLargeArc = true;
                    arcSegment.Size = arcSize;
                    arcSegment.SweepDirection = SweepDirection.Clockwise;

                    segments.Add(arcSegment);
                    figure.Segments = segments;

                    figures.Add(figure);
                    result.Figures = figures;

                    return result;
                }
            }
            return null;
        }

        internal static PathGeometry ConvertToPathGeometry(RectangleGeometry rectangleGeometry)
        {
            if (rectangleGeometry != null)
            {
                var bounds = rectangleGeometry.Bounds;

                // Empty bounds, or bounds rejected by Utils.HasValidArea, give null.
                if (bounds != Rect.Empty && Utils.HasValidArea(bounds.ToSize()))
                {
                    PathGeometry result = new PathGeometry { Transform = rectangleGeometry.Transform };
                    PathFigure figure = new PathFigure() { IsClosed = true, IsFilled = true };
                    result.Figures.Add(figure);

                    // Rounded corners are used only when RadiusX * RadiusY is not near zero. Radii
                    // are clamped to half the width and height, and a straight edge is emitted
                    // only where the radius is under half that side. The figure starts on the left
                    // edge below the top-left corner and visits the corners clockwise; closing the
                    // figure draws the left edge. Example: a 100 x 40 rectangle with RadiusX 10
                    // and RadiusY 30 clamps RadiusY to 20, keeps the top and bottom lines and
                    // drops the right line.
                    if (Math.Abs(rectangleGeometry.RadiusX * rectangleGeometry.RadiusY) > 1E-06)
                    {
                        var horizontalSegmentsVisible = Math.Abs(rectangleGeometry.RadiusX) < bounds.Width / 2;
                        var verticalSegmentsVisible = Math.Abs(rectangleGeometry.RadiusY) < bounds.Height / 2;

                        var radiusX = Math.Min(Math.Abs(rectangleGeometry.RadiusX), bounds.Width / 2);
                        var radiusY = Math.Min(Math.Abs(rectangleGeometry.RadiusY), bounds.Height / 2);

                        Size cornerSize = new Size(radiusX, radiusY);
                        figure.StartPoint = new Point(bounds.Left, bounds.Top + radiusY);
                        figure.Segments.Add(CreateCorner(new Point(bounds.Left + radiusX, bounds.Top), cornerSize));
                        if (horizontalSegmentsVisible)
                        {
                            var topLineSegment = new LineSegment
                            {
                                Point = new Point(bounds.Right - radiusX, bounds.Top)
                            };
                            figure.Segments.Add(topLineSegment);
                        }
                        figure.Segments.Add(CreateCorner(new Point(bounds.Right, bounds.Top + radiusY), cornerSize));
                        if (verticalSegmentsVisible)
                        {
                            var rightLineSegment = new LineSegment
                            {
                                Point = new Point(bounds.Right, bounds.Bottom - radiusY)
                            };
                            figure.Segments.Add(rightLineSegment);
                        }
                        figure.Segments.Add(CreateCorner(new Point(bounds.Right - radiusX, bounds.Bottom), cornerSize));
                        if (horizontalSegmentsVisible)
                        {
                            var bottomLineSegment = new LineSegment
                            {
                                Point = new Point(bounds.Left + radiusX, bounds.Bottom)
                            };
                            figure.Segments.Add(bottomLineSegment);
                        }
                        figure.Segments.Add(CreateCorner(new Point(bounds.Left, bounds.Bottom - radiusY), cornerSize));
                        return result;
                    }

                    // Square corners: start at the top-left and list the other three corners;
                    // IsClosed supplies the fourth edge.
                    var sp = bounds.TopLeft;
                    figure.StartPoint = sp;
                    var triangles = new[] { bounds.TopRight, bounds.BottomRight, bounds.BottomLeft };
                    var lineSegment = new PolyLineSegment { Points = new PointCollection(triangles) };
                    figure.Segments.Add(lineSegment);
                    return result;
                }
                return null;
            }
            return null;
        }

        internal static PathGeometry ConvertToPathGeometry(LineGeometry lineGeometry)
        {
            if (lineGeometry != null)
            {
                // Open, unfilled single-line figure; null when Utils.HasValidArea rejects its
                // bounds.
                var bounds = lineGeometry.Bounds;
                if (Utils.HasValidArea(bounds.ToSize()))
                {
                    PathGeometry result = new PathGeometry { Transform = lineGeometry.Transform };
                    PathFigureCollection figures = new PathFigureCollection();
                    PathFigure figure = new PathFigure { StartPoint = lineGeometry.StartPoint, IsClosed = false, IsFilled = false };
                    PathSegmentCollection segments = new PathSegmentCollection();
                    LineSegment lineSegment = new LineSegment { Point = lineGeometry.EndPoint };
                    segments.Add(lineSegment);

                    figure.Segments = segments;
                    figures.Add(figure);
                    result.Figures = figures;

                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Flattens a GeometryGroup, nested groups included, into one PathGeometry with the group's
        /// fill rule. The linked list holds the geometries still to visit. A group's children are
        /// each inserted right after the current node, so each lands in front of the one before:
        /// children are visited last to first, depth first. Leaves are converted with
        /// AsPathGeometry and their figures moved into the result in reverse index order; leaves
        /// that convert to null are skipped. Example: a group of A and B yields B's figures, last
        /// first, then A's.
        /// </summary>
        internal static PathGeometry ConvertToPathGeometry(GeometryGroup geometryGroup)
        {
            if (geometryGroup != null)
            {
                var bounds = geometryGroup.Bounds;
                if (Utils.HasValidArea(bounds.ToSize()))
                {
                    PathGeometry result = new PathGeometry();
                    result.SetIfDifferent(PathGeometry.FillRuleProperty, geometryGroup.FillRule);
                    LinkedList<Geometry> linkedList = new LinkedList<Geometry>();
                    linkedList.AddLast(geometryGroup);
                    while (linkedList.Count > 0)
                    {
                        LinkedListNode<Geometry> linkedListNode = linkedList.First;
                        Geometry value = linkedListNode.Value;
                        GeometryGroup childGroup = value as GeometryGroup;
                        if (childGroup == null)
                        {
                            // A child that is already a PathGeometry comes back as the same
                            // instance, so it is copied first and the copy's figures are moved.
                            PathGeometry pathGeometry = value.AsPathGeometry();
                            PathGeometry source = pathGeometry;
                            if (pathGeometry != null && ReferenceEquals(pathGeometry, value))
                            {
                                pathGeometry = pathGeometry.CloneCustomGeometry();
                            }
                            if (pathGeometry != null)
                            {
                                for (int i = pathGeometry.Figures.Count - 1; i >= 0; i--)
                                {
                                    PathFigure figure = pathGeometry.Figures[i];
                                    // IsFilled comes from the matching figure of the original,
                                    // because CloneCustomGeometry does not copy it. When the leaf
                                    // was converted rather than cloned, source and pathGeometry
                                    // are the same object, and this assigns the value it already
                                    // has. Walking from the end keeps the lower indices valid
                                    // after each RemoveAt.
                                    figure.IsFilled = source.Figures[i].IsFilled;
                                    pathGeometry.Figures.RemoveAt(i);
                                    result.Figures.Add(figure);
                                }
                            }
                        }
                        else
                        {
                            foreach (var c in childGroup.Children)
                            {
                                linkedList.AddAfter(linkedListNode, c);
                            }
                        }
                        linkedList.RemoveFirst();
                    }

                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Create arc for rounded corner.
        /// </summary>
        /// <param name="endPoint">The end point of the arc.</param>
        /// <param name="cornerSize">Corner size.</param>
        /// <returns>Arc segment for rounded corner.</returns>
        private static ArcSegment CreateCorner(Point endPoint, Size cornerSize)
        {
            // Clockwise elliptical corner with the clamped corner radii, ending at endPoint; the
            // rectangle's corners are visited clockwise.
            ArcSegment arc = new ArcSegment
            {
                IsLargeArc = false,
                SweepDirection = SweepDirection.Clockwise,
                Point = endPoint,
                Size = cornerSize
            };
            return arc;
        }

        /// <summary>
        /// Returns one sample of the cubic Hermite piece from pt1 to pt2, with end tangents tension
        /// * (pt2 - pt0) and tension * (pt3 - pt1); the coefficients match Segment. With n = (|dx|
        /// + |dy|) / 2, the sample is 12 steps from the start for Start or 12 steps before the end
        /// for End. Example: pt1 (0,0) and pt2 (100,0) give n = 50, so t = 12/49 ≈ 0.245 for Start
        /// or 38/49 ≈ 0.776 for End. When n is below 13, t leaves the 0 to 1 range.
        /// </summary>
        private static Point GetSplineFigureTangentPoint(ManipulationPointType type, Point pt0, Point pt1, Point pt2, Point pt3, double tension = 0.5)
        {

            double ax = tension * (pt2.X - pt0.X);
            double ay = tension * (pt2.Y - pt0.Y);
            double bx = tension * (pt3.X - pt1.X);
            double by = tension * (pt3.Y - pt1.Y);
            // These give P(t) = c t³ + d t² + e t + f with P(0) = pt1, P(1) = pt2, P'(0) = a and
            // P'(1) = b.
            double cx = ax + bx + 2.0 * pt1.X - 2.0 * pt2.X;
            double cy = ay + by + 2.0 * pt1.Y - 2.0 * pt2.Y;
            double dx = -2.0 * ax - bx - 3.0 * pt1.X + 3.0 * pt2.X;
            double dy = -2.0 * ay - by - 3.0 * pt1.Y + 3.0 * pt2.Y;
            double ex = ax;
            double ey = ay;
            double fx = pt1.X;
            double fy = pt1.Y;

            int numberOfSegments = (int)((Math.Abs(pt1.X - pt2.X) + Math.Abs(pt1.Y - pt2.Y)) / 2.0);
            int offset = type == ManipulationPointType.Start ? 12 : numberOfSegments - 12;
            double t = offset / (double)(numberOfSegments - 1);
            Point pointXY = new Point(
            cx * t * t * t + dx * t * t + ex * t + fx, cy * t * t * t + dy * t * t + ey * t + fy);

            return pointXY;
        }

        /// <summary>
        /// Appends sampled points of one spline piece from pt1 to pt2, with t1 and t2 scaling the
        /// start and end tangents. Samples run from t = 1/(n-1) to t = 1, so pt1 is not repeated
        /// and the last sample is exactly pt2. Example: pt1 (0,0), pt2 (10,0) and tolerance 2 give
        /// n = 5 and t = 0.25, 0.5, 0.75, 1. When n is 0 or 1, the piece adds no point at all, not
        /// even pt2.
        /// </summary>
        private static void Segment(ICollection<Point> points, Point pt0, Point pt1, Point pt2, Point pt3, double t1, double t2, double tolerance)
        {
            double ax = t1 * (pt2.X - pt0.X);
            double ay = t1 * (pt2.Y - pt0.Y);
            double bx = t2 * (pt3.X - pt1.X);
            double by = t2 * (pt3.Y - pt1.Y);
            double cx = ax + bx + 2.0 * pt1.X - 2.0 * pt2.X;
            double cy = ay + by + 2.0 * pt1.Y - 2.0 * pt2.Y;
            double dx = -2.0 * ax - bx - 3.0 * pt1.X + 3.0 * pt2.X;
            double dy = -2.0 * ay - by - 3.0 * pt1.Y + 3.0 * pt2.Y;
            double ex = ax;
            double ey = ay;
            double fx = pt1.X;
            double fy = pt1.Y;

            int numberOfSegments = (int)((Math.Abs(pt1.X - pt2.X) + Math.Abs(pt1.Y - pt2.Y)) / tolerance);

            for (int j = 1; j < numberOfSegments; j++)
            {
                double t = j / (double)(numberOfSegments - 1);

                Point pointXY = new Point(cx * t * t * t + dx * t * t + ex * t + fx, cy * t * t * t + dy * t * t + ey * t + fy);
                points.Add(pointXY);
            }
        }

        /// <summary>
        /// Builds the body of a polyline. Without bridges it is one open, unfilled figure through
        /// Points to EndPoint, rounded by CreateRoundedPolyline when RoundedCorners is set. With
        /// bridges, Crossings must hold one point list per segment, Points.Count + 1 lists in all,
        /// and the drawing walks those lists instead of Points. Bow bridges stay in one figure; any
        /// other bridge type starts a new figure after each crossing, which leaves a gap.
        /// </summary>
        private static IEnumerable<PathFigure> GetPolylineLineFigures(PolylineSpecification specs)
        {
            Point start = specs.StartPoint, end = specs.EndPoint;
            List<PathFigure> pathFigures = new List<PathFigure>();
            PathFigure pathFigure = new PathFigure
            {
                IsClosed = false,
                IsFilled = false,
                StartPoint = start
            };
            pathFigures.Add(pathFigure);

            if (specs.BridgeType == Telerik.Windows.Diagrams.Core.BridgeType.None)
            {
                if (specs.RoundedCorners)
                {
                    var pts = specs.Points.ToList();
                    pts.Insert(0, start);
                    pts.Add(end);
                    GeometryExtensions.CreateRoundedPolyline(pathFigure, pts, true);
                }
                else
                {
                    foreach (var v in specs.Points)
                    {
                        pathFigure.Segments.Add
                            (
                                new LineSegment
                                {
                                    Point = v
                                }
                            );
                    }
                    pathFigure.Segments.Add
                        (
                        new LineSegment
                        {
                            Point = specs.EndPoint
                        }
                        );
                }
            }
            else
            {
                if (specs.Crossings == null)
                {
                    throw new ArgumentException("Bridges need to be used but no crossings data was supplied.", "specs");
                }
                double radius = DiagramConstants.CrossingRadius;
                var crossingData = specs.Crossings;
                // allPoints lists every vertex, start and end included, so segment i runs from
                // allPoints[i] to allPoints[i + 1].
                var allPoints = specs.Points.ToList();
                allPoints.Insert(0, start);
                allPoints.Add(end);
                int numberOfSegments = specs.Points.Count() + 1;
                for (int i = 0; i < numberOfSegments; i++)
                {
                    PointCollection oneSegmentCrossings = crossingData.SegmentCrossings[i];
                    // Each list is walked in consecutive pairs. An even j is a stretch drawn
                    // straight; an odd j spans one crossing, which becomes a bow or a gap.
                    for (int j = 0; j < oneSegmentCrossings.Count - 1; j++)
                    {
                        var pt1 = oneSegmentCrossings[j];
                        var pt2 = oneSegmentCrossings[j + 1];
                        if (j % 2 == 0)
                        {
                            // The last drawn stretch of a segment that has another segment after
                            // it ends at a corner, which is where rounding applies.
                            if (j == oneSegmentCrossings.Count - 2 && i != (numberOfSegments - 1))
                            {
                                if (specs.RoundedCorners)
                                {
                                    // Rounding needs the point after the corner. allPoints[i + 2]
                                    // is the far end of the next segment, and vertices equal to
                                    // the corner (zero-length segments) are skipped.
                                    int nextIndex = i + 2;
                                    Point nextPoint = allPoints[nextIndex];
                                    while (Math.Abs(nextPoint.X - pt2.X) + Math.Abs(nextPoint.Y - pt2.Y) < Utils.Epsilon)
                                    {
                                        nextIndex++;
                                        if (nextIndex == allPoints.Count)
                                        {
                                            break;
                                        }
                                        nextPoint = allPoints[nextIndex];
                                    }

                                    if (nextIndex == allPoints.Count)
                                    {
                                        // When every later vertex equals the corner, a plain line
                                        // is drawn; AddLine also resets the figure's StartPoint to
                                        // pt1.
                                        pathFigure.AddLine(pt1, pt2);
                                    }
                                    else
                                    {
                                        // When the next segment has crossings, its second entry is
                                        // used as the third point, so the rounding ends before the
                                        // bridge. CreateRoundedPolyline gets false, so it stops
                                        // after the arc and the next segment's first stretch
                                        // continues the line.
                                        PointCollection otherCrossing = crossingData.SegmentCrossings[nextIndex - 1];
                                        if (otherCrossing.Count > 2)
                                        {
                                            nextPoint = otherCrossing[1];
                                        }
                                        var secondaryPoints = new[] { pt1, pt2, nextPoint };

                                        GeometryExtensions.CreateRoundedPolyline(pathFigure, secondaryPoints, false);
                                    }
                                }
                                else
                                {
                                    pathFigure.Segments.Add
                                    (
                                        new LineSegment
                                        {
                                            Point = pt2
                                        }
                                    );
                                }
                            }
                            else
                            {
                                pathFigure.Segments.Add
                                    (
                                        new LineSegment
                                        {
                                            Point = pt2
                                        }
                                    );
                            }
                        }
                        else if (specs.BridgeType == Telerik.Windows.Diagrams.Core.BridgeType.Bow)
                        {
                            // arcTangent is Utils.Delta(pt2, pt1) divided by the segment length
                            // and multiplied by radius. The perpendicular is negated when its Y is
                            // positive, so the offset never points toward larger Y; bows therefore
                            // bulge upward on screen. The sweep direction is chosen to match.
                            var arcTangent = Utils.Delta(pt2, pt1) / pt1.Distance(pt2) * radius;
                            var arcPerpendicularOffset = Utils.Perpendicular(arcTangent);
                            var normalThreshold = arcPerpendicularOffset.Y > 0 ?
                                -arcPerpendicularOffset : arcPerpendicularOffset;
                            var sweepDirection = (arcPerpendicularOffset.Y > 0)
                                ? SweepDirection.Counterclockwise
                                : SweepDirection.Clockwise;
                            var arcsSize = new Size(radius, radius);

                            // The bow rises from pt1 with an arc, runs parallel to the segment
                            // offset by normalThreshold, and drops back to pt2 with a second arc,
                            // all sized CrossingRadius.
                            pathFigure.Segments.Add
                                (
                                    new ArcSegment
                                    {
                                        Point = pt1 + arcTangent + normalThreshold,
                                        Size = arcsSize,
                                        SweepDirection = sweepDirection
                                    }
                                );

                            pathFigure.Segments.Add
                                (
                                    new LineSegment
                                    {
                                        Point = pt2 - arcTangent + normalThreshold
                                    }
                                );

                            pathFigure.Segments.Add
                                (
                                    new ArcSegment
                                    {
                                        Point = pt2,
                                        Size = arcsSize,
                                        SweepDirection = sweepDirection
                                    }
                                );
                        }
                        else
                        {
                            // Gap bridge: the current figure ends at pt1, and a new open figure
                            // starts at pt2 and receives every later segment.
                            pathFigure = new PathFigure
                            {
                                IsClosed = false,
                                IsFilled = false,
                                StartPoint = pt2
                            };
                            pathFigures.Add(pathFigure);
                        }
                    }
                }
            }

            return pathFigures;
        }

        /// <summary>
        /// Open, unfilled figure holding one cubic Bezier from startPoint to endPoint. Each control
        /// point is Utils.Lerp from an end toward its Bezier point by tension.
        /// </summary>
        private static PathFigure CreateBezierLineFigure(Point startPoint, Point endPoint, Point startBezierPoint, Point endBezierPoint, double tension = 1)
        {
            var figure = new PathFigure
            {
                IsFilled = false,
                IsClosed = false,
                StartPoint = startPoint
            };
            var b = new BezierSegment
            {
                Point1 = Utils.Lerp(startPoint, startBezierPoint, tension),
                Point2 = Utils.Lerp(endPoint, endBezierPoint, tension),
                Point3 = endPoint
            };

            figure.Segments.Add(b);
            figure.IsFilled = false;

            return figure;
        }

        /// <summary>
        /// Builds the cap figure at startPoint, the connection end, oriented by endPoint, the
        /// neighbouring point. basePoint receives where the body should attach: the wing midpoint
        /// (notched for Arrow2) for arrows, the far vertex for the diamond, the point across the
        /// circle, or the tip itself for the open Arrow3. CapType.None and any other value return
        /// null and leave basePoint unchanged.
        /// </summary>
        private static PathFigure CreateConnectionCapFigure(
            Point startPoint,
            Point endPoint,
            CapType capType,
            double capWidth,
            double capHeight,
            ref Point basePoint,
            bool isFilled)
        {
            PathFigure figure = null;

            switch (capType)
            {
                case CapType.Arrow1:
                case CapType.Arrow1Filled:
                case CapType.Arrow2:
                case CapType.Arrow2Filled:
                case CapType.Arrow3:
                    // GetArrowPoints takes the neighbour first and the tip second, the reverse of
                    // this method's order. Of the arrow types, only Arrow3 is drawn open.
                    var arrowPts = GetArrowPoints(capType, endPoint, startPoint, capWidth, capHeight);
                    basePoint = arrowPts.Item1;
                    figure = CreateArrow(startPoint, arrowPts.Item2, arrowPts.Item3, basePoint, capType != CapType.Arrow3, isFilled);
                    break;
                case CapType.Arrow4:
                case CapType.Arrow4Filled:
                    var arrrowPointsAll = GetDoubleArrowPoints(endPoint, startPoint, capWidth, capHeight);
                    basePoint = arrrowPointsAll.Item4;
                    figure = CreateDoubleArrow(startPoint, arrrowPointsAll, true, isFilled);
                    break;
                case CapType.Arrow5:
                case CapType.Arrow5Filled:
                    var diamondPoints = GetDiamondPoints(endPoint, startPoint, capWidth, capHeight);
                    basePoint = diamondPoints.Item1;
                    // Diamond order: tip, one wing, far vertex, other wing.
                    figure = CreateDiamond(startPoint, diamondPoints.Item2, diamondPoints.Item1, diamondPoints.Item3);
                    break;
                case CapType.Arrow6:
                case CapType.Arrow6Filled:
                    var ellipsePoints = GetEllipsePoints(startPoint, endPoint, capWidth / 2.0, capHeight / 2.0);
                    basePoint = ellipsePoints.Item2;
                    figure = CreateCircle(ellipsePoints.Item1, ellipsePoints.Item2, capWidth / 2.0, capHeight / 2.0);
                    break;
                case CapType.None:
                    break;
                default:
                    break;
            }
            if (figure != null)
            {
                // This overrides the IsFilled set by the figure builders with the "Filled" name
                // test from CreateLineGeometry. Arrow5 and Arrow6 without "Filled" are therefore
                // left unfilled, even though CreateDiamond and CreateCircle set IsFilled.
                figure.IsFilled = isFilled;
            }

            return figure;
        }

        /// <summary>
        /// Creates output PathFigure for arrow start / end points.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="arrowPoint1">The 1st arrow point.</param>
        /// <param name="arrowPoint2">The 2nd arrow point.</param>
        /// <param name="basePoint">The base arrow point.</param>
        /// <returns>PathFigure for connection arrow.</returns>
        private static PathFigure CreateArrow(Point startPoint, Point arrowPoint1, Point arrowPoint2, Point basePoint, bool isClosed, bool isFilled)
        {
            // A closed arrow goes tip, wing, base, wing, then closes back to the tip. With the
            // base at the wing midpoint this is a triangle; with the base moved toward the tip it
            // is notched. An open arrow is a two-line chevron through the tip and is created
            // unfilled.
            if (isClosed)
            {
                return new PathFigure
                {
                    StartPoint = startPoint,
                    IsClosed = isClosed,
                    IsFilled = isFilled,
                    Segments = new PathSegmentCollection
                    {
                        new LineSegment
                        {
                            Point = arrowPoint1
                        },
                        new LineSegment
                        {
                            Point = basePoint
                        },
                        new LineSegment
                        {
                            Point = arrowPoint2
                        }
                    }
                };
            }
            return new PathFigure
            {
                StartPoint = arrowPoint1,
                IsClosed = false,
                IsFilled = false,
                Segments = new PathSegmentCollection
                {
                    new LineSegment
                    {
                        Point = startPoint
                    },
                    new LineSegment
                    {
                        Point = arrowPoint2
                    }
                }
            };
        }

        /// <summary>
        /// Two large clockwise arcs, to endPoint and back, draw the whole ellipse as one closed
        /// figure.
        /// </summary>
        private static PathFigure CreateCircle(Point startPoint, Point endPoint, double radiusX, double radiusY)
        {
            return new PathFigure
            {
                StartPoint = startPoint,
                IsClosed = true,
                IsFilled = true,
                Segments = new PathSegmentCollection
                {
                    new ArcSegment
                    {
                        Point = endPoint,
                        Size = new Size(radiusX, radiusY),
                        RotationAngle = 0,
                        IsLargeArc = true,
                        SweepDirection = SweepDirection.Clockwise 
                    },
                     new ArcSegment
                        {
                            Point = startPoint,
                            Size = new Size(radiusX, radiusY),
                            RotationAngle = 0,
                            IsLargeArc = true,
                            SweepDirection = SweepDirection.Clockwise
                        }
                }
            };
        }

        private static PathFigure CreateDiamond(Point startPoint, Point diamondPoint1, Point diamondPoint2, Point diamondPoint3)
        {
            return new PathFigure
            {
                StartPoint = startPoint,
                IsClosed = true,
                IsFilled = true,
                Segments = new PathSegmentCollection
                {
                    new LineSegment
                    {
                        Point = diamondPoint1
                    },
                    new LineSegment
                    {
                        Point = diamondPoint2
                    },
                    new LineSegment
                    {
                        Point = diamondPoint3
                    }
                }
            };
        }

        /// <summary>
        /// Drawing order: tip, Item1, Item2, Item3, Item4, Item5, back to Item2, then Item6,
        /// closing to the tip. This matches the tuple built by GetDoubleArrowPoints, where Item2 is
        /// the bisection point and Item4 the base.
        /// </summary>
        private static PathFigure CreateDoubleArrow(Point startPoint, Tuple<Point, Point, Point, Point, Point, Point> points, bool isClosed, bool isFilled)
        {
            return new PathFigure
            {
                StartPoint = startPoint,
                IsClosed = isClosed,
                IsFilled = isFilled,
                Segments = new PathSegmentCollection
                {
                    new LineSegment
                    {
                        Point = points.Item1
                    },
                    new LineSegment
                    {
                        Point = points.Item2
                    },
                    new LineSegment
                    {
                        Point = points.Item3
                    },
                    new LineSegment
                    {
                        Point = points.Item4
                    },
                    new LineSegment
                    {
                        Point = points.Item5
                    },
                    new LineSegment
                    {
                        Point = points.Item2
                    },
                     new LineSegment
                     {
                         Point = points.Item6
                     }
                }
            };
        }

        /// <summary>
        /// Gets the arrow end points.
        /// </summary>
        /// <param name="type">The arrow type.</param>
        /// <param name="startPoint">The arrow start point.</param>
        /// <param name="endPoint">The arrow end point.</param>
        /// <param name="arrowWidth">The arrow width.</param>
        /// <param name="arrowHeight">The arrow height.</param>
        /// <returns>Start and end points for the arrow.</returns>
        private static Tuple<Point, Point, Point> GetArrowPoints(CapType type, Point startPoint, Point endPoint, double arrowWidth, double arrowHeight)
        {
            // Only half the height is used, as each wing's offset from the axis.
            arrowHeight = arrowHeight / 2;

            // atan points from the tip (endPoint) toward startPoint. Each wing is the tip plus
            // (arrowWidth, ±arrowHeight) rotated by that angle, so it sits arrowWidth back along
            // the line and half the original height to either side. Example: tip (0,0), startPoint
            // (100,0), width 10 and height 8 give wings (10,4) and (10,-4) and a base of (10,0).
            double atan = Math.Atan2(startPoint.Y - endPoint.Y, startPoint.X - endPoint.X);
            // Rounding to two decimals snaps near-axis directions: a sine like 1e-16 becomes
            // exactly 0, so horizontal and vertical arrows come out symmetric.
            double sin = Math.Round(Math.Sin(atan), 2);
            double cos = Math.Round(Math.Cos(atan), 2);

            Point arrowPoint1 = new Point(endPoint.X + ((arrowWidth * cos) - (arrowHeight * sin)), endPoint.Y + ((arrowWidth * sin) + (arrowHeight * cos)));
            Point arrowPoint2 = new Point(endPoint.X + ((arrowWidth * cos) + (arrowHeight * sin)), endPoint.Y - ((arrowHeight * cos) - (arrowWidth * sin)));

            Point basePoint = Utils.MiddlePoint(arrowPoint1, arrowPoint2);

            // Arrow3 attaches the line at the tip. Arrow2 moves the base 20% of the way toward the
            // tip, making a notch; in the example above, Arrow2's base becomes (8,0).
            switch (type)
            {
                case CapType.Arrow3:
                    basePoint = endPoint;
                    break;
                case CapType.Arrow2:
                case CapType.Arrow2Filled:
                    double dx = endPoint.X - basePoint.X;
                    double dy = endPoint.Y - basePoint.Y;
                    basePoint = new Point(basePoint.X + (dx * 0.2), basePoint.Y + (dy * 0.2));
                    break;
            }

            return new Tuple<Point, Point, Point>(basePoint, arrowPoint1, arrowPoint2);
        }

        /// <summary>
        /// Gets the diamond end points.
        /// </summary>
        /// <param name="startPoint">The diamond start point.</param>
        /// <param name="endPoint">The diamond end point.</param>
        /// <param name="diamondWidth">The diamond width.</param>
        /// <param name="diamondHeight">The diamond height.</param>
        /// <returns>Start and end points for the diamond.</returns>
        private static Tuple<Point, Point, Point> GetDiamondPoints(
            Point startPoint,
            Point endPoint,
            double diamondWidth,
            double diamondHeight)
        {
            // Width and height are both replaced by the same value, computed by Utils from half
            // the requested sizes, so the wing offsets along and across the axis are equal.
            double pythagorHypotenuse = Utils.GetPythagorHypotenuse(diamondWidth / 2, diamondHeight / 2);
            diamondHeight = Utils.GetPythagorEqualSide(pythagorHypotenuse);
            diamondWidth = Utils.GetPythagorEqualSide(pythagorHypotenuse);

            double atan = Math.Atan2(startPoint.Y - endPoint.Y, startPoint.X - endPoint.X);
            double sin = Math.Sin(atan);
            double cos = Math.Cos(atan);

            // Wings are placed as in GetArrowPoints but with the full height. The far vertex is
            // Utils.MirrorPoint of the tip with the two wings, and it comes first in the tuple
            // because the line attaches there.
            Point diamondPoint1 = new Point(endPoint.X + ((diamondWidth * cos) - (diamondHeight * sin)), endPoint.Y + ((diamondWidth * sin) + (diamondHeight * cos)));
            Point diamondPoint2 = new Point(endPoint.X + ((diamondWidth * cos) + (diamondHeight * sin)), endPoint.Y - ((diamondHeight * cos) - (diamondWidth * sin)));
            Point diamondPoint3 = Utils.MirrorPoint(endPoint, diamondPoint1, diamondPoint2);

            return new Tuple<Point, Point, Point>(diamondPoint3, diamondPoint1, diamondPoint2);
        }

        private static Tuple<Point, Point, Point, Point, Point, Point> GetDoubleArrowPoints(
            Point startPoint,
            Point endPoint,
            double arrowWidth,
            double arrowHeight)
        {
            // Builds on an Arrow1 arrow. bisection is halfway between tip and base, and each extra
            // point is the midpoint between one wing and Utils.MirrorPoint of the other wing with
            // bisection. The tuple follows CreateDoubleArrow's drawing order, with the base
            // fourth.
            Tuple<Point, Point, Point> arrowPoints = GetArrowPoints(CapType.Arrow1, startPoint, endPoint, arrowWidth, arrowHeight);
            Point bisection = Utils.MiddlePoint(endPoint, arrowPoints.Item1);
            Point mirrorPoint = Utils.MiddlePoint(Utils.MirrorPoint(arrowPoints.Item3, bisection), arrowPoints.Item2);
            Point mirrorPoint2 = Utils.MiddlePoint(Utils.MirrorPoint(arrowPoints.Item2, bisection), arrowPoints.Item3);

            return new Tuple<Point, Point, Point, Point, Point, Point>(mirrorPoint, bisection, arrowPoints.Item2, arrowPoints.Item1, arrowPoints.Item3, mirrorPoint2);
        }

        private static Tuple<Point, Point> GetEllipsePoints(
            Point startPoint,
            Point endPoint,
            double ellipseRadiusX,
            double ellipseRadiusY)
        {
            // Sizes are doubled because the radii arrive halved, so the Arrow1 base lies 2 *
            // radiusX from the tip along the line. bisection, halfway between, serves as the
            // centre. The returned pair is the tip and Utils.MirrorPoint of the tip with that
            // centre. Example: tip (0,0), neighbour (100,0) and cap width 10 give radius 5 and
            // centre (5,0).
            Tuple<Point, Point, Point> arrowPoints = GetArrowPoints(CapType.Arrow1, endPoint, startPoint, 2 * ellipseRadiusX, 2 * ellipseRadiusY);
            Point bisection = Utils.MiddlePoint(startPoint, arrowPoints.Item1);
            Point mirrorPoint = Utils.MirrorPoint(startPoint, bisection);

            return new Tuple<Point, Point>(startPoint, mirrorPoint);
        }

        #endregion
    }
}
