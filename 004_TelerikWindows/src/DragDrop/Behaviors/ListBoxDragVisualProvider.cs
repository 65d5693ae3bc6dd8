namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>
    /// A class that provides the specified DragVisual.
    /// </summary>
    public class ListBoxDragVisualProvider : DefaultDragVisualProvider
    {
        internal override DragVisual GetDragVisual()
        {
            // Returns a new visual on every call; nothing is cached between drags.
            return new ListBoxDragVisual();
        }
    }
}
