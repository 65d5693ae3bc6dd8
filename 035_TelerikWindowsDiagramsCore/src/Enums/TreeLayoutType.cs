namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the kind of tree layout.
    /// </summary>
    public enum TreeLayoutType
    {
        TreeDown,
        TreeUp,
        TreeRight,
        TreeLeft,
        RadialTree,
        TipOverTree,
        MindmapHorizontal,
        MindmapVertical
    }
}
