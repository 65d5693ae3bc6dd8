/*
 * Drives the undo service with commands that append "do" and "undo" entries to a log. The tests
 * check stack movement, event order, composite ordering, deferred commits of async state commands
 * and the undo buffer limit. xUnit creates a new instance for each test, so the log always starts
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Diagrams.Core;
using Xunit;

namespace Controls.Tests.Part035
{
    public class UndoRedoTests
    {
        private readonly List<string> log = new List<string>();

        private UndoableDelegateCommand Logged(string name)
        {
            return new UndoableDelegateCommand(name, s => this.log.Add("do " + name), s => this.log.Add("undo " + name));
        }

        [Fact]
        public void ExecuteUndoRedoReplaysInOrderAndMovesBetweenStacks()
        {
            var service = new UndoRedoService();
            var actions = new List<ExecuteAction>();
            service.ActionExecuted += (s, e) => actions.Add(e.ExecuteAction);
            var a = this.Logged("a");
            var b = this.Logged("b");

            service.ExecuteCommand(a);
            service.ExecuteCommand(b);
            service.Undo();
            // After one undo, a is left on the undo stack and b sits alone on the redo stack.
            Assert.Equal(new ICommand[] { a }, service.UndoStack);
            Assert.Equal(new ICommand[] { b }, service.RedoStack);
            service.Redo();

            Assert.Equal(new[] { "do a", "do b", "undo b", "do b" }, this.log);
            // Redo puts b back on top, and UndoStack lists the newest command first.
            Assert.Equal(new ICommand[] { b, a }, service.UndoStack);
            Assert.Empty(service.RedoStack);
            Assert.Equal(new List<ExecuteAction> { ExecuteAction.Execute, ExecuteAction.Execute, ExecuteAction.Undo, ExecuteAction.Redo }, actions);

            service.Undo();
            // Executing a new command after an undo clears the redo stack, so the undone b can no
            // longer be redone.
            service.ExecuteCommand(this.Logged("c"));
            Assert.False(service.CanRedo());
        }

        [Fact]
        public void CompositeUndoesItsChildrenInReverse()
        {
            var composite = new CompositeCommand("both").AddCommand(this.Logged("a")).AddCommand(this.Logged("b"));
            var service = new UndoRedoService();

            service.ExecuteCommand(composite);
            service.Undo();

            // Children run in the order they were added and are undone newest first.
            Assert.Equal(new[] { "do a", "do b", "undo b", "undo a" }, this.log);
        }

        [Fact]
        public void CompositeGivesItsOwnActionTheState()
        {
            var states = new List<object>();
            var composite = new CompositeCommand("own", s => states.Add(s)).AddCommand(new UndoableDelegateCommand("child", s => states.Add(s)));

            composite.Execute("state");

            // The composite's own action and its child both receive the state passed to Execute.
            Assert.Equal(new object[] { "state", "state" }, states);
        }

        [Fact]
        public void AsyncCompositeEntersHistoryOnlyWhenCommitted()
        {
            var service = new UndoRedoService();
            var positions = new List<object>();
            var move = new AsyncStateCommand("move", s => positions.Add(s), s => positions.Add("back to " + s));
            var composite = new CompositeAsyncStateCommand("drag");
            composite.AddCommand(move);

            // Execution only starts the drag: with state "old", nothing runs and nothing enters
            // the history until Complete is called.
            service.ExecuteCommand(composite, new object[] { "old" });
            Assert.Empty(service.UndoStack);
            Assert.Empty(positions);

            composite.Complete(true, new object[] { "new" });
            Assert.Equal(new ICommand[] { composite }, service.UndoStack);
            service.Undo();
            service.Redo();
            // Complete(true) applies "new" and pushes the composite; undo passes "old" back, and
            // redo applies "new" again.
            Assert.Equal(new object[] { "new", "back to old", "new" }, positions);

            var dropped = new CompositeAsyncStateCommand("drag");
            service.ExecuteCommand(dropped, new object[0]);
            // Complete(false) discards the command, so the undo stack keeps only the first drag.
            dropped.Complete(false, new object[0]);
            Assert.Single(service.UndoStack);
        }

        [Fact]
        public void AsyncCompositeRejectsStateThatIsNoCollection()
        {
            var composite = new CompositeAsyncStateCommand("drag");

            // Execute expects a collection of states, so a bare 5 is rejected.
            Assert.Throws<ArgumentException>(() => composite.Execute(5));
        }

        [Fact]
        public void UndoBufferDropsTheOldestCommands()
        {
            var service = new UndoRedoService { UndoBufferSize = 2 };
            var commands = Enumerable.Range(0, 5).Select(i => this.Logged(i.ToString())).ToList();

            commands.ForEach(c => service.ExecuteCommand(c));

            // After five commands with UndoBufferSize 2, the stack holds commands 4, 3 and 2,
            // newest first, and commands 0 and 1 have been dropped.
            Assert.Equal(new ICommand[] { commands[4], commands[3], commands[2] }, service.UndoStack);
        }
    }
}
