namespace Telerik.Windows.Controls.ColorPicker.PaletteView
{
    /// <summary>
    /// Specifies the position of an item in a palette.
    /// </summary>
    public enum PositionState
    {
        /// <summary>
        /// Single is for an item that is both top and bottom.
        /// </summary>
        Top,
        Bottom,
        Single,
        Middle
    }
}
