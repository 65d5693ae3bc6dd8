using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// Gives the group key of an item; a <see cref="DataItemCollection"/> groups by its descriptors in order.
    /// </summary>
    public interface IGroupDescriptor
    {
        object GetGroupKey(object item);
    }

    /// <summary>
    /// Gives the sort key and direction of an item; a <see cref="DataItemCollection"/> sorts by its descriptors in order.
    /// </summary>
    public interface ISortDescriptor
    {
        ListSortDirection SortDirection { get; }

        object GetSortKey(object item);
    }

    /// <summary>
    /// The group descriptors of a <see cref="DataItemCollection"/>.
    /// </summary>
    public class GroupDescriptorCollection : RadObservableCollection<IGroupDescriptor>
    {
    }

    /// <summary>
    /// The sort descriptors of a <see cref="DataItemCollection"/>.
    /// </summary>
    public class SortDescriptorCollection : RadObservableCollection<ISortDescriptor>
    {
    }

    /// <summary>
    /// Groups by the value of a property path (<see cref="Member"/>) of the items.
    /// </summary>
    public class GroupDescriptor : IGroupDescriptor
    {
        private readonly Collection<AggregateFunction> aggregateFunctions = new Collection<AggregateFunction>();

        public string Member { get; set; }

        /// <summary>
        /// Gets the functions computed over each group's items.
        /// </summary>
        public Collection<AggregateFunction> AggregateFunctions
        {
            get { return this.aggregateFunctions; }
        }

        public object GetGroupKey(object item)
        {
            return new Telerik.Windows.Controls.Primitives.ValueRetriever(this.Member).GetValue(item);
        }
    }

    /// <summary>
    /// A function computed over the items of a group.
    /// </summary>
    public abstract class AggregateFunction
    {
        public string FunctionName { get; set; }

        public abstract object Calculate(IEnumerable items);
    }

    /// <summary>
    /// An aggregate over the values of <see cref="SourceField"/> of the items.
    /// </summary>
    public abstract class EnumerableSelectorAggregateFunction : AggregateFunction
    {
        public string SourceField { get; set; }

        protected IEnumerable<object> SelectValues(IEnumerable items)
        {
            var retriever = new Telerik.Windows.Controls.Primitives.ValueRetriever(this.SourceField);
            return items.Cast<object>().Select(retriever.GetValue);
        }
    }

    /// <summary>
    /// The sum of <see cref="EnumerableSelectorAggregateFunction.SourceField"/> over the items (nulls skipped).
    /// </summary>
    public class SumFunction : EnumerableSelectorAggregateFunction
    {
        public SumFunction()
        {
            this.FunctionName = "Sum";
        }

        public override object Calculate(IEnumerable items)
        {
            return this.SelectValues(items).Where(v => v != null).Sum(v => Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// A group of items with the same key; groups of an outer descriptor hold subgroups.
    /// </summary>
    public interface IGroup
    {
        object Key { get; }

        /// <summary>
        /// Gets the items of a leaf group, or the subgroups of an outer group.
        /// </summary>
        ReadOnlyCollection<object> Items { get; }

        bool HasSubgroups { get; }

        ReadOnlyCollection<IGroup> Subgroups { get; }

        IGroup ParentGroup { get; }

        /// <summary>
        /// Gets the depth: 1 for a top-level group.
        /// </summary>
        int Level { get; }

        /// <summary>
        /// Gets the number of items in the group and its subgroups.
        /// </summary>
        int ItemCount { get; }
    }

    /// <summary>
    /// Group helpers.
    /// </summary>
    public static class GroupExtensions
    {
        /// <summary>
        /// Gets the group's parents from the top, then the group.
        /// </summary>
        public static IEnumerable<IGroup> ParentsAndSelf(this IGroup group)
        {
            var chain = new List<IGroup>();
            for (IGroup current = group; current != null; current = current.ParentGroup)
            {
                chain.Insert(0, current);
            }

            return chain;
        }

        /// <summary>
        /// Gets the elements and, after each, its descendants, depth first.
        /// </summary>
        public static IEnumerable<T> SelectRecursive<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            if (source == null)
            {
                yield break;
            }

            foreach (T element in source)
            {
                yield return element;
                foreach (T descendant in children(element).SelectRecursive(children))
                {
                    yield return descendant;
                }
            }
        }
    }

    /// <summary>
    /// A group made by a <see cref="QueryableCollectionView"/>.
    /// </summary>
    public class QueryableCollectionViewGroup : IGroup
    {
        private readonly List<object> leafItems;
        private readonly List<IGroup> subgroups = new List<IGroup>();

        internal QueryableCollectionViewGroup(object key, IGroup parent, int level, List<object> leafItems)
        {
            this.Key = key;
            this.ParentGroup = parent;
            this.Level = level;
            this.leafItems = leafItems;
        }

        public object Key { get; private set; }

        public IGroup ParentGroup { get; private set; }

        public int Level { get; private set; }

        public bool HasSubgroups
        {
            get { return this.subgroups.Count > 0; }
        }

        public ReadOnlyCollection<IGroup> Subgroups
        {
            get { return this.subgroups.AsReadOnly(); }
        }

        public ReadOnlyCollection<object> Items
        {
            get { return this.HasSubgroups ? this.subgroups.Cast<object>().ToList().AsReadOnly() : this.leafItems.AsReadOnly(); }
        }

        public int ItemCount
        {
            get { return this.leafItems.Count; }
        }

        internal List<object> LeafItems
        {
            get { return this.leafItems; }
        }

        internal List<IGroup> SubgroupList
        {
            get { return this.subgroups; }
        }

        /// <summary>
        /// Gets the rows the group takes in a flat list: its header, then (if expanded) its items or
        /// its subgroups' rows, then its footer if footers are shown. Results are kept in <paramref name="cache"/>.
        /// </summary>
        public int GetRowCount(Func<IGroup, bool> isGroupExpanded, bool showGroupFooters, IDictionary<IGroup, int> cache)
        {
            int count;
            if (cache != null && cache.TryGetValue(this, out count))
            {
                return count;
            }

            count = 1;
            if (isGroupExpanded == null || isGroupExpanded(this))
            {
                count += this.HasSubgroups
                    ? this.subgroups.OfType<QueryableCollectionViewGroup>().Sum(g => g.GetRowCount(isGroupExpanded, showGroupFooters, cache))
                    : this.leafItems.Count;
            }

            if (showGroupFooters)
            {
                count++;
            }

            if (cache != null)
            {
                cache[this] = count;
            }

            return count;
        }

        /// <summary>
        /// Groups are equal when their keys, levels and parents are: a refresh builds new groups that stand for the same ones.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as QueryableCollectionViewGroup;
            return other != null && other.Level == this.Level && object.Equals(other.Key, this.Key) && object.Equals(other.ParentGroup, this.ParentGroup);
        }

        public override int GetHashCode()
        {
            return ((this.Key == null ? 0 : this.Key.GetHashCode()) * 31 + this.Level) ^ (this.ParentGroup == null ? 0 : this.ParentGroup.GetHashCode());
        }

        public override string ToString()
        {
            return Convert.ToString(this.Key);
        }
    }

    /// <summary>
    /// The sorted and grouped view of a source collection (LINQ to objects, synchronous).
    /// </summary>
    public class QueryableCollectionView : IEnumerable, System.Collections.Specialized.INotifyCollectionChanged
    {
        private readonly GroupDescriptorCollection groupDescriptors;
        private readonly SortDescriptorCollection sortDescriptors;
        private List<object> items = new List<object>();
        private List<IGroup> groups = new List<IGroup>();

        public QueryableCollectionView(IEnumerable sourceCollection)
            : this(sourceCollection, new GroupDescriptorCollection(), new SortDescriptorCollection())
        {
        }

        internal QueryableCollectionView(IEnumerable sourceCollection, GroupDescriptorCollection groupDescriptors, SortDescriptorCollection sortDescriptors)
        {
            this.SourceCollection = sourceCollection;
            this.groupDescriptors = groupDescriptors;
            this.sortDescriptors = sortDescriptors;
            var notifying = sourceCollection as System.Collections.Specialized.INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged += this.OnSourceCollectionChanged;
            }

            this.Refresh(null);
        }

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerable SourceCollection { get; private set; }

        /// <summary>
        /// Gets whether the view loads its data in the background (never: it is synchronous).
        /// </summary>
        public bool IsAsynchronous
        {
            get { return false; }
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public GroupDescriptorCollection GroupDescriptors
        {
            get { return this.groupDescriptors; }
        }

        public SortDescriptorCollection SortDescriptors
        {
            get { return this.sortDescriptors; }
        }

        public ReadOnlyCollection<IGroup> Groups
        {
            get { return this.groups.AsReadOnly(); }
        }

        internal List<object> Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// Gets the root group (Level 0, no key): all items, with the top groups as its subgroups.
        /// </summary>
        public QueryableCollectionViewGroup RootQCVGGroup { get; private set; }

        public IEnumerator GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>
        /// Stops following the source (the view is replaced).
        /// </summary>
        internal void Detach()
        {
            var notifying = this.SourceCollection as System.Collections.Specialized.INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged -= this.OnSourceCollectionChanged;
            }
        }

        /// <summary>
        /// Sorts and groups the source again, and reports the change: the source's own change when
        /// the view neither sorts nor groups, else a Reset.
        /// </summary>
        public void Refresh()
        {
            this.Refresh(null);
        }

        internal void Refresh(System.Collections.Specialized.NotifyCollectionChangedEventArgs sourceChange)
        {
            IEnumerable<object> query = this.SourceCollection == null ? Enumerable.Empty<object>() : this.SourceCollection.Cast<object>();
            IOrderedEnumerable<object> sorted = null;
            foreach (ISortDescriptor descriptor in this.sortDescriptors)
            {
                ISortDescriptor current = descriptor;
                Func<object, object> key = current.GetSortKey;
                bool descending = current.SortDirection == ListSortDirection.Descending;
                sorted = sorted == null
                    ? (descending ? query.OrderByDescending(key, KeyComparer.Instance) : query.OrderBy(key, KeyComparer.Instance))
                    : (descending ? sorted.ThenByDescending(key, KeyComparer.Instance) : sorted.ThenBy(key, KeyComparer.Instance));
            }

            this.items = (sorted ?? query).ToList();
            this.groups = this.groupDescriptors.Count == 0
                ? new List<IGroup>()
                : BuildGroups(this.items, this.groupDescriptors.ToList(), 0, null);
            this.RootQCVGGroup = new QueryableCollectionViewGroup(null, null, 0, this.items);
            this.RootQCVGGroup.SubgroupList.AddRange(this.groups);

            var handler = this.CollectionChanged;
            if (handler != null)
            {
                bool plain = sourceChange != null && this.sortDescriptors.Count == 0 && this.groupDescriptors.Count == 0;
                handler(this, plain ? sourceChange : new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        private void OnSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.Refresh(e);
        }

        /// <summary>
        /// One group per distinct key of the descriptor at <paramref name="level"/>, in key order;
        /// items keep their order inside a group.
        /// </summary>
        private static List<IGroup> BuildGroups(List<object> items, List<IGroupDescriptor> descriptors, int level, IGroup parent)
        {
            IGroupDescriptor descriptor = descriptors[level];
            var result = new List<IGroup>();
            foreach (var grouping in items.GroupBy(descriptor.GetGroupKey).OrderBy(g => g.Key, KeyComparer.Instance))
            {
                var group = new QueryableCollectionViewGroup(grouping.Key, parent, level + 1, grouping.ToList());
                if (level + 1 < descriptors.Count)
                {
                    group.SubgroupList.AddRange(BuildGroups(group.LeafItems, descriptors, level + 1, group));
                }

                result.Add(group);
            }

            return result;
        }

        /// <summary>
        /// Orders keys: nulls first, then by IComparable when both keys have the same type, else by text.
        /// </summary>
        private sealed class KeyComparer : IComparer<object>
        {
            public static readonly KeyComparer Instance = new KeyComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }

                var comparable = x as IComparable;
                if (comparable != null && x.GetType() == y.GetType())
                {
                    return comparable.CompareTo(y);
                }

                return string.CompareOrdinal(x.ToString(), y.ToString());
            }
        }
    }

    /// <summary>
    /// A view whose items are loaded on demand, read by enumeration.
    /// </summary>
    public class VirtualQueryableCollectionView : QueryableCollectionView
    {
        public VirtualQueryableCollectionView(IEnumerable sourceCollection)
            : base(sourceCollection)
        {
        }
    }
}
