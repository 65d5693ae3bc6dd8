/*
 * Keeps each LegendItem in the collection subscribed to PropertyChanged and re-raises every change
 * as ItemChanged, carrying the item and the property name. After every collection change, a
 * snapshot of the contents is stored. Reset needs this snapshot because ObservableCollection.Clear
 * raises Reset without listing the removed items, and without it those items would keep raising
 * ItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telerik.Windows.Controls.Legend
{
    /// <summary>
    /// Represents a collection of legend items that will be displayed in the RadLegend control.
    /// </summary>
    public class LegendItemCollection : ObservableCollection<LegendItem>
    {
        /// <summary>
        /// Holds the contents as they were after the last change; it is the only record of which
        /// items to unhook on Reset.
        /// </summary>
        private List<LegendItem> collectionCopy;

        /// <summary>
        /// Initializes a new instance of the <see cref="LegendItemCollection"/> class.
        /// </summary>
        public LegendItemCollection()
        {
            this.collectionCopy = new List<LegendItem>();
            // The collection subscribes to its own CollectionChanged, so items added through any
            // collection method get hooked.
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(this.LegendItemCollection_CollectionChanged);
        }

        /// <summary>
        /// Occurs when an item in the collection has changed.
        /// </summary>
        internal event EventHandler<LegendItemChangedEventArgs> ItemChanged;

        private void LegendItemCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The loop handles any number of new items, though an ObservableCollection Add
                    // carries one.
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        LegendItem newItem = (LegendItem)e.NewItems[i];
                        newItem.PropertyChanged += this.Item_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        LegendItem oldItem = (LegendItem)e.OldItems[i];
                        oldItem.PropertyChanged -= this.Item_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Only the first old and new item are handled, which matches a single-item
                    // indexer replace.
                    LegendItem replacedItem = (LegendItem)e.OldItems[0];
                    replacedItem.PropertyChanged -= this.Item_PropertyChanged;
                    LegendItem newReplaceItem = (LegendItem)e.NewItems[0];
                    newReplaceItem.PropertyChanged += this.Item_PropertyChanged;
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Every item is unhooked before the current contents are hooked again, so an
                    // item that survives a Reset ends with exactly one handler.
                    foreach (LegendItem item in this.collectionCopy)
                    {
                        item.PropertyChanged -= this.Item_PropertyChanged;
                    }
                    foreach (LegendItem item in this)
                    {
                        item.PropertyChanged += this.Item_PropertyChanged;
                    }
                    break;
                // Move keeps the same items, so subscriptions need no change.
                default:
                    break;
            }

            // The snapshot is refreshed after every action, Move included.
            this.collectionCopy = new List<LegendItem>(this);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast holds because this handler is only attached to LegendItem instances.
            LegendItem item = (LegendItem)sender;
            this.RaiseItemChanged(this.ItemChanged, item, e.PropertyName);
        }

        private void RaiseItemChanged(EventHandler<LegendItemChangedEventArgs> handler, LegendItem item, string propertyName)
        {
            if (handler != null)
            {
                // The sender is the collection; the changed item travels in the event arguments.
                handler(this, new LegendItemChangedEventArgs(item, propertyName));
            }
        }
    }
}
