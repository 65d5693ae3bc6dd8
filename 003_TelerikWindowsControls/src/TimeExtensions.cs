/*
 * Converts nullable DateTimes to times of day and anchors a TimeSpan to today's local date.
 */
using System;

namespace Telerik.Windows.Controls
{
    internal static class TimeExtensions
    {
        public static TimeSpan? GetTimeOfDay(this DateTime? nullable)
        {            
            return nullable.HasValue ? (TimeSpan?)nullable.Value.TimeOfDay : null;
        }

        /// <summary>
        /// Whole days are dropped: a span of 1.02:30 gives today at 02:30.
        /// </summary>
        public static DateTime GetDateTime(this TimeSpan span)
        {
            DateTime now = DateTime.Now;
            return new DateTime(now.Year, now.Month, now.Day, span.Hours, span.Minutes, span.Seconds, span.Milliseconds);
        }
    }
}
