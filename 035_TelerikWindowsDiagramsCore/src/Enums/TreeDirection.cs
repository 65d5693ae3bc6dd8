namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the direction in which a tree grows.
    /// </summary>
    public enum TreeDirection
    {
        Undefined,
        None,
        Down,
        Up,
        Left,
        Right,
        Radial
    }
}
