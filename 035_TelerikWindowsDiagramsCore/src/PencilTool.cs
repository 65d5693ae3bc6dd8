/*
 * Draws a freehand stroke while the primary button is held. Drawing starts on press, the shape is
 * created on the first move after it, and later moves add points. Release completes the shape.
 * Undo during a drag removes the whole shape and its undo entry.
 */
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Diagrams.Core
{
    internal class PencilTool : DrawingToolBase
    {
        internal const string ToolName = "PencilTool";
        /// <summary>
        /// Counts mouse moves across strokes so only every third move adds a point. It is never
        /// reset, so the sampling phase carries over from one stroke to the next.
        /// </summary>
        private int moveCounter;

        public PencilTool()
            : base(ToolName)
        {
            this.Cursor = DiagramCursors.Pencil;
        }

        #region MouseHandling

        public override bool MouseDown(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            // Drawing is started before the base handler takes mouse capture, so the first move
            // already sees `IsDrawing` as true.
            this.DrawingService.StartDraw();
            return base.MouseDown(e);
        }

        public override bool MouseMove(PointerArgs e)
        {
            if (!this.IsActive ||
                !this.ToolService.IsMouseDown ||
                this.ToolService.IsControlDown ||
                !this.DrawingService.IsDrawing)
            {
                return false;
            }

            // The shape is created lazily on the first move, so a click without movement creates
            // no shape.
            if (this.DrawingService.ActiveShape == null)
            {
                IGeometryShape shape = this.CreateShape();
                this.DrawingService.InitializeDraw(shape, this.Name);

                this.SelectionService.ClearSelection();
            }
            else
            {
                // Post-increment sampling: counter values 0, 3, 6… draw a point, while 1, 2, 4, 5…
                // are skipped, which thins the stroke to a third of the move events.
                if (this.moveCounter++ % 3 == 0)
                {
                    this.DrawingService.DrawPoints(e.TransformedPoint, e.TransformedPoint, false);
                }

                return true;
            }

            return base.MouseMove(e);
        }

        public override bool MouseUp(PointerArgs e)
        {
            if (this.IsActive && this.DrawingService.IsDrawing)
            {
                this.CompleteTool();
                return true;
            }

            return base.MouseUp(e);
        }

        #endregion

        public override void UndoToolAction()
        {
            // Undoes the shape's addition and also removes that command from the undo stack, so a
            // cancelled stroke leaves no redo entry behind.
            if (this.AddShapeCommand != null)
            {
                this.AddShapeCommand.Undo();
                this.UndoRedoService.RemoveCommand(this.AddShapeCommand);
            }

            base.UndoToolAction();
        }
    }
}
