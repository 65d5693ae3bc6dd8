/*
 * Base class for tools that draw free geometry shapes. It reads its controller, drawing and
 * undo/redo services from the tool's service locator. `CreateShape` starts a new shape as one
 * undoable command. Subclasses feed points to the drawing service from their mouse handlers and
 * end the shape through `CompleteTool`. Keyboard and deactivation handling either finish the shape
 * or roll back the last step through the overridable `UndoToolAction`.
 */
using System.Windows.Input;

namespace Telerik.Windows.Diagrams.Core
{
    internal abstract class DrawingToolBase : PrimaryMouseToolBase
    {
        protected DrawingToolBase(string name)
            : base(name)
        {
        }


        public IControllerService ControllerService
        {
            get { return this.ServiceLocator.ControllerService; }
        }


        public IDrawingService DrawingService
        {
            get { return this.ServiceLocator.DrawingService; }
        }

        public IUndoRedoService UndoRedoService
        {
            get { return this.ServiceLocator.UndoRedoService; }
        }


        protected CompositeCommand AddShapeCommand { get; set; }


        #region MouseHandling

        public override bool MouseDown(PointerArgs e)
        {
            var result = base.MouseDown(e);

            // Capture is taken only when the press did not land on an existing item, so pressing
            // on an item is left to that item's normal handling.
            if (this.IsActive && this.HitItem == null)
            {
                // It is better that the mouse is capture manually than using Mouse.Capture.
                // The latter will shut down the interaction whith other browser objects (like history).
                this.Graph.IsMouseCaptured = true;
            }

            return result;
        }

        public override bool KeyDown(KeyArgs key)
        {
            bool result = base.KeyDown(key);

            if (this.IsActive)
            {
                // This check must come before the Return/Escape check below. Otherwise Escape
                // during a drag would complete the shape instead of undoing the step in progress.
                if (key.Key == Key.Escape && this.ToolService.IsMouseDown)
                {
                    this.UndoToolAction();
                    return true;
                }

                if (key.Key == Key.Return || key.Key == Key.Escape)
                {
                    this.CompleteTool();
                    return true;
                }
            }

            return result;
        }

        #endregion

        public virtual void CompleteTool()
        {
            // Does nothing when no drawing is in progress, so repeated Return/Escape presses or
            // deactivation after completion are harmless.
            if (this.DrawingService.IsDrawing)
            {
                // The selection is cleared first, so the finished shape ends up as the only
                // selected item.
                this.SelectionService.ClearSelection();
                this.SelectionService.SelectItem(this.DrawingService.ActiveShape, false);

                this.DrawingService.CompleteDraw();
            }
        }

        /// <summary>
        /// In the base class, undoing only completes the shape. The path and pencil tools override
        /// this to drop points or remove the shape before completing.
        /// </summary>
        public virtual void UndoToolAction()
        {
            this.CompleteTool();
        }
        
        protected IGeometryShape CreateShape()
        {
            ICommand addItemCommand = null;
            // The controller creates the shape and hands back, through the `ref` argument, the
            // command that adds it to the diagram. That command is kept in `AddShapeCommand` so a
            // tool can undo the addition later.
            IGeometryShape shape = this.ControllerService.CreateGeometryShape(ref addItemCommand);
            this.AddShapeCommand = addItemCommand as CompositeCommand;

            // The first delegate does nothing and the second calls `CompleteDraw`. This step is
            // appended to the add command so that both run as one command on the undo/redo stack.
            UndoableDelegateCommand undoable = new UndoableDelegateCommand(
                "DrawShape",
                obj => { },
                obj =>  { this.DrawingService.CompleteDraw(); },
                null);

            this.AddShapeCommand.AddCommand(undoable);

            this.UndoRedoService.ExecuteCommand(this.AddShapeCommand);

            // Clears the geometry so the new shape starts empty and is built only from the points
            // drawn afterwards.
            shape.Geometry = null;
            
            return shape;
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // If the tool is switched off mid-drawing, the pending work is passed to
            // `UndoToolAction` rather than left open.
            if (this.DrawingService.IsDrawing)
            {
                this.UndoToolAction();
            }
        }
    }
}
