using System;
using System.Windows.Markup;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// CommonShape markup extension.
    /// </summary>
    public class CommonShapeExtension : MarkupExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonShapeExtension"/> class.
        /// </summary>
        public CommonShapeExtension()
        {
        }

        /// <summary>
        /// Gets or sets the shape type.
        /// </summary>
        public CommonShapeType ShapeType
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
            // Works the same way as ArrowShapeExtension, but takes the common shape set. The
            // result is the geometry object itself.
            return ShapeFactory.GetShapeGeometry(this.ShapeType);
        }
    }
}
