/*
 * Parses a date and an optional time separated by a space, using the military time parser for the
 * time and the military date, weekday and special-name parsers for the date, then merges the two.
 * When the short date pattern holds separators, it tries the base date parsing first and the date
 * parsers on the whole string next. UpdateDateTimeFormat runs before either branch, so the child
 * parsers use this parser's current format.
 */
using System;

namespace Telerik.Windows.Controls
{
    internal class MilitaryDateTimeParser : DateParser
    {
        #region Members

        private IDateTimeParser timeParser;
        private IDateTimeParser otherParsers;

        #endregion Members

        public MilitaryDateTimeParser()
        {
            this.timeParser = new MilitaryTimeParser();
            this.otherParsers = new CompositeDateTimeParser
            {
                new MilitaryDateParser(),
                new DayOfWeekParser(),
                new SpecialNamesParser()
            };
        }

        public override bool TryParse(string value, out DateTime result, DateTime current)
        {
            if (this.IsMilitaryFormat())
            {
                this.UpdateDateTimeFormat();
                // Only the first two space-separated pieces are read; any further ones are
                // ignored.
                var dateTimeSplitted = value.Split(' ');
                var datePart = dateTimeSplitted[0];
                var resultDate = DateTime.MinValue;

                // Starting true means a missing time piece does not fail the parse, and the time
                // falls back to the current one.
                var wasTimeParsed = true;
                var wasDateParsed = true;
                
                DateTime resultTime = current;
                if (dateTimeSplitted.Length > 1)
                {
                    var timePart = dateTimeSplitted[1];

                    wasTimeParsed = this.TryParseTime(timePart, out resultTime, current);
                }
                
                wasDateParsed = this.TryParseDate(datePart, out resultDate, current);

                // Always merge the parsed date and time. The date and/or time may not have been specified and may contain current date and/or time.
                result = DateParserBase.MergeDateAndTime(resultDate, resultTime);

                // Succeeds only when the date parsed and, if one was given, the time parsed too;
                // the merged result is set either way.
                if (wasDateParsed)
                {
                    return wasTimeParsed;
                }

                return false;
            }
            
            this.UpdateDateTimeFormat();
            return base.TryParse(value, out result, current) || this.TryParseDate(value, out result, current);
        }

        private bool TryParseTime(string value, out DateTime result, DateTime current)
        {
            if (this.timeParser.TryParse(value, out result, current))
            {
                return true;
            }

            result = current;
            return false;
        }

        private bool TryParseDate(string value, out DateTime result, DateTime current)
        {
            if (this.otherParsers.TryParse(value, out result, current))
            {
                return true;
            }

            result = current;
            return false;
        }

        /// <summary>
        /// The children are built without a format, so this one is copied into them before each
        /// parse.
        /// </summary>
        private void UpdateDateTimeFormat()
        {
            this.timeParser.DateTimeFormat = this.DateTimeFormat;
            this.otherParsers.DateTimeFormat = this.DateTimeFormat;
        }
    }
}
