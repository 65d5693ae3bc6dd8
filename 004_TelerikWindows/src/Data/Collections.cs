/*
 * Observable collections for binding. RadObservableCollection raises a cancellable
 * CollectionChanging before each insert, remove, replace or clear, and while suspended (a nested
 * count) it swallows change and property notifications, raising Count, Item[] and one Reset when
 * the last suspension ends. AddRange and RemoveItems wrap their loops in such a suspension.
 * ObservableItemCollection resubscribes to its items on every collection change and passes their
 * property changes on as ItemChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// Announces a change of a <see cref="RadObservableCollection{T}"/> before it is made; setting
    /// <see cref="Cancel"/> stops it.
    /// </summary>
    public class CollectionChangingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Index is the item's position, or -1 for a clear, whose Item is null.
        /// </summary>
        public CollectionChangingEventArgs(CollectionChangeAction action, object item, int index)
        {
            this.Action = action;
            this.Item = item;
            this.Index = index;
        }

        public CollectionChangeAction Action { get; private set; }

        public object Item { get; private set; }

        public int Index { get; private set; }
    }

    /// <summary>
    /// An observable collection whose notifications can be suspended (one Reset follows when they
    /// resume, if anything changed) and whose changes can be cancelled beforehand.
    /// </summary>
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Number of open SuspendNotifications calls; notifications flow again only when it is back
        /// at zero.
        /// </summary>
        private int suspendCount;
        private bool changedWhileSuspended;

        public RadObservableCollection()
        {
        }

        public RadObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Raised before an item is added, removed or replaced, or before the collection is cleared.
        /// </summary>
        public event EventHandler<CollectionChangingEventArgs> CollectionChanging;

        public bool NotificationsSuspended
        {
            get { return this.suspendCount > 0; }
        }

        public void SuspendNotifications()
        {
            this.suspendCount++;
        }

        /// <summary>
        /// Ends one suspension; when the last ends and something changed meanwhile, raises one Reset.
        /// </summary>
        public void ResumeNotifications()
        {
            // A resume with no matching suspend is ignored, so the count never drops below zero.
            if (this.suspendCount == 0)
            {
                return;
            }

            this.suspendCount--;
            if (this.suspendCount == 0 && this.changedWhileSuspended)
            {
                this.changedWhileSuspended = false;
                // Count and Item[] are raised here because the per-change property notifications
                // were dropped. Example: Suspend, Suspend, Add, Resume leaves the count at 1 and
                // raises nothing; the second Resume raises Count, Item[] and Reset.
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Adds the items with one Reset notification.
        /// </summary>
        public virtual void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            this.SuspendNotifications();
            try
            {
                // Copied first so the collection itself can be passed in without its enumerator
                // failing as it grows. If every add is cancelled nothing changes and no Reset
                // follows.
                foreach (T item in items.ToList())
                {
                    this.Add(item);
                }
            }
            finally
            {
                // In finally, so a throwing handler still ends the suspension.
                this.ResumeNotifications();
            }
        }

        /// <summary>
        /// Removes the items with one Reset notification.
        /// </summary>
        public virtual void RemoveItems(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            this.SuspendNotifications();
            try
            {
                foreach (T item in items.ToList())
                {
                    // An absent item is skipped; a duplicate loses only its first occurrence per
                    // entry in items.
                    this.Remove(item);
                }
            }
            finally
            {
                this.ResumeNotifications();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            // A cancelled add skips base.InsertItem, so nothing changes and no CollectionChanged
            // is raised.
            if (this.RaiseChanging(CollectionChangeAction.Add, item, index))
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            if (this.RaiseChanging(CollectionChangeAction.Remove, this[index], index))
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            // A replace is announced as a Remove of the old item then an Add of the new one;
            // cancelling the Remove skips the Add announcement, and either cancel keeps the old
            // item.
            if (this.RaiseChanging(CollectionChangeAction.Remove, this[index], index) && this.RaiseChanging(CollectionChangeAction.Add, item, index))
            {
                base.SetItem(index, item);
            }
        }

        protected override void ClearItems()
        {
            // A clear is announced once as Refresh, not once per item.
            if (this.RaiseChanging(CollectionChangeAction.Refresh, null, -1))
            {
                base.ClearItems();
            }
        }

        protected virtual void OnCollectionChanging(CollectionChangingEventArgs e)
        {
            var handler = this.CollectionChanging;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The base insert, remove, set and clear all notify through here, so one flag records
            // any change made while suspended.
            if (this.NotificationsSuspended)
            {
                this.changedWhileSuspended = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!this.NotificationsSuspended)
            {
                base.OnPropertyChanged(e);
            }
        }

        private bool RaiseChanging(CollectionChangeAction action, object item, int index)
        {
            var args = new CollectionChangingEventArgs(action, item, index);
            this.OnCollectionChanging(args);
            return !args.Cancel;
        }
    }

    /// <summary>
    /// Reports a property change of an item of a collection.
    /// </summary>
    public class ItemChangedEventArgs : EventArgs
    {
        public ItemChangedEventArgs(object item, string propertyName)
        {
            this.Item = item;
            this.PropertyName = propertyName;
        }

        public object Item { get; private set; }

        public string PropertyName { get; private set; }
    }

    /// <summary>
    /// A <see cref="RadObservableCollection{T}"/> that also raises <see cref="ItemChanged"/> when
    /// one of its items reports a property change.
    /// </summary>
    public class ObservableItemCollection<T> : RadObservableCollection<T>
    {
        private readonly List<INotifyPropertyChanged> tracked = new List<INotifyPropertyChanged>();

        public ObservableItemCollection()
        {
        }

        /// <summary>
        /// Uses AddRange instead of the base list constructor, so the items pass through InsertItem
        /// and the closing Reset subscribes to them; a null collection throws.
        /// </summary>
        public ObservableItemCollection(IEnumerable<T> collection)
        {
            this.AddRange(collection);
        }

        public event EventHandler<ItemChangedEventArgs> ItemChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Runs before the base, so subscriptions follow each change even while notifications
            // are suspended.
            this.Retrack();
            base.OnCollectionChanged(e);
        }

        protected virtual void OnItemChanged(ItemChangedEventArgs e)
        {
            var handler = this.ItemChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void Retrack()
        {
            foreach (var item in this.tracked)
            {
                item.PropertyChanged -= this.OnItemPropertyChanged;
            }

            this.tracked.Clear();
            // An item held twice is subscribed twice and raises ItemChanged twice; nulls and other
            // items are skipped by OfType.
            foreach (var item in this.OfType<INotifyPropertyChanged>())
            {
                item.PropertyChanged += this.OnItemPropertyChanged;
                this.tracked.Add(item);
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnItemChanged(new ItemChangedEventArgs(sender, e.PropertyName));
        }
    }

    /// <summary>
    /// Collection helpers.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Copies the items into a read-only list.
        /// </summary>
        public static ReadOnlyCollection<object> ToReadOnlyCollection(this IEnumerable source)
        {
            // A null source gives an empty list; otherwise the items are copied, so later source
            // changes do not show.
            return new ReadOnlyCollection<object>(source == null ? new List<object>() : source.Cast<object>().ToList());
        }
    }
}
