namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the state of a connection end while it is manipulated.
    /// </summary>
    public enum ManipulationStatus
    {
        Move,
        Attach,
        Detach,
        Change,
        IsValid,
        IsInvalid,
        IsAttached,
        DefinesCreateNode
    }
}
