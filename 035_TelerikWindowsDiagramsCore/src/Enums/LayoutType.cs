namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the layout algorithm applied to a diagram.
    /// </summary>
    public enum LayoutType
    {
        Sugiyama,
        Tree
    }
}
