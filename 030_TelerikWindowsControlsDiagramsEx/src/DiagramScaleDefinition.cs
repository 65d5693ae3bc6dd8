using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Represents the definition of a diagram scale.
    /// </summary>
    [ContentProperty("ItemDefinitions")]    
    public class DiagramScaleDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramScaleDefinition"/> class.
        /// </summary>
        public DiagramScaleDefinition()
        {
            // Positive infinity places no upper zoom bound on this scale.
            this.MaxZoom = double.PositiveInfinity;
            // The list is created here and has a private setter. XAML content, via
            // ContentProperty, adds items to this instance rather than replacing it.
            this.ItemDefinitions = new List<DiagramScaleItemDefinition>();
        }

        /// <summary>
        /// Gets or sets the max zoom for the scale.
        /// </summary>
        /// <value>The max zoom of the scale.</value>
        public double MaxZoom { get; set; }

        /// <summary>
        /// Gets the item definitions.
        /// </summary>
        /// <value>The item definitions.</value>
        public List<DiagramScaleItemDefinition> ItemDefinitions { get; private set; }
    }
}
