namespace Telerik.Windows.Controls.MaskedInput
{
    /// <summary>
    /// Specifies how spinning changes the input.
    /// </summary>
    public enum SpinMode
    {
        /// <summary>
        /// No spinning.
        /// </summary>
        None,

        /// <summary>
        /// Spinning changes the position.
        /// </summary>
        Position,

        /// <summary>
        /// Spinning changes the position and the value.
        /// </summary>
        PositionAndValue
    }
}
