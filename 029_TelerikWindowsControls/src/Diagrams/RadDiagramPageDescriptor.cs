/*
 * Holds the rectangle of diagram space that one printed page covers.
 */
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams
{
    internal class RadDiagramPageDescriptor
    {
        public RadDiagramPageDescriptor(Rect bounds)
        {
            this.Bounds = bounds;
        }

        public Rect Bounds { get; private set; }
    }
}
