namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies how crossing connections are drawn.
    /// </summary>
    public enum BridgeType
    {
        None,
        Bow
    }
}
