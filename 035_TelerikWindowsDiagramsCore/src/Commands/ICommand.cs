namespace Telerik.Windows.Diagrams.Core
{
    using System;

    /// <summary>
    /// Represents an undoable command of the diagram.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Executes the command.
        /// </summary>
        void Execute(object state = null);

        /// <summary>
        /// Undoes the command.
        /// </summary>
        void Undo(object state = null);

        /// <summary>
        /// Redoes the command.
        /// </summary>
        void Redo();

        /// <summary>
        /// Determines whether the command can execute with the given state.
        /// </summary>
        bool CanExecute(object state = null);
    }

    /// <summary>
    /// Represents a command that enters the undo history only when it is completed.
    /// </summary>
    public interface IAsyncStateCommand : ICommand
    {
        /// <summary>
        /// Occurs when the command was completed.
        /// </summary>
        event EventHandler Completed;

        /// <summary>
        /// Gets a value indicating whether the command was committed.
        /// </summary>
        bool IsCommited { get; }

        /// <summary>
        /// Completes the command, committing or dropping it.
        /// </summary>
        void Complete(bool commit, object state);
    }
}
