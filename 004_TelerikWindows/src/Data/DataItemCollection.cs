using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.ComponentModel;
using System.Linq;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// The items a data control shows: its source, sorted and grouped by the descriptors through a
    /// <see cref="QueryableCollectionView"/>, with adding and editing of items.
    /// </summary>
    public class DataItemCollection : IList, IEditableCollectionView, IEditableCollectionViewAddNewItem, INotifyCollectionChanged
    {
        private readonly GroupDescriptorCollection groupDescriptors = new GroupDescriptorCollection();
        private readonly SortDescriptorCollection sortDescriptors = new SortDescriptorCollection();
        private readonly ObservableCollection<GroupDescription> groupDescriptions = new ObservableCollection<GroupDescription>();
        private IEnumerable source;

        public DataItemCollection()
        {
            this.groupDescriptors.CollectionChanged += (s, e) => this.RefreshView();
            this.sortDescriptors.CollectionChanged += (s, e) => this.RefreshView();
            this.groupDescriptions.CollectionChanged += (s, e) => this.SyncGroupDescriptions(e);
            this.NewItemPlaceholderPosition = NewItemPlaceholderPosition.None;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Gets the view over the source, or null while there is no source.
        /// </summary>
        public QueryableCollectionView CollectionView { get; private set; }

        public IEnumerable SourceCollection
        {
            get { return this.source; }
        }

        public GroupDescriptorCollection GroupDescriptors
        {
            get { return this.groupDescriptors; }
        }

        public SortDescriptorCollection SortDescriptors
        {
            get { return this.sortDescriptors; }
        }

        public bool IsGrouped
        {
            get { return this.CollectionView != null && this.groupDescriptors.Count > 0; }
        }

        /// <summary>
        /// Shows no source any more: the collection is empty.
        /// </summary>
        public void ClearItemsSource()
        {
            this.SetItemsSource(null);
        }

        /// <summary>
        /// Gets the WPF group descriptions; each groups like a descriptor, after the <see cref="GroupDescriptors"/>.
        /// </summary>
        public ObservableCollection<GroupDescription> GroupDescriptions
        {
            get { return this.groupDescriptions; }
        }

        /// <summary>
        /// Gets the top-level groups (null when not grouped).
        /// </summary>
        public ReadOnlyCollection<object> Groups
        {
            get { return this.IsGrouped ? this.CollectionView.Groups.Cast<object>().ToList().AsReadOnly() : null; }
        }

        public int Count
        {
            get { return this.View.Count; }
        }

        public object this[int index]
        {
            get { return this.View[index]; }
            set { throw new NotSupportedException(); }
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        bool IList.IsFixedSize
        {
            get { return this.IsSourceCollectionFixedSize(); }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        public NewItemPlaceholderPosition NewItemPlaceholderPosition { get; set; }

        /// <summary>
        /// Gets whether a new item can be made: the source is a growable list of a type with a parameterless constructor.
        /// </summary>
        public bool CanAddNew
        {
            get
            {
                Type type = this.ItemType;
                return this.CanAddNewItem && !this.IsEditingItem && type != null && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
            }
        }

        public bool CanAddNewItem
        {
            get { return this.SourceList != null && !this.IsSourceCollectionFixedSize() && !this.IsAddingNew; }
        }

        public bool IsAddingNew
        {
            get { return this.CurrentAddItem != null; }
        }

        public object CurrentAddItem { get; private set; }

        public bool CanRemove
        {
            get { return this.SourceList != null && !this.IsSourceCollectionFixedSize() && !this.IsAddingNew && !this.IsEditingItem; }
        }

        public bool CanCancelEdit
        {
            get { return this.CurrentEditItem is IEditableObject; }
        }

        public bool IsEditingItem
        {
            get { return this.CurrentEditItem != null; }
        }

        public object CurrentEditItem { get; private set; }

        private List<object> View
        {
            get { return this.CollectionView != null ? this.CollectionView.Items : new List<object>(); }
        }

        private IList SourceList
        {
            get { return this.source as IList; }
        }

        private Type ItemType
        {
            get
            {
                if (this.source == null)
                {
                    return null;
                }

                Type enumerable = this.source.GetType().GetInterfaces().Concat(new[] { this.source.GetType() })
                    .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                return enumerable != null ? enumerable.GetGenericArguments()[0] : null;
            }
        }

        /// <summary>
        /// Shows <paramref name="itemsSource"/> (null: nothing).
        /// </summary>
        public void SetItemsSource(IEnumerable itemsSource)
        {
            if (this.CollectionView != null)
            {
                this.CollectionView.CollectionChanged -= this.OnViewCollectionChanged;
                this.CollectionView.Detach();
            }

            this.source = itemsSource;
            this.CurrentAddItem = null;
            this.CurrentEditItem = null;
            this.CollectionView = itemsSource == null ? null : new QueryableCollectionView(itemsSource, this.groupDescriptors, this.sortDescriptors);
            if (this.CollectionView != null)
            {
                this.CollectionView.CollectionChanged += this.OnViewCollectionChanged;
            }

            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Gets whether the source cannot grow or shrink (also when it is no list at all).
        /// </summary>
        public bool IsSourceCollectionFixedSize()
        {
            IList list = this.SourceList;
            return list == null || list.IsFixedSize || list.IsReadOnly;
        }

        /// <summary>
        /// Gets the item's index inside its group, or in the list when not grouped (-1: not found).
        /// </summary>
        public int GroupIndexOf(object item)
        {
            if (!this.IsGrouped)
            {
                return this.IndexOf(item);
            }

            foreach (var group in this.CollectionView.Groups.SelectRecursive(g => g.Subgroups).OfType<QueryableCollectionViewGroup>())
            {
                if (!group.HasSubgroups)
                {
                    int index = group.LeafItems.IndexOf(item);
                    if (index >= 0)
                    {
                        return index;
                    }
                }
            }

            return -1;
        }

        public int IndexOf(object value)
        {
            return this.View.IndexOf(value);
        }

        public bool Contains(object value)
        {
            return this.View.Contains(value);
        }

        public IEnumerator GetEnumerator()
        {
            return this.View.ToList().GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)this.View).CopyTo(array, index);
        }

        /// <summary>
        /// Removes the item from the source.
        /// </summary>
        public void Remove(object item)
        {
            IList list = this.SourceList;
            if (list == null || this.IsSourceCollectionFixedSize())
            {
                throw new InvalidOperationException("The source collection cannot be changed.");
            }

            list.Remove(item);
            this.RefreshIfSilent(list);
        }

        public void RemoveAt(int index)
        {
            this.Remove(this[index]);
        }

        /// <summary>
        /// Makes an item of the source's item type, adds it to the source and starts adding it.
        /// </summary>
        public object AddNew()
        {
            if (!this.CanAddNew)
            {
                throw new InvalidOperationException("A new item cannot be added.");
            }

            return this.AddNew(Activator.CreateInstance(this.ItemType));
        }

        /// <summary>
        /// Adds the given item to the source and starts adding it.
        /// </summary>
        public object AddNew(object newItem)
        {
            if (!this.CanAddNewItem)
            {
                throw new InvalidOperationException("A new item cannot be added.");
            }

            IList list = this.SourceList;
            list.Add(newItem);
            this.CurrentAddItem = newItem;
            var editable = newItem as IEditableObject;
            if (editable != null)
            {
                editable.BeginEdit();
            }

            this.RefreshIfSilent(list);
            return newItem;
        }

        object IEditableCollectionViewAddNewItem.AddNewItem(object newItem)
        {
            return this.AddNew(newItem);
        }

        /// <summary>
        /// Ends adding: the new item stays.
        /// </summary>
        public void CommitNew()
        {
            object item = this.CurrentAddItem;
            if (item == null)
            {
                return;
            }

            this.CurrentAddItem = null;
            var editable = item as IEditableObject;
            if (editable != null)
            {
                editable.EndEdit();
            }

            this.RefreshIfArranged();
        }

        /// <summary>
        /// Ends adding: the new item is taken out again.
        /// </summary>
        public void CancelNew()
        {
            object item = this.CurrentAddItem;
            if (item == null)
            {
                return;
            }

            this.CurrentAddItem = null;
            var editable = item as IEditableObject;
            if (editable != null)
            {
                editable.CancelEdit();
            }

            IList list = this.SourceList;
            list.Remove(item);
            this.RefreshIfSilent(list);
        }

        public void EditItem(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item == this.CurrentAddItem)
            {
                return;
            }

            this.CommitEdit();
            this.CurrentEditItem = item;
            var editable = item as IEditableObject;
            if (editable != null)
            {
                editable.BeginEdit();
            }
        }

        public void CommitEdit()
        {
            object item = this.CurrentEditItem;
            if (item == null)
            {
                return;
            }

            this.CurrentEditItem = null;
            var editable = item as IEditableObject;
            if (editable != null)
            {
                editable.EndEdit();
            }

            this.RefreshIfArranged();
        }

        /// <summary>
        /// Ends the edit; an item that is not an <see cref="IEditableObject"/> cannot restore itself, so this then throws
        /// (after the edit has ended).
        /// </summary>
        public void CancelEdit()
        {
            var editable = this.CurrentEditItem as IEditableObject;
            this.CurrentEditItem = null;
            if (editable == null)
            {
                throw new InvalidOperationException("The item being edited cannot cancel its edit.");
            }

            editable.CancelEdit();
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Clear()
        {
            throw new NotSupportedException();
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = this.CollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RefreshView()
        {
            if (this.CollectionView != null)
            {
                this.CollectionView.Refresh();
            }
        }

        private void RefreshIfArranged()
        {
            // Only a sorted or grouped view can move a committed item; a plain view shows it where it is.
            if (this.sortDescriptors.Count > 0 || this.groupDescriptors.Count > 0)
            {
                this.RefreshView();
            }
        }

        private void RefreshIfSilent(IList list)
        {
            // A source that reports its changes has refreshed the view already.
            if (!(list is INotifyCollectionChanged))
            {
                this.RefreshView();
            }
        }

        /// <summary>
        /// Mirrors the group descriptions into <see cref="GroupDescriptors"/>, after the descriptors already there.
        /// </summary>
        private void SyncGroupDescriptions(NotifyCollectionChangedEventArgs e)
        {
            this.groupDescriptors.SuspendNotifications();
            try
            {
                foreach (var adapter in this.groupDescriptors.OfType<GroupDescriptionDescriptor>().ToList())
                {
                    this.groupDescriptors.Remove(adapter);
                }

                foreach (GroupDescription description in this.groupDescriptions)
                {
                    this.groupDescriptors.Add(new GroupDescriptionDescriptor(description));
                }
            }
            finally
            {
                this.groupDescriptors.ResumeNotifications();
            }
        }

        private void OnViewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnCollectionChanged(e);
        }
    }

    /// <summary>
    /// Groups by a WPF <see cref="GroupDescription"/>'s group name of each item.
    /// </summary>
    internal sealed class GroupDescriptionDescriptor : IGroupDescriptor
    {
        private readonly GroupDescription description;

        public GroupDescriptionDescriptor(GroupDescription description)
        {
            this.description = description;
        }

        public object GetGroupKey(object item)
        {
            return this.description.GroupNameFromItem(item, 0, CultureInfo.CurrentCulture);
        }
    }
}
