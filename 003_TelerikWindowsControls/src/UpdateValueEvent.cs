namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies when the value is updated.
    /// </summary>
    public enum UpdateValueEvent
    {
        /// <summary>
        /// Updates on each property change or only on lost focus.
        /// </summary>
        PropertyChanged,
        LostFocus
    }
}
