using System;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies the events that can be triggered in the AutoCompleteBox control's TextBox part for selecting all the text.
    /// </summary>
    [Flags]
    public enum SelectAllTextEvents
    {
        /// <summary>
        /// AutoCompleteBox's TextBox part will not automatically select all the text.
        /// </summary>
        None = 0,

        /// <summary>
        /// When the control's TextBox part gets focus, the text will get selected.
        /// </summary>
        GotFocus = 1 << 0,

        /// <summary>
        /// When the control's drop-down is opened, the text will get selected.
        /// </summary>
        DropDownOpen = 1 << 1,

        /// <summary>
        /// When the control's selection changes, the text will get selected.
        /// </summary>
        SelectionChanged = 1 << 2,

        /// <summary>
        /// AutoCompleteBox's TextBox part will always automatically select all the text.
        /// </summary>
        All = GotFocus | DropDownOpen | SelectionChanged
    }
}
