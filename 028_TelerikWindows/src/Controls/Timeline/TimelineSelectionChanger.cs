using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// <para>Represents a specific implementation of a RadObservableCollection[T].</para>
    /// <para>When inserting or removing an item, the change will be distinct, eg. it won't replace or remove if such an item is already present (or is not present on removal).</para>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class TimelineSelectionChanger<T> : RadObservableCollection<T>
    {
        public void AddDistinct(T item)
        {
            // Null and items already present are ignored, so the collection never holds duplicates
            // through this method.
            if(item != null && !this.Contains(item))
            {
                this.Add(item);
            }
        }

        public IList<object> ReplaceDistinct(T newItem, T oldItem, int index)
        {
            IList<object> addedItems = new List<object>();

            // Nothing happens when either item is null or both are equal; the returned list holds
            // the new item only if it was not already selected.
            if (newItem != null && oldItem != null && !newItem.Equals(oldItem))
            {
                /// the item may be selected, but not on the right place
                bool isExisting = this.Contains(newItem);
                this[index] = newItem;

                if (!isExisting)
                {
                    addedItems.Add(newItem);
                }
            }

            return addedItems;
        }

        public IList<object> AddRangeDistinct(IEnumerable<T> items)
        {
            IList<object> result = new List<object>();
            foreach (T elem in items)
            {
                // Only items not yet present are added and returned, so the result lists exactly
                // the real additions.
                if (!this.Contains(elem))
                {
                    result.Add(elem);
                    this.Add(elem);
                }
            }

            return result;
        }

        public IList<object> RemoveRangeDistinct(IEnumerable<T> items)
        {
            IList<object> result = new List<object>();
            foreach (T elem in items)
            {
                // Only present items are removed and returned, so missing items are skipped
                // silently.
                if (this.Contains(elem))
                {
                    result.Add(elem);
                    this.Remove(elem);
                }
            }

            return result;
        }

        protected override void SetItem(int index, T item)
        {
            T oldItem = this[index];
            int oldIndex = -1;

            // When the new item is already elsewhere in the list, its old entry is removed after
            // the set so it appears once; notifications are held back during both steps.
            if (item != null && oldItem != null && !item.Equals(oldItem))
            {
                oldIndex = this.IndexOf(item);
                this.SuspendNotifications();

                base.SetItem(index, item);
                if (oldIndex > -1)
                {
                    this.RemoveAt(oldIndex);
                }

                this.ResumeNotifications();
            }
        }
    }
}
