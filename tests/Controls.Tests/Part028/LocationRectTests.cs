/*
 * Tests LocationRect. A rectangle whose two corners coincide has no area and counts as empty, so
 * it contains no point and intersects nothing. A rectangle with area includes its edges in both
 * Contains and Intersect. Two rectangles built from the same corners in either order are equal and
 * share a UniqueId.
 */
using Telerik.Windows.Controls.Map;
using Xunit;

namespace Controls.Tests.Part028
{
    public class LocationRectTests
    {
        [Fact]
        public void ARectangleWithoutAreaIsEmptyAndHoldsNothing()
        {
            var point = new LocationRect(new Location(5, 5), new Location(5, 5));

            Assert.True(new LocationRect().IsEmpty);
            Assert.True(point.IsEmpty);
            // Even the point the rectangle was built from is not contained, because an empty
            // rectangle holds nothing.
            Assert.False(point.Contains(new Location(5, 5)));
            Assert.False(point.Intersect(new LocationRect(new Location(0, 0), new Location(10, 10))));
        }

        [Fact]
        public void AClusterThatCalculatesItsBoundsStartsWithEmptyBounds()
        {
            // A cluster set to calculate its own bounds starts with empty bounds.
            Assert.True(new ClusterData { AutoCalculateBounds = true }.Bounds.IsEmpty);
        }

        [Fact]
        public void ContainsAndIntersectIncludeTheEdges()
        {
            var rect = new LocationRect(new Location(0, 0), new Location(10, 10));

            // (10, 0) lies on the edge and counts as inside, while 10.1 lies past it and does not.
            Assert.True(rect.Contains(new Location(10, 0)));
            Assert.False(rect.Contains(new Location(10.1, 5)));
            // Location.Empty is never inside a rectangle.
            Assert.False(rect.Contains(Location.Empty));
            // Rectangles that touch only at the corner (10, 10) intersect, but a gap up to (11,
            // 11) means no intersection.
            Assert.True(rect.Intersect(new LocationRect(new Location(10, 10), new Location(20, 20))));
            Assert.False(rect.Intersect(new LocationRect(new Location(11, 11), new Location(20, 20))));
        }

        [Fact]
        public void EqualRectanglesShareTheirKey()
        {
            var first = new LocationRect(new Location(0, 0), new Location(10, 10));
            // The corners are swapped, yet the rectangle is equal to the first one.
            var second = new LocationRect(new Location(10, 10), new Location(0, 0));

            Assert.True(first == second);
            Assert.Equal(first.UniqueId, second.UniqueId);
            // Moving one coordinate from 10 to 11 changes the UniqueId.
            Assert.NotEqual(first.UniqueId, new LocationRect(new Location(0, 0), new Location(10, 11)).UniqueId);
        }
    }
}
