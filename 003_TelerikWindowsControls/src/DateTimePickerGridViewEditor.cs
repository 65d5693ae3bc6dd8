/*
 * Adapts a RadDateTimePicker to the grid's editor contract by routing focus, caret, selection and
 * text calls to the picker's InputBox. The caret and selection calls do nothing while InputBox is
 * null. SetText writes CurrentDateTimeText at once when there is no input box or when it already
 * has keyboard focus. Otherwise it defers the write until the input box next gets focus, so the
 * text lands after focus arrives.
 */
using System.Linq;
using Telerik.Windows.Controls.GridView;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Provides a DateTimePicker specific implementation of the <see cref="IGridViewEditor"/> interface.
    /// </summary>
    public class DateTimePickerGridViewEditor : IGridViewEditor
    {
        private RadDateTimePicker dateTimePicker;

        /// <summary>
        /// Creates a new instance of the <see cref="DateTimePickerGridViewEditor"/> class.
        /// </summary>
        /// <param name="dateTimePicker">An instance of the RadDateTimePicker to work with.</param>
        public DateTimePickerGridViewEditor(RadDateTimePicker dateTimePicker)
        {
            this.dateTimePicker = dateTimePicker;
        }

        void IGridViewEditor.FocusEditor()
        {
            // The template is applied first, so the input box exists for the text and caret calls
            // that follow, even before the picker's first layout.
            this.dateTimePicker.ApplyTemplate();
            this.dateTimePicker.Focus();
        }

        void IGridViewEditor.MoveCaretToEnd()
        {
            if (this.dateTimePicker.InputBox != null)
            {
                // The caret goes to the end of the current text, or to position 0 when the text is
                // null or empty.
                int index = 0;
                if (!string.IsNullOrEmpty(this.dateTimePicker.CurrentDateTimeText))
                {
                    index = this.dateTimePicker.CurrentDateTimeText.Length;
                }

                this.dateTimePicker.InputBox.Select(index, 0);
            }
        }

        void IGridViewEditor.SelectAll()
        {
            if (this.dateTimePicker.InputBox != null)
            {
                this.dateTimePicker.InputBox.SelectAll();
            }
        }

        void IGridViewEditor.SetCaretToPoint(Point point)
        {
            if (this.dateTimePicker.InputBox != null)
            {
                int characterIndex = 0;

                // A negative index means no character was found at the point, and the caret is
                // then left where it was.
                characterIndex = this.dateTimePicker.InputBox.GetCharacterIndexFromPoint(point, false);
                
                if (characterIndex >= 0)
                {
                    this.dateTimePicker.InputBox.Select(characterIndex, 0);
                }
            }
        }

        void IGridViewEditor.SetText(string text)
        {
            if (this.dateTimePicker.InputBox == null)
            {
                // With no input box yet, the text is stored on the picker property alone and no
                // caret is moved.
                this.dateTimePicker.CurrentDateTimeText = text;
            }
            else if (FocusManagerHelper.IsKeyboardFocusWithin(this.dateTimePicker.InputBox))
            {
                this.dateTimePicker.CurrentDateTimeText = text;
                ((IGridViewEditor)this).MoveCaretToEnd();
            }
            else
            {
                RoutedEventHandler gotFocusHandler = null;
                gotFocusHandler = (s, e) =>
                {
                    // The handler unsubscribes itself first so the deferred text is applied on the
                    // next focus only, not on every later focus.
                    this.dateTimePicker.InputBox.GotFocus -= gotFocusHandler;

                    this.dateTimePicker.CurrentDateTimeText = text;
                    ((IGridViewEditor)this).MoveCaretToEnd();
                };

                this.dateTimePicker.InputBox.GotFocus += gotFocusHandler;
            }
        }
    }
}
