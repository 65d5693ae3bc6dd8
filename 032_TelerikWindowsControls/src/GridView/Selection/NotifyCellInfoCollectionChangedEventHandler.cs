/*
 * Declares the handler signature for change notifications from a collection of cell info objects.
 */
namespace Telerik.Windows.Controls.GridView.Selection
{
    internal delegate void NotifyCellInfoCollectionChangedEventHandler(object sender, NotifyCellInfoCollectionChangedEventArgs e);
}
