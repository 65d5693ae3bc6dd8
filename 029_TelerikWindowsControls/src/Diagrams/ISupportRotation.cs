namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// An item that can be rotated around its center.
    /// </summary>
    public interface ISupportRotation
    {
        /// <summary>
        /// Gets or sets the rotation angle in degrees.
        /// </summary>
        double RotationAngle { get; set; }
    }
}
