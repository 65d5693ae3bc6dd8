/*
 * Tests DefaultPropertyAccessor, which is built for one item type and reads map values from that
 * type's properties. It reads the location, zoom range and hotspot, and reads doubles by property
 * name for each DataMember. An item of another type gives empty values, null or NaN instead. A
 * null item throws.
 */
using System;
using Telerik.Windows.Controls.Map;
using Xunit;

namespace Controls.Tests.Part028
{
    public class PropertyAccessorTests
    {
        [Fact]
        public void ReadsTheMapValuesOfAPlainItem()
        {
            var accessor = new DefaultPropertyAccessor(typeof(Place));
            var place = new Place();

            Location location = accessor.GetLocation(place);

            Assert.Equal(42.5, location.Latitude);
            Assert.Equal(23.3, location.Longitude);
            Assert.Equal(new ZoomRange(3, 9), accessor.GetZoomRange(place));
            Assert.Same(place.HotSpot, accessor.GetHotspot(place));
            // DataMember.ZoomLevel is read from the BaseZoomLevel property, giving 5.
            Assert.Equal(5, accessor.GetDouble(place, DataMember.ZoomLevel));
            Assert.Equal(0.5, accessor.GetDouble(place, DataMember.MinScale));
            Assert.Equal(2, accessor.GetDouble(place, DataMember.MaxScale));
        }

        [Fact]
        public void TheFirstLocationPropertyWins()
        {
            var accessor = new DefaultPropertyAccessor(typeof(Place));

            // Place has two Location-typed properties, and the accessor returns Location (42.5,
            // 23.3), not Other (1, 1).
            Assert.NotEqual(new Place().Other, accessor.GetLocation(new Place()));
        }

        [Fact]
        public void DoublesAreMatchedByNameOnly()
        {
            var accessor = new DefaultPropertyAccessor(typeof(Unnamed));

            // Unnamed has a double named Scale but none named MinScale, so MinScale is NaN.
            Assert.True(double.IsNaN(accessor.GetDouble(new Unnamed(), DataMember.MinScale)));
        }

        [Fact]
        public void AnItemOfAnotherTypeGivesTheDefaults()
        {
            var accessor = new DefaultPropertyAccessor(typeof(Place));

            // A string is not a Place, so each getter falls back to its empty value instead of
            // failing.
            Assert.True(accessor.GetLocation("elsewhere").IsEmpty);
            Assert.True(accessor.GetZoomRange("elsewhere").IsEmpty);
            Assert.Null(accessor.GetHotspot("elsewhere"));
            Assert.True(double.IsNaN(accessor.GetDouble("elsewhere", DataMember.MinScale)));
        }

        [Fact]
        public void ANullItemThrows()
        {
            var accessor = new DefaultPropertyAccessor(typeof(Place));

            // A null item is not treated as another type; it throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => accessor.GetLocation(null));
        }

        public class Place
        {
            public Place()
            {
                // HotSpot is created once, in the constructor, so the accessor's result can be
                // compared by identity.
                this.HotSpot = new HotSpot { X = 0.5, Y = 1 };
            }

            public Location Location
            {
                get { return new Location(42.5, 23.3); }
            }

            public Location Other
            {
                get { return new Location(1, 1); }
            }

            public ZoomRange ZoomRange
            {
                get { return new ZoomRange(3, 9); }
            }

            public HotSpot HotSpot { get; private set; }

            public double BaseZoomLevel
            {
                get { return 5; }
            }

            public double MinScale
            {
                get { return 0.5; }
            }

            public double MaxScale
            {
                get { return 2; }
            }
        }

        public class Unnamed
        {
            public double Scale
            {
                get { return 1; }
            }
        }
    }
}
