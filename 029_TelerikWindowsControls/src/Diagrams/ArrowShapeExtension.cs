using System;
using System.Windows.Markup;
using Telerik.Windows.Controls.Diagrams;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// ArrowShape markup extension.
    /// </summary>
    public class ArrowShapeExtension : MarkupExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowShapeExtension"/> class.
        /// </summary>
        public ArrowShapeExtension()
        {
        }

        /// <summary>
        /// Gets or sets the shape type.
        /// </summary>
        public ArrowShapeType ShapeType
        {
            get;
            set;
        }

        /// <summary>
        /// Returns an object that is set as a value on the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The geometry is built each time the markup is evaluated, using whatever ShapeType
            // was set in XAML.
            return ShapeFactory.GetShapeGeometry(this.ShapeType);
        }
    }
}
