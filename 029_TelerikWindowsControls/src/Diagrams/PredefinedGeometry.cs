/*
 * Value type pairing a path string with a GlidingStyle; chaining to this() lets the constructor
 * assign a struct's auto-properties.
 */
using System.IO;
using System.Windows.Markup;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    internal struct PredefinedGeometry
    {

        public PredefinedGeometry(string path, GlidingStyle style)
            : this()
        {
            this.Path = path;
            this.GlidingStyle = style;
        }

        public string Path { get; set; }
        public GlidingStyle GlidingStyle { get; set; }
    }
}
