namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the kind of a connection manipulation point.
    /// </summary>
    public enum ManipulationPointType
    {
        Source,
        Target,
        StartControl,
        EndControl,
        Midpoint,
        Start,
        End,
        First = Source,
        Last = Target,
        BezierStartHandle = StartControl,
        BezierEndHandle = EndControl,
        Intermediate = Midpoint
    }
}
