using System.Windows.Media;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Contains information about line/shape strokes and fills.
    /// </summary>
    public class DrawingShapeInfo
    {
        /// <summary>
        /// Gets or sets the stroke of the line / shape.
        /// </summary>
        public Brush Stroke { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the stroke.
        /// </summary>
        public double StrokeThickness { get; set; }

        /// <summary>
        /// Gets or sets the fill of the shape. It's applicable for shapes only.
        /// </summary>
        public Brush Fill { get; set; }

        /// <summary>
        /// Gets or sets the fill rule of the shape. It's applicable for shapes only.
        /// </summary>
        public FillRule FillRule { get; set; }

        /// <summary>
        /// Determines whether the shape is closed.
        /// Could be useful in algorithm, that determines if the geometry is valid.
        /// </summary>
        public bool IsShapeClosed { get; set; }

        /// <summary>
        /// Determines whether the shape should be filled, if it has a fill.
        /// </summary>
        public bool IsShapeFilled { get; set; }
    }
}
