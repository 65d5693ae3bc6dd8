/*
 * Reads a time typed as three or four digits, taking the last two as minutes and the rest as
 * hours: "930" gives 9:30, "2359" gives 23:59, and "2460" fails on its hours. The result keeps the
 * current date, with seconds set to zero.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Telerik.Windows.Controls
{
    internal class MilitaryTimeParser : IDateTimeParser
    {
        public DateTimeFormatInfo DateTimeFormat
        {
            get;
            set;
        }

        public DateTimePickerFormat Format
        {
            get;
            set;
        }

        public bool TryParse(string value, out DateTime result, DateTime current)
        {
            // Input of two or five digits, or with any non-digit, is not accepted.
            if(value.Length > 2 && value.Length < 5)
            { 
                if (value.All(c => Char.IsDigit(c)))
                {
                    int minutes = int.Parse(value.Substring(value.Length - 2, 2));
                    int hours = int.Parse(value.Substring(0, value.Length - 2));
                    if (VerifyHours(hours) && VerifyMinutes(minutes))
                    {
                        result = new DateTime(current.Year, current.Month, current.Day, hours, minutes, 0);
                        return true;
                    }
                }
            }

            // On failure, the current time is returned with milliseconds dropped.
            result = new DateTime(current.Year, current.Month, current.Day, current.Hour, current.Minute, current.Second);
            return false;
        }

        private static bool VerifyHours(int hours)
        {
            return hours >= 0 && hours < 24;
        }

        private static bool VerifyMinutes(int minutes)
        {
            return minutes >= 0 && minutes < 60;
        }
    }
}
