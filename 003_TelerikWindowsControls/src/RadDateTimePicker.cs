/*
 * Keeps one nullable date-time value, SelectedValue, in step with several views of it: the
 * SelectedTime property, the formatted DateTimeText, the input box text, and the calendar and
 * clock in the drop-down. Every change to SelectedValue flows out through OnSelectedValueChanged,
 * which pushes the time to the calendar and clock, and then through UpdateText, which rewrites
 * both texts. Edits flow back in through ParseText (Enter, focus loss or a DateTimeText write) or
 * through the calendar and clock selection handlers. The isUpdatingValue flag is set while values
 * are pushed out, so the change handlers those pushes trigger return early instead of writing
 * SelectedValue again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A date and time editor: typed text is parsed by the parsers of its <see cref="InputMode"/>
    /// (handlers of <see cref="ParseDateTimeValue"/> may change the outcome); the drop-down holds a
    /// calendar and a clock.
    /// </summary>
    [Themable]
    [GridViewEditorProvider(typeof(DateTimePickerGridViewEditor))]
    [TemplatePart(Name = InputBoxPartName, Type = typeof(RadWatermarkTextBox))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_Calendar", Type = typeof(RadCalendar))]
    [TemplatePart(Name = "PART_Clock", Type = typeof(RadClock))]
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    public class RadDateTimePicker : Control, IThemable
    {
        /// <summary>Identifies the SelectedValue dependency property.</summary>
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(DateTime?), typeof(RadDateTimePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedValueChanged));

        /// <summary>Identifies the SelectedTime dependency property.</summary>
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register("SelectedTime", typeof(TimeSpan?), typeof(RadDateTimePicker), new PropertyMetadata(null, OnSelectedTimeChanged));

        /// <summary>Identifies the DateTimeText dependency property.</summary>
        public static readonly DependencyProperty DateTimeTextProperty = DependencyProperty.Register("DateTimeText", typeof(string), typeof(RadDateTimePicker), new PropertyMetadata(string.Empty, OnDateTimeTextChanged));

        /// <summary>Identifies the DisplayDate dependency property.</summary>
        public static readonly DependencyProperty DisplayDateProperty = DependencyProperty.Register("DisplayDate", typeof(DateTime), typeof(RadDateTimePicker), new PropertyMetadata(DateTime.Today));

        /// <summary>Identifies the InputMode dependency property.</summary>
        public static readonly DependencyProperty InputModeProperty = DependencyProperty.Register("InputMode", typeof(InputMode), typeof(RadDateTimePicker), new PropertyMetadata(InputMode.DateTimePicker, OnInputModeChanged));

        /// <summary>Identifies the IsDropDownOpen dependency property.</summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(RadDateTimePicker), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>Identifies the IsReadOnly dependency property.</summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(RadDateTimePicker), new PropertyMetadata(false));

        /// <summary>Identifies the DateTimeWatermarkContent dependency property.</summary>
        public static readonly DependencyProperty DateTimeWatermarkContentProperty = DependencyProperty.Register("DateTimeWatermarkContent", typeof(object), typeof(RadDateTimePicker), new PropertyMetadata(null));

        /// <summary>Identifies the ParseDateTimeValue routed event.</summary>
        public static readonly RoutedEvent ParseDateTimeValueEvent = EventManager.RegisterRoutedEvent("ParseDateTimeValue", RoutingStrategy.Bubble, typeof(EventHandler<ParseDateTimeEventArgs>), typeof(RadDateTimePicker));

        /// <summary>
        /// The input box is hooked up only when the template's element has exactly this name;
        /// otherwise text enters only through DateTimeText.
        /// </summary>
        private const string InputBoxPartName = "PART_DateTimeInput";

        /// <summary>
        /// True while the picker itself writes SelectedTime, DateTimeText or the calendar and clock
        /// selections. OnSelectedTimeChanged, OnDateTimeTextChanged and the two selection handlers
        /// return early while it is set, which stops each outward push from being parsed or merged
        /// back into SelectedValue.
        /// </summary>
        private bool isUpdatingValue;
        /// <summary>
        /// Holds text assigned through CurrentDateTimeText before the template supplies an input
        /// box. OnApplyTemplate moves it into the box, where it takes precedence over DateTimeText,
        /// and then clears it.
        /// </summary>
        private string pendingText;

        static RadDateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDateTimePicker), new FrameworkPropertyMetadata(typeof(RadDateTimePicker)));
            // Registered once for the class, so the SetToday command reaches every picker instance
            // without a per-instance binding.
            CommandManager.RegisterClassCommandBinding(typeof(RadDateTimePicker), new CommandBinding(RadDateTimePickerCommands.SetToday, OnSetTodayExecuted));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDateTimePicker"/> class.
        /// </summary>
        public RadDateTimePicker()
        {
        }

        /// <summary>Occurs when typed text has been parsed; a handler may change the result.</summary>
        public event EventHandler<ParseDateTimeEventArgs> ParseDateTimeValue
        {
            add { this.AddHandler(ParseDateTimeValueEvent, value); }
            remove { this.RemoveHandler(ParseDateTimeValueEvent, value); }
        }

        /// <summary>Gets or sets the selected date and time.</summary>
        public DateTime? SelectedValue
        {
            get { return (DateTime?)this.GetValue(SelectedValueProperty); }
            set { this.SetValue(SelectedValueProperty, value); }
        }

        /// <summary>Gets or sets the time of day of the selected value.</summary>
        public TimeSpan? SelectedTime
        {
            get { return (TimeSpan?)this.GetValue(SelectedTimeProperty); }
            set { this.SetValue(SelectedTimeProperty, value); }
        }

        /// <summary>Gets or sets the text of the selected value; setting it parses the text.</summary>
        public string DateTimeText
        {
            get { return (string)this.GetValue(DateTimeTextProperty); }
            set { this.SetValue(DateTimeTextProperty, value); }
        }

        /// <summary>Gets or sets the text being typed in the input box.</summary>
        public string CurrentDateTimeText
        {
            get
            {
                // Returns the live box text, which can differ from DateTimeText until it is
                // parsed. Before the template is applied it returns pendingText, which is null if
                // it was never set.
                return this.InputBox != null ? this.InputBox.Text : this.pendingText;
            }

            set
            {
                // Writing the box does not parse it; the text is only taken on Enter, on focus
                // loss or through DateTimeText.
                if (this.InputBox != null)
                {
                    this.InputBox.Text = value;
                }
                else
                {
                    this.pendingText = value;
                }
            }
        }

        /// <summary>Gets or sets the date whose month the calendar shows.</summary>
        public DateTime DisplayDate
        {
            get { return (DateTime)this.GetValue(DisplayDateProperty); }
            set { this.SetValue(DisplayDateProperty, value); }
        }

        /// <summary>Gets or sets whether a date, a time or both are entered.</summary>
        public InputMode InputMode
        {
            get { return (InputMode)this.GetValue(InputModeProperty); }
            set { this.SetValue(InputModeProperty, value); }
        }

        /// <summary>Gets or sets whether the drop-down is open.</summary>
        public bool IsDropDownOpen
        {
            get { return (bool)this.GetValue(IsDropDownOpenProperty); }
            set { this.SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>Gets or sets whether the value can be changed by the user.</summary>
        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>Gets or sets what the empty input box shows.</summary>
        public object DateTimeWatermarkContent
        {
            get { return this.GetValue(DateTimeWatermarkContentProperty); }
            set { this.SetValue(DateTimeWatermarkContentProperty, value); }
        }

        /// <summary>Gets the calendar of the drop-down.</summary>
        public RadCalendar Calendar { get; private set; }

        /// <summary>Gets the clock of the drop-down.</summary>
        public RadClock Clock { get; private set; }

        /// <summary>Gets the input box.</summary>
        public TextBox InputBox { get; private set; }

        /// <summary>Gets the button that closes the drop-down.</summary>
        public Button CloseButton { get; private set; }

        /// <summary>Resets the theme.</summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadDateTimePicker));
        }

        /// <summary>Looks up the parts and joins them to the value.</summary>
        public override void OnApplyTemplate()
        {
            // Handlers are removed from the previous parts first, so a re-applied template leaves
            // no old part hooked and subscribes nothing twice.
            if (this.InputBox != null)
            {
                this.InputBox.LostKeyboardFocus -= this.OnInputBoxLostFocus;
                this.InputBox.KeyDown -= this.OnInputBoxKeyDown;
            }

            if (this.Calendar != null)
            {
                this.Calendar.SelectionChanged -= this.OnCalendarSelectionChanged;
            }

            if (this.Clock != null)
            {
                this.Clock.SelectionChanged -= this.OnClockSelectionChanged;
            }

            if (this.CloseButton != null)
            {
                this.CloseButton.Click -= this.OnCloseButtonClick;
            }

            base.OnApplyTemplate();
            // Parts are cast with as, so a missing or wrongly typed part leaves its property null
            // and the matching feature inactive.
            this.InputBox = this.GetTemplateChild(InputBoxPartName) as TextBox;
            this.Calendar = this.GetTemplateChild("PART_Calendar") as RadCalendar;
            this.Clock = this.GetTemplateChild("PART_Clock") as RadClock;
            this.CloseButton = this.GetTemplateChild("PART_CloseButton") as Button;

            if (this.InputBox != null)
            {
                this.InputBox.LostKeyboardFocus += this.OnInputBoxLostFocus;
                this.InputBox.KeyDown += this.OnInputBoxKeyDown;
                this.InputBox.Text = this.pendingText ?? this.DateTimeText;
                this.pendingText = null;
            }

            if (this.Calendar != null)
            {
                // The calendar opens on the month of the selected value, or on DisplayDate when
                // there is none. Its selection is assigned before SelectionChanged is hooked, so
                // this first assignment does not run OnCalendarSelectionChanged.
                this.Calendar.DisplayDate = this.SelectedValue ?? this.DisplayDate;
                this.Calendar.SelectedDate = this.SelectedValue;
                this.Calendar.SelectionChanged += this.OnCalendarSelectionChanged;
            }

            if (this.Clock != null)
            {
                this.Clock.SelectedTime = this.SelectedTime;
                this.Clock.SelectionChanged += this.OnClockSelectionChanged;
            }

            if (this.CloseButton != null)
            {
                this.CloseButton.Click += this.OnCloseButtonClick;
            }

            // Runs last so the calendar and clock just found are shown or collapsed for the
            // current InputMode.
            this.UpdatePartsVisibility();
        }

        /// <summary>
        /// The parsers of an input mode, tried in order.
        /// </summary>
        internal static CompositeDateTimeParser CreateParser(InputMode inputMode, DateTimeFormatInfo format)
        {
            // A new parser is built on every call, and ParseText passes the current culture's
            // format each time, so a culture change applies from the next parse.
            var parser = new CompositeDateTimeParser();
            switch (inputMode)
            {
                case InputMode.DatePicker:
                    parser.Add(new MilitaryDateParser());
                    parser.Add(new DateParser());
                    parser.Add(new DayOfWeekParser());
                    parser.Add(new SpecialNamesParser());
                    break;
                case InputMode.TimePicker:
                    parser.Add(new MilitaryTimeParser());
                    parser.Add(new DateParser());
                    break;
                // Every mode other than DatePicker and TimePicker, including DateTimePicker, gets
                // only the combined date-time parser.
                default:
                    parser.Add(new MilitaryDateTimeParser());
                    break;
            }

            parser.DateTimeFormat = format;
            return parser;
        }

        /// <summary>
        /// Parses the text against the current value, lets ParseDateTimeValue handlers change the
        /// outcome, and takes the result; empty text clears the value.
        /// </summary>
        internal void ParseText(string text)
        {
            // A read-only picker discards whatever was typed: UpdateText rewrites the text from
            // the unchanged value.
            if (this.IsReadOnly)
            {
                this.UpdateText();
                return;
            }

            // Null, empty or whitespace-only text clears the value instead of counting as a failed
            // parse.
            if (string.IsNullOrWhiteSpace(text))
            {
                this.SelectedValue = null;
                this.UpdateText();
                return;
            }

            // The current value, or today when there is none, is passed to the parser and, in time
            // mode, is merged with the parsed result.
            var current = this.SelectedValue ?? DateTime.Today;
            DateTime result;
            bool isParsed = CreateParser(this.InputMode, CultureInfo.CurrentCulture.DateTimeFormat).TryParse(text, out result, current);
            // In time mode the parsed result goes through MergeDateAndTime together with current
            // before any handler sees it.
            if (isParsed && this.InputMode == InputMode.TimePicker)
            {
                result = DateParserBase.MergeDateAndTime(current, result);
            }

            // A failed parse reaches handlers as a null result with the success flag false. The
            // args are read back after RaiseEvent, so whatever they hold then decides the outcome.
            var args = new ParseDateTimeEventArgs(ParseDateTimeValueEvent, text, current, isParsed ? result : (DateTime?)null, isParsed);
            this.RaiseEvent(args);
            // The value changes only when the args still report success and carry a result;
            // otherwise SelectedValue stays as it was.
            if (args.IsParsingSuccessful && args.Result.HasValue)
            {
                this.SelectedValue = args.Result;
            }

            // Reformats in every case, so text that failed to parse is replaced by the current
            // value's text, and accepted text is shown in the mode's standard format.
            this.UpdateText();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadDateTimePicker));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadDateTimePickerAutomationPeer(this);
        }

        /// <summary>
        /// Keyboard focus that lands on the picker itself is moved to the input box, where typing
        /// happens.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Checking NewFocus against the picker itself means focus that lands on a child, such
            // as the input box, is not redirected again.
            if (e.NewFocus == this && this.InputBox != null)
            {
                this.InputBox.Focus();
            }
        }

        /// <summary>
        /// Read-only pickers ignore the command. Otherwise today is passed to MergeDateAndTime
        /// along with the current value, falling back to today when nothing is selected.
        /// </summary>
        private static void OnSetTodayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var picker = (RadDateTimePicker)sender;
            if (!picker.IsReadOnly)
            {
                picker.SelectedValue = DateParserBase.MergeDateAndTime(DateTime.Today, picker.SelectedValue ?? DateTime.Today);
            }
        }

        /// <summary>
        /// Fans the new value out under isUpdatingValue: SelectedTime takes its time of day (null
        /// clears it), the calendar selects it, and the clock shows the time. Without the flag,
        /// setting SelectedTime would run OnSelectedTimeChanged and set SelectedValue again, and
        /// the part assignments could echo back through their selection handlers.
        /// </summary>
        private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (RadDateTimePicker)d;
            var value = (DateTime?)e.NewValue;
            picker.isUpdatingValue = true;
            picker.SelectedTime = value.HasValue ? value.Value.TimeOfDay : (TimeSpan?)null;
            if (picker.Calendar != null)
            {
                picker.Calendar.SelectedDate = value;
                // A cleared value leaves the calendar on whatever month it was showing.
                if (value.HasValue)
                {
                    picker.Calendar.DisplayDate = value.Value;
                }
            }

            if (picker.Clock != null)
            {
                picker.Clock.SelectedTime = picker.SelectedTime;
            }

            // Cleared before UpdateText, which sets and clears the flag on its own.
            picker.isUpdatingValue = false;
            picker.UpdateText();
        }

        /// <summary>
        /// An outside change of the time keeps the date of the current value, or today's date when
        /// there is none, and replaces only its time of day. For example, with no value, a time of
        /// 14:30 makes the value today at 14:30. Setting the time to null leaves SelectedValue
        /// unchanged.
        /// </summary>
        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (RadDateTimePicker)d;
            var time = (TimeSpan?)e.NewValue;
            if (!picker.isUpdatingValue && time.HasValue)
            {
                picker.SelectedValue = (picker.SelectedValue ?? DateTime.Today).Date.Add(time.Value);
            }
        }

        /// <summary>
        /// Only outside writes are parsed, because UpdateText writes DateTimeText under the flag
        /// and its own formatting is never parsed back.
        /// </summary>
        private static void OnDateTimeTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (RadDateTimePicker)d;
            if (!picker.isUpdatingValue)
            {
                picker.ParseText((string)e.NewValue);
            }
        }

        /// <summary>
        /// Switching mode changes which parts show and the display format, for example from g to d,
        /// without touching the value.
        /// </summary>
        private static void OnInputModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (RadDateTimePicker)d;
            picker.UpdatePartsVisibility();
            picker.UpdateText();
        }

        /// <summary>
        /// Formats with the current culture's standard patterns: d for short date, t for short
        /// time, g for short date plus short time. An empty value gives empty text.
        /// </summary>
        private void UpdateText()
        {
            var value = this.SelectedValue;
            string format = this.InputMode == InputMode.DatePicker ? "d" : (this.InputMode == InputMode.TimePicker ? "t" : "g");
            this.isUpdatingValue = true;
            this.DateTimeText = value.HasValue ? value.Value.ToString(format, CultureInfo.CurrentCulture) : string.Empty;
            this.isUpdatingValue = false;
            // The box is overwritten unconditionally, discarding any typing that was not yet
            // parsed.
            if (this.InputBox != null)
            {
                this.InputBox.Text = this.DateTimeText;
            }
        }

        private void UpdatePartsVisibility()
        {
            if (this.Calendar != null)
            {
                // The calendar hides only in time mode and the clock only in date mode, so
                // DateTimePicker mode, or any other mode, shows both.
                this.Calendar.Visibility = this.InputMode == InputMode.TimePicker ? Visibility.Collapsed : Visibility.Visible;
            }

            if (this.Clock != null)
            {
                this.Clock.Visibility = this.InputMode == InputMode.DatePicker ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void OnInputBoxLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Parsing only when the box differs from DateTimeText keeps a plain tab through the
            // control from reformatting the text or raising ParseDateTimeValue.
            if (this.InputBox.Text != this.DateTimeText)
            {
                this.ParseText(this.InputBox.Text);
            }
        }

        private void OnInputBoxKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter commits the text and is marked handled so it bubbles no further.
                case Key.Enter:
                    this.ParseText(this.InputBox.Text);
                    e.Handled = true;
                    break;
                // Escape closes the drop-down and reverts the box to the current value's text; the
                // key is left unhandled.
                case Key.Escape:
                    this.IsDropDownOpen = false;
                    this.UpdateText();
                    break;
                case Key.Down:
                    // Only Alt exactly toggles the drop-down; Down alone, or Alt with other
                    // modifiers, is left to the text box.
                    if (Keyboard.Modifiers == ModifierKeys.Alt)
                    {
                        this.IsDropDownOpen = !this.IsDropDownOpen;
                        e.Handled = true;
                    }

                    break;
            }
        }

        private void OnCalendarSelectionChanged(object sender, Telerik.Windows.Controls.Calendar.CalendarDateChangedEventArgs e)
        {
            // Returns for pushes made by OnSelectedValueChanged, for read-only pickers, and for
            // deselection, where AddedDate is null.
            if (this.isUpdatingValue || this.IsReadOnly || !e.AddedDate.HasValue)
            {
                return;
            }

            // The existing value is passed to MergeDateAndTime as the second argument; with no
            // value, the picked date itself at midnight is passed.
            var time = this.SelectedValue ?? e.AddedDate.Value.Date;
            this.SelectedValue = DateParserBase.MergeDateAndTime(e.AddedDate.Value, time);
            // Only date mode closes the drop-down on a pick; in the other modes it stays open and
            // the clock remains usable.
            if (this.InputMode == InputMode.DatePicker)
            {
                this.IsDropDownOpen = false;
            }
        }

        private void OnClockSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the same guards as the calendar handler; a clock cleared to no time is ignored.
            if (this.isUpdatingValue || this.IsReadOnly || !this.Clock.SelectedTime.HasValue)
            {
                return;
            }

            // The clock time replaces the time of day on the current date, or on today's date when
            // empty, and every accepted clock pick closes the drop-down.
            this.SelectedValue = (this.SelectedValue ?? DateTime.Today).Date.Add(this.Clock.SelectedTime.Value);
            this.IsDropDownOpen = false;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.IsDropDownOpen = false;
        }
    }
}
