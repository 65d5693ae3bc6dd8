/*
 * Lets the user create or edit text on the diagram. A press records the start point and the item
 * under the pointer, falling back to the first connection near it. Dragging away from an item puts
 * that item into edit mode, while dragging over empty space draws a selection rectangle. Releasing
 * after such a drag creates a text shape sized to the rectangle, executes its add command and
 * leaves it in edit mode; when that shape leaves edit mode, creation is completed and pushed to
 * the undo service. Escape undoes an add whose creation has not completed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Diagrams.Core
{
    internal class TextTool : PrimaryMouseToolBase
    {
        internal const string ToolName = "Text Tool";
        /// <summary>
        /// Non-empty only after a drag over empty space; MouseUp uses it to decide whether to
        /// create a shape.
        /// </summary>
        private Rect endRect = Rect.Empty;
        private Point? startPoint;
        private IDiagramItem itemUnderMouse;
        /// <summary>
        /// The item most recently created or put into edit mode; its edit mode is ended on the next
        /// press or on deactivation.
        /// </summary>
        private IDiagramItem lastItem;
        /// <summary>
        /// Add command of the shape being created; it is cleared once creation completes, which
        /// stops Escape from undoing it.
        /// </summary>
        private ICommand addCommand;

        public TextTool()
            : base(ToolName)
        {
        }

        private IUndoRedoService UndoRedoService
        {
            get { return this.ServiceLocator.UndoRedoService; }
        }

        private IControllerService ControllerService
        {
            get { return this.ServiceLocator.ControllerService; }
        }

        public override bool MouseDown(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            this.itemUnderMouse = this.HitTestService.ItemUnderMouse;
            if (this.itemUnderMouse == null)
            {
                double distance = DiagramConstants.SelectionHitTestRadius;
                // Square of side SelectionHitTestRadius centred on the pointer; for a radius of 10
                // at (100, 100) it spans (95, 95) to (105, 105).
                Rect hitTestRect = new Rect(e.TransformedPoint.Substract(new Point(distance / 2, distance / 2)), new Size(distance, distance));
                this.itemUnderMouse = this.HitTestService.GetConnectionsUnderRect(hitTestRect).FirstOrDefault();
            }

            if (this.lastItem != null)
            {
                // Ending edit mode here fires OnDiagramItemPropertyChanged for a shape this tool
                // just created, completing its creation.
                this.lastItem.IsInEditMode = false;
            }

            this.startPoint = e.TransformedPoint;
            return base.MouseDown(e);
        }

        public override bool MouseMove(PointerArgs e)
        {
            if (!this.IsActive || !this.startPoint.HasValue)
            {
                return false;
            }

            if (itemUnderMouse != null)
            {
                // An item enters edit mode only once AroundPoint no longer reports the pointer
                // within 4 of the press point.
                if (!e.TransformedPoint.AroundPoint(this.startPoint.Value, 4))
                {
                    this.Graph.IsMouseCaptured = true;
                    this.itemUnderMouse.IsInEditMode = true;
                    this.SelectionService.SelectItem(this.itemUnderMouse);
                }
            }
            else
            {
                this.Graph.IsMouseCaptured = true;
                // Corners are normalised so a drag in any direction gives a positive size: start
                // (50, 40) and pointer (20, 60) give a 30 by 20 rectangle at (20, 40).
                var p1 = new Point(Math.Min(this.startPoint.Value.X, e.TransformedPoint.X), Math.Min(this.startPoint.Value.Y, e.TransformedPoint.Y));
                var p2 = new Point(Math.Max(this.startPoint.Value.X, e.TransformedPoint.X), Math.Max(this.startPoint.Value.Y, e.TransformedPoint.Y));
                this.endRect = new Rect(p1, p2);
                this.Graph.UpdateRectSelection(endRect);
            }

            return base.MouseMove(e);
        }

        public override bool MouseUp(PointerArgs e)
        {
            // Cleared even when inactive, so MouseMove does nothing until the next press.
            this.startPoint = null;

            if (this.IsActive)
            {
                if (!this.endRect.IsEmpty)
                {
                    ITextShape geometryShape = this.ControllerService.CreateTextShape();
                    // Sizing reads endRect, so it must run before endRect is reset below.
                    this.PrepareShape(geometryShape);

                    this.addCommand = this.ControllerService.BeginShapeCreation(geometryShape);
                    this.addCommand.Execute(null);

                    this.lastItem = geometryShape;

                    this.endRect = Rect.Empty;
                    this.Graph.UpdateRectSelection(Rect.Empty);
                }
                else if (this.itemUnderMouse != null)
                {
                    this.lastItem = this.itemUnderMouse;
                    this.itemUnderMouse.IsInEditMode = true;
                    this.SelectionService.SelectItem(this.itemUnderMouse);
                }
                else
                {
                    this.lastItem = null;
                    this.SelectionService.SelectItem(null);
                }
            }

            this.itemUnderMouse = null;

            return base.MouseUp(e);
        }

        public override bool KeyDown(KeyArgs key)
        {
            // Escape is always handled while active; the base key handling is not called here and
            // other keys report unhandled.
            if (this.IsActive && key.Key == Key.Escape)
            {
                this.UndoToolAction();
                return true;
            }

            return false;
        }

        protected override void OnDeactivated()
        {
            // Ending edit mode on deactivation lets a shape still being created go through
            // OnDiagramItemPropertyChanged.
            if (this.lastItem != null)
            {
                this.lastItem.IsInEditMode = false;
                this.lastItem = null;
            }

            base.OnDeactivated();
        }

        private void PrepareShape(IShape geometryShape)
        {
            if (geometryShape == null)
            {
                return;
            }
            // Small drags are enlarged to at least 10 by 10; a 4 by 30 drag gives a 10 by 30
            // shape.
            geometryShape.Width = Math.Max(10, this.endRect.Width);
            geometryShape.Height = Math.Max(10, this.endRect.Height);
            geometryShape.IsInEditMode = true;

            geometryShape.Position = this.endRect.TopLeft;

            this.SelectionService.SelectItem(geometryShape);
            IDiagramItem item = geometryShape;
            if (item != null)
            {
                // Watches the new shape so that leaving edit mode completes its creation.
                item.PropertyChanged += this.OnDiagramItemPropertyChanged;
            }
            this.Graph.PublishDiagramEvent(DiagramEvent.TextShapeCreated, new DiagramItemEventArgs(geometryShape));
        }

        private void OnDiagramItemPropertyChanged(object sender, PropertyEventArgs e)
        {
            IShape shape = sender as IShape;
            if (shape != null && e.PropertyName == "IsInEditMode" && !shape.IsInEditMode)
            {
                var command = this.ControllerService.CompleteShapeCreation(shape);
                // Detached right away so completion runs only for the first exit from edit mode.
                shape.PropertyChanged -= this.OnDiagramItemPropertyChanged;

                // Without a graph source, a shape left with blank text content skips executing the
                // completion command.
                if (this.Graph.GraphSource == null)
                {
                    string content = shape.Content as string;
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        this.ClearTool();
                        return;
                    }
                }

                this.UndoRedoService.ExecuteCommand(command, null);
                this.ClearTool();
            }
        }

        private void UndoToolAction()
        {
            // Only an add whose creation has not completed can be undone; the handler is detached
            // first so the undone shape cannot later complete creation.
            if (this.addCommand != null)
            {
                if (this.lastItem != null)
                {
                    this.lastItem.PropertyChanged -= this.OnDiagramItemPropertyChanged;
                    this.lastItem = null;
                }
                this.addCommand.Undo(null);
            }
            this.startPoint = null;
            this.ClearTool();
            this.endRect = Rect.Empty;
            this.Graph.UpdateRectSelection(Rect.Empty);
        }

        private void ClearTool()
        {
            this.addCommand = null;
            this.itemUnderMouse = null;
        }
    }
}
