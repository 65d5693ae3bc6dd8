using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies the mask type when using the <see cref="RadMaskedTextBox"/> and <see cref="RadMaskedNumericInput"/> controls.
    /// </summary>
    public enum MaskType
    {
        /// <summary>
        /// No mask type is set.
        /// </summary>
        None,

        /// <summary>
        /// The value of the <see cref="RadMaskedTextBox"/> is <see cref="System.DateTime"/>.
        /// </summary>
        DateTime,

        /// <summary>
        /// The value of the <see cref="RadMaskedTextBox"/> is a number.
        /// </summary>
        Numeric,

        /// <summary>
        /// The value of the <see cref="RadMaskedTextBox"/> is a string which consists of literal symbols and mask tokens.
        /// </summary>
        Standard,

        /// <summary>
        /// The value of the <see cref="RadMaskedTextBox"/> is a currency amount.
        /// </summary>
        Currency
    }
}
