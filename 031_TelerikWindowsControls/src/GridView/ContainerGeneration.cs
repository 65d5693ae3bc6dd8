using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Maps items to their containers and back.
    /// </summary>
    public interface IContainerGenerator
    {
        DependencyObject ContainerFromItem(object item);

        object ItemFromContainer(DependencyObject container);

        DependencyObject ContainerFromIndex(int index);

        int IndexFromContainer(DependencyObject container);
    }

    /// <summary>
    /// The generator's side that the grid and its layout strategy drive.
    /// </summary>
    internal interface IContainerGeneratorInternal : IContainerGenerator
    {
        void Refresh();

        void Release();

        void ChangeAlternationCount();

        bool ContainersAreGenerated { get; }
    }

    /// <summary>
    /// A row container that the generator can recycle.
    /// </summary>
    internal interface IVirtualizedContainer
    {
        FrameworkElement Container { get; }

        Type ContainerType { get; }

        bool ShouldNotRecycle { get; }

        bool ShouldPrepare { get; set; }

        void Clear(GridViewDataControl owner);
    }

    /// <summary>
    /// The control a generator makes containers for.
    /// </summary>
    internal interface IGeneratorHost
    {
        Type DefaultContainerType { get; }
    }

    /// <summary>
    /// Marks the place of the insert row among the flattened rows.
    /// </summary>
    internal sealed class NullItem
    {
        public static readonly NullItem Instance = new NullItem();

        private NullItem()
        {
        }
    }

    /// <summary>
    /// A group header or footer among the flattened rows; equal when group and kind are.
    /// </summary>
    public class GroupRowItem
    {
        public GroupRowItem(IGroup group, GroupRowType rowType)
        {
            this.Group = group;
            this.RowType = rowType;
        }

        public IGroup Group { get; private set; }

        public GroupRowType RowType { get; private set; }

        public override bool Equals(object obj)
        {
            GroupRowItem other = obj as GroupRowItem;
            return other != null && other.RowType == this.RowType && object.Equals(other.Group, this.Group);
        }

        public override int GetHashCode()
        {
            return (this.Group == null ? 0 : this.Group.GetHashCode()) ^ (int)this.RowType;
        }
    }

    /// <summary>
    /// The flattened row list over the items: plain items, or for grouped items each group's header,
    /// its rows when expanded and its footer when footers are shown.
    /// </summary>
    internal class Rows : IDisposable
    {
        private readonly DataItemCollection items;
        private readonly Func<IGroup, bool> isGroupExpanded;
        private readonly bool showGroupFooters;
        private readonly Action<NotifyGroupCollectionChangedEventArgs> refresh;
        private readonly Func<bool> isShowInsertRow;
        private readonly Dictionary<IGroup, int> groupToRowCountCache = new Dictionary<IGroup, int>();
        private List<object> flatRows;
        private Dictionary<object, int> rowToIndexCache;

        public Rows(DataItemCollection items, Func<IGroup, bool> isGroupExpanded, bool showGroupFooters, Action<NotifyGroupCollectionChangedEventArgs> refresh, Func<bool> isShowInsertRow)
        {
            this.items = items;
            this.isGroupExpanded = isGroupExpanded;
            this.showGroupFooters = showGroupFooters;
            this.refresh = refresh;
            this.isShowInsertRow = isShowInsertRow;
            ((INotifyCollectionChanged)this.items).CollectionChanged += this.OnItemsCollectionChanged;
        }

        public IDictionary<IGroup, int> GroupToRowCountCache
        {
            get { return this.groupToRowCountCache; }
        }

        /// <summary>
        /// The row at the index, or null outside the rows.
        /// </summary>
        public object this[int index]
        {
            get
            {
                var rows = this.FlatRows;
                return index >= 0 && index < rows.Count ? rows[index] : null;
            }
        }

        private List<object> FlatRows
        {
            get
            {
                if (this.flatRows == null)
                {
                    this.flatRows = new List<object>();
                    if (this.items.IsGrouped && this.items.Groups != null)
                    {
                        this.AddGroups(this.items.Groups.OfType<IGroup>());
                    }
                    else
                    {
                        this.flatRows.AddRange(this.items.Cast<object>());
                    }
                }

                return this.flatRows;
            }
        }

        private void AddGroups(IEnumerable<IGroup> groups)
        {
            foreach (IGroup group in groups)
            {
                this.flatRows.Add(new GroupRowItem(group, GroupRowType.GroupHeader));
                if (this.isGroupExpanded(group))
                {
                    if (group.HasSubgroups)
                    {
                        this.AddGroups(group.Subgroups);
                    }
                    else
                    {
                        this.flatRows.AddRange(group.Items.Cast<object>());
                    }
                }

                if (this.showGroupFooters)
                {
                    this.flatRows.Add(new GroupRowItem(group, GroupRowType.GroupFooter));
                }
            }
        }

        public int IndexOf(object item)
        {
            if (item == null)
            {
                return -1;
            }

            if (this.rowToIndexCache == null)
            {
                this.rowToIndexCache = new Dictionary<object, int>();
                var rows = this.FlatRows;
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i] != null && !this.rowToIndexCache.ContainsKey(rows[i]))
                    {
                        this.rowToIndexCache.Add(rows[i], i);
                    }
                }
            }

            int index;
            return this.rowToIndexCache.TryGetValue(item, out index) ? index : -1;
        }

        public int CalculateRowCount()
        {
            return this.FlatRows.Count;
        }

        /// <summary>
        /// The rows from start to end, both included and clamped to the rows.
        /// </summary>
        public IEnumerable<object> GetRowItemsAtRange(int start, int end)
        {
            var rows = this.FlatRows;
            for (int i = Math.Max(0, start); i <= end && i < rows.Count; i++)
            {
                yield return rows[i];
            }
        }

        public void InvalidateGroupToRowCountCache()
        {
            this.groupToRowCountCache.Clear();
            this.flatRows = null;
        }

        public void InvalidateRowToIndexCache()
        {
            this.rowToIndexCache = null;
            this.flatRows = null;
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.InvalidateGroupToRowCountCache();
            this.InvalidateRowToIndexCache();
            if (this.refresh != null)
            {
                this.refresh(new NotifyGroupCollectionChangedEventArgs(e));
            }
        }

        public void Dispose()
        {
            ((INotifyCollectionChanged)this.items).CollectionChanged -= this.OnItemsCollectionChanged;
            this.InvalidateGroupToRowCountCache();
            this.InvalidateRowToIndexCache();
        }
    }

    /// <summary>
    /// Per-item values (expand state, details visibility, height) kept while containers are recycled.
    /// </summary>
    internal class ItemAttachedStorage
    {
        private readonly Dictionary<object, Dictionary<DependencyProperty, object>> storage = new Dictionary<object, Dictionary<DependencyProperty, object>>();

        /// <summary>
        /// Stores the container's local value of the property for the item; a property with no local value is forgotten.
        /// </summary>
        public void StoreValue(DependencyObject container, DependencyProperty property, object item)
        {
            if (item == null)
            {
                return;
            }

            object value = container.ReadLocalValue(property);
            if (value == DependencyProperty.UnsetValue || value is System.Windows.Expression)
            {
                Dictionary<DependencyProperty, object> values;
                if (this.storage.TryGetValue(item, out values))
                {
                    values.Remove(property);
                }

                return;
            }

            this.SetValue(item, property, container.GetValue(property));
        }

        public void SetValue(object item, DependencyProperty property, object value)
        {
            Dictionary<DependencyProperty, object> values;
            if (!this.storage.TryGetValue(item, out values))
            {
                values = new Dictionary<DependencyProperty, object>();
                this.storage.Add(item, values);
            }

            values[property] = value;
        }

        public bool TryGetValue(object item, DependencyProperty property, out object value)
        {
            Dictionary<DependencyProperty, object> values;
            if (item != null && this.storage.TryGetValue(item, out values))
            {
                return values.TryGetValue(property, out value);
            }

            value = null;
            return false;
        }

        public void ClearItem(object item)
        {
            if (item != null)
            {
                this.storage.Remove(item);
            }
        }
    }

    /// <summary>
    /// The grid's store of measured data-cell heights per item; the flat layout keeps row heights in
    /// the panel's <see cref="IndexStorage"/> instead, so nothing is stored here.
    /// </summary>
    internal class ItemDataCellPresenterHeightStroage
    {
    }

    /// <summary>
    /// Row heights by flat row index; the panel's vertical layout.
    /// </summary>
    internal class IndexStorage
    {
        private readonly List<double> heights = new List<double>();

        public IndexStorage(int count, double height)
        {
            this.InsertRange(0, height, count);
        }

        public int Count
        {
            get { return this.heights.Count; }
        }

        public double this[int index]
        {
            get { return this.heights[index]; }
            set { this.heights[index] = value; }
        }

        /// <summary>
        /// Inserts count rows of the height after the index (the index's own row stays).
        /// </summary>
        public void InsertRange(int index, double height, int count)
        {
            if (count <= 0)
            {
                return;
            }

            int at = Math.Min(Math.Max(index + (this.heights.Count == 0 ? 0 : 1), 0), this.heights.Count);
            this.heights.InsertRange(at, Enumerable.Repeat(height, count));
        }

        /// <summary>
        /// Removes count rows after the index.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            int at = index + 1;
            count = Math.Min(count, this.heights.Count - at);
            if (count > 0 && at >= 0)
            {
                this.heights.RemoveRange(at, count);
            }
        }

        public double OffsetFromIndex(int index)
        {
            double offset = 0;
            for (int i = 0; i < index && i < this.heights.Count; i++)
            {
                offset += this.heights[i];
            }

            return offset;
        }

        public int IndexFromOffset(double offset)
        {
            double sum = 0;
            for (int i = 0; i < this.heights.Count; i++)
            {
                sum += this.heights[i];
                if (sum > offset)
                {
                    return i;
                }
            }

            return Math.Max(0, this.heights.Count - 1);
        }

        public double TotalHeight
        {
            get { return this.heights.Sum(); }
        }
    }
}
