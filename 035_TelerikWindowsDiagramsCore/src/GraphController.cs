/*
 * Manages a diagram's shapes and connections and relays user input and service events into diagram
 * events. With no graph source bound, containers are added to and removed from the graph's Items
 * collection directly. With an observable graph source, every change goes through model nodes and
 * links in the source, and the container generator keeps each model paired with its container.
 * Most edits are wrapped in UndoableDelegateCommand or CompositeCommand objects and run by the
 * undo/redo service. The constructor hooks the events of each service as the ServiceLocator
 * registers it. The flags itemsInternallyChanging and isItemsChangingRaised are shared across
 * methods to stop the controller reacting to its own collection changes and to stop duplicate
 * ItemsChanging notices.
 */
namespace Telerik.Windows.Diagrams.Core {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Represents the controller for a diagram.
    /// </summary>
    public sealed class GraphController : IControllerService, ISerializable
    {
        /// <summary>
        /// Maps in both directions between model items and their diagram containers
        /// (ItemFromContainer, ContainerFromItem, MapItemToContainer). Every add and remove path
        /// depends on this mapping being current.
        /// </summary>
        private readonly IContainerGeneratorInternal containerGenerator;
        /// <summary>
        /// True only while the controller itself is writing to graph.Items or loading a graph
        /// source. While it is set, AddItem returns at once and RemoveItem skips tearing down the
        /// container, so collection changes that echo back through OnItemsChanged are not handled a
        /// second time.
        /// </summary>
        private bool itemsInternallyChanging;
        private readonly IGraphInternal graph;
        private readonly ServiceLocator serviceLocator;
        /// <summary>
        /// Latch for RaiseItemsChangingEvent. Once it is set, further ItemsChanging notices are
        /// swallowed until RemoveDiagramItemInternal or Clear(true) resets it.
        /// </summary>
        private bool isItemsChangingRaised; 
        /// <summary>
        /// Multiplier for the paste offset when pasting into the same diagram. Copy sets it to 1
        /// and CutItems sets it to 0. The paste command increments it on execute and decrements it
        /// on undo. Example with SnapX 20 after a Copy: the first paste shifts items by 20, the
        /// second by 40.
        /// </summary>
        private int consequitivePasteCount = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphController"/> class.
        /// </summary>
        /// <param name="graph">The diagram instance.</param>
        /// <param name="containerGenerator">The container generator.</param>
        public GraphController(IGraphInternal graph, IContainerGeneratorInternal containerGenerator)
        {
            this.containerGenerator = containerGenerator;
            this.graph = graph;
            // The locator receives both the graph and this controller, so services can reach
            // either one.
            this.serviceLocator = new ServiceLocator(this.graph, this);
            // The handler is subscribed before RegisterDefaultServices so the default services
            // also pass through it and get their events hooked. Reversing these two lines would
            // leave the default services unobserved.
            this.ServiceLocator.ServiceRegistered += this.OnServiceLocatorServiceRegistered;
            this.ServiceLocator.RegisterDefaultServices();
        }

        /// <summary>
        /// Gets instance of <see cref="ServiceLocator" /> class.
        /// </summary>
        public ServiceLocator ServiceLocator
        {
            get { return this.serviceLocator; }
        }

        /// <summary>
        /// The same locator instance, exposed through IGraphServiceLocator for typed access to
        /// individual services.
        /// </summary>
        private IGraphServiceLocator Services
        {
            get { return this.serviceLocator; }
        }

        private bool IsServiceManipulating
        {
            // True while a rotation, drag, resize or connection-point manipulation is in progress.
            // Handlers check it to defer segmentation remapping and adorner refreshes until the
            // interaction completes.
            get { return this.Services.RotationService.IsRotating || this.Services.DraggingService.IsDragging || this.Services.ResizingService.IsResizing || this.Services.ManipulationPointService.IsManipulating; }
        }

        private IToolService ToolService
        {
            get
            {
                return this.Services.ToolService;
            }
        }

        #region IControllerService Members

        /// <summary>
        /// Builds a connection container but does not add it to the graph; adding happens through
        /// CompleteConnectionCreation. With no source, the generator builds the container from the
        /// two shapes. With an observable source, a link model is created in the source and a
        /// container is generated for it. With a bound source that is not observable, no case
        /// matches and null is returned.
        /// </summary>
        IConnection IControllerService.CreateConnection(IShape source, IShape target)
        {
            IConnection connection = null;

            if (this.graph.GraphSource == null)
            {
                connection = this.containerGenerator.GenerateConnectionContainer(source, target) as IConnection;
            }
            else if (this.ObservableGraphSource != null)
            {
                ILink link = this.CreateConnectionInGraphSource(source, target);
                connection = this.containerGenerator.GenerateContainer(link) as IConnection;
            }

            if (connection != null)
            {
                // Events are hooked even before the connection is part of the graph, so property
                // changes during interactive creation already reach OnConnectionPropertyChanged.
                this.AttachConnectionEvents(connection);
            }

            return connection;
        }

        ICommand IControllerService.BeginConnectionCreation(IConnection connection)
        {
            // The same event-args instance is captured by both delegates, so execute publishes
            // ConnectionAdding and undo publishes ConnectionRemoved for the same connection.
            GenericEventArgs<IConnection> eventArgs = new GenericEventArgs<IConnection>(connection);
            return new UndoableDelegateCommand(
                "Add Connection",
                o => this.graph.PublishDiagramEvent(DiagramEvent.ConnectionAdding, eventArgs),
                o => this.graph.PublishDiagramEvent(DiagramEvent.ConnectionRemoved, eventArgs));
        }

        ICommand IControllerService.CompleteConnectionCreation(IConnection connection)
        {
            // Returns null when the bound graph source is not observable, because
            // CreateUndoableAddCommand has no case for that mode.
            return this.CreateUndoableAddCommand(connection);
        }

        IConnection IControllerService.CreateConnection(Point startPoint, Point endPoint)
        {
            // Goes through the interface-typed shape overload with no endpoints. In observable
            // mode this creates a link whose source and target items come from null shapes. The
            // free endpoints are then set from the two points.
            IConnection connection = ((IControllerService)this).CreateConnection(null, null);

            if (connection != null)
            {
                connection.StartPoint = startPoint;
                connection.EndPoint = endPoint;
            }

            return connection;
        }

        ITextShape IControllerService.CreateTextShape()
        {
            // The text-shape container is generated first in every mode. Only the mapping step
            // differs, and the shape is not added to the graph here.
            ITextShape shape = this.containerGenerator.GenerateTextShapeContainer() as ITextShape;

            if (this.graph.GraphSource == null)
            {
                // With no source, the generated shape is passed back through GenerateContainer,
                // and the result, cast to ITextShape, replaces it.
                shape = this.containerGenerator.GenerateContainer(shape) as ITextShape;
            }
            else if (this.ObservableGraphSource != null)
            {
                // With an observable source, a node model is created from the shape and mapped to
                // it, so later add commands find the existing model instead of creating another
                // one.
                object item = this.CreateShapeInGraphSource(shape);
                this.containerGenerator.MapItemToContainer(item, shape);
            }

            return shape;
        }

        /// <summary>
        /// Creates a shape and returns, through the ref parameter, a composite "Add Shape" command
        /// that the caller must execute to actually add it. With no source a geometry-shape
        /// container is generated. With an observable source the generic shape container is cast to
        /// IGeometryShape.
        /// </summary>
        IGeometryShape IControllerService.CreateGeometryShape(ref ICommand command)
        {
            CompositeCommand compositeCommand = new CompositeCommand("Add Shape", null, null, null);
            IGeometryShape shape = null;
            if (this.graph.GraphSource == null)
            {
                shape = this.containerGenerator.GenerateGeometryShapeContainer() as IGeometryShape;
            }

            if (this.ObservableGraphSource != null)
            {
                shape = this.containerGenerator.GenerateShapeContainer() as IGeometryShape;
            }

            compositeCommand.AddCommand(this.CreateUndoableAddCommand(shape));
            command = compositeCommand;

            return shape;
        }

        ICommand IControllerService.BeginShapeCreation(IShape shape)
        {
            // Mirrors BeginConnectionCreation: ShapeAdding is published on execute and
            // ShapeRemoved on undo, sharing one args instance.
            GenericEventArgs<IShape> eventArgs = new GenericEventArgs<IShape>(shape);
            return new UndoableDelegateCommand(
                "Add Shape",
                o => this.graph.PublishDiagramEvent(DiagramEvent.ShapeAdding, eventArgs),
                o => this.graph.PublishDiagramEvent(DiagramEvent.ShapeRemoved, eventArgs));
        }

        ICommand IControllerService.CompleteShapeCreation(IShape shape)
        {
            return this.CreateUndoableAddCommand(shape);
        }        
        #endregion

        /// <summary>
        /// Null both when no source is bound and when the bound source does not implement
        /// IObservableGraphSource. Code throughout uses GraphSource == null versus this property to
        /// tell apart the three modes: unbound, observable, and other bound source.
        /// </summary>
        IObservableGraphSource ObservableGraphSource
        {
            get { return this.graph.GraphSource as IObservableGraphSource; }
        }

        /// <summary>
        /// Called when the items collection contained in the graph is changed.
        /// </summary>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        public void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // The group service sees the raw change first, before any container is added or
            // removed.
            this.Services.GroupService.DiagramItemsChanged(e);
            
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each new model gets a container generated and added without an undo entry.
                    // AddItem returns immediately when the change was made by the controller
                    // itself.
                    e.NewItems.OfType<object>().ToList().ForEach(i => this.AddItem(i));                    
                    break;
                case NotifyCollectionChangedAction.Remove:
                    e.OldItems.OfType<object>().ToList().ForEach(i => this.RemoveItem(i));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // New items are added before old ones are removed.
                    e.NewItems.OfType<object>().ToList().ForEach(i => this.AddItem(i));
                    e.OldItems.OfType<object>().ToList().ForEach(i => this.RemoveItem(i));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset tears down all containers through Clear(true), which does not clear
                    // Items a second time.
                    this.Clear(true);                    
                    break;
            }

            // Virtualization is notified last, after containers have been created or removed.
            this.Services.VirtualizationService.NotifyItemsChanged(e);
        }

        /// <summary>
        /// Called when the graph source is changed.
        /// </summary>
        /// <param name="source">The new graph source.</param>
        public void OnGraphSourceChanged(IGraphSource source)
        {
            // Items are cleared even when the new source is null, which leaves the diagram empty.
            this.graph.Items.Clear();

            if (source == null)
            {
                return;
            }
            
            // Nodes and links are combined into one list with Union, which also drops duplicates
            // by equality before containers are generated in a single call.
            List<object> sourceItems = source.Items.OfType<object>().Union(source.Links).ToList();
            IEnumerable items = this.containerGenerator.GenerateContainers(sourceItems);

            // Both flags are raised so the adds below are treated as internal. AddItem ignores the
            // Items changes they cause, and the graph knows the change is not user driven.
            this.itemsInternallyChanging = true;
            this.graph.IsInternalItemsChange = true;
            try
            {
                IEnumerable<IShape> shapes = items.OfType<IShape>();

                // Shapes are added before connections, and none of these adds is undoable, so
                // loading a source puts nothing on the undo stack.
                foreach (IShape shape in shapes)
                {
                    this.AddShape(shape, false);
                }

                IEnumerable<IConnection> connections = items.OfType<IConnection>();
                foreach (IConnection connection in connections)
                {
                    this.AddConnection(connection, false);
                }
            }
            finally
            {
                // The finally block clears both flags even if adding a container throws, so later
                // item changes are processed normally.
                this.itemsInternallyChanging = false;
                this.graph.IsInternalItemsChange = false;
            }
        }

        /// <summary>
        /// Adds a connection to the collection of connections.
        /// </summary>
        /// <param name="connection">The connection to be added.</param>
        /// <param name="isUndoable">Whether the connection addition is undoable.</param>
        public void AddConnection(IConnection connection, bool isUndoable = true)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // With the default isUndoable true, the add runs as a command on the undo/redo
            // service. Otherwise AddConnectionInternal changes the graph at once.
            if (isUndoable)
            {
                this.ExecuteUndoableCommand(this.CreateUndoableAddCommand(connection));
            }
            else
            {
                this.AddConnectionInternal(connection);
            }
        }

        /// <summary>
        /// Adds a shape to the collection of shapes.
        /// </summary>
        /// <param name="shape">The shape to be added.</param>
        /// <param name="isUndoable">Whether the shape addition is undoable.</param>
        public void AddShape(IShape shape, bool isUndoable = true)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }

            // Same split as AddConnection: a command through the undo service, or an immediate
            // internal add with no undo entry.
            if (isUndoable)
            {
                this.ExecuteUndoableCommand(this.CreateUndoableAddCommand(shape));
            }
            else
            {
                this.AddShapeInternal(shape);
            }
        }

        /// <summary>
        /// Adds the shape,  based on the object item provided.
        /// </summary>
        /// <param name="item">the plain object.</param>
        /// <param name="isUndoable">Whether the operation is undoable.</param>
        /// <returns>Returns the shape corresponding to the provided item.</returns>
        public IShape AddShape(object item, bool isUndoable = true)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // AddItem generates the container and adds it. The container is then looked up again,
            // so the result is null if the item produced a connection rather than a shape, or if
            // AddItem returned early because an internal change was under way.
            this.AddItem(item, isUndoable);
            return this.GetContainerFromItem(item) as IShape;
        }

        /// <summary>
        /// Removes a connection from the collection of connections.
        /// </summary>
        /// <param name="connection">The connection to be removed.</param>
        /// <param name="isUndoable">Whether the connection removal is undoable.</param>
        public void RemoveConnection(IConnection connection, bool isUndoable = false)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // Unlike AddConnection, removal defaults to non-undoable. The undoable branch builds a
            // composite that announces the removal and then removes the connection.
            if (isUndoable)
            {
                this.ExecuteUndoableCommand(this.CreateUndoableRemoveCommand(connection));
            }
            else
            {
                this.RemoveConnectionInternal(connection);
            }
        }

        /// <summary>
        /// Removes a shape from the collection of shapes.
        /// </summary>
        /// <param name="shape">The shape to be removed.</param>
        /// <param name="isUndoable">Whether the shape removal is undoable.</param>
        public void RemoveShape(IShape shape, bool isUndoable = false)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }

            // The undoable composite handles container children, parent container membership and
            // link endpoints itself, so the method returns here and skips the immediate cleanup
            // below.
            if (isUndoable)
            {
                this.ExecuteUndoableCommand(this.CreateUndoableRemoveCommand(shape));
                return;
            }
            else
            {
                IContainerShape container = shape as IContainerShape;
                if (container != null)
                {
                    {
                        // Container children are copied to a list before RemoveItems so the
                        // container's own collection is not enumerated while it changes. They are
                        // released before the container shape itself is removed.
                        List<object> containerItems = container.Items.ToList();
                        container.RemoveItems(containerItems);
                    }
                }

                this.RemoveShapeInternal(shape);
            }

            // Detach all connections.
            foreach (IConnection outgoingConnection in shape.OutgoingLinks.ToList())
            {
                outgoingConnection.Source = null;
            }

            foreach (IConnection incomingConnection in shape.IncomingLinks.ToList())
            {
                incomingConnection.Target = null;
            }

            IContainerShape parentContainer = shape.ParentContainer;
            if (parentContainer != null)
            {
                // If the removed shape was inside a container, it is also taken out of that
                // container's items.
                parentContainer.RemoveItem(shape);
            }
        }

        /// <summary>
        /// Creates a link in the graph source.
        /// </summary>
        /// <param name="source">The source link shape.</param>
        /// <param name="target">The target link shape.</param>
        /// <returns>The link created.</returns>
        public ILink CreateConnectionInGraphSource(IShape source, IShape target)
        {
            // Shapes are translated to their model items before the link is created, because the
            // source works with models, not containers. The link is created but not yet added to
            // the source; callers add it through AddLink.
            object sourceItem = this.containerGenerator.ItemFromContainer(source);
            object targetItem = this.containerGenerator.ItemFromContainer(target);

            ILink link = this.ObservableGraphSource.CreateLink(sourceItem, targetItem);

            return link;
        }
        /// <summary>
        /// creates a shape based on the shape provided.
        /// </summary>
        /// <param name="shape">the shape to be used.</param>
        /// <returns>the shape created.</returns>
        public object CreateShapeInGraphSource(IShape shape)
        {
            // The node is created from the shape but not added; callers pair it with the container
            // and add it through AddNode.
            return this.ObservableGraphSource.CreateNode(shape);
        }

        /// <summary>
        /// Creates a connection using the provided shapes as terminators. 
        /// </summary>
        /// <param name="source">The source of the connection.</param>
        /// <param name="target">The target of the connection.</param>
        /// <param name="isUndoable">Whether the connection creation is undoable.</param>
        /// <returns>The newly created connection.</returns>
        public IConnection CreateConnection(IShape source, IShape target, bool isUndoable)
        {
            // Rejects only the case where both ends are null. A connection with one free end is
            // allowed.
            if (source == null && target == null)
            {
                throw new ArgumentException(Telerik.Windows.Diagrams.Core.Properties.ExceptionResources.SourceAndTargetNull, "source");
            }

            IConnection connection = null;
            if (this.graph.GraphSource == null)
            {
                connection = this.containerGenerator.GenerateConnectionContainer(source, target) as IConnection;
                // With no source, the container is generated from the shapes and added, honouring
                // isUndoable.
                this.AddConnection(connection, isUndoable);
            }
            else if (this.ObservableGraphSource != null)
            {
                ILink link = this.CreateConnectionInGraphSource(source, target);

                // With an observable source, the add always goes on the undo stack, whatever
                // isUndoable says. The container is looked up only after AddLink, so it is
                // whatever the generator produced in response to the link being added. With a
                // bound source that is not observable, null is returned.
                this.ExecuteUndoableCommand(new UndoableDelegateCommand("Add Connection", c => this.ObservableGraphSource.AddLink(link), c => this.ObservableGraphSource.RemoveLink(link)));
                connection = this.containerGenerator.ContainerFromItem(link) as IConnection;
            }

            return connection;
        }

        /// <summary>
        /// Builds an undo pair for container membership: execute adds the item at the optional
        /// position, and undo removes it. MergeItems uses it to place pasted shapes into a selected
        /// container.
        /// </summary>
        private static ICommand CreateUndoableAddCommand(IContainerShape container, object item, Point? position = null)
        {
            UndoableDelegateCommand command = null;
            command = new UndoableDelegateCommand(
                "Container Add",
                x => container.AddItem(item, position),
                x => container.RemoveItem(item));
            return command;
        }

        /// <summary>
        /// Builds, but does not run, the add command for a connection. With no source, execute adds
        /// the container directly, and undo calls RemoveConnection with its non-undoable default.
        /// In observable mode, the existing link for the connection is reused; if there is none, a
        /// link is created from the endpoints' models and mapped to this connection. Returns null
        /// for a bound source that is not observable.
        /// </summary>
        private ICommand CreateUndoableAddCommand(IConnection connection)
        {
            UndoableDelegateCommand command = null;
            if (this.graph.GraphSource == null)
            {
                command = new UndoableDelegateCommand("Add Connection", c => this.AddConnectionInternal(connection), c => this.RemoveConnection(connection));
            }
            else if (this.ObservableGraphSource != null)
            {
                ILink link = this.containerGenerator.ItemFromContainer(connection) as ILink;
                if (link == null)
                {
                    link = this.CreateConnectionInGraphSource(connection.Source, connection.Target);
                    if (connection == null)
                    {
                        connection = this.containerGenerator.GenerateContainer(link) as IConnection;
                    }

                    this.containerGenerator.MapItemToContainer(link, connection);
                }

                command = new UndoableDelegateCommand(
                    "Add Connection",
                    c =>
                        {
                            // The link is re-paired with this same connection each time the
                            // command runs, just before AddLink. This lets a redo after undo reuse
                            // the original container instead of a fresh one.
                            this.containerGenerator.MapItemToRecycledContainer(link, connection);
                            this.ObservableGraphSource.AddLink(link);
                        },
                    c => this.ObservableGraphSource.RemoveLink(link));
            }

            return command;
        }

        /// <summary>
        /// Shape counterpart of the connection add command. It reuses the shape's existing model or
        /// creates and maps a new node, and the execute step re-pairs the node with this shape
        /// before AddNode, so redo keeps the same container.
        /// </summary>
        private ICommand CreateUndoableAddCommand(IShape shape)
        {
            UndoableDelegateCommand command = null;
            if (this.graph.GraphSource == null)
            {
                command = new UndoableDelegateCommand("Add Shape", c => this.AddShapeInternal(shape), c => this.RemoveShape(shape));
            }
            else if (this.ObservableGraphSource != null)
            {
                object item = this.containerGenerator.ItemFromContainer(shape);
                if (item == null)
                {
                    item = this.CreateShapeInGraphSource(shape);

                    this.containerGenerator.MapItemToContainer(item, shape);
                }

                command = new UndoableDelegateCommand(
                    "Add Shape",
                    c =>
                        {
                            this.containerGenerator.MapItemToRecycledContainer(item, shape);
                            this.ObservableGraphSource.AddNode(item);
                        },
                    c => this.ObservableGraphSource.RemoveNode(item));
            }

            return command;
        }

        /// <summary>
        /// Builds the composite that removes a shape undoably. The parts are added in this order:
        /// the ItemsChanging notice, releasing children if the shape is a container, leaving its
        /// parent container, clearing link endpoints, and finally the removal itself. Returns null
        /// when a bound source is not observable.
        /// </summary>
        private ICommand CreateUndoableRemoveCommand(IShape shape)
        {
            if (this.graph.GraphSource != null && this.ObservableGraphSource == null)
            {
                return null;
            }

            CompositeCommand compositeCommand = new CompositeCommand("Remove Shapes", null, null, null);
            ICommand removeCommand = null;
            ICommand itemsChangingCommand = null;

            #region shape removal command
            if (this.graph.GraphSource == null)
            {
                // With no source, the shape container is removed and re-added directly. The
                // ItemsChanging command has no undo delegate, so undo raises nothing.
                removeCommand = new UndoableDelegateCommand("Remove Shape", c => this.RemoveShapeInternal(shape), c => this.AddShapeInternal(shape));
                itemsChangingCommand = new UndoableDelegateCommand(
                    "ItemsChanging",
                    c => this.RaiseItemsChangingEvent(NotifyCollectionChangedAction.Remove, null, new List<object> { shape }));
            }
            else if (this.ObservableGraphSource != null)
            {
                object node = this.containerGenerator.ItemFromContainer(shape);

                // In observable mode, removal works on the node model. Undo re-pairs the node with
                // this shape before AddNode, so the same container returns.
                removeCommand = new UndoableDelegateCommand("Remove Shape", c => this.ObservableGraphSource.RemoveNode(node), c => { this.containerGenerator.MapItemToRecycledContainer(node, shape); this.ObservableGraphSource.AddNode(node); });
                itemsChangingCommand = new UndoableDelegateCommand("ItemsChanging", c => this.RaiseItemsChangingEvent(NotifyCollectionChangedAction.Remove, null, new List<object> { node }));
            }

            compositeCommand.AddCommand(itemsChangingCommand);

            // For containers
            IContainerShape container = shape as IContainerShape;
            if (container != null)
            {
                // The children are copied when the command is built. Undo re-adds only those that
                // are not already back in the container, so a child restored by some other step is
                // not added twice.
                List<object> items = container.Items.ToList();
                Action<object> remove = o => container.RemoveItems(items);
                Action<object> undo = o => container.AddItems(items.Except(container.Items));

                compositeCommand.AddCommand(new UndoableDelegateCommand("Remove Item From Container", remove, undo));
            }

            // For memebers of containers
            IContainerShape parentContainer = shape.ParentContainer;
            if (parentContainer != null)
            {
                object item = this.containerGenerator.ItemFromContainer(shape);

                Action<object> remove = o => parentContainer.RemoveItem(item);
                // Undo re-adds the shape's item to its former parent container only if it is
                // missing, which avoids a duplicate entry.
                Action<object> undo = o => { if (!parentContainer.Items.Contains(item)) parentContainer.AddItem(item); };

                compositeCommand.AddCommand(new UndoableDelegateCommand("Remove Item From Container", remove, undo));
            }
            #endregion

            // Each attached link gets a command that clears its source or target while keeping its
            // current start or end point, so the link stays where it was drawn. The link lists are
            // copied when the commands are built, just below.
            var outgoingLinks = from c in shape.OutgoingLinks.ToList() select new ChangeSourceCommand(c, null, c.StartPoint);
            var incomingLinks = from c in shape.IncomingLinks.ToList() select new ChangeTargetCommand(c, null, c.EndPoint);

            foreach (var item in outgoingLinks)
            {
                compositeCommand.AddCommand(item);
            }

            foreach (var item in incomingLinks)
            {
                compositeCommand.AddCommand(item);
            }

            compositeCommand.AddCommand(removeCommand);

            return compositeCommand;
        }
       
        /// <summary>
        /// Connection counterpart of the shape removal composite: the ItemsChanging notice comes
        /// first and the removal comes last. In observable mode the removal works on the link
        /// model, and undo re-pairs the link with this connection before AddLink.
        /// </summary>
        private ICommand CreateUndoableRemoveCommand(IConnection connection)
        {
            CompositeCommand compositeCommand = new CompositeCommand("Remove Connections", null, null, null);
            ICommand removeCommand = null;
            ICommand itemsChangingCommand = null;
            if (this.graph.GraphSource == null)
            {
                removeCommand = new UndoableDelegateCommand("Remove Connection", c => this.RemoveConnectionInternal(connection), c => this.AddConnectionInternal(connection));
                itemsChangingCommand = new UndoableDelegateCommand(
                    "ItemsChanging", 
                    c => this.RaiseItemsChangingEvent(NotifyCollectionChangedAction.Remove, null, new List<object> { connection }));
            }
            else if (this.ObservableGraphSource != null)
            {
                ILink link = this.containerGenerator.ItemFromContainer(connection) as ILink;
                
                removeCommand = new UndoableDelegateCommand("Remove Connection", c => this.ObservableGraphSource.RemoveLink(link), c => { this.containerGenerator.MapItemToRecycledContainer(link, connection); this.ObservableGraphSource.AddLink(link); });
                itemsChangingCommand = new UndoableDelegateCommand("ItemsChanging", c => this.RaiseItemsChangingEvent(NotifyCollectionChangedAction.Remove, null, new List<object> { link }));
            }

            compositeCommand.AddCommand(itemsChangingCommand);

            // has to be last
            compositeCommand.AddCommand(removeCommand);

            return compositeCommand;
        }

        /// <summary>
        /// Handles a model added to Items from outside the controller. A container is generated and
        /// added as a shape or a connection according to its type. A container of any other type is
        /// ignored.
        /// </summary>
        private void AddItem(object model, bool isUndoable = false)
        {
           
            // Get the corresponding container
            if (this.itemsInternallyChanging)
            {
                return;
            }

            object container = this.containerGenerator.GenerateContainer(model);
            IShape shape = container as IShape;
            if (shape != null)
            {
                this.AddShape(shape, isUndoable);
            }

            IConnection connection = container as IConnection;
            if (connection != null)
            {
                this.AddConnection(connection, isUndoable);
            }
        }

        private void RemoveItem(object model, bool isUndoable = false)
        {
            // The removal is announced before anything is torn down. Because of the latch, this is
            // swallowed if a removal command has already raised the notice.
            this.RaiseItemsChangingEvent(NotifyCollectionChangedAction.Remove, null, new List<object>{model});

            // Get the corresponding container if any
            IDiagramItem container = this.containerGenerator.ContainerFromItem(model) as IDiagramItem;

            // When the controller itself removed the item from Items, the container has already
            // been handled, so only the generator mapping below is dropped.
            if (!this.itemsInternallyChanging)
            {
                // If shape
                IShape shape = container as IShape;
                if (shape != null)
                {
                    this.RemoveShape(shape, isUndoable);
                }

                // If connection
                IConnection connection = container as IConnection;
                if (connection != null)
                {
                    this.RemoveConnection(connection, isUndoable);
                }
            }

            // The generator forgets the model in every case, so a later ContainerFromItem for it
            // no longer finds the old container.
            this.containerGenerator.RemoveItem(model);
        }

        /// <summary>
        /// Adds a shape to the collection of shapes. The collection will be modified regardless of the initial state of the diagram.
        /// </summary>
        /// <param name="shape">The shape to be added.</param>
        private void AddShapeInternal(IShape shape)
        {
            // Detaching before attaching leaves exactly one subscription even when the same shape
            // is re-added during undo/redo cycles. Without the detach, handlers would fire once
            // more for each re-add.
            this.DetachShapeEvents(shape);
            this.AttachShapeEvents(shape);

            this.AddDiagramItemInternal(shape);

            // Segmentation is updated before ShapeAdded is published, so listeners see the shape
            // already indexed.
            this.Services.SegmentationService.MapShape(shape);
            this.graph.PublishDiagramEvent(DiagramEvent.ShapeAdded, new GenericEventArgs<IShape>(shape));
        }

        /// <summary>
        /// Adds a connection to the collection of connections. The collection will be modified regardless of the initial state of the diagram.
        /// </summary>
        /// <param name="connection">The connection to be added.</param>
        private void AddConnectionInternal(IConnection connection)
        {
            // Same detach-then-attach step as for shapes, which keeps a single subscription per
            // handler.
            this.DetachConnectionEvents(connection);
            this.AttachConnectionEvents(connection);
            this.AddDiagramItemInternal(connection);

            GenericEventArgs<IConnection> args = new GenericEventArgs<IConnection>(connection);
            this.graph.PublishDiagramEvent(DiagramEvent.ConnectionAdded, args);
        }

        /// <summary>
        /// Adds a diagram item (shape or connection) to the collection of diagram items. The collection will be modified regardless of the initial state of the diagram.
        /// </summary>
        /// <param name="diagramItem">The diagram item to be added.</param>
        private void AddDiagramItemInternal(IDiagramItem diagramItem)
        {
            // If the container has no model yet, GenerateContainer is called with the container
            // itself as the item, and the lookup is repeated. If there is still no item, nothing
            // is added to Items.
            object item = this.GetItemFromContainer(diagramItem);
            if (item == null)
            {
                this.containerGenerator.GenerateContainer(diagramItem);
                item = this.GetItemFromContainer(diagramItem);
            }

            if (item != null)
            {
                // This calls the graph directly, not through the latch, so every add raises its
                // own ItemsChanging.
                this.graph.RaiseItemsChangingEvent(NotifyCollectionChangedAction.Add, new List<object>() { item }, null);
                try
                {
                    // The flag makes AddItem ignore the echo of this Add through OnItemsChanged.
                    // The Contains check keeps an item from appearing in Items twice.
                    this.itemsInternallyChanging = true;
                    if (!this.graph.Items.Contains(item))
                    {
                        this.graph.Items.Add(item);
                    }
                }
                finally
                {
                    this.itemsInternallyChanging = false;
                }
            }
        }

        /// <summary>
        /// Removes a shape from the collection of shapes. The collection will be modified regardless of the initial state of the diagram.
        /// </summary>
        /// <param name="shape">The shape to be removed.</param>
        /// <param name="isItemsCollectionChanged">Whether the item is removed from the Graph.Items collection.</param>
        private void RemoveShapeInternal(IShape shape, bool isItemsCollectionChanged = false)
        {
            // Events are detached and segmentation unmapped before the item leaves the collection.
            // ShapeRemoved is published last.
            this.DetachShapeEvents(shape);
            this.Services.SegmentationService.UnmapShape(shape);

            this.RemoveDiagramItemInternal(shape, isItemsCollectionChanged);

            this.graph.PublishDiagramEvent(DiagramEvent.ShapeRemoved, new GenericEventArgs<IShape>(shape));
        }

        /// <summary>
        /// Removes a connection from the collection of connections. The collection will be modified regardless of the initial state of the diagram.
        /// </summary>
        /// <param name="connection">The connection to be removed.</param>
        /// <param name="isItemsCollectionChanged">Whether the item is removed from the Graph.Items collection.</param>
        private void RemoveConnectionInternal(IConnection connection, bool isItemsCollectionChanged = false)
        {
            this.DetachConnectionEvents(connection);
            this.RemoveDiagramItemInternal(connection, isItemsCollectionChanged);

            this.graph.PublishDiagramEvent(DiagramEvent.ConnectionRemoved, new GenericEventArgs<IConnection>(connection));
        }

        /// <summary>
        /// Removes a diagram item (shape or connection) from the collection of diagram items. If the removal is a result of the removal of an item in the Graph.Items collection, removes the item from it.
        /// </summary>
        /// <param name="container">The item to be removed.</param>
        /// <param name="isItemsCollectionChanged">Whether we are removing the item from the Graph.Items collection.</param>
        private void RemoveDiagramItemInternal(IDiagramItem container, bool isItemsCollectionChanged)
        {
            // Removes the container's model and its mapping. Selected items are deselected first.
            // When isItemsCollectionChanged is true, as in Clear, Items is left alone. Otherwise,
            // with an observable source, the model is removed from the source as a link or a node.
            // With no source, it is removed from Items directly. With a bound source that is not
            // observable, Items is not touched.
            var item = this.GetItemFromContainer(container);
            if (container.IsSelected)
            {
                this.Services.SelectionService.DeselectItem(container);
            }

            if (!isItemsCollectionChanged)
            {
                if (item != null)
                {
                    try
                    {
                        // While the flag is set, any change that comes back through OnItemsChanged
                        // skips tearing down the container again. The Contains check means an item
                        // already gone from Items is not removed twice.
                        this.itemsInternallyChanging = true;
                        if (this.graph.Items.Contains(item))
                        {
                            if (this.graph.GraphSource != null)
                            {
                                IObservableGraphSource graphSourceInternal = this.graph.GraphSource as IObservableGraphSource;
                                if (graphSourceInternal != null)
                                {
                                    ILink link = item as ILink;
                                    if (link != null)
                                    {
                                        graphSourceInternal.RemoveLink(link);
                                    }
                                    else
                                    {
                                        graphSourceInternal.RemoveNode(item);
                                    }
                                }
                            }
                            else
                            {
                                this.graph.Items.Remove(item);
                            }
                        }
                    }
                    finally
                    {
                        this.itemsInternallyChanging = false;
                    }
                }
            }

            if (item != null)
            {
                this.containerGenerator.RemoveItem(item);
            }

            // Resetting the latch here lets the next removal raise its own ItemsChanging notice.
            this.isItemsChangingRaised = false;
        }
        
        /// <summary>
        /// Gets the <see cref="IDiagramItem"/> from a specific item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The corresponding diagram item (shape or connection).</returns>
        private IDiagramItem GetContainerFromItem(object item)
        {
            if (item != null)
            {
                // A null item yields null without asking the generator.
                return this.containerGenerator.ContainerFromItem(item) as IDiagramItem;
            }

            return null;
        }

        /// <summary>
        /// Gets the item from a specific <see cref="IDiagramItem"/> instance.
        /// </summary>
        /// <param name="container">The diagram item.</param>
        /// <returns>The corresponding item.</returns>
        private object GetItemFromContainer(IDiagramItem container)
        {
            if (container == null)
            {
                return null;
            }

            // A null container yields null without asking the generator.
            return this.containerGenerator.ItemFromContainer(container);
        }

        private void RaiseItemsChangingEvent(NotifyCollectionChangedAction action, IEnumerable newItems, IEnumerable oldItems)
        {
            // Only the first call after a reset reaches the graph. A later notice for the same
            // removal, such as the one RemoveItem raises, is swallowed until the latch is cleared.
            if (!this.isItemsChangingRaised)
            {
                this.graph.RaiseItemsChangingEvent(action, newItems, oldItems);
            }

            this.isItemsChangingRaised = true;
        }

        #region Service Locator

        void OnServiceLocatorServiceRegistered(object sender, ServiceRegisterEventArgs e)
        {
            // A registration with no new service is ignored, so the old service also stays hooked
            // in that case.
            if (e.NewService == null) return;

            object service = e.NewService;

            // For each known service type, the handlers are removed from the replaced instance and
            // added to the new one, so only the current service drives the controller. The checks
            // form an else-if chain, so a service implementing several of these interfaces is
            // hooked only for the first one that matches.
            if (service is IRotationService)
            {
                if (e.OldService != null)
                {
                    IRotationService rotationService = e.OldService as IRotationService;
                    rotationService.Rotating -= this.OnRotationServiceRotating;
                    rotationService.StartRotating -= this.OnRotationServiceStartRotating;
                    rotationService.CompleteRotating -= this.OnRotationServiceCompleteRotating;
                }

                IRotationService newRotationService = e.NewService as IRotationService;
                newRotationService.Rotating += this.OnRotationServiceRotating;
                newRotationService.StartRotating += this.OnRotationServiceStartRotating;
                newRotationService.CompleteRotating += this.OnRotationServiceCompleteRotating;
            }
            else if (service is IResizingService)
            {
                if (e.OldService != null)
                {
                    IResizingService resizingService = e.OldService as IResizingService;
                    resizingService.Resizing -= this.OnResizingServiceResizing;
                    resizingService.StartResizing -= this.OnResizingServiceStartResizing;
                    resizingService.CompleteResizing -= this.OnResizingServiceCompleteResizing;
                }

                IResizingService newResizingService = e.NewService as IResizingService;
                newResizingService.Resizing += this.OnResizingServiceResizing;
                newResizingService.StartResizing += this.OnResizingServiceStartResizing;
                newResizingService.CompleteResizing += this.OnResizingServiceCompleteResizing;
            }
            else if (service is IDraggingService)
            {
                if (e.OldService != null)
                {
                    IDraggingService draggingService = e.OldService as IDraggingService;
                    draggingService.Dragging -= this.OnDraggingServiceOnDragging;
                    draggingService.StartDragging -= this.OnDaggingServiceStartDragging;
                    draggingService.CompleteDragging -= this.OnDraggingServiceCompleteDragging;
                    draggingService.DragEnter -= this.OnDraggingServiceDragEnter;
                    draggingService.DragLeave -= this.OnDraggingServiceDragLeave;
                    draggingService.Drop -= this.OnDraggingServiceDrop;
                }

                IDraggingService newDraggingService = e.NewService as IDraggingService;
                newDraggingService.Dragging += this.OnDraggingServiceOnDragging;
                newDraggingService.StartDragging += this.OnDaggingServiceStartDragging;
                newDraggingService.CompleteDragging += this.OnDraggingServiceCompleteDragging;
                newDraggingService.DragEnter += this.OnDraggingServiceDragEnter;
                newDraggingService.DragLeave += this.OnDraggingServiceDragLeave;
                newDraggingService.Drop += this.OnDraggingServiceDrop;
            }
            else if (service is ISnappingService)
            {
                if (e.OldService != null)
                {
                    ISnappingService snappingService = e.OldService as ISnappingService;
                    snappingService.SnappingLinesCalculated -= this.OnSnappingServiceSnappingLinesCalculated;
                }

                ISnappingService newSnappingService = e.NewService as ISnappingService;
                newSnappingService.SnappingLinesCalculated += this.OnSnappingServiceSnappingLinesCalculated;
            }
            else if (service is IGroupService)
            {
                if (e.OldService != null)
                {
                    IGroupService groupService = e.OldService as IGroupService;
                    groupService.GroupsChanged -= this.GroupService_GroupsChanged;
                }

                IGroupService newGroupService = e.NewService as IGroupService;
                newGroupService.GroupsChanged += this.GroupService_GroupsChanged;
            }
            else if (service is IUndoRedoService)
            {
                if (e.OldService != null)
                {
                    IUndoRedoService undoRedoService = e.OldService as IUndoRedoService;
                    undoRedoService.ActionExecuted -= this.OnUndoRedoServiceActionExecuted;
                }

                IUndoRedoService newUndoRedoService = e.NewService as IUndoRedoService;
                newUndoRedoService.ActionExecuted += this.OnUndoRedoServiceActionExecuted;
            }
            else if (service is ISelectionService<IDiagramItem>)
            {
                if (e.OldService != null)
                {
                    ISelectionService<IDiagramItem> selectionService = e.OldService as ISelectionService<IDiagramItem>;
                    selectionService.PreviewSelectionChanged -= this.OnSelectionServicePreviewSelectionChanged;
                    selectionService.SelectionChanged -= this.OnSelectionServiceSelectionChanged;
                }

                ISelectionService<IDiagramItem> newSelectionService = e.NewService as ISelectionService<IDiagramItem>;
                newSelectionService.PreviewSelectionChanged += this.OnSelectionServicePreviewSelectionChanged;
                newSelectionService.SelectionChanged += this.OnSelectionServiceSelectionChanged;
            }
            else if (service is IManipulationPointService)
            {
                if (e.OldService != null)
                {
                    IManipulationPointService manipulationPointService = e.OldService as IManipulationPointService;

                    manipulationPointService.ManipulationCompleted -= this.OnManipulationPointServiceManipulationCompleted;

                    manipulationPointService.ManipulationStarted -= this.OnManipulationPointServiceManipulationStarted;

                    manipulationPointService.Manipulating -= this.OnManipulationPointServiceManipulating;
                }

                IManipulationPointService newManipulationPointService = e.NewService as IManipulationPointService;
                newManipulationPointService.ManipulationCompleted += this.OnManipulationPointServiceManipulationCompleted;

                newManipulationPointService.ManipulationStarted += this.OnManipulationPointServiceManipulationStarted;

                newManipulationPointService.Manipulating += this.OnManipulationPointServiceManipulating;
            }
        }

        private void OnRotationServiceRotating(object sender, RotatingEventArgs e)
        {
            // The adorner's angle is updated before RotateDelta is published, so listeners see the
            // adorner already in step.
            this.Services.AdornerService.UpdateAdornerAngle(e.NewAngle);
            this.graph.PublishDiagramEvent(DiagramEvent.RotateDelta, e);
        }

        private void OnRotationServiceStartRotating(object sender, CancelingManipulationEventArgs e)
        {
            // The published event's result becomes the cancel flag. Segmentation is remapped at
            // the start only if the rotation goes ahead and no other manipulation is in progress.
            e.Cancel = this.graph.PublishDiagramEvent(DiagramEvent.RotatePreview, e);

            if (e.Cancel == false && this.IsServiceManipulating == false)
            {
                this.Services.SegmentationService.MapShapes(this.graph.Shapes);
            }
        }

        private void OnRotationServiceCompleteRotating(object sender, RotatingEventArgs e)
        {
            this.graph.PublishDiagramEvent(DiagramEvent.Rotate, e);
            // Segmentation is remapped after the rotation, because per-shape remapping is deferred
            // while IsServiceManipulating is true.
            this.Services.SegmentationService.MapShapes(this.graph.Shapes);
        }

        private void OnResizingServiceStartResizing(object sender, CancelingManipulationEventArgs e)
        {
            // Same pattern as the rotation start: a listener can cancel, and segmentation is
            // remapped only when the resize proceeds and no other manipulation is in progress.
            e.Cancel = this.graph.PublishDiagramEvent(DiagramEvent.ResizePreview, e);

            if (e.Cancel == false && this.IsServiceManipulating == false)
            {
                this.Services.SegmentationService.MapShapes(this.graph.Shapes);
            }
        }

        private void OnResizingServiceCompleteResizing(object sender, ResizingEventArgs e)
        {
            this.graph.PublishDiagramEvent(DiagramEvent.Resize, e);
            // Segmentation is remapped once the resize completes, catching up on updates deferred
            // during the gesture.
            this.Services.SegmentationService.MapShapes(this.graph.Shapes);
        }

        private void OnResizingServiceResizing(object sender, ResizingEventArgs e)
        {
            // The adorner follows the new bounds on every resize step.
            this.Services.AdornerService.UpdateAdornerBounds(e.NewBounds);
            this.graph.PublishDiagramEvent(DiagramEvent.ResizeDelta, e);
        }

        private void OnDraggingServiceOnDragging(object sender, PositionChangedEventArgs e)
        {
            // The adorner is shifted by the position delta, new minus old. For example, a move
            // from (10,10) to (15,12) shifts it by (5,2). Scrollbars are updated because the
            // content extent may change.
            this.Services.AdornerService.UpdateAdornerBounds(e.NewPosition.Substract(e.OldPosition), 0, 0);

            this.graph.PublishDiagramEvent(DiagramEvent.DragDelta, e);
            this.graph.UpdateScrollbars();
        }

        private void OnDraggingServiceCompleteDragging(object sender, PositionChangedEventArgs e)
        {
            this.graph.PublishDiagramEvent(DiagramEvent.Drag, e);
            // Segmentation is remapped after the drop, because per-shape remapping is deferred
            // during the drag.
            this.Services.SegmentationService.MapShapes(this.graph.Shapes);
        }

        private void OnDaggingServiceStartDragging(object sender, CancelingPositionChangedEventArgs e)
        {
            // The DragPreview result decides whether the drag is cancelled. Segmentation is
            // remapped up front only when the drag proceeds and no other manipulation is active.
            e.Cancel = this.graph.PublishDiagramEvent(DiagramEvent.DragPreview, e);

            if (e.Cancel == false && this.IsServiceManipulating == false)
            {
                this.Services.SegmentationService.MapShapes(this.graph.Shapes);
            }
        }

        #endregion

        private void OnManipulationPointServiceManipulationStarted(object sender, ManipulationEventArgs e)
        {
            // Listeners of ConnectionManipulationStarted can cancel the manipulation through the
            // returned value.
            e.Cancel = this.graph.PublishDiagramEvent(DiagramEvent.ConnectionManipulationStarted, e);
        }

        private void OnManipulationPointServiceManipulationCompleted(object sender, ManipulationEventArgs e)
        {
            e.Cancel = this.graph.PublishDiagramEvent(DiagramEvent.ConnectionManipulationCompleted, e);
        }

        private void OnManipulationPointServiceManipulating(object sender, EventArgs e)
        {
            this.graph.PublishDiagramEvent(DiagramEvent.ConnectionManipulationDelta, e);
        }

        private void OnSelectionServiceSelectionChanged(object sender, DiagramSelectionChangedEventArgs e)
        {
            // The adorner receives a list copy of the current selection, then its bounds are
            // recomputed before SelectionChanged is published.
            this.Services.AdornerService.UpdateSelectedItems(this.Services.SelectionService.SelectedItems.ToList());
            this.RefreshManipulationAdorner();

            this.graph.PublishDiagramEvent(DiagramEvent.SelectionChanged, new SelectionEventArgs(e.RemovedItems, e.AddedItems));
        }

        private void OnSelectionServicePreviewSelectionChanged(object sender, DiagramSelectionChangedEventArgs e)
        {
            // The returned value marks the preview as handled, letting listeners stop the
            // selection change.
            e.Handled = this.graph.PublishDiagramEvent(DiagramEvent.PreviewSelectionChanged, new SelectionEventArgs(e.RemovedItems, e.AddedItems));
        }
        
        private void OnUndoRedoServiceActionExecuted(object sender, CommandEventArgs e)
        {
            this.graph.PublishDiagramEvent(DiagramEvent.CommandExecuted, e);

            // Adorners are refreshed after every command run through the undo/redo service.
            this.graph.UpdateAdorners();
        }
        
        private void OnSnappingServiceSnappingLinesCalculated(object sender, SnappingLinesCalculatedEventArgs e)
        {
            this.graph.PublishDiagramEvent(DiagramEvent.SnappingLinesCalculated, e);
        }

        private void OnConnectionPropertyChanged(object sender, PropertyEventArgs e)
        {
            IConnection connection = sender as IConnection;
            if (connection == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "IsSelected":
                    // Writes to the connection's IsSelected are mirrored into the selection
                    // service, adding to the current selection rather than replacing it.
                    if (connection.IsSelected == true)
                    {
                        this.SelectItem(connection, true);
                    }
                    else
                    {
                        this.DeselectItem(connection);
                    }

                    break;
                case "Source":
                case "Target":
                {
                    // A change of endpoint shape reroutes the connection and re-checks its
                    // virtualization. In bound mode, the link model's Source or Target is also
                    // updated to the matching node.
                    connection.Update(false);
                    this.Services.VirtualizationService.Virtualize(new[] { connection });
                    if (this.graph.GraphSource != null)
                    {
                        this.UpdateConnectionModels(connection, e.PropertyName);
                    }
                }

                    break;
                case "StartPoint":
                case "EndPoint":
                {
                    this.Services.VirtualizationService.Virtualize(new[] { connection });
                    // Endpoint moves refresh the adorner only when the connection is part of a
                    // multi-item selection. A lone selected connection is handled by the Bounds
                    // case below. No refresh happens during an interactive manipulation.
                    if (connection.IsSelected && this.Services.SelectionService.SelectedItemsCount > 1 && this.IsServiceManipulating == false)
                    {
                        this.RefreshManipulationAdorner();
                    }
                }
                    break;
                case "Bounds":
                {
                    this.Services.VirtualizationService.Virtualize(new[] { connection });
                        // Bounds changes refresh the adorner only when this connection is the
                        // single selected item and no manipulation is running.
                        if (connection.IsSelected && this.Services.SelectionService.SelectedItemsCount == 1 && this.IsServiceManipulating == false)
                        {
                            this.RefreshManipulationAdorner();
                        }
                    }

                    break;
                case "ConnectionType":
                    this.graph.UpdateAdorners();
                    break;
            }
        }

        private void OnConnectionManipulationPointActivated(object sender, ManipulationPointActivatedEventArgs<IConnectionEditPoint> e)
        {
            // The tool is looked up by its registered name. If no such tool exists, the activation
            // is ignored.
            ConnectionManipulationTool tool = this.ToolService.FindTool("ConnectionManipulation Tool") as ConnectionManipulationTool;
            if (tool != null)
            {
                tool.ActiveManipulationPoint = e.Entity;
                this.ToolService.ActivateTool("ConnectionManipulation Tool");
            }
        }

        private void OnShapePropertyChanged(object sender, PropertyEventArgs e)
        {
            IShape shape = sender as IShape;
            if (shape == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "IsSelected":
                    // As for connections, the shape's IsSelected state is pushed into the
                    // selection service, adding to the current selection.
                    if (shape.IsSelected)
                    {
                        this.SelectItem(shape, true);
                    }
                    else
                    {
                        this.DeselectItem(shape);
                    }

                    break;
                case "RotationAngle":
                {
                    // Whether the shape is the sole selection is read before attached connections
                    // are updated, and that value decides how the adorner is refreshed.
                    bool isSingleSelected = this.Services.SelectionService.IsSingleSelected(shape);
                    this.UpdateConnectionsAndCheckForSelection(shape);

                    // During a RotationService rotation, the adorner angle is driven by
                    // OnRotationServiceRotating instead, so this branch only handles angle changes
                    // made outside an interactive rotation.
                    if (this.Services.RotationService.IsRotating == false)
                    {
                        if (isSingleSelected == true)
                        {
                            this.Services.AdornerService.UpdateAdornerAngle(shape.RotationAngle);
                            this.graph.UpdateAdorners();
                        }
                        else
                        {
                            this.RefreshManipulationAdorner();
                        }
                    }
                }

                    break;
                case "Bounds":
                {
                    // Attached connections are updated first. The adorner is refreshed if the
                    // shape or any attached connection is selected, except while a manipulation is
                    // running.
                    bool isConnectionSelected = this.UpdateConnectionsAndCheckForSelection(shape);
                    if (shape.IsSelected || isConnectionSelected)
                    {
                        if (this.IsServiceManipulating == false)
                        {
                            this.RefreshManipulationAdorner();
                        }
                    }

                    this.Services.VirtualizationService.Virtualize(new[] { shape });
                    // Segmentation is updated per shape only outside manipulations; the completion
                    // handlers remap every shape afterwards.
                    if (this.IsServiceManipulating == false)
                    {
                        this.Services.SegmentationService.MapShape(shape);
                    }

                    this.graph.UpdateScrollbars();
                    break;
                }
            }
        }

        private void GroupService_GroupsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Group changes are passed on unchanged as a GroupedItemsChanged diagram event.
            this.graph.PublishDiagramEvent(DiagramEvent.GroupedItemsChanged, e);
        }

        private void OnDraggingServiceDrop(object sender, DragItemsEventArgs e)
        {
            // Drag-and-drop notices go only to the shape under the pointer. When there is none,
            // the null-conditional call does nothing.
            IDragDropAware dragDropTarget = e.DragOverShape;
            dragDropTarget?.OnDrop(e);
        }

        private void OnDraggingServiceDragLeave(object sender, DragItemsEventArgs e)
        {
            IDragDropAware dragDropTarget = e.DragOverShape;
            dragDropTarget?.OnDragLeave(e);
        }

        private void OnDraggingServiceDragEnter(object sender, DragItemsEventArgs e)
        {
            IDragDropAware dragDropTarget = e.DragOverShape;
            dragDropTarget?.OnDragEnter(e);
        }

        #region IControllerService Members

        /// <summary>
        /// Activates a specific tool given the enum name.
        /// </summary>
        /// <param name="mouseTool">The new active tool.</param>
        public void ActivateTool(MouseTool mouseTool)
        {
            string tool = string.Empty;

            // The enum is translated to the name under which the tool service registers each tool.
            // Those names must match the registrations exactly, including spacing.
            switch (mouseTool)
            {
                case MouseTool.PointerTool:
                    tool = "Pointer Tool";
                    break;
                case MouseTool.ConnectorTool:
                    tool = "Connection Tool";
                    break;
                case MouseTool.PanTool:
                    tool = "Panning Tool";
                    break;
                case MouseTool.PencilTool:
                    tool = "PencilTool";
                    break;
                case MouseTool.PathTool:
                    tool = "PathTool";
                    break;
                case MouseTool.TextTool:
                    tool = "Text Tool";
                    break;
            }

            this.ToolService.PrimaryTool = tool;
        }

        /// <summary>
        /// Positions the shapes using a specific alignment.
        /// </summary>
        /// <param name="alignment">The alignment of the shapes used.</param>
        /// <param name="shapes">The shapes to be aligned.</param>
        public void AlignShapes(Alignment alignment, IEnumerable<IShape> shapes)
        {
            List<IShape> selectedShapes = shapes.ToList();
            if (selectedShapes.Count <= 0)
            {
                return;
            }

            // Get selection boundaries 
            var points = from shape in selectedShapes select shape.ActualBounds;
            // ActualBounds can differ from Position, for example when a shape is rotated, so
            // alignment is computed on the bounds and then translated back into positions. The
            // aligned points are assumed to match the shapes one for one, in the same order.
            List<Point> newPoints = AlignmentService.AlignBounds(points, alignment).ToList();
            CompositeCommand command = new CompositeCommand("Move Items",null,null,null);
            for (int i = 0; i < selectedShapes.Count; i++)
            {
                IShape currentShape = selectedShapes[i];
                Point oldPosition = selectedShapes[i].Position;
                // New position = aligned point − actual bounds origin + old position. For example,
                // Position (100,50), ActualBounds.X 90 and aligned X 200 give a left of 200 − 90 +
                // 100 = 210, so the bounds move by 110, exactly like the position.
                double left = newPoints[i].X - currentShape.ActualBounds.X + oldPosition.X;
                double top = newPoints[i].Y - currentShape.ActualBounds.Y + oldPosition.Y;
                Point newPosition = new Point(left, top);
                MoveItemCommand moveCommnad = new MoveItemCommand("Move Item", currentShape, oldPosition, newPosition);
                command.AddCommand(moveCommnad);
            }

            // All moves run as one composite, so a single undo restores every shape.
            this.Services.UndoRedoService.ExecuteCommand(command);
        }

        public void SnapShapes(IEnumerable<IShape> shapes)
        {
            if (shapes == null || !shapes.Any())
            {
                return;
            }

            CompositeCommand command = new CompositeCommand("Move Items",null,null,null);
            // Each shape is paired with the snapping service's snapped version of its current
            // position. The query is lazy and only runs when the commands are enumerated below.
            var result =
                from tempItem in shapes
                select new
                {
                    tempItem,
                    snappedPosition =
                    Services.SnappingService.SnapPoint(tempItem.Position)
                };

            var commands =
                from a in result
                select new MoveItemCommand("Move Item", a.tempItem, a.tempItem.Position, a.snappedPosition);

            foreach (var moveCommand in commands)
            {
                command.AddCommand(moveCommand);
            }

            // All snaps form one undoable "Move Items" step.
            this.Services.UndoRedoService.ExecuteCommand(command);
        }

        /// <summary>
        /// Changes the used tool to the tool whose name is provided.
        /// </summary>
        /// <param name="toolName">The new tool's name.</param>
        public void ChangeTool(string toolName)
        {
            this.ToolService.ActivateTool(toolName);
        }

        /// <summary>
        /// Perform automatic layout on the current shapes.
        /// </summary>
        public void Layout(LayoutType type = LayoutType.Sugiyama, object settings = null)
        {
            // After the layout has moved the shapes, virtualization and the selection adorner are
            // updated to match the new positions.
            this.Services.LayoutService.Layout(type, settings);
            this.Services.VirtualizationService.Virtualize();
            this.RefreshManipulationAdorner();
        }

        public void ForceRealization()
        {
            this.Services.VirtualizationService.ForceRealization();
        }

        /// <summary>
        /// Updates the current state of the diagram when the key is down.
        /// </summary>
        /// <param name="e">The <see cref="KeyArgs"/> instance containing the event data.</param>
        /// <returns>If the keypress should be treated as handled.</returns>
        public bool KeyDown(KeyArgs e)
        {
            // The tool service handles the key first. Tab moves the selection only when no tool
            // handled it and focus is inside an item, and then the key counts as handled.
            bool handled = this.ToolService.KeyDown(e);
            if (!handled && e.Key == Key.Tab && e.IsFocusWithinItem)
            {
                this.PerformTabSelection();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the current state of the diagram when the key is up.
        /// </summary>
        /// <param name="e">The <see cref="KeyArgs"/> instance containing the event data.</param>
        /// <returns>If the keypress should be treated as handled.</returns>
        public bool KeyUp(KeyArgs e)
        {
            return this.ToolService.KeyUp(e);
        }

        /// <summary>
        /// Updates the current state of the diagram when the mouse is down.
        /// </summary>
        /// <param name="e">The <see cref="PointerArgs"/> instance containing the event data.</param>
        public void MouseDown(PointerArgs e)
        {
            this.ToolService.MouseDown(e);
            // Any item in edit mode leaves it on mouse down. The list is copied first because
            // clearing IsInEditMode changes the filter's result.
            foreach (IDiagramItem item in this.graph.DiagramItems().Where(i => i.IsInEditMode).ToList())
            {
                item.IsInEditMode = false;
            }

            // The last shape returned by the hit test is the one reported as clicked. No event is
            // published when nothing is hit.
            IShape shape = this.Services.HitTestService.GetTopShapesUnderPoint(e.TransformedPoint).LastOrDefault();
            if (shape != null)
            {
                this.graph.PublishDiagramEvent(DiagramEvent.ShapeClicked, new GenericEventArgs<IShape>(shape));
            }
        }

        /// <summary>
        /// Updates the current state of the diagram when the mouse is double clicked.
        /// </summary>
        /// <param name="e">The <see cref="PointerArgs"/> instance containing the event data.</param>
        public void MouseDoubleClick(PointerArgs e)
        {
            IShape shape = this.Services.HitTestService.GetTopShapesUnderPoint(e.TransformedPoint).LastOrDefault();
            bool handled = false;
            if (shape != null)
            {
                // The double-click event goes to listeners before the tool. If a listener marks it
                // handled, the tool never sees it.
                handled = this.graph.PublishDiagramEvent(DiagramEvent.ShapeDoubleClicked, new GenericEventArgs<IShape>(shape));
            }

            if (!handled)
            {
                this.ToolService.MouseDoubleClick(e);
            }
        }

        /// <summary>
        /// Updates the current state of the diagram when the mouse is moved.
        /// </summary>
        /// <param name="e">The <see cref="PointerArgs"/> instance containing the event data.</param>
        public void MouseMove(PointerArgs e)
        {
            this.ToolService.MouseMove(e);
        }

        /// <summary>
        /// Updates the current state of the diagram when the mouse is up.
        /// </summary>
        /// <param name="e">The <see cref="PointerArgs"/> instance containing the event data.</param>
        public void MouseUp(PointerArgs e)
        {
            this.ToolService.MouseUp(e);
        }

        /// <summary>
        /// Clears the diagram.
        /// </summary>
        /// <param name="isItemsCollectionChanging">Is clear called due to items changed.</param>
        public void Clear(bool isItemsCollectionChanging = false)
        {
            // Clear() only empties Items. The teardown is done by Clear(true), which
            // OnItemsChanged calls on a Reset.
            if (!isItemsCollectionChanging)
            {
                this.graph.Items.Clear();
            }
            else
            {
                // Connections are removed before shapes, and the undo history is cleared, because
                // its commands refer to the removed containers. The latch is reset so later
                // removals raise their own notices.
                this.RaiseItemsChangingEvent(NotifyCollectionChangedAction.Reset, null, null);
                this.ClearConnections();
                this.ClearShapes();
                this.Services.DrawingService.CompleteDraw();
                this.Services.UndoRedoService.Clear();
                this.isItemsChangingRaised = false;
                this.graph.PublishDiagramEvent(DiagramEvent.DiagramCleared, null);
            }
        }

        /// <summary>
        /// Clears all shapes on the diagram.
        /// </summary>
        public void ClearShapes()
        {
            while (this.graph.Shapes.Count > 0)
            {
                // The first shape is removed repeatedly. Each pass must take Shapes[0] out of
                // graph.Shapes, or the loop does not end. Passing true leaves Items untouched.
                this.RemoveShapeInternal(this.graph.Shapes[0], true);
            }
        }

        /// <summary>
        /// Clears all connections on the diagram.
        /// </summary>
        public void ClearConnections()
        {
            while (this.graph.Connections.Count > 0)
            {
                // Same drain pattern as ClearShapes, applied to connections.
                this.RemoveConnectionInternal(this.graph.Connections[0], true);
            }
        }

        /// <summary>
        /// Copies the selected items.
        /// </summary>
        /// <returns>The serialization string of the copied items.</returns>
        public string Copy()
        {
            SerializationInfo serializationInfo = this.Services.SerializationService.SerializeItems(this.Services.SelectionService.SelectedItems);
            string result = string.Empty;
            // Copying restarts the paste sequence, so the next paste into this diagram is offset
            // by one snap step.
            this.consequitivePasteCount = 1;
            try
            {
                // Clipboard failures from COM or security restrictions are swallowed. The
                // serialized text is still returned to the caller.
                result = serializationInfo.GetString();
                Clipboard.SetText(result);
            }
            catch (COMException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }

            return result;
        }

        /// <summary>
        /// Deserializes the serialization string and adds the diagram items to the diagram.
        /// </summary>
        /// <param name="pasteText">The items to be pasted in a serialized string form.</param>
        /// <returns>The items pasted.</returns>
        public IEnumerable<IDiagramItem> Paste(string pasteText)
        {
            SerializationInfo info = SerializationInfo.CreateDiagramInfo(pasteText);
            if (info == null)
            {
                // Text that does not parse as diagram data gives null, and nothing is pasted.
                return null;
            }
            
            IEnumerable<IDiagramItem> items = this.Services.SerializationService.DeserializeItems(info, true);
            // The origin diagram's id lets MergeItems tell a paste into the same diagram from one
            // into another diagram.
            string itemsOriginId = this.Services.SerializationService.GetMetadataId(info);

            return this.MergeItems(items, itemsOriginId);
        }

        /// <summary>
        /// Cuts the selected items.
        /// </summary>
        /// <returns>The serialization string of the cut items.</returns>
        [System.Diagnostics.DebuggerStepThrough]
        public string CutItems()
        {
            // The selection is copied to a list first, because the deletion below deselects items
            // and would change the live collection.
            List<IDiagramItem> selectedItems = new List<IDiagramItem>(this.Services.SelectionService.SelectedItems);
            SerializationInfo serializationInfo = this.Services.SerializationService.SerializeItems(selectedItems);

            string serializationString = serializationInfo.GetString();
            try
            {
                Clipboard.SetText(serializationString);
            }
            catch (ArgumentNullException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }

            // Zero means the first paste after a cut lands exactly where the cut items were; later
            // pastes step by one snap each.
            this.consequitivePasteCount = 0;

            // The cut is undoable and is labelled "Cut Items" on the undo stack.
            this.DeleteItemsInternal(selectedItems, true, true);

            return serializationString;
        }

        /// <summary>
        /// Deletes the selected items.
        /// </summary>
        /// <param name="itemsToDelete">The items to delete.</param>
        /// <param name="isUndoable">Whether the operation is to be undoable.</param>
        public void DeleteItems(IEnumerable<IDiagramItem> itemsToDelete, bool isUndoable)
        {
            this.DeleteItemsInternal(itemsToDelete, isUndoable, false);
        }

        /// <summary>
        /// Saves the diagram.
        /// </summary>
        /// <returns>The serialization representation of the diagram.</returns>
        public string Save()
        {
            SerializationInfo info = this.Serialize();

            if (info == null)
            {
                // A null result from serialization gives null instead of XML.
                return null;
            }

            return info.GetXml().ToString();
        }
        
        /// <summary>
        /// Loads the diagram.
        /// </summary>
        /// <param name="serializationValue">The serialization string that represents the diagram.</param>
        public void Load(string serializationValue)
        {
            this.Deserialize(SerializationInfo.CreateDiagramInfo(serializationValue));
        }

        /// <summary>
        /// Creates a serialization info object that represents the current diagram.
        /// </summary>
        /// <returns>The serialization representation of the diagram.</returns>
        public SerializationInfo Serialize()
        {
            return this.Services.SerializationService.Serialize();
        }

        /// <summary>
        /// Loads the diagram using serialization information.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        public void Deserialize(SerializationInfo info)
        {
            // Shapes are added before connections, and none of these adds is undoable. With a
            // bound source, the models go into it only if it implements ISerializableGraphSource;
            // otherwise the deserialized items are not added.
            IEnumerable<IDiagramItem> items = this.Services.SerializationService.Deserialize(info);
            IEnumerable<IShape> shapes = items.OfType<IShape>();
            IEnumerable<IConnection> connections = items.OfType<IConnection>();

            if (this.graph != null && this.graph.GraphSource == null)
            {
                foreach (IShape shape in shapes)
                {
                    this.graph.AddShape(shape, null, false);
                }

                foreach (IConnection connection in connections)
                {
                    this.graph.AddConnection(connection, false);
                }
            }
            else
            {
                ISerializableGraphSource serializableGraphSource = this.graph.GraphSource as ISerializableGraphSource;
                if (serializableGraphSource != null)
                {
                    foreach (IShape shape in shapes)
                    {
                        serializableGraphSource.AddNode(this.containerGenerator.ItemFromContainer(shape));
                    }

                    foreach (IConnection connection in connections)
                    {
                        serializableGraphSource.AddLink(this.containerGenerator.ItemFromContainer(connection) as ILink);
                    }
                }
            }
        }

        /// <summary>
        /// Groups the specified items into a <see cref="IGroup"/> instance.
        /// </summary>
        /// <param name="name">The name of the group to be created.</param>
        /// <param name="isUndoable">Whether the operation is undoable.</param>
        /// <param name="items">The items to be grouped.</param>
        /// <returns>The <see cref="IGroup"/> instance.</returns>
        public IGroup Group(string name = null, bool isUndoable = false, params IGroupable[] items)
        {
            // In undoable mode, the group is created by the command and read back from it after
            // execution.
            if (isUndoable)
            {
                GroupUndoableCommand command = new GroupUndoableCommand(this.Services.GroupService, name, items);
                this.Services.UndoRedoService.ExecuteCommand(command);

                return command.Group;
            }

            return this.Services.GroupService.Group(name, items);
        }

        /// <summary>
        /// Ungroups the specified groups.
        /// </summary>
        /// <param name="isUndoable">Whether the operation is undoable.</param>
        /// <param name="groups">The groups to be ungrouped.</param>
        public void Ungroup(bool isUndoable = false, params IGroup[] groups)
        {
            if (isUndoable)
            {
                // Undoable ungrouping goes through the undo/redo service; otherwise the group
                // service ungroups directly.
                UngroupUndoableCommand command = new UngroupUndoableCommand(this.Services.GroupService, groups);
                this.Services.UndoRedoService.ExecuteCommand(command);
            }
            else
            {
                this.Services.GroupService.Ungroup(groups);
            }
        }

        /// <summary>
        /// Brings the specified diagram items to front.
        /// </summary>
        /// <param name="items">The items to bring to front.</param>
        /// <param name="isUndoable">Indicates whether the operation is undoable.</param>
        /// <exception cref="ArgumentNullException">When items parameters is null.</exception>
        public void BringToFront(IEnumerable<IDiagramItem> items, bool isUndoable = true)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Returns without a command when the list is empty or when it already covers every
            // item in the diagram.
            if (!items.Any())
            {
                return;
            }

            IEnumerable<IDiagramItem> itemsToBringFront = this.graph.DiagramItems().Except(items);
            if (!itemsToBringFront.Any())
            {
                return;
            }

            // Every moved item gets the maximum z-index of the other items plus one. For example,
            // with other items at 0, 3 and 5, all moved items get 6 and keep their order among
            // themselves only through ties.
            int zIndex = itemsToBringFront.Max(i => i.ZIndex);

            CompositeCommand command = new CompositeCommand("Bring To Front", null, null, null);

            foreach (IDiagramItem item in items)
            {
                IDiagramItem currentItem = item;
                var newZIndex = zIndex + 1;
                var oldZIndex = item.ZIndex;

                command.AddCommand(
                    new UndoableDelegateCommand(
                        "Bring Forward",
                        s => currentItem.ZIndex = newZIndex,
                        s => currentItem.ZIndex = oldZIndex));
            }

            if (isUndoable)
            {
                this.Services.UndoRedoService.ExecuteCommand(command);
            }
            else
            {
                // The non-undoable path runs the composite directly, so no undo entry is created.
                // MergeItems uses this path.
                command.Execute(null);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a specific item is in the viewport or is just virtualized.
        /// </summary>
        /// <param name="item">The diagram item to be checked.</param>
        /// <returns>Whether the specific item is in the viewport.</returns>
        public bool IsInViewport(IDiagramItem item)
        {
            // Delegates to the virtualization service, which tracks which items are currently
            // realized.
            return this.Services.VirtualizationService.IsInViewport(item);
        }

        /// <summary>
        /// Notifies the service locator that the viewport offset has changed.
        /// </summary>
        public void OnViewportChanged()
        {
            // Items are re-virtualized for the new viewport before the scrollbars are refreshed.
            this.Services.VirtualizationService.Virtualize();

            this.graph.UpdateScrollbars();
        }

        /// <summary>
        /// Brings the referenced shapes to the front.
        /// </summary>
        /// <param name="items">The items to be Brought Forward.</param>
        /// <exception cref="ArgumentNullException">when items parameter is null.</exception>
        public void BringForward(IEnumerable<IDiagramItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (!items.Any())
            {
                return;
            }

            CompositeCommand command = new CompositeCommand("Bring Forward",null,null,null);
            foreach (IDiagramItem item in items)
            {
                IDiagramItem currentItem = item;
                // Each item moves up by one relative to its own z-index, not relative to the
                // others. Example: items at 2 and 7 become 3 and 8.
                var newZIndex = item.ZIndex + 1;
                var oldZIndex = item.ZIndex;
                command.AddCommand(
                    new UndoableDelegateCommand(
                        "Bring Forward",
                        s => currentItem.ZIndex = newZIndex,
                        s => currentItem.ZIndex = oldZIndex));
            }

            this.Services.UndoRedoService.ExecuteCommand(command);
        }

        /// <summary>
        /// Sends the given shapes to the back.
        /// </summary>
        /// <param name="itemsToSend">The items to send.</param>
        public void SendBackward(IEnumerable<IDiagramItem> itemsToSend)
        {
            CompositeCommand command = new CompositeCommand("Send Backward", null, null, null);
            // Each item moves down by one from its own z-index, as one undoable step. Unlike
            // BringForward, there is no null or empty check.
            foreach (IDiagramItem webItem in itemsToSend)
            {
                IDiagramItem currentItem = webItem;
                var newZIndex = webItem.ZIndex - 1;
                var oldZIndex = webItem.ZIndex;

                command.AddCommand(
                    new UndoableDelegateCommand(
                        "Bring Forward",
                        s => currentItem.ZIndex = newZIndex,
                        s => currentItem.ZIndex = oldZIndex));
            }

            this.Services.UndoRedoService.ExecuteCommand(command);
        }

        /// <summary>
        /// Nudges the current selection by the specified amount.
        /// </summary>
        /// <param name="amount">The amount to be nudged by.</param>
        public void Nudge(Point amount)
        {
            // An asynchronous drag command is created for the selected shapes and connections. It
            // is then completed at once with the target states, making the nudge one undoable
            // move.
            CompositeAsyncStateCommand nudgeCommand = this.Services.DraggingService.CreateAsyncDragCommand(this.Services.UndoRedoService, this.Services.SelectionService.SelectedShapes.Union<IDiagramItem>(this.Services.SelectionService.SelectedConnections));

            IEnumerable<object> newShapesInfo =
                (from s in this.Services.SelectionService.SelectedShapes
                 select new ShapeInfo(new Point(s.Position.X + amount.X, s.Position.Y + amount.Y), s.Bounds.ToSize(), s.RotationAngle)).OfType<object>();

            IEnumerable<IList<Point>> newConnectionsInfo =
                (from c in this.Services.SelectionService.SelectedConnections select OffsetIntermediatePoints(c, amount));

            nudgeCommand.Complete(true, newShapesInfo.Union(newConnectionsInfo));
        }

        /// <summary>
        /// Sends the shapes to the back.
        /// </summary>
        /// <param name="itemsToSend">Bring the referenced shape to the back.</param>
        public void SendToBack(IEnumerable<IDiagramItem> itemsToSend)
        {
            // An array input is used as is; any other sequence is enumerated once into an array so
            // it is not enumerated again.
            IDiagramItem[] shapesToSend = itemsToSend as IDiagramItem[] ?? itemsToSend.ToArray();

            var itemsToExceedZOrder = this.graph.DiagramItems().Except(shapesToSend);
            IDiagramItem[] items = itemsToExceedZOrder as IDiagramItem[] ?? itemsToExceedZOrder.ToArray();
            if (!items.Any())
            {
                return;
            }

            // Every sent item gets the minimum z-index of the remaining items minus one. Example:
            // others at 1, 4 and 9 means sent items get 0. If no other items exist, nothing
            // happens.
            int zIndex = items.Min(i => i.ZIndex);
            CompositeCommand command = new CompositeCommand("Send To Back", null, null, null);
            foreach (IDiagramItem item in shapesToSend)
            {
                IDiagramItem currentItem = item;
                var newZIndex = zIndex - 1;
                var oldZIndex = item.ZIndex;

                command.AddCommand(
                    new UndoableDelegateCommand(
                        "Send Backward",
                        s => currentItem.ZIndex = newZIndex,
                        s => currentItem.ZIndex = oldZIndex));
            }

            this.Services.UndoRedoService.ExecuteCommand(command);
        }
        
        /// <summary>
        /// Selects the specified item.
        /// </summary>
        /// <param name="selectedItem">The item to select.</param>
        /// <param name="addToExistingSelection">Indicates whether to add the given items to the existing selection.</param>
        public void SelectItem(IDiagramItem selectedItem, bool addToExistingSelection = false)
        {
            // In Single selection mode, adding to the selection is never allowed, so the item
            // replaces it. A null item clears the selection instead.
            bool isMultipleAllowed = this.graph.SelectionMode == SelectionMode.Single ? false : addToExistingSelection;
            if (selectedItem == null)
            {
                this.Services.SelectionService.ClearSelection();
            }
            else
            {
                this.Services.SelectionService.SelectItem(selectedItem, isMultipleAllowed);
            }
        }

        /// <summary>
        /// Deselects the specified item.
        /// </summary>
        /// <param name="deselectedItem">The item to deselect.</param>
        public void DeselectItem(IDiagramItem deselectedItem)
        {
            // A null argument clears the whole selection rather than being rejected.
            if (deselectedItem == null)
            {
                this.Services.SelectionService.ClearSelection();
            }
            else
            {
                this.Services.SelectionService.DeselectItem(deselectedItem);
            }
        }

        /// <summary>
        /// Adds the given items to the diagram, offsetting them relative to their origin or to a position.
        /// </summary>
        /// <param name="items">The items to be merged.</param>
        /// <param name="originId">The id of the diagram the items originate from.</param>
        /// <param name="usePosition">Whether the items are placed relative to the given position.</param>
        /// <param name="position">The position to use.</param>
        /// <param name="size">The size used to center the items around the position.</param>
        /// <returns>The merged items.</returns>
        public IEnumerable<IDiagramItem> MergeItems(IEnumerable<IDiagramItem> items, string originId, bool usePosition = false, Point position = new Point(), Size size = new Size())
        {
            // The first selected container that is not collapsed receives pasted top-level shapes,
            // except when placing at an explicit position.
            IContainerShape containerToUse = this.Services.SelectionService.SelectedShapes.OfType<IContainerShape>().FirstOrDefault(c => !c.IsCollapsed);
            
            // The composite's execute and undo steps increment and decrement the paste counter, so
            // an undone paste also rewinds the next offset.
            CompositeCommand command = new CompositeCommand("Paste Items", (x) => this.consequitivePasteCount++, (x) => this.consequitivePasteCount--, null);

            double left = 0;
            double top = 0;

            bool sameGraph = this.graph.Metadata.Id == originId;

            Rect itemsBounds = CommonExtensions.GetEnclosingBounds(items, false, true);

            if (!usePosition)
            {
                // Same diagram: the offset is snap size × paste count, for example SnapX 10 and
                // count 2 give 20. Another diagram: items move so their top-left lands on (SnapX,
                // SnapY), for example SnapX 10 and bounds X 250 give left = −240.
                left = sameGraph ? this.graph.SnapX * consequitivePasteCount : this.graph.SnapX - itemsBounds.TopLeft.X;
                top = sameGraph ? this.graph.SnapY * consequitivePasteCount : this.graph.SnapY - itemsBounds.TopLeft.Y;
            }
            else
            {
                // When the items' bounds sit at 0 within a tolerance of 1e-6, the position itself
                // is used as the offset. Otherwise the offset is the position minus the bounds.
                left = Math.Abs(itemsBounds.X) > Utils.Epsilon ? position.X - itemsBounds.X : position.X;
                top = Math.Abs(itemsBounds.Y) > Utils.Epsilon ? position.Y - itemsBounds.Y : position.Y;
                
                if (!size.IsEmpty)
                {
                    // A non-empty size overrides the earlier offset with position minus half the
                    // size. Example: position (300,200) and size 100×60 give an offset of
                    // (250,170), which is added to each shape's position.
                    left = position.X - size.Width / 2;
                    top = position.Y - size.Height / 2;
                }
            }

            foreach (IDiagramItem item in items)
            {
                IShape shape = item as IShape;
                if (shape != null)
                {
                    command.AddCommand(this.CreateUndoableAddCommand(shape));
                    // Only shapes without a parent container are put into the target container.
                    // The model item is used when there is one, otherwise the shape itself.
                    if (!usePosition && containerToUse != null && shape.ParentContainer == null)
                    {
                        object itemToAdd = this.GetItemFromContainer(item) ?? shape;
                        command.AddCommand(CreateUndoableAddCommand(containerToUse, itemToAdd));
                    }

                    if (shape.ParentContainer == null)
                    {
                        // Only top-level shapes are shifted. Shapes inside a container keep their
                        // stored positions.
                        shape.Position = shape.Position.Add(new Point(left, top));
                    }
                }
                else
                {
                    IConnection connection = item as IConnection;
                    if (connection != null)
                    {
                        // Only free ends are shifted; an end attached to a shape follows that
                        // shape.
                        if (connection.Source == null)
                        {
                            connection.StartPoint = connection.StartPoint.Add(new Point(left, top));
                        }

                        if (connection.Target == null)
                        {
                            connection.EndPoint = connection.EndPoint.Add(new Point(left, top));
                        }

                        if (connection.ConnectionType == ConnectionType.Bezier)
                        {
                            // Bezier connections shift only their first two connection points.
                            connection.ConnectionPoints[0] = connection.ConnectionPoints[0].Add(new Point(left, top));
                            connection.ConnectionPoints[1] = connection.ConnectionPoints[1].Add(new Point(left, top));
                        }

                        if (connection.ConnectionType != ConnectionType.Bezier && connection.ConnectionPoints.Any())
                        {
                            // Other connection types shift every intermediate point by the same
                            // offset.
                            for (int index = 0; index < connection.ConnectionPoints.Count; index++)
                            {
                                connection.ConnectionPoints[index] = connection.ConnectionPoints[index].Add(new Point(left, top));
                            }
                        }
                        // The route is recomputed before the add command is built, so the
                        // connection enters the diagram with its shifted geometry.
                        connection.Update(false);
                        command.AddCommand(this.CreateUndoableAddCommand(connection));
                    }
                }
            }

            // The command runs only if it holds something, so an empty paste neither adds an undo
            // entry nor advances the paste counter.
            if (command.Commands.Any())
            {
                this.Services.UndoRedoService.ExecuteCommand(command);
            }

            // select only the parent group                
            IEnumerable<IGroup> allParentGroups = items.Select(i => i.ParentGroup).Distinct();
            // For each pasted item in a group, the chain is walked to the outermost group. The
            // inner groups are deselected and only the outermost one is selected.
            foreach (IGroup item in allParentGroups)
            {
                if (item != null)
                {
                    IGroup group = item;
                    while(group.ParentGroup != null)
                    {
                        group.IsSelected = false;
                        group = group.ParentGroup;
                    }

                    group.IsSelected = true;
                }
            }

            // The pasted items replace the current selection and are raised above everything else
            // without a separate undo entry.
            this.Services.SelectionService.SelectItems(items, false);
            this.BringToFront(items, false);

            return items;
        }

        /// <summary>
        /// Shifts the points of non-Bezier connections directly on the connection and reroutes it.
        /// It always returns the full point list, which is the nudge target for that connection.
        /// </summary>
        private static IList<Point> OffsetIntermediatePoints(IConnection connection, Point amount)
        {
            if (connection.ConnectionType != ConnectionType.Bezier && connection.ConnectionPoints.Any())
            {
                for (int index = 0; index < connection.ConnectionPoints.Count; index++)
                {
                    connection.ConnectionPoints[index] = new Point(connection.ConnectionPoints[index].X + amount.X, connection.ConnectionPoints[index].Y + amount.Y);
                }

                connection.Update(false);
            }

            return ConnectionUtilities.AllPoints(connection);
        }
        
        private void DeleteItemsInternal(IEnumerable<IDiagramItem> itemsToDelete, bool isUndoable, bool isCut)
        {
            if (isUndoable)
            {
                // Undoable deletion does nothing when the bound source is not observable, matching
                // the null that CreateUndoableRemoveCommand returns in that mode.
                if (this.graph.GraphSource != null && this.ObservableGraphSource == null)
                {
                    return;
                }

                CompositeCommand command = new CompositeCommand(isCut ? "Cut Items" : "Delete Items",null,null,null);

                var containers = itemsToDelete.OfType<IContainerShape>();
                // Container shapes are removed before plain shapes, and connections last. Except
                // keeps containers from also being handled as plain shapes.
                var shapes = itemsToDelete.OfType<IShape>().Except(containers);
                var connections = itemsToDelete.OfType<IConnection>();

                foreach (var shapeRemoveCommand in containers.ToList().Select(c => this.CreateUndoableRemoveCommand(c)))
                {
                    command.AddCommand(shapeRemoveCommand);
                }

                foreach (var shapeRemoveCommand in shapes.ToList().Select(s => this.CreateUndoableRemoveCommand(s)))
                {
                    command.AddCommand(shapeRemoveCommand);
                }

                foreach (var connection in connections.ToList())
                {
                    var currentConnection = connection;
                    command.AddCommand(this.CreateUndoableRemoveCommand(currentConnection));
                }

                this.Services.UndoRedoService.ExecuteCommand(command);
            }
            else
            {
                // The non-undoable path removes shapes and then connections immediately, one by
                // one, with no undo entry.
                foreach (IShape shape in itemsToDelete.OfType<IShape>().ToList())
                {
                    this.RemoveShape(shape);
                }

                foreach (var connection in itemsToDelete.OfType<IConnection>().ToList())
                {
                    this.RemoveConnection(connection);
                }
            }
        }

        /// <summary>
        /// Forces the manipulation adorner to be reposition.
        /// </summary>
        private void RefreshManipulationAdorner()
        {
            // NaN resets the adorner's angle before its bounds are recomputed from the current
            // selection, honouring the graph's virtualization setting.
            this.Services.AdornerService.UpdateAdornerAngle(double.NaN);
            this.Services.AdornerService.UpdateAdornerBounds(this.Services.SelectionService.GetSelectionBounds(this.graph.IsVirtualizing, false));
        }

        /// <summary>
        /// Performs selection based on Tab key.
        /// </summary>
        private void PerformTabSelection()
        {
            // Nothing happens when the diagram is empty or selection is disabled.
            if ((this.graph.Shapes.Count == 0 && this.graph.Connections.Count == 0) || this.graph.SelectionMode == SelectionMode.None)
            {
                return;
            }

            // Items are ordered top to bottom by Y position. Holding Shift adds the next item
            // instead of moving the selection.
            List<IDiagramItem> orderedItems = this.graph.DiagramItems().OrderBy(s => s.Position.Y).ToList();
            bool addToSelection = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            this.Services.SelectionService.SelectNextItem(orderedItems, addToSelection);
        }

        /// <summary>
        /// Every command built in this class is run through here or straight through the undo/redo
        /// service, so each one lands on the undo stack.
        /// </summary>
        private void ExecuteUndoableCommand(ICommand command)
        {
            this.Services.UndoRedoService.ExecuteCommand(command);
        }

        private void AttachConnectionEvents(IConnection connection)
        {
            connection.PropertyChanged += this.OnConnectionPropertyChanged;
            connection.ManipulationPointActivated += this.OnConnectionManipulationPointActivated;
            // The ParentGroupChanged handler belongs to the group service current at attach time.
            // DetachConnectionEvents removes that same handler, so the two calls must stay paired.
            connection.ParentGroupChanged += this.Services.GroupService.OnItemParentGroupChanged;
        }

        private void AttachShapeEvents(IDiagramItem shape)
        {
            shape.PropertyChanged += this.OnShapePropertyChanged;
            // Same as for connections, minus the manipulation-point hook that only connections
            // have.
            shape.ParentGroupChanged += this.Services.GroupService.OnItemParentGroupChanged;
        }

        private void DetachConnectionEvents(IConnection connection)
        {
            connection.PropertyChanged -= this.OnConnectionPropertyChanged;
            connection.ManipulationPointActivated -= this.OnConnectionManipulationPointActivated;
            connection.ParentGroupChanged -= this.Services.GroupService.OnItemParentGroupChanged;
        }

        private void DetachShapeEvents(IDiagramItem shape)
        {
            shape.PropertyChanged -= this.OnShapePropertyChanged;
            shape.ParentGroupChanged -= this.Services.GroupService.OnItemParentGroupChanged;
        }

        /// <summary>
        /// Reroutes every connection attached to the shape and reports whether any of them is
        /// selected. During a manipulation, selected connections are skipped, and the others are
        /// updated with the manipulation flag passed through.
        /// </summary>
        private bool UpdateConnectionsAndCheckForSelection(IShape shape)
        {
            bool removedConnectionWasaSelected = false;
            foreach (var connection in this.graph.GetConnectionsForShape(shape))
            {
                if (this.IsServiceManipulating == false || !connection.IsSelected)
                {
                    connection.Update(this.IsServiceManipulating);
                }

                removedConnectionWasaSelected = removedConnectionWasaSelected || connection.IsSelected;
            }

            return removedConnectionWasaSelected;
        }

        private void UpdateConnectionModels(IConnection connection, string propertyName)
        {
            // Copies the new endpoint's model item onto the link model. Connections without a link
            // model are left alone.
            if (propertyName == "Source")
            {
                ILink link = this.containerGenerator.ItemFromContainer(connection) as ILink;
                if (link != null)
                {
                    link.Source = this.containerGenerator.ItemFromContainer(connection.Source);
                }
            }
            else if (propertyName == "Target")
            {
                ILink link = this.containerGenerator.ItemFromContainer(connection) as ILink;
                if (link != null)
                {
                    link.Target = this.containerGenerator.ItemFromContainer(connection.Target);
                }
            }
        }
        #endregion       

        internal static IsolatedStorageFile GetIsolatedStoreOverride()
        {
            // Returns the user-scoped isolated store of this assembly.
            return IsolatedStorageFile.GetUserStoreForAssembly();
        }
    }
}
