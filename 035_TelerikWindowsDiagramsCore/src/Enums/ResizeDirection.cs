namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the direction of a resize handle.
    /// </summary>
    public enum ResizeDirection
    {
        NorthWestSouthEast,
        NorthEastSouthWest,
        SouthEastNorthWest,
        SouthWestNorthEast
    }
}
