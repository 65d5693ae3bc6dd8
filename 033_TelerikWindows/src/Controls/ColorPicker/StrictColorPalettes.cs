using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.ColorPicker
{
    /// <summary>
    /// Represents the solstice color palette proposed by Microsoft's Word, Excel, PowerPoint.
    /// </summary>
    public class SolsticePalette : OfficeColorPalette
    {
        /// <summary>
        /// Returns a collection of all colors in the solstice palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetColors()
        {
            // Header colors come first, so the first ten entries of the result are the base colors
            // and the generated shades follow in the order GetPaletteFromBaseColors returns them.
            List<Color> colorPalette = new List<Color>();
            colorPalette.AddRange(this.GetHeaderColors());
            colorPalette.AddRange(this.GetGeneratedColors());
            return colorPalette;
        }

        /// <summary>
        /// Retrieves the header colors that are used to generate the entire palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // Order matters: the generated shades are built from this list, so reordering it
            // reorders the generated colors as well.
            return new List<Color>
            {
                Colors.White,
                Colors.Black,
                ColorPaletteBase.HexStringToColor("#FFE7DEC9"),
                ColorPaletteBase.HexStringToColor("#FF4F271C"),
                ColorPaletteBase.HexStringToColor("#FF4F271C"), 
                ColorPaletteBase.HexStringToColor("#FFFEB80A"),
                ColorPaletteBase.HexStringToColor("#FFE7BC29"),
                ColorPaletteBase.HexStringToColor("#FF84AA33"),
                ColorPaletteBase.HexStringToColor("#FF964305"),
                ColorPaletteBase.HexStringToColor("#FF475A8D")                
            };
        }


        /// <summary>
        /// Gets a collection of automatically generated colors based on the header colors returned by <see cref="GetHeaderColors()"/>.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // A fresh header list is built on every call, so the generated shades always follow
            // the current header colors.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }


    /// <summary>
    /// Represents the standard color palette (or "Transparent Pallete") proposed by Microsoft's Word, Excel, PowerPoint.
    /// </summary>
    public class StandardPalette : ColorPaletteBase
    {
        /// <summary>
        /// This is static, so setting ColumnsCount on any StandardPalette changes the column count
        /// seen by every other instance.
        /// </summary>
        static int columnsCount = 10;

        Orientation itemsFlow;

        /// <summary>
        /// Returns the number of colors in <see cref="StandardPalette"/>.
        /// </summary>
        public override int ColumnsCount
        {
            // BindToBaseTypedPalette copies this into the view's PaletteColumnsCount, so the value
            // read here decides the grid width of the standard row.
            get { return StandardPalette.columnsCount; }
            set { StandardPalette.columnsCount = value; }
        }

        /// <summary>
        /// Returns the orientation of tiles - vertical or horizontal.
        /// </summary>
        public override System.Windows.Controls.Orientation ItemsFlow
        {
            get { return this.itemsFlow; }
            set { this.itemsFlow = value; }
        }

        /// <summary>
        /// Returns a collection of all colors in the standard palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetColors()
        {
            // Ten colors in a single row, matching the default column count of 10.
            return new List<Color>
            {
                ColorPaletteBase.HexStringToColor("#FFC00000"),
                ColorPaletteBase.HexStringToColor("#FFFF0000"),
                ColorPaletteBase.HexStringToColor("#FFFFC000"),
                ColorPaletteBase.HexStringToColor("#FFFFFF00"),
                ColorPaletteBase.HexStringToColor("#FF92D050"),
                ColorPaletteBase.HexStringToColor("#FF00B050"),
                ColorPaletteBase.HexStringToColor("#FF00B0F0"),
                ColorPaletteBase.HexStringToColor("#FF0070C0"),
                ColorPaletteBase.HexStringToColor("#FF002060"),
                ColorPaletteBase.HexStringToColor("#FF7030A0")
            };
        }
    }


    /// <summary>
    /// Represents the "technique" color palette proposed by Microsoft's Word, Excel, PowerPoint. 
    /// </summary>
    public class TechniquePalette : OfficeColorPalette
    {
        /// <summary>
        /// Returns a collection of all colors in the technique palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetColors()
        {
            // Header colors first, then generated shades.
            List<Color> colorPalette = new List<Color>();
            colorPalette.AddRange(this.GetHeaderColors());
            colorPalette.AddRange(this.GetGeneratedColors());
            return colorPalette;
        }

        /// <summary>
        /// Retrieves the header colors that are used to generate the entire palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // Order matters: the generated shades are built from this list, so reordering it
            // reorders the generated colors as well.
            return new List<Color>
            {
                Colors.White,
                Colors.Black,
                ColorPaletteBase.HexStringToColor("#FFD4D2D0"),
                ColorPaletteBase.HexStringToColor("#FF3B3B3B"),
                ColorPaletteBase.HexStringToColor("#FF6EA0B0"),
                ColorPaletteBase.HexStringToColor("#FF6EA0B0"), 
                ColorPaletteBase.HexStringToColor("#FF8D89A4"),
                ColorPaletteBase.HexStringToColor("#FF748560"),
                ColorPaletteBase.HexStringToColor("#FF9E9273"),
                ColorPaletteBase.HexStringToColor("#FF7E848D")                
            };
        }

        /// <summary>
        /// Gets a collection of automatically generated colors based on the header colors returned by <see cref="GetHeaderColors()"/>.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // A fresh header list is built on every call, so the generated shades always follow
            // the current header colors.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }


    /// <summary>
    /// Represents the "trek" color palette proposed by Microsoft's Word, Excel, PowerPoint.
    /// </summary>
    public class TrekPalette : OfficeColorPalette
    {
        /// <summary>
        /// Returns a collection of all colors in the trek palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetColors()
        {
            // Header colors first, then generated shades.
            List<Color> colorPalette = new List<Color>();
            colorPalette.AddRange(this.GetHeaderColors());
            colorPalette.AddRange(this.GetGeneratedColors());
            return colorPalette;
        }

        /// <summary>
        /// Retrieves the header colors that are used to generate the entire palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // Order matters: the generated shades are built from this list, so reordering it
            // reorders the generated colors as well.
            return new List<Color>
            {
                Colors.White,
                Colors.Black,
                ColorPaletteBase.HexStringToColor("#FFFBEEC9"),
                ColorPaletteBase.HexStringToColor("#FF4E3B30"),
                ColorPaletteBase.HexStringToColor("#FFF0A22E"),
                ColorPaletteBase.HexStringToColor("#FFA5644E"), 
                ColorPaletteBase.HexStringToColor("#FFB58B80"),
                ColorPaletteBase.HexStringToColor("#FFC3986D"),
                ColorPaletteBase.HexStringToColor("#FFA19574"),
                ColorPaletteBase.HexStringToColor("#FFC17529")
            };
        }


        /// <summary>
        /// Gets a collection of automatically generated colors based on the header colors returned by <see cref="GetHeaderColors()"/>.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // A fresh header list is built on every call, so the generated shades always follow
            // the current header colors.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }


    /// <summary>
    /// Represents the "urban" color palette proposed by Microsoft's Word, Excel, PowerPoint.
    /// </summary>
    public class UrbanPalette : OfficeColorPalette
    {
        /// <summary>
        /// Returns a collection of all colors in the urban palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetColors()
        {
            // Header colors first, then generated shades.
            List<Color> colorPalette = new List<Color>();
            colorPalette.AddRange(this.GetHeaderColors());
            colorPalette.AddRange(this.GetGeneratedColors());
            return colorPalette;
        }
        /// <summary>
        /// Retrieves the header colors that are used to generate the entire palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // Order matters: the generated shades are built from this list, so reordering it
            // reorders the generated colors as well.
            return new List<Color>
            {
                Colors.White,
                Colors.Black,
                ColorPaletteBase.HexStringToColor("#FFDEDEDE"),
                ColorPaletteBase.HexStringToColor("#FF424456"),
                ColorPaletteBase.HexStringToColor("#FF53548A"),
                ColorPaletteBase.HexStringToColor("#FF438086"), 
                ColorPaletteBase.HexStringToColor("#FFA04DA3"),
                ColorPaletteBase.HexStringToColor("#FFC4652D"),
                ColorPaletteBase.HexStringToColor("#FF8B5D3D"),
                ColorPaletteBase.HexStringToColor("#FF5C92B5")
            };
        }

        /// <summary>
        /// Gets a collection of automatically generated colors based on the header colors returned by <see cref="GetHeaderColors()"/>.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // A fresh header list is built on every call, so the generated shades always follow
            // the current header colors.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }


    /// <summary>
    /// Represents the "verve" color palette proposed by Microsoft's Word, Excel, PowerPoint.
    /// </summary>
    public class VervePalette : OfficeColorPalette
    {
        /// <summary>
        /// Returns a collection of all colors in the verve palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetColors()
        {
            // Header colors first, then generated shades.
            List<Color> colorPalette = new List<Color>();
            colorPalette.AddRange(this.GetHeaderColors());
            colorPalette.AddRange(this.GetGeneratedColors());
            return colorPalette;
        }

        /// <summary>
        /// Retrieves the header colors that are used to generate the entire palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetHeaderColors()
        {
            // Order matters: the generated shades are built from this list, so reordering it
            // reorders the generated colors as well.
            return new List<Color>
            {
                Colors.White,
                Colors.Black,
                ColorPaletteBase.HexStringToColor("#FFD2D2D2"),
                ColorPaletteBase.HexStringToColor("#FF666666"),
                ColorPaletteBase.HexStringToColor("#FFFF388C"),
                ColorPaletteBase.HexStringToColor("#FFE40059"), 
                ColorPaletteBase.HexStringToColor("#FF9C007F"),
                ColorPaletteBase.HexStringToColor("#FF68007F"),
                ColorPaletteBase.HexStringToColor("#FF005BD3"),
                ColorPaletteBase.HexStringToColor("#FF00349E")
            };
        }

        /// <summary>
        /// Gets a collection of automatically generated colors based on the header colors returned by <see cref="GetHeaderColors()"/>.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetGeneratedColors()
        {
            // A fresh header list is built on every call, so the generated shades always follow
            // the current header colors.
            return OfficeColorPalette.GetPaletteFromBaseColors(this.GetHeaderColors());
        }
    }

    /// <summary>
    /// Represents web 216 palette color palette. 
    /// </summary>
    public class Web216Palette : ColorPaletteBase
    {
        /// <summary>
        /// 216 colors at 18 columns gives 12 rows.
        /// </summary>
        private int columnsCount = 18;            
        private Orientation itemsFlow;
        /// <summary>
        /// Returns the number of colors in <see cref="Web216Palette"/>.
        /// </summary>
        public override int ColumnsCount
        {
            get { return this.columnsCount; }
            set { this.columnsCount = value; }
        }

        /// <summary>
        /// Returns the orientation of tiles - vertical or horizontal.
        /// </summary>
        public override System.Windows.Controls.Orientation ItemsFlow
        {
            get { return this.itemsFlow; }
            set { this.itemsFlow = value; }
        }

        /// <summary>
        /// Returns a collection of all colors in the Web216 palette.
        /// </summary>
        /// <returns>A collection of <see cref="System.Windows.Media.Color"/> values.</returns>
        public override IEnumerable<Color> GetColors()
        {
            List<Color> palette = new List<Color>();
            List<Color> finalPalette = new List<Color>();
            // Steps of 51 give six levels per channel (0, 51, 102, 153, 204, 255), so 6 × 6 × 6 =
            // 216 colors, with blue varying fastest.
            for (int red = 0; red <= 255; red+=51)
            {
                for (int green = 0; green <= 255; green+=51)
                {
                    for (int blue = 0; blue <= 255; blue+=51)
                    {
                        palette.Add(Color.FromArgb(255, ((byte)red), ((byte)green), ((byte)blue)));
                        // Colors are flushed in batches of 12. Since 216 is a multiple of 12, no
                        // partial batch is left behind, so finalPalette ends up with all 216
                        // colors.
                        if (palette.Count == 12)
                        {
                            finalPalette.AddRange(palette);
                            palette = new List<Color>();
                        }
                    }
                }
            }
            return finalPalette;
        }
    }
}
