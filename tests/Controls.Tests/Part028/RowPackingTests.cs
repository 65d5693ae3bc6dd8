/*
 * Tests how timeline rows are packed. A custom-order row tracks its free time slots. An empty row
 * accepts any item, and each accepted item splits the free slot that holds it into the parts
 * before and after the item. An item that overlaps a taken range, or starts exactly at a slot's
 * start, is refused. RowData rows keep items from crossing their break points. Timeline GroupData
 * compares with a date as zero when the date lies in its range, ends included, and EdgeData orders
 * item edges by date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls.Timeline;
using Xunit;

namespace Controls.Tests.Part028
{
    public class RowPackingTests
    {
        private static readonly DateTime Day = new DateTime(2024, 3, 1);

        [Fact]
        public void AnEmptyRowTakesAnyItemAndSplitsIntoTwoFreeSlots()
        {
            var row = VisualizationInternals.New("Telerik.Windows.Controls.Timeline.RowDataCustomOrder", 0);

            Assert.True(row.Call<bool>("FitItem", Item(10, 5)));

            // The item runs from hour 10 to hour 15, which leaves free slots from
            // DateTime.MinValue to hour 10 and from hour 15 to DateTime.MaxValue.
            Assert.Equal(new[] { Slot(DateTime.MinValue, Day.AddHours(10)), Slot(Day.AddHours(15), DateTime.MaxValue) }, Slots(row));
        }

        [Fact]
        public void AnItemInsideAFreeSlotFitsAndSplitsIt()
        {
            var row = VisualizationInternals.New("Telerik.Windows.Controls.Timeline.RowDataCustomOrder", 0);
            row.Call<bool>("FitItem", Item(10, 5));

            // Hours 2 to 5 lie inside the first free slot, which splits into MinValue–2 and 5–10.
            Assert.True(row.Call<bool>("FitItem", Item(2, 3)));

            Assert.Equal(
                new[] { Slot(DateTime.MinValue, Day.AddHours(2)), Slot(Day.AddHours(5), Day.AddHours(10)), Slot(Day.AddHours(15), DateTime.MaxValue) },
                Slots(row));
        }

        [Fact]
        public void AnItemThatOverlapsATakenRangeDoesNotFit()
        {
            var row = VisualizationInternals.New("Telerik.Windows.Controls.Timeline.RowDataCustomOrder", 0);
            row.Call<bool>("FitItem", Item(10, 5));

            // Hours 8 to 12 run into the taken range 10–15, and hours 12 to 13 lie inside it. Both
            // are refused, so there are still two free slots.
            Assert.False(row.Call<bool>("FitItem", Item(8, 4)));
            Assert.False(row.Call<bool>("FitItem", Item(12, 1)));
            Assert.Equal(2, Slots(row).Count);
        }

        [Fact]
        public void AnItemStartingExactlyAtASlotStartDoesNotFit()
        {
            var row = VisualizationInternals.New("Telerik.Windows.Controls.Timeline.RowDataCustomOrder", 0);
            row.Call<bool>("FitItem", Item(10, 5));

            // Hours 15 to 16 are free, but the item starts exactly at the slot's start, so it is
            // refused.
            Assert.False(row.Call<bool>("FitItem", Item(15, 1)));
        }

        [Fact]
        public void ASlotComparesZeroWithTheDatesItHolds()
        {
            var slot = (IComparable)Activator.CreateInstance(VisualizationInternals.Type("Telerik.Windows.Controls.Timeline.RowSlot"), Day.AddHours(1), Day.AddHours(3));

            // Both end dates give zero, so the slot includes its ends. Hour 4 lies after the slot,
            // giving a negative result, and hour 0 lies before it, giving a positive one.
            Assert.Equal(0, slot.CompareTo(Day.AddHours(1)));
            Assert.Equal(0, slot.CompareTo(Day.AddHours(3)));
            Assert.True(slot.CompareTo(Day.AddHours(4)) < 0);
            Assert.True(slot.CompareTo(Day) > 0);
        }

        [Fact]
        public void AnInstantRowOnlyTakesItemsBetweenItsBreakPoints()
        {
            var row = VisualizationInternals.New("Telerik.Windows.Controls.Timeline.RowData", 0);
            // With a break point at hour 10, items must stay on one side of it. Hours 2–5 and
            // 11–13 fit, but 8–12 crosses the break.
            row.Get<List<DateTime>>("BreakPoints").Add(Day.AddHours(10));
            row.Call<object>("BreakRow");

            Assert.True(row.Call<bool>("FitItem", Item(2, 3)));
            Assert.False(row.Call<bool>("FitItem", Item(8, 4)));
            Assert.True(row.Call<bool>("FitItem", Item(11, 2)));
        }

        [Fact]
        public void TheVisibleRangeSearchFindsTheGroupHoldingADate()
        {
            var groups = new[] { Group(0, 10), Group(12, 20) };

            // Array.BinarySearch calls each GroupData's comparison with the date. Hour 10 is group
            // 0's inclusive end. Hour 11 falls in the gap and gives ~1, the complement of
            // insertion index 1. Hour 21 lies past every group and gives ~2.
            Assert.Equal(0, Array.BinarySearch(groups, Day.AddHours(10)));
            Assert.Equal(~1, Array.BinarySearch(groups, Day.AddHours(11)));
            Assert.Equal(1, Array.BinarySearch(groups, Day.AddHours(15)));
            Assert.Equal(~2, Array.BinarySearch(groups, Day.AddHours(21)));
        }

        private static GroupData Group(int startHour, int endHour)
        {
            return new GroupData { StartTicks = Day.AddHours(startHour).Ticks, EndTicks = Day.AddHours(endHour).Ticks };
        }

        private static TimelineDataItem Item(int startHour, int hours)
        {
            // The item starts startHour hours after Day and lasts the given number of hours.
            return VisualizationInternals.Item(Day.AddHours(startHour), TimeSpan.FromHours(hours));
        }

        private static Tuple<DateTime, DateTime> Slot(DateTime start, DateTime end)
        {
            return Tuple.Create(start, end);
        }

        private static List<Tuple<DateTime, DateTime>> Slots(VisualizationInternals row)
        {
            // Each free slot is turned into a (start, end) tuple, so the lists compare by value in
            // Assert.Equal.
            return ((IEnumerable)row.Get<object>("FreeSlots")).Cast<object>()
                .Select(slot => VisualizationInternals.Wrap(slot))
                .Select(slot => Tuple.Create(slot.Get<DateTime>("StartDate"), slot.Get<DateTime>("EndDate")))
                .ToList();
        }
    }
}

namespace Controls.Tests.Part028
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telerik.Windows.Controls.Timeline;
    using Xunit;

    public class EdgeOrderTests
    {
        private static readonly DateTime Day = new DateTime(2024, 3, 1);

        [Fact]
        public void EdgesSortByDateWithStartsBeforeEndsAtTheSameDate()
        {
            TimelineDataItem first = VisualizationInternals.Item(Day, TimeSpan.FromHours(5));
            TimelineDataItem touching = VisualizationInternals.Item(Day.AddHours(5), TimeSpan.FromHours(1));
            TimelineDataItem instant = VisualizationInternals.Item(Day.AddHours(5), TimeSpan.Zero);

            // Hours: first runs 0–5, touching runs 5–6, and instant sits at 5. After sorting,
            // first's start comes first. At hour 5, the starts of touching and instant come before
            // the ends of first and instant.
            var edges = new[] { Edge(first, false), Edge(touching, true), Edge(instant, false), Edge(instant, true), Edge(first, true) }.ToList();
            edges.Sort((a, b) => VisualizationInternals.Wrap(a).Call<int>("CompareTo", b));

            Assert.Equal("first", Name(edges[0], first, touching));
            Assert.Equal(new[] { true, true, true, false, false }, edges.Select(e => VisualizationInternals.Wrap(e).Get<bool>("IsStart")));
        }

        private static object Edge(TimelineDataItem item, bool isStart)
        {
            return Activator.CreateInstance(VisualizationInternals.Type("Telerik.Windows.Controls.Timeline.EdgeData"), item, isStart);
        }

        private static string Name(object edge, TimelineDataItem first, TimelineDataItem touching)
        {
            var item = VisualizationInternals.Wrap(edge).Get<TimelineDataItem>("DataItem");
            // Maps an edge back to a label by the identity of its data item.
            return item == first ? "first" : item == touching ? "touching" : "instant";
        }
    }
}
