namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the cap drawn at a connection end.
    /// </summary>
    public enum CapType
    {
        None,
        Arrow1,
        Arrow1Filled,
        Arrow2,
        Arrow2Filled,
        Arrow3,
        Arrow4,
        Arrow4Filled,
        Arrow5,
        Arrow5Filled,
        Arrow6,
        Arrow6Filled
    }
}
