namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The size of a <see cref="Tile"/>: one, two or four cells.
    /// </summary>
    public enum TileType
    {
        Single,
        Double,
        Quadruple
    }

    /// <summary>
    /// Where the tiles of a <see cref="RadTileList"/> may be dragged to.
    /// </summary>
    public enum TileReorderMode
    {
        None,
        InGroup,
        BetweenGroups
    }

    /// <summary>
    /// How a legend shows the item under the mouse.
    /// </summary>
    public enum LegendHoverMode
    {
        None,
        HighlightItem,
        FadeOtherItems
    }
}

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>
    /// The mouse button or key state of a selecting click.
    /// </summary>
    public enum SelectionMouseState
    {
        None,
        Left,
        Right
    }
}

namespace Telerik.Windows.Input.Touch
{
    /// <summary>
    /// The visual states of a <see cref="TouchSelector"/>.
    /// </summary>
    internal enum TouchSelectorState
    {
        Hidden,
        Normal,
        Center
    }
}
