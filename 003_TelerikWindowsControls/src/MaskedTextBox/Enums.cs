/*
 * Declares two internal enums: edit states for standard masks and numeric mask format kinds.
 */
namespace Telerik.Windows.Controls.MaskedTextBox
{
    internal enum StandardMaskEditStates
    {
        Insert,
        Delete,
        None
    }

    internal enum NumericMaskFormatType
    {
        Currency,
        Standard,
        Percent,
        FixedPoint,
        Decimal
    }
}
