namespace Telerik.Windows.Controls.MaskedInput.Sections
{
    /// <summary>
    /// Specifies how navigation moves between sections.
    /// </summary>
    public enum SectionsNavigationMode
    {
        /// <summary>
        /// No section navigation.
        /// </summary>
        None,

        /// <summary>
        /// Sections are navigated once.
        /// </summary>
        Once,

        /// <summary>
        /// Sections are navigated cyclically.
        /// </summary>
        Cycle
    }
}
