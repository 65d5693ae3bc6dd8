/*
 * Tests GroupData built over a grouped QueryableCollectionView. Each node's Value is the sum of
 * the named member over its items, and GroupLevel counts the depth from the root, which is 0.
 * Groups hold subgroups or, at the bottom, leaves that wrap the source items. Clear empties a
 * node's children and its data item.
 */
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls.TreeMap;
using Telerik.Windows.Data;
using Xunit;

namespace Controls.Tests.Part028
{
    public class PivotDataTests
    {
        [Fact]
        public void GroupsOfFlatDataSumTheirValues()
        {
            var view = new QueryableCollectionView(new List<Sale>
            {
                new Sale { Region = "North", Town = "A", Amount = 3 },
                new Sale { Region = "South", Town = "B", Amount = 4 },
                new Sale { Region = "North", Town = "C", Amount = 5 },
            });
            view.GroupDescriptors.Add(new GroupDescriptor { Member = "Region" });
            // The view is refreshed after the descriptor is added, so RootQCVGGroup reflects the
            // Region grouping.
            view.Refresh();

            var root = new GroupData(view.RootQCVGGroup, "Amount");

            // The root sums every Amount: 3 + 4 + 5 = 12. North sums only its own rows: 3 + 5 = 8.
            Assert.Equal(12, root.Value);
            Assert.Equal(0, root.GroupLevel);
            GroupData north = root.Children.Cast<GroupData>().Single(g => Equals(((IGroup)g.DataItem).Key, "North"));
            Assert.Equal(1, north.GroupLevel);
            Assert.Equal(8, north.Value);
            Assert.True(north.HasChildren);
            // The leaves keep the source order, so North's towns come out as A, then C.
            Assert.Equal(new[] { "A", "C" }, north.Children.Select(leaf => ((Sale)leaf.DataItem).Town));
            Assert.False(north.Children.First().HasChildren);
        }

        [Fact]
        public void ClearingARootDropsItsChildren()
        {
            var view = new QueryableCollectionView(new List<Sale> { new Sale { Region = "North", Amount = 1 } });
            var root = new GroupData(view.RootQCVGGroup, "Amount");

            root.Clear();

            Assert.False(root.HasChildren);
            Assert.Null(root.DataItem);
        }

        public class Sale
        {
            public string Region { get; set; }

            public string Town { get; set; }

            public double Amount { get; set; }
        }
    }
}
