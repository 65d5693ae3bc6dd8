/*
 * Draws a path point by point. Each click without Ctrl adds a point. The first click also creates
 * the shape through `CreateShape` and starts drawing. While the button is held, moving the mouse
 * replaces the latest control point, and release settles it. Activation clears any leftover
 * points. Return/Escape or deactivation completes the shape, and Escape while dragging first drops
 * the last control and anchor points.
 */
using System;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    internal class PathTool : DrawingToolBase
    {
        internal const string ToolName = "PathTool";

        public PathTool()
            : base(ToolName)
        {
            this.Cursor = DiagramCursors.Path;
        }

        #region MouseHandling

        public override bool MouseDown(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            // Activity is checked again after the base call, and the method returns false if the
            // tool is no longer active by then.
            bool result = base.MouseDown(e);
            if (!this.IsActive)
            {
                return false;
            }

            // With Ctrl held, the press adds no point.
            if (!this.ToolService.IsControlDown)
            {
                if (!this.DrawingService.IsDrawing)
                {
                    IGeometryShape shape = this.CreateShape();
                    this.DrawingService.InitializeDraw(shape, this.Name);

                    this.DrawingService.StartDraw();
                }

                this.SelectionService.ClearSelection();
                // The press location is passed in both point slots, giving a new anchor whose
                // control point starts on top of it.
                result |= this.DrawingService.DrawPoints(e.TransformedPoint, e.TransformedPoint, false);
            }

            return result;
        }

        public override bool MouseMove(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            // Dragging replaces the most recent control point with the cursor position, with a
            // null first argument so no anchor is added. Each move reshapes the last segment
            // rather than adding a point.
            if (this.ToolService.IsMouseDown && this.DrawingService.ControlPoints.Count() > 0)
            {
                this.DrawingService.RemoveLastControlPoint();
                return this.DrawingService.DrawPoints(null, e.TransformedPoint, false);
            }

            return base.MouseMove(e);
        }

        public override bool MouseUp(PointerArgs e)
        {
            if (this.IsActive && this.DrawingService.IsDrawing)
            {
                this.DrawingService.RemoveLastControlPoint();

                if (this.ToolService.IsControlDown)
                {
                    // With Ctrl held, the first entry of the undo stack is removed on release.
                    this.UndoRedoService.RemoveCommand(this.UndoRedoService.UndoStack.FirstOrDefault());
                }

                // The third argument is true only once the path has at least two anchors. After
                // the very first click it is false.
                return this.DrawingService.DrawPoints(null, e.TransformedPoint, this.DrawingService.AnchorPoints.Count() > 1);
            }

            return base.MouseUp(e);
        }

        #endregion

        public override void UndoToolAction()
        {
            this.DrawingService.RemoveLastControlPoint();
            this.DrawingService.RemoveLastAnchorPoint();

            base.UndoToolAction();
        }

        protected override void OnActivated()
        {
            this.DrawingService.ClearPoints();
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            // The shape is completed before the base deactivation runs, and the mouse capture set
            // in `DrawingToolBase.MouseDown` is then released.
            this.CompleteTool();

            base.OnDeactivated();
            this.Graph.IsMouseCaptured = false;
        }
    }
}
