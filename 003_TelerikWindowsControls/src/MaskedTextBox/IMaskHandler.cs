/*
 * Declares the internal contract for mask editing. It exposes the caret, the selection and the
 * masked text as readouts. It provides key, mouse, spin, cut, delete and undo operations, most of
 * which report success as a bool.
 */
namespace Telerik.Windows.Controls.MaskedTextBox
{
    internal interface IMaskHandler
    {
        bool CanUndo { get; }

        /// <summary>
        /// Gets the current caret position.
        /// </summary>
        int CaretPosition { get; }

        string MaskedText { get; }

        int SelectionEnd { get; }

        int SelectionLength { get; }

        int SelectionStart { get; }

        object Value { get; }

        bool Backspace();

        bool Cut();

        bool Delete();

        bool HandleEndKey();

        bool HandleHomeKey();

        bool HandleLeftKey();

        bool HandleMouseClick();

        bool HandleRightKey();

        void HandleSelectAll();

        bool HandleSpinDown();

        bool HandleSpinUp();

        /// <summary>
        /// Initial state comes either from raw text here or from a value object in InitializeValue.
        /// </summary>
        void InitializeText(string initialEditText);

        void InitializeValue(object initialEditValue);

        bool Insert(string insertion);

        bool SetAppropriateEditor(int newPosition);

        bool Undo();
    }
}
