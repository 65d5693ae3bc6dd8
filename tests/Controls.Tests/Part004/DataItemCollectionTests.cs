/*
 * Exercises DataItemCollection over the four Row objects from Rows(): two in Oslo and two in
 * Bergen, aged 30, 41, 33 and 22. Each test sets an items source, then adds group or sort
 * descriptors, edits items or changes the source. It checks the grouped or sorted view, the
 * QueryableCollectionViewGroup tree behind it and the CollectionChanged events raised. The nested
 * types give the view a Row with a parameterless constructor for AddNew, a group description on
 * the first letter of a name, and a sort descriptor on age.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Telerik.Windows.Data;
using Xunit;

namespace Controls.Tests.Part004
{
    public class DataItemCollectionTests
    {
        [Fact]
        public void GroupsOnePerKeyInKeyOrder()
        {
            var rows = Rows();
            var items = new DataItemCollection();
            items.SetItemsSource(rows);
            Assert.False(items.IsGrouped);
            Assert.Null(items.Groups);

            items.GroupDescriptors.Add(new GroupDescriptor { Member = "City" });

            Assert.True(items.IsGrouped);
            var groups = items.Groups.Cast<IGroup>().ToList();
            // Groups come out in key order, so Bergen comes before Oslo even though Oslo's rows
            // come first in the source.
            Assert.Equal(new object[] { "Bergen", "Oslo" }, groups.Select(g => g.Key));
            Assert.Equal(new[] { rows[1], rows[3] }, groups[0].Items.Cast<Row>());
            Assert.Equal(1, groups[0].Level);
            Assert.Null(groups[0].ParentGroup);
            // GroupIndexOf gives the position within the item's own group: Dina is second in
            // Bergen, after Bert.
            Assert.Equal(1, items.GroupIndexOf(rows[3]));
            // Grouping does not change Count, which still counts rows and not groups.
            Assert.Equal(4, items.Count);

            QueryableCollectionViewGroup root = items.CollectionView.RootQCVGGroup;
            // The root sits one level above the top groups, which are at level 1.
            Assert.Equal(0, root.Level);
            Assert.Equal(groups, root.Subgroups);
            Assert.Equal(4, root.ItemCount);
        }

        [Fact]
        public void GroupDescriptionsGroupAfterTheDescriptorsAndClearing()
        {
            var items = new DataItemCollection();
            items.SetItemsSource(Rows());
            items.GroupDescriptions.Add(new FirstLetter());

            // The four names start with different letters, so there is one group per row.
            Assert.Equal(new object[] { "A", "B", "C", "D" }, items.Groups.Cast<IGroup>().Select(g => g.Key));

            items.GroupDescriptions.Clear();
            Assert.False(items.IsGrouped);

            // Clearing the source leaves no view at all, not just an empty one.
            items.ClearItemsSource();
            Assert.Equal(0, items.Count);
            Assert.Null(items.CollectionView);
        }

        [Fact]
        public void NestedGroupsKnowTheirParentsAndRowCounts()
        {
            var items = new DataItemCollection();
            items.SetItemsSource(Rows());
            items.GroupDescriptors.AddRange(new IGroupDescriptor[] { new GroupDescriptor { Member = "City" }, new GroupDescriptor { Member = "Age" } });

            // Oslo sorts after Bergen, so it is the last top group; its age subgroups are 30 and
            // 33.
            var oslo = (QueryableCollectionViewGroup)items.Groups.Cast<IGroup>().Last();
            IGroup inner = oslo.Subgroups.Last();

            Assert.True(oslo.HasSubgroups);
            Assert.Equal(2, inner.Level);
            // ParentsAndSelf lists the outermost group first and the group itself last.
            Assert.Equal(new[] { oslo, inner }, inner.ParentsAndSelf());
            // Each row has its own city and age pair, so there are four leaf groups, one per row.
            Assert.Equal(4, items.Groups.Cast<IGroup>().SelectRecursive(g => g.Subgroups).Count(g => !g.HasSubgroups));
            Assert.Equal(2, oslo.ItemCount);

            // Header + two subgroups of one header and one row each.
            Assert.Equal(5, oslo.GetRowCount(g => true, false, new Dictionary<IGroup, int>()));
            // Collapsed: the header (and a footer) only.
            Assert.Equal(2, oslo.GetRowCount(g => g != oslo, true, null));
        }

        [Fact]
        public void SortsByDescriptorsAndFollowsTheSource()
        {
            var rows = new ObservableCollection<Row>(Rows());
            var items = new DataItemCollection();
            items.SetItemsSource(rows);
            int resets = 0;
            items.CollectionChanged += (s, e) => resets++;

            // Adding the sort descriptor raises one CollectionChanged.
            items.SortDescriptors.Add(new SortByAge(ListSortDirection.Descending));
            rows.Add(new Row("Eve", "Oslo", 50));

            // The new row is placed by the sort descriptor and not appended, so Eve with 50 comes
            // first.
            Assert.Equal(new[] { 50, 41, 33, 30, 22 }, items.Cast<Row>().Select(r => r.Age));
            // The handler counts every CollectionChanged, of any action: one for the sort, one for
            // the added row.
            Assert.Equal(2, resets);
            // Eve is last in the source but first in the sorted view.
            Assert.Equal(0, items.IndexOf(rows[4]));
        }

        [Fact]
        public void AddNewMakesAnItemAndCancelTakesItOut()
        {
            var rows = Rows();
            var items = new DataItemCollection();
            items.SetItemsSource(rows);

            Assert.True(items.CanAddNew);
            // AddNew builds the item through Row's parameterless constructor.
            var added = (Row)items.AddNew();
            Assert.True(items.IsAddingNew);
            // The new item goes into the source list at once, before any commit.
            Assert.Equal(5, rows.Count);
            Assert.Contains(added, items.Cast<Row>());
            // While one new item is pending, another cannot be started.
            Assert.False(items.CanAddNew);

            items.CancelNew();
            Assert.False(items.IsAddingNew);
            // CancelNew takes the pending item out of the source again, so the view is back to 4.
            Assert.Equal(4, items.Count);

            var given = new Row("Given", "Oslo", 1);
            items.AddNew(given);
            items.CommitNew();
            // AddNew with an item adds that given instance, and CommitNew keeps it at the end of
            // the source.
            Assert.Same(given, rows.Last());
            Assert.False(items.IsAddingNew);
        }

        [Fact]
        public void CommitsRefreshOnlyASortedOrGroupedView()
        {
            var rows = new ObservableCollection<Row>(Rows());
            var items = new DataItemCollection();
            items.SetItemsSource(rows);
            int resets = 0;
            items.CollectionChanged += (s, e) => resets += e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset ? 1 : 0;

            items.EditItem(rows[0]);
            rows[0].Age = 99;
            items.CommitEdit();
            items.AddNew();
            items.CommitNew();
            // With no sort or group descriptors, committing an edit or a new item raises no Reset.
            Assert.Equal(0, resets);

            items.SortDescriptors.Add(new SortByAge(ListSortDirection.Descending));
            items.EditItem(rows[1]);
            rows[1].Age = 100;
            items.CommitEdit();
            // With a descending sort, the commit re-sorts: rows[1] at 100 now beats rows[0] at 99
            // and comes first.
            Assert.Same(rows[1], items[0]);
        }

        [Fact]
        public void CancellingAnEditOfAPlainItemEndsTheEdit()
        {
            var rows = Rows();
            var items = new DataItemCollection();
            items.SetItemsSource(rows);
            items.EditItem(rows[0]);

            // Row has no way to undo its changes, so CancelEdit throws.
            Assert.Throws<InvalidOperationException>(() => items.CancelEdit());
            // The throw still ends the edit, so adding new items is allowed again.
            Assert.False(items.IsEditingItem);
            Assert.True(items.CanAddNew);
        }

        [Fact]
        public void GroupsStayTheSameAcrossRefreshes()
        {
            var rows = new ObservableCollection<Row>(Rows());
            var items = new DataItemCollection();
            items.SetItemsSource(rows);
            items.GroupDescriptors.AddRange(new IGroupDescriptor[] { new GroupDescriptor { Member = "City" }, new GroupDescriptor { Member = "Name" } });
            IGroup oslo = items.Groups.Cast<IGroup>().Last();
            // The Name subgroups of Oslo are Anna and Cato, so the first is Anna.
            IGroup anna = oslo.Subgroups.First();

            // The added row changes the source, so the whole group tree is rebuilt.
            rows.Add(new Row("Anna", "Bergen", 1));

            IGroup newOslo = items.Groups.Cast<IGroup>().Last();
            Assert.NotSame(oslo, newOslo);
            // A rebuilt group is a new instance but equal to the old one, with the same hash code.
            Assert.Equal(oslo, newOslo);
            Assert.Equal(oslo.GetHashCode(), newOslo.GetHashCode());
            Assert.Equal(anna, newOslo.Subgroups.First());
            // Equality depends on the parent path as well as the key: Anna under Bergen is not
            // equal to Anna under Oslo.
            Assert.NotEqual(anna, items.Groups.Cast<IGroup>().First().Subgroups.First());
        }

        [Fact]
        public void FixedSizeSourcesCannotChange()
        {
            var items = new DataItemCollection();
            // With no source set, the collection already reports a fixed size.
            Assert.True(items.IsSourceCollectionFixedSize());
            Assert.Null(items.CollectionView);

            items.SetItemsSource(Rows().ToArray());

            Assert.True(items.IsSourceCollectionFixedSize());
            Assert.False(items.CanAddNew);
            // A fixed-size source makes AddNew and Remove throw InvalidOperationException instead
            // of changing the array.
            Assert.Throws<InvalidOperationException>(() => items.AddNew());
            Assert.Throws<InvalidOperationException>(() => items.Remove(items[0]));
            Assert.False(items.CollectionView.IsAsynchronous);
        }

        [Fact]
        public void SumAddsTheSourceFieldOfTheItems()
        {
            var sum = new SumFunction { SourceField = "Age" };

            // Sums Age over the four rows: 30 + 41 + 33 + 22 = 126, returned as a double.
            Assert.Equal(126d, sum.Calculate(Rows()));
        }

        private static List<Row> Rows()
        {
            return new List<Row>
            {
                new Row("Anna", "Oslo", 30),
                new Row("Bert", "Bergen", 41),
                new Row("Cato", "Oslo", 33),
                new Row("Dina", "Bergen", 22),
            };
        }

        public sealed class Row
        {
            /// <summary>
            /// AddNew needs this parameterless constructor to create a Row.
            /// </summary>
            public Row()
            {
            }

            public Row(string name, string city, int age)
            {
                this.Name = name;
                this.City = city;
                this.Age = age;
            }

            public string Name { get; set; }

            public string City { get; set; }

            public int Age { get; set; }
        }

        private sealed class FirstLetter : GroupDescription
        {
            public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
            {
                // Assumes a non-empty Name; Substring(0, 1) throws on an empty one.
                return ((Row)item).Name.Substring(0, 1);
            }
        }

        private sealed class SortByAge : ISortDescriptor
        {
            public SortByAge(ListSortDirection direction)
            {
                this.SortDirection = direction;
            }

            public ListSortDirection SortDirection { get; private set; }

            public object GetSortKey(object item)
            {
                // The key is the boxed int age, so rows are compared by number.
                return ((Row)item).Age;
            }
        }
    }
}
