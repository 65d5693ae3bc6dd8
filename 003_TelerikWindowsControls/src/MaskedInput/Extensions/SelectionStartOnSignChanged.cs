namespace Telerik.Windows.Controls.MaskedInput.Extensions
{
    /// <summary>
    /// Specifies where the selection starts after the sign changes.
    /// </summary>
    public enum SelectionStartOnSignChanged
    { 
        /// <summary>
        /// At the beginning.
        /// </summary>
        Beginning,

        /// <summary>
        /// Unchanged.
        /// </summary>
        Unchanged
    }
}
