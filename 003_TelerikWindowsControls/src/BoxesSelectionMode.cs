/*
 * Keeps selected items as separate boxes. Adding appends to SelectedItems, raises SelectionChanged
 * for that one item and clears the typed text; removing raises it only if the item was present.
 * The first selected item is exposed as SelectedItem, and the whole text is used as the search
 * text.
 */
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Controls {
    internal class BoxesSelectionMode : SelectionModeBase {
        public BoxesSelectionMode() {
        }

        public override object SelectedItem {
            get {
                object result = SelectedItems.OfType<object>().FirstOrDefault();
                return result;
            }
        }

        public override void AddToSelection(object item) {
            if (item != null) {
                SelectedItems.Add(item);
                object[] addedItems = new object[] { item };
                object[] removedItems = new object[0];
                this.RaiseSelectionChanged(removedItems, addedItems);
            }

            // The text is cleared even when the item is null.
            if (this.TextSource != null) {
                this.TextSource.Text = string.Empty;
            }
        }

        public override bool RemoveFromSelection(object item) {
            bool removed = false;
            if (this.SelectedItems.Contains(item)) {
                removed = true;
                this.SelectedItems.Remove(item);
                object[] addedItems = new object[0];
                object[] removedItems = new object[] { item };
                this.RaiseSelectionChanged(removedItems, addedItems);
            }
            return removed;
        }

        public override string GetSearchText() {
            string searchText = this.TextSource.Text;
            return searchText;
        }
    }
}
