/*
 * Packages one step of a connection-point manipulation as routed event arguments: the edit point,
 * the connector involved and the pointer position, plus the connection and shape derived from
 * them. The routed event is passed in, so this one argument type can serve several events.
 */
using System.Diagnostics;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Routed event arguments describing the manipulation of a connection point.
    /// </summary>
    [DebuggerDisplay("Type: {ManipulationStatus}")]
    public sealed class ManipulationRoutedEventArgs : Telerik.Windows.RadRoutedEventArgs
    {
        /// <summary>
        /// Connection is taken from manipulationPoint and Shape from connector. Each stays null
        /// when its source is null, so handlers must check both.
        /// </summary>
        public ManipulationRoutedEventArgs(RoutedEvent routedEvent, IConnectionEditPoint manipulationPoint, IConnector connector, Point currentPosition, ManipulationStatus status)
            : base(routedEvent)
        {
            this.ManipulationPoint = manipulationPoint;
            this.Connection = manipulationPoint != null ? manipulationPoint.Connection : null;
            this.Connector = connector;
            this.Shape = connector != null ? connector.Shape : null;
            this.ManipulationStatus = status;
            this.CurrentPosition = currentPosition;
        }

        public IConnection Connection { get; private set; }

        public IConnectionEditPoint ManipulationPoint { get; private set; }

        public IShape Shape { get; private set; }

        public Point CurrentPosition { get; private set; }

        /// <summary>
        /// The DebuggerDisplay attribute on the class shows this value in the debugger.
        /// </summary>
        public ManipulationStatus ManipulationStatus { get; private set; }

        public IConnector Connector { get; private set; }
    }
}
