namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Class providing the default hit testing strategy for the Diagram.
    /// </summary>
    public class HitTestService : GraphServiceBase, IHitTestService
    {
        public HitTestService(IGraphInternal graph)
            : base(graph)
        {
        }

        /// <summary>
        /// Gets the shape under mouse.
        /// </summary>
        /// <value>The shape under mouse.</value>
        public IShape ShapeUnderMouse
        {
            get
            {
                return this.Graph.Shapes.FirstOrDefault(x => x.IsMouseOver && x.IsEnabled && x.Visibility == Visibility.Visible);
            }
        }

        /// <summary>
        /// Gets the item under mouse.
        /// </summary>
        /// <value>The item under mouse.</value>
        public IDiagramItem ItemUnderMouse
        {
            get
            {
                return this.Graph.DiagramItems().FirstOrDefault(x => x.IsMouseOver && x.IsEnabled && x.Visibility == Visibility.Visible);
            }
        }

        /// <summary>
        /// Get the top shapes under the specified point.
        /// </summary>
        /// <param name="point">The point to search top shapes under.</param>
        /// <returns>The found shapes under point.</returns>
        public IEnumerable<IShape> GetTopShapesUnderPoint(Point point)
        {
            // Only enabled, visible shapes count, and the containment test uses the shape's
            // rotation so a point in a rotated shape's corner gap is not a hit.
            var result = this.Graph.Shapes.Where(x => x.IsEnabled && x.Visibility == Visibility.Visible && x.Bounds.Contains(point, x.RotationAngle));
            // The query is materialised once, so Any, Max and the final filter do not each re-scan
            // every shape in the graph.
            var shapes = result as IShape[] ?? result.ToArray();
            // With no shape under the point an empty sequence is returned, because Max on an empty
            // sequence would throw.
            if (!shapes.Any())
            {
                return shapes;
            }
            // Every shape sharing the highest ZIndex is returned, so several results are possible
            // when shapes overlap at the same level.
            int maxZIndex = shapes.Max(s => s.ZIndex);
            return shapes.Where(s => s.ZIndex == maxZIndex);
        }

        /// <summary>
        /// Gets the shapes near point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="delta">The delta.</param>
        /// <returns>
        /// Shapes near point.
        /// </returns>
        public IEnumerable<IShape> GetShapesNearPoint(Point point, double delta)
        {
            // Each shape's bounds are grown by delta on every side before the rotated containment
            // test; unlike the other queries, hidden shapes are not filtered out.
            return this.Graph.Shapes.Where(x => x.IsEnabled && x.Bounds.InflateRect(delta).Contains(point, x.RotationAngle));
        }

        /// <summary>
        /// Gets the items near point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="delta">The delta.</param>
        /// <returns>
        /// Items near point.
        /// </returns>
        public IEnumerable<IDiagramItem> GetItemsNearPoint(Point point, double delta)
        {
            var result = new List<IDiagramItem>();

            result.AddRange(this.GetShapesNearPoint(point, delta));

            // Connections are tested against a square of side delta centred on the point, while
            // shapes get a margin of delta on each side. For example, delta 10 gives a 10 by 10
            // square but shapes grown by 10 in every direction.
            double halfDelta = delta / 2;
            result.AddRange(this.GetConnectionsUnderRect(new Rect(new Point(point.X - halfDelta, point.Y - halfDelta), new Point(point.X + halfDelta, point.Y + halfDelta))));

            return result;
        }

        /// <summary>
        /// Gets the top item near point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="delta">The delta.</param>
        /// <returns>
        /// Top item near point.
        ///   </returns>
        public IDiagramItem GetTopItemNearPoint(Point point, double delta)
        {
            IEnumerable<IDiagramItem> itemsNear = this.GetItemsNearPoint(point, delta);

            // The sort is stable, so on a ZIndex tie the item added last wins, which is a
            // connection rather than a shape.
            return itemsNear.OrderBy(x => x.ZIndex).LastOrDefault();
        }

        /// <summary>
        /// Gets the shapes under rect.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns>
        /// Shapes under rect.
        ///   </returns>
        public IEnumerable<IShape> GetShapesUnderRect(Rect rect)
        {
            // In Contains mode a shape must lie wholly inside the rectangle, measured by its
            // actual (rotated) bounds. Otherwise any overlap with the rotated bounds is enough.
            if (this.Graph.RectSelectionMode == RectSelectionMode.Contains)
            {
                return this.Graph.Shapes.Where(x => x.IsEnabled && x.Visibility == Visibility.Visible && rect.Contains(x.GetActualBounds(true)));
            }

            return this.Graph.Shapes.Where(x => x.IsEnabled && x.Visibility == Visibility.Visible && x.Bounds.IntersectsWith(rect, x.RotationAngle));
        }

        /// <summary>
        /// Gets the connections under rect.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns>
        /// Connections under rect.
        ///   </returns>
        public IEnumerable<IConnection> GetConnectionsUnderRect(Rect rect)
        {
            var result = new List<IConnection>();

            foreach (IConnection connection in this.Graph.Connections.Where(connection => connection.Visibility == Visibility.Visible && connection.IsEnabled))
            {
                // A connection whose bounds lie fully inside the rectangle is taken at once,
                // without testing its geometry.
                if (rect.Contains(connection.Bounds))
                {
                    result.Add(connection);
                }
                else
                {
                    switch (connection.ConnectionType)
                    {
                        case ConnectionType.Spline:
                            var pgeo = connection.Geometry as PathGeometry;
                            // A spline with no figures ends the whole search and returns what has
                            // been found so far, so connections after it are not examined.
                            if (!pgeo.Figures.Any())
                            {
                                return result;
                            }

                            // The path points are relative to the connection's position. If the
                            // last figure has no polyline segment, the end point alone stands in
                            // for the path.
                            var polileneSegments = pgeo.Figures[pgeo.Figures.Count - 1].Segments.OfType<PolyLineSegment>();

                            var polylineSegmentssArray = polileneSegments as PolyLineSegment[] ?? polileneSegments.ToArray();
                            PointCollection points = polylineSegmentssArray.Any() ? polylineSegmentssArray.First().Points : new PointCollection { connection.EndPoint };
                            // The point collection is cloned so that inserting the start point
                            // does not change the geometry's own points.
                            var splinepathpoints = points.Clone().ToList();
                            splinepathpoints.Insert(0, pgeo.Figures[0].StartPoint);
                            // The selection rectangle is moved into the connection's local
                            // coordinates, so it can be tested against the path points, which are
                            // relative to the position.
                            var translatedRect = new Rect(rect.X - connection.Position.X, rect.Y - connection.Position.Y, rect.Width, rect.Height);
                            if (translatedRect.IntersectsLine(splinepathpoints))
                            {
                                result.Add(connection);
                            }

                            break;
                        case ConnectionType.Polyline:
                            // The polyline is tested as start point, intermediate points, then end
                            // point, so the first and last legs are included.
                            var points1 = new List<Point>(connection.ConnectionPoints);
                            points1.Insert(0, connection.StartPoint);
                            points1.Add(connection.EndPoint);
                            if (rect.Contains(connection.Bounds) || rect.IntersectsLine(points1))
                            {
                                result.Add(connection);
                            }

                            break;
                        case ConnectionType.Bezier:
                            // This needs at least two ConnectionPoints. Each handle is found by
                            // interpolating between an endpoint and its control point by
                            // BezierTension.
                            var bezierPoints = new[]
                            {
                                connection.StartPoint,
                                Utils.Lerp(
                                    connection.StartPoint,
                                    connection.ConnectionPoints[0],
                                    connection.BezierTension),
                                Utils.Lerp(connection.EndPoint, connection.ConnectionPoints[1], connection.BezierTension),
                                connection.EndPoint
                            };
                            // The curve is sampled into 30 points and tested as a polyline, so a
                            // very thin crossing between samples can be missed.
                            IEnumerable<Point> bezierCurvePoints = Utils.ApproximateBezierCurve(bezierPoints, 30);
                            if (rect.IntersectsLine(bezierCurvePoints.ToList()))
                            {
                                result.Add(connection);
                            }

                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the items under rect.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns>
        /// Items under rect.
        ///   </returns>
        public IEnumerable<IDiagramItem> GetItemsUnderRect(Rect rect)
        {
            // Union removes duplicates, so an item is listed at most once.
            return this.GetShapesUnderRect(rect).Cast<IDiagramItem>().Union(this.GetConnectionsUnderRect(rect));
        }
    }
}
