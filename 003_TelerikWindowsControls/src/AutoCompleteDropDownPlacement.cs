namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies where the auto complete drop down is placed.
    /// </summary>
    public enum AutoCompleteDropDownPlacement
    {
        /// <summary>
        /// Anchors the drop down to the control or to the cursor.
        /// </summary>
        Control,
        Cursor
    }
}
