namespace Telerik.Windows.Controls.MaskedInput
{
    /// <summary>
    /// Specifies the text mode.
    /// </summary>
    public enum TextMode
    {
        /// <summary>
        /// Plain text.
        /// </summary>
        PlainText,

        /// <summary>
        /// Masked text.
        /// </summary>
        MaskedText
    }
}
