using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents a DiagramsEventArgs event args
    /// </summary>
    public abstract class DiagramItemsEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DiagramItemsEventArgs class
        /// </summary>
        /// <param name="items">
        /// A collection of shapes, which are responsible
        /// for raising this event
        /// </param>
        protected DiagramItemsEventArgs(IEnumerable<IDiagramItem> items)
        {
            // Stored by reference, not copied. A lazy sequence is re-evaluated on each
            // enumeration.
            this.Items = items;
        }

        /// <summary>
        /// Gets the collection of the shapes, that were responsible for raising this event.
        /// </summary>
        public IEnumerable<IDiagramItem> Items { get; internal set; }
    }


    /// <summary>
    /// Represents a PositionChangedEventArgs
    /// </summary>
    public class PositionChangedEventArgs : DiagramItemsEventArgs
    {
        /// <summary>
        /// Initializes an instance of the PositionChangedEventArgs class.
        /// </summary>
        /// <param name="oldPosition">The old position of the shape</param>
        /// <param name="newPosition">The new position of the shape</param>
        /// <param name="items"></param>
        public PositionChangedEventArgs(Point oldPosition, Point newPosition, IEnumerable<IDiagramItem> items)
            : base(items)
        {
            // The offset moved is NewPosition minus OldPosition; for example, (5,5) to (20,0)
            // gives (15,-5).
            this.OldPosition = oldPosition;
            this.NewPosition = newPosition;
        }

        /// <summary>
        /// Gets the old position of the shape
        /// </summary>
        public Point OldPosition { get; private set; }

        /// <summary>
        /// Gets the new position of the shape.
        /// </summary>
        public Point NewPosition { get; private set; }
    }


    /// <summary>
    /// Represents a DragItemsEventArgs event args.
    /// </summary>
    public class DragItemsEventArgs : PositionChangedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DragItemsEventArgs class.
        /// </summary>
        public DragItemsEventArgs()
            : base(default(Point), default(Point), Enumerable.Empty<IDiagramItem>())
        {

        }

        /// <summary>
        /// Initializes an instance of the DragItemsEventArgs class.
        /// </summary>
        /// <param name="oldPosition">The old position of the shape</param>
        /// <param name="newPosition">The new position of the shape</param>
        /// <param name="items"></param>
        public DragItemsEventArgs(Point oldPosition, Point newPosition, IEnumerable<IDiagramItem> items)
            : base(oldPosition, newPosition, items)
        {
        }

        /// <summary>
        /// Represents the shape on which a drag has happened.
        /// </summary>
        public IDragDropAware DragOverShape { get; set; }
    }

    /// <summary>
    /// Represents a DrawingEventArgs event args.
    /// </summary>
    public class DrawingEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DrawingEventArgs class.
        /// </summary>
        /// <param name="shape">The drawn shape.</param>
        /// <param name="anchorPoints">The anchor points of the drawn shape.</param>
        /// <param name="controlPoints">The control points of the drawn shape.</param>
        /// <param name="isCompleted">Determines whether the shape is completly drawn and will not get back to editing mode.</param>
        /// <param name="isUndoable">Determines whether the tool is currently in a state, which allows performing 'Undo' operation.</param>
        /// <param name="toolName">Determines the drawing tool when drawing.</param>
        public DrawingEventArgs(IGeometryShape shape, IEnumerable<Point> anchorPoints, IEnumerable<Point> controlPoints, bool isCompleted, bool isUndoable, string toolName)
        {
            // Both point sequences are stored by reference and are not checked for matching
            // lengths.
            this.AnchorPoints = anchorPoints;
            this.ControlPoints = controlPoints;
            this.IsCompleted = isCompleted;
            this.IsUndoable = isUndoable;
            this.ToolName = toolName;
            this.Shape = shape;
        }

        /// <summary>
        /// Gets the anchor points of the drawn shape.
        /// </summary>
        public IEnumerable<Point> AnchorPoints { get; private set; }

        /// <summary>
        /// Gets the control points of the drawn shape.
        /// </summary>
        public IEnumerable<Point> ControlPoints { get; private set; }

        /// <summary>
        /// Gets the drawn shape.
        /// </summary>
        public IGeometryShape Shape { get; private set; }

        /// <summary>
        /// Determines whether the shape is completly drawn and will not get back to editing mode.
        /// </summary>
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Determines whether the tool is currently in a state, which allows performing 'Undo' operation.
        /// </summary>
        public bool IsUndoable { get; private set; }

        /// <summary>
        /// Determines the drawing tool when drawing.
        /// </summary>
        public string ToolName { get; private set; }
    }

    /// <summary>
    /// Represents a PropertyEventArgs
    /// </summary>
    public class PropertyEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes an instance of the PropertyEventArgs class.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public PropertyEventArgs(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string PropertyName { get; private set; }
    }

    /// <summary>
    /// Represents a PropertyEventArgs
    /// </summary>
    public class PropertyEventArgs<T> : PropertyEventArgs
    {
        /// <summary>
        /// Initializes an instance of the PropertyEventArgs class.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        public PropertyEventArgs(string propertyName, T oldValue, T newValue)
            : base(propertyName)
        {
            // Both values have public setters, so a handler can change what later handlers see.
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
        /// <summary>
        /// Gets or sets the old value of the property.
        /// </summary>
        public T OldValue { get; set; }

        /// <summary>
        /// Gets or sets the new value of the property.
        /// </summary>
        public T NewValue { get; set; }
    }

    /// <summary>
    /// Represents a ItemsManipulationEventArgs class
    /// </summary>
    public class ItemsManipulationEventArgs : DiagramItemsEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ItemsManipulationEventArgs class.
        /// </summary>
        /// <param name="items">The items that the event is triggered from.</param>
        public ItemsManipulationEventArgs(IEnumerable<IDiagramItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ItemsManipulationEventArgs class.
        /// </summary>
        /// <param name="items">The items that the event is triggered from.</param>
        /// <param name="mousePosition">The mouse position.</param>
        public ItemsManipulationEventArgs(IEnumerable<IDiagramItem> items, Point mousePosition)
            : base(items)
        {
            // With the items-only constructor MousePosition stays at the origin.
            this.MousePosition = mousePosition;
        }

        /// <summary>
        /// Gets the mouse position.
        /// </summary>
        public Point MousePosition { get; private set; }
    }

    /// <summary>
    /// Represents a ManipulationEventArgs class.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Type: {ManipulationStatus}")]
    public sealed class ManipulationEventArgs : EventArgs
    {
        public ManipulationEventArgs(IConnectionEditPoint manipulationPoint, IConnector connector, Point currentPosition, ManipulationStatus status)
        {
            this.ManipulationPoint = manipulationPoint;
            // Connection and Shape are derived from the arguments. Each is null when its source
            // argument is null.
            this.Connection = manipulationPoint != null ? manipulationPoint.Connection : null;
            this.Connector = connector;
            this.Shape = connector != null ? connector.Shape : null;
            this.ManipulationStatus = status;
            this.CurrentPosition = currentPosition;
        }

        public IConnection Connection { get; private set; }

        public IConnectionEditPoint ManipulationPoint { get; private set; }

        public IShape Shape { get; private set; }

        /// <summary>
        /// Gets the mouse position at the moment the event is raised.
        /// </summary>
        public Point CurrentPosition { get; private set; }

        public ManipulationStatus ManipulationStatus { get; private set; }

        public IConnector Connector { get; private set; }

        /// <summary>
        /// Gets or sets whether the manipulation takes place.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Represents an OffsetEventArgs.
    /// Stores the old and the new offset
    /// </summary>
    public class OffsetEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the OffsetEventArgs class.
        /// </summary>
        public OffsetEventArgs() : this(new Point(), new Point()) { }


        /// <summary>
        /// Initializes a new instance of the OffsetEventArgs class.
        /// </summary>
        /// <param name="oldOffset">The old offset.</param>
        /// <param name="newOffset">The new offset.</param>
        public OffsetEventArgs(Point oldOffset, Point newOffset)
        {
            // The parameterless constructor sets both offsets to the origin, meaning no movement.
            this.OldOffset = oldOffset;
            this.NewOffset = newOffset;
        }

        /// <summary>
        /// Gets the old offset.
        /// </summary>
        public Point OldOffset { get; private set; }

        /// <summary>
        /// Gte the new offset.
        /// </summary>
        public Point NewOffset { get; private set; }
    }

    /// <summary>
    /// Represents a ResizingEventArgs.
    /// </summary>
    public sealed class ResizingEventArgs : ItemsManipulationEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ResizingEventArgs class.
        /// </summary>
        /// <param name="items">The collection of resized items.</param>
        public ResizingEventArgs(IEnumerable<IDiagramItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ResizingEventArgs class.
        /// </summary>
        /// <param name="items">The collection of resized items.</param>
        /// <param name="newBounds">The new bounds of the collection.</param>
        public ResizingEventArgs(IEnumerable<IDiagramItem> items, Rect newBounds)
            : base(items)
        {
            // The items-only constructor leaves NewBounds as default(Rect), a zero rectangle at
            // the origin rather than Rect.Empty.
            this.NewBounds = newBounds;
        }

        /// <summary>
        /// Initializes a new instance of the ResizingEventArgs class.
        /// </summary>
        /// <param name="items">The collection of resized items.</param>
        /// <param name="newBounds">The new bounds of the collection.</param>
        /// <param name="mousePosition">The mouse position.</param>
        public ResizingEventArgs(IEnumerable<IDiagramItem> items, Rect newBounds, Point mousePosition)
            : base(items, mousePosition)
        {
            this.NewBounds = newBounds;
        }

        /// <summary>
        /// Gets the new bounds of the collection.
        /// </summary>
        public Rect NewBounds { get; private set; }
    }

    /// <summary>
    /// Represents a DraggingEventArgs class.
    /// </summary>
    public sealed class DraggingEventArgs : DiagramItemsEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DraggingEventArgs class.
        /// </summary>
        /// <param name="items">The collection of dragged items.</param>
        public DraggingEventArgs(IEnumerable<IDiagramItem> items)
            : base(items)
        {
        }
    }

    /// <summary>
    /// Represents a SelectionEventArgs class.
    /// </summary>
    public class SelectionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the SelectionEventArgs class.
        /// </summary>
        /// <param name="removedItems">The removed items.</param>
        /// <param name="addedItems">The added items.</param>
        public SelectionEventArgs(System.Collections.IList removedItems, System.Collections.IList addedItems)
        {
            // Non-generic lists are stored as given; nulls are not replaced.
            this.RemovedItems = removedItems;
            this.AddedItems = addedItems;
        }

        /// <summary>
        /// Gets the removed items. The removed items.
        /// </summary>
        public System.Collections.IList RemovedItems { get; private set; }

        /// <summary>
        /// Gets the added items. The added items.
        /// </summary>
        public System.Collections.IList AddedItems { get; private set; }
    }

    /// <summary>
    /// Represents a ServiceRegisterEventArgs event args.
    /// </summary>
    public class ServiceRegisterEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ServiceRegisterEventArgs class.
        /// </summary>
        /// <param name="oldService">The old service.</param>
        /// <param name="newService">The new service.</param>
        public ServiceRegisterEventArgs(object oldService, object newService)
        {
            this.OldService = oldService;
            this.NewService = newService;
        }

        /// <summary>
        /// Gets the old service.
        /// </summary>
        public object OldService { get; private set; }

        /// <summary>
        /// Gets the current service.
        /// </summary>
        public object NewService { get; private set; }
    }

    /// <summary>
    /// Provides information about the newly calculated snapping lines.
    /// </summary>
    public class SnappingLinesCalculatedEventArgs : EventArgs
    {
        internal SnappingLinesCalculatedEventArgs(
            IEnumerable<VerticalSnappingLine> verticalSnappingLines,
            IEnumerable<HorizontalSnappingLine> horizontalSnappingLines)
        {
            // Nulls become empty lists, so handlers can always enumerate both collections.
            this.VerticalSnappingLines = verticalSnappingLines ?? new List<VerticalSnappingLine>();
            this.HorizontalSnappingLines = horizontalSnappingLines ?? new List<HorizontalSnappingLine>();
        }

        /// <summary>
        /// Gets a collection of vertical snapping lines which are calculated.
        /// </summary>
        public IEnumerable<VerticalSnappingLine> VerticalSnappingLines { get; private set; }

        /// <summary>
        /// Gets a collection of horizontal snapping lines which are calculated.
        /// </summary>
        public IEnumerable<HorizontalSnappingLine> HorizontalSnappingLines { get; private set; }
    }

    /// <summary>
    /// Contains information about an item being currently manipulated and its current bounds.
    /// </summary>
    public struct SnappingItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Telerik.Windows.Diagrams.Core.SnappingItem">SnappingItem</see> struct.
        /// </summary>
        /// <param name="item">The item currently being manipulated.</param>
        /// <param name="currentBounds">The current bounds of the new shape.</param>
        public SnappingItem(IDiagramItem item, Rect currentBounds)
            : this()
        {
            // Auto-properties of a struct can only be assigned in its constructor after chaining
            // to this().
            this.Item = item;
            this.CurrentBounds = currentBounds;
        }

        /// <summary>
        /// Gets the item currently being manipulated.
        /// </summary>
        public IDiagramItem Item { get; private set; }

        /// <summary>
        /// Gets the current bounds of the item being manipulated.
        /// </summary>
        public Rect CurrentBounds { get; private set; }
    }
}
