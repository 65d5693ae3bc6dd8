namespace Telerik.Windows.Controls.ColorEditor.Pad
{
    /// <summary>
    /// Specifies the direction of movement on a pad.
    /// </summary>
    public enum MovementDirection
    {
        /// <summary>
        /// The axes a pad thumb can move along.
        /// </summary>
        X,
        Y,
        Both
    }
}
