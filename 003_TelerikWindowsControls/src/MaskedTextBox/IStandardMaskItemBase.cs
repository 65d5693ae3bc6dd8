namespace Telerik.Windows.Controls.MaskedTextBox
{
    /// <summary>
    /// To be implemented by every masked item
    /// </summary>
    internal interface IStandardMaskItemBase
    {
        string AssociatedString { get; }

        bool IsDelimiter { get; }

        /// <summary>
        /// The blank character fills positions that have no value yet.
        /// </summary>
        string GetMaskedText(string elementValue, char blank);

        string GetUnMaskedText(string elementValue, char blank);
    }
}
