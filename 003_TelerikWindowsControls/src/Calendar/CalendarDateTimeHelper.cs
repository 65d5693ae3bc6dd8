/*
 * Static date arithmetic for the calendar views. It snaps dates to the start of a month, year,
 * decade or century, shifts dates, counts month distances and decides whether two dates fall
 * inside the visible views. ConvertDate and AreDatesInSameView both branch on DisplayMode, and
 * month-view checks go through GetTotalMonths. GetWeekOfYear passes the date shifted by
 * GetStartingDayByWeekRule to the culture's calendar. No state is kept between calls.
 */
using System;
using System.Globalization;

namespace Telerik.Windows.Controls.Calendar
{
    internal class CalendarDateTimeHelper
    {
        public static DateTime GetFirstDayofDecade(DateTime selectedDate)
        {
            // Integer division truncates the year to its decade, so 2037 becomes 2030 and the
            // result is 1 January 2030.
            return new DateTime((selectedDate.Year / 10) * 10, 1, 1);
        }

        public static DateTime GetFirstDayofMonth(DateTime selectedDate)
        {
            return new DateTime(selectedDate.Year, selectedDate.Month, 1).Date;
        }

        public static DateTime GetFirstDayofCentury(DateTime selectedDate)
        {
            // Same truncation at century scale: 1987 / 100 * 100 = 1900.
            return new DateTime((selectedDate.Year / 100) * 100, 1, 1);
        }

        public static DateTime GetFirstDayofYear(DateTime selectedDate)
        {
            return new DateTime(selectedDate.Year, 1, 1);
        }

        public static DateTime AddDays(int days, DateTime currentDate)
        {
            DateTime date = currentDate;
            return date.AddDays(days);
        }

        public static DateTime AddMonths(int months, DateTime currentDate)
        {
            DateTime date = currentDate;
            return date.AddMonths(months);
        }

        /// <summary>
        /// Moves the date forward before the week-of-year lookup. FirstDay adds six days,
        /// FirstFourDayWeek adds three, and any other rule leaves the date unchanged.
        /// </summary>
        public static DateTime GetStartingDayByWeekRule(DateTime date, CalendarWeekRule rule)
        {
            DateTime result = date;
            switch (rule)
            {
                case CalendarWeekRule.FirstDay:
                    result = result.AddDays(6d);
                    break;
                case CalendarWeekRule.FirstFourDayWeek:
                    result = result.AddDays(3d);
                    break;
            }

            return result;
        }

        public static int GetTotalMonths(DateTime firstDate, DateTime secondDate)
        {
            // Counts the month difference plus twelve per year of difference, then takes the
            // absolute value, so argument order does not matter. For example, March 2024 against
            // November 2023 gives 3 - 11 + 12 = 4.
            return Math.Abs(firstDate.Month - secondDate.Month + 12 * (firstDate.Year - secondDate.Year));
        }

        public static DateTime ConvertDate(DateTime date, DisplayMode displayMode, bool areDatesInSameView)
        {
            switch (displayMode)
            {
                case DisplayMode.MonthView:
                    // In month view, a date already inside the visible views is kept with its day.
                    // Otherwise it is snapped to the first of its month, as in year view.
                    if (areDatesInSameView)
                    {
                        return date;
                    }

                    return GetFirstDayofMonth(date);
                case DisplayMode.YearView:
                    return GetFirstDayofMonth(date);
                case DisplayMode.DecadeView:
                case DisplayMode.CenturyView:
                default:
                    return date;
            }
        }

        public static DateTime GetLastDayofMonth(DateTime? dateOfMonth, DateTime currentDate, System.Globalization.Calendar calendar)
        {
            // Uses dateOfMonth when present, else currentDate. The given calendar adds one month
            // to the first day, then steps back a day, so February 2024 becomes 1 March and then
            // 29 February.
            DateTime date = dateOfMonth != null ? GetFirstDayofMonth(dateOfMonth.GetValueOrDefault()) : GetFirstDayofMonth(currentDate.Date);

            DateTime lastMonth = calendar.AddMonths(date, 1);
            lastMonth = calendar.AddDays(lastMonth, -1);

            return lastMonth;
        }

        /// <summary>
        /// Return the week of year formated as string according to the calendar of the given culture.
        /// </summary>
        public static string GetWeekOfYear(CultureInfo info, DateTime startingWeekDay, CalendarWeekRule calendarWeekRuleToUse, DayOfWeek dayOfWeek)
        {
            // The week number is formatted with the invariant culture.
            return info.Calendar.GetWeekOfYear(CalendarDateTimeHelper.GetStartingDayByWeekRule(startingWeekDay, calendarWeekRuleToUse),
                                               calendarWeekRuleToUse,
                                               dayOfWeek).ToString(CultureInfo.InvariantCulture);
        }

        public static bool AreDatesInSameView(DateTime firstDate, DateTime secundDate, DisplayMode displayMode, int viewCount)
        {
            // Month and year views compare the distance with viewCount: with three views, January
            // to March (2) counts, January to April does not. Decade and century views compare
            // truncated years and ignore viewCount.
            if (displayMode == DisplayMode.MonthView && CalendarDateTimeHelper.GetTotalMonths(firstDate, secundDate) < viewCount)
            {
                return true;
            }

            if (displayMode == DisplayMode.YearView && Math.Abs(firstDate.Year - secundDate.Year) < viewCount)
            {
                return true;
            }

            if (displayMode == DisplayMode.DecadeView && firstDate.Year / 10 == secundDate.Year / 10)
            {
                return true;
            }

            if (displayMode == DisplayMode.CenturyView && firstDate.Year / 100 == secundDate.Year / 100)
            {
                return true;
            }

            return false;
        }
    }
}
