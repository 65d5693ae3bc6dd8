using System.Collections.ObjectModel;
using System;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Represents a collection of TimelineAnnotation objects.
    /// </summary>
    public class TimelineAnnotationCollection : Collection<TimelineAnnotation>
    {
        /// <summary>
        /// The owning timeline, which is notified after every add, remove or replace.
        /// </summary>
        private RadTimeline timeline;

        internal TimelineAnnotationCollection(RadTimeline control)
        {
            this.timeline = control;
        }

        /// <summary>
        /// When true, every mutating method throws NotSupportedException before changing anything.
        /// </summary>
        internal bool IsReadOnly { get; set; }

        /// <summary>
        /// Inserts an item at the specified index.
        /// </summary>
        /// <param name="index">Specified index.</param>
        /// <param name="item">Item to insert.</param>
        protected override void InsertItem(int index, TimelineAnnotation item)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("The Annotations collection is read-only.");
            }

            // Null items are silently ignored rather than stored, so the timeline is never
            // notified about a null annotation.
            if (item == null)
            {
                return;
            }

            base.InsertItem(index, item);

            // Notified only after the item is in the collection, so the timeline sees it already
            // present.
            this.timeline.OnAnnotationAdded(item);
        }

        /// <summary>
        /// Removes item at the specified index.
        /// </summary>
        /// <param name="index">Specified index.</param>
        protected override void RemoveItem(int index)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("The Annotations collection is read-only.");
            }

            // Read before removal because the index no longer refers to this item afterwards.
            TimelineAnnotation item = this[index];
            base.RemoveItem(index);
            this.timeline.OnAnnotationRemoved(item);
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("The Annotations collection is read-only.");
            }

            // The items are copied first because base.ClearItems empties the list; the copy is the
            // only way to notify the timeline about each removed annotation.
            TimelineAnnotation[] items = new TimelineAnnotation[this.Items.Count];
            this.Items.CopyTo(items, 0);

            base.ClearItems();

            foreach (TimelineAnnotation item in items)
            {
                this.timeline.OnAnnotationRemoved(item);
            }
        }

        /// <summary>
        /// Replaces the item at the specified index with a new item.
        /// </summary>
        /// <param name="index">Specified index.</param>
        /// <param name="item">New item.</param>
        protected override void SetItem(int index, TimelineAnnotation item)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("The Annotations collection is read-only.");
            }

            // The old item is read before replacement so the timeline can be told it was removed,
            // then told about the new item, in that order.
            TimelineAnnotation oldItem = this[index];
            base.SetItem(index, item);

            this.timeline.OnAnnotationRemoved(oldItem);

            this.timeline.OnAnnotationAdded(item);
        }
    }
}
