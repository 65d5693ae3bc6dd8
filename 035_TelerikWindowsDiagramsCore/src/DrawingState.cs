using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Encapsulates the state of the drawing tools.
    /// </summary>
    public class DrawingState
    {
        /// <summary>
        /// Initializes an instance of the DrawingState class.
        /// </summary>
        public DrawingState()
        {
            // Both sequences start empty rather than null, so readers can enumerate them without a
            // null check. The setters still accept null.
            this.AnchorPoints = Enumerable.Empty<Point>();
            this.ControlPoints = Enumerable.Empty<Point>();
        }

        /// <summary>
        /// Gets or sets the anchor points.
        /// </summary>
        public IEnumerable<Point> AnchorPoints { get; set; }

        /// <summary>
        /// Gets or sets the control points.
        /// </summary>
        public IEnumerable<Point> ControlPoints { get; set; }
    }
}
