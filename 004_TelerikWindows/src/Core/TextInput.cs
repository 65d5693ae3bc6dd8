/*
 * Tells a TextBox's edits made by the user apart from edits made through code, and adds a text box
 * that reports whether its text is empty. TextBoxTextSource listens to the box's preview text
 * input, preview key-down, pasting, text-changed and selection-changed events. Each user edit
 * first raises PreviewTextChangedByUserInteraction, which can cancel it. After the change,
 * TextChangedByUserInteraction reports the text and caret start remembered before the edit.
 * Setting Text through the source sets a flag that makes OnTextChanged skip, then remembers the
 * new state, so code changes raise neither event. RadWatermarkTextBox recomputes its read-only
 * IsWatermarkVisible on every text change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>
    /// Reports what the text was before the user changed it.
    /// </summary>
    public class TextChangedByUserInteractionEventArgs : EventArgs
    {
        public TextChangedByUserInteractionEventArgs(string oldText, int oldSelectionStart)
        {
            this.OldText = oldText;
            this.OldSelectionStart = oldSelectionStart;
        }

        /// <summary>
        /// From TextBoxTextSource this is never null, because a null remembered text is passed as
        /// an empty string.
        /// </summary>
        public string OldText { get; private set; }

        /// <summary>
        /// The caret start as remembered at the last preview, user change, user selection move or
        /// code set before this edit.
        /// </summary>
        public int OldSelectionStart { get; private set; }
    }

    /// <summary>
    /// Editable text whose changes by the user are told apart from changes by code.
    /// </summary>
    public interface ITextSource
    {
        string Text { get; set; }

        int SelectionStart { get; set; }

        int SelectionLength { get; set; }

        /// <summary>
        /// Raised before the user changes the text; a handler may cancel the change.
        /// </summary>
        event EventHandler<CancelEventArgs> PreviewTextChangedByUserInteraction;

        event EventHandler<TextChangedByUserInteractionEventArgs> TextChangedByUserInteraction;

        event EventHandler SelectionChanged;
    }

    /// <summary>
    /// The text of a <see cref="TextBox"/>: typing, deleting and pasting raise the "by user interaction"
    /// events; setting <see cref="Text"/> from code does not.
    /// </summary>
    public class TextBoxTextSource : ITextSource, IDisposable
    {
        private readonly TextBox textBox;
        /// <summary>
        /// True only while the Text setter writes to the box. OnTextChanged ignores changes raised
        /// then, and OnSelectionChanged does not record the caret.
        /// </summary>
        private bool isSettingText;
        /// <summary>
        /// Text and caret start before the pending edit. Both are refreshed at each preview, after
        /// each user change and after each code set, and the caret also on user selection changes.
        /// </summary>
        private string lastText;
        private int lastSelectionStart;

        public TextBoxTextSource(TextBox textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            this.textBox = textBox;
            // Seeds the remembered state, so the first user edit has an old text and caret to
            // report.
            this.Remember();
            textBox.PreviewTextInput += this.OnPreviewTextInput;
            textBox.PreviewKeyDown += this.OnPreviewKeyDown;
            textBox.TextChanged += this.OnTextChanged;
            textBox.SelectionChanged += this.OnSelectionChanged;
            // Also covers paste from a context menu, which raises no key event. A Ctrl+V paste
            // raises the preview from both the key handler and this handler.
            DataObject.AddPastingHandler(textBox, this.OnPasting);
        }

        public event EventHandler<CancelEventArgs> PreviewTextChangedByUserInteraction;

        public event EventHandler<TextChangedByUserInteractionEventArgs> TextChangedByUserInteraction;

        public event EventHandler SelectionChanged;

        public string Text
        {
            get
            {
                return this.textBox.Text;
            }

            set
            {
                // The flag is cleared in finally, so an exception from the box cannot leave later
                // user edits ignored.
                this.isSettingText = true;
                try
                {
                    this.textBox.Text = value;
                }
                finally
                {
                    this.isSettingText = false;
                }

                // Re-remembering after the write makes the next user edit report the text set here
                // as its old text.
                this.Remember();
            }
        }

        public int SelectionStart
        {
            get { return this.textBox.SelectionStart; }
            set { this.textBox.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return this.textBox.SelectionLength; }
            set { this.textBox.SelectionLength = value; }
        }

        public void Dispose()
        {
            this.textBox.PreviewTextInput -= this.OnPreviewTextInput;
            this.textBox.PreviewKeyDown -= this.OnPreviewKeyDown;
            this.textBox.TextChanged -= this.OnTextChanged;
            this.textBox.SelectionChanged -= this.OnSelectionChanged;
            DataObject.RemovePastingHandler(this.textBox, this.OnPasting);
        }

        private void Remember()
        {
            this.lastText = this.textBox.Text;
            this.lastSelectionStart = this.textBox.SelectionStart;
        }

        /// <summary>
        /// Returns whether the change may go on.
        /// </summary>
        private bool RaisePreview()
        {
            // Remembering here captures the state just before the announced edit. OnTextChanged
            // later reports these values, even when no handler is attached.
            this.Remember();
            var handler = this.PreviewTextChangedByUserInteraction;
            if (handler == null)
            {
                return true;
            }

            var args = new CancelEventArgs();
            handler(this, args);
            return !args.Cancel;
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!this.RaisePreview())
            {
                // Marking the input handled stops the TextBox from inserting the typed characters.
                e.Handled = true;
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Backspace, Delete, Ctrl+X and Ctrl+V count as edits here, and other keys such
            // as arrows raise no preview. Example: Ctrl+V gives true, while V alone is left to
            // text input. The Control test uses != 0, so Ctrl+Shift+V also counts.
            bool edits = e.Key == Key.Back || e.Key == Key.Delete
                || ((e.Key == Key.X || e.Key == Key.V) && (Keyboard.Modifiers & ModifierKeys.Control) != 0);
            if (edits && !this.RaisePreview())
            {
                e.Handled = true;
            }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!this.RaisePreview())
            {
                // CancelCommand stops the paste from inserting anything.
                e.CancelCommand();
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.isSettingText)
            {
                return;
            }

            // The old values are read before Remember overwrites them with the new state.
            string oldText = this.lastText;
            int oldSelectionStart = this.lastSelectionStart;
            this.Remember();
            var handler = this.TextChangedByUserInteraction;
            // A change that leaves the text equal to the remembered text raises nothing. Example:
            // the remembered text is "ab" and the user types "c", so the event carries "ab" and
            // the caret start remembered at the preview.
            if (handler != null && oldText != this.textBox.Text)
            {
                handler(this, new TextChangedByUserInteractionEventArgs(oldText ?? string.Empty, oldSelectionStart));
            }
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!this.isSettingText)
            {
                // User caret moves update the remembered start. Moves during a code set are
                // skipped, because the setter remembers afterwards.
                this.lastSelectionStart = this.textBox.SelectionStart;
            }

            // Unlike the text events, SelectionChanged is raised for code changes too.
            var handler = this.SelectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A text box that shows <see cref="WatermarkContent"/> while it is empty (template part
    /// <c>PART_ContentHost</c> for the text, the watermark in a content presenter over it).
    /// </summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register("WatermarkContent", typeof(object), typeof(RadWatermarkTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty WatermarkTemplateProperty =
            DependencyProperty.Register("WatermarkTemplate", typeof(DataTemplate), typeof(RadWatermarkTextBox), new PropertyMetadata(null));

        /// <summary>
        /// Read-only to callers, because only this class holds the key. The default of true matches
        /// a box that has had no text change yet.
        /// </summary>
        private static readonly DependencyPropertyKey IsWatermarkVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly("IsWatermarkVisible", typeof(bool), typeof(RadWatermarkTextBox), new PropertyMetadata(true));

        public static readonly DependencyProperty IsWatermarkVisibleProperty = IsWatermarkVisiblePropertyKey.DependencyProperty;

        static RadWatermarkTextBox()
        {
            // Points the default style lookup at this type, so its own theme style applies instead
            // of the TextBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadWatermarkTextBox), new FrameworkPropertyMetadata(typeof(RadWatermarkTextBox)));
        }

        public object WatermarkContent
        {
            get { return this.GetValue(WatermarkContentProperty); }
            set { this.SetValue(WatermarkContentProperty, value); }
        }

        public DataTemplate WatermarkTemplate
        {
            get { return (DataTemplate)this.GetValue(WatermarkTemplateProperty); }
            set { this.SetValue(WatermarkTemplateProperty, value); }
        }

        /// <summary>
        /// Gets whether the watermark shows (the text is empty).
        /// </summary>
        public bool IsWatermarkVisible
        {
            get { return (bool)this.GetValue(IsWatermarkVisibleProperty); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Recomputed after every text change, whether from code or from the user. Example: ""
            // gives true and "a" gives false.
            this.SetValue(IsWatermarkVisiblePropertyKey, string.IsNullOrEmpty(this.Text));
        }
    }
}
