using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Separator = Telerik.Windows.Controls.MaskedInput.Separator;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.MaskedInput;
using Telerik.Windows.Controls.MaskedInput.Tokens;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Where the caret goes when a masked input gets the keyboard focus.
    /// </summary>
    public enum SelectionOnFocus
    {
        /// <summary>The caret stays where it was.</summary>
        Unchanged,

        /// <summary>The whole text is selected.</summary>
        SelectAll,

        /// <summary>The caret goes to the first editable position.</summary>
        CaretToBeginning,

        /// <summary>The caret goes to the end of the text.</summary>
        CaretToEnd,
    }

    /// <summary>
    /// Base of the masked editors. The text is shown in the template's <c>PART_TextBox</c>; typed
    /// characters and editing keys are routed to the virtual members, which the derived editor
    /// overrides to place them by its mask. The edited text (<see cref="TextInternal"/>) is turned
    /// into the internal value, which is pushed to the editor's own Value property.
    /// </summary>
    [TemplatePart(Name = TextBoxPartName, Type = typeof(TextBox))]
    public abstract class RadMaskedInputBase : Control
    {
        internal const string TextBoxPartName = "PART_TextBox";

        /// <summary>Identifies the Mask dependency property.</summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(RadMaskedInputBase), new PropertyMetadata(string.Empty, OnMaskChanged));

        /// <summary>Identifies the Placeholder dependency property.</summary>
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register("Placeholder", typeof(char), typeof(RadMaskedInputBase), new PropertyMetadata('_', OnMaskChanged));

        /// <summary>Identifies the Culture dependency property.</summary>
        public static readonly DependencyProperty CultureProperty = DependencyProperty.Register("Culture", typeof(CultureInfo), typeof(RadMaskedInputBase), new PropertyMetadata(CultureInfo.CurrentCulture, OnMaskChanged));

        /// <summary>Identifies the FormatString dependency property.</summary>
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(RadMaskedInputBase), new PropertyMetadata(string.Empty, OnDisplayChanged));

        /// <summary>Identifies the InputBehavior dependency property.</summary>
        public static readonly DependencyProperty InputBehaviorProperty = DependencyProperty.Register("InputBehavior", typeof(InputBehavior), typeof(RadMaskedInputBase), new PropertyMetadata(InputBehavior.Replace));

        /// <summary>Identifies the SelectionOnFocus dependency property.</summary>
        public static readonly DependencyProperty SelectionOnFocusProperty = DependencyProperty.Register("SelectionOnFocus", typeof(SelectionOnFocus), typeof(RadMaskedInputBase), new PropertyMetadata(SelectionOnFocus.Unchanged));

        /// <summary>Identifies the SpinMode dependency property.</summary>
        public static readonly DependencyProperty SpinModeProperty = DependencyProperty.Register("SpinMode", typeof(SpinMode), typeof(RadMaskedInputBase), new PropertyMetadata(SpinMode.PositionAndValue));

        /// <summary>Identifies the AllowNull dependency property.</summary>
        public static readonly DependencyProperty AllowNullProperty = DependencyProperty.Register("AllowNull", typeof(bool), typeof(RadMaskedInputBase), new PropertyMetadata(true));

        /// <summary>Identifies the ValueChanging routed event.</summary>
        public static readonly RoutedEvent ValueChangingEvent = EventManager.RegisterRoutedEvent("ValueChanging", RoutingStrategy.Bubble, typeof(EventHandler<RadMaskedInputValueChangingEventArgs>), typeof(RadMaskedInputBase));

        internal static readonly DependencyProperty ValueInternalProperty = DependencyProperty.Register("ValueInternal", typeof(object), typeof(RadMaskedInputBase), new PropertyMetadata(null));

        private string textInternal = string.Empty;
        private int selectionStart;
        private int selectionLength;
        private TextBox textBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadMaskedInputBase"/> class.
        /// </summary>
        protected RadMaskedInputBase()
        {
            this.Builder = new StringBuilder();
            this.LiteralPositions = new List<int>();
            this.EscapedPositions = new List<int>();
            this.Separators = new List<Separator>();
            this.Snapshot = new StateSnapshot(this);
            this.MaskedText = string.Empty;
        }

        /// <summary>Occurs before a typed change reaches the value; handling it reverts the change.</summary>
        public event EventHandler<RadMaskedInputValueChangingEventArgs> ValueChanging
        {
            add { this.AddHandler(ValueChangingEvent, value); }
            remove { this.RemoveHandler(ValueChangingEvent, value); }
        }

        /// <summary>Gets or sets the mask: tokens 'd', 'l', 'a', counts such as "d5", modifiers '&gt;' '&lt;', '\' escapes.</summary>
        public string Mask
        {
            get { return (string)this.GetValue(MaskProperty); }
            set { this.SetValue(MaskProperty, value); }
        }

        /// <summary>Gets or sets the character shown at empty positions.</summary>
        public char Placeholder
        {
            get { return (char)this.GetValue(PlaceholderProperty); }
            set { this.SetValue(PlaceholderProperty, value); }
        }

        /// <summary>Gets or sets the culture of separators and formatting.</summary>
        public CultureInfo Culture
        {
            get { return (CultureInfo)this.GetValue(CultureProperty); }
            set { this.SetValue(CultureProperty, value); }
        }

        /// <summary>Gets or sets the format of the text shown without the focus.</summary>
        public string FormatString
        {
            get { return (string)this.GetValue(FormatStringProperty); }
            set { this.SetValue(FormatStringProperty, value); }
        }

        /// <summary>Gets or sets whether typed characters replace or are inserted.</summary>
        public InputBehavior InputBehavior
        {
            get { return (InputBehavior)this.GetValue(InputBehaviorProperty); }
            set { this.SetValue(InputBehaviorProperty, value); }
        }

        /// <summary>Gets or sets where the caret goes on focus.</summary>
        public SelectionOnFocus SelectionOnFocus
        {
            get { return (SelectionOnFocus)this.GetValue(SelectionOnFocusProperty); }
            set { this.SetValue(SelectionOnFocusProperty, value); }
        }

        /// <summary>Gets or sets whether Up and Down spin the character at the caret.</summary>
        public SpinMode SpinMode
        {
            get { return (SpinMode)this.GetValue(SpinModeProperty); }
            set { this.SetValue(SpinModeProperty, value); }
        }

        /// <summary>Gets or sets whether the value may be null.</summary>
        public bool AllowNull
        {
            get { return (bool)this.GetValue(AllowNullProperty); }
            set { this.SetValue(AllowNullProperty, value); }
        }

        /// <summary>
        /// Gets the mask with its count tokens expanded and escapes removed.
        /// </summary>
        public string MaskedText { get; protected set; }

        internal abstract DependencyProperty BindableValueProperty { get; }

        internal InputBehavior InputBehaviorResolved
        {
            get { return this.InputBehavior == InputBehavior.None ? InputBehavior.Replace : this.InputBehavior; }
        }

        internal bool HasMask
        {
            get { return !string.IsNullOrEmpty(this.Mask); }
        }

        internal object ValueInternal
        {
            get { return this.GetValue(ValueInternalProperty); }
            set { this.SetValue(ValueInternalProperty, value); }
        }

        /// <summary>
        /// The edited text: the mask's literals with typed characters or placeholders.
        /// </summary>
        internal string TextInternal
        {
            get
            {
                return this.textInternal;
            }

            set
            {
                this.textInternal = value ?? string.Empty;
                if (this.textBox != null && this.textBox.Text != this.textInternal)
                {
                    this.textBox.Text = this.textInternal;
                }

                this.selectionStart = Math.Min(this.selectionStart, this.textInternal.Length);
            }
        }

        internal int SelectionStart
        {
            get
            {
                return this.textBox != null ? this.textBox.SelectionStart : this.selectionStart;
            }

            set
            {
                this.selectionStart = Math.Max(0, Math.Min(value, this.TextInternal.Length));
                if (this.textBox != null)
                {
                    this.textBox.SelectionStart = this.selectionStart;
                }
            }
        }

        internal int SelectionLength
        {
            get
            {
                return this.textBox != null ? this.textBox.SelectionLength : this.selectionLength;
            }

            set
            {
                this.selectionLength = Math.Max(0, Math.Min(value, this.TextInternal.Length - this.SelectionStart));
                if (this.textBox != null)
                {
                    this.textBox.SelectionLength = this.selectionLength;
                }
            }
        }

        internal TextBox TextBox
        {
            get { return this.textBox; }
        }

        internal StringBuilder Builder { get; set; }

        internal StateSnapshot Snapshot { get; set; }

        internal List<Separator> Separators { get; private set; }

        internal List<int> LiteralPositions { get; private set; }

        internal List<int> EscapedPositions { get; private set; }

        internal bool IsRevertingValue { get; private set; }

        internal bool IsValueChangingFromInternal { get; private set; }

        internal bool IsLastPositionEditable
        {
            get { return this.MaskedTextResolved.Length > 0 && this.IsEditable(this.MaskedTextResolved.Length - 1); }
        }

        internal bool IsUsingOneWayBinding
        {
            get
            {
                var binding = BindingOperations.GetBinding(this, this.BindableValueProperty);
                return binding != null && binding.Mode == BindingMode.OneWay;
            }
        }

        internal static string AllowedNumericTokens
        {
            get { return "dla"; }
        }

        internal static string AllowedModifierTokens
        {
            get { return "<>"; }
        }

        /// <summary>
        /// Gets the masked text after the upgrading (if needed), which will be e.g. parsed for sections, regex etc.
        /// </summary>
        protected virtual string MaskedTextResolved
        {
            get { return this.MaskedText; }
        }

        /// <summary>
        /// Looks up the text box part and routes its input to the editor.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (this.textBox != null)
            {
                this.textBox.PreviewTextInput -= this.OnTextBoxPreviewTextInput;
                this.textBox.PreviewKeyDown -= this.OnTextBoxPreviewKeyDown;
                this.textBox.GotKeyboardFocus -= this.OnTextBoxGotKeyboardFocus;
                this.textBox.LostKeyboardFocus -= this.OnTextBoxLostKeyboardFocus;
                DataObject.RemovePastingHandler(this.textBox, this.OnTextBoxPasting);
            }

            base.OnApplyTemplate();
            this.textBox = this.GetTemplateChild(TextBoxPartName) as TextBox;

            if (this.textBox != null)
            {
                this.textBox.PreviewTextInput += this.OnTextBoxPreviewTextInput;
                this.textBox.PreviewKeyDown += this.OnTextBoxPreviewKeyDown;
                this.textBox.GotKeyboardFocus += this.OnTextBoxGotKeyboardFocus;
                this.textBox.LostKeyboardFocus += this.OnTextBoxLostKeyboardFocus;
                DataObject.AddPastingHandler(this.textBox, this.OnTextBoxPasting);
                this.UpdateDisplayText();
            }
        }

        internal static bool IsValidToken(char token, TokenTypes type)
        {
            return TokenLocator.GetTokenRule(token, type) != null;
        }

        /// <summary>
        /// Called by the derived editor's Value callback: an outside change of the value is
        /// copied to the internal value and, when asked, to the text.
        /// </summary>
        internal static void OnValueChangedBase(DependencyObject d, DependencyPropertyChangedEventArgs args, bool updateText)
        {
            var input = (RadMaskedInputBase)d;
            if (input.IsValueChangingFromInternal)
            {
                return;
            }

            input.CoerceInternalValueFromStronglyTypeValueOverride();
            if (updateText)
            {
                input.CoerceText();
            }
        }

        internal bool IsCharValid(char character)
        {
            return !char.IsControl(character) || this.IsSeparatorNoMask(character);
        }

        internal bool IsLiteral(int position)
        {
            return this.LiteralPositions.Contains(position);
        }

        internal bool IsEscaped(int position)
        {
            return this.EscapedPositions.Contains(position);
        }

        internal bool IsSeparator(char character)
        {
            return this.Separators.Any(s => s.Token.IndexOf(character) >= 0);
        }

        internal bool GetAllowNull()
        {
            return this.AllowNull;
        }

        internal bool GetCaretToEndOfTextOnFocus()
        {
            return this.SelectionOnFocus == SelectionOnFocus.CaretToEnd;
        }

        /// <summary>
        /// Rebuilds the text from the value and shows it.
        /// </summary>
        internal void CoerceText()
        {
            int start = this.SelectionStart;
            this.TextInternal = this.CoerceTextOverride(ref start);
            this.UpdateDisplayText();
        }

        /// <summary>
        /// Removes characters of the unmasked text, and updates the internal value when asked.
        /// </summary>
        internal void Remove(int start, int length, bool updateValue)
        {
            start = Math.Max(0, Math.Min(start, this.TextInternal.Length));
            length = Math.Max(0, Math.Min(length, this.TextInternal.Length - start));
            this.TextInternal = this.TextInternal.Remove(start, length);
            this.SelectionStart = start;
            if (updateValue)
            {
                this.CoerceValueOverride();
            }
        }

        internal int GetRightOffset()
        {
            return this.TextInternal.Length - this.SelectionStart;
        }

        internal void SetFromRightOffset(int offsetFromRight)
        {
            this.SelectionStart = this.TextInternal.Length - offsetFromRight;
        }

        internal int FindPreviousAvailablePositionNoMask()
        {
            return Math.Max(0, this.SelectionStart - 1);
        }

        /// <summary>
        /// The start of the word that ends at the position: after the nearest separator before it.
        /// </summary>
        internal int FindPreviousSeparatorPosition(int position)
        {
            int i = Math.Min(position, this.TextInternal.Length - 1);
            while (i > 0 && this.IsSeparatorNoMask(this.TextInternal[i]))
            {
                i--;
            }

            while (i > 0 && !this.IsSeparatorNoMask(this.TextInternal[i - 1]))
            {
                i--;
            }

            return Math.Max(0, i);
        }

        protected abstract string ParseMask();

        protected abstract bool CoerceValueOverride();

        protected abstract string CoerceTextOverride(ref int selectionStart);

        protected abstract string CoerceTextInternalOverride(ref int selectionStart);

        protected abstract string CoerceDisplayTextOverride();

        protected abstract void CoerceStronglyTypeValueFromInternalValueOverride();

        protected abstract void CoerceInternalValueFromStronglyTypeValueOverride();

        protected abstract string GetValidCharOverride(char character, ref int position, bool? forwardSpin, out bool isValid);

        protected abstract bool ValueChangingOverride(RoutedEventArgs args);

        protected abstract void UpdateEditableTextEndPositionsOverride(ref int start, ref int end);

        protected abstract bool IsSeparatorNoMask(char character);

        protected abstract bool HandleEnterKey();

        protected abstract bool HandleSpaceKey();

        /// <summary>
        /// Called when '-' is pressed; true if the key has been handled.
        /// </summary>
        protected virtual bool HandleSubstractKey()
        {
            return false;
        }

        /// <summary>
        /// Spins the character at the position forward or back; the derived editor changes it.
        /// </summary>
        protected virtual void HandleSpin(int position, bool? forwardSpin)
        {
            this.Snapshot.TakeSnapshot();
        }

        /// <summary>
        /// Removes the selected text before a character is typed into an unmasked editor.
        /// </summary>
        protected virtual void InsertCharNoMask(char character)
        {
            if (this.Snapshot.SelectionLength > 0)
            {
                this.Remove(this.Snapshot.CaretIndex, this.Snapshot.SelectionLength, false);
                this.Snapshot.SelectionLength = 0;
            }
        }

        protected virtual void HandleBackKeyNoMask()
        {
        }

        protected internal abstract void ProcessChar(char inputSymbol);

        protected internal abstract void MoveCharactersInInsertBehavior(ref int position, char inputSymbol, bool forward);

        /// <summary>
        /// The nearest editable position from the given one in that direction.
        /// </summary>
        protected internal virtual int FindNextAvailablePosition(bool forward, int position)
        {
            int length = this.MaskedTextResolved.Length;
            if (forward)
            {
                while (position < length && !this.IsEditable(position))
                {
                    position++;
                }
            }
            else
            {
                while (position > 0 && !this.IsEditable(position))
                {
                    position--;
                }
            }

            return position;
        }

        /// <summary>
        /// The caret position to take on focus.
        /// </summary>
        protected virtual int OnSelectionOnFocus(SelectionOnFocus selectionOnFocus)
        {
            switch (selectionOnFocus)
            {
                case SelectionOnFocus.CaretToBeginning:
                    int start = 0, end = 0;
                    if (this.HasMask)
                    {
                        this.UpdateEditableTextEndPositionsOverride(ref start, ref end);
                    }

                    return start;
                case SelectionOnFocus.CaretToEnd:
                    return this.TextInternal.Length;
                case SelectionOnFocus.SelectAll:
                    return 0;
                default:
                    return this.SelectionStart;
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadMaskedInputBaseAutomationPeer(this);
        }

        private static void OnMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var input = (RadMaskedInputBase)d;
            input.LiteralPositions.Clear();
            input.EscapedPositions.Clear();
            input.MaskedText = string.Empty;
            input.Separators.Clear();
            input.Separators.Add(new Separator(input.Culture.NumberFormat.NumberDecimalSeparator));

            if (input.HasMask)
            {
                input.ParseMask();
                var text = new StringBuilder(input.MaskedTextResolved);
                for (int i = 0; i < text.Length; i++)
                {
                    if (input.IsEditable(i))
                    {
                        text[i] = input.Placeholder;
                    }
                }

                input.textInternal = text.ToString();
            }

            input.CoerceText();
        }

        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadMaskedInputBase)d).UpdateDisplayText();
        }

        private bool IsEditable(int position)
        {
            return !this.IsLiteral(position) && !this.IsEscaped(position);
        }

        private void UpdateDisplayText()
        {
            if (this.textBox != null)
            {
                this.UpdateDisplayText(this.textBox.IsKeyboardFocusWithin);
            }
        }

        /// <summary>
        /// While focused the edited text is shown, else the formatted display text.
        /// </summary>
        private void UpdateDisplayText(bool isFocused)
        {
            this.textBox.Text = isFocused ? this.TextInternal : this.CoerceDisplayTextOverride();
        }

        /// <summary>
        /// Hands a changed text on to the value: the derived editor turns it into the internal value,
        /// a ValueChanging handler may revert it, else the editor's Value takes it.
        /// </summary>
        private void CommitTextChange()
        {
            this.IsValueChangingFromInternal = true;
            try
            {
                if (this.HasMask && !this.CoerceValueOverride())
                {
                    return;
                }

                var args = new RadMaskedInputValueChangingEventArgs(this.ValueInternal, this.TextInternal, ValueChangingEvent, this);
                if (this.ValueChangingOverride(args))
                {
                    return;
                }

                this.RaiseEvent(args);
                if (args.Handled)
                {
                    int start = this.SelectionStart;
                    this.IsRevertingValue = true;
                    this.ValueInternal = args.ReverseValue;
                    this.TextInternal = this.CoerceTextOverride(ref start);
                    this.SelectionStart = start;
                    return;
                }

                this.CoerceStronglyTypeValueFromInternalValueOverride();
            }
            finally
            {
                this.IsRevertingValue = false;
                this.IsValueChangingFromInternal = false;
            }
        }

        private void TypeText(string text)
        {
            foreach (char c in text)
            {
                this.Snapshot.TakeSnapshot();
                if (this.HasMask)
                {
                    int position = this.FindNextAvailablePosition(true, this.SelectionStart);
                    if (position >= this.MaskedTextResolved.Length)
                    {
                        continue;
                    }

                    bool isValid;
                    string valid = this.GetValidCharOverride(c, ref position, null, out isValid);
                    if (!isValid || string.IsNullOrEmpty(valid))
                    {
                        continue;
                    }

                    this.Snapshot.CaretIndex = position;
                    this.ProcessChar(valid[0]);
                }
                else
                {
                    this.ProcessChar(c);
                }

                this.CommitTextChange();
            }
        }

        /// <summary>
        /// Puts placeholders at the editable positions from start, length long (or the one before
        /// the caret when going back).
        /// </summary>
        private void ClearMasked(bool back)
        {
            int start = this.SelectionStart;
            int length = this.SelectionLength;
            if (length == 0)
            {
                start = back ? this.FindNextAvailablePosition(false, start - 1) : this.FindNextAvailablePosition(true, start);
                if (start < 0 || start >= this.TextInternal.Length || !this.IsEditable(start))
                {
                    return;
                }

                length = 1;
            }

            var text = new StringBuilder(this.TextInternal);
            for (int i = start; i < start + length && i < text.Length; i++)
            {
                if (this.IsEditable(i))
                {
                    text[i] = this.Placeholder;
                }
            }

            this.TextInternal = text.ToString();
            this.SelectionStart = back || length > 1 ? start : start + 1;
        }

        /// <summary>
        /// Insert behaviour: Back deletes the character before the caret (the one before a literal
        /// when the caret follows it), Delete the one at the next editable position; the
        /// following characters move left.
        /// </summary>
        private void DeleteInInsertBehavior(bool back)
        {
            int position = this.FindNextAvailablePosition(!back, back ? this.SelectionStart - 1 : this.SelectionStart);
            if (position >= 0 && position < this.TextInternal.Length)
            {
                this.SelectionStart = position;
                this.MoveCharactersInInsertBehavior(ref position, this.Placeholder, !back);
            }
        }

        /// <summary>
        /// A character valid for its token, or an escaped one, is spun by the derived editor; any
        /// other (such as the placeholder) becomes the first or last character the token allows.
        /// </summary>
        private void Spin(int position, bool forward)
        {
            bool isValid = false;
            char current = this.TextInternal[position];
            string valid = this.IsEscaped(position) ? null : this.GetValidCharOverride(current, ref position, forward, out isValid);
            if (!isValid || string.IsNullOrEmpty(valid) || valid[0] == current)
            {
                this.HandleSpin(position, forward);
                return;
            }

            this.Snapshot.TakeSnapshot();
            var text = new StringBuilder(this.TextInternal);
            text[position] = valid[0];
            this.TextInternal = text.ToString();
        }

        private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            this.TypeText(e.Text);
        }

        private void OnTextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
            var text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (!string.IsNullOrEmpty(text))
            {
                this.TypeText(text);
            }
        }

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.Snapshot.TakeSnapshot();
            switch (e.Key)
            {
                case Key.Back:
                case Key.Delete:
                    if (this.HasMask && this.InputBehaviorResolved == InputBehavior.Insert && this.SelectionLength == 0)
                    {
                        this.DeleteInInsertBehavior(e.Key == Key.Back);
                    }
                    else if (this.HasMask)
                    {
                        this.ClearMasked(e.Key == Key.Back);
                    }
                    else if (e.Key == Key.Back)
                    {
                        this.HandleBackKeyNoMask();
                    }
                    else
                    {
                        this.Remove(this.SelectionStart, Math.Max(1, this.SelectionLength), true);
                    }

                    this.CommitTextChange();
                    e.Handled = true;
                    break;
                case Key.Up:
                case Key.Down:
                    if (this.HasMask && this.SpinMode != SpinMode.None)
                    {
                        int start = this.SelectionStart;
                        int position = this.FindNextAvailablePosition(true, start);
                        if (position < this.TextInternal.Length)
                        {
                            this.Spin(position, e.Key == Key.Up);
                            this.CommitTextChange();
                            this.SelectionStart = start;
                        }

                        e.Handled = true;
                    }

                    break;
                case Key.Enter:
                    e.Handled = this.HandleEnterKey();
                    break;
                case Key.Space:
                    e.Handled = this.HandleSpaceKey();
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    e.Handled = this.HandleSubstractKey();
                    break;
            }
        }

        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.UpdateDisplayText(true);
            int caret = this.OnSelectionOnFocus(this.SelectionOnFocus);
            if (this.SelectionOnFocus == SelectionOnFocus.SelectAll)
            {
                this.textBox.SelectAll();
            }
            else
            {
                this.SelectionStart = caret;
            }
        }

        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.UpdateDisplayText(false);
        }
    }
}
