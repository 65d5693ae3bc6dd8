using System.Collections.Generic;
using System.Windows.Media;
using Telerik.Windows.Controls.ColorPicker;

namespace Telerik.Windows.Controls.ColorPicker
{
    /// <summary>
    /// Represents the Solstice palette of RadColorPicker.
    /// </summary>
    public class SolsticePalette : OfficeColorPalette
    {
        /// <summary>
        /// Gets the colors available only for this color palette.
        /// Colors returned by this method plus ones returned by GetHeaderColors are the complete color collection for this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetColors()
        {
            // The header colors come first and the generated shades after them. Code that indexes
            // into the result depends on this order.
            List<Color> paletteColors = new List<Color>();
            // This calls GetHeaderColors once here and once more inside GetGeneratedColors. Each
            // call builds a new list, so the two sets are separate instances.
            paletteColors.AddRange(this.GetHeaderColors());
            paletteColors.AddRange(this.GetGeneratedColors());
            return paletteColors;
        }

        /// <summary>
        /// Gets the base colors used for generation of the other colors in this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // This list holds ten entries, ending with the theme colors. The same list is the seed
            // that GetPaletteFromBaseColors expands into shades.
            return new List<Color>()
                                         {
                                             Colors.White,
                                             Colors.Black,
                                             HexStringToColor("#FFE7DEC9"),
                                             HexStringToColor("#FF4F271C"),
                                             HexStringToColor("#FF4F271C"),
                                             HexStringToColor("#FFFEB80A"),
                                             HexStringToColor("#FFE7BC29"),
                                             HexStringToColor("#FF84AA33"),
                                             HexStringToColor("#FF964305"),
                                             HexStringToColor("#FF475A8D")
                                         };
        }

        /// <summary>
        /// The colors which are available for this palette and were not present in the "Standard" palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // The shades are derived from whatever GetHeaderColors returns. Editing the header
            // list changes the generated colors too.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }

    /// <summary>
    /// Represents the Standard palette of RadColorPicker.
    /// </summary>
    public class StandardPalette : ColorPaletteBase
    {
        /// <summary>
        /// This field is static, so setting ColumnsCount on any StandardPalette changes the value
        /// seen by every StandardPalette instance. It starts at 10, one column per color in
        /// GetColors.
        /// </summary>
        private static int columnsCount = 10;
        /// <summary>
        /// This is never assigned in its declaration, so it starts at the enum default,
        /// Orientation.Horizontal.
        /// </summary>
        private System.Windows.Controls.Orientation itemsFlow;

        /// <summary>
        /// Indicates how many columns will contain the palette.
        /// </summary>
        /// <value>Defaults to 10.</value>
        public override int ColumnsCount
        {
            get
            {
                return columnsCount;
            }
            set
            {
                columnsCount = value;

            }
        }

        /// <summary>
        /// Indicate how the items of RadColorPalette will flow - Vertical or Horizontal.
        /// </summary>
        /// <value>Defaults to Vertical.</value>
        public override System.Windows.Controls.Orientation ItemsFlow
        {
            get
            {
                return itemsFlow;
            }
            set
            {
                itemsFlow = value;
            }

        }

        /// <summary>
        /// Gets the colors available in this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetColors()
        {
            // This returns exactly ten colors. With the default ten columns, they fill a single
            // row.
            return new List<Color>()
                                         {
                                             HexStringToColor("#FFC00000"),
                                             HexStringToColor("#FFFF0000"),
                                             HexStringToColor("#FFFFC000"),
                                             HexStringToColor("#FFFFFF00"),
                                             HexStringToColor("#FF92D050"),
                                             HexStringToColor("#FF00B050"),
                                             HexStringToColor("#FF00B0F0"),
                                             HexStringToColor("#FF0070C0"),
                                             HexStringToColor("#FF002060"),
                                             HexStringToColor("#FF7030A0")
                                         };
        }
    }

    /// <summary>
    /// Represents the Technique palette of RadColorPicker.
    /// </summary>
    public class TechniquePalette : OfficeColorPalette
    {
        /// <summary>
        /// Gets the colors available only for this color palette.
        /// Colors returned by this method plus ones returned by GetHeaderColors are the complete color collection for this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetColors()
        {
            // The header colors come first and the generated shades after them, matching the order
            // the other themed palettes use.
            List<Color> paletteColors = new List<Color>();
            paletteColors.AddRange(this.GetHeaderColors());
            paletteColors.AddRange(this.GetGeneratedColors());
            return paletteColors;
        }

        /// <summary>
        /// Gets the base colors used for generation of the other colors in this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // This list holds ten entries and is also the seed for GetGeneratedColors. Editing it
            // changes the derived shades.
            return new List<Color>()
                                         {
                                             Colors.White,
                                             Colors.Black,
                                             HexStringToColor("#FFD4D2D0"),
                                             HexStringToColor("#FF3B3B3B"),
                                             HexStringToColor("#FF6EA0B0"),
                                             HexStringToColor("#FF6EA0B0"),
                                             HexStringToColor("#FF8D89A4"),
                                             HexStringToColor("#FF748560"),
                                             HexStringToColor("#FF9E9273"),
                                             HexStringToColor("#FF7E848D")
                                         };
        }

        /// <summary>
        /// The colors which are available for this palette and were not present in the "Standard" palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // The shades are derived from a new header list built on each call.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }

    /// <summary>
    /// Represents the Trek palette of RadColorPicker.
    /// </summary>
    public class TrekPalette : OfficeColorPalette
    {
        /// <summary>
        /// Gets the colors available only for this color palette.
        /// Colors returned by this method plus ones returned by GetHeaderColors are the complete color collection for this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetColors()
        {
            // The header colors come first and the generated shades after them.
            List<Color> paletteColors = new List<Color>();
            paletteColors.AddRange(this.GetHeaderColors());
            paletteColors.AddRange(this.GetGeneratedColors());
            return paletteColors;
        }

        /// <summary>
        /// Gets the base colors used for generation of the other colors in this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // This list holds ten entries and is also the seed for GetGeneratedColors.
            return new List<Color>()
                                         {
                                             Colors.White,
                                             Colors.Black,
                                             HexStringToColor("#FFFBEEC9"),
                                             HexStringToColor("#FF4E3B30"),
                                             HexStringToColor("#FFF0A22E"),
                                             HexStringToColor("#FFA5644E"),
                                             HexStringToColor("#FFB58B80"),
                                             HexStringToColor("#FFC3986D"),
                                             HexStringToColor("#FFA19574"),
                                             HexStringToColor("#FFC17529")
                                         };
        }

        /// <summary>
        /// The colors which are available for this palette and were not present in the "Standard" palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // The shades are derived from a new header list built on each call.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }

    /// <summary>
    /// Represents the Urban palette of RadColorPicker.
    /// </summary>
    public class UrbanPalette : OfficeColorPalette
    {
        /// <summary>
        /// Gets the colors available only for this color palette.
        /// Colors returned by this method plus ones returned by GetHeaderColors are the complete color collection for this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetColors()
        {
            // The header colors come first and the generated shades after them.
            List<Color> paletteColors = new List<Color>();
            paletteColors.AddRange(this.GetHeaderColors());
            paletteColors.AddRange(this.GetGeneratedColors());
            return paletteColors;
        }

        /// <summary>
        /// Gets the base colors used for generation of the other colors in this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // This list holds ten entries and is also the seed for GetGeneratedColors.
            return new List<Color>()
                                         {
                                             Colors.White,
                                             Colors.Black,
                                             HexStringToColor("#FFDEDEDE"),
                                             HexStringToColor("#FF424456"),
                                             HexStringToColor("#FF53548A"),
                                             HexStringToColor("#FF438086"),
                                             HexStringToColor("#FFA04DA3"),
                                             HexStringToColor("#FFC4652D"),
                                             HexStringToColor("#FF8B5D3D"),
                                             HexStringToColor("#FF5C92B5")
                                         };
        }

        /// <summary>
        /// The colors which are available for this palette and were not present in the "Standard" palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // The shades are derived from a new header list built on each call.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }

    /// <summary>
    /// Represents the Verve palette of RadColorPicker.
    /// </summary>
    public class VervePalette : OfficeColorPalette
    {
        /// <summary>
        /// Gets the colors available only for this color palette.
        /// Colors returned by this method plus ones returned by GetHeaderColors are the complete color collection for this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetColors()
        {
            // The header colors come first and the generated shades after them.
            List<Color> paletteColors = new List<Color>();
            paletteColors.AddRange(this.GetHeaderColors());
            paletteColors.AddRange(this.GetGeneratedColors());
            return paletteColors;
        }

        /// <summary>
        /// Gets the base colors used for generation of the other colors in this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // This list holds ten entries and is also the seed for GetGeneratedColors.
            return new List<Color>()
                                         {
                                             Colors.White,
                                             Colors.Black,
                                             HexStringToColor("#FFD2D2D2"),
                                             HexStringToColor("#FF666666"),
                                             HexStringToColor("#FFFF388C"),
                                             HexStringToColor("#FFE40059"),
                                             HexStringToColor("#FF9C007F"),
                                             HexStringToColor("#FF68007F"),
                                             HexStringToColor("#FF005BD3"),
                                             HexStringToColor("#FF00349E")
                                         };
        }

        /// <summary>
        /// The colors which are available for this palette and were not present in the "Standard" palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // The shades are derived from a new header list built on each call.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }

    /// <summary>
    /// Represents the Web216 palette of RadColorPicker.
    /// </summary>
    public class Web216Palette : ColorPaletteBase
    {
        /// <summary>
        /// This is an instance field, unlike the one in StandardPalette, so each Web216Palette
        /// keeps its own count. 216 colors in 18 columns give 12 rows.
        /// </summary>
        private int columnsCount = 18;
        /// <summary>
        /// This is left at the enum default, Orientation.Horizontal.
        /// </summary>
        private System.Windows.Controls.Orientation itemsFlow;

        /// <summary>
        /// Indicates how many columns will contain the palette.
        /// </summary>
        /// <value>Defaults to 18.</value>
        public override int ColumnsCount
        {
            get
            {
                return columnsCount;
            }
            set
            {
                columnsCount = value;

            }
        }

        /// <summary>
        /// Indicate how the items of RadColorPalette will flow - Vertical or Horizontal.
        /// </summary>
        /// <value>Defaults to Vertical.</value>
        public override System.Windows.Controls.Orientation ItemsFlow
        {
            get
            {
                return itemsFlow;
            }
            set
            {
                itemsFlow = value;
            }

        }

        /// <summary>
        /// Gets the colors available in this palette.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Color> GetColors()
        {
            // Colors are gathered in batches of 12, and only complete batches are copied into the
            // result.
            List<Color> tempColors = new List<Color>();

            List<Color> colors = new List<Color>();
            // Each channel takes the six values 0, 51, 102, 153, 204 and 255. A step of 51 lands
            // exactly on 255, and 6 × 6 × 6 gives 216 colors.
            for (int i = 0; i <= 255; i += 51)
            {
                for (int j = 0; j <= 255; j += 51)
                {
                    // Blue varies fastest, then green, then red. The result starts at black, then
                    // 0,0,51, and so on up to white.
                    for (int k = 0; k <= 255; k += 51)
                    {
                        tempColors.Add(Color.FromArgb(255, (byte)i, (byte)j, (byte)k));
                        // 216 is 18 × 12, so every batch reaches 12 and is flushed. Nothing is
                        // left in tempColors when the loops end.
                        if (tempColors.Count == 12)
                        {
                            colors.AddRange(tempColors);
                            tempColors = new List<Color>();
                        }
                    }
                }
            }
            // This returns 216 fully opaque colors.
            return colors;
        }
    }
}
