using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Parses dates and times written in the patterns of its DateTimeFormat. Text that the culture
    /// cannot read is tried as a day of the current month or as a month name with an optional day.
    /// </summary>
    internal class DateParser : DateParserBase
    {
        private static readonly Regex DatePartRegex = new Regex(@"\p{L}+|\d+");

        public override bool TryParse(string value, out DateTime result, DateTime current)
        {
            result = current;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            DateTime parsed;
            if (DateTime.TryParse(value.Trim(), this.DateTimeFormat, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out parsed))
            {
                // Text holding only a time gives day 1 of year 1: the date is then the current one.
                result = parsed.Date == DateTime.MinValue.Date ? MergeDateAndTime(current, parsed) : parsed;
                return true;
            }

            var parts = this.SplitDateString(value).ToArray();
            if (parts.Length == 0 || parts.Length > 2)
            {
                return false;
            }

            var monthPart = parts.FirstOrDefault(p => char.IsLetter(p[0]));
            var dayPart = parts.FirstOrDefault(p => char.IsDigit(p[0]));
            int day = 0;
            if (dayPart != null && (!int.TryParse(dayPart, out day) || day < 1))
            {
                return false;
            }

            var date = current;
            if (monthPart != null)
            {
                int month = FindMonthByName(monthPart, this.DateTimeFormat);
                if (month < 0)
                {
                    return false;
                }

                date = SetMonth(date, month + 1);
            }
            else if (parts.Length > 1)
            {
                return false;
            }

            if (dayPart != null)
            {
                if (day > this.DateTimeFormat.Calendar.GetDaysInMonth(date.Year, date.Month))
                {
                    return false;
                }

                date = SetDay(date, day);
            }

            result = date;
            return true;
        }

        /// <summary>
        /// Returns the zero-based index of the month whose full or abbreviated name starts with the
        /// text (case ignored), or -1.
        /// </summary>
        public static int FindMonthByName(string name, DateTimeFormatInfo format)
        {
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }

            name = name.Trim().TrimEnd('.');
            for (int i = 0; i < 12; i++)
            {
                if (string.Equals(format.MonthNames[i], name, StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(format.AbbreviatedMonthNames[i].TrimEnd('.'), name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }

            if (name.Length < 3)
            {
                return -1;
            }

            for (int i = 0; i < 12; i++)
            {
                if (format.MonthNames[i].StartsWith(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The same date and time on another day of its month.
        /// </summary>
        public static DateTime SetDay(DateTime date, int day)
        {
            return date.AddDays(day - date.Day);
        }

        /// <summary>
        /// The same date and time in another month of its year; a day past the month's end becomes
        /// its last day.
        /// </summary>
        public static DateTime SetMonth(DateTime date, int month)
        {
            int day = Math.Min(date.Day, DateTime.DaysInMonth(date.Year, month));
            return new DateTime(date.Year, month, day).Add(date.TimeOfDay);
        }

        /// <summary>
        /// Splits the text into runs of letters and runs of digits; everything else separates.
        /// </summary>
        protected IEnumerable<string> SplitDateString(string value)
        {
            return DatePartRegex.Matches(value).Cast<Match>().Select(m => m.Value);
        }
    }

    /// <summary>
    /// Reads the words of <see cref="SpecialNames"/> (Today, Tomorrow, Yesterday) as today moved by
    /// their day offset; the time of day of the current value is kept.
    /// </summary>
    internal class SpecialNamesParser : DateParserBase
    {
        public override bool TryParse(string value, out DateTime result, DateTime current)
        {
            result = current;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            foreach (var name in SpecialNames.SpecialNamesSpecification)
            {
                if (string.Equals(name.Key, value.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    result = MergeDateAndTime(DateTime.Today.AddDays(name.Value), current);
                    return true;
                }
            }

            return false;
        }
    }
}
