namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using Telerik.Windows.Controls.TimeBar;

    /// <summary>
    /// Whether the wheel and the zoom commands scroll and zoom, only scroll, or do nothing.
    /// </summary>
    public enum ScrollMode
    {
        None,
        ScrollOnly,
        ScrollAndZoom
    }

    /// <summary>
    /// A calendar step of the time bar (a year, a month, a day...), possibly several units long
    /// (<see cref="CurrentIntervalSpan"/>). It cuts a date to the start of its period and steps
    /// to the next one, and names the formats its period headers use.
    /// </summary>
    public abstract class IntervalBase
    {
        private int currentIntervalSpan = 1;

        /// <summary>
        /// Gets or sets how many calendar units one period holds; 1 by default.
        /// </summary>
        public int CurrentIntervalSpan
        {
            get { return this.currentIntervalSpan; }
            set { this.currentIntervalSpan = Math.Max(1, value); }
        }

        /// <summary>
        /// Gets the shortest length a period of this interval can have.
        /// </summary>
        public abstract TimeSpan MinimumPeriodLength { get; }

        /// <summary>
        /// Gets the header formats, from the longest to the shortest; a header takes the first
        /// one that fits its width.
        /// </summary>
        public abstract string[] Formatters { get; }

        /// <summary>
        /// Returns the start of the period that holds the date.
        /// </summary>
        public abstract DateTime ExtractIntervalStart(DateTime date);

        /// <summary>
        /// Returns the date one period later, or DateTime.MaxValue past the calendar's end.
        /// </summary>
        public DateTime IncrementByCurrentInterval(DateTime date)
        {
            try
            {
                return this.Increment(date, this.CurrentIntervalSpan);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MaxValue;
            }
        }

        protected abstract DateTime Increment(DateTime date, int count);

        /// <summary>
        /// Writes the header of the period that starts at the date in one of the formats.
        /// </summary>
        internal virtual string FormatPeriod(DateTime start, string format)
        {
            return start.ToString(format, CultureInfo.CurrentCulture);
        }

        internal static DateTime Floor(DateTime date, long unitTicks, int span)
        {
            long units = date.Ticks / unitTicks;
            return new DateTime((units - units % span) * unitTicks, date.Kind);
        }
    }

    public class YearInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromDays(365 * this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "yyyy", "yy" }; } }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            int year = date.Year - ((date.Year - 1) % this.CurrentIntervalSpan);
            return new DateTime(year, 1, 1, 0, 0, 0, date.Kind);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddYears(count);
        }
    }

    public class QuarterInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromDays(90 * this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "Q{0} yyyy", "Q{0}" }; } }

        internal override string FormatPeriod(DateTime start, string format)
        {
            return string.Format(CultureInfo.CurrentCulture, format.Replace("yyyy", start.Year.ToString(CultureInfo.CurrentCulture)), (start.Month - 1) / 3 + 1);
        }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            int quarter = (date.Month - 1) / 3;
            quarter -= quarter % this.CurrentIntervalSpan;
            return new DateTime(date.Year, quarter * 3 + 1, 1, 0, 0, 0, date.Kind);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddMonths(3 * count);
        }
    }

    public class MonthInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromDays(28 * this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "MMMM yyyy", "MMMM", "MMM", "MM" }; } }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            int month = date.Month - ((date.Month - 1) % this.CurrentIntervalSpan);
            return new DateTime(date.Year, month, 1, 0, 0, 0, date.Kind);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddMonths(count);
        }
    }

    public class WeekInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromDays(7 * this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "d MMMM yyyy", "d MMM", "dd" }; } }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            DayOfWeek first = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            int back = ((int)date.DayOfWeek - (int)first + 7) % 7;
            return date.Date.AddDays(-back);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddDays(7 * count);
        }
    }

    public class DayInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromDays(this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "dddd, d MMMM yyyy", "d MMMM", "ddd dd", "dd" }; } }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            return Floor(date, TimeSpan.TicksPerDay, this.CurrentIntervalSpan);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddDays(count);
        }
    }

    public class HourInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromHours(this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "d MMMM, HH:mm", "HH:mm", "HH" }; } }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            return Floor(date, TimeSpan.TicksPerHour, this.CurrentIntervalSpan);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddHours(count);
        }
    }

    public class MinuteInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromMinutes(this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "HH:mm", "mm" }; } }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            return Floor(date, TimeSpan.TicksPerMinute, this.CurrentIntervalSpan);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddMinutes(count);
        }
    }

    public class SecondInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromSeconds(this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "HH:mm:ss", "ss" }; } }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            return Floor(date, TimeSpan.TicksPerSecond, this.CurrentIntervalSpan);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddSeconds(count);
        }
    }

    public class MillisecondInterval : IntervalBase
    {
        public override TimeSpan MinimumPeriodLength { get { return TimeSpan.FromMilliseconds(this.CurrentIntervalSpan); } }

        public override string[] Formatters { get { return new[] { "ss.fff", "fff" }; } }

        public override DateTime ExtractIntervalStart(DateTime date)
        {
            return Floor(date, TimeSpan.TicksPerMillisecond, this.CurrentIntervalSpan);
        }

        protected override DateTime Increment(DateTime date, int count)
        {
            return date.AddMilliseconds(count);
        }
    }

    /// <summary>
    /// The intervals the time bar may show; equal intervals are used once.
    /// </summary>
    public class IntervalCollection : ObservableCollection<IntervalBase>
    {
    }

    /// <summary>
    /// Two intervals are equal when they are of one type and span the same count of units.
    /// </summary>
    internal class IntervalEqualityComparer : IEqualityComparer<IntervalBase>
    {
        public bool Equals(IntervalBase x, IntervalBase y)
        {
            return x == null ? y == null : y != null && x.GetType() == y.GetType() && x.CurrentIntervalSpan == y.CurrentIntervalSpan;
        }

        public int GetHashCode(IntervalBase obj)
        {
            return obj.GetType().GetHashCode() ^ obj.CurrentIntervalSpan;
        }
    }

    /// <summary>
    /// Reports a change of the current group or item interval.
    /// </summary>
    public class DrillEventArgs : RadRoutedEventArgs
    {
        public DrillEventArgs(RoutedEvent routedEvent, IntervalBase oldInterval, IntervalBase newInterval)
            : base(routedEvent)
        {
            this.OldInterval = oldInterval;
            this.NewInterval = newInterval;
        }

        public IntervalBase OldInterval { get; private set; }

        public IntervalBase NewInterval { get; private set; }
    }

    /// <summary>
    /// Reports the period under the mouse, or null when there is none.
    /// </summary>
    public class HoveredPeriodEventArgs : RadRoutedEventArgs
    {
        public HoveredPeriodEventArgs(RoutedEvent routedEvent, SelectionRange<DateTime>? hoveredPeriod)
            : base(routedEvent)
        {
            this.HoveredPeriod = hoveredPeriod;
        }

        public SelectionRange<DateTime>? HoveredPeriod { get; private set; }
    }

    /// <summary>
    /// The commands of the time bar controls.
    /// </summary>
    public static class RadTimeBarCommands
    {
        public static readonly RoutedUICommand SelectGroupInterval = new RoutedUICommand("Select group interval", "SelectGroupInterval", typeof(RadTimeBarCommands));
        public static readonly RoutedUICommand SelectGroupIntervalStart = new RoutedUICommand("Select group interval start", "SelectGroupIntervalStart", typeof(RadTimeBarCommands));
        public static readonly RoutedUICommand SelectGroupIntervalEnd = new RoutedUICommand("Select group interval end", "SelectGroupIntervalEnd", typeof(RadTimeBarCommands));
        public static readonly RoutedUICommand CenterSelection = new RoutedUICommand("Center selection", "CenterSelection", typeof(RadTimeBarCommands));
        public static readonly RoutedUICommand ExpandVisiblePeriod = new RoutedUICommand("Expand visible period", "ExpandVisiblePeriod", typeof(RadTimeBarCommands));
        public static readonly RoutedUICommand ExpandVisiblePeriodToStart = new RoutedUICommand("Expand visible period to start", "ExpandVisiblePeriodToStart", typeof(RadTimeBarCommands));
        public static readonly RoutedUICommand ExpandVisiblePeriodToEnd = new RoutedUICommand("Expand visible period to end", "ExpandVisiblePeriodToEnd", typeof(RadTimeBarCommands));
    }

    /// <summary>
    /// Reads dates written in XAML in the invariant culture.
    /// </summary>
    public class DateTimeTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is DateTime)
            {
                return ((DateTime)value).ToString(CultureInfo.InvariantCulture);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Clamping of dates, spans and date ranges into a period.
    /// </summary>
    internal static class TimeRangeExtensions
    {
        public static DateTime ToDateTime(this double ticks)
        {
            long value = double.IsNaN(ticks) ? 0 : (long)Math.Max(DateTime.MinValue.Ticks, Math.Min(DateTime.MaxValue.Ticks, ticks));
            return new DateTime(value);
        }

        public static DateTime CoerceToBounds(this DateTime value, DateTime start, DateTime end)
        {
            return value < start ? start : value > end ? end : value;
        }

        /// <summary>
        /// Keeps an end from lying before the start.
        /// </summary>
        public static DateTime CoerceRightBound(this DateTime value, DateTime start)
        {
            return value < start ? start : value;
        }

        /// <summary>
        /// Keeps a span between zero and the length of the period.
        /// </summary>
        public static TimeSpan CoerceToBounds(this TimeSpan value, DateTime start, DateTime end)
        {
            TimeSpan length = end > start ? end - start : TimeSpan.Zero;
            return value < TimeSpan.Zero ? TimeSpan.Zero : value > length ? length : value;
        }

        /// <summary>
        /// Clamps the range into the period and to the min/max span (a zero max is no maximum),
        /// keeping its start and moving its end.
        /// </summary>
        public static SelectionRange<DateTime> CoerceRightToBounds(this SelectionRange<DateTime> range, DateTime start, DateTime end, TimeSpan minSpan, TimeSpan maxSpan)
        {
            DateTime rangeStart = range.Start.CoerceToBounds(start, end);
            DateTime rangeEnd = range.End.CoerceToBounds(rangeStart, end);
            if (maxSpan > TimeSpan.Zero && rangeEnd - rangeStart > maxSpan)
            {
                rangeEnd = rangeStart + maxSpan;
            }

            if (rangeEnd - rangeStart < minSpan)
            {
                rangeEnd = end - rangeStart < minSpan ? end : rangeStart + minSpan;
                rangeStart = rangeEnd - start < minSpan ? start : rangeEnd - minSpan;
            }

            return new SelectionRange<DateTime>(rangeStart, rangeEnd);
        }

        /// <summary>
        /// The mirror of <see cref="CoerceRightToBounds"/>: keeps the end and moves the start.
        /// </summary>
        public static SelectionRange<DateTime> CoerceLeftToBounds(this SelectionRange<DateTime> range, DateTime start, DateTime end, TimeSpan minSpan, TimeSpan maxSpan)
        {
            DateTime rangeEnd = range.End.CoerceToBounds(start, end);
            DateTime rangeStart = range.Start.CoerceToBounds(start, rangeEnd);
            if (maxSpan > TimeSpan.Zero && rangeEnd - rangeStart > maxSpan)
            {
                rangeStart = rangeEnd - maxSpan;
            }

            if (rangeEnd - rangeStart < minSpan)
            {
                rangeStart = rangeEnd - start < minSpan ? start : rangeEnd - minSpan;
                rangeEnd = end - rangeStart < minSpan ? end : rangeStart + minSpan;
            }

            return new SelectionRange<DateTime>(rangeStart, rangeEnd);
        }
    }
}
