namespace Telerik.Windows.Controls.Input
{
    /// <summary>
    /// Specifies when the input is parsed.
    /// </summary>
    public enum ParseMode
    {
        /// <summary>
        /// Parse on demand or always.
        /// </summary>
        Auto,
        Always
    }
}
