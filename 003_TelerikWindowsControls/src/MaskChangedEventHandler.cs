/*
 * Declares an internal delegate type for handlers that receive mask change arguments.
 */
namespace Telerik.Windows.Controls
{
    internal delegate void MaskChangedEventHandler(object sender, Telerik.Windows.Controls.MaskedInput.MaskChangedEventArgs e);
}
