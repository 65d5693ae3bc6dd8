/*
 * Computes polyline route points for a connection between two shapes in a tree layout.
 * OrgTreeRouter looks up a shared router in a static map keyed by TreeLayoutType and calls
 * TreeRouterBase.GetRoute. GetRoute inflates both shape bounds by the spacing. When the inflated
 * rects intersect, it detours around the union rectangle; otherwise the subclass assigns
 * connectors and builds its own bends. DirectionalRouter handles the four straight directions
 * through sign settings, while TipOverTreeRouter sends roots downward and routes other children
 * into the target's left side. GetRoute stores the connection and both rects on the shared router
 * instance, and every later step reads that state.
 */
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System;

namespace Telerik.Windows.Diagrams.Core
{
    public class OrgTreeRouter : IRouter
    {
        /// <summary>
        /// Holds one router instance per layout type, created once and shared by every
        /// OrgTreeRouter; each GetRoute call overwrites the instance's stored connection, spacing
        /// and rectangles.
        /// </summary>
        private static readonly Dictionary<TreeLayoutType, TreeRouterBase> routers;

        static OrgTreeRouter()
        {
            routers = new Dictionary<TreeLayoutType, TreeRouterBase>
            {
                { TreeLayoutType.TreeRight, new DirectionalRouter(new DirectionalRoutingSettings("Right", "Left", 1, 1)) },
                { TreeLayoutType.TreeLeft, new DirectionalRouter(new DirectionalRoutingSettings("Left", "Right", 1, -1)) },
                { TreeLayoutType.TreeDown, new DirectionalRouter(new DirectionalRoutingSettings("Bottom", "Top", -1, 1)) },
                { TreeLayoutType.TreeUp, new DirectionalRouter(new DirectionalRoutingSettings("Top", "Bottom", -1, -1)) },
                { TreeLayoutType.TipOverTree, new TipOverTreeRouter() }
            };
        }

        public TreeLayoutType TreeLayoutType { get; set; }

        public double ConnectionOuterSpacing { get; set; }

        public IList<Point> GetRoutePoints(IConnection connection, bool showLastLine)
        {
            // Only the five layout types registered above are keys, so any other TreeLayoutType
            // makes the indexer throw KeyNotFoundException.
            var treeRouter = routers[this.TreeLayoutType];

            return treeRouter.GetRoute(connection, this.ConnectionOuterSpacing);
        }

        public abstract class TreeRouterBase
        {
            protected double ConnectionSpacing { get; set; }

            protected IConnection Connection { get; set; }

            protected Rect SourceInflatedRect { get; private set; }

            protected Rect TargetInflatedRect { get; private set; }

            /// <summary>
            /// The rect state is set first because both branches, and GetFirstNearPoint within
            /// them, read SourceInflatedRect and TargetInflatedRect.
            /// </summary>
            public IList<Point> GetRoute(IConnection connection, double connectionSpacing)
            {
                this.Connection = connection;
                this.ConnectionSpacing = connectionSpacing;

                this.SourceInflatedRect = this.Connection.Source.Bounds.InflateRect(connectionSpacing);
                this.TargetInflatedRect = this.Connection.Target.Bounds.InflateRect(connectionSpacing);

                // When the padded rects touch, the subclass connector rules are skipped and the
                // route wraps the union of both shapes instead.
                bool shapesIntersect = this.SourceInflatedRect.IntersectsWith(this.TargetInflatedRect);
                if (shapesIntersect)
                {
                    this.SetConnectorsWhenShapesOverlap();
                    return this.GetUnionRectangleRoutePoints();
                }

                // Connectors are assigned before GetRoutePoints because it reads
                // Connection.SourceConnectorResult and TargetConnectorResult.
                this.SetSourceAndTargetConnectors();

                return this.GetRoutePoints();
            }

            protected abstract void SetSourceAndTargetConnectors();

            protected abstract IList<Point> GetRoutePoints();

            /// <summary>
            /// Picks the closest pair of non-Auto connectors lying on the outer edge of the two
            /// shapes' union, so the wrap-around route starts and ends on that boundary. The
            /// connector positions stay unchanged when either filtered list is empty.
            /// </summary>
            protected void SetConnectorsWhenShapesOverlap()
            {
                IShape source = this.Connection.Source;
                IShape target = this.Connection.Target;

                Rect sourceBounds = source.Bounds;
                Rect targetBounds = target.Bounds;

                Rect unionRect = Utils.Union(sourceBounds, targetBounds);
                // A connector inside unionRect but outside this InflateRect(-1) copy sits on the
                // union's edge band.
                Rect unionInflated = unionRect.InflateRect(-1);

                var sourceConnectors = source.Connectors.Where(x => x.Name != "Auto" && unionRect.Contains(x.AbsolutePosition) && !unionInflated.Contains(x.AbsolutePosition)).ToList();
                var targetConnectors = target.Connectors.Where(x => x.Name != "Auto" && unionRect.Contains(x.AbsolutePosition) && !unionInflated.Contains(x.AbsolutePosition)).ToList();

                Tuple<IConnector, IConnector> connectors = GetShortestDistancedPoints(sourceConnectors, targetConnectors);
                if (connectors != null)
                {
                    this.Connection.SourceConnectorPosition = connectors.Item1.Name;
                    this.Connection.TargetConnectorPosition = connectors.Item2.Name;
                }
            }

            /// <summary>
            /// Start and end are the near points on the padded shape rects, and the detour
            /// rectangle is the union of the raw bounds padded by the spacing.
            /// </summary>
            protected IList<Point> GetUnionRectangleRoutePoints()
            {
                Point startPoint = this.GetFirstNearPoint(this.SourceInflatedRect, this.Connection.SourceConnectorResult);
                Point endPoint = this.GetFirstNearPoint(this.TargetInflatedRect, this.Connection.TargetConnectorResult);

                Rect unionRect = Utils.Union(this.Connection.Source.Bounds, this.Connection.Target.Bounds);
                Rect rectangle = unionRect.InflateRect(this.ConnectionSpacing);

                return this.GetUnionRectangleRoutePoints(rectangle, startPoint, endPoint);
            }

            /// <summary>
            /// Builds the list start, then zero to two corners, then end, choosing the case by
            /// which rectangle side each point lies on. Example with rectangle (0,0)-(100,80): a
            /// start at (0,40) on the left and an end at (50,0) on the top add TopLeft, giving
            /// (0,40),(0,0),(50,0). A start on the left with an end on the right goes through the
            /// subclass's horizontal corners. A start on no side adds nothing between start and
            /// end.
            /// </summary>
            protected IList<Point> GetUnionRectangleRoutePoints(Rect rectangle, Point startPoint, Point endPoint)
            {
                var points = new List<Point>();

                Point topLeft = rectangle.TopLeft;
                Point topRight = rectangle.TopRight;
                Point bottomLeft = rectangle.BottomLeft;
                Point bottomRight = rectangle.BottomRight;

                points.Add(startPoint);
                // Sides are tested in the order left, right, top, bottom with Utils.IsEqual, so a
                // start exactly on a corner falls into the first matching side.
                if (Utils.IsEqual(rectangle.Left, startPoint.X))
                {
                    if (Utils.IsEqual(rectangle.Top, endPoint.Y))
                    {
                        points.Add(topLeft);
                    }
                    else if (Utils.IsEqual(rectangle.Bottom, endPoint.Y))
                    {
                        points.Add(bottomLeft);
                    }
                    else if (Utils.IsEqual(rectangle.Right, endPoint.X))
                    {
                        points.AddRange(this.GetRouterSpecificRectHorizontalPoints(true, rectangle));
                    }
                }
                else if (Utils.IsEqual(rectangle.Right, startPoint.X))
                {
                    if (Utils.IsEqual(rectangle.Top, endPoint.Y))
                    {
                        points.Add(topRight);
                    }
                    else if (Utils.IsEqual(rectangle.Bottom, endPoint.Y))
                    {
                        points.Add(bottomRight);
                    }
                    else if (Utils.IsEqual(rectangle.Left, endPoint.X))
                    {
                        points.AddRange(this.GetRouterSpecificRectHorizontalPoints(false, rectangle));
                    }
                }
                else if (Utils.IsEqual(rectangle.Top, startPoint.Y))
                {
                    if (Utils.IsEqual(rectangle.Right, endPoint.X))
                    {
                        points.Add(topRight);
                    }
                    else if (Utils.IsEqual(rectangle.Left, endPoint.X))
                    {
                        points.Add(topLeft);
                    }
                    else if (Utils.IsEqual(rectangle.Bottom, endPoint.Y))
                    {
                        points.AddRange(this.GetRouterSpecificRectVerticalPoints(true, rectangle));
                    }
                }
                else if (Utils.IsEqual(rectangle.Bottom, startPoint.Y))
                {
                    if (Utils.IsEqual(rectangle.Right, endPoint.X))
                    {
                        points.Add(bottomRight);
                    }
                    else if (Utils.IsEqual(rectangle.Left, endPoint.X))
                    {
                        points.Add(bottomLeft);
                    }
                    else if (Utils.IsEqual(rectangle.Top, endPoint.Y))
                    {
                        points.AddRange(this.GetRouterSpecificRectVerticalPoints(false, rectangle));
                    }
                }

                // Two points on the same side need no corner, so the list is reset to just the
                // start.
                if (AreBothPointsOnASameRectangleSide(rectangle, startPoint, endPoint))
                {
                    points.Clear();
                    points.Add(startPoint);
                }

                points.Add(endPoint);

                // if the start and end points coincide, there is no route
                if (Utils.IsEqual(startPoint.X, endPoint.X) && Utils.IsEqual(startPoint.Y, endPoint.Y))
                {
                    points.Clear();
                }

                return points;
            }

            protected abstract IList<Point> GetRouterSpecificRectHorizontalPoints(bool clockwise, Rect rectangle);

            protected abstract IList<Point> GetRouterSpecificRectVerticalPoints(bool clockwise, Rect rectangle);

            /// <summary>
            /// Maps a connector to the point where the route meets the padded rect. A null
            /// connector gives the rect's TopLeft, and the four side names give the center of that
            /// side. Any other connector gives its absolute position moved down by
            /// ConnectionSpacing; for example, a port at (40,100) with spacing 10 gives (40,110).
            /// </summary>
            protected Point GetFirstNearPoint(Rect inflatedRect, IConnector connector)
            {
                if (connector == null)
                {
                    return inflatedRect.TopLeft;
                }

                // connectors around the shape
                switch (connector.Name)
                {
                    case "Left":
                        return inflatedRect.CenterLeft();
                    case "Right":
                        return inflatedRect.CenterRight();
                    case "Bottom":
                        return inflatedRect.CenterBottom();
                    case "Top":
                        return inflatedRect.CenterTop();
                }

                // custom connector or ports
                var customPoint = new Point();
                customPoint.X = connector.AbsolutePosition.X;
                customPoint.Y = connector.AbsolutePosition.Y + this.ConnectionSpacing;

                return customPoint;
            }

            /// <summary>
            /// True when both points share the rect's left or right X, or its top or bottom Y.
            /// </summary>
            private static bool AreBothPointsOnASameRectangleSide(Rect rect, Point a, Point b)
            {
                if (Utils.IsEqual(rect.Left, a.X) && Utils.IsEqual(rect.Left, b.X))
                {
                    return true;
                }

                if (Utils.IsEqual(rect.Right, a.X) && Utils.IsEqual(rect.Right, b.X))
                {
                    return true;
                }

                if (Utils.IsEqual(rect.Top, a.Y) && Utils.IsEqual(rect.Top, b.Y))
                {
                    return true;
                }

                if (Utils.IsEqual(rect.Bottom, a.Y) && Utils.IsEqual(rect.Bottom, b.Y))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Checks every source/target pair. Because the filter uses &lt;=, a later pair at an
            /// equal distance replaces the earlier one. Returns null when either list is empty.
            /// </summary>
            private static Tuple<IConnector, IConnector> GetShortestDistancedPoints(IEnumerable<IConnector> sourceList, List<IConnector> targetList)
            {
                IConnector minSource = null;
                IConnector minTarget = null;
                double minDistance = double.MaxValue;

                foreach (var x in sourceList)
                {
                    // The Where runs lazily against the captured minDistance, which the loop body
                    // lowers as it goes, so each target yielded is no farther than the best pair
                    // so far.
                    foreach (var y in targetList.Where(yItem => x.AbsolutePosition.Distance(yItem.AbsolutePosition) <= minDistance))
                    {
                        minSource = x;
                        minTarget = y;
                        minDistance = x.AbsolutePosition.Distance(y.AbsolutePosition);
                    }
                }

                if (minTarget == null)
                {
                    return null;
                }

                return new Tuple<IConnector, IConnector>(minSource, minTarget);
            }
        }

        /// <summary>
        /// Routes the four straight tree directions; its settings supply the connector names and
        /// the two signs that steer the bend calculation.
        /// </summary>
        public class DirectionalRouter : TreeRouterBase
        {
            private DirectionalRoutingSettings settings;

            public DirectionalRouter(DirectionalRoutingSettings settings)
            {
                this.settings = settings;
            }

            /// <summary>
            /// Sets each end's connector to the settings' name, except that an end already set to
            /// Gliding keeps it unless the settings also name Gliding.
            /// </summary>
            protected override void SetSourceAndTargetConnectors()
            {
                if (this.Connection.SourceConnectorPosition != "Gliding" || this.settings.SourceConnectorName == "Gliding")
                {
                    this.Connection.SourceConnectorPosition = this.settings.SourceConnectorName;
                }

                if (this.Connection.TargetConnectorPosition != "Gliding" || this.settings.TargetConnectorName == "Gliding")
                {
                    this.Connection.TargetConnectorPosition = this.settings.TargetConnectorName;
                }
            }

            /// <summary>
            /// After the start point, adds one of three shapes: a single L bend when the target
            /// lies on the forward side; a Z with two bends when the ends are offset across the
            /// tree direction by at least the smaller padded size; otherwise the union-rectangle
            /// detour.
            /// </summary>
            protected override IList<Point> GetRoutePoints()
            {
                var points = new List<Point>();

                Point startPoint = this.GetFirstNearPoint(this.SourceInflatedRect, this.Connection.SourceConnectorResult);
                Point endPoint = this.GetFirstNearPoint(this.TargetInflatedRect, this.Connection.TargetConnectorResult);

                points.Add(startPoint);

                double dx = startPoint.X - endPoint.X;
                double dy = startPoint.Y - endPoint.Y;

                double minWidth = Math.Min(this.SourceInflatedRect.Width, this.TargetInflatedRect.Width);
                double minHeight = Math.Min(this.SourceInflatedRect.Height, this.TargetInflatedRect.Height);

                // HorizontalIndicator 1 (TreeRight, TreeLeft) tests dx and -1 (TreeDown, TreeUp)
                // tests dy, while DirectionParameter flips the sign per direction. For example,
                // TreeRight accepts dx <= 0, meaning the end is at or to the right of the start.
                bool rightRight = dx * this.settings.DirectionParameter <= 0 && this.settings.HorizontalIndicator == 1;
                bool rightLeft = dy * this.settings.DirectionParameter <= 0 && this.settings.HorizontalIndicator == -1;

                if (rightRight || rightLeft)
                {
                    // Simplifies to (start.X, end.Y) when HorizontalIndicator is 1 and to (end.X,
                    // start.Y) when it is -1. Example for TreeRight with start (100,50) and end
                    // (200,120): dx is -100 and dy is -70, so X = (100+200-100)/2 = 100 and Y =
                    // (50+120+70)/2 = 120.
                    points.Add(new Point()
                    {
                        X = (startPoint.X + endPoint.X + (this.settings.HorizontalIndicator * dx)) / 2,
                        Y = (startPoint.Y + endPoint.Y - (this.settings.HorizontalIndicator * dy)) / 2
                    });
                }
                else if ((Math.Abs(dy) >= minHeight && this.settings.HorizontalIndicator == 1)
                    || (Math.Abs(dx) >= minWidth && this.settings.HorizontalIndicator == -1))
                {
                    // The parameter is 0 for HorizontalIndicator 1 and 1 for -1. With 0 the bends
                    // are (start.X, midY) and (end.X, midY); with 1 they are (midX, start.Y) and
                    // (midX, end.Y), where each mid value averages the two ends. Example with
                    // indicator 1, start (0,0) and end (60,100): the bends are (0,50) and (60,50).
                    double parameter = (this.settings.HorizontalIndicator + 2) % 3;

                    points.Add(new Point() { X = startPoint.X - (parameter * (dx / 2)), Y = startPoint.Y + ((parameter - 1) * (dy / 2)) });
                    points.Add(new Point() { X = endPoint.X + (parameter * (dx / 2)), Y = endPoint.Y - ((parameter - 1) * (dy / 2)) });
                }
                else
                {
                    // Wraps the padded union of both shapes when neither the L nor the Z case
                    // applies.
                    points.AddRange(this.GetUnionRectangleRoutePoints());
                }

                points.Add(endPoint);

                return points;
            }

            /// <summary>
            /// A left-to-right detour passes over the top edge, TopLeft then TopRight; the order is
            /// reversed for right-to-left.
            /// </summary>
            protected override IList<Point> GetRouterSpecificRectHorizontalPoints(bool clockwise, Rect rectangle)
            {
                var points = new List<Point>() { rectangle.TopLeft, rectangle.TopRight };

                if (!clockwise)
                {
                    points.Reverse();
                }

                return points;
            }

            /// <summary>
            /// A top-to-bottom detour passes down the right edge, TopRight then BottomRight; the
            /// order is reversed for bottom-to-top.
            /// </summary>
            protected override IList<Point> GetRouterSpecificRectVerticalPoints(bool clockwise, Rect rectangle)
            {
                var points = new List<Point>() { rectangle.TopRight, rectangle.BottomRight };

                if (!clockwise)
                {
                    points.Reverse();
                }

                return points;
            }
        }

        /// <summary>
        /// Tip-over layout: links from a root leave its bottom, and other links leave a
        /// TreeLeftBottom or Bottom connector and enter the target's left side.
        /// </summary>
        public class TipOverTreeRouter : TreeRouterBase
        {
            protected override void SetSourceAndTargetConnectors()
            {
                // A source with no incoming links is treated as a root and gets a plain
                // Bottom-to-Top link.
                if (!this.Connection.Source.IncomingLinks.Any())
                {
                    this.Connection.SourceConnectorPosition = "Bottom";
                    this.Connection.TargetConnectorPosition = "Top";
                    return;
                }

                // The Count test checks whether the shape exposes a connector named
                // TreeLeftBottom.
                if (this.Connection.Source.Connectors.Count(c => c.Name == "TreeLeftBottom") > 0)
                {
                    this.Connection.SourceConnectorPosition = "TreeLeftBottom";
                }
                else
                {
                    this.Connection.SourceConnectorPosition = "Bottom";
                }

                this.Connection.TargetConnectorPosition = "Left";
            }

            /// <summary>
            /// A Bottom source is delegated to the TreeDown router, and a custom source connector
            /// gets a hand-built polyline ending at the target's padded left center. Any other
            /// source position yields an empty list.
            /// </summary>
            protected override IList<Point> GetRoutePoints()
            {
                var points = new List<Point>();

                if (this.Connection.SourceConnectorPosition == "Bottom")
                {
                    // Delegating runs the TreeDown router's full GetRoute, which reassigns the
                    // connectors to Bottom and Top (Gliding ends excepted) and stores its own
                    // state on that shared instance.
                    TreeRouterBase downRouter = OrgTreeRouter.routers[TreeLayoutType.TreeDown];
                    points.AddRange(downRouter.GetRoute(this.Connection, this.ConnectionSpacing));
                }
                else if (ConnectorPosition.IsCustom(this.Connection.SourceConnectorResult))
                {
                    // The route starts ConnectionSpacing below the connection's StartPoint.
                    var top = new Point() { X = this.Connection.StartPoint.X, Y = this.Connection.StartPoint.Y + this.ConnectionSpacing };
                    var centerEnd = this.TargetInflatedRect.CenterLeft();
                    var bottomRight = this.SourceInflatedRect.BottomRight;
                    var bottomLeft = this.SourceInflatedRect.BottomLeft;
                    var topRight = this.TargetInflatedRect.TopRight;
                    var topLeft = this.TargetInflatedRect.TopLeft;
                    double minLeft = Math.Min(this.SourceInflatedRect.Left, this.TargetInflatedRect.Left);

                    points.Add(top);
                    // When the target is to the right of and below the start, one bend goes
                    // straight down, then right to the target's left center.
                    if (top.X < centerEnd.X && top.Y < centerEnd.Y)
                    {
                        points.Add(new Point() { X = top.X, Y = centerEnd.Y });
                    }
                    else if (this.SourceInflatedRect.Right <= this.TargetInflatedRect.Left && top.Y > centerEnd.Y)
                    {
                        // The source lies fully left of the target with the start below the
                        // target's center: the route leaves through the source's padded
                        // bottom-right corner, then runs vertically at the X halfway between that
                        // corner and the target's left center.
                        points.Add(bottomRight);
                        points.Add(new Point() {
                            X = (bottomRight.X + centerEnd.X) / 2,
                            Y = top.Y });
                        points.Add(new Point() {
                            X = (bottomRight.X + centerEnd.X) / 2,
                            Y = centerEnd.Y });
                    }
                    else if (this.SourceInflatedRect.Right > this.TargetInflatedRect.Left && this.SourceInflatedRect.Bottom > this.TargetInflatedRect.Bottom)
                    {
                        // The rects overlap horizontally and the source reaches lower: the route
                        // goes to the source's bottom-left corner, across to the leftmost padded
                        // edge of either shape, then to the target's center height.
                        points.Add(bottomLeft);
                        points.Add(new Point() { X = minLeft, Y = top.Y });
                        points.Add(new Point() { X = minLeft, Y = centerEnd.Y });
                    }
                    else if (this.SourceInflatedRect.Left > this.TargetInflatedRect.Right && this.SourceInflatedRect.Bottom > this.TargetInflatedRect.Top)
                    {
                        // The source lies fully right of the target and reaches below its top: the
                        // route crosses at the X halfway between the two rects, rises to the
                        // target's top, then runs along that top edge from right to left.
                        points.Add(bottomLeft);
                        points.Add(new Point() { X = (bottomLeft.X + topRight.X) / 2, Y = bottomLeft.Y });
                        points.Add(new Point() { X = (bottomLeft.X + topRight.X) / 2, Y = topRight.Y });
                        points.Add(topRight);
                        points.Add(topLeft);
                    }
                    else
                    {
                        // In the remaining layouts, the route goes halfway from the start toward
                        // the target's top, across to the target's left edge, then to its top-left
                        // corner before entering.
                        points.Add(new Point() { X = top.X, Y = (top.Y + topLeft.Y) / 2 });
                        points.Add(new Point() { X = topLeft.X, Y = (top.Y + topLeft.Y) / 2 });
                        points.Add(topLeft);
                    }

                    points.Add(centerEnd);
                }

                return points;
            }

            /// <summary>
            /// A left-to-right detour passes over the top edge, as in DirectionalRouter.
            /// </summary>
            protected override IList<Point> GetRouterSpecificRectHorizontalPoints(bool clockwise, Rect rectangle)
            {
                var points = new List<Point>() { rectangle.TopLeft, rectangle.TopRight };

                if (!clockwise)
                {
                    points.Reverse();
                }

                return points;
            }

            /// <summary>
            /// Vertical detours pass down the left edge here, TopLeft then BottomLeft, reversed for
            /// bottom-to-top.
            /// </summary>
            protected override IList<Point> GetRouterSpecificRectVerticalPoints(bool clockwise, Rect rectangle)
            {
                var points = new List<Point>() { rectangle.TopLeft, rectangle.BottomLeft };

                if (!clockwise)
                {
                    points.Reverse();
                }

                return points;
            }
        }

        /// <summary>
        /// Holds per-direction constants: the connector names applied to source and target,
        /// HorizontalIndicator (1 for left/right trees, -1 for up/down trees), and
        /// DirectionParameter, whose sign selects which side counts as forward.
        /// </summary>
        public class DirectionalRoutingSettings
        {
            public DirectionalRoutingSettings(string source, string target, short horizontalIndicator, short directionParameter)
            {
                this.SourceConnectorName = source;
                this.TargetConnectorName = target;
                this.HorizontalIndicator = horizontalIndicator;
                this.DirectionParameter = directionParameter;
            }

            public string SourceConnectorName { get; set; }

            public string TargetConnectorName { get; set; }

            public short HorizontalIndicator { get; private set; }

            public short DirectionParameter { get; private set; }
        }
    }
}
