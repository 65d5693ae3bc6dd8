/*
 * Lets the user drag one point of an existing connection, and, with Control held, add or remove
 * points on the first selected connection. Mouse down prepares the manipulation service for
 * ActiveManipulationPoint. The first move the service accepts opens a composite undo command and,
 * for an attached end, detaches it; later moves feed points to the service. Mouse up either
 * records the final step through ConnectionTool.GetManipulationCommand or rolls the composite
 * back. The four service properties read through the locator stored by Initialize, which must
 * therefore run before any input handler, and both mouse up and Escape end by clearing the shared
 * manipulation state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Tool responsible for connection modification.
    /// </summary>
    internal class ConnectionManipulationTool : ToolBase, IMouseListener, IKeyboardListener
    {
        internal const string ToolName = "ConnectionManipulation Tool";

        /// <summary>
        /// Open composite undo command for the current drag: created in StartManipulate, extended
        /// in MouseUp and set back to null by CompleteToolAction. Control-click edits do not use
        /// it; they go to the undo service as separate commands.
        /// </summary>
        private CompositeAsyncStateCommand manipulateCommand;
        /// <summary>
        /// Set only by Initialize; each service property below reads through it on every access.
        /// </summary>
        private IGraphServiceLocator serviceLocator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionManipulationTool"/> class.
        /// </summary>
        public ConnectionManipulationTool()
            : base(ToolName)
        {
        }

        /// <summary>
        /// Gets or sets the manipulation point which is being manipulated.
        /// </summary>
        public IConnectionEditPoint ActiveManipulationPoint
        {
            // Assigned from outside this class and set back to null by CompleteToolAction;
            // MouseMove does nothing while it is null.
            get;
            set;
        }

        private IManipulationPointService ManipulationService
        {
            get
            {
                return this.serviceLocator.ManipulationPointService;
            }
        }

        private IUndoRedoService UndoRedoService
        {
            get
            {
                return this.serviceLocator.UndoRedoService;
            }
        }

        private ISelectionService<IDiagramItem> SelectionService
        {
            get
            {
                return this.serviceLocator.SelectionService;
            }
        }

        private ISnappingService SnappingService
        {
            get
            {
                return this.serviceLocator.SnappingService;
            }
        }

        /// <summary>
        /// Called each time the left mouse button is pressed.
        /// </summary>
        /// <param name="e">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public bool MouseDown(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            // The service is prepared on each press that has a point set, but the drag itself only
            // starts in MouseMove through StartManipulate.
            if (this.ActiveManipulationPoint != null)
            {
                this.ManipulationService.InitializeManipulation(this.ActiveManipulationPoint);
            }

            Point point = e.TransformedPoint;

            // Control-click edits the first selected connection. A click within 5 units, in each
            // axis, of an existing connection point removes that point; otherwise AddPoint tries
            // to insert one. Bezier connections are left unchanged, and the press is consumed
            // either way.
            if (this.ToolService.IsControlDown)
            {
                // With Control held and nothing selected, the press is consumed but the mouse is
                // not captured.
                if (!this.SelectionService.SelectedConnections.Any())
                {
                    return true;
                }

                IConnection connection = this.SelectionService.SelectedConnections.First();
                if (connection.ConnectionType == ConnectionType.Bezier)
                {
                    return true;
                }

                // Builds a 10 by 10 box centred on the click; a click at (100, 50) gives a box
                // spanning 95..105 by 45..55, and any connection point inside it counts as hit.
                Point topLeft = point;
                topLeft.Offset(-5.0, -5.0);
                Rect hitBox = new Rect(topLeft, new Size(10.0, 10.0));

                if (connection.ConnectionPoints.Any(hitBox.Contains))
                {
                    this.RemovePoint(point);
                }
                else
                {
                    // AddPoint throws InvalidOperationException for connection types it has no
                    // branch for; that exception is discarded here, so such a click adds nothing.
                    try
                    {
                        this.AddPoint(point);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Capture is taken on every press that reaches this point, including Control-click
            // edits.
            this.Graph.IsMouseCaptured = true;
            return true;
        }

        /// <summary>
        /// Called each time the left mouse button is double clicked.
        /// </summary>
        /// <param name="e">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public bool MouseDoubleClick(PointerArgs e)
        {
            return false;
        }

        /// <summary>
        /// Called each time the mouse moves.
        /// </summary>
        /// <param name="e">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public bool MouseMove(PointerArgs e)
        {
            // Without an active point bound to a connection, the move is reported as unhandled.
            if (!this.IsActive || this.ActiveManipulationPoint == null || this.ActiveManipulationPoint.Connection == null)
            {
                return false;
            }

            // The first move after a press calls StartManipulate. Once the service reports
            // IsManipulating, later moves skip it and go straight to Manipulate. If the service
            // refuses to start, the move is still reported as handled.
            if (this.ManipulationService.IsManipulating || this.StartManipulate(e.TransformedPoint))
            {
                // workaround for the bezier control points that are not static 
                // while dragging with snap enabled they are moved with small delta
                if (this.ActiveManipulationPoint.Connection.ConnectionType == ConnectionType.Bezier)
                {
                    this.ActiveManipulationPoint.Connection.ManipulationPoints.ForEach(m => m.Visibility = Visibility.Collapsed);
                }

                // With grid snapping on, a pointer within 10 units of any shape's bounds is passed
                // on as it is; elsewhere the point is snapped to the grid first.
                if (this.Graph.IsSnapToGridEnabled)
                {
                    if (this.Graph.Shapes.Any(s => s.Bounds.InflateRect(10).Contains(e.TransformedPoint)))
                    {
                        this.ManipulationService.Manipulate(e.TransformedPoint);
                    }
                    else
                    {
                        var snappedPoint = this.SnappingService.SnapPoint(e.TransformedPoint);
                        this.ManipulationService.Manipulate(snappedPoint);
                    }
                }
                else
                {
                    this.ManipulationService.Manipulate(e.TransformedPoint);
                }

                // When the First point is dragged, the target end's connector result is passed on;
                // for any other point type, the source end's result is passed.
                // ActivateNearestConnector receives that connector together with the pointer
                // position.
                IConnector connector = ActiveManipulationPoint.Type == ManipulationPointType.First ? ActiveManipulationPoint.Connection.TargetConnectorResult : ActiveManipulationPoint.Connection.SourceConnectorResult;
                ConnectionUtilities.ActivateNearestConnector(this.Graph, connector, this.ActiveManipulationPoint.Connection.ConnectionType, e.TransformedPoint);
            }

            return true;
        }

        /// <summary>
        /// Called each time the left mouse button is released.
        /// </summary>
        /// <param name="e">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public bool MouseUp(PointerArgs e)
        {
            // The release is never reported as handled.
            if (this.IsActive)
            {
                // A press that never started a drag goes straight to cleanup.
                if (this.ManipulationService.IsManipulating)
                {
                    // workaround for the bezier control points that are not static 
                    // while dragging with snap enabled they are moved with small delta
                    if (this.ActiveManipulationPoint.Connection.ConnectionType == ConnectionType.Bezier)
                    {
                        // Manipulation points hidden during a Bezier drag in MouseMove are shown
                        // again here.
                        this.ActiveManipulationPoint.Connection.ManipulationPoints.ForEach(m => m.Visibility = Visibility.Visible);
                    }

                    // CompleteManipulation decides whether the drop is kept; if it returns false,
                    // the composite opened in StartManipulate is undone instead.
                    if (this.ManipulationService.CompleteManipulation(e.TransformedPoint))
                    {
                        // The drop counts as Attach when the graph's active connector has a shape,
                        // and as Move otherwise.
                        IShape target = this.Graph.ActiveConnector != null ? this.Graph.ActiveConnector.Shape : null;
                        ManipulationStatus status = (target != null) ? ManipulationStatus.Attach : ManipulationStatus.Move;
                        ManipulationEventArgs args = new ManipulationEventArgs(ActiveManipulationPoint, this.Graph.ActiveConnector, e.TransformedPoint, status);

                        // GetManipulationCommand returns null for point types it does not map, and
                        // then nothing further is executed or added.
                        ICommand manipulationCommand = ConnectionTool.GetManipulationCommand(args);

                        if (manipulationCommand != null)
                        {
                            // The final command is executed here and then added to the composite
                            // already registered in StartManipulate, so the start and end steps
                            // belong to that one command before Complete is called on it.
                            manipulationCommand.Execute(null);

                            if (this.manipulateCommand != null)
                            {
                                this.manipulateCommand.AddCommand(manipulationCommand);
                            }

                            this.manipulateCommand.Complete(true, Enumerable.Empty<object>());
                        }
                    }
                    else
                    {
                        this.UndoToolAction();
                    }
                }

                // Cleanup and the switch back to the primary tool happen on every release while
                // the tool is active, whether or not a drag took place.
                this.CompleteToolAction();
                this.ToolService.ActivatePrimaryTool();
            }

            return false;
        }

        /// <summary>
        /// Called when each time a keyboard key is pressed.
        /// </summary>
        /// <param name="key">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public bool KeyDown(KeyArgs key)
        {
            if (!this.IsActive)
            {
                return false;
            }

            // Escape rolls back a drag in progress and clears state but, unlike MouseUp, does not
            // switch back to the primary tool.
            if (key.Key == Key.Escape)
            {
                this.UndoToolAction();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when each time a keyboard key is released.
        /// </summary>
        /// <param name="key">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public bool KeyUp(KeyArgs key)
        {
            return false;
        }

        /// <summary>
        /// Provides a mean to set the tool's service locator.
        /// </summary>
        /// <param name="serviceLocator">The service locator instance to be used.</param>
        public override void Initialize(IGraphServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        /// <summary>
        /// Removes a connection point lying in a 10 by 10 box around p from the first selected
        /// connection, as one undoable command. Only Polyline and Spline connections are edited;
        /// other types, and connections without points, are left as they are.
        /// </summary>
        private void RemovePoint(Point p)
        {
            if (!this.SelectionService.SelectedConnections.Any())
            {
                return;
            }

            IConnection connection = this.SelectionService.SelectedConnections.First();

            if (connection.ConnectionType != ConnectionType.Polyline && connection.ConnectionType != ConnectionType.Spline)
            {
                return;
            }

            if (!connection.ConnectionPoints.Any())
            {
                return;
            }

            Rect hitBox = new Rect(new Point(p.X - 5.0, p.Y - 5.0), new Size(10.0, 10.0));

            int pointForRemoveIndex = -1;

            // The loop does not stop on a hit, so when several points fall inside the box, the one
            // with the highest index is removed.
            for (var index = 0; index < connection.ConnectionPoints.Count; ++index)
            {
                if (!hitBox.Contains(connection.ConnectionPoints[index]))
                {
                    continue;
                }

                pointForRemoveIndex = index;
            }

            if (pointForRemoveIndex <= -1)
            {
                return;
            }

            // Both lists are copied before the change, and the do and undo actions capture these
            // copies.
            IList<Point> oldPoints = connection.ConnectionPoints.Clone();
            IList<Point> newPoints = connection.ConnectionPoints.Clone();

            newPoints.RemoveAt(pointForRemoveIndex);

            Action<object> removeDo = (x) =>
            {
                ConnectionUtilities.SetConnectionPoints(connection, newPoints);
                connection.Update(false);
            };

            Action<object> removeUndo = (x) =>
            {
                ConnectionUtilities.SetConnectionPoints(connection, oldPoints);
                connection.Update(false);
            };

            // The removal takes effect only through this command's do action, run by the undo
            // service.
            UndoableDelegateCommand command = new UndoableDelegateCommand("Modify Connection Points", removeDo, removeUndo, null);

            this.UndoRedoService.ExecuteCommand(command, null);
        }

        /// <summary>
        /// Inserts p as a new connection point on the first selected connection, at a segment that
        /// an 8-unit box around the click touches. The insert is one undoable command that also
        /// marks the connection modified. Spline and Polyline find the insert position differently;
        /// any other type throws InvalidOperationException, which MouseDown discards.
        /// </summary>
        private void AddPoint(Point p)
        {
            if (!this.SelectionService.SelectedConnections.Any())
            {
                return;
            }

            IConnection connection = this.SelectionService.SelectedConnections.First();

            // The click offset by the connection's Position. The Spline branch tests this offset
            // point against the geometry but inserts the unshifted p.
            var absoluteP = new Point(p.X - connection.Position.X, p.Y - connection.Position.Y);

            switch (connection.ConnectionType)
            {
                case ConnectionType.Spline:
                    // For a Spline, the last figure of the geometry is read as a chain of points:
                    // its start point followed by the points of its first PolyLineSegment, or
                    // followed only by EndPoint when the figure has no such segment.
                    var geometry = connection.Geometry as PathGeometry;
                    var pathFigure = geometry.Figures[geometry.Figures.Count - 1];

                    var polyLineSegments = pathFigure.Segments.OfType<PolyLineSegment>().ToArray();

                    var manyPoints = polyLineSegments.Any()?polyLineSegments.First().Points:new PointCollection(){connection.EndPoint};

                    manyPoints.Insert(0, pathFigure.StartPoint);

                    // clonedPoints records the geometry points alone, so they can be stripped out
                    // again after the inserts below.
                    var clonedPoints = manyPoints.Clone();

                    //add the clicked point
                    Rect clickedHitBox = new Rect(new Point(absoluteP.X - 8.0, absoluteP.Y - 8.0), new Size(16.0, 16.0));

                    // The clicked point is inserted at the segment index that a 16 by 16 box
                    // around it hits; -1 means the click is on no segment and nothing is added.
                    int clickedLineSegmentIndex = clickedHitBox.IntersectsLineAtIndex(manyPoints);

                    if (clickedLineSegmentIndex == -1)
                    {
                        return;
                    }

                    manyPoints.Insert(clickedLineSegmentIndex, p);

                    //add the connections points
                    foreach (var connectionPoint in connection.ConnectionPoints)
                    {
                        Rect hitBox = new Rect(new Point(connectionPoint.X-connection.Position.X - 8.0, connectionPoint.Y-connection.Position.Y - 8.0), new Size(16.0, 16.0));

                        int lineSegmentIndex = hitBox.IntersectsLineAtIndex(manyPoints);

                        if (lineSegmentIndex == -1)
                        {
                            break;
                        }

                        manyPoints.Insert(lineSegmentIndex, connectionPoint);
                    }

                    // Removing the geometry points leaves only the inserted points, in chain
                    // order, so the index of p there is its insert position among the connection
                    // points. For example, a chain S, C1, A, p, B, C2, E reduces to C1, p, C2,
                    // which gives index 1 and new connection points C1, p, C2.
                    clonedPoints.ForEach(z => manyPoints.Remove(z));

                    // get the part of the Geometry that was changed 
                    int index = manyPoints.IndexOf(p);

                    if (index == -1)
                    {
                        return;
                    }

                    var oldPoints = connection.ConnectionPoints.Clone();
                    var newPoints = connection.ConnectionPoints.Clone();
                    // IsModified is captured before the change, so undo puts back its earlier
                    // value.
                    var oldIsModified = connection.IsModified;

                    newPoints.Insert(index, p);

                    Action<object> addDo = (x) =>
                    {
                        ConnectionUtilities.SetConnectionPoints(connection, newPoints);
                        connection.IsModified = true;
                        connection.Update(false);
                    };

                    Action<object> addUndo = (x) =>
                    {
                        ConnectionUtilities.SetConnectionPoints(connection, oldPoints);
                        connection.IsModified = oldIsModified;
                        connection.Update(false);
                    };

                    UndoableDelegateCommand command = new UndoableDelegateCommand("Modify Connection Points", addDo, addUndo, null);
                    this.UndoRedoService.ExecuteCommand(command, null);
                    break;

                case ConnectionType.Polyline:
                    // The Polyline chain is StartPoint, the connection points, then EndPoint. It
                    // is tested against p as given, without the Position offset used for splines.
                    var newConnectionPoints = new List<Point>(connection.ConnectionPoints);

                    newConnectionPoints.Insert(0, connection.StartPoint);
                    newConnectionPoints.Add(connection.EndPoint);

                    var oldConnectionIsModified = connection.IsModified;

                    Rect hitBoxPl = new Rect(new Point(p.X - 8.0, p.Y - 8.0), new Size(16.0, 16.0));

                    int lineSegmentIndexPl = hitBoxPl.IntersectsLineAtIndex(newConnectionPoints);

                    // A click on no segment (-1) leaves the connection unchanged and adds no undo
                    // entry; otherwise the segment index is used directly as the insert position
                    // in the connection points.
                    if (lineSegmentIndexPl > -1)
                    {
                        var oldPointsPl = connection.ConnectionPoints.Clone();
                        var newPointsPl = connection.ConnectionPoints.Clone();

                        newPointsPl.Insert(lineSegmentIndexPl, p);

                        Action<object> addDoPl = (x) =>
                        {
                            ConnectionUtilities.SetConnectionPoints(connection, newPointsPl);
                            connection.IsModified = true;
                            connection.Update(false);
                        };

                        Action<object> addUndoPl = (x) =>
                        {
                            ConnectionUtilities.SetConnectionPoints(connection, oldPointsPl);
                            connection.IsModified = oldConnectionIsModified;
                            connection.Update(false);
                        };

                        UndoableDelegateCommand commandPl = new UndoableDelegateCommand("Modify Connection Points", addDoPl, addUndoPl, null);
                        this.UndoRedoService.ExecuteCommand(commandPl, null);
                    }
                    break;
                case ConnectionType.Bezier:
                default:
                    throw new InvalidOperationException("Adding an additional point to the Bezier type is not supported for now.");
            }
        }

        /// <summary>
        /// Undoes the open composite only if it holds at least one command, then clears tool state;
        /// when no drag has started, this is cleanup alone.
        /// </summary>
        private void UndoToolAction()
        {
            if (this.manipulateCommand != null && this.manipulateCommand.Commands.Count() > 0)
            {
                this.manipulateCommand.Undo(null);
            }

            this.CompleteToolAction();
        }

        /// <summary>
        /// Resets what a drag sets up: the composite and active point are dropped, the manipulation
        /// service is cleaned, graph connectors are deactivated and adorners are refreshed.
        /// </summary>
        private void CompleteToolAction()
        {
            this.manipulateCommand = null;
            this.ActiveManipulationPoint = null;

            this.ManipulationService.CleanManipulation();

            ConnectionUtilities.DeactivateConnectors(this.Graph);

            this.Graph.UpdateAdorners();
        }

        /// <summary>
        /// Asks the service to begin dragging from currentPoint. On success it opens a composite
        /// undo command, named Change Source for the First point and Change Target for any other
        /// point type, and registers it with the undo service before any step is added.
        /// </summary>
        private bool StartManipulate(Point currentPoint)
        {
            bool isStarted = this.ManipulationService.StartManipulate(currentPoint);

            if (isStarted)
            {
                this.manipulateCommand = new CompositeAsyncStateCommand(ActiveManipulationPoint.Type == ManipulationPointType.First ? "Change Source" : "Change Target", null, null, null);
                this.UndoRedoService.ExecuteCommand(manipulateCommand, Enumerable.Empty<object>());

                // target is the shape attached at the end being dragged. If one is attached, a
                // Detach command is executed at once and recorded; if not, a Change command is
                // recorded but not executed.
                IShape target = ActiveManipulationPoint.Type == ManipulationPointType.First ? ActiveManipulationPoint.Connection.Source : ActiveManipulationPoint.Connection.Target;
                ManipulationEventArgs args = new ManipulationEventArgs(ActiveManipulationPoint, this.Graph.ActiveConnector, currentPoint, (target != null) ? ManipulationStatus.Detach : ManipulationStatus.Change);
                ICommand startManipCommand = ConnectionTool.GetManipulationCommand(args);
                if (startManipCommand != null)
                {
                    if (target != null)
                    {
                        startManipCommand.Execute(null);
                    }

                    this.manipulateCommand.AddCommand(startManipCommand);
                }
            }

            return isStarted;
        }
    }
}
