using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Adds an additional item (visual only) to an IEnumerable.
    /// </summary>
    public class AddItemAdapterCollection : Freezable, IEnumerable, INotifyCollectionChanged, IDisposable
    {
        /// <summary>
        /// Identifies the <see cref="Source"/>.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source"
           , typeof(IEnumerable), typeof(AddItemAdapterCollection), new PropertyMetadata(new PropertyChangedCallback(OnSourceChanged)));

        /// <summary>
        /// Identifies the <see cref="AdditionalItem"/>.
        /// </summary>
        public static readonly DependencyProperty AdditionalItemProperty = DependencyProperty.Register("AdditionalItem"
           , typeof(object), typeof(AddItemAdapterCollection), new PropertyMetadata(new PropertyChangedCallback(OnAdditionalItemChanged)));

        /// <summary>
        /// Identifies the <see cref="AdditionalItemPosition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdditionalItemPositionProperty = DependencyProperty.Register("AdditionalItemPosition"
           , typeof(AdditionalItemPosition), typeof(AddItemAdapterCollection), new PropertyMetadata(AdditionalItemPosition.First));

        /// <summary>
        /// Single backing delegate behind the explicit add/remove accessors; OnCollectionChanged
        /// raises it only when at least one handler is attached.
        /// </summary>
        private NotifyCollectionChangedEventHandler collectionChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddItemAdapterCollection"/> class.
        /// </summary>
        public AddItemAdapterCollection()
            : base()
        {

        }
        /// <summary>
        /// Finalizes an instance of the <see cref="AddItemAdapterCollection"/> class.
        /// </summary>
        ~AddItemAdapterCollection()
        {
            // The finalizer passes false, so it never touches the Source subscription; only an
            // explicit Dispose detaches from the source's CollectionChanged.
            this.Dispose(false);
        }

        /// <summary>
        /// Occurs when a change happens that affects the collection.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                this.collectionChanged += value;
            }
            remove
            {
                this.collectionChanged -= value;
            }
        }

        /// <summary>
        /// Gets or sets the source collection of items that will be enriched with an additional item.
        /// </summary>
        public IEnumerable Source
        {
            get
            {
                return (IEnumerable)this.GetValue(SourceProperty);
            }
            set
            {
                this.SetValue(SourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the position of the additional item in the source collection.
        /// </summary>
        public AdditionalItemPosition AdditionalItemPosition
        {
            get
            {
                return (AdditionalItemPosition)this.GetValue(AdditionalItemPositionProperty);
            }
            set
            {
                this.SetValue(AdditionalItemPositionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the additional item that will be added to the collection.
        /// </summary>
        public object AdditionalItem
        {
            get
            {
                return this.GetValue(AdditionalItemProperty);
            }
            set
            {
                this.SetValue(AdditionalItemProperty, value);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // A null AdditionalItem is never yielded, so the adapter then enumerates exactly like
            // Source, and a null Source yields only the extra item or nothing.
            if (this.AdditionalItemPosition == AdditionalItemPosition.First && this.AdditionalItem != null)
            {
                yield return this.AdditionalItem;
            }

            if (this.Source != null)
            {
                foreach (var item in this.Source)
                {
                    yield return item;
                }
            }

            if (this.AdditionalItemPosition == AdditionalItemPosition.Last && this.AdditionalItem != null)
            {
                yield return this.AdditionalItem;
            }
        }

        /// <summary>
        /// Releases all unmanaged and optionally managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The source handler is already detached here, so the finalizer would have nothing
            // left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all unmanaged and optionally managed resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                INotifyCollectionChanged source = this.Source as INotifyCollectionChanged;
                
                if (source != null) 
                {
                    source.CollectionChanged -= OnSourceCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Raises the CollectionChanged event.
        /// </summary>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.collectionChanged != null)
            {
                this.collectionChanged(this, e);
            }
        }

        /// <summary>
        /// Invoked when a new <see cref="Freezable"/> instance is clonned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new AddItemAdapterCollection();
        }

        /// <summary>
        /// Unsubscribes from the old source before subscribing to the new one, so each source holds
        /// at most one handler from this adapter.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddItemAdapterCollection add = (AddItemAdapterCollection)d;
            INotifyCollectionChanged oldCollection = e.OldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= add.OnSourceCollectionChanged;
            }
            // Reports each old item as a separate Remove, all at one fixed index, since every
            // removal shifts the rest down.
            add.NotifyItemsChanged(e.OldValue as IEnumerable, NotifyCollectionChangedAction.Remove);

            INotifyCollectionChanged newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += add.OnSourceCollectionChanged;
            }
           
            // Adds are reported one by one at increasing indexes, starting at 1 when the extra
            // item is shown first, so with First and three new items the indexes are 1, 2, 3.
            add.NotifyItemsChanged(e.NewValue as IEnumerable, NotifyCollectionChangedAction.Add);
        }

        private static void OnAdditionalItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddItemAdapterCollection add = ((AddItemAdapterCollection)d);

            //enumerate to get the real count
            int itemsCount = (from object item in add
                              select item).Count();

            // With Last and a source of 4 items plus a new extra item, the count is 5 and the
            // index is 4.
            int index = add.AdditionalItemPosition == AdditionalItemPosition.First ? 0 : itemsCount - add.GetAdditionalItemsCount();

            // When both old and new values are null, no notice is raised.
            if (e.NewValue == null && e.OldValue != null)
            {
                add.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new object[] { e.OldValue }, index));
            }
            else if (e.NewValue != null && e.OldValue != null)
            {
                add.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new object[] { e.NewValue }, new object[] { e.OldValue }, index));
            }
            else if (e.NewValue != null && e.OldValue == null)
            {
                add.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewValue, index));
            }
        }

        private int GetAdditionalItemsCount()
        {
            if (this.AdditionalItem == null)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Handles the SourceCollectionChanged event of the Source collection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Source indexes are shifted by one only while the extra item is shown first, so
            // source index 2 becomes 3.
            int index = 0;
            if (this.AdditionalItemPosition == AdditionalItemPosition.First)
            {
                index += this.GetAdditionalItemsCount();
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                index += e.NewStartingIndex;
                // Only the first item of each change is forwarded, so multi-item source changes
                // are reported as a single item.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(e.Action, e.NewItems[0], index));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                index += e.OldStartingIndex;
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(e.Action, e.OldItems[0], index));
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset carries no items or index and is passed through unchanged.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(e.Action));
            }
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(e.Action, e.NewItems[0], index + e.NewStartingIndex, index + e.OldStartingIndex));
            }
            else
            {
                // Replace is forwarded with the first new and first old item at the new starting
                // index.
                index += e.NewStartingIndex;
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(e.Action, e.NewItems[0], e.OldItems[0], index));
            }
        }

        private void NotifyItemsChanged(IEnumerable items, NotifyCollectionChangedAction action)
        {
            // Source indexes are shifted by one only while the extra item is shown first.
            int index = this.AdditionalItemPosition == AdditionalItemPosition.First ? this.GetAdditionalItemsCount() : 0;

            if (items != null)
            {
                foreach (object item in items)
                {
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));

                    if (action == NotifyCollectionChangedAction.Add)
                    {
                        index++;
                    }
                }
            }
        }
    }
}
