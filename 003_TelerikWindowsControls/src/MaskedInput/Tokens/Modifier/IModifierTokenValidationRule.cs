namespace Telerik.Windows.Controls.MaskedInput.Tokens.Modifier
{
    /// <summary>
    /// A token validation rule that formats text.
    /// </summary>
    public interface IModifierTokenValidationRule : ITokenValidationRule
    {
        /// <summary>
        /// Returns the formatted text.
        /// </summary>
        string ApplyFormatTo(string textToFormat);
    }
}
