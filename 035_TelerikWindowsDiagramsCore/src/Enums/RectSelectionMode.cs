namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies when the selection rectangle selects an item.
    /// </summary>
    public enum RectSelectionMode
    {
        Intersects,
        Contains
    }
}
