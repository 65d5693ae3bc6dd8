namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// The direction a nudge moves the selected items. The key bindings name the vertical ones Up and Down.
    /// </summary>
    public enum Direction
    {
        Left,
        Top,
        Right,
        Bottom,
        Up = Top,
        Down = Bottom
    }
}
