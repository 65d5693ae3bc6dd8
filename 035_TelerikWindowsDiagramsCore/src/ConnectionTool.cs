/*
 * Draws a new connection with the mouse, and supplies the command factory both connection tools
 * use to turn a finished drag into an undoable edit. Mouse down asks the manipulation service to
 * start, creates a connection from the pressed shape or connector or from the bare point, and runs
 * the creation command. Mouse move drags the end point. Mouse up validates the target, then either
 * records one Add Connection composite or undoes the creation. activeConnection, initialZIndex and
 * addCommand carry state between these calls, and CompleteToolAction clears it.
 */
using System;
using System.Collections.Generic;
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// The tool responsible for creation of connections.
    /// </summary>
    internal class ConnectionTool : PrimaryMouseToolBase
    {
        /// <summary>
        /// The name of the tool to use with the service.
        /// </summary>
        public const string ToolName = "Connection Tool";

        /// <summary>
        /// Connection being drawn: non-null from a successful MouseDown until MouseUp or Escape.
        /// UndoToolAction clears it before cleanup, so a discarded connection is not selected.
        /// </summary>
        private IConnection activeConnection;
        /// <summary>
        /// Z-order the new connection had before MouseDown raised it; MouseUp restores it.
        /// </summary>
        private int initialZIndex;
        /// <summary>
        /// Command from BeginConnectionCreation, executed in MouseDown and undone when drawing is
        /// abandoned.
        /// </summary>
        private ICommand addCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionTool"/> class.
        /// </summary>
        public ConnectionTool()
            : base(ToolName)
        {
            this.Cursor = DiagramCursors.Connection;
        }

        private IManipulationPointService ManipulationService
        {
            get
            {
                return this.ServiceLocator.ManipulationPointService;
            }
        }

        private IUndoRedoService UndoRedoService
        {
            get
            {
                return this.ServiceLocator.UndoRedoService;
            }
        }

        private IControllerService ControllerService
        {
            get
            {
                return this.ServiceLocator.ControllerService;
            }
        }

        /// <summary>
        /// Called each time the left mouse button is pressed.
        /// </summary>
        /// <param name="e">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public override bool MouseDown(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            // base.MouseDown runs first, and ActiveConnector and HitItem are read after it.
            base.MouseDown(e);

            // The source is the active connector's shape when there is one, otherwise the hit item
            // if it is a shape; null means the connection starts from the bare point.
            IShape source = this.ActiveConnector != null ? this.ActiveConnector.Shape : this.HitItem as IShape;

            // The service is told a manipulation starts with no edit point. If it refuses, no
            // connection is created, the graph's active connector is deactivated, and the press is
            // still consumed.
            if (this.ManipulationService.OnManipulationStarted(null, this.ActiveConnector, e.TransformedPoint))
            {
                // Create a new connection with its start defined
                if (source != null)
                {
                    // With a source shape, the connection is created with no target yet; without
                    // one, it starts and ends at the pressed point.
                    this.activeConnection = this.ControllerService.CreateConnection(source, null);
                }
                else
                {
                    this.activeConnection = this.ControllerService.CreateConnection(e.TransformedPoint, e.TransformedPoint);
                }

                // The creation command is executed at once and kept in addCommand, which
                // UndoToolAction undoes if drawing is abandoned.
                this.addCommand = this.ControllerService.BeginConnectionCreation(this.activeConnection);
                this.addCommand.Execute(null);

                this.Graph.IsMouseCaptured = true;
            }
            else
            {
                this.DeactiveteActiveConnector();
                return true;
            }

            if (this.activeConnection != null)
            {
                if (this.ActiveConnector != null)
                {
                    // Records the name of the connector on the source shape that the connection
                    // leaves from.
                    this.activeConnection.SourceConnectorPosition = this.ActiveConnector.Name;
                }

                this.initialZIndex = this.activeConnection.ZIndex;

                // Bring the connection one the top while drawing.
                this.activeConnection.ZIndex = 32767;
                this.activeConnection.Visibility = Visibility.Visible;

                // Necessary for exact start point orientation
                this.activeConnection.Position = e.TransformedPoint;

                // Start and end both begin at the press point, so the connection has zero length
                // until the first move.
                this.activeConnection.StartPoint = e.TransformedPoint;
                this.activeConnection.EndPoint = e.TransformedPoint;
            }

            return true;
        }

        /// <summary>
        /// Called each time the mouse moves.
        /// </summary>
        /// <param name="e">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public override bool MouseMove(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            if (this.activeConnection != null)
            {
                // Each move sets only EndPoint and calls Update(false). It then passes the tool's
                // ActiveConnector and the pointer to ActivateNearestConnector; MouseUp later reads
                // Graph.ActiveConnector.
                this.activeConnection.EndPoint = e.TransformedPoint;

                this.activeConnection.Update(false);

                ConnectionUtilities.ActivateNearestConnector(this.Graph, this.ActiveConnector, this.activeConnection.ConnectionType, e.TransformedPoint);
            }

            return true;
        }

        /// <summary>
        /// Called each time the left mouse button is released.
        /// </summary>
        /// <param name="e">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public override bool MouseUp(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            if (this.activeConnection != null)
            {
                // Z-order is put back before validation, so it is restored whether the drop is
                // kept or undone.
                this.activeConnection.ZIndex = this.initialZIndex;

                IShape target = this.Graph.ActiveConnector != null ? this.Graph.ActiveConnector.Shape : null;
                ManipulationStatus status = (target != null) ? ManipulationStatus.Attach : ManipulationStatus.Move;
                
                // The Last manipulation point stands for the dragged end. The status is Attach
                // when the active connector has a shape, and Move otherwise.
                IConnectionEditPoint connectionEditPoint = this.activeConnection.ManipulationPoints.FirstOrDefault(x => x.Type == ManipulationPointType.Last);
                ManipulationEventArgs args = new ManipulationEventArgs(connectionEditPoint, this.Graph.ActiveConnector, e.TransformedPoint, status);

                bool needToUndo = false;
                CompositeCommand addConnectionCommand = new CompositeCommand("Add Connection", null, null, null);
                
                // The drop is rejected when IsTargetShapeValid fails for the active connector and
                // source, or when the service rejects completion. If the target check fails,
                // OnManipulationCompleted is not called at all.
                if (!ConnectionUtilities.IsTargetShapeValid(this.Graph.ActiveConnector, this.activeConnection.Source, this.activeConnection.ConnectionType) ||
                    !this.ManipulationService.OnManipulationCompleted(args))
                {
                    needToUndo = true;
                }
                else
                {
                    // The composite holds the command from CompleteConnectionCreation and, when
                    // GetManipulationCommand returns one, the end-point command, which is executed
                    // here before being added.
                    addConnectionCommand.AddCommand(this.ControllerService.CompleteConnectionCreation(this.activeConnection));
                    ICommand manipulationCommand = ConnectionTool.GetManipulationCommand(args);

                    if (manipulationCommand != null)
                    {
                        manipulationCommand.Execute(null);
                        addConnectionCommand.AddCommand(manipulationCommand);
                    }
                }

                // At the end of the connection drawing.
                if (needToUndo)
                {
                    // A rejected drop undoes the creation; an accepted one registers the whole Add
                    // Connection composite with the undo service in one call.
                    this.UndoToolAction();
                }
                else
                {
                    this.UndoRedoService.ExecuteCommand(addConnectionCommand, null);
                }
            }

            // Runs on every release while the tool is active, including after UndoToolAction has
            // already cleaned up; the tool then hands over to the primary tool and reports the
            // release as unhandled.
            this.CompleteToolAction();
            this.ToolService.ActivatePrimaryTool();

            return false;
        }

        /// <summary>
        /// Called each time a keyboard key is pressed.
        /// </summary>
        /// <param name="key">Information describing the event.</param>
        /// <returns>True if further processing should be prevented, false otherwise.</returns>
        public override bool KeyDown(KeyArgs key)
        {
            // Escape is handled only while a connection is being drawn; otherwise keys pass
            // through.
            if (this.IsActive && this.activeConnection != null)
            {
                if (key.Key == Key.Escape)
                {
                    this.UndoToolAction();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the dragged manipulation point to one command. The command is built but not
        /// executed, so callers run it themselves. IsModified is read once here for the undo
        /// actions to restore. A point type without a case returns null, which callers check for.
        /// </summary>
        internal static ICommand GetManipulationCommand(ManipulationEventArgs manipulationArgs)
        {
            IConnection connection = manipulationArgs.ManipulationPoint.Connection;
            ManipulationPointType pointType = manipulationArgs.ManipulationPoint.Type;
            IConnector connector = manipulationArgs.Connector;
            Point currentPosition = manipulationArgs.CurrentPosition;

            var oldIsModified = connection.IsModified;

            ICommand manipulationCommand = null;
            switch (pointType)
            {
                case ManipulationPointType.First:
                    // First and Last become source and target change commands, built from the
                    // args' connector and current position; the connector may be null when no
                    // connector is active.
                    manipulationCommand = new ChangeSourceCommand(connection, connector, currentPosition, null, null);
                    break;
                case ManipulationPointType.Last:
                    manipulationCommand = new ChangeTargetCommand(connection, connector, currentPosition, null, null);
                    break;
                case ManipulationPointType.BezierEndHandle:
                    // Only the second connection point is replaced, by the end handle's position,
                    // so at least two connection points are required; the old points are copied to
                    // a new list first.
                    var bezierEndOldPoints = connection.ConnectionPoints.ToList();
                    var bezierEndNewPoints = connection.ConnectionPoints.Clone();
                    bezierEndNewPoints[1] = connection.ManipulationPoints.First(x => x.Type == ManipulationPointType.BezierEndHandle).Position;

                    Action<object> bezierEndDo =
                        (x) =>
                            {
                                ConnectionUtilities.SetConnectionPoints(connection, bezierEndNewPoints);
                                connection.IsModified = true;
                                connection.Update(false);
                            };

                    Action<object> bezierEndUndo =
                        (x) =>
                            {
                                ConnectionUtilities.SetConnectionPoints(connection, bezierEndOldPoints);
                                connection.IsModified = oldIsModified;
                                connection.Update(false);
                            };

                    manipulationCommand = new UndoableDelegateCommand("Modify Connection", bezierEndDo, bezierEndUndo, null);
                    break;
                case ManipulationPointType.BezierStartHandle:
                    var bezierStartOldPoints = connection.ConnectionPoints.ToList();
                    // For the start handle, the new point set is exactly the start handle's and
                    // end handle's positions, replacing any other points. The do action calls
                    // Update(true), while undo calls Update(false).
                    Point[] bezierStartNewPoints = new Point[]
                        {
                            connection.ManipulationPoints.First(x => x.Type == ManipulationPointType.BezierStartHandle).Position,
                        connection.ManipulationPoints.First(x => x.Type == ManipulationPointType.BezierEndHandle).Position
                        };
                    
                    Action<object> bezierStartDo =
                        (x) =>
                            {
                                ConnectionUtilities.SetConnectionPoints(connection, bezierStartNewPoints);
                                connection.IsModified = true;
                                connection.Update(true);
                            };

                    Action<object> bezierStartUndo =
                        (x) =>
                            {
                                ConnectionUtilities.SetConnectionPoints(connection, bezierStartOldPoints);
                                connection.IsModified = oldIsModified;
                                connection.Update(false);
                            };

                    manipulationCommand = new UndoableDelegateCommand("Modify Connection", bezierStartDo, bezierStartUndo, null);
                    break;
                case ManipulationPointType.Intermediate:
                    // The positions of all Intermediate points, in manipulation-point order,
                    // become the new connection points; undo restores the list copied here.
                    var intermediaeOldPoints = connection.ConnectionPoints.ToList();
                    // The intermediate positions are copied when the command is built, so later
                    // edits cannot alter what the do action applies.
                    IEnumerable<Point> points = connection.ManipulationPoints.Where(x => x.Type == ManipulationPointType.Intermediate).Select(x => x.Position).ToList();

                    Action<object> intermediateDo =
                        (x) =>
                            {
                                ConnectionUtilities.SetConnectionPoints(connection, points);
                                connection.IsModified = true;
                                connection.Update(false);
                            };

                    Action<object> intermediateUndo =
                        (x) =>
                            {
                                ConnectionUtilities.SetConnectionPoints(connection, intermediaeOldPoints);
                                connection.IsModified = oldIsModified;
                                connection.Update(false);
                            };

                    manipulationCommand = new UndoableDelegateCommand("Modify Connection", intermediateDo, intermediateUndo, null);
                    break;
            }

            return manipulationCommand;
        }

        /// <summary>
        /// Shared cleanup: deactivates the active connector, selects the new connection if one is
        /// still set, drops all drawing state, releases mouse capture, refreshes adorners and
        /// deactivates all connectors.
        /// </summary>
        private void CompleteToolAction()
        {
            this.DeactiveteActiveConnector();

            if (this.activeConnection != null)
            {
                this.SelectionService.SelectItem(this.activeConnection,  false);
            }

            this.addCommand = null;
            this.ActiveConnector = null;
            this.activeConnection = null;
            this.HitItem = null;
            this.Graph.IsMouseCaptured = false;

            this.Graph.UpdateAdorners();
            ConnectionUtilities.DeactivateConnectors(this.Graph);
        }

        /// <summary>
        /// Undoes the creation command if one ran, and nulls activeConnection first so
        /// CompleteToolAction does not select a connection whose creation was undone.
        /// </summary>
        private void UndoToolAction()
        {
            if (this.addCommand != null)
            {
                this.addCommand.Undo(null);
            }

            this.activeConnection = null;

            this.CompleteToolAction();
        }

        /// <summary>
        /// Only the graph's current active connector is touched; CompleteToolAction clears the
        /// tool's own ActiveConnector property separately.
        /// </summary>
        private void DeactiveteActiveConnector()
        {
            if (this.Graph.ActiveConnector != null)
            {
                this.Graph.ActiveConnector.IsActive = false;
            }
        }
    }
}
