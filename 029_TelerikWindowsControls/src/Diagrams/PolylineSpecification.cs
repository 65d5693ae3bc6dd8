using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Describes a connection line for the geometry builders: its end points, bend points, caps and bridges.
    /// </summary>
    public class PolylineSpecification
    {
        /// <summary>Gets or sets the bend (or control) points between start and end.</summary>
        public IList<Point> Points { get; set; }

        /// <summary>Gets or sets the crossings with other connections, per segment; needed when bridges are drawn.</summary>
        public CrossingsData Crossings { get; set; }

        /// <summary>Gets or sets the start point.</summary>
        public Point StartPoint { get; set; }

        /// <summary>Gets or sets the end point.</summary>
        public Point EndPoint { get; set; }

        /// <summary>Gets or sets the bridge drawn where the line crosses another connection.</summary>
        public BridgeType BridgeType { get; set; }

        /// <summary>Gets or sets a value indicating whether polyline corners are rounded.</summary>
        public bool RoundedCorners { get; set; }

        /// <summary>Gets or sets the connection type.</summary>
        public ConnectionType ConnectionType { get; set; }

        /// <summary>Gets or sets the cap at the start.</summary>
        public CapType StartCapType { get; set; }

        /// <summary>Gets or sets the cap at the end.</summary>
        public CapType EndCapType { get; set; }

        /// <summary>Gets or sets the width of the start cap.</summary>
        public double StartCapWidth { get; set; }

        /// <summary>Gets or sets the height of the start cap.</summary>
        public double StartCapHeight { get; set; }

        /// <summary>Gets or sets the width of the end cap.</summary>
        public double EndCapWidth { get; set; }

        /// <summary>Gets or sets the height of the end cap.</summary>
        public double EndCapHeight { get; set; }

        /// <summary>Gets or sets the bounds of the connection.</summary>
        public Rect Bounds { get; set; }

        /// <summary>Gets or sets the tension of a Bezier connection.</summary>
        public double BezierTension { get; set; }
    }
}
