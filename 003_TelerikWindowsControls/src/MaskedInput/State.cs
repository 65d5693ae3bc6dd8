/*
 * Lists the internal state names of masked input. Several come as opposites, such as Empty and
 * NotEmpty.
 */
namespace Telerik.Windows.Controls.MaskedInput
{
    internal enum State
    {
        Normal,
        Disabled,
        ReadOnly,
        MouseOver,
        Focused,
        NotFocused,
        Empty,
        NotEmpty,
        Valid,
        InvalidFocused,
        InvalidUnfocused
    }
}
