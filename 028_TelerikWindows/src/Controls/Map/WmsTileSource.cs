namespace Telerik.Windows.Controls.Map
{
    #region Usings

    using System;
    using System.Globalization;

    #endregion

    /// <summary>
    /// Represents the basic tile source for WMS services.
    /// </summary>
    public class WmsTileSource : TiledMapSource
    {
        /// <summary>
        /// The tile URL format.
        /// </summary>
        private const string TileUrlFormat = "?Service=WMS&WMS=WorldMap&Request=GetMap&SRS=EPSG:4326&BBox={0}&Width={1}&Height={2}&Layers={3}&Format=image/png";
        /// <summary>
        /// The base URI.
        /// </summary>
        private string baseUri;
        /// <summary>
        /// The layers included in the image
        /// </summary>
        private string layers = "Countries,Borders,Coastlines";

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsTileSource"/> class.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="tileWidth">Width of the tile.</param>
        /// <param name="tileHeight">Height of the tile.</param>
        public WmsTileSource(string baseUri, int tileWidth, int tileHeight)
            : base(1, 20, tileWidth, tileHeight)
        {
            this.baseUri = baseUri;
        }

        /// <summary>
        /// Gets or sets the base URI.
        /// </summary>
        public string BaseUri
        {
            get { return this.baseUri; }
            set { this.baseUri = value; }
        }

        /// <summary>
        /// Gets or sets the Layers.
        /// </summary>
        /// <value>Comma-delimited list of layers.</value>
        public string Layers
        {
            get { return this.layers; }
            set { this.layers = value; }
        }

        /// <summary>
        /// Initializes this instance. Must at least fire the RaiseInitializeCompleted event.
        /// </summary>
        public override void Initialize()
        {
            RaiseInitializeCompleted();
        }

        /// <summary>
        /// Gets the tile.
        /// </summary>
        /// <param name="tileLevel">The tile level.</param>
        /// <param name="tilePositionX">The tile position X.</param>
        /// <param name="tilePositionY">The tile position Y.</param>
        /// <returns>The current tile</returns>
        protected override Uri GetTile(int tileLevel, int tilePositionX, int tilePositionY)
        {
            // An empty or null base address yields a null tile address rather than a relative one.
            if (!string.IsNullOrEmpty(this.BaseUri))
            {
                int zoomLevel = this.ConvertTileToZoomLevel(tileLevel);
                // Invariant culture keeps the address free of commas as decimal separators, which
                // would clash with the comma-separated BBox and Layers lists.
                string uri = this.BaseUri + string.Format(CultureInfo.InvariantCulture, TileUrlFormat, this.XYZoomToBBox(tilePositionX, tilePositionY, zoomLevel), this.TileWidth, this.TileHeight, Layers);
                return new Uri(uri);
            }

            // A null return leaves this tile without an image.
            return null;
        }

        /// <summary>
        /// Converts display coordinates to geographical ones.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="zoom">The zoom.</param>
        /// <returns>A BBox representation of the rectangle corners.</returns>
        private string XYZoomToBBox(int x, int y, int zoom)
        {
            // Width of the whole world in pixels at this zoom; at zoom 2 with 256-pixel tiles that
            // is 1024.
            double pResult = this.TileWidth * Math.Pow(2, zoom);
            // West edge longitude: tile x = 1 at zoom 2 gives 1 * 256 * 360 / 1024 - 180 = -90.
            double cWest = x * this.TileWidth * 360.0 / pResult - 180;
            // Holds tanh(2π(0.5 - y / 2^zoom)) for the tile's top edge; the variable is reused and
            // is not a longitude.
            double cEast = (Math.Exp((0.5 - (y * this.TileHeight / this.TileWidth / Math.Pow(2, zoom))) * 4 * Math.PI) - 1) / (Math.Exp((0.5 - (y * this.TileHeight / this.TileWidth / Math.Pow(2, zoom))) * 4 * Math.PI) + 1);
            // Asin of the value above gives the top-edge latitude; y = 0 gives about 85.05
            // degrees, the Mercator limit.
            double cNorth = (Math.Asin(cEast) * 180) / Math.PI;
            // Despite the name this is the east edge longitude, one tile to the right of cWest.
            double cSouth = (x + 1) * this.TileWidth * 360.0 / pResult - 180;
            // Same formula for y + 1, the tile's bottom edge. Both use integer division because
            // the product and TileWidth are ints, so a tile height smaller than its width
            // truncates.
            cEast = (Math.Exp((0.5 - ((y + 1) * this.TileHeight / this.TileWidth / Math.Pow(2, zoom))) * 4 * Math.PI) - 1) / (Math.Exp((0.5 - ((y + 1) * this.TileHeight / this.TileWidth / Math.Pow(2, zoom))) * 4 * Math.PI) + 1);

            double cSouthLatCoord = (Math.Asin(cEast) * 180) / Math.PI;
            // Order is west, south, east, north, matching BBox in EPSG:4326 with longitude first.
            string[] coordinates = new string[] { cWest.ToString(CultureInfo.InvariantCulture), cSouthLatCoord.ToString(CultureInfo.InvariantCulture), cSouth.ToString(CultureInfo.InvariantCulture), cNorth.ToString(CultureInfo.InvariantCulture) };

            return string.Join(",", coordinates);
        }
    }

}
