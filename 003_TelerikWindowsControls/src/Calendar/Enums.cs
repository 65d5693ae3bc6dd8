namespace Telerik.Windows.Controls.Calendar
{
    /// <summary>
    /// Specifies the type of a calendar button.
    /// </summary>
    public enum CalendarButtonType
    {
        /// <summary>
        /// TodayDate marks today's date apart from the ordinary Date button.
        /// </summary>
        TodayDate,
        Date,
        WeekNumber,
        WeekName,
        Month,
        Year,
        Decade
    }

    /// <summary>
    /// Specifies the unit that is selected.
    /// </summary>
    public enum DateSelectionMode
    {
        /// <summary>
        /// The unit a click selects.
        /// </summary>
        Day,
        Month,
        Year
    }

    /// <summary>
    /// Specifies the view of the calendar.
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>
        /// Each view zooms out one level from the one before.
        /// </summary>
        MonthView,
        YearView,
        DecadeView,
        CenturyView
    }
}
