namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies the format of a numeric value.
    /// </summary>
    public enum ValueFormat
    {
        /// <summary>
        /// Numeric.
        /// </summary>
        Numeric,

        /// <summary>
        /// Currency.
        /// </summary>
        Currency,

        /// <summary>
        /// Percentage.
        /// </summary>
        Percentage,
    }
}
