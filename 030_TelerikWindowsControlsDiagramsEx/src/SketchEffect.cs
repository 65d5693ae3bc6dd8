/*
 * Turns a PathGeometry into a hand-drawn copy, one figure at a time. Flatten turns each figure
 * into a polyline: ToSegments splits every PathSegment into Segment pieces, and arcs or other
 * kinds go through FlattenOther, which uses WPF's own flattening. PolylineInfo then picks
 * positions along that polyline. Their points and smoothed normals go to a RandomEngine, and the
 * disturbed points become one PolyLineSegment. A single engine, made once per Sketch call with the
 * fixed seed, is passed to every figure in turn.
 */
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Builds the hand-drawn look of a geometry: each figure is flattened to a polyline, points are taken about every
    /// few pixels and at its corners, and each point is moved a little at random along and across the outline.
    /// </summary>
    internal class SketchEffect
    {
        /// <summary>
        /// Allowed deviation when flattening curves, used by Segment.Flatten and by WPF's
        /// absolute-tolerance flattening alike.
        /// </summary>
        private const double Tolerance = 0.25;
        /// <summary>
        /// Spacing for GetPositions; for example, a 100-long outline gets ceil(100 / 8) = 13 steps
        /// of about 7.69 each.
        /// </summary>
        private const double Step = 8.0;
        /// <summary>
        /// Distance from a bend within which GetNormal blends the neighbouring segment normals.
        /// </summary>
        private const double CornerRadius = 4.0;
        /// <summary>
        /// Passed unchanged to DisturbPoints.
        /// </summary>
        private const double Scale = 1.0;

        /// <summary>
        /// A fixed seed: a geometry is sketched the same way each time, for instance after a diagram is loaded again.
        /// </summary>
        private const long Seed = 2013;

        /// <summary>
        /// Source geometry; may be null.
        /// </summary>
        private readonly PathGeometry geometry;

        public SketchEffect(PathGeometry geometry)
        {
            this.geometry = geometry;
        }

        /// <summary>
        /// Returns the sketched geometry; a geometry without figures, or none, gives an empty one.
        /// </summary>
        public Geometry Sketch()
        {
            var result = new PathGeometry();
            // A null source gives an empty geometry with the default fill rule.
            if (this.geometry == null)
            {
                return result;
            }

            // A new engine on each call, so repeated calls on the same geometry give the same
            // result.
            var random = new RandomEngine(Seed);
            // Copying the fill rule keeps overlapping figures filled as in the source.
            result.FillRule = this.geometry.FillRule;
            foreach (PathFigure figure in this.geometry.Figures)
            {
                List<Point> polyline = Flatten(figure);
                var info = new PolylineInfo(polyline);
                List<PolylinePosition> positions = info.GetPositions(Step);
                // Only a figure whose polyline is its start point alone gets no positions, and it
                // is copied unchanged.
                if (positions.Count < 2)
                {
                    result.Figures.Add(figure.Clone());
                    continue;
                }

                // Points and normals are built from the same positions in the same order, so their
                // indexes match for DisturbPoints.
                List<Point> points = positions.Select(p => p.GetPoint(polyline)).ToList();
                List<Vector> normals = positions.Select(p => p.GetNormal(info, CornerRadius)).ToList();
                random.DisturbPoints(Scale, points, normals);

                var sketchedFigure = new PathFigure { StartPoint = points[0], IsClosed = figure.IsClosed, IsFilled = figure.IsFilled };
                // Every point after the start becomes one stroked polyline.
                sketchedFigure.Segments.Add(new PolyLineSegment(points.Skip(1), true));
                result.Figures.Add(sketchedFigure);
            }

            return result;
        }

        /// <summary>
        /// Builds the polyline with no repeated neighbours; each path segment is flattened from the
        /// current last point.
        /// </summary>
        private static List<Point> Flatten(PathFigure figure)
        {
            var polyline = new List<Point> { figure.StartPoint };
            var flattened = new List<Point>();
            foreach (PathSegment pathSegment in figure.Segments)
            {
                flattened.Clear();
                // The list is reused and starts with the current end point, so the Skip(1) below
                // drops it and the first new point is still checked against it.
                flattened.Add(polyline[polyline.Count - 1]);
                foreach (Segment segment in ToSegments(new PathSegmentInfo(flattened[0], pathSegment)))
                {
                    segment.Flatten(flattened, Tolerance, null);
                }

                // Repeated points would give segments without a direction.
                polyline.AddRange(flattened.Skip(1).Where((p, i) => p != flattened[i]));
            }

            // An explicit closing edge lets GetPositions place points along it as well.
            if (figure.IsClosed && polyline[polyline.Count - 1] != figure.StartPoint)
            {
                polyline.Add(figure.StartPoint);
            }

            return polyline;
        }

        /// <summary>
        /// Groups the segment's points by kind: one per line, two per quadratic and three per
        /// cubic.
        /// </summary>
        private static IEnumerable<Segment> ToSegments(PathSegmentInfo info)
        {
            Point start = info.StartPoint;
            IList<Point> points;
            int pointsPerSegment;
            if (info.PathSegment is LineSegment)
            {
                points = new[] { ((LineSegment)info.PathSegment).Point };
                pointsPerSegment = 1;
            }
            else if (info.PathSegment is PolyLineSegment)
            {
                points = ((PolyLineSegment)info.PathSegment).Points;
                pointsPerSegment = 1;
            }
            else if (info.PathSegment is QuadraticBezierSegment)
            {
                var quadratic = (QuadraticBezierSegment)info.PathSegment;
                points = new[] { quadratic.Point1, quadratic.Point2 };
                pointsPerSegment = 2;
            }
            else if (info.PathSegment is PolyQuadraticBezierSegment)
            {
                points = ((PolyQuadraticBezierSegment)info.PathSegment).Points;
                pointsPerSegment = 2;
            }
            else if (info.PathSegment is BezierSegment)
            {
                var bezier = (BezierSegment)info.PathSegment;
                points = new[] { bezier.Point1, bezier.Point2, bezier.Point3 };
                pointsPerSegment = 3;
            }
            else if (info.PathSegment is PolyBezierSegment)
            {
                points = ((PolyBezierSegment)info.PathSegment).Points;
                pointsPerSegment = 3;
            }
            else
            {
                // Arcs and any other kind are flattened by WPF itself into lines.
                points = FlattenOther(info);
                pointsPerSegment = 1;
            }

            // A trailing incomplete group is dropped; for example, a PolyBezierSegment with 7
            // points gives two cubics and ignores the 7th point.
            for (int i = 0; i + pointsPerSegment <= points.Count; i += pointsPerSegment)
            {
                switch (pointsPerSegment)
                {
                    case 1:
                        yield return Segment.Create(start, points[i]);
                        break;
                    case 2:
                        yield return Segment.Create(start, points[i], points[i + 1]);
                        break;
                    default:
                        yield return Segment.Create(start, points[i], points[i + 1], points[i + 2]);
                        break;
                }

                // The end of each piece becomes the start of the next, chaining them.
                start = points[i + pointsPerSegment - 1];
            }
        }

        private static IList<Point> FlattenOther(PathSegmentInfo info)
        {
            // The temporary figure supplies the start point that WPF needs to flatten a lone
            // segment; the clone keeps the caller's segment out of a second collection.
            var figure = new PathFigure { StartPoint = info.StartPoint };
            figure.Segments.Add(info.PathSegment.Clone());
            var flattened = new PathGeometry(new[] { figure }).GetFlattenedPathGeometry(Tolerance, ToleranceType.Absolute);
            var points = new List<Point>();
            // Only end points are gathered, so the start point is left out, matching how
            // ToSegments chains from info.StartPoint.
            foreach (PathFigure flatFigure in flattened.Figures)
            {
                foreach (PathSegment segment in flatFigure.Segments)
                {
                    var line = segment as LineSegment;
                    var polyLine = segment as PolyLineSegment;
                    if (line != null)
                    {
                        points.Add(line.Point);
                    }
                    else if (polyLine != null)
                    {
                        points.AddRange(polyLine.Points);
                    }
                }
            }

            return points;
        }
    }
}
