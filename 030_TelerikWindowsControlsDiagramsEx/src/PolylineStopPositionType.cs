namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Picks where a polyline connection stops along its bend points when it is cut off at a
    /// distance.
    /// </summary>
    internal enum PolylineStopPositionType
    {
        /// <summary>
        /// The connection polyline will be stopped at the step of the distance.
        /// </summary>
        CompleteStep,
        /// <summary>
        /// The connection polyline will be stopped at the closest step that is fully completed.
        /// </summary>
        CompletePolyline,
        /// <summary>
        /// The connection polyline will be stopped at the closest bend point.
        /// </summary>
        CornerPoint
    }
}
