/*
 * Carries a diagram zoom request along RadDiagram.PreviewZoomEvent. The current zoom, the point
 * zoomed about and whether an animation is running are fixed at construction. TargetZoom stays
 * writable for handlers.
 */
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Routed event arguments for the zoom of the diagram.
    /// </summary>
    public class DiagramZoomEventArgs : Telerik.Windows.RadRoutedEventArgs
    {
        private readonly double zoom;

        private readonly Point zoomPoint;

        private readonly bool isAnimationRunning;

        /// <summary>
        /// Internal, so only this assembly creates it, and it is always bound to PreviewZoomEvent.
        /// </summary>
        internal DiagramZoomEventArgs(double zoom, Point zoomPoint, double targetZoom, bool isAnimatonRunning)
            : base(RadDiagram.PreviewZoomEvent)
        {
            this.zoom = zoom;
            this.zoomPoint = zoomPoint;
            this.TargetZoom = targetZoom;
            this.isAnimationRunning = isAnimatonRunning;
        }

        /// <summary>
        /// The only member a handler can change; every other value is a readonly field set once
        /// here.
        /// </summary>
        public double TargetZoom { get; set; }

        public double Zoom
        {
            get
            {
                return this.zoom;
            }
        }

        public Point ZoomPoint
        {
            get
            {
                return this.zoomPoint;
            }
        }

        public bool IsAnimationRunning
        {
            get
            {
                return this.isAnimationRunning;
            }
        }
    }
}
