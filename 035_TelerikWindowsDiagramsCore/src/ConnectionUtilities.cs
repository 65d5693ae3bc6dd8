namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Reads and writes the points of connections and activates the connectors they attach to.
    /// </summary>
    public static class ConnectionUtilities
    {
        /// <summary>
        /// Gets the start point, the intermediate points and the end point, in that order.
        /// </summary>
        public static IList<Point> AllPoints(this IConnection connection)
        {
            var points = new List<Point> { connection.StartPoint };
            points.AddRange(connection.ConnectionPoints);
            points.Add(connection.EndPoint);
            return points;
        }

        /// <summary>
        /// Replaces the intermediate points.
        /// </summary>
        public static void SetConnectionPoints(this IConnection connection, IEnumerable<Point> points)
        {
            var copy = points.ToList();
            connection.ConnectionPoints.Clear();
            copy.ForEach(connection.ConnectionPoints.Add);
        }

        /// <summary>
        /// Sets the start and the end point.
        /// </summary>
        public static void SetConnectionEndPoints(this IConnection connection, Tuple<Point, Point> endPoints)
        {
            connection.StartPoint = endPoints.Item1;
            connection.EndPoint = endPoints.Item2;
        }

        /// <summary>
        /// Gets the intermediate points moved by the connection's position: to absolute coordinates, or from them.
        /// </summary>
        public static IEnumerable<Point> TranslateConnectionPoints(IConnection connection, bool toAbsolute)
        {
            Point position = connection.Position;
            return connection.ConnectionPoints.Select(p => toAbsolute ? p.Add(position) : p.Substract(position));
        }

        /// <summary>
        /// Activates the connector nearest to the point on the top shape near it, skipping the given connector,
        /// and deactivates every other connector.
        /// </summary>
        public static void ActivateNearestConnector(IGraphInternal graph, IConnector excludedConnector, ConnectionType connectionType, Point point)
        {
            IShape shape = graph.Shapes
                .Where(s => s.IsEnabled && s.Visibility == Visibility.Visible && s.Bounds.InflateRect(DiagramConstants.SelectionHitTestRadius).Contains(point, s.RotationAngle))
                .OrderBy(s => s.ZIndex)
                .LastOrDefault();
            IConnector nearest = shape == null ? null : shape.Connectors
                .Where(c => c != excludedConnector)
                .OrderBy(c => c.AbsolutePosition.Distance(point))
                .FirstOrDefault();

            foreach (IConnector connector in graph.Shapes.SelectMany(s => s.Connectors).Where(c => c.IsActive && c != nearest).ToList())
            {
                connector.IsActive = false;
            }

            if (nearest != null)
            {
                nearest.IsActive = true;
            }
        }

        /// <summary>
        /// Deactivates every connector.
        /// </summary>
        public static void DeactivateConnectors(IGraphInternal graph)
        {
            foreach (IConnector connector in graph.Shapes.SelectMany(s => s.Connectors).Where(c => c.IsActive).ToList())
            {
                connector.IsActive = false;
            }
        }

        /// <summary>
        /// Tells whether a connection from the source shape may end on the connector: a polyline may not end on
        /// its own source shape.
        /// </summary>
        public static bool IsTargetShapeValid(IConnector targetConnector, IShape source, ConnectionType connectionType)
        {
            return targetConnector == null || source == null || targetConnector.Shape != source || connectionType != ConnectionType.Polyline;
        }
    }

    /// <summary>
    /// The names of the standard connectors and their places on a shape.
    /// </summary>
    public static class ConnectorPosition
    {
        public const string Auto = "Auto";
        public const string Left = "Left";
        public const string Top = "Top";
        public const string Right = "Right";
        public const string Bottom = "Bottom";
        public const string Gliding = "Gliding";

        private static readonly Dictionary<string, Point> Offsets = new Dictionary<string, Point>
        {
            { Auto, new Point(0.5, 0.5) },
            { Left, new Point(0, 0.5) },
            { Top, new Point(0.5, 0) },
            { Right, new Point(1, 0.5) },
            { Bottom, new Point(0.5, 1) },
            { Gliding, new Point(0.5, 0.5) }
        };

        /// <summary>
        /// Tells whether the connector is neither a standard nor the gliding one.
        /// </summary>
        public static bool IsCustom(IConnector connector)
        {
            return connector != null && !Offsets.ContainsKey(connector.Name);
        }

        /// <summary>
        /// Gets the offset, relative to the shape size, of a standard or known custom connector.
        /// </summary>
        public static Point GetKnownOffset(string name)
        {
            Point offset;
            return Offsets.TryGetValue(name, out offset) ? offset : CustomConnectorPosition.GetKnownOffset(name);
        }
    }
}
