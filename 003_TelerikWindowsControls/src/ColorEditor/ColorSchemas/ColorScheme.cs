namespace Telerik.Windows.Controls.ColorEditor.ColorSchemas
{
    /// <summary>
    /// Specifies the color scheme.
    /// </summary>
    public enum ColorScheme
    {
        /// <summary>
        /// Each scheme carries alpha, except Hex.
        /// </summary>
        Rgba,
        Hsva,
        Hlsa,
        Cmyka,
        Hex
    }
}
