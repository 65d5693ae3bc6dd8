/*
 * Tests TileGroup's ordering and equality. Groups compare by DisplayIndex, and a group sorts
 * before null. Two groups are equal only when they have the same DisplayIndex and the same Header
 * object. The == and != operators accept null on either side.
 */
using System.Linq;
using Telerik.Windows.Controls;
using Xunit;

namespace Controls.Tests.Part004
{
    public class TileGroupTests
    {
        [Fact]
        public void GroupsSortByDisplayIndex()
        {
            var first = new TileGroup { DisplayIndex = 0, Header = "A" };
            var second = new TileGroup { DisplayIndex = 1, Header = "B" };
            var third = new TileGroup { DisplayIndex = 2, Header = "C" };

            // The tile list panel orders its groups with "orderby g.Key".
            var ordered = new object[] { third, first, second }.OrderBy(g => g).ToList();

            // The elements are typed as object, so OrderBy's default comparer goes through
            // TileGroup's non-generic comparison, which sorts by DisplayIndex 0, 1, 2.
            Assert.Equal(new object[] { first, second, third }, ordered);
            // Comparing a group with null gives a negative result, so groups sort ahead of null.
            Assert.True(first.CompareTo(null) < 0);
            Assert.True(second > first);
            Assert.True(first < second);
        }

        [Fact]
        public void EqualityNeedsSameIndexAndSameHeaderObject()
        {
            var header = new object();
            var group = new TileGroup { DisplayIndex = 1, Header = header };

            Assert.True(group.Equals(new TileGroup { DisplayIndex = 1, Header = header }));
            Assert.True(group == new TileGroup { DisplayIndex = 1, Header = header });
            Assert.False(group.Equals(new TileGroup { DisplayIndex = 2, Header = header }));
            // Two distinct Header objects make the groups unequal, even with the same index.
            Assert.False(group.Equals(new TileGroup { DisplayIndex = 1, Header = new object() }));
            Assert.False(group == new TileGroup { DisplayIndex = 1, Header = new object() });
            // Equal groups give equal hash codes, which keeps them consistent as hash keys.
            Assert.Equal(group.GetHashCode(), new TileGroup { DisplayIndex = 1, Header = header }.GetHashCode());
        }

        [Fact]
        public void EqualityOperatorHandlesNulls()
        {
            TileGroup none = null;
            var group = new TileGroup();

            // Comparing a null TileGroup with null must give true without calling into an
            // instance.
            Assert.True(none == null);
            Assert.False(group == null);
            // Null on the left side is handled as well as on the right.
            Assert.False(null == group);
            Assert.True(group != null);
            Assert.False(group.Equals(null));
        }
    }
}
