/*
 * Checks that the map helper GetLocationFromItem, given a ClusterData and null, returns the
 * cluster's own Location.
 */
using Telerik.Windows.Controls.Map;
using Xunit;

namespace Controls.Tests.Part028
{
    public class ItemLocationTests
    {
        [Fact]
        public void AClusterIsPlacedAtItsLocation()
        {
            var cluster = new ClusterData { Location = new Location(42.7, 23.3) };

            Assert.Equal(cluster.Location, VisualizationInternals.CallStatic("Telerik.Windows.Controls.Map.MapMathHelper", "GetLocationFromItem", cluster, null));
        }
    }
}
