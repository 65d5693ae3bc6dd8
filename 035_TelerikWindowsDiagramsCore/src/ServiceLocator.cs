/*
 * Holds the diagram's services in a dictionary keyed by the type argument they were registered
 * under, and mirrors a fixed set of known service interfaces into typed fields exposed through
 * explicit IGraphServiceLocator properties. Register replaces any earlier entry, updates the
 * matching field and raises ServiceRegistered with the old and new instances, while GetService
 * reads only the dictionary. RegisterDefaultServices fills every known slot except data transfer.
 * The controller comes only from the constructor.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents an <see cref="IServiceLocator"/> implementation of servies used in the <see cref="Graph"/>.
    /// </summary>
	public class ServiceLocator : IServiceLocator, IGraphServiceLocator
    {
        /// <summary>
        /// Set once in the constructor and returned by ControllerService; it never enters the
        /// services dictionary, so GetService&lt;IControllerService&gt; returns null unless
        /// something registers one, which would not change this field.
        /// </summary>
        private readonly IControllerService controller;
        private readonly IGraphInternal graph;
        /// <summary>
        /// Keyed by the exact type argument of Register, not the service's runtime type: a service
        /// registered under its concrete class is not found by its interface.
        /// </summary>
        private readonly Dictionary<Type, object> services;
        /// <summary>
        /// Typed copies of dictionary entries for the known interfaces, written by
        /// SetServiceInternal; each stays null until a service is registered under exactly that
        /// interface type.
        /// </summary>
        private IManipulationPointService manipulationPointService;
        private IDrawingService drawingService;
        private ILayoutService layoutService;
        private ISegmentationService segmentationService;
        private IRoutingService routingService;
        private IVirtualizationService virtualizationService;
        private ISerializationService serializationService;
        private IAdornerService adornerService;
        private IHitTestService hitTestService;
        private ISelectionService<IDiagramItem> selectionService;
        private IUndoRedoService undoRedoService;
        private IRotationService rotationService;
        private IResizingService resizingService;
        private IDraggingService draggingService;
        private ISnappingService snappingService;
        private IGroupService groupService;
        private IDataTransferService dataTransferService;
        private IToolService toolService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceLocator"/> class.
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <param name="controller">The controller.</param>
		public ServiceLocator(IGraphInternal graph, IControllerService controller)
        {
            this.services = new Dictionary<Type, object>();
            this.controller = controller;
            this.graph = graph;
        }

        /// <summary>
        /// Occurs when a service was registered.
        /// </summary>
        public event EventHandler<ServiceRegisterEventArgs> ServiceRegistered;

        #region IGraphServiceLocator Implementation

        /// <summary>
        /// The explicit properties read only the typed fields, so each reflects the latest
        /// registration under its matching interface type.
        /// </summary>
        IRoutingService IGraphServiceLocator.RoutingService 
        {
            get { return this.routingService; }
        }

        IDataTransferService IGraphServiceLocator.DataTransferService
        {
            // Stays null after RegisterDefaultServices, which registers no data transfer service.
            get { return this.dataTransferService; }
        }

        ISnappingService IGraphServiceLocator.SnappingService
        {
            get { return this.snappingService; }
        }

        IDraggingService IGraphServiceLocator.DraggingService
        {
            get { return this.draggingService; }
        }

        IRotationService IGraphServiceLocator.RotationService
        {
            get { return this.rotationService; }
        }

        IResizingService IGraphServiceLocator.ResizingService
        {
            get { return this.resizingService; }
        }

        ISerializationService IGraphServiceLocator.SerializationService
        {
            get { return this.serializationService; }
        }

        ISelectionService<IDiagramItem> IGraphServiceLocator.SelectionService
        {
            get { return this.selectionService; }
        }

        IUndoRedoService IGraphServiceLocator.UndoRedoService
        {
            get { return this.undoRedoService; }
        }

        IHitTestService IGraphServiceLocator.HitTestService
        {
            get { return this.hitTestService; }
        }

        ISegmentationService IGraphServiceLocator.SegmentationService
        {            
            get { return this.segmentationService; }
        }

        IManipulationPointService IGraphServiceLocator.ManipulationPointService
        {
            get { return this.manipulationPointService; }
        }

        IGroupService IGraphServiceLocator.GroupService
        {
            get { return this.groupService; }
        }

        IAdornerService IGraphServiceLocator.AdornerService
        {
            get { return this.adornerService; }
        }

        IVirtualizationService IGraphServiceLocator.VirtualizationService
        {
            get { return this.virtualizationService; }
        }

        IControllerService IGraphServiceLocator.ControllerService
        {
            // Returns the constructor argument, not anything registered through Register.
            get { return this.controller; }
        }

        IDrawingService IGraphServiceLocator.DrawingService
        {
            get { return this.drawingService; }
        }

        ILayoutService IGraphServiceLocator.LayoutService
        {
            get { return this.layoutService; }
        }

        IToolService IGraphServiceLocator.ToolService
        {
            get { return this.toolService; }
        }

        #endregion

        /// <summary>
        /// Registers the default services.
        /// </summary>
		public void RegisterDefaultServices()
        {
            // Each Register call raises ServiceRegistered, so current subscribers hear once per
            // default service; calling this again replaces every default with a new instance and
            // reports the previous one as the old service.
            this.Register<IGroupService>(new GroupService());
            this.Register<ISnappingService>(new SnappingService(this.graph));
            this.Register<ISelectionService<IDiagramItem>>(new SelectionService());
            this.Register<IUndoRedoService>(new UndoRedoService());
            this.Register<IDraggingService>(new DraggingService(this.graph));
            this.Register<IRotationService>(new RotationService(this.graph));
            this.Register<IDrawingService>(new DrawingService(this.graph));
            this.Register<ISerializationService>(new SerializationService(this.graph));
            this.Register<IHitTestService>(new HitTestService(this.graph));
            this.Register<IRoutingService>(new RoutingService(this.graph));
            this.Register<IResizingService>(new ResizingService(this.graph));
            this.Register<IManipulationPointService>(new ManipulationPointService(this.graph));
            this.Register<IAdornerService>(new AdornerService(this.graph));
            this.Register<IVirtualizationService>(new VirtualizationService(this.graph));
            this.Register<ISegmentationService>(new SegmentationService(this.graph));
            this.Register<ILayoutService>(new LayoutService(this.graph));
            // Created last and given this locator, after every other default service is already
            // registered.
            this.Register<IToolService>(new ToolService(this.graph, this));
        }

        /// <summary>
        /// Registers the specified service.
        /// </summary>
        /// <typeparam name="T">The type of the service</typeparam>
        /// <param name="service">The service</param>
		public void Register<T>(T service)
        {
            // Stays null when nothing was registered under T before, and that null is what
            // ServiceRegistered reports as the old service.
            object oldService = null;
            if (this.services.ContainsKey(typeof(T)))
            {
                oldService = this.services[typeof(T)];
            }

            // Indexer assignment adds or overwrites, so registering the same type again replaces
            // the entry instead of throwing.
            this.services[typeof(T)] = service;
            // Keeps the typed field used by the IGraphServiceLocator properties in step; types not
            // listed there are kept only in the dictionary.
            this.SetServiceInternal(typeof(T), service);
            // Raised after both stores, so handlers already see the new service through GetService
            // and the properties.
            this.RaiseServiceRegistered(oldService, service);
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        /// <typeparam name="T">The type of the service</typeparam>
        /// <returns>The service</returns>
		public T GetService<T>()
        {
            Type type = typeof(T);
            // Yields null for reference types, or the default value for value types, when T was
            // never registered.
            T result = default(T);
            if (this.services.ContainsKey(type))
            {
                // The cast matches for entries written by Register<T>, since the value was stored
                // under that same T.
                result = (T)this.services[type];
            }

            return result;
        }

        private void SetServiceInternal(Type type, object service)
        {
            // Compares exact types, so only the interface types listed here update a field; the
            // as-casts store null when a null service is registered.
            if (type == typeof(IRotationService))
            {
                this.rotationService = service as IRotationService;
                return;
            }

            if (type == typeof(IResizingService))
            {
                this.resizingService = service as IResizingService;
                return;
            }

            if (type == typeof(IDraggingService))
            {
                this.draggingService = service as IDraggingService;
                return;
            }

            if (type == typeof(ISnappingService))
            {
                this.snappingService = service as ISnappingService;
                return;
            }

            if (type == typeof(IDataTransferService))
            {
                this.dataTransferService = service as IDataTransferService;
                return;
            }

            if (type == typeof(IGroupService))
            {
                this.groupService = service as IGroupService;
                return;
            }

            if (type == typeof(IUndoRedoService))
            {
                this.undoRedoService = service as IUndoRedoService;
                return;
            }

            if (type == typeof(ISelectionService<IDiagramItem>))
            {
                this.selectionService = service as ISelectionService<IDiagramItem>;
                return;
            }

            if (type == typeof(IManipulationPointService))
            {
                this.manipulationPointService = service as IManipulationPointService;
                return;
            }

            if (type == typeof(IHitTestService))
            {
                this.hitTestService = service as IHitTestService;
                return;
            }

            if (type == typeof(IAdornerService))
            {
                this.adornerService = service as IAdornerService;
                return;
            }

            if (type == typeof(ISerializationService))
            {
                this.serializationService = service as ISerializationService;
                return;
            }

            if (type == typeof(IVirtualizationService))
            {
                this.virtualizationService = service as IVirtualizationService;
                return;
            }

            if (type == typeof(IRoutingService))
            {
                this.routingService = service as IRoutingService;
                return;
            }

            if (type == typeof(ISegmentationService))
            {
                this.segmentationService = service as ISegmentationService;
                return;
            }

            if (type == typeof(IDrawingService))
            {
                this.drawingService = service as IDrawingService;
                return;
            }

            if (type == typeof(ILayoutService))
            {
                this.layoutService = service as ILayoutService;
                return;
            }

            if (type == typeof(IToolService))
            {
                this.toolService = service as IToolService;
                return;
            }
        }

        /// <summary>
        /// Receives the replaced and the new instance; nothing is raised when there are no
        /// subscribers.
        /// </summary>
        private void RaiseServiceRegistered(object oldService, object newService)
        {
            if (this.ServiceRegistered != null)
            {
                this.ServiceRegistered(this, new ServiceRegisterEventArgs(oldService, newService));
            }
        }
    }
}
