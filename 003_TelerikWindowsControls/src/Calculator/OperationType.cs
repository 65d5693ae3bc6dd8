namespace Telerik.Windows.Controls.Calculator
{
    /// <summary>
    /// Specifies the type of a calculator operation.
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Percent and Equals are types of their own, apart from binary and unary.
        /// </summary>
        Binary,
        Unary,
        Percent,
        Equals
    }
}
