/*
 * Selects the diagram items under a rectangle dragged from the mouse press. While the button is
 * down, each move redraws the graph's selection rectangle. On release the tool clears the
 * rectangle, passes the items the hit test service finds under it to the selection service
 * together with the Control flag, and returns to the primary tool. The tool never handles the
 * press itself; the rectangle starts at the press point that the tool service records.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System.Windows;

    /// <summary>
    /// Selects the items under a rectangle dragged from the press point.
    /// </summary>
    internal class RectangleSelectionTool : ToolBase, IMouseListener
    {
        internal const string ToolName = "Rectangle Selection Tool";
        private IGraphServiceLocator serviceLocator;

        public RectangleSelectionTool()
            : base(ToolName)
        {
            this.Cursor = DiagramCursors.RectSelection;
        }

        public override void Initialize(IGraphServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        public bool MouseDown(PointerArgs e)
        {
            return false;
        }

        public bool MouseMove(PointerArgs e)
        {
            if (!this.IsActive || !this.ToolService.IsMouseDown)
            {
                return false;
            }

            this.Graph.UpdateRectSelection(this.GetBounds(e));
            return true;
        }

        public bool MouseUp(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            Rect bounds = this.GetBounds(e);
            this.Graph.UpdateRectSelection(Rect.Empty);
            var items = this.serviceLocator.HitTestService.GetItemsUnderRect(bounds);
            this.serviceLocator.SelectionService.SelectItems(items, this.ToolService.IsControlDown);
            this.ToolService.ActivatePrimaryTool();
            return true;
        }

        public bool MouseDoubleClick(PointerArgs e)
        {
            return false;
        }

        private Rect GetBounds(PointerArgs e)
        {
            var toolService = this.ToolService as ToolService;
            // A tool service of another type gives no press point, so the rectangle then starts
            // and ends at the current point.
            Point start = toolService != null ? toolService.MouseDownPoint : e.TransformedPoint;
            return new Rect(start, e.TransformedPoint);
        }
    }
}
