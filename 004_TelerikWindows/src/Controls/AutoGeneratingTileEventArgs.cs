namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents the args that are passed to the AutoGeneratingTile event.
    /// </summary>
    public class AutoGeneratingTileEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutoGeneratingTileEventArgs"/> class.
        /// </summary>
        /// <param name="tile">The tile.</param>
        public AutoGeneratingTileEventArgs(Tile tile)
        {
            // Handlers may replace Tile or set Cancel before the tile is used.
            this.Tile = tile;
        }

        /// <summary>
        /// Gets or sets the Tile for the data item in RadTileView.Items.
        /// </summary>
        /// <value>The tile.</value>
        public Tile Tile { get; set; }
    }
}
