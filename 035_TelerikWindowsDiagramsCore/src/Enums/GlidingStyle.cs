namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the outline that connections glide along.
    /// </summary>
    public enum GlidingStyle
    {
        Rectangle,
        Ellipse,
        Diamond,
        Triangle,
        RightTriangle
    }
}
