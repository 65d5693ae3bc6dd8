/*
 * Runs an ordered list of child commands as one undoable command. Execute runs every child in
 * order with the same state, but only when all children report they can run, and then passes the
 * state to the base action. Undo goes through the children in reverse and then calls the base
 * undo. The Add, Insert, Remove and Clear methods edit the list and return this instance, so calls
 * can be chained.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    public class CompositeCommand : UndoableDelegateCommand
    {
        private readonly List<ICommand> commands = new List<ICommand>();

        public CompositeCommand(string name, System.Action<object> execute = null, System.Action<object> undo = null, System.Predicate<object> canExecute = null)
            :base(name, execute, undo, canExecute)
        {
        }

        public IEnumerable<ICommand> Commands
        {
            get 
            {
                return this.commands;            
            }
        }

        /// <summary>
        /// Calls each child's Redo in forward order; the base redo is not called.
        /// </summary>
        public override void Redo()
        {
            foreach (var command in this.commands)
            {
                command.Redo();
            }
        }

        public override void Execute(object state = null)
        {
            // If any child cannot execute, no child runs, but the base action below still runs.
            if (this.CanExecute(state))
            {
                foreach (var command in this.commands)
                {
                    command.Execute(state);
                }
            }

            // State is passed to the base action.
            base.Execute(state);
        }

        public override void Undo(object state = null)
        {
            // Reverse order, so each child is undone after the children that were executed later.
            for (int i = this.commands.Count - 1; i >= 0; i--)
            {
                this.commands[i].Undo(state);
            }

            base.Undo(state);
        }

        /// <summary>
        /// True for an empty list, since All holds over no children.
        /// </summary>
        public override bool CanExecute(object state = null)
        {
            return this.commands.All(c => c.CanExecute(state));
        }

        public CompositeCommand AddCommand(ICommand command)
        {
            // Null commands are ignored rather than stored.
            if (command != null)
            {
                this.commands.Add(command);
            }

            return this;
        }

        public CompositeCommand InsertCommand(int position, ICommand command)
        {
            if (command != null)
            {
                // List.Insert throws ArgumentOutOfRangeException if position is negative or
                // greater than the current count.
                this.commands.Insert(position, command);
            }

            return this;
        }

        public CompositeCommand RemoveCommand(ICommand command)
        {
            if (command != null)
            {
                // Only the first matching entry is removed; does nothing if the command is absent.
                this.commands.Remove(command);
            }

            return this;
        }

        public CompositeCommand Clear()
        {
            this.commands.Clear();
            return this;
        }
    }
}
