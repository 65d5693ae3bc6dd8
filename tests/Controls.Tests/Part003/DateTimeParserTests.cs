/*
 * Drives the input assembly's internal date and time parsers through Internals reflection, always
 * against the fixed reference time Current, Wednesday 2020-01-01 08:15:30.250. Most tests hand the
 * parser a cloned invariant format whose short date and time patterns are set for that test. Each
 * test pins what a successful parse yields and which parts of Current it keeps, and what the out
 * value holds after a failed parse. The last tests cover the order and reset rule of the composite
 * parser and the static month-lookup and merge helpers.
 */
using System;
using System.Globalization;
using Xunit;

namespace Controls.Tests.Part003
{
    public class DateTimeParserTests
    {
        /// <summary>
        /// The 250 ms in Current shows which results are built from Current's time and which are
        /// built from scratch, since a built-from-scratch value has no milliseconds.
        /// </summary>
        private static readonly DateTime Current = new DateTime(2020, 1, 1, 8, 15, 30, 250);

        private static DateTimeFormatInfo Format(string shortDatePattern, string shortTimePattern = "HHmm")
        {
            // InvariantCulture's DateTimeFormat is read-only, so setting its patterns would throw;
            // the clone is a writable copy.
            var format = (DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();
            format.ShortDatePattern = shortDatePattern;
            format.ShortTimePattern = shortTimePattern;
            return format;
        }

        private static int FindMonth(string name, DateTimeFormatInfo format)
        {
            // Calls the static FindMonthByName, which gives a zero-based month index or -1, as the
            // month-name test shows.
            return (int)Internals.Call("DateParser", "FindMonthByName", name, format);
        }

        [Fact]
        public void MilitaryTimeReadsHoursAndMinutes()
        {
            DateTime result;

            Assert.True(Internals.TryParse(Internals.Parser("MilitaryTimeParser"), "1430", Current, out result));
            // A full HHmm text builds the time from scratch on Current's date, so seconds and
            // milliseconds are zero.
            Assert.Equal(new DateTime(2020, 1, 1, 14, 30, 0), result);
            // Three digits are also accepted: "930" reads as 9:30.
            Assert.True(Internals.TryParse(Internals.Parser("MilitaryTimeParser"), "930", Current, out result));
            Assert.Equal(new TimeSpan(9, 30, 0), result.TimeOfDay);
        }

        [Fact]
        public void MilitaryTimeRejectsOutOfRangeAndNonDigits()
        {
            var parser = Internals.Parser("MilitaryTimeParser");
            DateTime result;

            // Hour 24 is out of range, so "2460" is refused.
            Assert.False(Internals.TryParse(parser, "2460", Current, out result));
            // On this failure the out value is Current without its 250 ms.
            Assert.Equal(new DateTime(2020, 1, 1, 8, 15, 30), result);
            Assert.False(Internals.TryParse(parser, "12a0", Current, out result));
            // Two digits are too few for an HHmm time.
            Assert.False(Internals.TryParse(parser, "12", Current, out result));
        }

        [Fact]
        public void MilitaryDateReadsFullPatternAndShortForms()
        {
            var parser = Internals.Parser("MilitaryDateParser", Format("yyyyMMdd"));
            DateTime result;

            Assert.True(Internals.TryParse(parser, "20200103", Current, out result));
            Assert.Equal(new DateTime(2020, 1, 3), result);
            // Four digits read as MMdd in Current's year: "0312" gives 12 March 2020 at midnight.
            Assert.True(Internals.TryParse(parser, "0312", Current, out result));
            Assert.Equal(new DateTime(2020, 3, 12), result);
            // Two digits read as a day of Current's month; unlike the longer forms, this keeps
            // Current's time of day, milliseconds included.
            Assert.True(Internals.TryParse(parser, "17", Current, out result));
            Assert.Equal(new DateTime(2020, 1, 17, 8, 15, 30, 250), result);
        }

        [Fact]
        public void MilitaryDateRulesOutInvalidDatesAndSeparatedPatterns()
        {
            DateTime result;

            // A short date pattern with separators turns off the digits-only reading, even though
            // the text would fit yyyyMMdd.
            Assert.False(Internals.TryParse(Internals.Parser("MilitaryDateParser", Format("yyyy/MM/dd")), "20200103", Current, out result));
            var parser = Internals.Parser("MilitaryDateParser", Format("yyyyMMdd"));
            // 2019 is not a leap year, so 29 February does not exist; the out value is then
            // exactly Current.
            Assert.False(Internals.TryParse(parser, "20190229", Current, out result));
            Assert.Equal(Current, result);
            // Read as MMdd, "1332" has month 13 and day 32.
            Assert.False(Internals.TryParse(parser, "1332", Current, out result));
            // Six digits match neither the eight-digit pattern nor any shorter form.
            Assert.False(Internals.TryParse(parser, "202001", Current, out result));
        }

        [Fact]
        public void MilitaryDateReadsMonthNamesAndHandsOtherWordsOn()
        {
            var parser = Internals.Parser("MilitaryDateParser", Format("yyyyMMdd"));
            DateTime result;

            // A month name with a day gives that date in Current's year at midnight.
            Assert.True(Internals.TryParse(parser, "Mar 5", Current, out result));
            Assert.Equal(new DateTime(2020, 3, 5), result);
            // A month name alone keeps Current's day-of-month rule only as far as the day: it
            // gives day 1 with Current's time.
            Assert.True(Internals.TryParse(parser, "March", Current, out result));
            Assert.Equal(new DateTime(2020, 3, 1, 8, 15, 30, 250), result);
            // A word that is no month name is handed on, here as a day name: Friday of Current's
            // week is 3 January 2020.
            Assert.True(Internals.TryParse(parser, "Friday", Current, out result));
            Assert.Equal(new DateTime(2020, 1, 3), result.Date);
        }

        [Fact]
        public void MilitaryDateTimeMergesDateAndTimeTokens()
        {
            var parser = Internals.Parser("MilitaryDateTimeParser", Format("yyyyMMdd"));
            DateTime result;

            Assert.True(Internals.TryParse(parser, "20200103 1430", Current, out result));
            Assert.Equal(new DateTime(2020, 1, 3, 14, 30, 0), result);
            // Minute 99 fails the time token while the date token has already been read.
            Assert.False(Internals.TryParse(parser, "20200103 2599", Current, out result));
            // After that failure the out value holds the parsed date with Current's time.
            Assert.Equal(new DateTime(2020, 1, 3, 8, 15, 30, 250), result);
        }

        [Fact]
        public void MilitaryDateTimeFallsBackToCulturePatterns()
        {
            var parser = Internals.Parser("MilitaryDateTimeParser", Format("yyyy-MM-dd", "HH:mm"));
            DateTime result;

            // Text that is not all digits falls back to the format's own patterns, here
            // "yyyy-MM-dd HH:mm".
            Assert.True(Internals.TryParse(parser, "2021-06-07 10:20", Current, out result));
            Assert.Equal(new DateTime(2021, 6, 7, 10, 20, 0), result);
            Assert.True(Internals.TryParse(parser, "Yesterday", Current, out result));
            // Relative names count from the machine's DateTime.Today, not from Current, so this
            // assertion depends on the day the test runs.
            Assert.Equal(DateTime.Today.AddDays(-1), result.Date);
        }

        [Fact]
        public void MilitaryDateTimeFallbackReadsDayNamesOfItsCulture()
        {
            // A culture's own format replaces the cloned invariant one, so day names are matched
            // in German.
            var parser = Internals.Parser("MilitaryDateTimeParser", new CultureInfo("de-DE").DateTimeFormat);
            DateTime result;

            // "Freitag" resolves like "Friday" to 3 January 2020, the Friday of Current's week.
            Assert.True(Internals.TryParse(parser, "Freitag", Current, out result));
            Assert.Equal(new DateTime(2020, 1, 3), result.Date);
        }

        [Fact]
        public void DateParserReadsTimeOnlyDayOnlyAndRefusesNonsense()
        {
            var parser = Internals.Parser("DateParser", Format("yyyy-MM-dd", "HH:mm"));
            DateTime result;

            // With pattern HH:mm, a time-only text takes Current's date and zero seconds.
            Assert.True(Internals.TryParse(parser, "14:30", Current, out result));
            Assert.Equal(new DateTime(2020, 1, 1, 14, 30, 0), result);
            // A bare number reads as a day of Current's month and keeps Current's full time.
            Assert.True(Internals.TryParse(parser, "21", Current, out result));
            Assert.Equal(new DateTime(2020, 1, 21, 8, 15, 30, 250), result);
            // No month has day 32, so the parse fails.
            Assert.False(Internals.TryParse(parser, "32", Current, out result));
            Assert.False(Internals.TryParse(parser, "Blursday", Current, out result));
            Assert.Equal(Current, result);
        }

        [Fact]
        public void DateParserReadsMonthNamesWithAnOptionalDay()
        {
            var parser = Internals.Parser("DateParser", Format("yyyy-MM-dd", "HH:mm"));
            DateTime result;

            // A month name can be a unique prefix, "Septem" for September; unlike the military
            // date parser, this parser keeps Current's time of day.
            Assert.True(Internals.TryParse(parser, "Septem 5", Current, out result));
            Assert.Equal(new DateTime(2020, 9, 5, 8, 15, 30, 250), result);
            Assert.True(Internals.TryParse(parser, "march", Current, out result));
            Assert.Equal(new DateTime(2020, 3, 1, 8, 15, 30, 250), result);
            // February 2020 has 29 days, so day 30 fails rather than rolling into March.
            Assert.False(Internals.TryParse(parser, "Febr 30", Current, out result));
            Assert.False(Internals.TryParse(parser, "Smarch 3", Current, out result));
            Assert.Equal(Current, result);
        }

        [Fact]
        public void MonthNamesAreFoundFullAbbreviatedOrByPrefix()
        {
            var format = CultureInfo.InvariantCulture.DateTimeFormat;

            // The result is zero-based: March is 2, September is 8.
            Assert.Equal(2, FindMonth("march", format));
            Assert.Equal(8, FindMonth("Sep", format));
            Assert.Equal(8, FindMonth("Septem", format));
            // "Ma" fits both March and May, so it is ambiguous and gives -1.
            Assert.Equal(-1, FindMonth("Ma", format));
            Assert.Equal(-1, FindMonth("Friday", format));
            // SetMonth takes 2 for February, unlike FindMonth's zero-based index, and clamps the
            // day: 31 March becomes 29 February 2020, the last day of that month.
            Assert.Equal(new DateTime(2020, 2, 29, 8, 0, 0), (DateTime)Internals.Call("DateParser", "SetMonth", new DateTime(2020, 3, 31, 8, 0, 0), 2));
        }

        [Fact]
        public void DayOfWeekMovesWithinTheWeek()
        {
            var parser = Internals.Parser("DayOfWeekParser", CultureInfo.InvariantCulture.DateTimeFormat);
            DateTime result;

            // Day names move within the week that holds Current, keeping the time of day: Friday
            // is 3 January 2020.
            Assert.True(Internals.TryParse(parser, "Friday", Current, out result));
            Assert.Equal(new DateTime(2020, 1, 3, 8, 15, 30, 250), result);
            // Matching ignores case and a trailing dot. Monday of the same Sunday-first week falls
            // before Current, on 30 December 2019.
            Assert.True(Internals.TryParse(parser, "mon.", Current, out result));
            Assert.Equal(new DateTime(2019, 12, 30), result.Date);
            // "Frisbee" starts like "Fri" but is still refused.
            Assert.False(Internals.TryParse(parser, "Frisbee", Current, out result));
        }

        [Fact]
        public void SpecialNamesCountFromToday()
        {
            var parser = Internals.Parser("SpecialNamesParser");
            DateTime result;

            Assert.True(Internals.TryParse(parser, "Tomorrow", Current, out result));
            Assert.Equal(DateTime.Today.AddDays(1), result.Date);
            // Only the date moves: the result keeps Current's time of day.
            Assert.Equal(Current.TimeOfDay, result.TimeOfDay);
            // Surrounding spaces are trimmed and case is ignored.
            Assert.True(Internals.TryParse(parser, " today ", Current, out result));
            Assert.Equal(DateTime.Today, result.Date);
            Assert.False(Internals.TryParse(parser, "Someday", Current, out result));
            // A failed parse leaves Current as the out value.
            Assert.Equal(Current, result);
        }

        [Fact]
        public void CompositeTriesInOrderAndResetsWhenAllFail()
        {
            var composite = (System.Collections.IList)Internals.Parser("CompositeDateTimeParser");
            // A new composite has no DateTimeFormat; the format is set only after the inner
            // parsers are added.
            Assert.Null(composite.GetType().GetProperty("DateTimeFormat").GetValue(composite));
            composite.Add(Internals.Parser("MilitaryTimeParser"));
            composite.Add(Internals.Parser("SpecialNamesParser"));
            composite.GetType().GetProperty("DateTimeFormat").SetValue(composite, CultureInfo.InvariantCulture.DateTimeFormat);
            DateTime result;

            // MilitaryTimeParser refuses "Tomorrow", so the composite goes on to
            // SpecialNamesParser, which accepts it.
            Assert.True(Internals.TryParse(composite, "Tomorrow", Current, out result));
            Assert.Equal(DateTime.Today.AddDays(1), result.Date);
            // "9999" has hour 99, so both parsers fail and the composite gives Current back.
            Assert.False(Internals.TryParse(composite, "9999", Current, out result));
            Assert.Equal(Current, result);
            Assert.False(Internals.TryParse(composite, string.Empty, Current, out result));

            // Here the last parser fails leaving its own result: the composite still gives back the current value.
            composite.Add(composite[0]);
            // Add then RemoveAt rotates the list to SpecialNamesParser, MilitaryTimeParser. Alone,
            // MilitaryTimeParser would give 08:15:30 without the 250 ms for "2460", so equality
            // with Current shows the composite's own reset.
            composite.RemoveAt(0);
            Assert.False(Internals.TryParse(composite, "2460", Current, out result));
            Assert.Equal(Current, result);
        }

        [Fact]
        public void MergeKeepsTheDateOfOneAndTheTimeOfTheOther()
        {
            // The second value carries 16 ms plus 5 ticks, and its date, 1999-01-01, must be
            // dropped.
            var merged = (DateTime)Internals.Call("DateParserBase", "MergeDateAndTime", new DateTime(2020, 5, 6, 1, 2, 3), new DateTime(1999, 1, 1, 13, 14, 15, 16).AddTicks(5));

            // The expected value has no extra ticks: the merge carries the time down to
            // milliseconds only.
            Assert.Equal(new DateTime(2020, 5, 6, 13, 14, 15, 16), merged);
        }
    }
}
