/*
 * Finds a weekday name, full or abbreviated, anywhere in the text and moves the current date to
 * that day of its Sunday-based week. One case-insensitive regex holds an abbreviated and a full
 * alternative for each of the culture's day names, and the first group that matched gives the day
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telerik.Windows.Controls
{
    internal class DayOfWeekParser : DateParserBase
    {
        public override bool TryParse(string value, out DateTime result, DateTime current)
        {
            result = current;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            var abbrDays = this.DateTimeFormat.AbbreviatedDayNames;
            var days = this.DateTimeFormat.DayNames;
            // Trailing dots are trimmed so that an abbreviation still matches whether or not its
            // dot is typed.
            var dot = new[] { '.' };
            var parts = Enumerable.Range(0, days.Length).Select(i => 
                string.Format("((?<=\\b|\\W){0}(?=\\b|\\W))|((?<=\\b|\\W){1}(?=\\b|\\W))", Regex.Escape(abbrDays[i].TrimEnd(dot)), Regex.Escape(days[i].TrimEnd(dot)))).ToArray();
            var pattern = string.Join("|", parts);

            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            var m = regex.Match(value);
            result = current;
            if (m.Success)
            {
                // Groups come in pairs per day, abbreviated then full, so list index 5 (the full
                // name of day 2, Tuesday) halves to 2.
                var groupIndex = FindMatchingGroupIndex(m.Groups.Cast<Group>().Skip(1).ToList()) / 2;
                // On a Thursday (4) that gives 2 - 4 = -2, so the result is two days back.
                var currentDayOffset = groupIndex - (int)result.DayOfWeek;

                result = result.AddDays(currentDayOffset);
                return true;
            }
            
            return false;
        }

        private static int FindMatchingGroupIndex(List<Group> groups)
        {
            return groups.IndexOf(groups.First(g => g.Success));
        }
    }
}
