namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the visibility of a diagram item.
    /// </summary>
    public enum ItemVisibility
    {
        Visible,
        Collapsed,
        Hide,
        InvisibleButHitTestable
    }
}
