/*
 * Lets a connection's source end be moved and then undone and redone. The constructor records the
 * connection's current source connector and start point, so it must be built before the source
 * changes. Execute either attaches a new source connector or leaves the source end free at a given
 * point. Undo restores the recorded connector or point in the same way. Caller-supplied undo and
 * redo delegates, when present, replace the built-in steps completely.
 */
using System;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class ChangeSourceCommand : GraphCommandBase
    {
        private readonly Action<IConnection> undoAction;
        private readonly Action<IConnection> redoAction;
        private readonly IConnector oldSourceConnector;
        private readonly IConnection connection;
        private readonly Point oldSourcePoint;
        /// <summary>
        /// New source connector; when null, Execute frees the source end at newSourcePoint instead
        /// of attaching.
        /// </summary>
        private readonly IConnector sourceConnector;    // helper  for sourceconnector
        /// <summary>
        /// Not readonly because Execute overwrites it with the start point reached after attaching.
        /// </summary>
        private Point newSourcePoint;

        /// <summary>
        /// If neither a connector nor a point is passed, newSourcePoint stays default(Point), so
        /// Execute puts the start point at (0,0).
        /// </summary>
        public ChangeSourceCommand(IConnection connection, IConnector sourceConnector = null, Point newSourcePoint = default(Point), Action<IConnection> undoAction = null, Action<IConnection> redoAction = null)
            : base ("Change Source")
        {
            this.sourceConnector = sourceConnector;
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            this.connection = connection;
            this.sourceConnector = sourceConnector;

            // The old connector and point are read now, before any change, so Undo can return to
            // the state at construction time.
            this.oldSourceConnector = this.connection.SourceConnectorResult;
            this.oldSourcePoint = this.connection.StartPoint;

            this.newSourcePoint = newSourcePoint;
            this.undoAction = undoAction;
            this.redoAction = redoAction;
        }

        public override void Execute(object state = null)
        {
            // A redo delegate takes over entirely; neither the connector nor the point is applied.
            if (this.redoAction != null)
            {
                this.redoAction(this.connection);
                return;
            }

            if (this.sourceConnector != null)
            {
                this.connection.Attach(this.sourceConnector, null);
                // The resulting start point is kept, so the field holds where the end actually
                // landed.
                this.newSourcePoint = this.connection.StartPoint;
                return;
            }

            this.connection.Source = null;
            this.connection.StartPoint = this.newSourcePoint;
            // Update runs only after Source and StartPoint are both set, so the path uses the new
            // free end.
            this.connection.Update(false);
        }

        public override void Redo()
        {
            this.Execute();
        }

        public override void Undo(object state = null)
        {
            if (this.undoAction != null)
            {
                this.undoAction(this.connection);
                return;
            }

            // A connection that had a source connector is reattached to it; the saved point is
            // used only when there was none.
            if (this.oldSourceConnector != null)
            {
                this.connection.Attach(this.oldSourceConnector, null);
                return;
            }

            this.connection.Source = null;
            this.connection.StartPoint = this.oldSourcePoint;
            this.connection.Update(false);
        }
    }
}
