using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Telerik.Windows.Controls.ColorPicker
{
    /// <summary>
    /// The Office palette: the colours of the Office colour theme and their shades.
    /// </summary>
    public class OfficePalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#EEECE1", "#1F497D", "#4F81BD", "#C0504D", "#9BBB59", "#8064A2", "#4BACC6", "#F79646");
        }
    }

    /// <summary>
    /// The Default palette: the colours of the default (Office) colour theme and their shades.
    /// </summary>
    public class DefaultPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#EEECE1", "#1F497D", "#4F81BD", "#C0504D", "#9BBB59", "#8064A2", "#4BACC6", "#F79646");
        }
    }

    /// <summary>
    /// The Apex palette: the colours of the Apex colour theme and their shades.
    /// </summary>
    public class ApexPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#C9C2D1", "#69676D", "#CEB966", "#9CB084", "#6BB1C9", "#6585CF", "#7E6BC9", "#A379BB");
        }
    }

    /// <summary>
    /// The Aspect palette: the colours of the Aspect colour theme and their shades.
    /// </summary>
    public class AspectPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#E3DED1", "#323232", "#F07F09", "#9F2936", "#1B587C", "#4E8542", "#604878", "#C19859");
        }
    }

    /// <summary>
    /// The Civic palette: the colours of the Civic colour theme and their shades.
    /// </summary>
    public class CivicPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#C5D1D7", "#646B86", "#D16349", "#CCB400", "#8CADAE", "#8C7B70", "#8FB08C", "#D19049");
        }
    }

    /// <summary>
    /// The Concourse palette: the colours of the Concourse colour theme and their shades.
    /// </summary>
    public class ConcoursePalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#DEF5FA", "#464646", "#2DA2BF", "#DA1F28", "#EB641B", "#39639D", "#474B78", "#7D3C4A");
        }
    }

    /// <summary>
    /// The Equity palette: the colours of the Equity colour theme and their shades.
    /// </summary>
    public class EquityPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#E9E5DC", "#696464", "#D34817", "#9B2D1F", "#A28E6A", "#956251", "#918485", "#855D5D");
        }
    }

    /// <summary>
    /// The Flow palette: the colours of the Flow colour theme and their shades.
    /// </summary>
    public class FlowPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#DBF5F9", "#04617B", "#0F6FC6", "#009DD9", "#0BD0D9", "#10CF9B", "#7CCA62", "#A5C249");
        }
    }

    /// <summary>
    /// The Foundry palette: the colours of the Foundry colour theme and their shades.
    /// </summary>
    public class FoundryPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#EAEBDE", "#676A55", "#72A376", "#B0CCB0", "#A8CDD7", "#C0BEAF", "#CEC597", "#E8B7B7");
        }
    }

    /// <summary>
    /// The Median palette: the colours of the Median colour theme and their shades.
    /// </summary>
    public class MedianPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#EBDDC3", "#775F55", "#94B6D2", "#DD8047", "#A5AB81", "#D8B25C", "#7BA79D", "#968C8C");
        }
    }

    /// <summary>
    /// The Metro palette: the colours of the Metro colour theme and their shades.
    /// </summary>
    public class MetroPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#D6ECFF", "#4E5B6F", "#7FD13B", "#EA157A", "#FEB80A", "#00ADDC", "#738AC8", "#1AB39F");
        }
    }

    /// <summary>
    /// The Module palette: the colours of the Module colour theme and their shades.
    /// </summary>
    public class ModulePalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#D4D4D6", "#5A6378", "#F0AD00", "#60B5CC", "#E66C7D", "#6BB76D", "#E88651", "#C64847");
        }
    }

    /// <summary>
    /// The Opulent palette: the colours of the Opulent colour theme and their shades.
    /// </summary>
    public class OpulentPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#F4E7ED", "#B13F9A", "#B83D68", "#AC66BB", "#DE6C36", "#F9B639", "#CF6DA4", "#FA8D3D");
        }
    }

    /// <summary>
    /// The Oriel palette: the colours of the Oriel colour theme and their shades.
    /// </summary>
    public class OrielPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#FFF39D", "#575F6D", "#FE8637", "#7598D9", "#B32C16", "#F5CD2D", "#AEBAD5", "#777C84");
        }
    }

    /// <summary>
    /// The Origin palette: the colours of the Origin colour theme and their shades.
    /// </summary>
    public class OriginPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#DDE9EC", "#464653", "#727CA3", "#9FB8CD", "#D2DA7A", "#FADA7A", "#B88472", "#8E736A");
        }
    }

    /// <summary>
    /// The Paper palette: the colours of the Paper colour theme and their shades.
    /// </summary>
    public class PaperPalette : OfficeColorPalette
    {
        /// <summary>Gets the theme colours.</summary>
        public override IEnumerable<Color> GetHeaderColors()
        {
            return ThemeColors("#FEFAC9", "#444D26", "#A5B592", "#F3A447", "#E7BC29", "#D092A7", "#9C85C0", "#809EC2");
        }
    }

    /// <summary>
    /// The Grayscale palette: twenty grey steps from white to black.
    /// </summary>
    public class GrayscalePalette : ColorPaletteBase
    {
        /// <summary>Gets the grey steps.</summary>
        public override IEnumerable<Color> GetColors()
        {
            return Enumerable.Range(0, 20).Select(i => (byte)(255 - (i * 255 / 19))).Select(v => Color.FromRgb(v, v, v)).ToList();
        }
    }

    /// <summary>
    /// The ReallyWebSafe palette: the colours whose channels take only the values 00, 99 and FF.
    /// </summary>
    public class ReallyWebSafePalette : ColorPaletteBase
    {
        /// <summary>Creates the palette, nine columns wide.</summary>
        public ReallyWebSafePalette()
        {
            this.ColumnsCount = 9;
        }

        /// <summary>Gets the colours.</summary>
        public override IEnumerable<Color> GetColors()
        {
            byte[] steps = { 0x00, 0x99, 0xFF };
            return (from r in steps from g in steps from b in steps select Color.FromRgb(r, g, b)).ToList();
        }
    }
}
