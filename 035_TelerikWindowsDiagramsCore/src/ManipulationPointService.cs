namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Class providing the default behavior for manipulating connection's manipulation points.
    /// </summary>
    public class ManipulationPointService : GraphServiceBase, IManipulationPointService
    {
        public ManipulationPointService(IGraphInternal graph)
            : base(graph)
        {
        }

        /// <summary>
        /// Occurs when the manipulation is completed.
        /// </summary>
        public event EventHandler<ManipulationEventArgs> ManipulationCompleted;

        /// <summary>
        /// Occurs when the manipulation starts.
        /// </summary>
        public event EventHandler<ManipulationEventArgs> ManipulationStarted;
        
        /// <summary>
        /// Occurs when manipulation is performed on the service.
        /// </summary>
        public event EventHandler Manipulating;


        /// <summary>
        /// Gets a value indicating the <see cref="IConnectionEditPoint" /> that is being manipulated currently.
        /// </summary>
        /// <value>The manipulation point.</value>
        public IConnectionEditPoint ManipulationPoint { get; set; }

        /// <summary>
        /// Gets the index of the <see cref="ManipulationPoint" /> in the connection.
        /// </summary>
        /// <value>The index of the point.</value>
        public int PointIndex { get; set; }

        /// <summary>
        /// Gets the points of the connection at the initialization phase.
        /// </summary>
        /// <value>The initial points.</value>
        public IList<Point> InitialPoints { get; set; }

        /// <summary>
        /// Gets the connection parent of the <see cref="ManipulationPoint" />.
        /// </summary>
        /// <value>The connection.</value>
        public IConnection Connection { get; set; }

        /// <summary>
        /// Gets a value indicating the manipulation on this service is in progress.
        /// </summary>
        /// <value><c>true</c> if this instance is manipulating; otherwise, <c>false</c>.</value>
        public bool IsManipulating { get; private set; }

        /// <summary>
        /// Initializes the manipulation from the specified <see cref="IConnectionEditPoint" />. Initializes the initial points and connection references.
        /// </summary>
        /// <param name="manipulationPoint">The manipulation point.</param>
        public virtual void InitializeManipulation(IConnectionEditPoint manipulationPoint)
        {
            // Must run before StartManipulate, because the preview event and Manipulate both read
            // the references set here.
            this.ManipulationPoint = manipulationPoint;
            this.Connection = manipulationPoint.Connection;
            // The index is found by matching the position value. It is -1 when the point is not an
            // intermediate connection point, and Manipulate then skips the Intermediate case.
            this.PointIndex = this.ManipulationPoint.Connection.ConnectionPoints.IndexOf(manipulationPoint.Position);
            // This snapshot is stored in diagram coordinates, because each preview moves the connection
            // position; Manipulate edits this same list in place, so each drag step builds on the previous one.
            this.InitialPoints = manipulationPoint.Connection.ConnectionPoints.ToList();
        }

        /// <summary>
        /// Starts the manipulation of the initialized <see cref="IConnectionEditPoint"/> at the specified point if possible
        /// </summary>
        /// <param name="currentPoint">The current point.</param>
        /// <returns>True if manipulation can start, false - otherwise</returns>
        public virtual bool StartManipulate(Point currentPoint)
        {
            // The start event is raised with isAttach false, so the connector passed is the
            // current source or target connector result, not the nearest one.
            this.IsManipulating = this.RaisePreviewEvent(false, currentPoint);
            if (this.IsManipulating)
            {
                // The edit point is flagged only when no handler cancelled, and CleanManipulation
                // is what clears the flag again.
                this.ManipulationPoint.IsManipulating = true;
            }

            return this.IsManipulating;
        }

        /// <summary>
        /// Completes the manipulation
        /// </summary>
        /// <param name="currentPoint">The current point.</param>
        /// <returns>True if manipulation completed, false - otherwise</returns>
        public virtual bool CompleteManipulation(Point currentPoint)
        {
            // IsManipulating is cleared before the event is raised, so it is already false even
            // when a handler cancels completion.
            this.IsManipulating = false;
            // Completion uses the graph's ActiveConnector, meaning the connector under the pointer
            // at release, for the First and Last points.
            return this.RaiseCompletedEvent(true, currentPoint);
        }

        /// <summary>
        /// Manipulates the initialized <see cref="IConnectionEditPoint" /> to the specified point.
        /// </summary>
        /// <param name="newPoint">The new point.</param>
        public virtual void Manipulate(Point newPoint)
        {
            IConnection connection = this.ManipulationPoint.Connection;
            // The delta is measured from the point's previous position, not from the drag start,
            // because the position is overwritten on the next line.
            var delta = new Vector(newPoint.X - this.ManipulationPoint.Position.X, newPoint.Y - this.ManipulationPoint.Position.Y);
            this.ManipulationPoint.Position = newPoint;

            IList<Point> points = this.InitialPoints;
            // Both endpoints and the points are handed over as offsets from the connection position
            // the last preview left.
            Point lastPointDifference = connection.ManipulationPoints.First(x => x.Type == ManipulationPointType.Last).Position.Substract(connection.Position);
            Point firstPointDifference = connection.ManipulationPoints.First(x => x.Type == ManipulationPointType.First).Position.Substract(connection.Position);
            Func<Point[]> relativePoints = () => points.Select(p => p.Substract(connection.Position)).ToArray();
            switch (this.ManipulationPoint.Type)
            {
                case ManipulationPointType.BezierEndHandle:
                    // For a Bezier, points[0] and points[1] are the start and end handles, and an
                    // empty list would throw here.
                    points[1] = points[1] + delta;
                    connection.UpdateDeferredGeometry(firstPointDifference, lastPointDifference, relativePoints());

                    break;
                case ManipulationPointType.BezierStartHandle:
                    points[0] = points[0] + delta;

                    connection.UpdateDeferredGeometry(firstPointDifference, lastPointDifference, relativePoints());

                    break;
                case ManipulationPointType.Last:
                    // A Bezier's end handle moves together with its end point, keeping the
                    // handle's offset from that endpoint.
                    if (this.Connection.ConnectionType == ConnectionType.Bezier)
                    {
                        points[1] = points[1] + delta;
                    }
                    
                    connection.UpdateDeferredGeometry(firstPointDifference, lastPointDifference, relativePoints());

                    break;
                case ManipulationPointType.First:
                    if (this.Connection.ConnectionType == ConnectionType.Bezier)
                    {
                        points[0] = points[0] + delta;
                    }

                    connection.UpdateDeferredGeometry(firstPointDifference, lastPointDifference, relativePoints());

                    break;
                case ManipulationPointType.Intermediate:
                    if (this.PointIndex > -1)
                    {
                        // The point is set absolutely rather than by adding the delta.
                        points[this.PointIndex] = this.ManipulationPoint.Position;

                        connection.UpdateDeferredGeometry(firstPointDifference, lastPointDifference, relativePoints());
                    }

                    break;
                default:
                    break;
            }

            this.OnManipulating();
        }

        /// <summary>
        /// Cleans the temporary manipulation structures.
        /// </summary>
        public void CleanManipulation()
        {
            this.IsManipulating = false;

            // This method is safe to call more than once; after the first call the references are
            // already null, so it only resets IsManipulating.
            if (this.ManipulationPoint == null)
            {
                return;
            }

            this.ManipulationPoint.IsManipulating = false;
            this.ManipulationPoint = null;
            this.InitialPoints = null;
            this.Connection = null;
        }
        
        /// <summary>
        /// Raises ManipulationCompleted event publicly.
        /// </summary>
        /// <param name="args">The <see cref="ManipulationEventArgs" /> instance containing the event data.</param>
        /// <returns>True if the event and the operation aren't canceled.</returns>
        public bool OnManipulationCompleted(ManipulationEventArgs args)
        {
            if (this.ManipulationCompleted != null)
            {
                this.ManipulationCompleted(this, args);

                // A handler can veto the operation by setting Cancel; with no subscribers the
                // operation always goes ahead.
                return !args.Cancel;
            }

            return true;
        }

        /// <summary>
        /// Raises ManipulationStarted event publicly.
        /// </summary>
        /// <param name="editPoint">The manipulated edit point</param>
        /// <param name="connector">The potential connector under edit point</param>
        /// <param name="currentPosition">The current position</param>
        /// <returns>True if the event and the operation aren't canceled.</returns>
        public bool OnManipulationStarted(IConnectionEditPoint editPoint, IConnector connector, Point currentPosition)
        {
            if (this.ManipulationStarted != null)
            {
                IShape shape = connector?.Shape;
                var status = shape != null ? ManipulationStatus.IsValid : ManipulationStatus.IsInvalid;
                // A null edit point with a shape under the connector means a connection is being
                // attached rather than an existing point being moved.
                if (editPoint == null)
                {
                    status = shape != null ? ManipulationStatus.IsAttached : ManipulationStatus.IsInvalid;
                }

	            var args = new ManipulationEventArgs(editPoint, connector, currentPosition, status);
                this.ManipulationStarted(this, args);

                return !args.Cancel;
            }

            return true;
        }

        private bool RaisePreviewEvent(bool isAttach, Point currentPosition)
        {
            IConnector connector = null;
            if (this.ManipulationPoint == null)
            {
                return false;
            }

            if (this.ManipulationPoint.Type == ManipulationPointType.First)
            {
                connector = isAttach ? ShapeUtilities.GetNearestConnector(this.Connection.Source, this.Connection.StartPoint) : this.Connection.SourceConnectorResult;
            }
            else if (this.ManipulationPoint.Type == ManipulationPointType.Last)
            {
                // The nearest target connector is looked up from StartPoint, not EndPoint,
                // although only the isAttach false path is used here.
                connector = isAttach ? ShapeUtilities.GetNearestConnector(this.Connection.Target, this.Connection.StartPoint) : this.Connection.TargetConnectorResult;
            }

            return this.OnManipulationStarted(this.ManipulationPoint, connector, currentPosition);
        }

        private bool RaiseCompletedEvent(bool isAttach, Point currentPosition)
        {
            IConnector connector = null;
            // This reads ManipulationPoint without a null check, so InitializeManipulation must
            // have run first.
            if (this.ManipulationPoint.Type == ManipulationPointType.First)
            {
                connector = isAttach ? this.Graph.ActiveConnector : this.Connection.SourceConnectorResult;
            }
            else if (this.ManipulationPoint.Type == ManipulationPointType.Last)
            {
                connector = isAttach ? this.Graph.ActiveConnector : this.Connection.TargetConnectorResult;
            }

            return this.OnManipulationCompleted(this.ManipulationPoint, connector, currentPosition);
        }

        private bool OnManipulationCompleted(IConnectionEditPoint editPoint, IConnector connector, Point currentPosition)
        {
            IShape shape = connector?.Shape;
            // With no connector shape at release the status is DefinesCreateNode; with one it is
            // IsAttached.
            var status = shape != null ? ManipulationStatus.IsAttached : ManipulationStatus.DefinesCreateNode;

            var args = new ManipulationEventArgs(editPoint, connector, currentPosition, status);
            return this.OnManipulationCompleted(args);
        }
        
		private void OnManipulating()
        {
            if (this.Manipulating != null)
            {
                this.Manipulating(this, EventArgs.Empty);
            }
        }
    }
}
