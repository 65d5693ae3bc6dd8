namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Defines the available measurement units for media dimensions.
    /// </summary>
    public enum MeasurementUnit
    {
        /// <summary>
        /// Sets the units to device-independent.
        /// </summary>
        Dip,
        /// <summary>
        /// Sets the units to centimeters.
        /// </summary>
        Cm,
        /// <summary>
        /// Sets the units to inches.
        /// </summary>
        Inch
    }
}
