namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the orientation of a layout.
    /// </summary>
    public enum Orientation
    {
        Horizontal,
        Vertical
    }
}
