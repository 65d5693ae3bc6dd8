using System;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents an DiagramLayoutEventArgs
    /// that stores the new and the old layout
    /// </summary>
    public class DiagramLayoutEventArgs : EventArgs
    {
        /// <summary>
        /// Basic constructor for the DiagramLayoutEventArgs.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="settings"></param>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        public DiagramLayoutEventArgs(LayoutType type, object settings, DiagramLayoutState oldState, DiagramLayoutState newState)
        {
            // LayoutSettings is untyped; its actual type depends on LayoutType. The states are
            // stored as passed.
            this.OldState = oldState;
            this.NewState = newState;
            this.LayoutSettings = settings;
            this.LayoutType = type;
        }

        /// <summary>
        /// Gets the layout type, which has raised the event.
        /// </summary>
        public LayoutType LayoutType { get; private set; }

        /// <summary>
        /// Gets the layout settings object.
        /// </summary>
        public object LayoutSettings { get; private set; }

        /// <summary>
        /// Gets the old state of the diagram shapes before theie layout nodes are changed(if any).
        /// </summary>
        public DiagramLayoutState OldState { get; private set; }

        /// <summary>
        /// Gets the new (current) state of the diagram shapes.
        /// </summary>
        public DiagramLayoutState NewState { get; private set; }
    }
}
