using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// ConnectionRoute is an object that represents a connection, calculated by an AutoRoutingStrategy.
    /// </summary>
    public class ConnectionRoute
    {
        /// <summary>
        /// The points of the ConnectionRoute
        /// </summary>
        private readonly IList<Point> points;
        /// <summary>
        /// Either connector may remain null; nothing here requires both ends to be set.
        /// </summary>
        private IConnector startConnector;
        private IConnector endConnector;

        /// <summary>
        /// Initializes a new instance of ConnectionRoute
        /// </summary>
        public ConnectionRoute()
        {
            this.points = new List<Point>();
        }

        /// <summary>
        /// Initializes a new instance of ConnectionRoute
        /// </summary>
        /// <param name="points">A list of points of the ConnectionRoute</param>
        public ConnectionRoute(IEnumerable<Point> points)
        {
            // ToList copies the sequence, so later changes to the source do not affect the route.
            // A null sequence throws ArgumentNullException.
            this.points = points.ToList();
        }

        /// <summary>
        /// Gets the list of points of the ConnectionRoute
        /// </summary>
        public IList<Point> Points
        {
            // Returns the live list rather than a copy, so callers can edit the route in place
            // through it.
            get
            {
                return this.points;
            }
        }

        /// <summary>
        /// Gets or sets the end connector of the connection
        /// </summary>
        public IConnector EndConnector
        {
            get
            {
                return this.endConnector;
            }
            set
            {
                this.endConnector = value;
            }
        }

        /// <summary>
        /// Gets or sets the start connector of the connection
        /// </summary>
        public IConnector StartConnector
        {
            get
            {
                return this.startConnector;
            }
            set
            {
                this.startConnector = value;
            }
        }
    }
}
