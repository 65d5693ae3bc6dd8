namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents an event args with ICommand Entity and ExecuteAction properties
    /// </summary>
    public class CommandEventArgs : GenericEventArgs<ICommand>
    {
        /// <summary>
        /// Initializes a new instance of the CommandEventArgs class.
        /// </summary>
        /// <param name="entity">The event entity</param>
        /// <param name="action">The ExecuteAction of the event</param>
        public CommandEventArgs(ICommand entity, ExecuteAction action)
            : base(entity)
        {
            // Fixed at construction and unaffected by handlers.
            this.ExecuteAction = action;
        }
        /// <summary>
        /// Gets the ExecuteAction of the event
        /// </summary>
        public ExecuteAction ExecuteAction { get; private set; }
    }

    /// <summary>
    /// Represents a cancellable 'Command' event args.
    /// </summary>
    public class CancellableCommandEventArgs : CommandEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the CancellableCommandEventArgs class.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="action"></param>
        public CancellableCommandEventArgs(ICommand entity, ExecuteAction action)
            : base(entity, action)
        {

        }

        /// <summary>
        /// Gets or sets whether the 'Command' will be canceled.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
