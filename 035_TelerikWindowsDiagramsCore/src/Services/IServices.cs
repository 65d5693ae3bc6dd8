/*
 * Declares the service contracts of a diagram, each keeping its own state behind a small set of
 * members. The dragging, resizing, rotation and manipulation point contracts follow one pattern:
 * an initialize call that takes the setup, a start call that returns bool, repeated move calls
 * with a point, and a complete call. The later calls carry little more than points, so the
 * implementation has to hold the setup between them. Undo history is fed by ICommand values, and
 * the drawing service builds its own DrawCommand from an old and a new DrawingState.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Keeps the undo and redo history.
    /// </summary>
    public interface IUndoRedoService
    {
        event EventHandler<CommandEventArgs> ActionExecuted;

        /// <summary>
        /// Both stacks are exposed only as IEnumerable, so callers can read the history but can
        /// change it only through ExecuteCommand, AddCommand, RemoveCommand, Undo, Redo and Clear.
        /// </summary>
        IEnumerable<ICommand> UndoStack { get; }

        IEnumerable<ICommand> RedoStack { get; }

        bool IsActive { get; }

        /// <summary>
        /// These sizes are plain settable ints; the interface itself puts no lower or upper bound
        /// on them.
        /// </summary>
        int UndoBufferSize { get; set; }

        int RedoBufferSize { get; set; }

        bool CanUndo();

        bool CanRedo();

        /// <summary>
        /// The optional state defaults to null, so callers that have no extra data can pass just
        /// the command.
        /// </summary>
        void ExecuteCommand(ICommand command, object state = null);

        void Undo(object state = null);

        /// <summary>
        /// Unlike Undo, Redo takes no state argument, so any state used on redo must come from the
        /// command itself.
        /// </summary>
        void Redo();

        void Clear();

        void AddCommand(ICommand command);

        void RemoveCommand(ICommand command);
    }

    /// <summary>
    /// Keeps the selected items.
    /// </summary>
    public interface ISelectionService<T>
    {
        event EventHandler<DiagramSelectionChangedEventArgs> SelectionChanged;

        event EventHandler<DiagramSelectionChangedEventArgs> PreviewSelectionChanged;

        /// <summary>
        /// Items are typed by T, but the shape and connection views are fixed to IShape and
        /// IConnection whatever T is.
        /// </summary>
        IEnumerable<T> SelectedItems { get; }

        IEnumerable<IShape> SelectedShapes { get; }

        IEnumerable<IConnection> SelectedConnections { get; }

        int SelectedItemsCount { get; }

        bool IsSingleSelected(T item);

        /// <summary>
        /// With the default false the call replaces the current selection; passing true extends it.
        /// </summary>
        void SelectItem(T item, bool addToExistingSelection = false);

        void SelectItems(IEnumerable<T> items, bool addToExistingSelection = false);

        void DeselectItem(T item);

        void ClearSelection();

        /// <summary>
        /// Both flags default to false, so a plain call asks for the bounds of a selection that is
        /// not virtualized, without using actual bounds.
        /// </summary>
        Rect GetSelectionBounds(bool isGraphVirtualized = false, bool actualBounds = false);

        void SelectNextItem(IList<T> orderedItems, bool moveBackward);
    }

    /// <summary>
    /// Finds the items at a point or in an area.
    /// </summary>
    public interface IHitTestService
    {
        IDiagramItem ItemUnderMouse { get; }

        /// <summary>
        /// The point queries take a point, and for the near variants a delta around it, while the
        /// rect queries take a whole area.
        /// </summary>
        IEnumerable<IShape> GetTopShapesUnderPoint(Point point);

        IEnumerable<IDiagramItem> GetItemsNearPoint(Point point, double delta);

        IDiagramItem GetTopItemNearPoint(Point point, double delta);

        IEnumerable<IConnection> GetConnectionsUnderRect(Rect rect);

        IEnumerable<IDiagramItem> GetItemsUnderRect(Rect rect);
    }

    /// <summary>
    /// Keeps the bounds and the handles of the manipulation adorner.
    /// </summary>
    public interface IAdornerService
    {
        double AdornerAngle { get; }

        Rect AdornerBounds { get; }

        Rect InflatedAdornerBounds { get; }

        double ResizeActivationRadius { get; }

        Point TopLeft();

        Point TopRight();

        Point BottomLeft();

        Point BottomRight();

        Point RotationPoint();

        /// <summary>
        /// The default is double.NaN so the angle can be omitted; NaN never compares equal, even to
        /// itself, so an implementation has to test it with double.IsNaN rather than ==.
        /// </summary>
        void UpdateAdornerAngle(double newAngle = double.NaN);

        void UpdateAdornerBounds(Rect newBounds);

        /// <summary>
        /// This overload applies changes rather than new bounds; with both size deltas left at 0
        /// the call only moves the bounds by deltaPosition.
        /// </summary>
        void UpdateAdornerBounds(Point deltaPosition, double deltaWidth = 0, double deltaHeight = 0);

        void UpdateSelectedItems(IEnumerable<IDiagramItem> newItems);
    }

    /// <summary>
    /// Drags items.
    /// </summary>
    public interface IDraggingService
    {
        event EventHandler<DragItemsEventArgs> DragEnter;

        event EventHandler<DragItemsEventArgs> DragLeave;

        event EventHandler<DragItemsEventArgs> Drop;

        /// <summary>
        /// Only the start event uses CancelingPositionChangedEventArgs; the dragging and complete
        /// events use PositionChangedEventArgs.
        /// </summary>
        event EventHandler<CancelingPositionChangedEventArgs> StartDragging;

        event EventHandler<PositionChangedEventArgs> CompleteDragging;

        event EventHandler<PositionChangedEventArgs> Dragging;

        bool IsDragging { get; }

        IEnumerable<IDiagramItem> DraggingModels { get; }

        IDragDropAware DragOverShape { get; }

        /// <summary>
        /// InitializeDrag gets just a point, and the items to move arrive later in StartDrag
        /// together with the current point.
        /// </summary>
        void InitializeDrag(Point point);

        bool StartDrag(IEnumerable<IDiagramItem> models, Point currentPoint);

        bool CanDrag(Point newPoint);

        void Drag(Point newPoint);

        void CompleteDrag();

        /// <summary>
        /// The undo service is passed in here rather than taken from a locator, so the caller
        /// chooses which history the returned command is tied to.
        /// </summary>
        CompositeAsyncStateCommand CreateAsyncDragCommand(IUndoRedoService undoRedoService, IEnumerable<IDiagramItem> items);
    }

    /// <summary>
    /// Resizes items.
    /// </summary>
    public interface IResizingService
    {
        event EventHandler<CancelingManipulationEventArgs> StartResizing;

        event EventHandler<ResizingEventArgs> Resizing;

        event EventHandler<ResizingEventArgs> CompleteResizing;

        bool IsResizing { get; }

        /// <summary>
        /// Items, angle, bounds, direction and start point are all given here, because StartResize
        /// and Resize receive only a point.
        /// </summary>
        void InitializeResize(IEnumerable<IDiagramItem> newSelectedItems, double adornerAngle, Rect adornerBounds, ResizeDirection resizingDirection, Point startPoint);

        bool StartResize(Point currentPoint);

        void Resize(Point newPoint);

        void CompleteResize(Rect finalBounds, Point mousePosition);
    }

    /// <summary>
    /// Rotates items.
    /// </summary>
    public interface IRotationService
    {
        event EventHandler<CancelingManipulationEventArgs> StartRotating;

        event EventHandler<RotatingEventArgs> Rotating;

        event EventHandler<RotatingEventArgs> CompleteRotating;

        bool IsRotating { get; }

        void InitializeRotate(IEnumerable<IDiagramItem> newSelectedItems, double adornerAngle, Rect bounds);

        bool StartRotate(Point currentPoint);

        void Rotate(Point mousePosition);

        void CompleteRotate(Point mousePoint);
    }

    /// <summary>
    /// Moves the manipulation points of connections.
    /// </summary>
    public interface IManipulationPointService
    {
        event EventHandler<ManipulationEventArgs> ManipulationCompleted;

        event EventHandler<ManipulationEventArgs> ManipulationStarted;

        event EventHandler Manipulating;

        bool IsManipulating { get; }

        void InitializeManipulation(IConnectionEditPoint manipulationPoint);

        bool StartManipulate(Point currentPoint);

        void Manipulate(Point newPoint);

        /// <summary>
        /// Unlike the complete calls of the other manipulation services, this one returns bool, and
        /// CleanManipulation is a separate call.
        /// </summary>
        bool CompleteManipulation(Point currentPoint);

        void CleanManipulation();

        /// <summary>
        /// These methods share their names with the events above but return bool and take the data
        /// directly.
        /// </summary>
        bool OnManipulationStarted(IConnectionEditPoint editPoint, IConnector connector, Point currentPosition);

        bool OnManipulationCompleted(ManipulationEventArgs args);
    }

    /// <summary>
    /// Snaps points and items to the grid and to other items.
    /// </summary>
    public interface ISnappingService
    {
        event EventHandler<SnappingLinesCalculatedEventArgs> SnappingLinesCalculated;

        /// <summary>
        /// The static items, the main item and both snapping switches are fixed here; SnapPoint and
        /// SnapItems then take only positions and return the snapped point.
        /// </summary>
        void InitializeSnap(IEnumerable<IShape> staticItems, IDiagramItem mainItem, bool isSnapToItemsEnabled, bool isSnapToGridEnabled, Point initialPosition);

        Point SnapPoint(Point point);

        Point SnapItems(IEnumerable<IDiagramItem> selectedItems, Point newPosition);

        void ClearSnap();
    }

    /// <summary>
    /// Keeps the groups of the diagram.
    /// </summary>
    public interface IGroupService
    {
        event NotifyCollectionChangedEventHandler GroupsChanged;

        IEnumerable<IGroup> Groups { get; }

        IEnumerable<IGroup> RootGroups { get; }

        IEnumerable<IGroup> SelectedGroups { get; }

        IEnumerable<IDiagramItem> GetItemSiblings(IDiagramItem item, bool addToSelection);

        /// <summary>
        /// A literal null as the first argument matches both this overload and the IGroup one, so
        /// such a call does not compile without a cast; Group() with no arguments resolves here,
        /// with a null name and an empty items array.
        /// </summary>
        IGroup Group(string name = null, params IGroupable[] items);

        IGroup Group(IGroup hostGroup, params IGroupable[] items);

        void Ungroup(IGroup[] groups);

        void Ungroup(IGroup group);

        void DiagramItemsChanged(NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// The signature matches EventHandler&lt;PropertyEventArgs&lt;IGroup&gt;&gt;, the type of
        /// IGroupable.ParentGroupChanged, so this method can be subscribed to that event directly.
        /// </summary>
        void OnItemParentGroupChanged(object sender, PropertyEventArgs<IGroup> e);
    }

    /// <summary>
    /// Keeps the shapes in a spatial grid for fast lookups.
    /// </summary>
    public interface ISegmentationService
    {
        /// <summary>
        /// Shapes can be looked up around a point within delta or inside a rect; mapping is offered
        /// for one shape or many, while unmapping is offered only one shape at a time.
        /// </summary>
        IEnumerable<IShape> GetShapes(Point point, double delta);

        IEnumerable<IShape> GetShapes(Rect rect);

        void MapShape(IShape shape);

        void MapShapes(IEnumerable<IShape> shapes);

        void UnmapShape(IShape shape);
    }

    /// <summary>
    /// Saves and loads diagrams and items.
    /// </summary>
    public interface ISerializationService
    {
        SerializationInfo Serialize();

        IEnumerable<IDiagramItem> Deserialize(SerializationInfo serializationInfo);

        SerializationInfo SerializeItems(IEnumerable<IDiagramItem> items);

        /// <summary>
        /// makeUnique defaults to false, so a plain call deserializes the items without asking for
        /// uniqueness.
        /// </summary>
        IEnumerable<IDiagramItem> DeserializeItems(SerializationInfo serializationInfo, bool makeUnique = false);

        string GetMetadataId(SerializationInfo serializationInfo);
    }

    /// <summary>
    /// Lays out the diagram.
    /// </summary>
    public interface ILayoutService
    {
        bool IsLayouting { get; }

        /// <summary>
        /// With no arguments the layout runs as LayoutType.Sugiyama with null settings.
        /// </summary>
        void Layout(LayoutType type = LayoutType.Sugiyama, object settings = null);
    }

    /// <summary>
    /// Draws geometry shapes with the pencil and path tools.
    /// </summary>
    public interface IDrawingService
    {
        event EventHandler<DrawingEventArgs> Drawing;

        IGeometryShape ActiveShape { get; }

        IEnumerable<Point> AnchorPoints { get; }

        IEnumerable<Point> ControlPoints { get; }

        bool IsDrawing { get; }

        void InitializeDraw(IGeometryShape activeShape, string toolName);

        void StartDraw();

        /// <summary>
        /// Both points are nullable, so a call can add only an anchor point, only a control point,
        /// or both; isUndoable defaults to false.
        /// </summary>
        bool DrawPoints(Point? anchorPoint, Point? controlPoint, bool isUndoable = false);

        void CompleteDraw();

        void RemoveLastControlPoint();

        void RemoveLastAnchorPoint();

        void ClearPoints();

        Geometry CreateHandlesGeometry(Point startPoint, Point endPoint, FillRule fillRule);

        Geometry CreateShapeGeometry(IEnumerable<DrawingToolSegment> segments, DrawingShapeInfo shapeInfo);

        DrawCommand CreateDrawCommand(IGeometryShape shape, DrawingState oldState, DrawingState newState, bool isComplete, bool isUndoable, DrawingShapeInfo shapeInfo);
    }

    /// <summary>
    /// Moves data between the diagram, the clipboard and drag and drop.
    /// </summary>
    public interface IDataTransferService
    {
        /// <summary>
        /// Results are handed to the callbacks rather than returned, with one action for file drops
        /// and one for element drops.
        /// </summary>
        void HandleDrop(DataObject dataObject, Action<DataTransferResult> fileDropAction, Action<DataTransferResult> elementDropAction);

        void HandlePaste(DataObject dataObject, Action<DataTransferResult> action);

        System.Windows.Controls.Image CreateImage(System.IO.Stream imageStream);

        IShape CreateShapeFromImage(System.Windows.Controls.Image image);
    }
}
