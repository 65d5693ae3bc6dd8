namespace Telerik.Windows.Diagrams.Core
{
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Gives the intermediate points of a connection's route.
    /// </summary>
    public interface IRouter
    {
        IList<Point> GetRoutePoints(IConnection connection, bool showLastLine);
    }

    /// <summary>
    /// Routes connections through the current router.
    /// </summary>
    public interface IRoutingService
    {
        IRouter Router { get; set; }

        IList<Point> GetRoutePoints(IConnection connection, bool showLastLine);
    }

    /// <summary>
    /// Routes connections; its default router draws an orthogonal route with one bend.
    /// </summary>
    public class RoutingService : GraphServiceBase, IRoutingService, IRouter
    {
        private IRouter router;

        public RoutingService(IGraphInternal graph)
            : base(graph)
        {
        }

        /// <summary>
        /// Gets or sets the router; null restores the default one.
        /// </summary>
        public IRouter Router
        {
            get { return this.router ?? this; }
            set { this.router = value; }
        }

        public IList<Point> GetRoutePoints(IConnection connection, bool showLastLine)
        {
            return this.Router == this ? GetOrthogonalRoute(connection.StartPoint, connection.EndPoint) : this.Router.GetRoutePoints(connection, showLastLine);
        }

        IList<Point> IRouter.GetRoutePoints(IConnection connection, bool showLastLine)
        {
            return GetOrthogonalRoute(connection.StartPoint, connection.EndPoint);
        }

        /// <summary>
        /// Gives the bend of a horizontal-then-vertical route, or no point when the ends are aligned.
        /// </summary>
        internal static IList<Point> GetOrthogonalRoute(Point start, Point end)
        {
            var points = new List<Point>();
            if (start.X != end.X && start.Y != end.Y)
            {
                points.Add(new Point(end.X, start.Y));
            }

            return points;
        }
    }
}
