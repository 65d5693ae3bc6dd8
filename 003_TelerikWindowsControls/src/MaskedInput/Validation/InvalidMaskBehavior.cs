using System;
using System.ComponentModel;

namespace Telerik.Windows.Controls.MaskedInput.Validation
{
    /// <summary>
    /// Specifies the behavior when the mask is invalid.
    /// </summary>
    [Flags]
    [TypeConverter(typeof(InvalidMaskBehaviorTypeConverter))]
    public enum InvalidMaskBehavior
    {
        /// <summary>
        /// The control loses focus.
        /// </summary>
        LoseFocus = 1,

        /// <summary>
        /// The control keeps focus.
        /// </summary>
        KeepFocus = 2,

        /// <summary>
        /// An error message is shown.
        /// </summary>
        ShowErrorMessage = 4
    }
}
