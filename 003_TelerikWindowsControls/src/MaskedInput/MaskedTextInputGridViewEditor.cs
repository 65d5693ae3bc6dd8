/*
 * Adapts a RadMaskedTextInput to the grid's editor interface: focusing, selecting all and placing
 * the caret at a point act on the input's template text box and do nothing while it is absent,
 * whereas moving the caret to the end and setting text go through the input's own SelectionStart
 * and Value.
 */
using System.Windows;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Lets a grid cell edit through a <see cref="RadMaskedTextInput"/>: focus, caret and typed
    /// text go to its text box.
    /// </summary>
    public class MaskedTextInputGridViewEditor : IGridViewEditor
    {
        private readonly RadMaskedTextInput maskedInput;

        public MaskedTextInputGridViewEditor(RadMaskedTextInput maskedInput)
        {
            this.maskedInput = maskedInput;
        }

        void IGridViewEditor.FocusEditor()
        {
            if (this.maskedInput.TextBox != null)
            {
                this.maskedInput.TextBox.Focus();
            }
        }

        void IGridViewEditor.MoveCaretToEnd()
        {
            // Placed after the last character of the edited text; the SelectionStart setter clamps
            // the value into range.
            this.maskedInput.SelectionStart = this.maskedInput.TextInternal.Length;
        }

        void IGridViewEditor.SelectAll()
        {
            if (this.maskedInput.TextBox != null)
            {
                this.maskedInput.TextBox.SelectAll();
            }
        }

        void IGridViewEditor.SetCaretToPoint(Point point)
        {
            if (this.maskedInput.TextBox != null)
            {
                // With snapping on, the nearest character's index is returned; -1 means none was
                // found, for example on empty text, and the caret then stays put.
                int index = this.maskedInput.TextBox.GetCharacterIndexFromPoint(point, true);
                if (index >= 0)
                {
                    this.maskedInput.SelectionStart = index;
                }
            }
        }

        void IGridViewEditor.SetText(string text)
        {
            // The string goes straight to Value, so any conversion or masking happens in the
            // input's Value handling.
            this.maskedInput.Value = text;
        }
    }
}
