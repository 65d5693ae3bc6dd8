using System.ComponentModel;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class AutoGeneratingTileEventArgs : CancelEventArgs
    {
        public AutoGeneratingTileEventArgs(Tile tile)
        {
            Tile = tile;
        }

        public Tile Tile { get; set; }
    }
}
