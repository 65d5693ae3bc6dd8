namespace Telerik.Windows.Controls.Diagrams
{
    using System.Collections.Generic;
    using System.Windows;

    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Base routed event arguments for diagram item specific events.
    /// </summary>
    public abstract class DiagramItemsRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramItemsRoutedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="items">The diagram items for which the event is triggered.</param>
        protected DiagramItemsRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items)
        {
            // Items are stored as given, and may be null.
            this.Items = items;
            this.RoutedEvent = routedEvent;
        }

        /// <summary>
        /// Gets the items for which the event is triggered.
        /// </summary>
        public IEnumerable<IDiagramItem> Items { get; internal set; }
    }
}
