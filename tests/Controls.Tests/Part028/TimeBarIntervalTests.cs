/*
 * Checks the time bar's intervals and how ViewManager uses them. One group of tests checks how an
 * interval cuts a date down to the start of its period and steps to the next period. Another
 * checks how ViewManager picks an item interval and a group interval from its IntervalDescriptors
 * for a zoom and a visible window, and how it fills their Periods. The last test calls the range
 * coercion helpers by reflection. Tests that switch the thread culture restore it in finally, so
 * later tests do not run under de-DE.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TimeBar;
using Telerik.Windows.Data;
using Xunit;

namespace Controls.Tests.Part028
{
    public class TimeBarIntervalTests
    {
        [Fact]
        public void AnIntervalCutsADateToItsPeriodAndStepsToTheNext()
        {
            // With a span of 3 months, May 17 falls in the quarter that starts April 1, and one
            // step reaches July 1.
            var quarters = new MonthInterval { CurrentIntervalSpan = 3 };

            DateTime start = quarters.ExtractIntervalStart(new DateTime(2024, 5, 17, 13, 0, 0));

            Assert.Equal(new DateTime(2024, 4, 1), start);
            Assert.Equal(new DateTime(2024, 7, 1), quarters.IncrementByCurrentInterval(start));
        }

        [Fact]
        public void ClockIntervalsCountTheirSpanFromMidnightOfYearOne()
        {
            var twoHours = new HourInterval { CurrentIntervalSpan = 2 };

            // Two-hour blocks are counted from midnight of year one. A day has 24 hours, an even
            // number, so each day starts a block, and 13:59 falls back to 12:00.
            Assert.Equal(new DateTime(2024, 5, 17, 12, 0, 0), twoHours.ExtractIntervalStart(new DateTime(2024, 5, 17, 13, 59, 0)));
            Assert.Equal(new DateTime(2024, 5, 17, 0, 0, 0), new DayInterval().ExtractIntervalStart(new DateTime(2024, 5, 17, 23, 0, 0)));
        }

        [Fact]
        public void AWeekStartsOnTheCulturesFirstDay()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

                // Under de-DE weeks start on Monday, so Sunday May 19, 2024 belongs to the week
                // that starts Monday May 13.
                Assert.Equal(new DateTime(2024, 5, 13), new WeekInterval().ExtractIntervalStart(new DateTime(2024, 5, 19)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void SteppingPastTheLastDateGivesTheMaximum()
        {
            // Adding a year to 9999-01-01 would pass the last date DateTime can hold, and the
            // result is DateTime.MaxValue.
            Assert.Equal(DateTime.MaxValue, new YearInterval().IncrementByCurrentInterval(new DateTime(9999, 1, 1)));
        }

        [Fact]
        public void TheViewShowsTheShortestIntervalWideEnoughAndTheNextAsGroups()
        {
            var descriptors = new ObservableItemCollection<IntervalDescriptor>();
            var view = new ViewManager(descriptors);
            foreach (IntervalBase interval in new IntervalBase[] { new YearInterval(), new DayInterval(), new MonthInterval() })
            {
                var descriptor = new IntervalDescriptor(interval);
                // Every descriptor covers all of 2024, so the periods it builds can span that
                // whole year.
                descriptor.UpdatePeriodRange(new DateTime(2024, 1, 1), new DateTime(2025, 1, 1));
                descriptors.Add(descriptor);
            }

            // The first argument is a width per tick, here 50 per day. The window from March 4 to
            // 11 is seven days long.
            view.UpdateView(50.0 / TimeSpan.TicksPerDay, new DateTime(2024, 3, 4), new DateTime(2024, 3, 11));

            Assert.IsType<DayInterval>(view.CurrentItemDescriptor.Interval);
            Assert.IsType<MonthInterval>(view.CurrentGroupDescriptor.Interval);
            // There are seven day periods for the seven-day window, and a single month group that
            // starts March 1 covers all of them.
            Assert.Equal(7, view.CurrentItemDescriptor.Periods.Count);
            Assert.Equal(new DateTime(2024, 3, 1), view.CurrentGroupDescriptor.Periods.Single().Start);

            // At 2 per day a day is too narrow, so months become the items and years become the
            // groups.
            view.UpdateView(2.0 / TimeSpan.TicksPerDay, new DateTime(2024, 3, 4), new DateTime(2024, 3, 11));

            Assert.IsType<MonthInterval>(view.CurrentItemDescriptor.Interval);
            Assert.IsType<YearInterval>(view.CurrentGroupDescriptor.Interval);
        }

        [Fact]
        public void PeriodsAreClippedToThePeriodOfTheTimeBar()
        {
            var descriptor = new IntervalDescriptor(new MonthInterval());
            // The range starts and ends inside months, so the first and last month periods are
            // clipped to Jan 15 and Mar 10.
            descriptor.UpdatePeriodRange(new DateTime(2024, 1, 15), new DateTime(2024, 3, 10));

            View(descriptor);

            Assert.Equal(
                new[] { new DateTime(2024, 1, 15), new DateTime(2024, 2, 1), new DateTime(2024, 3, 1) },
                descriptor.Periods.Select(p => p.Start));
            Assert.Equal(new DateTime(2024, 3, 10), descriptor.Periods.Last().End);
        }

        [Fact]
        public void ARangeIsCoercedIntoThePeriodKeepingTheSideAsked()
        {
            var period = Tuple.Create(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31));
            var tooShort = new SelectionRange<DateTime>(new DateTime(2024, 1, 30), new DateTime(2024, 1, 31));

            // The right call gets a 1-day range with 3 days as its fourth argument and returns Jan
            // 28 to 31. Its end stays where it was and its start moves left.
            var right = (SelectionRange<DateTime>)VisualizationInternals.CallStatic("Telerik.Windows.Controls.TimeRangeExtensions", "CoerceRightToBounds", tooShort, period.Item1, period.Item2, TimeSpan.FromDays(3), TimeSpan.Zero);
            // The left call gets a range that starts before the period, with 5 days as its fifth
            // argument, and returns the 5 days ending at its own end, Jan 20.
            var left = (SelectionRange<DateTime>)VisualizationInternals.CallStatic("Telerik.Windows.Controls.TimeRangeExtensions", "CoerceLeftToBounds", new SelectionRange<DateTime>(new DateTime(2023, 12, 1), new DateTime(2024, 1, 20)), period.Item1, period.Item2, TimeSpan.Zero, TimeSpan.FromDays(5));

            Assert.Equal(new SelectionRange<DateTime>(new DateTime(2024, 1, 28), new DateTime(2024, 1, 31)), right);
            Assert.Equal(new SelectionRange<DateTime>(new DateTime(2024, 1, 15), new DateTime(2024, 1, 20)), left);
        }

        /// <summary>
        /// Runs one UpdateView over all of 2024, so the single descriptor fills its Periods.
        /// </summary>
        private static void View(IntervalDescriptor descriptor)
        {
            var descriptors = new ObservableItemCollection<IntervalDescriptor> { descriptor };
            new ViewManager(descriptors).UpdateView(100.0 / TimeSpan.TicksPerDay, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));
        }
    }
}
