using System.Windows.Media;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Reads path markup ("M0,0 L10,10 Z"...) into the figures of a <see cref="PathGeometry"/>.
    /// The fill rule prefix is handled by the caller; the figures are read by WPF's own path parser.
    /// </summary>
    internal class InternalGeometryParser
    {
        private readonly PathGeometry geometry;

        public InternalGeometryParser(PathGeometry geometry)
        {
            this.geometry = geometry;
        }

        /// <summary>
        /// Parses the markup from <paramref name="startIndex"/> on and adds its figures to the geometry.
        /// </summary>
        public void Parse(string pathString, int startIndex)
        {
            string figures = pathString.Substring(startIndex);
            if (string.IsNullOrWhiteSpace(figures))
            {
                return;
            }

            PathGeometry parsed = PathGeometry.CreateFromGeometry(Geometry.Parse(figures));
            foreach (PathFigure figure in parsed.Figures)
            {
                this.geometry.Figures.Add(figure.Clone());
            }
        }
    }
}
