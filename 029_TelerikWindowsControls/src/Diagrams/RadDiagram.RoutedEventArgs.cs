using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Represents the event data for the events that are changing the state of a single connector.
    /// </summary>
    public sealed class ConnectorRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// One flag covers both roles: a connector event is either attach as source or attach as
        /// target, never both.
        /// </summary>
        private readonly bool attachAsSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="attachSource">if set to <c>true</c> [attach source].</param>
        public ConnectorRoutedEventArgs(RoutedEvent routedEvent, IConnection connection, IShape shape, bool attachSource)
            : base(routedEvent)
        {
            this.Connection = connection;
            this.Shape = shape;
            this.attachAsSource = attachSource;
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        public IConnection Connection { get; private set; }

        /// <summary>
        /// Gets the shape.
        /// </summary>
        public IShape Shape { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [attach as source].
        /// </summary>
        public bool AttachAsSource
        {
            get
            {
                return this.attachAsSource;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [attach as target].
        /// </summary>
        public bool AttachAsTarget
        {
            get
            {
                // Always the negation of AttachAsSource.
                return !this.attachAsSource;
            }
        }
    }

    /// <summary>
    /// Represents the event data for the serialization of the diagram.
    /// </summary>
    public sealed class DiagramSerializationRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DiagramSerializationRoutedEventArgs class. 
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="graph">The graph.</param>
        /// <param name="serializationInfo">The serialization info.</param>
        public DiagramSerializationRoutedEventArgs(RoutedEvent routedEvent, IGraph graph, SerializationInfo serializationInfo)
            : base(routedEvent, graph)
        {
            // The graph is passed to the base as the event source. The serialization info is
            // stored as given, null included.
            this.SerializationInfo = serializationInfo;
        }

        /// <summary>
        /// Gets the serialization information.
        /// </summary>
        public SerializationInfo SerializationInfo { get; private set; }
    }

    /// <summary>
    /// Represents the event data occured during command execution.
    /// </summary>
    public sealed class CommandRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="command">The command.</param>
        /// <param name="action">The action.</param>
        public CommandRoutedEventArgs(RoutedEvent routedEvent, ICommand command, ExecuteAction action)
            : base(routedEvent)
        {
            // Command has a public setter, so a handler can replace it after construction.
            // ExecuteAction cannot change.
            this.ExecuteAction = action;
            this.Command = command;
        }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        public ICommand Command { get; set; }
       
        /// <summary>
        /// Gets the execute action.
        /// </summary>
        public ExecuteAction ExecuteAction { get; private set; }
    }

    /// <summary>
    /// Represents the event data for the events that are changing the state of a single connection.
    /// </summary>
    public class ConnectionRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="connection">The connection.</param>
        public ConnectionRoutedEventArgs(RoutedEvent routedEvent, IConnection connection)
            : base(routedEvent)
        {
            // Unlike ConnectionSerializationRoutedEventArgs, the connection is not passed to the
            // base as the event source.
            this.Connection = connection;
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        public IConnection Connection { get; private set; }
    }

    /// <summary>
    /// Represents the event data for the serialization of the diagram.
    /// </summary>
    public sealed class ConnectionSerializationRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSerializationRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="serializationInfo">The serialization info.</param>
        public ConnectionSerializationRoutedEventArgs(RoutedEvent routedEvent, IConnection connection, SerializationInfo serializationInfo)
            : base(routedEvent, connection)
        {
            // Here the connection is also handed to the base as the event source.
            this.SerializationInfo = serializationInfo;
        }

        /// <summary>
        /// Gets the serialization information.
        /// </summary>
        public SerializationInfo SerializationInfo { get; private set; }
    }

    /// <summary>
    /// Represents the event data for the events that are changing the state of a group of items and are moving the items.
    /// </summary>
    public sealed class DragRoutedEventArgs : ItemsManipulationRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DragRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The RoutedEvent associated with this RoutedEventArgs.</param>
        /// <param name="items">The items of interest for this event.</param>
        public DragRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items)
            : this(routedEvent, items, new Point(), new Point())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DragRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The RoutedEvent associated with this RoutedEventArgs.</param>
        /// <param name="items">The items of interest for this event.</param>
        /// <param name="oldPosition">The previous position.</param>
        /// <param name="newPosition">The new position.</param>
        public DragRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items, Point oldPosition, Point newPosition)
            : base(routedEvent, items, newPosition)
        {
            // The base receives the new position as the mouse position, so only the start position
            // is kept here. The short constructor passes (0,0) for both.
            this.StartMousePosition = oldPosition;
        }

        /// <summary>
        /// Gets the starting mouse position of the sources.
        /// </summary>
        public Point StartMousePosition { get; private set; }
    }

    /// <summary>
    /// Represents the event data for the events that occur when the diagram's collections are changed.
    /// </summary>
    public class DiagramItemsChangedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DiagramItemsChangedEventArgs class. 
        /// </summary>
        /// <param name="routedEvent">The RoutedEvent associated with this RoutedEventArgs.</param>
        /// <param name="newItems">The new items.</param>
        /// <param name="oldItems">The old items.</param>
        /// <param name="action">The action.</param>
        public DiagramItemsChangedEventArgs(RoutedEvent routedEvent, IEnumerable newItems = null, IEnumerable oldItems = null, NotifyCollectionChangedAction action = NotifyCollectionChangedAction.Reset)
            : base(routedEvent)
        {
            this.RoutedEvent = routedEvent;
            // A null collection becomes an empty sequence, so handlers can always enumerate.
            // OfType<object> skips null elements and is lazy, so each enumeration reads the passed
            // collection as it is then. Example: [a, null, b] yields a, b.
            this.NewItems = newItems != null ? newItems.OfType<object>() : Enumerable.Empty<object>();
            this.OldItems = oldItems != null ? oldItems.OfType<object>() : Enumerable.Empty<object>();
            // With all defaults, the action is Reset and both sequences are empty.
            this.Action = action;
        }

        /// <summary>
        /// Gets the new items.
        /// </summary>
        public IEnumerable<object> NewItems { get; private set; }
    
        /// <summary>
        /// Gets the old items.
        /// </summary>
        public IEnumerable<object> OldItems { get; private set; }
  
        /// <summary>
        /// Gets the action.
        /// </summary>
        public NotifyCollectionChangedAction Action { get; private set; }
    }

    /// <summary>
    /// Represents the event data for the events that are changing the state of a group of diagram's items and are resizing the items.
    /// </summary>
    public sealed class ResizeRoutedEventArgs : ItemsManipulationRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResizeRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The RoutedEvent associated with this RoutedEventArgs.</param>
        /// <param name="items">The items of interest for this event.</param>
        public ResizeRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items)
            : this(routedEvent, items, new Rect(), new Point())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResizeRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The RoutedEvent associated with this RoutedEventArgs.</param>
        /// <param name="items">The source of the event.</param>
        /// <param name="newBounds">The new bounds.</param>
        /// <param name="mousePosition">The mouse position.</param>
        public ResizeRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items, Rect newBounds, Point mousePosition)
            : base(routedEvent, items, mousePosition)
        {
            // The short constructor passes new Rect(), a zero-size rectangle at the origin, not
            // Rect.Empty.
            this.NewBounds = newBounds;
        }

        /// <summary>
        /// Gets the new bounds
        /// </summary>
        public Rect NewBounds { get; private set; }   
    }

    /// <summary>
    /// Represents the event data for the events that are changing the state of a group of diagram's items and are rotating the items.
    /// </summary>
    public sealed class RotateRoutedEventArgs : ItemsManipulationRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RotateRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="items">The items of interest for this event.</param>
        public RotateRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items)
            : this(routedEvent, items, new Point()) 
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RotateRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="items">The items of interest for this event.</param>
        /// <param name="mousePosition">The new position.</param>
        public RotateRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items, Point mousePosition)
            : this(routedEvent, items, 0, 0, mousePosition)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RotateRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="items">The items of interest for this event.</param>
        /// <param name="oldAngle">The old angle.</param>
        /// <param name="newAngle">The new angle.</param>
        /// <param name="mousePosition">The mouse position.</param>
        public RotateRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items, double oldAngle, double newAngle, Point mousePosition)
            : base(routedEvent, items, mousePosition)
        {
            // The shorter constructors pass 0 for both angles and, if no position is given, (0,0)
            // for the mouse position.
            this.OldAngle = oldAngle;
            this.NewAngle = newAngle;
        }

        /// <summary>
        /// Gets the old angle.
        /// </summary>
        public double OldAngle { get; private set; }

        /// <summary>
        /// Gets the new angle.
        /// </summary>
        public double NewAngle { get; private set; }
    }

    /// <summary>
    /// Represents the event data for the events that are changing the state of a single shape.
    /// </summary>
    public class ShapeRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The RoutedEvent associated with this RoutedEventArgs.</param>
        /// <param name="shape">The shape.</param>
        public ShapeRoutedEventArgs(RoutedEvent routedEvent, IShape shape)
            : base(routedEvent)
        {
            // The shape is stored here only. The base gets no event source from this constructor.
            this.Shape = shape;
        }

        /// <summary>
        /// Gets the shape.
        /// </summary>
        public IShape Shape { get; private set; }
    }

    /// <summary>
    /// Represents the event data for the serialization of the shape.
    /// </summary>
    public sealed class ShapeSerializationRoutedEventArgs : ShapeRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeSerializationRoutedEventArgs" /> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="serializationInfo">The serialization info.</param>
        public ShapeSerializationRoutedEventArgs(RoutedEvent routedEvent, IShape shape, SerializationInfo serializationInfo)
            : base(routedEvent, shape)
        {
            // The shape reaches the base class only as ShapeRoutedEventArgs.Shape, not as the
            // event source.
            this.SerializationInfo = serializationInfo;
        }

        /// <summary>
        /// Gets the serialization information.
        /// </summary>
        public SerializationInfo SerializationInfo { get; private set; }
    }
}
