/*
 * A Canvas subclass that adds only a parameterless constructor.
 */
using System.Windows.Controls;

namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    public class AdornerSurface : Canvas
    {
        public AdornerSurface()
        {
        }
    }
}
