namespace Telerik.Windows.Controls.MaskedInput
{
    /// <summary>
    /// Represent the segment type.
    /// </summary>
    public enum DateTimeSectionType
    {
        /// <summary>
        /// Day
        /// </summary>
        Day,

        /// <summary>
        /// Month
        /// </summary>
        Month,

        /// <summary>
        /// Year
        /// </summary>
        Year,

        /// <summary>
        /// Hour
        /// </summary>
        Hour,

        /// <summary>
        /// Minute
        /// </summary>
        Minute,

        /// <summary>
        /// Second
        /// </summary>
        Second,

        /// <summary>
        /// Millisecond
        /// </summary>
        Millisecond,

        /// <summary>
        /// AMPM
        /// </summary>
        AMPM
    }
}
