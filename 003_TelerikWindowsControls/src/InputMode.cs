namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies which parts the date time picker lets the user enter.
    /// </summary>
    public enum InputMode
    {
        /// <summary>
        /// Date and time.
        /// </summary>
        DateTimePicker,
        
        /// <summary>
        /// Date only.
        /// </summary>
        DatePicker,
        
        /// <summary>
        /// Time only.
        /// </summary>
        TimePicker
    }
}
