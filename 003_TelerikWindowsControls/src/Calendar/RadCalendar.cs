using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using CalendarDateChangedEventArgs = Telerik.Windows.Controls.Calendar.CalendarDateChangedEventArgs;
using CalendarModeChangedEventArgs = Telerik.Windows.Controls.Calendar.CalendarModeChangedEventArgs;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Calendar;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A calendar: its <see cref="CalendarView"/> shows the days of the month of
    /// <see cref="DisplayDate"/>, or the months, years or decades around it; a click selects a day
    /// or zooms into the clicked period.
    /// </summary>
    [Themable]
    [TemplatePart(Name = "PART_CalendarView", Type = typeof(CalendarView))]
    public class RadCalendar : Control, IThemable
    {
        /// <summary>Identifies the SelectedDate dependency property.</summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(RadCalendar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));

        /// <summary>Identifies the DisplayDate dependency property.</summary>
        public static readonly DependencyProperty DisplayDateProperty = DependencyProperty.Register("DisplayDate", typeof(DateTime), typeof(RadCalendar), new PropertyMetadata(DateTime.Today, OnViewChanged));

        /// <summary>Identifies the DisplayMode dependency property.</summary>
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register("DisplayMode", typeof(DisplayMode), typeof(RadCalendar), new PropertyMetadata(DisplayMode.MonthView, OnDisplayModeChanged));

        /// <summary>Identifies the SelectionChanged routed event.</summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(EventHandler<CalendarDateChangedEventArgs>), typeof(RadCalendar));

        /// <summary>Identifies the DisplayModeChanged routed event.</summary>
        public static readonly RoutedEvent DisplayModeChangedEvent = EventManager.RegisterRoutedEvent("DisplayModeChanged", RoutingStrategy.Bubble, typeof(EventHandler<CalendarModeChangedEventArgs>), typeof(RadCalendar));

        /// <summary>
        /// Guards the two-way sync between SelectedDate and SelectedDates. Each change handler sets
        /// the other side, so without this flag they would re-enter each other endlessly.
        /// </summary>
        private bool isSyncingSelection;

        static RadCalendar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadCalendar), new FrameworkPropertyMetadata(typeof(RadCalendar)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadCalendar"/> class.
        /// </summary>
        public RadCalendar()
        {
            this.SelectedDates = new ObservableCollection<DateTime>();
            // Subscribed once; SelectedDates is only assigned here, so the subscription is never
            // lost to a new collection.
            this.SelectedDates.CollectionChanged += this.OnSelectedDatesChanged;
        }

        /// <summary>Occurs when the selected date changes.</summary>
        public event EventHandler<CalendarDateChangedEventArgs> SelectionChanged
        {
            add { this.AddHandler(SelectionChangedEvent, value); }
            remove { this.RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>Occurs when the display mode changes.</summary>
        public event EventHandler<CalendarModeChangedEventArgs> DisplayModeChanged
        {
            add { this.AddHandler(DisplayModeChangedEvent, value); }
            remove { this.RemoveHandler(DisplayModeChangedEvent, value); }
        }

        /// <summary>Gets or sets the selected date.</summary>
        public DateTime? SelectedDate
        {
            get { return (DateTime?)this.GetValue(SelectedDateProperty); }
            set { this.SetValue(SelectedDateProperty, value); }
        }

        /// <summary>Gets the selected dates.</summary>
        public ObservableCollection<DateTime> SelectedDates { get; private set; }

        /// <summary>Gets or sets the date whose period is shown.</summary>
        public DateTime DisplayDate
        {
            get { return (DateTime)this.GetValue(DisplayDateProperty); }
            set { this.SetValue(DisplayDateProperty, value); }
        }

        /// <summary>Gets or sets whether days, months, years or decades are shown.</summary>
        public DisplayMode DisplayMode
        {
            get { return (DisplayMode)this.GetValue(DisplayModeProperty); }
            set { this.SetValue(DisplayModeProperty, value); }
        }

        internal CalendarView View { get; private set; }

        /// <summary>
        /// Selects the date alone; with <paramref name="navigate"/> its month is shown.
        /// </summary>
        public void Select(DateTime date, bool navigate)
        {
            // Only the date part is kept, so a time of day never reaches SelectedDate through this
            // method.
            this.SelectedDate = date.Date;
            if (navigate)
            {
                this.DisplayDate = date.Date;
            }
        }

        /// <summary>Resets the theme.</summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadCalendar));
        }

        /// <summary>Looks up the view part.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template may lack the part; every Refresh call site checks View for null.
            this.View = this.GetTemplateChild("PART_CalendarView") as CalendarView;
            if (this.View != null)
            {
                // The calendar must be set before Refresh, which returns early without one.
                this.View.Calendar = this;
                this.View.Refresh();
            }
        }

        /// <summary>Moves the shown period back or forward by one period.</summary>
        internal void MoveDisplayDate(int direction)
        {
            // One period is one month, one year, ten years in the decade view, or a hundred years
            // in any other mode.
            switch (this.DisplayMode)
            {
                case DisplayMode.MonthView:
                    this.DisplayDate = CalendarDateTimeHelper.AddMonths(direction, this.DisplayDate);
                    break;
                case DisplayMode.YearView:
                    this.DisplayDate = this.DisplayDate.AddYears(direction);
                    break;
                case DisplayMode.DecadeView:
                    this.DisplayDate = this.DisplayDate.AddYears(10 * direction);
                    break;
                default:
                    this.DisplayDate = this.DisplayDate.AddYears(100 * direction);
                    break;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The same default style key is set again by ResetTheme.
            StyleManager.SetDefaultStyleKey(this, typeof(RadCalendar));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadCalendarAutomationPeer(this);
        }

        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = (RadCalendar)d;
            var newDate = (DateTime?)e.NewValue;
            // Only a change that did not start from SelectedDates rebuilds the collection: it is
            // cleared and refilled with the date part alone, or left empty for null. Clear also
            // raises CollectionChanged, which the flag set just above turns away.
            if (!calendar.isSyncingSelection)
            {
                calendar.isSyncingSelection = true;
                calendar.SelectedDates.Clear();
                if (newDate.HasValue)
                {
                    calendar.SelectedDates.Add(newDate.Value.Date);
                }

                calendar.isSyncingSelection = false;
            }

            // Refreshing and raising SelectionChanged happen for every change, including ones that
            // started from an edit of SelectedDates.
            if (calendar.View != null)
            {
                calendar.View.Refresh();
            }

            calendar.RaiseEvent(new CalendarDateChangedEventArgs(SelectionChangedEvent, calendar, (DateTime?)e.OldValue, newDate));
        }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = (RadCalendar)d;
            if (calendar.View != null)
            {
                calendar.View.Refresh();
            }
        }

        private static void OnDisplayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = (RadCalendar)d;
            // A mode change refreshes like a date change, then raises DisplayModeChanged with the
            // old and new modes.
            OnViewChanged(d, e);
            calendar.RaiseEvent(new CalendarModeChangedEventArgs(DisplayModeChangedEvent, calendar, (DisplayMode)e.OldValue, (DisplayMode)e.NewValue));
        }

        private void OnSelectedDatesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.isSyncingSelection)
            {
                return;
            }

            this.isSyncingSelection = true;
            // The last date in SelectedDates becomes SelectedDate; an empty collection gives null.
            // The date is taken as stored, with no time stripping.
            this.SelectedDate = this.SelectedDates.Count > 0 ? this.SelectedDates[this.SelectedDates.Count - 1] : (DateTime?)null;
            this.isSyncingSelection = false;
        }
    }
}

namespace Telerik.Windows.Controls.Calendar
{
    /// <summary>
    /// What a calendar button shows: a day, a month, a year, a decade, a day name or a week number.
    /// </summary>
    public class CalendarButtonContent
    {
        public CalendarButtonContent(DateTime date, CalendarButtonType buttonType, string text)
        {
            this.Date = date;
            this.ButtonType = buttonType;
            this.Text = text;
        }

        /// <summary>Gets the first date of the period the button stands for.</summary>
        public DateTime Date { get; private set; }

        public CalendarButtonType ButtonType { get; private set; }

        public string Text { get; private set; }

        public bool IsSelected { get; internal set; }

        public bool IsInCurrentView { get; internal set; }

        public override string ToString()
        {
            return this.Text;
        }
    }

    /// <summary>
    /// The grid of buttons of a <see cref="RadCalendar"/> for its display mode. In the month view
    /// the first row holds the seven day names and each following row a week number and seven days.
    /// </summary>
    public class CalendarView : ItemsControl
    {
        /// <summary>Identifies the DisplayMode dependency property.</summary>
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register("DisplayMode", typeof(DisplayMode), typeof(CalendarView), new PropertyMetadata(DisplayMode.MonthView));

        /// <summary>Identifies the Header dependency property.</summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(CalendarView), new PropertyMetadata(string.Empty));

        static CalendarView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CalendarView), new FrameworkPropertyMetadata(typeof(CalendarView)));
        }

        public CalendarView()
        {
            this.ViewModels = new List<CalendarButtonContent>();
            // Back and forward move by one period and home zooms out one level. Each does nothing
            // while no calendar is attached.
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, (s, e) => this.Calendar?.MoveDisplayDate(-1)));
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, (s, e) => this.Calendar?.MoveDisplayDate(1)));
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseHome, (s, e) => this.ZoomOut()));
        }

        /// <summary>Gets the calendar this view belongs to.</summary>
        public RadCalendar Calendar { get; internal set; }

        /// <summary>Gets the display mode of the shown buttons.</summary>
        public DisplayMode DisplayMode
        {
            get { return (DisplayMode)this.GetValue(DisplayModeProperty); }
            private set { this.SetValue(DisplayModeProperty, value); }
        }

        /// <summary>Gets the title of the shown period.</summary>
        public string Header
        {
            get { return (string)this.GetValue(HeaderProperty); }
            private set { this.SetValue(HeaderProperty, value); }
        }

        /// <summary>Gets the contents of the shown buttons, in order.</summary>
        public List<CalendarButtonContent> ViewModels { get; private set; }

        /// <summary>Gets how many columns the shown buttons take.</summary>
        internal int ColumnCount
        {
            // In the month view, eight columns hold one week number and seven days. The other
            // views have 12 buttons in four columns.
            get { return this.DisplayMode == DisplayMode.MonthView ? 8 : 4; }
        }

        /// <summary>
        /// Rebuilds the buttons from the calendar's display date, mode and selection.
        /// </summary>
        internal void Refresh()
        {
            if (this.Calendar == null)
            {
                return;
            }

            // The mode is copied before building so that ColumnCount, the header and click
            // handling all use the mode of the buttons actually shown.
            this.DisplayMode = this.Calendar.DisplayMode;
            this.ViewModels = BuildViewModels(this.Calendar.DisplayDate, this.DisplayMode, this.Calendar.SelectedDate, CultureInfo.CurrentCulture.DateTimeFormat);
            this.Header = GetHeader(this.Calendar.DisplayDate, this.DisplayMode, CultureInfo.CurrentCulture.DateTimeFormat);
            // A new List is assigned on every refresh. List raises no change notifications, so
            // assigning a new one is what makes the items regenerate.
            this.ItemsSource = this.ViewModels;
        }

        internal static List<CalendarButtonContent> BuildViewModels(DateTime displayDate, DisplayMode mode, DateTime? selectedDate, DateTimeFormatInfo format)
        {
            var result = new List<CalendarButtonContent>();
            switch (mode)
            {
                case DisplayMode.MonthView:
                    var firstDay = format.FirstDayOfWeek;
                    for (int i = 0; i < 7; i++)
                    {
                        // Day names start at the culture's first day of week. ShortestDayNames is
                        // indexed with Sunday at 0, so with Monday (1) first, i = 6 gives (1+6)%7
                        // = 0 and Sunday comes last.
                        int day = ((int)firstDay + i) % 7;
                        result.Add(new CalendarButtonContent(displayDate, CalendarButtonType.WeekName, format.ShortestDayNames[day]));
                    }

                    var monthStart = CalendarDateTimeHelper.GetFirstDayofMonth(displayDate);
                    // Days from the week's first day back to the month start. For example, a month
                    // starting Wednesday (3) with Monday (1) first gives (3-1+7)%7 = 2, so the
                    // grid starts two days earlier. The +7 keeps the result non-negative: Sunday
                    // (0) with Monday first gives 6.
                    int offset = ((int)monthStart.DayOfWeek - (int)firstDay + 7) % 7;
                    var start = CalendarDateTimeHelper.AddDays(-offset, monthStart);
                    // Six weeks (42 days) always cover a month even at the largest offset, since 6
                    // + 31 = 37. The month view therefore always has 7 + 6 × 8 = 55 buttons.
                    for (int week = 0; week < 6; week++)
                    {
                        var weekStart = start.AddDays(7 * week);
                        // The week number uses the culture's week rule and the same first day as
                        // the grid, applied to the day the helper derives from weekStart under
                        // that rule.
                        int weekNumber = format.Calendar.GetWeekOfYear(CalendarDateTimeHelper.GetStartingDayByWeekRule(weekStart, format.CalendarWeekRule), format.CalendarWeekRule, firstDay);
                        result.Add(new CalendarButtonContent(weekStart, CalendarButtonType.WeekNumber, weekNumber.ToString(format)));
                        for (int i = 0; i < 7; i++)
                        {
                            var date = weekStart.AddDays(i);
                            var content = new CalendarButtonContent(date, date == DateTime.Today ? CalendarButtonType.TodayDate : CalendarButtonType.Date, date.Day.ToString(format));
                            content.IsSelected = selectedDate.HasValue && selectedDate.Value.Date == date;
                            // Leading and trailing days belong to adjacent months and are marked
                            // out of view; the month alone is compared.
                            content.IsInCurrentView = date.Month == displayDate.Month;
                            result.Add(content);
                        }
                    }

                    break;
                case DisplayMode.YearView:
                    for (int i = 1; i <= 12; i++)
                    {
                        var month = new DateTime(displayDate.Year, i, 1);
                        result.Add(new CalendarButtonContent(month, CalendarButtonType.Month, format.AbbreviatedMonthNames[i - 1]) { IsInCurrentView = true, IsSelected = selectedDate.HasValue && selectedDate.Value.Year == month.Year && selectedDate.Value.Month == i });
                    }

                    break;
                case DisplayMode.DecadeView:
                    var decade = CalendarDateTimeHelper.GetFirstDayofDecade(displayDate);
                    // Twelve buttons: for a decade starting at year D they run from D-1 to D+10.
                    // The two edge years are shown out of view.
                    for (int i = -1; i < 11; i++)
                    {
                        var year = decade.AddYears(i);
                        result.Add(new CalendarButtonContent(year, CalendarButtonType.Year, year.Year.ToString(format)) { IsInCurrentView = i >= 0 && i < 10, IsSelected = selectedDate.HasValue && selectedDate.Value.Year == year.Year });
                    }

                    break;
                default:
                    var century = CalendarDateTimeHelper.GetFirstDayofCentury(displayDate);
                    for (int i = -1; i < 11; i++)
                    {
                        var first = century.AddYears(10 * i);
                        // Decades likewise run from ten years before the century start to its
                        // hundredth year, labelled "first-last" with last = first + 9. Decade
                        // buttons are never marked selected.
                        result.Add(new CalendarButtonContent(first, CalendarButtonType.Decade, string.Format(format, "{0}-{1}", first.Year, first.Year + 9)) { IsInCurrentView = i >= 0 && i < 10 });
                    }

                    break;
            }

            return result;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CalendarButton;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CalendarButton();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var button = element as CalendarButton;
            var content = item as CalendarButtonContent;
            if (button != null && content != null)
            {
                button.ButtonType = content.ButtonType;
                button.IsSelected = content.IsSelected;
                button.IsInCurrentView = content.IsInCurrentView;
                // Unsubscribing first keeps a reused container from getting the click handler
                // twice.
                button.Click -= this.OnButtonClick;
                button.Click += this.OnButtonClick;
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CalendarViewAutomationPeer(this);
        }

        private static string GetHeader(DateTime date, DisplayMode mode, DateTimeFormatInfo format)
        {
            switch (mode)
            {
                case DisplayMode.MonthView:
                    return date.ToString(format.YearMonthPattern, format);
                case DisplayMode.YearView:
                    return date.Year.ToString(format);
                case DisplayMode.DecadeView:
                    var decade = CalendarDateTimeHelper.GetFirstDayofDecade(date).Year;
                    return string.Format(format, "{0}-{1}", decade, decade + 9);
                default:
                    var century = CalendarDateTimeHelper.GetFirstDayofCentury(date).Year;
                    // The century header spans 100 years, while the decade header spans 10.
                    return string.Format(format, "{0}-{1}", century, century + 99);
            }
        }

        private void ZoomOut()
        {
            // Zooming out adds one to the enum. This relies on the modes being consecutive and
            // ordered from month to century, and it stops at CenturyView. Clicks step the other
            // way by subtracting one.
            if (this.Calendar != null && this.Calendar.DisplayMode != DisplayMode.CenturyView)
            {
                this.Calendar.DisplayMode = this.Calendar.DisplayMode + 1;
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var button = (CalendarButton)sender;
            var content = button.Content as CalendarButtonContent;
            if (this.Calendar == null || content == null)
            {
                return;
            }

            switch (content.ButtonType)
            {
                // Day clicks select and navigate, so clicking a day of an adjacent month also
                // shows that month. Day-name and week-number buttons do nothing.
                case CalendarButtonType.Date:
                case CalendarButtonType.TodayDate:
                    this.Calendar.Select(content.Date, true);
                    break;
                case CalendarButtonType.Month:
                case CalendarButtonType.Year:
                case CalendarButtonType.Decade:
                    // The display date is set before the mode. Each set refreshes the view, so in
                    // this order the mode-change refresh and DisplayModeChanged handlers already
                    // see the new date. Reversed, one refresh would draw the finer mode on the old
                    // date.
                    this.Calendar.DisplayDate = CalendarDateTimeHelper.ConvertDate(content.Date, this.DisplayMode - 1, false);
                    this.Calendar.DisplayMode = this.DisplayMode - 1;
                    break;
            }
        }
    }

    /// <summary>
    /// A button of a <see cref="CalendarView"/>.
    /// </summary>
    public class CalendarButton : Button
    {
        /// <summary>Identifies the IsSelected dependency property.</summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(CalendarButton), new PropertyMetadata(false));

        /// <summary>Identifies the IsInCurrentView dependency property.</summary>
        public static readonly DependencyProperty IsInCurrentViewProperty = DependencyProperty.Register("IsInCurrentView", typeof(bool), typeof(CalendarButton), new PropertyMetadata(true));

        /// <summary>Identifies the ButtonType dependency property.</summary>
        public static readonly DependencyProperty ButtonTypeProperty = DependencyProperty.Register("ButtonType", typeof(CalendarButtonType), typeof(CalendarButton), new PropertyMetadata(CalendarButtonType.Date));

        static CalendarButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CalendarButton), new FrameworkPropertyMetadata(typeof(CalendarButton)));
        }

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        public bool IsInCurrentView
        {
            get { return (bool)this.GetValue(IsInCurrentViewProperty); }
            set { this.SetValue(IsInCurrentViewProperty, value); }
        }

        public CalendarButtonType ButtonType
        {
            get { return (CalendarButtonType)this.GetValue(ButtonTypeProperty); }
            set { this.SetValue(ButtonTypeProperty, value); }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.CalendarButtonAutomationPeer(this);
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// UI automation peer of a <see cref="Telerik.Windows.Controls.RadCalendar"/>.
    /// </summary>
    public class RadCalendarAutomationPeer : FrameworkElementAutomationPeer
    {
        public RadCalendarAutomationPeer(Telerik.Windows.Controls.RadCalendar owner)
            : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Calendar;
        }

        protected override string GetClassNameCore()
        {
            return "RadCalendar";
        }
    }

    /// <summary>
    /// UI automation peer of a <see cref="Telerik.Windows.Controls.Calendar.CalendarView"/>: a
    /// table whose column headers are the day names and row headers the week numbers.
    /// </summary>
    public class CalendarViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public CalendarViewAutomationPeer(Telerik.Windows.Controls.Calendar.CalendarView owner)
            : base(owner)
        {
        }

        /// <summary>Gets the number of columns of the shown buttons.</summary>
        public int ColumnCount
        {
            get { return this.View.ColumnCount; }
        }

        private Telerik.Windows.Controls.Calendar.CalendarView View
        {
            // Always a CalendarView, since the constructor accepts only that type.
            get { return (Telerik.Windows.Controls.Calendar.CalendarView)this.Owner; }
        }

        /// <summary>Gets the providers of the day-name buttons (month view).</summary>
        public IRawElementProviderSimple[] GetColumnHeaders()
        {
            return this.GetProviders(Telerik.Windows.Controls.Calendar.CalendarButtonType.WeekName);
        }

        /// <summary>Gets the providers of the week-number buttons (month view).</summary>
        public IRawElementProviderSimple[] GetRowHeaders()
        {
            return this.GetProviders(Telerik.Windows.Controls.Calendar.CalendarButtonType.WeekNumber);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Table;
        }

        private IRawElementProviderSimple[] GetProviders(Telerik.Windows.Controls.Calendar.CalendarButtonType type)
        {
            var view = this.View;
            // Indexes into ViewModels match container indexes because that same list is the
            // ItemsSource. Containers not yet generated give null entries, so the array keeps one
            // slot per header. Outside the month view both header arrays are empty.
            return view.ViewModels
                .Select((content, index) => new { content, index })
                .Where(x => x.content.ButtonType == type)
                .Select(x => view.ItemContainerGenerator.ContainerFromIndex(x.index) as UIElement)
                .Select(element => element == null ? null : this.ProviderFromPeer(UIElementAutomationPeer.CreatePeerForElement(element)))
                .ToArray();
        }
    }
}
