/*
 * Tests the grid's internal Rows and IndexStorage through the GridInternals wrapper. Rows flattens
 * a DataItemCollection into a list of data items and group header and footer rows. It is steered
 * by an expanded-group callback, a footer flag, a refresh callback and an insert-row callback.
 * IndexStorage keeps one height per row and maps pixel offsets to row indexes and back. When the
 * expansion state changes outside Rows, InvalidateRowToIndexCache must be called before counts and
 * indexes reflect it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Xunit;

namespace Controls.Tests.Part031
{
    // The flattened rows and row heights that grouping and row virtualization lay out (WPF-free).
    public class FlatRowsTests
    {
        public class Person
        {
            public string Name { get; set; }

            public string City { get; set; }
        }

        private static GridInternals NewRows(DataItemCollection items, Func<IGroup, bool> isGroupExpanded, bool showGroupFooters, Action<NotifyGroupCollectionChangedEventArgs> refresh, Func<bool> isShowInsertRow)
        {
            // Arguments are passed in the order the Rows constructor takes them.
            return GridInternals.New("Rows", items, isGroupExpanded, showGroupFooters, refresh, isShowInsertRow);
        }

        private static ObservableCollection<Person> People()
        {
            return new ObservableCollection<Person>
            {
                new Person { Name = "Ann", City = "Oslo" },
                new Person { Name = "Bo", City = "Bergen" },
                new Person { Name = "Cy", City = "Oslo" },
            };
        }

        [Fact]
        public void UngroupedRowsAreTheItems()
        {
            var people = People();
            var items = new DataItemCollection();
            items.SetItemsSource(people);
            // All groups count as expanded, with no footers, no refresh callback and no insert
            // row.
            var rows = NewRows(items, g => true, false, null, () => false);

            Assert.Equal(3, rows.Call<int>("CalculateRowCount"));
            Assert.Same(people[2], rows[2]);
            // An index past the last row gives null, not an exception.
            Assert.Null(rows[3]);
            Assert.Equal(1, rows.Call<int>("IndexOf", people[1]));
            Assert.Equal(-1, rows.Call<int>("IndexOf", new Person()));
        }

        [Fact]
        public void GroupsGiveHeaderItemsWhenExpandedAndFooterWhenShown()
        {
            var people = People();
            var items = new DataItemCollection();
            items.SetItemsSource(people);
            items.GroupDescriptors.Add(new GroupDescriptor { Member = "City" });
            var expanded = new HashSet<object> { "Oslo" };
            // Only Oslo is expanded, and group footers are shown.
            var rows = NewRows(items, g => expanded.Contains(g.Key), true, null, () => false);

            var flat = rows.Call<IEnumerable<object>>("GetRowItemsAtRange", 0, 100).ToList();
            var bergen = items.Groups.Cast<IGroup>().First(g => (string)g.Key == "Bergen");
            var oslo = items.Groups.Cast<IGroup>().First(g => (string)g.Key == "Oslo");

            // Bergen collapsed: header and footer only; Oslo expanded: header, two items, footer.
            Assert.Equal(new object[]
            {
                new GroupRowItem(bergen, GroupRowType.GroupHeader), new GroupRowItem(bergen, GroupRowType.GroupFooter),
                new GroupRowItem(oslo, GroupRowType.GroupHeader), people[0], people[2], new GroupRowItem(oslo, GroupRowType.GroupFooter),
            }, flat);
            Assert.Equal(2, rows.Call<int>("IndexOf", new GroupRowItem(oslo, GroupRowType.GroupHeader)));
            // GroupRowItem equality compares the group and the row type. A new header item for
            // Oslo therefore matches the one in the rows, while its header and its footer differ.
            Assert.NotEqual(new GroupRowItem(oslo, GroupRowType.GroupHeader), new GroupRowItem(oslo, GroupRowType.GroupFooter));

            expanded.Add("Bergen");
            // The callback reads the set as it is now, but cached row indexes must be dropped.
            // Bergen then adds its single item, giving 7 rows, and Oslo's header moves from index
            // 2 to 3.
            rows.Call("InvalidateRowToIndexCache");
            Assert.Equal(7, rows.Call<int>("CalculateRowCount"));
            Assert.Equal(3, rows.Call<int>("IndexOf", new GroupRowItem(oslo, GroupRowType.GroupHeader)));
        }

        [Fact]
        public void ItemChangesRebuildTheRowsAndAskForARefresh()
        {
            var people = People();
            var items = new DataItemCollection();
            items.SetItemsSource(people);
            int refreshes = 0;
            var rows = NewRows(items, g => true, false, e => refreshes++, () => false);
            Assert.Equal(3, rows.Call<int>("CalculateRowCount"));

            // Adding to the source collection rebuilds the rows and calls the refresh callback.
            people.Add(new Person { Name = "Di", City = "Molde" });

            Assert.True(refreshes > 0);
            Assert.Equal(4, rows.Call<int>("CalculateRowCount"));
            Assert.Equal(3, rows.Call<int>("IndexOf", people[3]));

            // After Dispose, source changes no longer reach the refresh callback.
            rows.Call("Dispose");
            refreshes = 0;
            people.RemoveAt(0);
            Assert.Equal(0, refreshes);
        }

        [Fact]
        public void RowRangeIsClampedToTheRows()
        {
            var items = new DataItemCollection();
            items.SetItemsSource(People());
            var rows = NewRows(items, g => true, false, null, () => false);

            // The end of the range is inclusive and both ends are clamped. -5 to 1 gives rows 0
            // and 1, 2 to 10 gives only row 2, and 3 to 3 lies past the last row.
            Assert.Equal(2, rows.Call<IEnumerable<object>>("GetRowItemsAtRange", -5, 1).Count());
            Assert.Single(rows.Call<IEnumerable<object>>("GetRowItemsAtRange", 2, 10));
            Assert.Empty(rows.Call<IEnumerable<object>>("GetRowItemsAtRange", 3, 3));
        }

        [Fact]
        public void ExpandingInsertsRowsAfterTheHeaderAndCollapsingRemovesThem()
        {
            // 3 rows of height 20 give a total of 60.
            var storage = GridInternals.New("IndexStorage", 3, 20.0);
            Assert.Equal(60, storage.Get<double>("TotalHeight"));

            // Group header at 1 expands to 4 rows (header + 3): three rows are inserted after it.
            storage[1] = 30.0;
            // The new rows go after index 1, so row 1 keeps its 30. Row 2's offset is 20 + 30 =
            // 50.
            storage.Call("InsertRange", 1, 20.0, 3);
            Assert.Equal(6, storage.Get<int>("Count"));
            Assert.Equal(30.0, (double)storage[1]);
            Assert.Equal(50, storage.Call<double>("OffsetFromIndex", 2));

            // Removal also starts after index 1, taking rows 2 to 4 and leaving the header's 30 in
            // place.
            storage.Call("RemoveRange", 1, 3);
            Assert.Equal(3, storage.Get<int>("Count"));
            Assert.Equal(30.0, (double)storage[1]);

            // Removing past the end stops at the end; a count of zero or less inserts nothing.
            storage.Call("RemoveRange", 1, 10);
            // Only one row followed index 1, so the count drops from 3 to 2.
            Assert.Equal(2, storage.Get<int>("Count"));
            storage.Call("InsertRange", 0, 20.0, 0);
            Assert.Equal(2, storage.Get<int>("Count"));
        }

        [Fact]
        public void OffsetsMapToRowIndexes()
        {
            // The heights are 10, 40, 10 and 10, so row 1 covers offsets from 10 up to 50.
            var storage = GridInternals.New("IndexStorage", 4, 10.0);
            storage[1] = 40.0;

            Assert.Equal(0, storage.Call<int>("IndexFromOffset", 0.0));
            Assert.Equal(1, storage.Call<int>("IndexFromOffset", 10.0));
            Assert.Equal(1, storage.Call<int>("IndexFromOffset", 49.0));
            // Offset 50 is where row 2 begins, so it no longer maps to row 1.
            Assert.Equal(2, storage.Call<int>("IndexFromOffset", 50.0));
            // An offset past the total height of 70 maps to the last index, 3.
            Assert.Equal(3, storage.Call<int>("IndexFromOffset", 1000.0));
            Assert.Equal(50, storage.Call<double>("OffsetFromIndex", 2));
        }
    }
}
