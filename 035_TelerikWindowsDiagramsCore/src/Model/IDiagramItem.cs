namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Represents an object that raises <see cref="PropertyEventArgs"/> on property changes.
    /// </summary>
    public interface IPropertyChanged
    {
        event EventHandler<PropertyEventArgs> PropertyChanged;
    }

    /// <summary>
    /// Represents an object that writes itself to and reads itself from a <see cref="SerializationInfo"/>.
    /// </summary>
    public interface ISerializable
    {
        SerializationInfo Serialize();

        void Deserialize(SerializationInfo info);
    }

    /// <summary>
    /// Represents an item whose visibility the virtualization sets.
    /// </summary>
    public interface ISupportVirtualization
    {
        ItemVisibility VirtualizationState { get; set; }
    }

    /// <summary>
    /// Represents an item that can be collapsed.
    /// </summary>
    public interface ICollapsible
    {
        bool IsCollapsed { get; set; }
    }

    /// <summary>
    /// Represents an object that can be part of a group.
    /// </summary>
    public interface IGroupable
    {
        event EventHandler<PropertyEventArgs<IGroup>> ParentGroupChanged;

        IGroup ParentGroup { get; set; }
    }

    /// <summary>
    /// Represents a group of items.
    /// </summary>
    public interface IGroup : IGroupable
    {
        event EventHandler SelectionChanged;

        event System.Collections.Specialized.NotifyCollectionChangedEventHandler ItemsChanged;

        string Name { get; }

        IList<IGroupable> Items { get; }

        bool IsSelected { get; set; }
    }

    /// <summary>
    /// Represents an item that can be inside a container shape.
    /// </summary>
    public interface IContainerChild
    {
        IContainerShape ParentContainer { get; }
    }

    /// <summary>
    /// Represents a business item holding the items of a container.
    /// </summary>
    public interface IContainerItem
    {
        IEnumerable Items { get; }

        void AddItem(object item);

        void RemoveItem(object item);
    }

    /// <summary>
    /// Holds the switches of what may be done with the diagram or an item.
    /// </summary>
    public interface ISupportManipulation
    {
        bool AllowCopy { get; set; }

        bool AllowCut { get; set; }

        bool AllowDelete { get; set; }

        bool AllowPaste { get; set; }

        bool IsDraggingEnabled { get; set; }

        bool IsResizingEnabled { get; set; }

        bool IsRotationEnabled { get; set; }

        bool IsConnectorsManipulationEnabled { get; set; }

        bool IsManipulationAdornerVisible { get; set; }

        bool IsEditable { get; set; }
    }

    /// <summary>
    /// Represents an item of the diagram.
    /// </summary>
    public interface IDiagramItem : IGroupable, ISerializable, ISupportVirtualization, ICollapsible, ISupportManipulation, IContainerChild, IPropertyChanged
    {
        string Id { get; }

        string Name { get; set; }

        Point Position { get; set; }

        Rect Bounds { get; }

        int ZIndex { get; set; }

        bool IsSelected { get; set; }

        bool IsEnabled { get; set; }

        bool IsMouseOver { get; }

        bool IsInEditMode { get; set; }

        bool IsDynamic { get; set; }

        Visibility Visibility { get; set; }

        void Initialize(IGraphServiceLocator serviceLocator, IGraphInternal graph);
    }

    /// <summary>
    /// Represents a shape of the diagram.
    /// </summary>
    public interface IShape : IDiagramItem
    {
        double Width { get; set; }

        double Height { get; set; }

        double MinWidth { get; set; }

        double MinHeight { get; set; }

        double MaxWidth { get; set; }

        double MaxHeight { get; set; }

        double RotationAngle { get; set; }

        Rect ActualBounds { get; }

        ConnectorCollection Connectors { get; }

        IEnumerable<IConnection> IncomingLinks { get; }

        IEnumerable<IConnection> OutgoingLinks { get; }

        object Content { get; set; }

        bool IsConnectorsAdornerVisible { get; set; }
    }

    /// <summary>
    /// Represents a shape drawn from a geometry.
    /// </summary>
    public interface IGeometryShape : IShape
    {
        System.Windows.Media.Geometry Geometry { get; set; }
    }

    /// <summary>
    /// Represents a shape holding text.
    /// </summary>
    public interface ITextShape : IShape
    {
    }

    /// <summary>
    /// Represents an item that takes part in drag and drop.
    /// </summary>
    public interface IDragDropAware
    {
        bool IsDropPossible { get; }

        void OnDragEnter(DragItemsEventArgs args);

        void OnDragLeave(DragItemsEventArgs args);

        void OnDrop(DragItemsEventArgs args);
    }

    /// <summary>
    /// Represents a shape that holds other items.
    /// </summary>
    public interface IContainerShape : IShape, IDragDropAware
    {
        DiagramItemCollection Items { get; }

        IEnumerable ItemsSource { get; set; }

        IEnumerable<IDiagramItem> Children { get; }

        Rect ContentBounds { get; set; }

        Rect MinBounds { get; set; }

        void AddItem(object item, Point? position = null);

        void AddItems(IEnumerable<object> items);

        void RemoveItem(object item);

        void RemoveItems(IEnumerable<object> items);

        void OnContainerItemsDeserialized();

        void FitToChildren();
    }

    /// <summary>
    /// Represents a connector of a shape.
    /// </summary>
    public interface IConnector : ICloneable
    {
        string Name { get; set; }

        Point Offset { get; set; }

        IShape Shape { get; }

        Point AbsolutePosition { get; }

        bool IsActive { get; set; }
    }

    /// <summary>
    /// Represents a point by which a connection is manipulated.
    /// </summary>
    public interface IConnectionEditPoint
    {
        IConnection Connection { get; }

        ManipulationPointType Type { get; set; }

        Point Position { get; set; }

        bool IsManipulating { get; set; }

        Visibility Visibility { get; set; }

        void UpdateDisplayElement();
    }

    /// <summary>
    /// Represents a connection of the diagram.
    /// </summary>
    public interface IConnection : IDiagramItem
    {
        event EventHandler<ManipulationPointActivatedEventArgs<IConnectionEditPoint>> ManipulationPointActivated;

        IShape Source { get; set; }

        IShape Target { get; set; }

        Point StartPoint { get; set; }

        Point EndPoint { get; set; }

        string SourceConnectorPosition { get; set; }

        string TargetConnectorPosition { get; set; }

        IConnector SourceConnectorResult { get; }

        IConnector TargetConnectorResult { get; }

        ConnectionType ConnectionType { get; set; }

        IList<Point> ConnectionPoints { get; }

        System.Windows.Media.Geometry Geometry { get; }

        CapType SourceCapType { get; set; }

        CapType TargetCapType { get; set; }

        Size SourceCapSize { get; set; }

        Size TargetCapSize { get; set; }

        double BezierTension { get; set; }

        IList<IConnectionEditPoint> ManipulationPoints { get; }

        bool IsModified { get; set; }

        void Attach(IConnector source = null, IConnector target = null);

        void Update(bool isManipulating = false);

        void UpdateDeferredGeometry(Point startDifference, Point endDifference, Point[] points);

        CrossingsData GetCrossings();
    }

    /// <summary>
    /// Resolves the parts of the manipulation adorner.
    /// </summary>
    public interface IAdornerPartResolver
    {
        double GetResizeActivationRadius();

        Rect GetRotationElementBounds(bool isTransformed);

        Point GetRotationElementOffset(bool isTransformed);

        Point GetTopLeftResizeHandleOffset(bool isTransformed);

        Point GetTopRightResizeHandleOffset(bool isTransformed);

        Point GetBottomLeftResizeHandleOffset(bool isTransformed);

        Point GetBottomRightResizeHandleOffset(bool isTransformed);
    }
}
