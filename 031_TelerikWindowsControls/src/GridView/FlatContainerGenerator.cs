/*
 * Hands out row containers for a flat list of grid rows and keeps them in three pools: realized
 * containers keyed by item, released containers waiting for reuse, and recycled containers that
 * are collapsed. ReleaseRealizedContainer moves a container from the realized map into the
 * released queue for its type. RecycleAllReleasedContainers then collapses whatever is still
 * queued and moves it into the recycled pool. GetContainerForItem tries the realized, released and
 * recycled pools in that order and returns null when none fits, while CreateContainerForItem
 * builds and registers a new container. Refresh and Dispose empty all three pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Data;
namespace Telerik.Windows.Controls.GridView
{
    internal class FlatContainerGenerator : IContainerGeneratorInternal, IDisposable
    {
        private GridViewDataControl gridViewDataControl;
        /// <summary>
        /// Cleared containers grouped by container type; they stay visible and are the first choice
        /// for reuse.
        /// </summary>
        private Dictionary<Type, Queue<IVirtualizedContainer>> releasedContainers;
        /// <summary>
        /// Collapsed containers grouped by container type; they are the second choice, and their
        /// visibility is restored when taken.
        /// </summary>
        private Dictionary<Type, Queue<IVirtualizedContainer>> recycledContainers;

        internal FlatContainerGenerator(IGeneratorHost generatorHost)
        {
            // The host must actually be a GridViewDataControl, or this cast throws
            // InvalidCastException.
            this.gridViewDataControl = (GridViewDataControl)generatorHost;
            this.Rows = new Rows(this.gridViewDataControl.Items, this.gridViewDataControl.IsGroupExpanded, this.gridViewDataControl.ShowGroupFooters, this.gridViewDataControl.RefreshVirtualizingPanel, this.gridViewDataControl.IsShowInsertRow);
            // With this comparer, reference-type items are keyed by identity, so two distinct
            // items that compare equal still get separate containers.
            this.RealizedContainers = new Dictionary<object, IVirtualizedContainer>(new RowItemComparer<object>());
            this.releasedContainers = new Dictionary<Type, Queue<IVirtualizedContainer>>();
            this.recycledContainers = new Dictionary<Type, Queue<IVirtualizedContainer>>();
        }

        /// <summary>
        /// Gets the current realized rows.
        /// </summary>
        /// <value>The realized rows.</value>
        public Dictionary<object, IVirtualizedContainer> RealizedContainers { get; private set; }

        public Rows Rows { get; private set; }

        public void ReleaseAllRealizedContainers()
        {
            // The snapshot is needed because each release removes its entry from the dictionary,
            // and enumerating the live dictionary while it changes would throw.
            foreach (KeyValuePair<object, IVirtualizedContainer> pair in this.RealizedContainers.ToArray())
            {
                this.ReleaseRealizedContainer(pair.Key, pair.Value);
            }
        }

        public void ReleaseRealizedContainer(object item)
        {
            // A null key would make the dictionary lookup throw, so null items are ignored.
            if (item == null)
            {
                return;
            }

            IVirtualizedContainer row = null;
            if (this.RealizedContainers.TryGetValue(item, out row))
            {
                this.ReleaseRealizedContainer(item, row);
            }
        }

        private void ReleaseRealizedContainer(object item, IVirtualizedContainer container)
        {
            // NOTE: Do not recycle containers that are being reordered (otherwise their state might be resetted).
            if (container.ShouldNotRecycle)
            {
                // A container flagged ShouldNotRecycle keeps its item and stays in the realized
                // map; it is only pushed behind its siblings by the very low z-index.
                System.Windows.Controls.Panel.SetZIndex(container.Container, -30000);
                return;
            }

            this.RealizedContainers.Remove(item);

            container.Clear(this.gridViewDataControl);

            if (!this.releasedContainers.ContainsKey(container.ContainerType))
            {
                this.releasedContainers.Add(container.ContainerType, new Queue<IVirtualizedContainer>());
            }

            // Queueing by container type lets GetContainerForItem pick a container that matches
            // the kind of item it needs.
            this.releasedContainers[container.ContainerType].Enqueue(container);
        }

        public void RecycleAllReleasedContainers()
        {
            // Only the queues change inside this loop, not the released dictionary's keys, so
            // enumerating Keys is valid; the emptied queues are kept for later use.
            foreach (Type type in this.releasedContainers.Keys)
            {
                Queue<IVirtualizedContainer> queue = this.releasedContainers[type];
                while (queue.Count > 0)
                {
                    IVirtualizedContainer container = queue.Dequeue();
                    // Collapsing hides the unused container; GetContainerForItem clears this local
                    // value when it reuses the container.
                    container.Container.SetValue(FrameworkElement.VisibilityProperty, Visibility.Collapsed);
                    if (!this.recycledContainers.ContainsKey(container.ContainerType))
                    {
                        this.recycledContainers.Add(container.ContainerType, new Queue<IVirtualizedContainer>());
                    }

                    this.recycledContainers[container.ContainerType].Enqueue(container);
                }
            }
        }

        // NOTE: we return a Type, because it's not efficient to return a queue or to put 'this' in the dictionary and then check the RowType
        // (as it is up to two times slower to find the proper container for each item, depending on case)
        private static Type GetContainerTypeForItem(object item, Type defaultContainerType)
        {
            // A GroupRowItem whose RowType is GroupFooter maps to GridViewGroupFooterRow. Plain
            // data items, and group items of any other row type, fall through to the default; with
            // a null default this gives GridViewRow.
            GroupRowItem group = item as GroupRowItem;
            if (group != null)
            {
                switch (group.RowType)
                {
                    case GroupRowType.GroupHeader:
                        return typeof(GroupHeaderRow);
                    case GroupRowType.GroupFooter:
                        return typeof(GridViewGroupFooterRow);
                }
            }

            return defaultContainerType ?? typeof(GridViewRow);
        }

        public IVirtualizedContainer GetContainerForItem(object item)
        {
            IVirtualizedContainer row = null;
            // An item that already has a container gets the same instance back, and ShouldPrepare
            // is left untouched.
            if (this.RealizedContainers.TryGetValue(item, out row))
            {
                return row;
            }

            var generatorHost = this.gridViewDataControl as IGeneratorHost;

            Type defaultContainerType = null;
            if (null != generatorHost)
            {
                defaultContainerType = generatorHost.DefaultContainerType;
            }

           Type containerType = GetContainerTypeForItem(item, defaultContainerType);
            Queue<IVirtualizedContainer> containerQueue = null;
            // Released containers are tried first because they are still visible and need no
            // visibility change.
            if (this.releasedContainers.TryGetValue(containerType, out containerQueue) && containerQueue.Count > 0)
            {
                row = containerQueue.Dequeue();
            }
            else if (this.recycledContainers.TryGetValue(containerType, out containerQueue) && containerQueue.Count > 0)
            {
                row = containerQueue.Dequeue();
                row.Container.ClearValue(FrameworkElement.VisibilityProperty);
            }

            // When no pooled container of the needed type exists, row stays null and nothing is
            // registered.
            if (row != null)
            {
                this.RealizedContainers.Add(item, row);
                // This flags that the container must be prepared again for its new item.
                row.ShouldPrepare = true;
            }

            return row;
        }

        public IVirtualizedContainer CreateContainerForItem(object item)
        {
            IVirtualizedContainer row = null;
            GroupRowItem group = item as GroupRowItem;
            if (group != null)
            {
                switch (group.RowType)
                {
                    case GroupRowType.GroupHeader:
                        row = new GroupHeaderRow();
                        break;
                    case GroupRowType.GroupFooter:
                        {
                            GridViewGroupFooterRow groupFooterRow = new GridViewGroupFooterRow();
                            // The footer's indent follows the number of group descriptors; with
                            // two descriptors the IndentLevel is 2, and it updates as grouping
                            // changes.
                            groupFooterRow.SetBinding(GridViewRowItem.IndentLevelProperty, new Binding("GroupDescriptors.Count") { Source = this.gridViewDataControl });
                            row = groupFooterRow;
                            break;
                        }
                }
            }
            else
            {
                // Non-group items get their container from the data control.
                row = (IVirtualizedContainer)this.gridViewDataControl.GetContainerForItemInternal(item);
            }
            // Dictionary.Add throws ArgumentException if the item already has a container, so this
            // should only run after GetContainerForItem returned null.
            this.RealizedContainers.Add(item, row);
            row.ShouldPrepare = true;

            return row;
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            // Releasing and then recycling collapses every container before the pools are dropped;
            // Rows is disposed last.
            this.ReleaseAllRealizedContainers();
            this.RecycleAllReleasedContainers();

            this.RealizedContainers.Clear();
            this.releasedContainers.Clear();
            this.recycledContainers.Clear();
            this.Rows.Dispose();
        }

        #endregion

        #region IContainerGeneratorInternal Members

        void IContainerGeneratorInternal.Refresh()
        {
            // The same teardown as Dispose, except that Rows is kept: only its group-count and
            // row-index caches are invalidated.
            this.ReleaseAllRealizedContainers();
            this.RecycleAllReleasedContainers();

            this.RealizedContainers.Clear();
            this.releasedContainers.Clear();
            this.recycledContainers.Clear();
            this.Rows.InvalidateGroupToRowCountCache();
            this.Rows.InvalidateRowToIndexCache();


            // The grouping flag is recomputed from the current descriptor count, and the panel's
            // children are cleared so the discarded containers leave the visual tree.
            gridViewDataControl.SetIsGrouping(gridViewDataControl.GroupDescriptors.Count > 0);
            if (this.gridViewDataControl.VirtualizingPanel != null)
            {
                this.gridViewDataControl.VirtualizingPanel.Children.Clear();
            }
        }

        void IContainerGeneratorInternal.Release()
        {
            // Containers are only released here; they stay visible in the released queues until
            // RecycleAllReleasedContainers runs.
            this.ReleaseAllRealizedContainers();
        }

        void IContainerGeneratorInternal.ChangeAlternationCount()
        {
        }

        bool IContainerGeneratorInternal.ContainersAreGenerated
        {
            get
            {
                // This is true while at least one item has a realized container.
                return this.RealizedContainers.Count > 0;
            }
        }

        #endregion

        #region IContainerGenerator Members

        DependencyObject IContainerGenerator.ContainerFromItem(object item)
        {
            IVirtualizedContainer container = null;
            if (this.RealizedContainers.TryGetValue(item, out container))
            {
                return container as DependencyObject;
            }

            return null;
        }

        object IContainerGenerator.ItemFromContainer(DependencyObject container)
        {
            // This is a linear search over the realized map, comparing containers by reference.
            foreach (KeyValuePair<object, IVirtualizedContainer> pair in this.RealizedContainers)
            {
                if (pair.Value == container)
                {
                    return pair.Key;
                }
            }

            return null;
        }

        DependencyObject IContainerGenerator.ContainerFromIndex(int index)
        {
            // The index is turned into an item through Rows; the result is null when that row has
            // no realized container.
            object item = this.Rows[index];
            if (item != null)
            {
                return ((IContainerGenerator)this).ContainerFromItem(item);
            }

            return null;
        }

        int IContainerGenerator.IndexFromContainer(DependencyObject container)
        {
            object item = ((IContainerGenerator)this).ItemFromContainer(container);
            if (item != null)
            {
                // The method returns -1 when the container is not currently realized.
                return this.Rows.IndexOf(item);
            }

            return -1;
        }

        #endregion

        private class RowItemComparer<T> : IEqualityComparer<T>
        {
            static bool IsValueType(object value)
            {
                if (value == null)
                {
                    return false;
                }

                return value.GetType().IsValueType;
            }

            #region IEqualityComparer<T> Members

            public int GetHashCode(T value)
            {
                // Value types, GroupRowItem and NullItem hash by their own GetHashCode; every
                // other object uses its identity hash, which matches the reference comparison in
                // Equals. For example, two boxed ints equal to 5 land on the same key.
                if (IsValueType(value) || value is GroupRowItem || value is NullItem)
                {
                    return value.GetHashCode();
                }

                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(value);
            }

            public bool Equals(T left, T right)
            {
                // Only the left operand's kind decides between value equality and reference
                // equality.
                if (IsValueType(left) || left is GroupRowItem || left is NullItem)
                {
                    return Object.Equals(left, right);
                }

                return object.ReferenceEquals(left, right);
            }

            #endregion
        }
    }
}
