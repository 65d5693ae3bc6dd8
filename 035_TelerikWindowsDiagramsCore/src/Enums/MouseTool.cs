namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the active mouse tool of a diagram.
    /// </summary>
    public enum MouseTool
    {
        PointerTool,
        PanTool,
        ConnectorTool,
        TextTool,
        PencilTool,
        PathTool
    }
}
