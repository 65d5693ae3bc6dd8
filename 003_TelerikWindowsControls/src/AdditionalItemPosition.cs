namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies the position of an additional item.
    /// </summary>
    public enum AdditionalItemPosition
    {
        /// <summary>
        /// Puts the additional item before or after the others.
        /// </summary>
        First,
        Last
    }
}
