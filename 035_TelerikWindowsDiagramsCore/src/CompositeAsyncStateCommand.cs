/*
 * Groups child commands whose work is confirmed later through Complete. Each child is matched with
 * one element of a state collection, taken in order. Execute always records the elements it
 * receives as the old states, but runs the children only after Complete has set the committed
 * flag. Complete hands each asynchronous child its matching element and then raises Completed.
 * Undo walks the children backwards, giving each the old state at its index when one exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    public class CompositeAsyncStateCommand : CompositeCommand, IAsyncStateCommand
    {
        /// <summary>
        /// False until Complete(true, ...) is called; while false, Execute only records states.
        /// </summary>
        private bool isCommited;
        /// <summary>
        /// Old states by position, one per child where possible; AddCommand, InsertCommand and
        /// Execute all fill or replace this list.
        /// </summary>
        private List<object> oldStates;

        public CompositeAsyncStateCommand(string name, Action<object> execute = null, Action<object> undo = null, Predicate<object> canExecute = null)
            :base(name, execute, undo, canExecute)
        {
            this.oldStates = new List<object>();
        }

        public event EventHandler Completed;

        public bool IsCommited
        {
            get
            {
                return this.isCommited;
            }
        }

        /// <summary>
        /// Unlike the base composite, this override does not call base.Execute, so the execute
        /// delegate is not run here.
        /// </summary>
        public override void Execute(object state = null)
        {
            var enumerable = state as IEnumerable;
            if (enumerable == null)
            {
                throw new ArgumentException("The state should be a collection.", "state");
            }

            // Replaces any states collected through AddCommand or InsertCommand with the elements
            // passed now.
            this.oldStates = enumerable.OfType<object>().ToList();

            if (!this.isCommited)
            {
                return;
            }

            var enumerator = enumerable.GetEnumerator();
            if (this.CanExecute(state))
            {
                foreach (var command in this.Commands)
                {
                    enumerator.MoveNext();
                    command.Execute(enumerator.Current);
                }
            }
        }

        public override void Undo(object state = null)
        {
            // Does not call base.Undo, so the undo delegate is not run. Example: with three
            // children and two old states, child 2 is undone with no state, then child 1 with
            // oldStates[1], then child 0 with oldStates[0].
            var reversed = this.Commands.ToList();
            for (int i = reversed.Count - 1; i >= 0; i--)
            {
                if (this.oldStates.Count > i)
                {
                    reversed[i].Undo(this.oldStates[i]);
                }
                else
                {
                    reversed[i].Undo();
                }
            }
        }

        /// <summary>
        /// Completed is raised even when CanExecute is false and no child is completed.
        /// </summary>
        public void Complete(bool commit, object state)
        {
            this.isCommited = commit;
            var enumerable = state as IEnumerable;
            if (enumerable == null)
            {
                throw new ArgumentException("The state should be a collection.", "state");
            }

            var enumerator = enumerable.GetEnumerator();
            if (this.CanExecute(state))
            {
                // Only IAsyncStateCommand children take part, so other children do not use up
                // state elements.
                foreach (var command in this.Commands.OfType<IAsyncStateCommand>())
                {
                    if (enumerator.MoveNext())
                    {
                        command.Complete(this.isCommited, enumerator.Current);
                        continue;
                    }

                    // If the state runs out before the children do, the remaining children are
                    // completed with null.
                    command.Complete(this.isCommited, null);
                }
            }

            this.OnCompleted();
        }

        /// <summary>
        /// Keeps the state at the same position as the command it was added with.
        /// </summary>
        public void AddCommand(ICommand command, object state)
        {
            this.AddCommand(command);
            this.oldStates.Add(state);
        }

        public void InsertCommand(int index, ICommand command, object state)
        {
            this.InsertCommand(index, command);
            // If the index is past the end of the state list, the state is appended instead. For
            // example, with one stored state, inserting at index 3 puts the state at index 1.
            if (this.oldStates.Count > index)
            {
                this.oldStates.Insert(index, state);
                return;
            }

            this.oldStates.Add(state);
        }

        private void OnCompleted()
        {
            if (this.Completed != null)
            {
                this.Completed(this, System.EventArgs.Empty);
            }
        }
    }
}
