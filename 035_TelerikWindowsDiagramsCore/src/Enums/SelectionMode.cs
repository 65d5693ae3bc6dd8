namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies how many items may be selected.
    /// </summary>
    public enum SelectionMode
    {
        None,
        Single,
        SimpleControl,
        Multiple,
        Extended
    }
}
