/*
 * Parses dates typed without separators, either as pure digits or as a month name plus digits,
 * when the culture's short date pattern is made only of date and time letters. The positions of
 * the day, month and year runs in that pattern decide how digit strings are cut. Parts containing
 * any letter go to the month-name path and the rest go to the digit path. Letters that name no
 * month are passed on to the weekday and special-name parsers, and every path that returns false
 * also hands back the current date.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telerik.Windows.Controls
{
    internal class MilitaryDateParser : DateParser
    {
        #region Members

        /// <summary>
        /// Fallback for lettered input that is not a month name.
        /// </summary>
        private IDateTimeParser otherParsers;

        #endregion Members

        #region Structures

        /// <summary>
        /// Start and length of each letter run in the short date pattern; a field stays 0 when the
        /// pattern has no such run.
        /// </summary>
        private struct DayMonthYearIndecesInfo
        {
            public int DayIndex
            {
                get;
                set;
            }

            public int DayLenght
            {
                get;
                set;
            }

            public int MonthIndex
            {
                get;
                set;
            }

            public int MonthLenght
            {
                get;
                set;
            }

            public int YearIndex
            {
                get;
                set;
            }

            public int YearLenght
            {
                get;
                set;
            }
        }

        #endregion Structures

        #region Construct

        public MilitaryDateParser()
        {
            this.otherParsers = new CompositeDateTimeParser
            {
                new DayOfWeekParser(),
                new SpecialNamesParser()
            };
        }

        #endregion Construct

        #region Overrides

        public override bool TryParse(string value, out DateTime result, DateTime current)
        {
            if (this.IsMilitaryFormat())
            {
                DayMonthYearIndecesInfo dayMonthYearIndeces = this.GetDayMonthYearIndeces();
                value = value.Trim();
                var dateParts = this.SplitDateString(value).ToArray();
                if (dateParts.Any())
                {
                    if (CheckContainsLetter(dateParts))
                    {
                        return this.TryParseLetterDatePart(out result, current, dateParts, dayMonthYearIndeces);
                    }
                    
                    // Without letters, only the first part is parsed and any further parts are
                    // ignored.
                    return this.TryParseSingleDigitDatePart(out result, current, dateParts[0], dayMonthYearIndeces);
                }
            }
            
            result = current;
            return false;
        }

        protected override bool IsMilitaryFormat()
        {
            // Any separator disqualifies the pattern: "yyyyMMdd" passes, but "MM/dd/yyyy" fails on
            // the slash.
            string dateTimeFormatChars = "yYmMdDsShH";
            return this.DateTimeFormat.ShortDatePattern.All(c => dateTimeFormatChars.Contains(c));
        }

        #endregion Overrides

        /// <summary>
        /// True when any part holds a letter, which selects the month-name path.
        /// </summary>
        private static bool CheckContainsLetter(string[] dateParts)
        {
            return dateParts.Any(x => x.ToString().Any(y => Char.IsLetter(y)));
        }

        /// <summary>
        /// Drops the last two digits of the year, so 1987 gives 1900.
        /// </summary>
        private static int GetCenturyOfDate(DateTime date)
        {
            return date.Year - (date.Year % 100);
        }

        private static bool CheckValidMonth(int month)
        {
            return month > 0 && month < 13;
        }

        /// <summary>
        /// The regex groups runs of one repeated character, so "ddMMyy" yields day at 0, month at 2
        /// and year at 4, each two long; only uppercase M counts as month, so a lowercase m run is
        /// skipped.
        /// </summary>
        private DayMonthYearIndecesInfo GetDayMonthYearIndeces()
        {
            var indeces = new DayMonthYearIndecesInfo();
            var letterGroups = new Regex(@"(\w)\1*", RegexOptions.IgnoreCase);
            var matches = letterGroups.Matches(this.DateTimeFormat.ShortDatePattern);

            for (int i = 0; i < matches.Count; i++)
            {
                var strLetter = matches[i].Captures[0].Value;
                var letterIndex = matches[i].Captures[0].Index;
                if (strLetter.Contains("d") || strLetter.Contains("D"))
                {
                    indeces.DayIndex = letterIndex;
                    indeces.DayLenght = strLetter.Length;
                }

                if (strLetter.Contains("M"))
                {
                    indeces.MonthIndex = letterIndex;
                    indeces.MonthLenght = strLetter.Length;
                }

                if (strLetter.Contains("y") || strLetter.Contains("Y"))
                {
                    indeces.YearIndex = letterIndex;
                    indeces.YearLenght = strLetter.Length;
                }
            }

            return indeces;
        }

        private bool TryParseLetterDatePart(out DateTime result, DateTime current, string[] dateParts, DayMonthYearIndecesInfo dateIndeces)
        {
            // The first lettered part is taken as the month, and all parts that contain a digit
            // are joined into one string.
            var monthPart = dateParts.First(x => x.ToString().Any(y => Char.IsLetter(y)));
            var otherDatePart = string.Concat(dateParts.Where(x => x.ToString().Any(y => Char.IsDigit(y)))).ToString();
            var monthIndex = DateParser.FindMonthByName(monthPart, this.DateTimeFormat);
            if (monthIndex < 0)
            {
                // Not a month name: a day name or a special name such as "Tomorrow".
                return this.TryParseDate(string.Join(" ", dateParts), out result, current);
            }

            if (!string.IsNullOrEmpty(otherDatePart))
            {
                // One or two digits are a day in the named month of the current year.
                if (otherDatePart.Length == 1 || otherDatePart.Length == 2)
                {
                    return this.CheckAndSetValidDate(current.Year, monthIndex + 1, int.Parse(otherDatePart), out result, current);
                }
                else if (otherDatePart.Length == 6)
                {
                    // With six digits, year and day are cut from all parts joined together, at the
                    // positions the pattern gives them.
                    var buffer = string.Concat(dateParts).ToString();
                    var yearParsed = int.TryParse(buffer.Substring(dateIndeces.YearIndex, dateIndeces.YearLenght), out int year);
                    var dayParsed = int.TryParse(buffer.Substring(dateIndeces.DayIndex, dateIndeces.DayLenght), out int day);

                    if (yearParsed && dayParsed)
                    {
                        return this.CheckAndSetValidDate(year, monthIndex + 1, day, out result, current);
                    }
                }
                
                result = current;
                return false;
            }
            else
            {
                // A month name alone keeps the current day and year and changes only the month.
                result = DateParser.SetMonth(current, monthIndex + 1);
                return true;
            }
        }

        /// <summary>
        /// Only the first part reaches here, and its length decides how it is read; a length that
        /// matches none of the cases below fails.
        /// </summary>
        private bool TryParseSingleDigitDatePart(out DateTime result, DateTime current, string datePart, DayMonthYearIndecesInfo dateIndeces)
        {
            if (datePart.Length == 2)
            {
                // The check uses the current month, so "31" in a 30-day month is not taken as a
                // day here.
                var daysInMonth = this.DateTimeFormat.Calendar.GetDaysInMonth(current.Year, current.Month);
                int dayNum = int.Parse(datePart);
                if (daysInMonth >= dayNum && dayNum > 0)
                {
                    result = DateParser.SetDay(current, dayNum);
                    return true;
                }
            }

            // Three or four digits are read as month plus day in the current year, but only when
            // the pattern's month is numeric (fewer than three letters).
            if ((datePart.Length == 3 || datePart.Length == 4) && dateIndeces.MonthLenght < 3)
            {
                bool isDaySegmentParsed;
                bool isMonthSegmentParsed;
                int day, month;
                // The field that comes second in the pattern takes its full width from the end,
                // and the rest is the other field: with month first and a two-digit day, "312"
                // gives month 3, day 12; with day first and a two-digit month, "312" gives day 3,
                // month 12.
                if (dateIndeces.MonthIndex < dateIndeces.DayIndex)
                {
                    isDaySegmentParsed = int.TryParse(datePart.Substring(datePart.Length - dateIndeces.DayLenght, dateIndeces.DayLenght), out day);
                    isMonthSegmentParsed = int.TryParse(datePart.Substring(0, datePart.Length - dateIndeces.DayLenght), out month);
                }
                else
                {
                    isMonthSegmentParsed = int.TryParse(datePart.Substring(datePart.Length - dateIndeces.MonthLenght, dateIndeces.MonthLenght), out month);
                    isDaySegmentParsed = int.TryParse(datePart.Substring(0, datePart.Length - dateIndeces.MonthLenght), out day);
                }

                if (isDaySegmentParsed && isMonthSegmentParsed && CheckValidMonth(month))
                {
                    return this.CheckAndSetValidDate(current.Year, month, day, out result, current);
                }

                result = current;
                return false;
            }

            // Lengths from five up to one less than the pattern length are rejected rather than
            // guessed.
            if (datePart.Length > 4 && datePart.Length < this.DateTimeFormat.ShortDatePattern.Length)
            {
                result = current;
                return false;
            }
            
            // A string as long as the pattern is cut field by field at the pattern positions, so
            // "150324" under "ddMMyy" gives day 15, month 3, year 24.
            if (datePart.Length == this.DateTimeFormat.ShortDatePattern.Length)
            {
                var yearPart = int.Parse(datePart.Substring(dateIndeces.YearIndex, dateIndeces.YearLenght));
                var monthPart = int.Parse(datePart.Substring(dateIndeces.MonthIndex, dateIndeces.MonthLenght));
                var dayPart = int.Parse(datePart.Substring(dateIndeces.DayIndex, dateIndeces.DayLenght));

                if (CheckValidMonth(monthPart))
                {
                    // A year of fewer than four letters is added to the current century, so 24
                    // becomes 2024 when the current year is in the 2000s.
                    if (dateIndeces.YearLenght < 4)
                    {
                        return this.CheckAndSetValidDate(GetCenturyOfDate(current) + yearPart, monthPart, dayPart, out result, current);
                    }
                    else
                    {
                        return this.CheckAndSetValidDate(yearPart, monthPart, dayPart, out result, current);
                    }
                }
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
        /// The day is checked against the calendar's length of that month first, so day 30 of month
        /// 2 returns false instead of reaching the DateTime constructor.
        /// </summary>
        private bool CheckAndSetValidDate(int year, int month, int date, out DateTime fullDate, DateTime current)
        {
            var daysInMonth = this.DateTimeFormat.Calendar.GetDaysInMonth(year, month);
            if (daysInMonth >= date && date > 0)
            {
                fullDate = new DateTime(year, month, date);
                return true;
            }

            fullDate = current;
            return false;
        }
    }
}
