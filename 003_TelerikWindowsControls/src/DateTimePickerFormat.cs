namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies the format of the date time picker.
    /// </summary>
    public enum DateTimePickerFormat
    {
        /// <summary>
        /// Long format.
        /// </summary>
        Long,

        /// <summary>
        /// Short format.
        /// </summary>
        Short,
    }
}
