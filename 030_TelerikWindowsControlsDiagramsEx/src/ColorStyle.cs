using Telerik.Windows.Controls.Diagrams.Extensions.Data;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// Represents an ordered pair of fill and stroke <see cref="Brush"/> instances that is used for ColorPalettes settings.
    /// </summary>
    public struct ColorStyle : IMultiValueProvider
    {
        /// <summary>
        /// Gets or sets the order id of the color.
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// Gets or sets the fill color.
        /// </summary>
        public Brush Fill { get; set; }

        /// <summary>
        /// Gets or sets the stroke color.
        /// </summary>
        public Brush Stroke { get; set; }

        /// <summary>
        /// A simple method returning a <see cref="Array"/> representing the values of the current instance. The array only contains simple datatypes to ensure successful serialization operation.
        /// </summary>
        /// <returns>The <see cref="Array"/> containing the values of the <see cref="T:Telerik.Windows.Diagrams.Core.IMultiValueProvider"/> instance.</returns>
        public object[] GetValues()
        {
            // OrderId is not included. Only the two brushes are exposed as values.
            return new object[] { Fill, Stroke };
        }

        /// <summary>
        /// Compares the current instance with another object of the same type for equality.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>The result of the operation.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is ColorStyle))
            {
                return false;
            }

            // Equality uses OrderId only. Two styles with the same id are equal whatever their
            // brushes, which matches GetHashCode.
            return this.OrderId.Equals(((ColorStyle)obj).OrderId);
        }

        /// <summary>
        /// Gets the hash code of the current <see cref="ColorStyle"/>.
        /// </summary>
        /// <returns>The hash code of the <see cref="ColorStyle"/>.</returns>
        public override int GetHashCode()
        {
            return this.OrderId.GetHashCode();
        }
    }
}
