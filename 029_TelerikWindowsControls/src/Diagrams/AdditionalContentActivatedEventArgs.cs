namespace Telerik.Windows.Controls.Diagrams
{
    using System.Collections.Generic;
    using System.Windows;

    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Event arguments for <see cref="RadDiagram.AdditionalContentActivated"/>.
    /// </summary>
    public class AdditionalContentActivatedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdditionalContentActivatedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        public AdditionalContentActivatedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
            // Sets the routed event again after the base constructor.
            this.RoutedEvent = routedEvent;
        }

        /// <summary>
        /// Gets or sets the items for which the event is triggered.
        /// </summary>
        public IEnumerable<IDiagramItem> ContextItems { get; set; }
    }
}
