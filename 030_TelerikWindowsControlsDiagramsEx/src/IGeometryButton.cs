using System.Windows.Media;
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Defines an interface for working with <see cref="GeometryButton"/> objects.
    /// </summary>
    public interface IGeometryButton
    {
        /// <summary>
        /// Gets or sets the geometry of the <see cref="GeometryButton"/>.
        /// </summary>
        Geometry Geometry
        {
            // Implementations hold the geometry drawn inside the button.
            get; set;
        }

        /// <summary>
        /// Gets or sets the <see cref="Visibility"/> of the geometry image.
        /// </summary>
        Visibility GeometryVisibility
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the <see cref="Visibility"/> of the ellipse image.
        /// </summary>
        Visibility EllipseVisibility
        {
            // Kept separate from GeometryVisibility so that each image can be shown or hidden on
            // its own.
            get;
            set;
        }
    }
}
