namespace Telerik.Windows.Controls.Diagrams
{
    using System.Collections.Generic;
    using System.Windows;

    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Diagram item manipulation event arguments.
    /// </summary>
    public class ItemsManipulationRoutedEventArgs : DiagramItemsRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemsManipulationRoutedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="items">The items.</param>
        public ItemsManipulationRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items)
            : this(routedEvent, items, default(Point))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemsManipulationRoutedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="items">The items.</param>
        /// <param name="mousePosition">The mouse position.</param>
        public ItemsManipulationRoutedEventArgs(RoutedEvent routedEvent, IEnumerable<IDiagramItem> items, Point mousePosition)
            : base(routedEvent, items)
        {
            // The position is stored as given; the shown code does not say which coordinate space
            // it is in.
            this.MousePosition = mousePosition;
        }

        /// <summary>
        /// Gets the mouse position.
        /// </summary>
        public Point MousePosition { get; private set; }
    }
}
