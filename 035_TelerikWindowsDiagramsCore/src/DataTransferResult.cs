using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents a DataTransferResult of Diagram.GetData method
    /// </summary>
    public class DataTransferResult
    {
        public DataTransferResult()
        {
            // Size.Empty has negative-infinity width and height, unlike a zero size. This lets a
            // consumer tell "no size computed" apart from a real 0x0 area.
            this.ShapeSize = Size.Empty;
        }
        /// <summary>
        /// Gets or sets the id of the diagram, currently not used.
        /// </summary>
        public string DiagramId { get; set; }

        /// <summary>
        /// Gets or sets the exported diagram items
        /// </summary>
        public IEnumerable<IDiagramItem> Items { get; set; }

        /// <summary>
        /// Gets and sets the ShapeSize property.
        /// Represent the size of the top-left top rectangle that contains all the items.
        /// </summary>
        public Size ShapeSize
        {
            // Only the constructor sets Size.Empty; anything assigned later replaces it unchecked.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the serialized items.
        /// </summary>
        public string SerializedDiagram { get; set; }

        /// <summary>
        /// Gets or sets the image that represents the exported items.
        /// </summary>
        public Image Image { get; set; }

        /// <summary>
        /// Gets or sets the text that represents the exported items.
        /// </summary>
        public string Text { get; set; }
    }
}
