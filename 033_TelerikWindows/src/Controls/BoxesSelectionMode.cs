/*
 * Keeps chosen items as a growing list in SelectedItems and clears the typed text after each
 * addition. Each change raises SelectionChanged with one added or one removed item.
 */
namespace Telerik.Windows.Controls
{
    using System.Windows.Controls;
    using System.Linq;

    internal class BoxesSelectionMode : SelectionModeBase
    {
        public override event SelectionChangedEventHandler SelectionChanged;

        public override object SelectedItem
        {
            get
            {
                // The first selected item, or null when none is selected.
                var selectedItems = this.SelectedItems.OfType<object>();
                var selectedItem = selectedItems.FirstOrDefault();
                return selectedItem;
            }
        }    
       
        public override void AddToSelection(object item)
        {
            // A null item leaves the list unchanged, but the text is still cleared below.
            if (item != null)
            {
                // The item is appended as given; this method does not check whether it is already
                // in the list.
                this.SelectedItems.Add(item);

                if (this.SelectionChanged != null)
                {
                    object[] addedItems = new[] { item };
                    object[] removedItems = new object[0];
                    this.SelectionChanged(this, new SelectionChangedEventArgs(RadAutoCompleteBox.SelectionChangedEvent, removedItems, addedItems));
                }
            }

            if (this.TextSource != null)
            {
                this.TextSource.Text = string.Empty;
            }
        }
        
        public override bool RemoveFromSelection(object item)
        {
            bool wasItemRemoved = false;
            // Returns false and raises nothing when the item is not in the list.
            if (this.SelectedItems.Contains(item))
            {
                wasItemRemoved = true;

                this.SelectedItems.Remove(item);

                if (this.SelectionChanged != null)
                {
                    object[] addedItems = new object[0];
                    object[] removedItems = new[] { item };
                    this.SelectionChanged(this, new SelectionChangedEventArgs(RadAutoCompleteBox.SelectionChangedEvent, removedItems, addedItems));
                }
            }

            return wasItemRemoved;
        }

        public override string GetSearchText()
        {
            // The whole text is the query, because selected items are kept outside the text;
            // GetPreviousText stays empty for this mode.
            string searchText = this.TextSource.Text;
            return searchText;
        }
    }
}
