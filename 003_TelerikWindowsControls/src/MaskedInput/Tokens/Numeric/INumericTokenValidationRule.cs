namespace Telerik.Windows.Controls.MaskedInput.Tokens.Numeric
{
    /// <summary>
    /// A token validation rule for numbers.
    /// </summary>
    public interface INumericTokenValidationRule : ITokenValidationRule
    {
        /// <summary>
        /// Whether the token allows decimal places.
        /// </summary>
        bool AllowsPrecision { get; }
    }
}
