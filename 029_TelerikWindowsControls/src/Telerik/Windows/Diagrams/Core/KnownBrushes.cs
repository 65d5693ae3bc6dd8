/*
 * Holds shared brush instances, built once from Colors and KnownColors, that diagram code reuses
 * instead of allocating new brushes. Each field is a single static instance handed to every
 * caller. The shown code never freezes them, so changing a property such as Color on one brush
 * changes it everywhere that brush is used.
 */
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// The known brushes.
    /// </summary>
    public static class KnownBrushes
    {
        public static readonly Brush Black = new SolidColorBrush(Colors.Black);

        public static readonly Brush Transparent = new SolidColorBrush(Colors.Transparent);

        public static readonly Brush Gray = new SolidColorBrush(Colors.Gray);

        public static readonly Brush White = new SolidColorBrush(Colors.White);

        public static readonly Brush Red = new SolidColorBrush(Colors.Red);

        public static readonly Brush Green = new SolidColorBrush(Colors.Green);

        public static readonly Brush Cyan = new SolidColorBrush(Colors.Cyan);

        public static readonly Brush Yellow = new SolidColorBrush(Colors.Yellow);

        public static readonly Brush Blue = new SolidColorBrush(Colors.Blue);

        /// <summary>
        /// The KnownColors value is cast to Color before the brush is built.
        /// </summary>
        public static readonly Brush LightYellow = new SolidColorBrush((Color)KnownColors.LightYellow);

        public static readonly Brush LightGoldenrodYellow = new SolidColorBrush((Color)KnownColors.LightGoldenrodYellow);

        /// <summary>
        /// Typed as SolidColorBrush rather than Brush, so callers can read Color from this field
        /// and the next three without a cast.
        /// </summary>
        public static readonly SolidColorBrush SteelBlue = new SolidColorBrush((Color)KnownColors.SteelBlue);

        public static readonly SolidColorBrush Silver = new SolidColorBrush((Color)KnownColors.Silver);

        public static readonly SolidColorBrush DimGray = new SolidColorBrush((Color)KnownColors.DimGray);

        public static readonly SolidColorBrush LightGray = new SolidColorBrush((Color)KnownColors.LightGray);

        public static readonly SolidColorBrush LightLightGray = new SolidColorBrush((Color)KnownColors.LightLightGray);

        public static readonly Brush SeaGreen = new SolidColorBrush((Color)KnownColors.SeaGreen);

        /// <summary>
        /// The blue white gradient.
        /// </summary>
        public static readonly Brush BlueWhiteGradient = new LinearGradientBrush(
                new GradientStopCollection { 
                    new GradientStop {
                        // An angle of 0 gives a horizontal gradient, with SteelBlue at offset 0 on
                        // the start edge blending to White at offset 1 on the end edge.
                        Color = (Color)KnownColors.SteelBlue, 
                        Offset = 0.0 }, 
                    new GradientStop {
                        Color = (Color)KnownColors.White,
                        Offset = 1.0 } }, 0.0);

        /// <summary>
        /// Built through ColorUtilities.FromArgb rather than from KnownColors, and internal, so
        /// only this assembly uses it.
        /// </summary>
        internal static readonly Brush DefaultFill = ColorUtilities.FromArgb(100, 220, 220, 255);
    }
}
