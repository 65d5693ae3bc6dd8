/*
 * Checks the WMS tile source's GetTile through a small subclass that makes it public. The tests
 * check the GetMap address and the bounding box for one tile, the layers passed through, a null
 * result for an empty or null base address, and an address that stays the same when the culture
 * changes.
 */
using System;
using System.Globalization;
using System.Threading;
using Telerik.Windows.Controls.Map;
using Xunit;

namespace Controls.Tests.Part028
{
    public class WmsTileSourceTests
    {
        // 256-pixel tiles: tile level 10 is zoom level 2, where the world is 4 by 4 tiles.
        private const int ZoomTwo = 10;

        [Fact]
        public void AddressesATileByItsBoundingBox()
        {
            var source = new TileSource("http://localhost/wms");

            // Tile x=1 is the second of four 90-degree columns starting at -180, so it runs from
            // -90 to 0. Row y=0 is the top row, from about 66.51 up to the Mercator limit of about
            // 85.05.
            string url = source.Tile(ZoomTwo, 1, 0).ToString();

            Assert.StartsWith("http://localhost/wms?Service=WMS&WMS=WorldMap&Request=GetMap&SRS=EPSG:4326&BBox=", url);
            // The box reads west, south, east, north.
            string[] box = Between(url, "BBox=", "&").Split(',');
            Assert.Equal(-90, double.Parse(box[0], CultureInfo.InvariantCulture), 6);
            Assert.Equal(66.51326, double.Parse(box[1], CultureInfo.InvariantCulture), 4);
            Assert.Equal(0, double.Parse(box[2], CultureInfo.InvariantCulture), 6);
            Assert.Equal(85.05113, double.Parse(box[3], CultureInfo.InvariantCulture), 4);
            Assert.Contains("&Width=256&Height=256&Layers=Countries,Borders,Coastlines&Format=image/png", url);
        }

        [Fact]
        public void AnEmptyBaseAddressGivesNoTile()
        {
            // Both an empty and a null base address give no tile.
            Assert.Null(new TileSource(string.Empty).Tile(ZoomTwo, 1, 0));
            Assert.Null(new TileSource(null).Tile(ZoomTwo, 1, 0));
        }

        [Fact]
        public void PassesTheLayersThrough()
        {
            var source = new TileSource("http://localhost/wms") { Layers = "Rivers" };

            Assert.Equal("Rivers", Between(source.Tile(ZoomTwo, 0, 0).ToString(), "Layers=", "&"));
        }

        [Fact]
        public void TheAddressIsTheSameInACommaDecimalCulture()
        {
            var source = new TileSource("http://localhost/wms");
            // The address is captured under the current culture first. de-DE writes decimals with
            // a comma, so any culture-dependent formatting would change the BBox numbers.
            string invariant = source.Tile(ZoomTwo, 3, 2).ToString();
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

                Assert.Equal(invariant, source.Tile(ZoomTwo, 3, 2).ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        private static string Between(string text, string start, string end)
        {
            // Returns the text after the first start marker, up to the next end marker. For
            // "BBox=" and "&" that is the four comma-separated numbers.
            int from = text.IndexOf(start, StringComparison.Ordinal) + start.Length;
            return text.Substring(from, text.IndexOf(end, from, StringComparison.Ordinal) - from);
        }

        private sealed class TileSource : WmsTileSource
        {
            /// <summary>
            /// The 256 by 256 size shows up as Width=256 and Height=256 in the address.
            /// </summary>
            public TileSource(string baseUri)
                : base(baseUri, 256, 256)
            {
            }

            public Uri Tile(int level, int x, int y)
            {
                return this.GetTile(level, x, y);
            }
        }
    }
}
