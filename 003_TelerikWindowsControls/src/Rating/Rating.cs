namespace Telerik.Windows.Controls.Rating
{
    /// <summary>
    /// Specifies the expand direction.
    /// </summary>
    public enum ExpandDirection
    {
        /// <summary>
        /// The direction the rating expands.
        /// </summary>
        Down,
        Up,
        Left,
        Right
    }

    /// <summary>
    /// Updates the visual state of a control.
    /// </summary>
    public interface IUpdateVisualState
    {
        /// <summary>
        /// useTransitions tells whether state changes are animated.
        /// </summary>
        void UpdateVisualState(bool useTransitions);
    }

    /// <summary>
    /// Specifies the precision of a rating.
    /// </summary>
    public enum RatingPrecision
    {
        /// <summary>
        /// Exact allows any value, Half snaps to halves, Item snaps to whole items.
        /// </summary>
        Exact,
        Half,
        Item
    }
}
