namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies how a connection is drawn.
    /// </summary>
    public enum ConnectionType
    {
        Polyline,
        Bezier,
        Spline,
        Segmented,
        Curved = Bezier
    }
}
