namespace Telerik.Windows.Diagrams.Core
{
    using System.Windows.Media;

    /// <summary>
    /// Represents an ARGB color packed into an integer, convertible to a color or a brush.
    /// </summary>
    public struct ColorExtension
    {
        /// <summary>
        /// The packed layout is 0xAARRGGBB, alpha in the top byte.
        /// </summary>
        private readonly int value;

        private ColorExtension(int color)
        {
            this.value = color;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.UInt32" /> to <see cref="ColorExtension" />.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator ColorExtension(uint color)
        {
            // The uint is reinterpreted as int, so 0xFF000000 becomes a negative value while
            // keeping the bits.
            return new ColorExtension((int)color);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="ColorExtension" /> to <see cref="Color" />.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Color(ColorExtension color)
        {
            int temp = color;
            // Each byte cast keeps the low eight bits after the shift, e.g. 0xFF336699 gives
            // A=255, R=0x33, G=0x66, B=0x99; the sign bits from the arithmetic shift are dropped.
            return Color.FromArgb((byte)(temp >> 24), (byte)(temp >> 16), (byte)(temp >> 8), (byte)temp);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="ColorExtension" /> to <see cref="Brush" />.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Brush(ColorExtension color)
        {
            // A new brush is made on each conversion.
            return new SolidColorBrush((Color)color);
        }

        /// <summary>
        /// Converts from color to brush.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>Brush.</returns>
        public static Brush ToBrush(ColorExtension color)
        {
            return new SolidColorBrush((Color)color);
        }

        /// <summary>
        /// Performs an implicit conversion from ARGB color to integer.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator int(ColorExtension color)
        {
            return color.value;
        }
    }
}
