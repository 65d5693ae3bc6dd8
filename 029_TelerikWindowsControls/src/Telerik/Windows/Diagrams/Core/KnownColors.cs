/*
 * Holds fixed WPF colors in static read-only fields, set once when the class is first used; all
 * but one are taken from the named Colors palette.
 */
using System.Windows.Media;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// The colors behind <see cref="KnownBrushes"/>.
    /// </summary>
    internal static class KnownColors
    {
        public static readonly Color LightYellow = Colors.LightYellow;
        public static readonly Color LightGoldenrodYellow = Colors.LightGoldenrodYellow;
        public static readonly Color SteelBlue = Colors.SteelBlue;
        public static readonly Color Silver = Colors.Silver;
        public static readonly Color DimGray = Colors.DimGray;
        public static readonly Color LightGray = Colors.LightGray;
        /// <summary>
        /// Not a named WPF color: an even gray built from RGB bytes, lighter than LightGray.
        /// </summary>
        public static readonly Color LightLightGray = Color.FromRgb(0xEB, 0xEB, 0xEB);
        public static readonly Color SeaGreen = Colors.SeaGreen;
        public static readonly Color White = Colors.White;
    }
}
