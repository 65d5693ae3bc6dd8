using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Represents diagram transformation information.
    /// </summary>
    internal struct DiagramTransformationInfo
    {
        /// <summary>
        /// Calling this() zero-initializes the struct. Without it, the auto-property setters could
        /// not be used before every backing field is assigned.
        /// </summary>
        internal DiagramTransformationInfo(Point panOffset, double zoomLevel, Point zoomCenter) : this()
        {
            this.PanOffset = panOffset;
            this.ZoomLevel = zoomLevel;
            this.ZoomCenter = zoomCenter;
        }

        /// <summary>
        /// Gets the Pan Offset.
        /// </summary>
        internal Point PanOffset { get; private set; }

        /// <summary>
        /// Gets the zoom level.
        /// </summary>
        internal double ZoomLevel { get; private set; }

        /// <summary>
        /// Gets the Zoom Center.
        /// </summary>
        internal Point ZoomCenter { get; private set; }
    }
}
