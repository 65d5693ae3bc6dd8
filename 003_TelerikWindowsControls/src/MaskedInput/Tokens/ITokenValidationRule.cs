namespace Telerik.Windows.Controls.MaskedInput.Tokens
{
    /// <summary>
    /// Validates the characters entered for a mask token.
    /// </summary>
    public interface ITokenValidationRule
    {
        /// <summary>
        /// The mask character this rule validates.
        /// </summary>
        char Token { get; }

        TokenTypes Type { get; }

        string ValidChars { get; }

        /// <summary>
        /// A required token must be filled for the input to be valid.
        /// </summary>
        bool IsRequired { get; }

        bool IsValid(char character);
    }

    /// <summary>
    /// Specifies the type of a mask token.
    /// </summary>
    public enum TokenTypes
    {
        AlphaNumeric,
        Date,
        Modifier
    }
}
