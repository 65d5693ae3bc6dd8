namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Provides undo/redo management of <see cref="ICommand"/>s.
    /// </summary>
    public class UndoRedoService : IUndoRedoService
    {
        private readonly ObservableCollection<ICommand> redoStackInternal = new ObservableCollection<ICommand>();
        private readonly ObservableCollection<ICommand> undoStackInternal = new ObservableCollection<ICommand>();
        /// <summary>
        /// int.MaxValue means the stacks are never trimmed.
        /// </summary>
        private int redoBufferSize = int.MaxValue;
        private int undoBufferSize = int.MaxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoRedoService" /> class.
        /// </summary>
        public UndoRedoService()
        {
        }

        /// <summary>
        /// Occurs after action has been executed.
        /// </summary>
        public event EventHandler<CommandEventArgs> ActionExecuted;

        /// <summary>
        /// Gets the undo stack.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ICommand> UndoStack
        {
            get { return undoStackInternal; }
        }

        /// <summary>
        /// Gets the redo stack.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ICommand> RedoStack
        {
            get { return redoStackInternal; }
        }

        /// <summary>
        /// Gets a value indicating whether service is active - executing action.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Gets or sets the redo buffer maximum size. When this size is exceeded, the <see cref="Telerik.Windows.Diagrams.Core.ICommand"/> from bottom of the redo stack is discarded.
        /// </summary>
        public int RedoBufferSize
        {
            get { return this.redoBufferSize; }

            set { this.redoBufferSize = value; }
        }

        /// <summary>
        /// Gets or sets the undo buffer maximum size. When undobuffersize is exceeded, the <see cref="Telerik.Windows.Diagrams.Core.ICommand"/> from bottom of the undo stack is discarded.
        /// </summary>
        public int UndoBufferSize
        {
            get { return this.undoBufferSize; }

            set { this.undoBufferSize = value; }
        }

        /// <summary>
        /// Determines whether there is a command to be redone.
        /// </summary>
        /// <returns>Returns <c>true</c> if there is command to be redone, <c>false</c> otherwise.</returns>
        public bool CanRedo()
        {
            return this.redoStackInternal.Count > 0;
        }

        /// <summary>
        /// Determines whether there is a command to be undone.
        /// </summary>
        /// <returns>Returns <c>true</c> if there is command to be undone, <c>false</c> otherwise.</returns>
        public bool CanUndo()
        {
            return this.undoStackInternal.Count > 0;
        }

        /// <summary>
        /// Executes the specified command action.
        /// </summary>
        /// <param name="command">The command, action of which will be executed.</param>
        /// <param name="state">The current state.</param>
        public virtual void ExecuteCommand(ICommand command, object state = null)
        {
            if (command == null)
            {
                return;
            }

            var asyncStateCommand = command as IAsyncStateCommand;
            if (asyncStateCommand != null)
            {
                // An async command is added to history only when it completes and is committed,
                // not here.
                asyncStateCommand.Completed += this.OnAsyncStateCommandCompleted;
                command.Execute(state);
                return;
            }

            command.Execute(state);
            this.ProcessCommand(command);
        }

        /// <summary>
        /// Redoes the last undone command.
        /// </summary>
        public virtual void Redo()
        {
            // At most one command is trimmed per call, so lowering the limit shrinks the stack
            // gradually.
            this.EnsureRedoCapacity();

            if (this.CanRedo())
            {
                this.RedoInternal();
            }
        }

        /// <summary>
        /// Undoes the last command.
        /// </summary>
        public virtual void Undo(object state = null)
        {
            this.EnsureUndoCapacity();

            if (this.CanUndo())
            {
                this.UndoInternal(state);
            }
        }

        /// <summary>
        /// Clears both redo and undo stacks.
        /// </summary>
        public virtual void Clear()
        {
            this.undoStackInternal.Clear();
            this.redoStackInternal.Clear();
        }

        /// <summary>
        /// Adds action information to the service.
        /// </summary>
        /// <param name="command">The command to be added.</param>
        public void AddCommand(ICommand command)
        {
            this.EnsureUndoCapacity();
            // The undo top is index 0; unlike ExecuteCommand this leaves the redo stack and
            // ActionExecuted untouched.
            this.undoStackInternal.Insert(0, command);
        }

        /// <summary>
        /// Removes command information from the service.
        /// </summary>
        /// <param name="command">
        /// The command to be removed.
        /// </param>
        public void RemoveCommand(ICommand command)
        {
            this.redoStackInternal.Remove(command);
            this.undoStackInternal.Remove(command);
        }

        /// <summary>
        /// Called when action has been executed (when the action was either undone or redone).
        /// </summary>
        /// <param name="args">The action event information.</param>
        protected virtual void OnActionExecuted(CommandEventArgs args)
        {
            if (this.ActionExecuted != null)
            {
                this.ActionExecuted(this, args);
            }
        }

        #region Redo

        private void RedoInternal()
        {
            this.IsActive = true;

            // Redo top is index 0; the command is removed before Redo runs and moved to the undo
            // top afterwards.
            var command = this.redoStackInternal[0];
            var eventArgs = new CommandEventArgs(command, ExecuteAction.Redo);

            this.redoStackInternal.RemoveAt(0);
            command.Redo();
            this.undoStackInternal.Insert(0, command);
            this.OnActionExecuted(eventArgs);

            this.IsActive = false;
        }

        #endregion

        #region Undo

        private void UndoInternal(object state)
        {
            this.IsActive = true;

            // Removed before Undo runs; if Undo throws, the command is in neither stack and
            // IsActive stays true.
            var command = this.undoStackInternal[0];
            var eventArgs = new CommandEventArgs(command, ExecuteAction.Undo);

            this.undoStackInternal.RemoveAt(0);
            command.Undo(state);
            this.redoStackInternal.Insert(0, command);
            this.OnActionExecuted(eventArgs);

            this.IsActive = false;
        }

        #endregion

        #region Private Methods

        private void EnsureUndoCapacity()
        {
            // Trims at most one command, and only while the count is strictly above the limit, so
            // after the insert that follows, the stack may hold one more than the limit.
            if (this.UndoBufferSize < this.undoStackInternal.Count)
            {
                // remove buffered UNDO commands if undoStack is longer than UndoBufferSize
                this.undoStackInternal.RemoveAt(this.undoStackInternal.Count - 1);
            }
        }

        private void EnsureRedoCapacity()
        {
            if (this.RedoBufferSize < this.redoStackInternal.Count)
            {
                // remove buffered REDO commands if redoStack is longer than RedoBufferSize
                this.redoStackInternal.RemoveAt(this.redoStackInternal.Count - 1);
            }
        }

        private void ProcessCommand(ICommand command)
        {
            var eventArgs = new CommandEventArgs(command, ExecuteAction.Execute);

            this.EnsureUndoCapacity();

            // add the command and empty the redo stack
            this.undoStackInternal.Insert(0, command);
            // A new command invalidates the redo history.
            this.redoStackInternal.Clear();
            this.OnActionExecuted(eventArgs);
        }

        #endregion

        private void OnAsyncStateCommandCompleted(object sender, EventArgs e)
        {
            var command = sender as IAsyncStateCommand;

            if (command == null)
            {
                return;
            }

            // Unsubscribed first so a second Completed is not handled; an uncommitted command is
            // dropped from history.
            command.Completed -= this.OnAsyncStateCommandCompleted;

            if (command.IsCommited)
            {
                this.ProcessCommand(command);
            }
        }
    }
}
