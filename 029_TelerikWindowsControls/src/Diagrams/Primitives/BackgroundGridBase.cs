namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Draws grid lines behind the diagram's items. The lines follow the diagram's viewport, so they move
    /// with panning and keep their diagram spacing (scaled by the zoom) while zooming. Subclasses tell the
    /// cell size and the line look.
    /// </summary>
    public abstract class BackgroundGridBase : Control
    {
        private const double MinimumCellScreenSize = 4;

        private RadDiagram diagram;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundGridBase"/> class.
        /// </summary>
        protected BackgroundGridBase()
        {
            this.IsHitTestVisible = false;
            this.Loaded += (s, e) => this.AttachToDiagram();
            this.Unloaded += (s, e) => this.Diagram = null;
        }

        /// <summary>
        /// Gets or sets the diagram whose viewport the grid follows.
        /// </summary>
        public RadDiagram Diagram
        {
            get
            {
                return this.diagram;
            }

            set
            {
                if (this.diagram == value)
                {
                    return;
                }

                if (this.diagram != null)
                {
                    this.diagram.ViewportChanged -= this.OnDiagramViewportChanged;
                }

                this.diagram = value;
                if (this.diagram != null)
                {
                    this.diagram.ViewportChanged += this.OnDiagramViewportChanged;
                }

                this.Refresh(true);
            }
        }

        /// <summary>
        /// Gets the size of a cell in diagram units.
        /// </summary>
        protected abstract Size CellSize { get; }

        /// <summary>
        /// Gets the brush of the lines.
        /// </summary>
        protected abstract Brush LineStroke { get; }

        /// <summary>
        /// Gets the thickness of the lines.
        /// </summary>
        protected abstract double LineStrokeThickness { get; }

        /// <summary>
        /// Gets the dash array of the lines.
        /// </summary>
        protected abstract DoubleCollection LineStrokeDashArray { get; }

        /// <summary>
        /// Gets a value indicating whether cells are merged while zooming out, so lines never crowd closer than
        /// a few pixels.
        /// </summary>
        protected abstract bool IsDynamic { get; }

        /// <summary>
        /// Redraws the grid.
        /// </summary>
        /// <param name="force">True when the line look or cell size changed; false when only the viewport moved.</param>
        public void Refresh(bool force)
        {
            if (force || this.IsVisible)
            {
                this.InvalidateVisual();
            }
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Size cell = this.CellSize;
            Brush stroke = this.LineStroke;
            double width = this.ActualWidth;
            double height = this.ActualHeight;
            if (stroke == null || cell.Width <= 0 || cell.Height <= 0 || width <= 0 || height <= 0)
            {
                return;
            }

            double zoom = this.diagram != null && this.diagram.Zoom > 0 ? this.diagram.Zoom : 1d;
            Point origin = this.diagram != null ? this.diagram.Viewport.TopLeft : new Point();
            if (origin.X.IsNanOrInfinity() || origin.Y.IsNanOrInfinity())
            {
                origin = new Point();
            }

            double cellWidth = cell.Width;
            double cellHeight = cell.Height;
            if (this.IsDynamic)
            {
                while (cellWidth * zoom < MinimumCellScreenSize * 2)
                {
                    cellWidth *= 2;
                }

                while (cellHeight * zoom < MinimumCellScreenSize * 2)
                {
                    cellHeight *= 2;
                }
            }
            else if (cellWidth * zoom < MinimumCellScreenSize || cellHeight * zoom < MinimumCellScreenSize)
            {
                // Lines this dense would fill the surface, so a static grid is not drawn at such zoom.
                return;
            }

            var pen = new System.Windows.Media.Pen(stroke, this.LineStrokeThickness);
            if (this.LineStrokeDashArray != null)
            {
                pen.DashStyle = new System.Windows.Media.DashStyle(this.LineStrokeDashArray, 0);
            }

            pen.Freeze();
            double firstX = Math.Ceiling(origin.X / cellWidth) * cellWidth;
            for (double x = firstX; (x - origin.X) * zoom <= width; x += cellWidth)
            {
                double screenX = (x - origin.X) * zoom;
                drawingContext.DrawLine(pen, new Point(screenX, 0), new Point(screenX, height));
            }

            double firstY = Math.Ceiling(origin.Y / cellHeight) * cellHeight;
            for (double y = firstY; (y - origin.Y) * zoom <= height; y += cellHeight)
            {
                double screenY = (y - origin.Y) * zoom;
                drawingContext.DrawLine(pen, new Point(0, screenY), new Point(width, screenY));
            }
        }

        private void AttachToDiagram()
        {
            if (this.diagram == null)
            {
                this.Diagram = this.ParentOfType<RadDiagram>();
            }
        }

        private void OnDiagramViewportChanged(object sender, PropertyEventArgs<Rect> e)
        {
            this.Refresh(false);
        }
    }
}
