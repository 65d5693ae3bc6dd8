/*
 * Lets a connection's target end be moved and then undone and redone, mirroring the source command
 * for the end side. The constructor records the connection's current target connector and end
 * point, so it must be built before the target changes. Execute attaches a new target connector,
 * or leaves the target end free at a given point and updates the connection. Undo restores the
 * recorded connector or point. Undo and redo delegates, when supplied, replace these built-in
 * steps.
 */
using System;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class ChangeTargetCommand : GraphCommandBase
    {
        private readonly Action<IConnection> undoAction;
        private readonly Action<IConnection> redoAction;
        private readonly IConnector oldTargetConnector;
        private readonly IConnection connection;
        private readonly Point oldTargetPoint;
        /// <summary>
        /// New target connector; when null, Execute frees the target end at newTargetPoint instead
        /// of attaching.
        /// </summary>
        private readonly IConnector targetConnector;    // helper  for targetconnector
        private Point newTargetPoint;

        /// <summary>
        /// If both targetConnector and newTargetPoint are omitted, Execute moves the free end to
        /// (0,0), the default Point.
        /// </summary>
        public ChangeTargetCommand(IConnection connection, IConnector targetConnector = null, Point newTargetPoint = default(Point), Action<IConnection> undoAction = null, Action<IConnection> redoAction = null)
            : base("Change Target")
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            this.connection = connection;

            this.targetConnector = targetConnector;
            // Captured before any change so Undo can restore the target as it was when the command
            // was created.
            this.oldTargetConnector = this.connection.TargetConnectorResult;
            this.oldTargetPoint = this.connection.EndPoint;

            this.newTargetPoint = newTargetPoint;
            this.undoAction = undoAction;
            this.redoAction = redoAction;
        }

        public override void Execute(object state = null)
        {
            if (this.redoAction != null)
            {
                this.redoAction(this.connection);
                return;
            }

            if (this.targetConnector != null)
            {
                // The first argument is null because only the target side is being changed.
                this.connection.Attach(null, this.targetConnector);
                // Stores the end point reached after attaching, so the field reflects the real
                // result.
                this.newTargetPoint = this.connection.EndPoint;
                return;
            }

            this.connection.Target = null;
            this.connection.EndPoint = this.newTargetPoint;
            // Update is called only after both Target and EndPoint are set.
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

            // Reattaching the old connector takes priority; the stored end point applies only to a
            // previously free end.
            if (this.oldTargetConnector != null)
            {
                this.connection.Attach(null, this.oldTargetConnector);
                return;
            }

            this.connection.Target = null;
            this.connection.EndPoint = this.oldTargetPoint;
            this.connection.Update(false);
        }
    }
}
