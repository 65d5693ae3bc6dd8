using System;

namespace Telerik.Windows.Controls.ColorEditor
{
    /// <summary>
    /// Specifies the sections of the color editor that are shown.
    /// </summary>
    [Flags]
    public enum ActiveSectionTypes
    {
        /// <summary>
        /// Values are powers of two, so sections can be combined with "|".
        /// </summary>
        SaturationValuePad = 1,
        HuePad = 2,
        HueSaturationPad = 4,
        LuminancePad = 8,
        ColorModesPanel = 16
    }

    /// <summary>
    /// Specifies the color mode.
    /// </summary>
    public enum ColorMode
    {
        /// <summary>
        /// The mode used by the color modes panel.
        /// </summary>
        CMYK,
        HLS,
        HSV,
        RGB
    }
}
