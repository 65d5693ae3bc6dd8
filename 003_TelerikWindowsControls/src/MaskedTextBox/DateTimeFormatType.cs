/*
 * Holds internal day, month and year flags, each false by default.
 */
namespace Telerik.Windows.Controls.MaskedTextBox
{
    internal struct DateTimeFormatType
    {
        public bool Day;
        public bool Month;
        public bool Year;
    }
}
