namespace Telerik.Windows.Diagrams.Core
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Describes a selection change; a handler of the preview can cancel it through Handled.
    /// </summary>
    public class DiagramSelectionChangedEventArgs : SelectionEventArgs
    {
        public DiagramSelectionChangedEventArgs(IList removedItems, IList addedItems)
            : base(removedItems, addedItems)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the change is cancelled.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Describes a rotation of items.
    /// </summary>
    public class RotatingEventArgs : DiagramItemsEventArgs
    {
        public RotatingEventArgs(IEnumerable<IDiagramItem> items, double oldAngle, double newAngle, Point mousePosition)
            : base(items)
        {
            this.OldAngle = oldAngle;
            this.NewAngle = newAngle;
            this.MousePosition = mousePosition;
        }

        public double OldAngle { get; private set; }

        public double NewAngle { get; private set; }

        public Point MousePosition { get; private set; }
    }

    /// <summary>
    /// Describes the saving or loading of an item with its record.
    /// </summary>
    public class SerializationEventArgs<T> : GenericEventArgs<T>
    {
        public SerializationEventArgs(T entity, SerializationInfo serializationInfo)
            : base(entity)
        {
            this.SerializationInfo = serializationInfo;
        }

        public SerializationInfo SerializationInfo { get; private set; }
    }

    /// <summary>
    /// Describes the activation of a connection's manipulation point.
    /// </summary>
    public class ManipulationPointActivatedEventArgs<T> : GenericEventArgs<T>
    {
        public ManipulationPointActivatedEventArgs(T manipulationPoint)
            : base(manipulationPoint)
        {
        }
    }
}
