namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies how the children of a tree node are placed.
    /// </summary>
    public enum ChildrenLayout
    {
        Default,
        Underneath,
        TopAlignedWithParent,
        BottomAlignedWithParent
    }
}
