/*
 * Resizes or rotates the selected shapes through the adorner handles, with one tool instance per
 * handle name. The constructor maps the name to a resize direction and cursor. MouseDown
 * initializes the rotation or resizing service from the adorner angle and bounds, opens a
 * composite undo command holding the initial states, and captures the mouse. MouseMove starts the
 * operation on the first allowed move and then updates it, while MouseUp completes container
 * handling, the command and the service operation before returning to the primary tool. The
 * isInitialized flag links press to move: without it, moves only check whether the pointer has
 * left every handle.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    internal class ManipulationTool : ToolBase, IMouseListener
    {
        public const string ToolNameNWSE = "Resizing ToolNWSE";
        public const string ToolNameNESW = "Resizing ToolNESW";
        public const string ToolNameSENW = "Resizing ToolSENW";
        public const string ToolNameSWNE = "Resizing ToolSWNE";

        public const string ToolNameRotation = "Rotation Tool";
        /// <summary>
        /// Stays at its default for the rotation tool and for any name the switch does not match.
        /// </summary>
        private readonly ResizeDirection resizeDirection;
        /// <summary>
        /// True from MouseDown until MouseUp; gates MouseMove between manipulating and hover
        /// checks.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Created in MouseDown via CreateAsyncCommand and completed and cleared in MouseUp.
        /// </summary>
        private CompositeAsyncStateCommand compositeCommand;
        private IGraphServiceLocator serviceLocator;

        public ManipulationTool(string toolName)
            : base(toolName)
        {

            // NESW and SWNE share a cursor but differ in direction, as do NWSE and SENW; an
            // unmatched name leaves the cursor unset.
            switch (toolName)
            {
                case ToolNameNESW:
                    this.resizeDirection = ResizeDirection.NorthEastSouthWest;
                    this.Cursor = DiagramCursors.SizeNESW;
                    break;
                case ToolNameSWNE:
                    this.resizeDirection = ResizeDirection.SouthWestNorthEast;
                    this.Cursor = DiagramCursors.SizeNESW;
                    break;
                case ToolNameNWSE:
                    this.resizeDirection = ResizeDirection.NorthWestSouthEast;
                    this.Cursor = DiagramCursors.SizeNWSE;
                    break;
                case ToolNameSENW:
                    this.resizeDirection = ResizeDirection.SouthEastNorthWest;
                    this.Cursor = DiagramCursors.SizeNWSE;
                    break;
                case ToolNameRotation:
                    this.Cursor = DiagramCursors.Rotation;
                    break;
            }
        }

        internal ResizeDirection ResizeDirection
        {
            get
            {
                return this.resizeDirection;
            }
        }

        private ISelectionService<IDiagramItem> SelectionService
        {
            get { return this.serviceLocator.SelectionService; }
        }

        private IUndoRedoService UndoRedoService
        {
            get { return this.serviceLocator.UndoRedoService; }
        }

        private IRotationService RotationService
        {
            get { return this.serviceLocator.RotationService; }
        }

        private IResizingService ResizingService
        {
            get { return this.serviceLocator.ResizingService; }
        }

        private IAdornerService AdornerService
        {
            get { return this.serviceLocator.AdornerService; }
        }

        public bool MouseDown(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            string compositeCommandName = string.Empty;
            string commandName = string.Empty;
            bool isResizing = false;
            // The tool kind is chosen by Name, so rotation happens only for ToolNameRotation and
            // every other name resizes.
            if (this.Name == ToolNameRotation)
            {
                compositeCommandName = "Rotate Items";
                commandName = "Rotate Item";
                this.RotationService.InitializeRotate(this.SelectionService.SelectedItems.ToList(), this.AdornerService.AdornerAngle, this.AdornerService.AdornerBounds);
            }
            else
            {
                compositeCommandName = "Resize Items";
                commandName = "Resize Item";
                isResizing = true;
                this.ResizingService.InitializeResize(this.SelectionService.SelectedItems.ToList(), this.AdornerService.AdornerAngle, this.AdornerService.AdornerBounds, this.resizeDirection,e.TransformedPoint);
            }

            // Created after the service is initialized, and the command records the shapes' state
            // before any change.
            this.CreateAsyncCommand(compositeCommandName, commandName, isResizing);
            this.isInitialized = true;
            // Captured until MouseUp releases it.
            this.Graph.IsMouseCaptured = true;
            return true;
        }

        public virtual bool MouseDoubleClick(PointerArgs e)
        {
            return false;
        }

        public bool MouseMove(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            if (this.isInitialized)
            {
                IEnumerable<IShape> selectedItems = this.SelectionService.SelectedItems.OfType<IShape>();
                // Reuses the sequence when it is already a list so the lambdas below do not
                // enumerate the selection query repeatedly.
                var selectedItemsAsList = selectedItems as IList<IShape> ?? selectedItems.ToList();

                if (this.Name == ToolNameRotation)
                {
                    // Needs at least one shape, and every selected shape must show its adorner and
                    // allow rotation; with two shapes where one has IsRotationEnabled false,
                    // nothing rotates.
                    var isRotationEnabledOnAllSelectedItems = selectedItemsAsList.Any() && !selectedItemsAsList.Any(d => !d.IsManipulationAdornerVisible || !d.IsRotationEnabled);
                    if (isRotationEnabledOnAllSelectedItems && (this.RotationService.IsRotating || this.StartRotate(e.TransformedPoint)))
                    {
                        this.RotationService.Rotate(e.TransformedPoint);
                    }
                }
                else
                {
                    // Same rule as rotation but checked against IsResizingEnabled.
                    var isResizingEnabledOnAllSelectedItems = selectedItems.Any() && !selectedItemsAsList.Any(d => !d.IsManipulationAdornerVisible || !d.IsResizingEnabled);
                    if (isResizingEnabledOnAllSelectedItems  && (this.ResizingService.IsResizing || this.StartResize(e.TransformedPoint)))
                    {
                        this.ResizingService.Resize(e.TransformedPoint);
                    }
                }

                // Returns true while initialized, even if the operation was refused on this move.
                return true;
            }

            // Before a press, hovering away from every handle gives control back to the primary
            // tool.
            if (this.ShouldActivatePrimaryTool(e.TransformedPoint))
            {
                this.ToolService.ActivatePrimaryTool();
            }

            return false;
        }

        public bool MouseUp(PointerArgs e)
        {
            if (this.IsActive)
            {
                // Cleared first so any later moves fall back to the hover check.
                this.isInitialized = false;
                this.Graph.IsMouseCaptured = false;

                // Runs with the command still open so container changes join the same undo step.
                ContainerService.CompleteManipulation(this.compositeCommand);

                // Final states are read after the manipulation, in the same shape-info and
                // point-list forms that CreateAsyncCommand stored as the starting states.
                var undoUnits = this.SelectionService.SelectedShapes.Select(s => new ShapeInfo(s.Position, s.Bounds.ToSize(), s.RotationAngle)).OfType<object>();
                var redoUnits = this.SelectionService.SelectedConnections.Select(c => ConnectionUtilities.AllPoints(c));

                if (this.compositeCommand != null)
                {
                    this.compositeCommand.Complete(true, undoUnits.Union(redoUnits));
                }

                this.compositeCommand = null;
                
                // The service operation is completed only if it actually started, which a press
                // without a qualifying move never does.
                if (this.Name == ToolNameRotation)
                {
                    if (this.RotationService.IsRotating)
                    {
                        this.RotationService.CompleteRotate(e.TransformedPoint);    
                    }
                }
                else
                {
                    if (this.ResizingService.IsResizing)
                    {
                        // Resize completion also receives the current adorner bounds.
                        this.ResizingService.CompleteResize(this.AdornerService.AdornerBounds, e.TransformedPoint);    
                    }
                }

                this.ToolService.ActivatePrimaryTool();
            }

            return false;
        }

        public override void Initialize(IGraphServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        /// <summary>
        /// The state is a point list whose first and last points are the endpoints and whose inner
        /// points are intermediate points; for four points A, B, C, D the endpoints become A and D
        /// and the connection points B and C. With only two points just the endpoints are set.
        /// Bezier connections get no points restored and are only updated.
        /// </summary>
        private static void UpdateConnection(IConnection connection, object state)
        {
            if (connection.ConnectionType != ConnectionType.Bezier)
            {
                // Any state that is not a List of Point throws InvalidCastException here.
                var points = (List<Point>)state;

                var endPoints = new Tuple<Point, Point>(points.First(), points.Last());

                ConnectionUtilities.SetConnectionEndPoints(connection, endPoints);

                if (points.Count > 2)
                {
                    // First and last are removed from this list, leaving the intermediate points.
                    var connectionPoints = points.Clone();
                    connectionPoints.RemoveAt(0);
                    connectionPoints.RemoveLast();

                    ConnectionUtilities.SetConnectionPoints(connection, connectionPoints);
                }
            }

            connection.Update();
        }

        private void CreateAsyncCommand(string compositeCommandName, string commandName, bool isResizing)
        {
            // The composite carries no delegates of its own; the child commands added below
            // restore the state.
            this.compositeCommand = new CompositeAsyncStateCommand(compositeCommandName, null, null, null);

            // Each shape gets identical undo and redo delegates that apply a stored position, size
            // and angle. Size is applied only when resizing, so undoing a rotation leaves width
            // and height unchanged.
            var shapeCommands = this.SelectionService.SelectedShapes.Select(
                shape => new AsyncStateCommand(commandName,
                    state =>
                    {
                        var sizeInfo = (ShapeInfo)state;
                        shape.Position = sizeInfo.Position;
                        if (isResizing)
                        {
                            shape.Width = sizeInfo.Size.Width;
                            shape.Height = sizeInfo.Size.Height;
                        }

                        shape.RotationAngle = sizeInfo.Angle;
                    },
                    state =>
                    {
                        var sizeInfo = (ShapeInfo)state;
                        shape.Position = sizeInfo.Position;
                        if (isResizing)
                        {
                            shape.Width = sizeInfo.Size.Width;
                            shape.Height = sizeInfo.Size.Height;
                        }

                        shape.RotationAngle = sizeInfo.Angle;
                    }));

            shapeCommands.ForEach(a => this.compositeCommand.AddCommand(a));

            var selectedConnections = this.SelectionService.SelectedConnections;

            // Each selected connection gets a command that restores its point list through
            // UpdateConnection in both directions.
            var connectionCommands = selectedConnections.Select(connection =>
                new AsyncStateCommand("Move Item", state => UpdateConnection(connection, state), state => UpdateConnection(connection, state)));

            connectionCommands.ForEach(a => this.compositeCommand.AddCommand(a));
            
            // The starting states are captured here, before any change, and passed to
            // ExecuteCommand together with the composite.
            var undoUnits = this.SelectionService.SelectedShapes.Select(s => new ShapeInfo(s.Position, s.Bounds.ToSize(), s.RotationAngle)).OfType<object>();
            var redoUnits = this.SelectionService.SelectedConnections.Select(c => ConnectionUtilities.AllPoints(c));
               
            this.UndoRedoService.ExecuteCommand(this.compositeCommand, undoUnits.Union(redoUnits));
        }

        private bool StartResize(Point currentPoint)
        {
            return this.ResizingService.StartResize(currentPoint);
        }

        private bool StartRotate(Point currentPoint)
        {
            return this.RotationService.StartRotate(currentPoint);
        }

        /// <summary>
        /// True only when the pointer is outside all four corner handles within
        /// ResizeActivationRadius and outside the rotation point within RotationHitTestRadius.
        /// </summary>
        private bool ShouldActivatePrimaryTool(Point transformedPosition)
        {
            return !this.AdornerService.BottomRight().AroundPoint(transformedPosition, this.AdornerService.ResizeActivationRadius)
                   && !this.AdornerService.TopLeft().AroundPoint(transformedPosition, this.AdornerService.ResizeActivationRadius)
                   && !this.AdornerService.BottomLeft().AroundPoint(transformedPosition, this.AdornerService.ResizeActivationRadius)
                   && !this.AdornerService.TopRight().AroundPoint(transformedPosition, this.AdornerService.ResizeActivationRadius)
                   && !this.AdornerService.RotationPoint().AroundPoint(transformedPosition, DiagramConstants.RotationHitTestRadius);
        }
    }
}
