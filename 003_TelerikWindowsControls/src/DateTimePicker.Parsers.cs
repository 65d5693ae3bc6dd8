/*
 * Provides date/time parsing building blocks: a composite that tries a list of parsers in order
 * and stops at the first success, and an abstract base that holds the shared format settings. The
 * base also offers helpers to merge a date with a time and to detect patterns that have no
 * separators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telerik.Windows.Controls
{
    internal class CompositeDateTimeParser : List<IDateTimeParser>, IDateTimeParser
    {
        public DateTimeFormatInfo DateTimeFormat
        {
            get { return (this.Count > 0) ? this[0].DateTimeFormat : null; }
            set { foreach (var parser in this) parser.DateTimeFormat = value; }
        }

        public DateTimePickerFormat Format
        {
            get { return (this.Count > 0) ? this[0].Format : DateTimePickerFormat.Long; }
            set { foreach (var parser in this) parser.Format = value; }
        }

        public bool TryParse(string value, out DateTime result, DateTime current)
        {
            // On empty or null input the caller gets back the current value unchanged.
            result = current;

            if (string.IsNullOrEmpty(value))
                return false;

            foreach (var parser in this)
            {
                // Every parser is given the first parser's DateTimeFormat before it tries, so the
                // whole chain parses with one culture.
                parser.DateTimeFormat = this.DateTimeFormat;
                if (parser.TryParse(value, out result, current))
                    return true;
            }

            // A parser that failed may still have written to result, so the current value is
            // restored.
            result = current;
            return false;
        }
    }

    internal abstract class DateParserBase : IDateTimeParser
    {
        public DateParserBase()
        {
            this.DateTimeFormat = new DateTimeFormatInfo();
            
        }

        public string Separator { get { return this.DateTimeFormat.DateSeparator; } }

        public DateTimeFormatInfo DateTimeFormat { get; set; }
        public DateTimePickerFormat Format { get; set; }

        #region IDateTimeParser Members

        public abstract bool TryParse(string value, out DateTime result, DateTime current);
            
        #endregion

        /// <summary>
        /// Takes year, month and day from date and the time of day down to milliseconds from time;
        /// the result's Kind is Unspecified.
        /// </summary>
        public static DateTime MergeDateAndTime(DateTime date, DateTime time)
        {
            return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
        }

        /// <summary>
        /// True only when every character of both short patterns is one of those letters, so
        /// separators such as '/', ':' or spaces are absent, as in "yyyyMMdd" with "HHmm".
        /// </summary>
        protected virtual bool IsMilitaryFormat()
        {
            var dateTimeFormatChars = "yYmMdDsShH";

            return DateTimeFormat.ShortDatePattern.All(c => dateTimeFormatChars.Contains(c)) &&
                   DateTimeFormat.ShortTimePattern.All(c => dateTimeFormatChars.Contains(c));

        }
    }
}
