/*
 * Declares how the rest of the diagram code reaches a diagram and its bound data. IGraph gives the
 * shapes, connections, selection, grouping and the start of a batch layout. IGraphInternal adds
 * the services, the viewport and snapping settings, item editing and the mapping between items and
 * containers. The graph-source interfaces build up from read-only items and links, to sources the
 * diagram can add to and remove from, to sources that also serialize their nodes and links. In the
 * document, the virtualization service reads IsVirtualizing, Viewport and GetContainerFromItem,
 * and the tool service writes Cursor whenever it activates a tool.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Represents a diagram as the layouts and the extensions see it.
    /// </summary>
    public interface IGraph
    {
        ShapeCollection Shapes { get; }

        ConnectionCollection Connections { get; }

        /// <summary>
        /// VirtualizationService.Virtualize returns at once while this is false, so no item is
        /// shown or collapsed by viewport.
        /// </summary>
        bool IsVirtualizing { get; }

        bool IgnoreLinkDirection { get; set; }

        /// <summary>
        /// ToolService.ActivateTool sets this to the newly active tool's cursor, so the value
        /// follows whichever tool was activated last.
        /// </summary>
        Cursor Cursor { get; set; }

        ISelectionService<IDiagramItem> SelectionService { get; }

        /// <summary>
        /// The returned DiagramLayoutState is the same type CommitBatchTransformation takes for its
        /// initial and final states.
        /// </summary>
        DiagramLayoutState BeginBatchTransformation();

        IGroup Group(string groupName = null, bool isUndoable = false, params IGroupable[] items);
    }

    /// <summary>
    /// Represents a diagram as the controller, services and tools see it.
    /// </summary>
    public interface IGraphInternal : IGraph, ISupportManipulation
    {
        IGraphSource GraphSource { get; }

        IServiceLocator ServiceLocator { get; }

        DiagramItemCollection Items { get; }

        DiagramMetadata Metadata { get; }

        SelectionMode SelectionMode { get; set; }

        RectSelectionMode RectSelectionMode { get; }

        int SnapX { get; set; }

        int SnapY { get; set; }

        double Zoom { get; set; }

        Point Position { get; set; }

        /// <summary>
        /// VirtualizationService.IsInViewport tests each item's bounds for intersection with this
        /// rect; items that miss it are collapsed while virtualizing.
        /// </summary>
        Rect Viewport { get; }

        bool IsPanEnabled { get; set; }

        bool IsZoomEnabled { get; set; }

        bool IsSnapToGridEnabled { get; set; }

        bool IsSnapToItemsEnabled { get; set; }

        bool IsBackgroundSurfaceVisible { get; set; }

        /// <summary>
        /// PrimaryMouseToolBase.MouseDown copies this into the tool's own ActiveConnector when the
        /// tool is active, keeping the connector from the moment of the press.
        /// </summary>
        IConnector ActiveConnector { get; }

        BridgeType ConnectionBridge { get; set; }

        bool ConnectionRoundedCorners { get; set; }

        bool RouteConnections { get; set; }

        bool IsInternalItemsChange { get; set; }

        bool IsMouseCaptured { get; set; }

        ISegmentationService Segmentation { get; }

        IShape AddShape(IShape shape, Point? position = null, bool isUndoable = false);

        IConnection AddConnection(IConnection connection, bool isUndoable = false);

        void RemoveShape(IShape shape, bool isUndoable = false);

        void RemoveConnection(IConnection connection, bool isUndoable = false);

        bool PublishDiagramEvent(DiagramEvent diagramEvent, object args = null);

        void RaiseItemsChangingEvent(NotifyCollectionChangedAction action, IEnumerable newItems, IEnumerable oldItems);

        void CommitBatchTransformation(DiagramLayoutState initialState, DiagramLayoutState finalState, bool animate = false, bool execute = true);

        void UpdateAdorners();

        void UpdateScrollbars();

        void UpdateRectSelection(Rect bounds);

        Point TransformPoint(Point point);

        IAdornerPartResolver GetAdornerPartResolver();

        SerializationInfo GetSerializationInfo();

        /// <summary>
        /// VirtualizationService.NotifyItemsChanged passes each added item through this and drops
        /// null results, so a null return means the item gets no virtualization update.
        /// </summary>
        IDiagramItem GetContainerFromItem(object item);

        object GetItemFromContainer(IDiagramItem container);
    }

    /// <summary>
    /// Represents the source of the items and links of a bound diagram.
    /// </summary>
    public interface IGraphSource
    {
        IEnumerable Items { get; }

        IEnumerable<ILink> Links { get; }
    }

    /// <summary>
    /// Represents a graph source the diagram can add to and remove from.
    /// </summary>
    public interface IObservableGraphSource : IGraphSource
    {
        void AddLink(ILink link);

        void AddNode(object node);

        ILink CreateLink(object source, object target);

        object CreateNode(IShape shape);

        bool RemoveLink(ILink link);

        bool RemoveNode(object node);
    }

    /// <summary>
    /// Represents a graph source whose items are saved with the diagram.
    /// </summary>
    public interface ISerializableGraphSource : IObservableGraphSource
    {
        ILink DeserializeLink(IConnection connection, SerializationInfo info);

        object DeserializeNode(IShape shape, SerializationInfo info);

        void SerializeLink(ILink link, SerializationInfo info);

        void SerializeNode(object model, SerializationInfo info);
    }

    /// <summary>
    /// Represents a link between two items of a graph source.
    /// </summary>
    public interface ILink
    {
        object Source { get; set; }

        object Target { get; set; }
    }
}
