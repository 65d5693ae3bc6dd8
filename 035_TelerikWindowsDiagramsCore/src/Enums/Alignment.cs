namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies how items are aligned.
    /// </summary>
    public enum Alignment
    {
        Left,
        Top,
        Right,
        Bottom,
        Center,
        Middle
    }
}
