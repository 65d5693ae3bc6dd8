/*
 * Holds a drawing step as an undoable delegate command. The constructor stores the shape, the
 * drawing states before and after the step, and a completion flag, while the work is done by the
 * execute and undo delegates passed to the base.
 */
using System;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    ///     Encapsulates draw command information.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name:{Name}")]
    public class DrawCommand : UndoableDelegateCommand
    {
        //// ctor of the draw Command
        public DrawCommand(string name, IGeometryShape shape, bool isComplete, DrawingState oldState, DrawingState newState, Action<object> execute, Action<object> undo = null, Predicate<object> canExecute = null)
             : base(name, execute, undo, canExecute)
        {
            this.Shape = shape;

            this.OldState = oldState;
            this.NewState = newState;

            // Stored only; this class does not read the flag itself.
            this.IsComplete = isComplete;
        }

        public IGeometryShape Shape { get; private set; }

        public DrawingState OldState { get; private set; }

        public DrawingState NewState { get; private set; }

        public bool IsComplete { get; private set; }
    }
}
