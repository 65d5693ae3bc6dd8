using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Encapsulates a segment of a drawing tool shape.
    /// </summary>
    public sealed class DrawingToolSegment
    {
        /// <summary>
        /// Instances come only from the Create overloads, so IsComplete is always set explicitly.
        /// </summary>
        private DrawingToolSegment()
        {
        }
        /// <summary>
        /// Gets the first anchor point of the path segment.
        /// </summary>
        public Point AnchorPoint1 { get; private set; }

        /// <summary>
        /// Gets the second anchor point of the path segment.
        /// </summary>
        public Point AnchorPoint2 { get; private set; }

        /// <summary>
        /// Gets the first control point of the path segment.
        /// </summary>
        public Point ControlPoint1 { get; private set; }

        /// <summary>
        /// Gets the second control point of the path segment.
        /// </summary>
        public Point ControlPoint2 { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the path segment is a line.
        /// </summary>
        public bool IsLine
        {
            get
            {
                // A segment with each anchor on its own control point has no curvature and is
                // emitted as a LineSegment.
                return this.AnchorPoint1 == this.ControlPoint1 && this.AnchorPoint2 == this.ControlPoint2;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the path segment is complete.
        /// </summary>
        public bool IsComplete { get; private set; }

        /// <summary>
        /// Creates a path segment.
        /// </summary>
        /// <returns></returns>
        public static DrawingToolSegment Create()
        {
            // A bare segment is incomplete. GetBounds returns Rect.Empty for it and GetPathSegment
            // returns null.
            return new DrawingToolSegment { IsComplete = false };
        }

        /// <summary>
        /// Creates a path segment.
        /// </summary>
        /// <param name="anchorPoint1">The first anchor point.</param>
        /// <param name="controlPoint1">The first control point.</param>
        /// <returns></returns>
        public static DrawingToolSegment Create(Point anchorPoint1, Point controlPoint1)
        {
            // Only the first anchor and control are known here, so the result stays incomplete.
            DrawingToolSegment segment = DrawingToolSegment.Create();

            segment.AnchorPoint1 = anchorPoint1;
            segment.ControlPoint1 = controlPoint1;

            return segment;
        }

        /// <summary>
        /// Creates a path segment.
        /// </summary>
        /// <param name="anchorPoint1">The first anchor point of the segment.</param>
        /// <param name="anchorPoint2">The second anchor point of the segment</param>
        /// <param name="controlPoint1">The first control point of the segment.</param>
        /// <param name="controlPoint2">The second control point of the segment.</param>
        /// <returns></returns>
        public static DrawingToolSegment Create(Point anchorPoint1, Point anchorPoint2, Point controlPoint1, Point controlPoint2)
        {
            var result = DrawingToolSegment.Create(anchorPoint1, controlPoint1);

            result.AnchorPoint2 = anchorPoint2;
            result.ControlPoint2 = controlPoint2;

            // Only the four-point overload marks a segment complete.
            result.IsComplete = true;

            return result;
        }

        /// <summary>
        /// Returns a collection of segments for given set of anchor and control points.
        /// </summary>
        /// <param name="anchorPoints"></param>
        /// <param name="controlPoints"></param>
        /// <returns></returns>
        public static IEnumerable<DrawingToolSegment> GetSegments(IEnumerable<Point> anchorPoints, IEnumerable<Point> controlPoints)
        {
            List<DrawingToolSegment> result = new List<DrawingToolSegment>();

            // A null or empty anchor sequence yields an empty list. In that case controlPoints is
            // never read and may be null.
            if (anchorPoints != null && anchorPoints.Count() != 0)
            {
                List<Point> anchors = anchorPoints.ToList();
                // There must be at least as many controls as anchors. Otherwise the indexer below
                // throws ArgumentOutOfRangeException.
                List<Point> controls = controlPoints.ToList();

                var count = anchors.Count;

                // Multiple segment case.
                if (count > 1)
                {
                    // Pairs each anchor with the next one, so n anchors give n-1 complete
                    // segments. For example, anchors A, B, C give A-B and B-C.
                    for (int index = 0; index < count; index++)
                    {
                        if (index + 1 >= count)
                        {
                            break;
                        }

                        Point anchorPoint1 = anchors[index];
                        Point anchorPoint2 = anchors[index + 1];

                        Point controlPoint1 = controls[index];
                        Point controlPoint2 = controls[index + 1];

                        // When both anchors coincide with their controls, the controls are
                        // replaced by the anchors themselves so that IsLine holds.
                        if (anchorPoint1 == controlPoint1 && anchorPoint2 == controlPoint2)
                        {
                            result.Add(DrawingToolSegment.Create(anchorPoint1, anchorPoint2, anchorPoint1, anchorPoint2));
                        }
                        else
                        {
                            // The stored control of the second anchor is passed through
                            // MirrorPoint about that anchor before it becomes ControlPoint2.
                            result.Add(DrawingToolSegment.Create(anchorPoint1, anchorPoint2, controlPoint1, controlPoint2.MirrorPoint(anchorPoint2)));
                        }
                    }
                }
                else if (count == 1)
                {
                    // A single anchor produces one incomplete segment. It has no bounds and no
                    // path segment.
                    result.Add(DrawingToolSegment.Create(anchors[0], controls[0]));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a rectangle for a given collection of drawing tool segments.
        /// </summary>
        /// <param name="segments"></param>
        /// <returns></returns>
        public static Rect GetSegmentsRect(IEnumerable<DrawingToolSegment> segments)
        {
            // Starts from Rect.Empty. An empty input, or input with only incomplete segments,
            // yields Rect.Empty.
            return segments.Select(x => x.GetBounds()).Aggregate(Rect.Empty, (current, total) => total = Utils.Union(current, total));
        }

        /// <summary>
        /// Gets the normalization point of a given collection of drawing tool segments.
        /// </summary>
        /// <param name="segments"></param>
        /// <returns></returns>
        public static Point GetNormalizationPoint(IEnumerable<DrawingToolSegment> segments)
        {
            if (segments.Count() > 0)
            {
                var rect = GetSegmentsRect(segments);
                // An empty rectangle means no segment was complete. The first segment's anchor
                // then serves as the origin.
                if (rect.IsEmpty)
                {
                    return segments.FirstOrDefault().AnchorPoint1;
                }
                else
                {
                    return rect.TopLeft;
                }
            }
            else
            {
                // No segments means no offset is applied.
                return new Point(0, 0);
            }
        }

        /// <summary>
        /// Gets the bounds of the segment.
        /// </summary>
        /// <returns></returns>
        public Rect GetBounds()
        {
            // Incomplete segments contribute nothing to a union of bounds.
            if (!this.IsComplete)
            {
                return Rect.Empty;
            }

            var geometry = new PathGeometry();
            var figure = new PathFigure { StartPoint = this.AnchorPoint1 };
            // The origin is passed as normalization point, and the figure starts at the unshifted
            // AnchorPoint1.
            figure.Segments.Add(this.GetPathSegment(default(Point)));
            geometry.Figures.Add(figure);

            return geometry.Bounds;
        }

        /// <summary>
        /// Gets the PathSegment'.
        /// </summary>
        /// <returns></returns>
        public PathSegment GetPathSegment(Point normalizationPoint)
        {
            // AnchorPoint1 is not part of the returned segment. The caller supplies it as the
            // figure's StartPoint, shifted by the same normalization point.
            if (!this.IsComplete)
            {
                return null;
            }

            var anchor2 = this.AnchorPoint2.Substract(normalizationPoint);
            var control1 = this.ControlPoint1.Substract(normalizationPoint);
            var control2 = this.ControlPoint2.Substract(normalizationPoint);

            if (this.IsLine)
            {
                return new LineSegment { Point = anchor2 };
            }
            else
            {
                return new BezierSegment { Point1 = control1, Point2 = control2, Point3 = anchor2 };
            }
        }
    }
}
