namespace Telerik.Windows.Diagrams.Core
{
    using System;

    /// <summary>
    /// Represents an undoable command built from delegates.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name:{Name}")]
    public class UndoableDelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Action<object> undo;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoableDelegateCommand"/> class.
        /// </summary>
        public UndoableDelegateCommand(string name, Action<object> execute = null, Action<object> undo = null, Predicate<object> canExecute = null)
        {
            this.Name = name;
            this.execute = execute;
            this.undo = undo;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Runs the execute delegate with the given state.
        /// </summary>
        public virtual void Execute(object state = null)
        {
            if (this.execute != null)
            {
                this.execute(state);
            }
        }

        /// <summary>
        /// Runs the undo delegate with the given state.
        /// </summary>
        public virtual void Undo(object state = null)
        {
            if (this.undo != null)
            {
                this.undo(state);
            }
        }

        /// <summary>
        /// Runs the execute delegate again.
        /// </summary>
        public virtual void Redo()
        {
            this.Execute();
        }

        /// <summary>
        /// Determines whether the command can execute; without a predicate it always can.
        /// </summary>
        public virtual bool CanExecute(object state = null)
        {
            return this.canExecute == null || this.canExecute(state);
        }
    }

    /// <summary>
    /// Represents a single command whose execute action runs when it is completed with a commit.
    /// </summary>
    public class AsyncStateCommand : UndoableDelegateCommand, IAsyncStateCommand
    {
        private object oldState;
        private object newState;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncStateCommand"/> class.
        /// </summary>
        public AsyncStateCommand(string name, Action<object> execute = null, Action<object> undo = null, Predicate<object> canExecute = null)
            : base(name, execute, undo, canExecute)
        {
        }

        /// <summary>
        /// Occurs when the command was completed.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// Gets a value indicating whether the command was committed.
        /// </summary>
        public bool IsCommited { get; private set; }

        /// <summary>
        /// Records the state to undo to; the action runs only once the command is committed.
        /// </summary>
        public override void Execute(object state = null)
        {
            this.oldState = state;
            if (this.IsCommited)
            {
                base.Execute(state);
            }
        }

        /// <summary>
        /// Undoes to the given state, or to the state recorded on execute.
        /// </summary>
        public override void Undo(object state = null)
        {
            base.Undo(state ?? this.oldState);
        }

        /// <summary>
        /// Applies the state the command was completed with again.
        /// </summary>
        public override void Redo()
        {
            base.Execute(this.newState);
        }

        /// <summary>
        /// Completes the command; a committed command applies the given state.
        /// </summary>
        public void Complete(bool commit, object state)
        {
            this.IsCommited = commit;
            if (commit)
            {
                this.newState = state;
                base.Execute(state);
            }

            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Represents a command acting on a diagram item.
    /// </summary>
    public abstract class GraphCommandBase : UndoableDelegateCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphCommandBase"/> class.
        /// </summary>
        protected GraphCommandBase(string name, IDiagramItem diagramItem = null)
            : base(name)
        {
            this.DiagramItem = diagramItem;
        }

        /// <summary>
        /// Gets the item the command acts on.
        /// </summary>
        public IDiagramItem DiagramItem { get; private set; }
    }

    /// <summary>
    /// Represents moving an item between two positions.
    /// </summary>
    public class MoveItemCommand : GraphCommandBase
    {
        private readonly System.Windows.Point oldPosition;
        private readonly System.Windows.Point newPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveItemCommand"/> class.
        /// </summary>
        public MoveItemCommand(string name, IDiagramItem item, System.Windows.Point oldPosition, System.Windows.Point newPosition)
            : base(name, item)
        {
            this.oldPosition = oldPosition;
            this.newPosition = newPosition;
        }

        /// <summary>
        /// Moves the item to the new position.
        /// </summary>
        public override void Execute(object state = null)
        {
            this.DiagramItem.Position = this.newPosition;
        }

        /// <summary>
        /// Moves the item back to the old position.
        /// </summary>
        public override void Undo(object state = null)
        {
            this.DiagramItem.Position = this.oldPosition;
        }
    }
}
