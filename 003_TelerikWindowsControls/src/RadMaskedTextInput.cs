using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.MaskedInput;
using Telerik.Windows.Controls.MaskedInput.Sections;
using Telerik.Windows.Controls.MaskedInput.Tokens;
using Telerik.Windows.Controls.MaskedInput.Tokens.Modifier;
using Telerik.Windows.Controls.GridView;
#if !SILVERLIGHT
using System.Windows.Markup;
using System.Windows.Automation.Peers;
#endif

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// RadMaskedTextInput represents a specialized masked editbox that displays text/strings/numeric values that have certain format as defined by its Mask property.
    /// </summary>
    [Telerik.Windows.Controls.GridView.GridViewEditorProvider(typeof(MaskedTextInputGridViewEditor))]
    [Themable]
    [TelerikToolboxCategory("Input")]
    public class RadMaskedTextInput : RadMaskedSectionBase
    {
        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(RadMaskedTextInput), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        
        static RadMaskedTextInput()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadMaskedTextInput), new FrameworkPropertyMetadata(typeof(RadMaskedTextInput)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadMaskedTextInput"/> class. 
        /// </summary>
        public RadMaskedTextInput()
        {
            TelerikLicense.Verify(this);
        }

        /// <summary>
        /// Gets or sets the value that should be displayed in masked textbox. 
        /// </summary>
        public string Value
        {
            get
            {
                return (string)this.GetValue(RadMaskedTextInput.ValueProperty);
            }
            set
            {
                this.SetValue(RadMaskedTextInput.ValueProperty, value);
            }
        }
        
        /// <summary>
        /// Gets the Pseudo-bindable value property.
        /// This property is used by the BindFromPseudoProperty/BindToPseudoProperty methods of the BindableObject base class.
        /// When overriden allows for transparent value binding to properties other than the value property.
        /// </summary>
        /// <value>The bindable value property.</value>
        internal override DependencyProperty BindableValueProperty
        {
            get
            {
                return RadMaskedTextInput.ValueProperty;
            }
        }

        /// <summary>
        /// Gets the masked text after the upgrading (if needed), which will be e.g. parsed for sections, regex etc.
        /// </summary>
        protected override string MaskedTextResolved
        {
            get
            {
                return this.MaskedText;
            }
        }

        private static string DigitRegex
        {
            get
            {
                return "[" + RadMaskedInputBase.AllowedModifierTokens + "]?" + "([" + RadMaskedInputBase.AllowedNumericTokens + "]?)([0-9]+)[,.]?([0-9]*)";
            }
        }

        private static string LiteralRegex
        {
            get
            {
                return "([" + RadMaskedInputBase.AllowedNumericTokens + "]+)[,.]?([" + RadMaskedInputBase.AllowedNumericTokens + "]*)";
            }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.Snapshot = new Telerik.Windows.Controls.MaskedInput.StateSnapshot(this);
            this.Snapshot.TakeSnapshot();
        }

        /// <summary>
        /// Gets the sections as location and value pair from resolved masked text.
        /// </summary>
        /// <returns>
        /// Dictionary representing mask sections location and value pair.
        /// </returns>
        public virtual Dictionary<int, string> GetSectionsFromMaskedTextOverride()
        {
            return this.GetSectionsFromMaskedText(this.MaskedTextResolved);
        }

        internal string ParseDigitMask(string mask)
        {
            StringBuilder result = new StringBuilder();
            bool needsDecimalSeparator = false;
            string[] numericInfo = mask.Split(new[] { ',', '.' }, StringSplitOptions.RemoveEmptyEntries);

            int decimalDigits = 0;
            needsDecimalSeparator = numericInfo.Length > 1 && int.Parse(numericInfo[1]) > 0;
            int tokenIndex = numericInfo[0].IndexOfAny(RadMaskedInputBase.AllowedNumericTokens.ToCharArray());
            if (tokenIndex == -1)
            {
                return mask;
            }

            var tokenChar = numericInfo[0][tokenIndex];
            var rule = TokenLocator.GetTokenRule(tokenChar, TokenTypes.AlphaNumeric);
            if (rule == null)
            {
                return mask;
            }

            if (numericInfo.Length <= 1 || !int.TryParse(numericInfo[1][0].ToString(), out decimalDigits))
            {
                decimalDigits = 0; // No decimal digits specified in mask.
            }

            if (needsDecimalSeparator)
            {
                result.Append(this.Culture.NumberFormat.NumberDecimalSeparator);
            }

            for (int i = 0; i < decimalDigits; i++)
            {
                result.Append(tokenChar.ToString());
            }

            int loopCount;

            if (numericInfo[0].Length > 1)
            {
                loopCount = int.Parse(numericInfo[0].Substring(tokenIndex + 1).ToString());

                if (loopCount == 0)
                {
                    loopCount++;
                }

                for (int i = 0; i < loopCount; i++)
                {
                    result.Insert(0, tokenChar.ToString());
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            StyleManager.SetDefaultStyleKey(this, typeof(RadMaskedTextInput));
        }

        protected override string ParseMask()
        {
            StringBuilder builder = new StringBuilder(this.Mask);
            StringBuilder formatString = new StringBuilder();
            IEnumerable<Match> digitMatches = RadMaskedTextInput.GetSectionMatchesFromRegex(RadMaskedTextInput.DigitRegex, this.Mask);
            if (this.Mask.Length == 0)
            {
                return string.Empty;
            }

            this.Sections.Clear();

            foreach (Match match in digitMatches)
            {
                formatString = new StringBuilder(this.ParseDigitMask(match.Value));
                builder.Replace(match.Value, formatString.ToString());
                TextualSectionInfo info = new TextualSectionInfo(formatString.ToString());
                info.FormattingRule = (IModifierTokenValidationRule)TokenLocator.GetTokenRule(match.Value[0], TokenTypes.Modifier);
                this.Sections.Add(info);
            }

            this.EscapedPositions.Clear();
            this.LiteralPositions.Clear();
            int subtractOffsetForLiterals = 0;

            for (int i = 0; i < builder.Length; i++)
            {
                if (builder[i] == '\\')
                {
                    this.EscapedPositions.Add(i - subtractOffsetForLiterals);
                    builder.Remove(i, 1);
                                      
                    if (builder.Length > 0 && builder.Length > i + 1 && builder[i] == 'r')
                    {
                        // This is \r, which is a carriage return, so it is replaced with a new line
                        builder.Remove(i, 1);
                        builder.Insert(i, Environment.NewLine);
                    }
                }
                else if (RadMaskedInputBase.IsValidToken(builder[i], TokenTypes.AlphaNumeric) == false)
                {
                    this.LiteralPositions.Add(i - subtractOffsetForLiterals);
                }
            }

            this.MaskedText = builder.ToString();
            this.RefreshSectionPositions();

            return this.MaskedText;
        }

        protected override string GetValidCharOverride(char character, ref int position, bool? forwardSpin, out bool isValid)
        {
            char maskToken = this.MaskedTextResolved[position];

            isValid = false;
            ITokenValidationRule tokenRule = TokenLocator.GetTokenRule(maskToken, TokenTypes.AlphaNumeric);

            if (tokenRule != null)
            {
                isValid = tokenRule.IsValid(character);
            }

            if (isValid)
            {
                return character.ToString();
            }
            else
            {
                if (forwardSpin == null)
                {
                    isValid = false;
                    character = this.TextInternal[position];
                    
                    return character.ToString();
                }

                if (forwardSpin == true)
                {
                    isValid = true;
                    char resultToCharAtPosition = TokenLocator.GetFirstAllowedCharForTokenRule(maskToken, TokenTypes.AlphaNumeric);
                    return resultToCharAtPosition.ToString();
                }
                else
                {
                    isValid = true;
                    return TokenLocator.GetLastAllowedCharForTokenRule(maskToken, TokenTypes.AlphaNumeric).ToString();
                }
            }
        }

        protected override bool CoerceValueOverride()
        {
            string result = string.Empty;

            if (this.HasMask)
            {
                StringBuilder builder = new StringBuilder(this.ApplyFormattingRules(this.TextInternal));

                //// First, replace all non-valid tokens with the Placeholder
                List<char> separatorAndPlaceholderChars = new List<char>(this.Separators.SelectMany(x => x.Token));
                separatorAndPlaceholderChars.Add(this.Placeholder);

                if (builder.Length != this.MaskedTextResolved.Length)
                {
                    return false;
                }

                for (int i = builder.Length - 1; i >= 0; i--)
                {
                    if (RadMaskedInputBase.IsValidToken(this.MaskedTextResolved[i], TokenTypes.AlphaNumeric) == false || this.IsEscaped(i))
                    {
                        builder[i] = this.Placeholder;
                    }
                }

                string[] parts = builder.ToString().Split(separatorAndPlaceholderChars.ToArray(), StringSplitOptions.RemoveEmptyEntries);
                char[] numbers = parts.SelectMany(x => x).ToArray();
                result = new string(numbers);
            }
            else
            {
                result = this.TextInternal;
            }

            this.SetValue(RadMaskedInputBase.ValueInternalProperty, result);
            return true;
        }

        protected override string CoerceTextOverride(ref int selectionStart)
        {
            if (this.HasMask)
            {
                string result = string.Empty;
                this.Builder = new StringBuilder(this.MaskedTextResolved);

                if (this.IsValueChangingFromInternal == false)
                {
                    string valueString = this.Value == null ? string.Empty : this.Value.ToString();
                    Dictionary<int, string> valueParts = this.GetSectionsFromMaskedTextOverride();
                    int currentIndex = 0;
                    Dictionary<int, string> extractedSections = new Dictionary<int, string>();
                    
                    for (int i = 0; i < valueParts.Count; i++)
                    {
                        var beginIndex = currentIndex;

                        if (beginIndex == valueString.Length)
                        {
                            // The end of the string is reached, leave the rest of the current value as place holders
                            extractedSections.Add(
                                valueParts.ElementAt(i).Key, 
                                new string(this.Placeholder, valueParts.ElementAt(i).Value.Length));

                            continue;
                        }
                        
                        string sectionResolved = this.ExtractValueFromSection(valueParts.ElementAt(i).Value, valueString, ref beginIndex);

                        if (string.IsNullOrEmpty(sectionResolved) == false)
                        {
                            extractedSections.Add(valueParts.ElementAt(i).Key, sectionResolved);
                            currentIndex = beginIndex;
                        }
                        else
                        {
                            // The mask does not match the String, leave the rest of the section as place holder
                            extractedSections.Add(
                                valueParts.ElementAt(i).Key, 
                                new string(this.Placeholder, valueParts.ElementAt(i).Value.ToString().Length));

                            currentIndex = beginIndex;
                        }
                    }

                    foreach (var section in extractedSections)
                    {
                        // We may have different sections of the same value for e.g. dd/dd/dddd. So we should make sure we replace the correct ones, starting from the first index of...
                        int startIndex = this.FirstIndexOfMaskSectionFromMaskedText(this.Builder, valueParts[section.Key]);
                        this.Builder.Replace(valueParts[section.Key], section.Value, startIndex, section.Value.Length);
                    }
                }

                //// We have cleared the value from external source
                else if (this.Value != null && string.IsNullOrEmpty(this.Value.ToString()))
                {
                    this.Builder = new StringBuilder(this.TextInternal);
                    for (int i = 0; i < this.Builder.Length; i++)
                    {
                        if (this.IsSeparator(this.Builder[i]) == false && this.IsEscaped(i) == false && IsLiteral(i) == false)
                        {
                            this.Builder[i] = this.Placeholder;
                        }
                    }
                }
                else if (this.IsRevertingValue)
                {
                    var ss = this.SelectionStart;
                    this.Builder = new StringBuilder(this.CoerceTextInternalOverride(ref ss));
                }
                else
                {
                    this.Builder = new StringBuilder(this.TextInternal);
                }

                result = this.ApplyFormattingRules(this.Builder.ToString());

                return result;
            }
            else
            {
                if (string.Equals(this.TextInternal, this.ValueInternal) == false)
                {
                    this.TextInternal = (string)this.ValueInternal ?? string.Empty;
                }

                return this.TextInternal;
            }
        }

        protected override string CoerceTextInternalOverride(ref int selectionStart)
        {
            if (this.HasMask == false)
            {
                return this.ValueInternal == null ? string.Empty : this.ValueInternal.ToString();
            }

            string result = string.Empty;
            this.Builder = new StringBuilder(this.MaskedTextResolved);

            if (this.ValueInternal != null)
            {
                string valueString = this.ValueInternal.ToString();
                Dictionary<int, string> valueParts = this.GetSectionsFromMaskedTextOverride();
                int currentIndex = 0;
                Dictionary<int, string> extractedSections = new Dictionary<int, string>();

                for (int i = 0; i < valueParts.Count; i++)
                {
                    var beginIndex = currentIndex;

                    if (beginIndex == valueString.Length)
                    {
                        // The end of the string is reached, leave the rest of the current value as place holders
                        extractedSections.Add(
                            valueParts.ElementAt(i).Key,
                            new string(this.Placeholder, valueParts.ElementAt(i).Value.ToString().Length));

                        continue;
                    }
                    
                    string sectionResolved = this.ExtractValueFromSection(valueParts.ElementAt(i).Value, valueString, ref beginIndex);

                    if (string.IsNullOrEmpty(sectionResolved) == false)
                    {
                        extractedSections.Add(valueParts.ElementAt(i).Key, sectionResolved);
                        currentIndex = beginIndex;
                    }
                    else
                    {
                        // The mask does not match the String, leave the rest of the section as place holder
                        extractedSections.Add(
                            valueParts.ElementAt(i).Key,
                            new string(this.Placeholder, valueParts.ElementAt(i).Value.ToString().Length));

                        currentIndex = beginIndex;
                    }
                }

                foreach (var section in extractedSections)
                {
                    int startIndex = this.FirstIndexOfMaskSectionFromMaskedText(this.Builder, valueParts[section.Key]);

                    for (var i = 0; i < valueParts[section.Key].Length; i++)
                    {
                        this.Builder[startIndex + i] = section.Value[i];
                    }
                }

                result = this.Builder.ToString();
            }

            return result;
        }

        protected override string CoerceDisplayTextOverride()
        {
            string result = string.Empty;
            result = this.TextInternal;

            if (this.HasMask == false)
            {
                return result;
            }

            if (string.IsNullOrEmpty(result) == false && string.IsNullOrEmpty(this.FormatString) == false && string.IsNullOrEmpty(this.Value) == false)
            {
                bool containsFormatSymbol = this.FormatString.Contains("{");

                try
                {
                    if (containsFormatSymbol)
                    {
                        result = string.Format(this.Culture, this.FormatString, this.Value);
                    }
                }
                catch (FormatException)
                {
                }
            }

            return result;
        }

        protected override void CoerceStronglyTypeValueFromInternalValueOverride()
        {
            object valueToSet = this.GetValue(RadMaskedInputBase.ValueInternalProperty);

            if (this.GetAllowNull() == false && valueToSet == null)
            {
                valueToSet = null;
            }

            if (this.IsUsingOneWayBinding)
            {
                this.SetCurrentValue(RadMaskedTextInput.ValueProperty, valueToSet);
            }
            else
            {
                this.SetValue(RadMaskedTextInput.ValueProperty, valueToSet);
            }
        }

        protected override void CoerceInternalValueFromStronglyTypeValueOverride()
        {
            this.SetValue(RadMaskedInputBase.ValueInternalProperty, this.GetValue(RadMaskedTextInput.ValueProperty));
        }

        protected override bool ValueChangingOverride(RoutedEventArgs args)
        {
            RadMaskedInputValueChangingEventArgs valueChangingArgs = (RadMaskedInputValueChangingEventArgs)args;
            
            if (valueChangingArgs.NewValue == null)
            {
                valueChangingArgs.Handled = false;
                return valueChangingArgs.Handled;
            }

            string newValue = valueChangingArgs.NewValue.ToString();
            string oldValue = this.Value == null ? string.Empty : this.Value.ToString();

            valueChangingArgs.Handled = newValue == oldValue;
            valueChangingArgs.ReverseValue = oldValue;

            return valueChangingArgs.Handled;
        }

        protected override int OnSelectionOnFocus(SelectionOnFocus selectionOnFocus)
        {
            if (this.GetCaretToEndOfTextOnFocus())
            {
                return (this.TextInternal ?? string.Empty).Length;
            }

            return base.OnSelectionOnFocus(selectionOnFocus);
        }

        /// <summary>
        /// Called when '-' character is pressed.
        /// </summary>
        /// <returns>true if the character has been handled. false otherwise.</returns>
        protected override bool HandleSubstractKey()
        {
            base.HandleSubstractKey();
            return false;
        }

        /// <summary>
        /// Handles a space key.
        /// </summary>
        /// <returns>
        /// true if the character has been handled. false otherwise.
        /// </returns>
        protected override bool HandleSpaceKey()
        {            
            this.Snapshot.RestoreSnapshot();
            this.Snapshot.TakeSnapshot();
            return false;
        }

        protected override void HandleSpin(int position, bool? forwardSpin)
        {
            base.HandleSpin(position, forwardSpin);
            char maskChar = this.MaskedTextResolved[position];
            char inputChar = this.TextInternal[position];
            char nextChar = (char)(inputChar + (forwardSpin.Value ? 1 : -1));
            bool forward = forwardSpin.Value;
            ITokenValidationRule rule = TokenLocator.GetTokenRule(maskChar, TokenTypes.AlphaNumeric);

            if (rule != null)
            {
                int index = rule.ValidChars.IndexOf(inputChar);

                if (index != -1)
                {
                    if (forward)
                    {
                        if (index + 1 < rule.ValidChars.Length)
                        {
                            nextChar = rule.ValidChars[index + 1];
                        }
                        else
                        {
                            nextChar = rule.ValidChars.First();
                        }
                    }
                    else if (!forward)
                    {
                        if (index - 1 >= 0)
                        {
                            nextChar = rule.ValidChars[index - 1];
                        }
                        else
                        {
                            nextChar = rule.ValidChars.Last();
                        }
                    }
                }

                int selectionStart = this.SelectionStart;
                StringBuilder builder = new StringBuilder(this.TextInternal);
                builder[position] = nextChar;
                this.TextInternal = builder.ToString();
                this.SelectionStart = selectionStart;

                this.CoerceValueOverride();
            }
        }

        protected override void RefreshSectionPositions()
        {
            int currentIndex = 0;

            foreach (SectionInfo section in this.Sections)
            {
                int selectionBegin = this.MaskedTextResolved.ToString().IndexOf(section.Format, currentIndex);
                if (selectionBegin != -1 && selectionBegin < this.MaskedTextResolved.Length)
                {
                    currentIndex = selectionBegin;
                }

                section.StartPosition = currentIndex;
                section.EndPosition = section.StartPosition + section.Format.Length - 1;
                currentIndex += section.Format.Length;
            }
        }

        protected override void UpdateEditableTextEndPositionsOverride(ref int start, ref int end)
        {
            int begin = 0;
            int finish = this.MaskedTextResolved.Length;

            for (int i = 0; i < this.MaskedTextResolved.Length; i++)
            {
                char c = this.MaskedTextResolved[i];

                if (this.IsEscaped(i) == false && TokenLocator.GetTokenRule(c, TokenTypes.AlphaNumeric) != null)
                {
                    begin = i;
                    break;
                }
            }

            start = begin;

            for (int i = this.MaskedTextResolved.Length - 1; i >= 0; i--)
            {
                char c = this.MaskedTextResolved[i];

                if (this.IsEscaped(i) == false && TokenLocator.GetTokenRule(c, TokenTypes.AlphaNumeric) != null)
                {
                    finish = i;
                    break;
                }
            }

            end = finish;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            RadMaskedInputBase.OnValueChangedBase(d, args, true);
        }

        /// <summary>
        /// Checks whether the character is valid for the given mask token.
        /// </summary>
        /// <param name="c">The character to validate</param>
        /// <param name="token">The token to be compared by</param>
        /// <returns>
        /// True if the character is valid for the token. False otherwise.
        /// </returns>
        private static bool IsPositionValid(char c, char token)
        {
            ITokenValidationRule rule = TokenLocator.GetTokenRule(token, TokenTypes.AlphaNumeric);
            return rule.IsValid(c);
        }

        private static IEnumerable<Match> GetSectionMatchesFromRegex(string regex, string textToSearch)
        {
            Regex alpha = new Regex(regex);
            IEnumerable<Match> matches = alpha.Matches(textToSearch).Cast<Match>().Where(x => x.Length > 1);

            return matches;
        }

        private int FirstIndexOfMaskSectionFromMaskedText(StringBuilder maskedText, string section)
        {
            int firstIndex = -1;
            bool stop = false;

            for (int i = 0; i < maskedText.Length; i++)
            {
                if (maskedText[i] == section[0] && this.IsEscaped(i) == false)
                {
                    bool hasNoEscapedPositionsAfterStart = this.EscapedPositions.Where(x => x > i && x < i + section.Length).Count() == 0;
                    bool sectionStartsAtIndex = maskedText.ToString().Substring(i, section.Length) == section;

                    stop = hasNoEscapedPositionsAfterStart && sectionStartsAtIndex;

                    if (stop)
                    {
                        return i;
                    }
                }
            }

            return firstIndex;
        }

        private Dictionary<int, string> GetSectionsFromMaskedText(string maskedText)
        {
            Dictionary<int, string> extractedSections = new Dictionary<int, string>();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < maskedText.Length; i++)
            {
                if (IsEscaped(i))
                {
                    if (sb.Length > 0)
                    {
                        extractedSections.Add(i - sb.Length, sb.ToString());
                    }

                    sb = new StringBuilder();
                }
                else if (RadMaskedInputBase.IsValidToken(this.Builder[i], TokenTypes.AlphaNumeric))
                {
                    sb.Append(maskedText[i]);
                    
                    if (i == maskedText.Length - 1 && sb.Length > 0)
                    {
                        extractedSections.Add(i - sb.Length, sb.ToString());
                    }
                }
                else
                {
                    if (sb.Length > 0)
                    {
                        extractedSections.Add(i - sb.Length, sb.ToString());
                    }

                    sb = new StringBuilder();
                }
            }

            return extractedSections;
        }

        private string ExtractValueFromSection(string section, string value, ref int index)
        {
            string result = string.Empty;
            int sectionIndex = 0;

            for (int i = index; i < value.Length; i++)
            {
                if (sectionIndex == section.Length)
                {
                    index = i;
                    return result;
                }

                char valueChar = value[i];
                bool isPositionValid = IsPositionValid(valueChar, section[sectionIndex]);

                if (isPositionValid)
                {
                    result += valueChar;
                    sectionIndex++;
                }
            }

            index = value.Length;

            return result.PadRight(section.Length, this.Placeholder);
        }

        private string ApplyFormattingRules(string textToFormat)
        {
            StringBuilder builder = new StringBuilder(textToFormat);

            foreach (TextualSectionInfo section in this.Sections.Cast<TextualSectionInfo>())
            {
                if (section.FormattingRule != null)
                {
                    string originalSection = textToFormat.Substring(section.StartPosition, section.Format.Length);
                    builder.Replace(originalSection, section.FormattingRule.ApplyFormatTo(originalSection), section.StartPosition, section.Format.Length);
                }
            }

            return builder.ToString();
        }

        protected override void InsertCharNoMask(char character)
        {
            if (this.IsCharValid(character))
            {
                base.InsertCharNoMask(character);

                int offsetFromRight = this.GetRightOffset();

                this.Builder = new StringBuilder(this.TextInternal);

                if (this.InputBehaviorResolved == MaskedInput.InputBehavior.Insert)
                {
                    this.Builder.Insert(this.Snapshot.CaretIndex, character.ToString());
                }
                else
                {
                    if (this.Builder.Length > this.SelectionStart)
                    {
                        this.Builder[this.SelectionStart] = character;
                        offsetFromRight--;
                    }
                    else
                    {
                        this.Builder.Insert(this.SelectionStart, character.ToString());
                    }
                }

                this.TextInternal = this.Builder.ToString();

                this.CoerceValueOverride();
                this.CoerceText();
                this.SetFromRightOffset(offsetFromRight);
            }
        }

        protected override void HandleBackKeyNoMask()
        {
            if (this.Snapshot.CaretIndex == 0 && this.Snapshot.SelectionLength == 0)
            {
                return;
            }

            this.Snapshot.RestoreSnapshot();
            this.SelectionStart = this.Snapshot.CaretIndex;
            int offsetFromRight = this.GetRightOffset();
            int deleteCaretIndex = this.SelectionLength == 0 ? this.FindPreviousAvailablePositionNoMask() : this.Snapshot.CaretIndex;
            int deleteLength = this.Snapshot.SelectionLength != 0 ? this.Snapshot.SelectionLength : 1;
            
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                int offset = deleteCaretIndex + 1;
                deleteCaretIndex = this.FindPreviousSeparatorPosition(deleteCaretIndex);
                deleteLength = offset - deleteCaretIndex;
            }

            this.Remove(deleteCaretIndex, deleteLength, true);
            base.HandleBackKeyNoMask();

            this.SelectionStart = this.Snapshot.SelectionLength == 0 ? this.TextInternal.Length - offsetFromRight : this.Snapshot.CaretIndex;
            this.Snapshot.TakeSnapshot();
        }

        protected override bool IsSeparatorNoMask(char character)
        {
            return character == ' ' || character.ToString() == Environment.NewLine;
        }

        protected override bool HandleEnterKey()
        {
            return false;
        }

        protected internal override void ProcessChar(char inputSymbol)
        {
            if (this.HasMask == false)
            {
                this.InsertCharNoMask(inputSymbol);
                return;
            }

            if (this.InputBehavior == MaskedInput.InputBehavior.Insert)
            {
                this.InsertChar(inputSymbol);
            }
            else
            {
                this.ReplaceChar(inputSymbol);
            }
        }

        protected internal override void MoveCharactersInInsertBehavior(ref int position, char inputSymbol, bool forward)
        {
            int initialSelectionStart = this.SelectionStart;
            int length = this.TextInternal.Length;
            bool firstMergeCondition = initialSelectionStart + 1 < length && this.TextInternal[initialSelectionStart] == this.Placeholder && this.TextInternal[initialSelectionStart + 1] != this.Placeholder;
            bool secondMergeCondition = this.TextInternal[initialSelectionStart] != this.Placeholder && !this.IsLiteral(initialSelectionStart);

            if (firstMergeCondition || secondMergeCondition)
            {
                this.TextInternal = this.ShiftText(initialSelectionStart, true);
                this.SelectionStart = initialSelectionStart;
                return;
            }

            bool thirdMergeCondition = initialSelectionStart > 0 && this.IsLiteral(initialSelectionStart) && this.TextInternal[initialSelectionStart - 1] != this.Placeholder;

            if (thirdMergeCondition)
            {
                this.TextInternal = this.ShiftText(initialSelectionStart - 1, true);
                this.SelectionStart = initialSelectionStart - 1;
            }
        }

        protected internal override int FindNextAvailablePosition(bool forward, int position)
        {
            if (forward && this.InputBehavior == MaskedInput.InputBehavior.None)
            {
                return base.FindNextAvailablePosition(forward, position);
            }
            else
            {
                int positionCopy = position;

                if (forward && this.IsLiteral(positionCopy))
                {
                    while (this.IsLiteral(positionCopy))
                    {
                        positionCopy++;
                    }
                }
                else if (!forward && this.IsLiteral(positionCopy))
                {
                    while (this.IsLiteral(positionCopy))
                    {
                        positionCopy--;
                    }

                    if (this.InputBehavior == MaskedInput.InputBehavior.Insert)
                    {
                        positionCopy++;
                    }
                }

                return positionCopy;
            }
        }

        private static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        private void InsertChar(char ch)
        {
            if (!this.HasMask)
            {
                this.InsertCharNoMask(ch);
                return;
            }

            int caretPos = this.Snapshot.CaretIndex;
            int firstEditablePos = this.GetFirstEditablePos(caretPos);

            if (firstEditablePos == -1)
            {
                return;
            }

            if (caretPos == firstEditablePos)
            {
                if (this.SelectionLength > 0)
                {
                    this.ReplaceSelectionWithPlaceHolders();
                }

                this.SetCharDirectly(ch);
                this.SelectionStart = caretPos + 1;
            }
            else
            {
                this.MoveCharsAndInsert(firstEditablePos, ch);
            }
        }

        private void ReplaceSelectionWithPlaceHolders()
        {
            int selectionBegin = this.Snapshot.CaretIndex;
            int selectionEnd = this.Snapshot.SelectionLength + selectionBegin;
            StringBuilder sb = new StringBuilder(this.TextInternal);

            for (int i = selectionBegin; i < selectionEnd; i++)
            {
                if (!this.IsLiteral(i))
                {
                    sb[i] = this.Placeholder;
                }
            }

            this.TextInternal = sb.ToString();
        }

        private void ReplaceChar(char ch)
        {
            int caretPos = this.Snapshot.CaretIndex;

            if (this.IsLiteral(caretPos))
            {
                while (this.IsLiteral(caretPos))
                {
                    caretPos++;
                }
            }

            int len = this.TextInternal.Length;
            StringBuilder sb = new StringBuilder(this.TextInternal);

            if (caretPos < len)
            {
                sb[caretPos] = ch;
            }
            else if (caretPos == len && this.IsLastPositionEditable == true && this.IsLiteral(caretPos - 1) == false && caretPos > 1)
            {
                sb[caretPos - 1] = ch;
            }

            this.TextInternal = sb.ToString();
            this.SelectionStart = Math.Min(caretPos + 1, len);
            this.Snapshot.CaretIndex = this.SelectionStart;
        }

        private int GetFirstEditablePos(int caretPos)
        {
            if (this.SelectionLength > 0)
            {
                return this.SelectionStart;
            }

            int firstPromptIdx = this.TextInternal.Substring(caretPos).IndexOf(this.Placeholder);

            if (firstPromptIdx != -1)
            {
                return firstPromptIdx + caretPos;
            }

            return -1;
        }

        private void MoveCharsAndInsert(int firstEditablePos, char ch)
        {
            while (this.IsLiteral(this.SelectionStart))
            {
                this.SelectionStart++;
            }

            int caretPos = this.SelectionStart;
            string prefix = this.TextInternal.Substring(0, caretPos);
            string middle = this.TextInternal.Substring(caretPos, firstEditablePos - caretPos);
            string suffix = this.TextInternal.Substring(firstEditablePos + 1);
            StringBuilder sb = new StringBuilder(prefix);
            sb.Append(ch);
            sb.Append(this.ShiftLiterals(middle, false, caretPos));
            sb.Append(suffix);
            this.TextInternal = sb.ToString();
            this.SelectionStart = caretPos + 1;
        }

        private string ShiftLiterals(string part, bool forward, int offset)
        {
            if (part.Length <= 1)
            {
                return part;
            }

            StringBuilder sb = new StringBuilder(part);

            if (forward == false)
            {
                for (int i = 1; i < part.Length; i++)
                {
                    if (this.IsLiteral(offset + i))
                    {
                        // Inverse
                        char prevChar = sb[i - 1];
                        sb[i - 1] = sb[i];
                        sb[i] = prevChar;
                    }
                }
            }
            else
            {
                for (int i = part.Length - 1; i >= 1; i--)
                {
                    if (this.IsLiteral(offset + i - 1))
                    {
                        char prevChar = sb[i];
                        sb[i] = sb[i - 1];
                        sb[i - 1] = prevChar;
                    }
                }
            }

            return sb.ToString();
        }

        private int GetFirstPositionAfterLiterals(int startPos)
        {
            for (int i = startPos; i < this.TextInternal.Length; i++)
            {
                if (this.IsLiteral(i) && !this.IsLiteral(i + 1))
                {
                    return i + 1;
                }
            }

            return startPos;
        }

        private void SetCharDirectly(char ch)
        {
            StringBuilder sb = new StringBuilder(this.TextInternal);
            sb[this.Snapshot.CaretIndex] = ch;
            this.TextInternal = sb.ToString();
        }

        private int FindNextAvailablePosition(int offset)
        {
            int pos = this.Snapshot.CaretIndex;

            for (int i = 0; i < offset; i++)
            {
                while (this.IsLiteral(pos))
                {
                    pos++;
                }

                pos++;
            }

            return pos;
        }

        private string ShiftText(int index, bool forward)
        {
            StringBuilder sb = new StringBuilder(this.TextInternal.Substring(0, index));

            sb.Append(this.ShiftLiterals(this.TextInternal.Substring(index + 1), forward, index + 1));

            sb.Append(this.Placeholder);

            return sb.ToString();
        }
    }
}
