namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// An element that reports whether the mouse is over it (connectors and connection edit points).
    /// </summary>
    public interface ISupportMouseOver
    {
        /// <summary>
        /// Gets a value indicating whether the mouse pointer is over the element.
        /// </summary>
        bool IsMouseOver { get; }
    }
}
