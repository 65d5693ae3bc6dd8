/*
 * Moves the current selection with the mouse and records the whole move as one undoable step.
 * MouseDown stores the press point and primes the dragging service. The first MouseMove the
 * service allows starts the drag, which creates the composite command and seeds snapping with the
 * visible shapes that are not selected; each later move snaps the pointer and drags. MouseUp
 * detaches items from containers they leave, drops them into a container under the pointer,
 * completes the command with the final states, clears drag and snap state and returns control to
 * the primary tool.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    internal class DraggingTool : ToolBase, IMouseListener
    {
        internal const string ToolName = "Dragging Tool";
        /// <summary>
        /// Set by StartDrag and passed to the container detach and drop calls so their changes join
        /// the same undo step; the null check in MouseUp covers releases where no drag started.
        /// </summary>
        private CompositeAsyncStateCommand compositeAsyncCommand;
        /// <summary>
        /// Press point in transformed coordinates; StartDrag later uses it as the snapping anchor
        /// and hit-test point, not the point where movement began.
        /// </summary>
        private Point startDragPoint;
        /// <summary>
        /// Assigned by Initialize; every service property dereferences it, so Initialize must run
        /// before any mouse handler.
        /// </summary>
        private IGraphServiceLocator serviceLocator;

        public DraggingTool()
            : base(ToolName)
        {
            this.Cursor = DiagramCursors.Dragging;
        }

        private ISnappingService SnappingService
        {
            get { return this.serviceLocator.SnappingService; }
        }

        private IDraggingService DraggingService
        {
            get { return this.serviceLocator.DraggingService; }
        }

        private ISelectionService<IDiagramItem> SelectionService
        {
            get { return this.serviceLocator.SelectionService; }
        }

        private IUndoRedoService UndoRedoService
        {
            get { return this.serviceLocator.UndoRedoService; }
        }

        private IHitTestService HitTestService
        {
            get { return this.serviceLocator.HitTestService; }
        }

        private ISegmentationService SegmentationService
        {
            get { return this.serviceLocator.SegmentationService; }
        }

        public override void Initialize(IGraphServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        public bool MouseDown(PointerArgs e)
        {
            this.startDragPoint = e.TransformedPoint;
            this.DraggingService.InitializeDrag(e.TransformedPoint);
            // Returns false, leaving the press unhandled for the caller.
            return false;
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

            // All on an empty selection yields true, so an empty selection does not block here and
            // CanDrag decides.
            bool draggingEnabled = this.SelectionService.SelectedItems.All(d => d.IsDraggingEnabled);
            if (draggingEnabled && this.DraggingService.CanDrag(e.TransformedPoint))
            {
                // Short-circuit: StartDrag runs only while no drag is in progress; if it refuses,
                // nothing moves and the next move tries again.
                if (this.DraggingService.IsDragging || this.StartDrag(e.TransformedPoint))
                {
                    Point updatedLocation = e.TransformedPoint;

                    IEnumerable<IShape> selectedItems = this.SelectionService.SelectedShapes;
                    if (selectedItems.Any())
                    {
                        // Snapping applies only when shapes are selected; with only connections
                        // selected the raw pointer position is dragged.
                        updatedLocation = this.SnappingService.SnapItems(selectedItems, e.TransformedPoint);
                    }

                    this.DraggingService.Drag(updatedLocation);
                }
            }

            // Returns true whenever the tool is active, even if no drag took place on this move.
            return true;
        }

        public bool MouseUp(PointerArgs e)
        {
            if (this.IsActive)
            {
                if (this.DraggingService.IsDragging)
                {
                    // Detaching must come before the drop so items leaving a container are removed
                    // before being added to the new target, both recorded into the command before
                    // it completes.
                    this.CompleteDrag();
                    this.ExecuteDrop();

                    // Both sequences are built from the state after detach and drop: shapes as
                    // position, size and angle, connections as their full point lists, joined into
                    // one list for Complete.
                    var undoUnits = this.DraggingService.DraggingModels.OfType<IShape>().Select(s => new ShapeInfo(s.Position, s.Bounds.ToSize(), s.RotationAngle)).OfType<object>();
                    var redoUnits = this.DraggingService.DraggingModels.OfType<IConnection>().Select(c => ConnectionUtilities.AllPoints(c));

                    if (this.compositeAsyncCommand != null)
                    {
                        this.compositeAsyncCommand.Complete(true, undoUnits.Union(redoUnits).ToList());
                    }

                    // Cleared so the next drag creates its own command.
                    this.compositeAsyncCommand = null;

                    // Called only after DraggingModels has been read above, since the models drive
                    // the container and undo steps.
                    this.DraggingService.CompleteDrag();
                    this.SnappingService.ClearSnap();
                }

                // Runs even when no drag started, so a plain click also hands control back.
                this.ToolService.ActivatePrimaryTool();
            }

            return false;
        }

        private void CompleteDrag()
        {
            // Items with no parent fall into a group with a null key, which the check below skips.
            IEnumerable<IGrouping<IContainerShape, IDiagramItem>> itemsByParentContainer = this.DraggingService.DraggingModels.GroupBy(i => i.ParentContainer);
            var dragOverShape = this.DraggingService.DragOverShape;
            foreach (IGrouping<IContainerShape, IDiagramItem> parentContainerItems in itemsByParentContainer)
            {
                var parent = parentContainerItems.Key;
                // Items whose parent is the shape being dragged over stay attached; moving a child
                // inside its own container leaves it there.
                if (parent != null && parent != dragOverShape)
                {
                    var itemsFromContainer = parentContainerItems.Select(i => this.Graph.GetItemFromContainer(i)).ToArray();
                    ContainerService.DetachItemsFromContainer(parent, itemsFromContainer, this.compositeAsyncCommand);
                }
            }
        }

        private void ExecuteDrop()
        {
            // A drop happens only when the shape under the pointer is a container that reports
            // IsDropPossible.
            if (this.DraggingService.DragOverShape is IContainerShape containerShape && containerShape.IsDropPossible)
            {
                // Picks dragged containers whose recursive children include the target, so a
                // container is never dropped into one of its own descendants.
                var isDroppedContainerSelected = this.DraggingService.DraggingModels.OfType<IContainerShape>().Where(c => ContainerService.GetContainerChildrenRecursively(c).Contains(this.Graph.GetItemFromContainer(containerShape)));
                var otherItems = this.DraggingService.DraggingModels.Except(isDroppedContainerSelected);

                List<object> draggedItems = otherItems.Select(i => this.Graph.GetItemFromContainer(i)).ToList();
                ContainerService.OnContainerDrop(containerShape, draggedItems, this.compositeAsyncCommand);
            }
        }

        private bool StartDrag(Point currentPoint)
        {
            // The dragging service receives the selection after ContainerService.GetRootItems has
            // filtered it.
            bool draggingStarted = this.DraggingService.StartDrag(ContainerService.GetRootItems(this.SelectionService.SelectedItems), currentPoint);
            if (draggingStarted)
            {
                // The command is made only after the service accepts the start, so a refused start
                // creates none.
                this.compositeAsyncCommand = this.DraggingService.CreateAsyncDragCommand(this.UndoRedoService, this.DraggingService.DraggingModels);

                var visibleShapes = this.SegmentationService.GetShapes(this.Graph.Viewport);
                // Static snap targets are visible, unselected shapes in the viewport.
                var staticSnappingShapes = visibleShapes.Where(shape => shape.Visibility == Visibility.Visible && !shape.IsSelected);
                var selectedContainerChildren = this.SelectionService.SelectedShapes.OfType<IContainerShape>().SelectMany(c => c.Children.OfType<IShape>());
                // Children of selected containers move with their parent, so they are removed from
                // the static targets.
                var staticSnappingShapesWithoutSelectedContainersChildren = staticSnappingShapes.Except(selectedContainerChildren);
                // Hit-tests at the original press point rather than the current point, within the
                // selection hit radius.
                IDiagramItem startPointHitItem = this.HitTestService.GetTopItemNearPoint(this.startDragPoint,DiagramConstants.SelectionHitTestRadius);
                this.SnappingService.InitializeSnap(staticSnappingShapesWithoutSelectedContainersChildren, startPointHitItem,this.Graph.IsSnapToItemsEnabled, this.Graph.IsSnapToGridEnabled,this.startDragPoint);
            }

            return draggingStarted;
        }
    }
}
