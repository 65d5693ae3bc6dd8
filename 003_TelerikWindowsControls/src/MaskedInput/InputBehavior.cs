namespace Telerik.Windows.Controls.MaskedInput
{
    /// <summary>
    /// Specifies how typed characters are placed.
    /// </summary>
    public enum InputBehavior
    {
        /// <summary>
        /// Typed characters replace existing ones.
        /// </summary>
        Replace,

        /// <summary>
        /// Typed characters are inserted.
        /// </summary>
        Insert,

        /// <summary>
        /// No behaviour chosen: typed characters replace existing ones.
        /// </summary>
        None,
    }
}
