namespace Telerik.Windows.Controls.Diagrams
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Event arguments for a change of the diagram items.
    /// </summary>
    public class DiagramItemsChangingEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramItemsChangingEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="newItems">The new diagram items.</param>
        /// <param name="oldItems">The old diagram items.</param>
        /// <param name="action">The action performed.</param>
        public DiagramItemsChangingEventArgs(RoutedEvent routedEvent, IEnumerable newItems = null, IEnumerable oldItems = null, NotifyCollectionChangedAction action = NotifyCollectionChangedAction.Reset)
            : base(routedEvent)
        {
            this.RoutedEvent = routedEvent;
            // Null collections become empty sequences, so handlers never see null; items are kept
            // lazily through OfType, not copied.
            this.NewItems = newItems != null ? newItems.OfType<object>() : Enumerable.Empty<object>();
            this.OldItems = oldItems != null ? oldItems.OfType<object>() : Enumerable.Empty<object>();
            // Defaults to Reset when no action is given.
            this.Action = action;
        }

        /// <summary>
        /// Gets the new items.
        /// </summary>
        /// <value>The new items.</value>
        public IEnumerable<object> NewItems { get; private set; }

        /// <summary>
        /// Gets the old items.
        /// </summary>
        /// <value>The old items.</value>
        public IEnumerable<object> OldItems { get; private set; }

        /// <summary>
        /// Gets the performed action.
        /// </summary>
        /// <value>The action.</value>
        public NotifyCollectionChangedAction Action { get; private set; }
    }
}
