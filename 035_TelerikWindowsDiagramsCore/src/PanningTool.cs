/*
 * Scrolls the diagram when empty space is dragged. MouseDown records the graph position and the
 * pointer. The first move over empty space with the button down publishes PanPreview, and if no
 * handler cancels it, panning starts; each move then publishes PanDelta with the graph position
 * shifted by the pointer delta. MouseUp publishes Pan with the press and release points, and
 * deactivation publishes PositionChanged from the original to the last computed position before
 * resetting the positions to NaN.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System.Windows;

    internal class PanningTool : PrimaryMouseTool
    {
        internal const string ToolName = "Panning Tool";
        private bool isPanning;
        private Point currentPoint;
        /// <summary>
        /// The three graph positions hold NaN while no press has been recorded.
        /// </summary>
        private Point originalGraphPosition = new Point(double.NaN, double.NaN);
        private Point currentGraphPosition = new Point(double.NaN, double.NaN);
        private Point updatedGraphPosition = new Point(double.NaN, double.NaN);

        public PanningTool()
            : base(ToolName)
        {
            this.Cursor = DiagramCursors.Panning;
        }

        public override bool MouseMove(PointerArgs e)
        {
            if (this.IsActive && this.HitItem == null && this.ToolService.IsMouseDown)
            {
                if (this.isPanning || this.StartPan(e))
                {
                    this.Graph.IsMouseCaptured = true;
                    var currentViewportPoint = e.Point;
                    // Uses viewport coordinates; with the graph at 100,50 and the pointer moving
                    // from 10,10 to 25,5, the new position is 115,45.
                    var newGraphX = this.currentGraphPosition.X + currentViewportPoint.X - this.currentPoint.X;
                    var newGraphY = this.currentGraphPosition.Y + currentViewportPoint.Y - this.currentPoint.Y;
                    this.updatedGraphPosition = new Point(newGraphX, newGraphY);

                    var args = new PositionChangedEventArgs(this.currentGraphPosition, this.updatedGraphPosition, new IDiagramItem[0]);
                    this.Graph.PublishDiagramEvent(DiagramEvent.PanDelta, args);
                    // Both base values advance so the next delta is measured from this move.
                    this.currentPoint = currentViewportPoint;
                    this.currentGraphPosition = this.updatedGraphPosition;

                    return true;
                }
            }

            // Reached when not panning, letting the primary behavior handle the move.
            return base.MouseMove(e);
        }

        public override bool MouseDown(PointerArgs e)
        {
            this.originalGraphPosition = this.Graph.Position;
            this.currentGraphPosition = this.originalGraphPosition;
            this.isPanning = false;
            // InitialPoint keeps the press point for the Pan event in MouseUp.
            this.InitialPoint = this.currentPoint = e.Point;

            return base.MouseDown(e);
        }

        public override bool MouseUp(PointerArgs e)
        {
            if (this.IsActive)
            {
                if (this.isPanning)
                {
                    // Carries the press and release points in viewport coordinates, not graph
                    // positions.
                    this.Graph.PublishDiagramEvent(DiagramEvent.Pan, new PositionChangedEventArgs(this.InitialPoint.Value, e.Point, new IDiagramItem[0]));
                }

                this.isPanning = false;
                this.ToolService.ActivatePrimaryTool();
            }

            return base.MouseUp(e);
        }

        public override bool KeyDown(KeyArgs key)
        {
            if (this.IsActive)
            {
                bool handled = base.KeyDown(key);
                // A key press without Control held ends panning and returns to the primary tool.
                if (!this.ToolService.IsControlDown)
                {
                    this.ToolService.ActivatePrimaryTool();
                    return true;
                }

                return handled;
            }

            return false;
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // Published before the reset, so the event carries the pan's start and end positions.
            this.RaisePositionChangedEvent();
            // If no move happened, updatedGraphPosition was still NaN when the event above was
            // published.
            this.originalGraphPosition = new Point(double.NaN, double.NaN);
            this.currentGraphPosition = new Point(double.NaN, double.NaN);
            this.updatedGraphPosition = new Point(double.NaN, double.NaN);
        }

        private void RaisePositionChangedEvent()
        {
            var args = new PositionChangedEventArgs(this.originalGraphPosition, this.updatedGraphPosition, new IDiagramItem[0]);
            this.Graph.PublishDiagramEvent(DiagramEvent.PositionChanged, args);
        }

        private bool StartPan(PointerArgs e)
        {
            var args = new CancelingPositionChangedEventArgs(this.currentPoint, e.Point);
            // A true result from PublishDiagramEvent is treated as a cancel, leaving isPanning
            // false so the next move asks again.
            this.isPanning = !this.Graph.PublishDiagramEvent(DiagramEvent.PanPreview, args);
            return this.isPanning;
        }
    }
}
