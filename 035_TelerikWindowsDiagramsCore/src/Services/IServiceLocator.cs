namespace Telerik.Windows.Diagrams.Core
{
    using System;

    /// <summary>
    /// Represents a registry of services keyed by type.
    /// </summary>
    public interface IServiceLocator
    {
        /// <summary>
        /// Occurs when a service was registered.
        /// </summary>
        event EventHandler<ServiceRegisterEventArgs> ServiceRegistered;

        /// <summary>
        /// Registers the specified service.
        /// </summary>
        void Register<T>(T service);

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        T GetService<T>();
    }

    /// <summary>
    /// Gives typed access to the services of a diagram.
    /// </summary>
    public interface IGraphServiceLocator
    {
        IRoutingService RoutingService { get; }

        IDataTransferService DataTransferService { get; }

        ISnappingService SnappingService { get; }

        IDraggingService DraggingService { get; }

        IRotationService RotationService { get; }

        IResizingService ResizingService { get; }

        ISerializationService SerializationService { get; }

        ISelectionService<IDiagramItem> SelectionService { get; }

        IUndoRedoService UndoRedoService { get; }

        IHitTestService HitTestService { get; }

        ISegmentationService SegmentationService { get; }

        IManipulationPointService ManipulationPointService { get; }

        IGroupService GroupService { get; }

        IAdornerService AdornerService { get; }

        IVirtualizationService VirtualizationService { get; }

        IControllerService ControllerService { get; }

        IDrawingService DrawingService { get; }

        ILayoutService LayoutService { get; }

        IToolService ToolService { get; }
    }
}
