using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// A definition for the diagram scale that provides some interval. When user does a zoom at this scale all diagram items will be aligned at
    /// the next nearest definition in the ItemDefinition list.
    /// </summary>
    public class DiagramScaleItemDefinition
    {
        /// <summary>
        /// Gets or sets the scale interval.
        /// </summary>
        /// <value>The interval.</value>
        public double Interval
        {
            // Stored as given. Zero or negative values are not rejected here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the item definition.
        /// </summary>
        /// <value>The type of the item.</value>
        public DiagramScaleItemType Type
        {
            get;
            set;
        }
    }
}
