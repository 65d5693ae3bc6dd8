/*
 * Tracks diagram groups and keeps a derived list of the groups that have no parent. The groups
 * collection is the master list: its change handler attaches or detaches each group's selection,
 * items and parent-group handlers, forwards GroupsChanged and rebuilds rootGroups through
 * UpdateRoots. Group and Ungroup edit membership, and item or parent changes raised by a
 * registered group come back through ChangeGroup so parent links and group contents stay aligned.
 * DiagramItemsChanged prunes or clears groups when diagram items are removed, replaced or reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    public class GroupService : IGroupService
    {
        private readonly ObservableCollection<IGroup> groups = new ObservableCollection<IGroup>();
        private readonly ObservableCollection<IGroup> rootGroups = new ObservableCollection<IGroup>();
        /// <summary>
        /// Counter for default names: the first unnamed group is "Group 1", the next "Group 2"; it
        /// is never reset, even when the groups are cleared.
        /// </summary>
        private int index = 1;

        public event NotifyCollectionChangedEventHandler GroupsChanged;
        public IEnumerable<IGroup> SelectedGroups
        {
            get
            {
                return this.groups.Where(x => x.IsSelected);
            }
        }

        public IEnumerable<IGroup> Groups
        {
            get
            {
                return this.groups;
            }
        }

        public IEnumerable<IGroup> RootGroups
        {
            get
            {
                return this.rootGroups;
            }
        }
        public GroupService()
        {
            this.groups.CollectionChanged += OnGroupsCollectionChanged;
        }
        /// <summary>
        /// When a selected group contains the item at any depth, the first direct child group of
        /// the selected groups that contains it is chosen, drilling one level down; otherwise the
        /// item's topmost ancestor is chosen. With G2 inside a selected G1 and the item in G2, G2
        /// is selected and its items returned. With the item directly in a selected G1, no child
        /// group matches, so the result is empty and G1 is deselected unless addToSelection is set.
        /// </summary>
        public IEnumerable<IDiagramItem> GetItemSiblings(IDiagramItem item, bool addToSelection)
        {
            var selectedGroups = this.SelectedGroups.ToList();
            var selectedGroup = selectedGroups.Count > 0 && selectedGroups.Any(g => Contains(g, item)) ? GetSubGroup(selectedGroups, item) : GetTopMostGroup(item);

            if (!addToSelection)
            {
                selectedGroups.ForEach(g => g.IsSelected = false);
            }

            if (selectedGroup != null)
            {
                selectedGroup.IsSelected = true;
                return selectedGroup.GetItemsRecursively();
            }

            return Enumerable.Empty<IDiagramItem>();
        }

        /// <summary>
        /// A registered group with the same name is reused, so grouping twice under one name merges
        /// the items.
        /// </summary>
        public IGroup Group(string name = null, params IGroupable[] items)
        {
            var group = this.groups.FirstOrDefault(g => g.Name == name) ?? this.CreateGroup(name);
            return this.Group(group, items);
        }

        public IGroup Group(IGroup hostGroup, params IGroupable[] items)
        {
            var subgroups = items.OfType<IGroup>().ToList();
            // Each nested group is sent back through Group by its name with its own items, which
            // finds a registered group of that name or creates one, and that result is added to
            // the host alongside the plain items.
            var leafs = items.Except(subgroups).Union(subgroups.Select(g => this.Group(g.Name, g.Items.ToArray())));
            subgroups.ForEach(g => g.IsSelected = false);

            // Registering first attaches this service's handlers to the host before items are
            // added, so the additions are seen by OnItemsCollectionChanged.
            if (!this.groups.Contains(hostGroup))
            {
                this.groups.Add(hostGroup);
            }

            hostGroup.AddToGroup(leafs.ToArray());

            return hostGroup;
        }

        public void Ungroup(IGroup[] groups)
        {
            foreach (var group in groups)
            {
                this.Ungroup(group);
            }
        }

        /// <summary>
        /// The group is removed from the collection before its children move, which detaches its
        /// ItemsChanged handler so the final Clear does not reparent the children again. Child
        /// groups become selected and every child takes the removed group's parent, which is null
        /// for a root group.
        /// </summary>
        public void Ungroup(IGroup group)
        {
            if (group != null)
            {
                group.IsSelected = false;
                this.groups.Remove(group);
                group.Items.OfType<IGroup>().ForEach(g => g.IsSelected = true);
                group.Items.ToList().ForEach(i => i.ParentGroup = group.ParentGroup);
                if (group.ParentGroup != null)
                {
                    group.ParentGroup.Items.Remove(group);
                }

                group.Items.Clear();
            }
        }

        /// <summary>
        /// Remove prunes groups left without diagram items; Replace and Reset drop every group;
        /// other actions are ignored.
        /// </summary>
        public void DiagramItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    this.CleanUpGroups();
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    this.groups.Clear();
                    this.rootGroups.Clear();
                    break;
                default:
                    break;
            }
        }

        public void OnItemParentGroupChanged(object sender, PropertyEventArgs<IGroup> e)
        {
            var item = sender as IGroupable;
            if (item != null)
            {
                this.ChangeGroup(item, e.OldValue, e.NewValue, false);
            }

            this.UpdateRoots();
        }

        /// <summary>
        /// isInternalChanging is true when the old group has already changed its own items, so
        /// asking it to remove the item is skipped. An unregistered new group is registered through
        /// Group with the item added.
        /// </summary>
        public void ChangeGroup(IGroupable item, IGroup oldGroup, IGroup newGroup, bool isInternalChanging)
        {
            if (oldGroup != null && !isInternalChanging)
            {
                oldGroup.RemoveFromGroup(item);
            }

            if (newGroup != null)
            {
                if (this.groups.Contains(newGroup))
                {
                    newGroup.AddToGroup(item);
                }
                else
                {
                    this.Group(newGroup, item);
                }
            }
        }

        /// <summary>
        /// Only the direct child groups of the given groups are candidates, but each is matched
        /// against its items at any depth.
        /// </summary>
        private static IGroup GetSubGroup(IEnumerable<IGroup> groups, IGroupable item)
        {
            var selectedGroup = groups.SelectMany(g => g.Items.OfType<IGroup>()).FirstOrDefault(g => Contains(g, item));
            return selectedGroup;
        }

        private static bool Contains(IGroup group, IGroupable item)
        {
            return group.GetItemsRecursively().Contains(item);
        }

        /// <summary>
        /// Walks up ParentGroup links; an item without a parent yields itself only when it is a
        /// group, so a loose plain item gives null.
        /// </summary>
        private IGroup GetTopMostGroup(IGroupable item)
        {
            if (item != null)
            {
                return item.ParentGroup == null ? item as IGroup : GetTopMostGroup(item.ParentGroup);
            }

            return null;
        }

        private void CleanUpGroups()
        {
            // A group counts as redundant when none of its direct items is an IDiagramItem.
            var redundantGroups = this.groups.Where(g => !g.Items.OfType<IDiagramItem>().Any()).ToList();
            redundantGroups.ForEach(g =>
            {
                this.groups.Remove(g);
                this.rootGroups.Remove(g);
            });
        }

        /// <summary>
        /// Handlers are attached to added groups and detached from removed ones symmetrically, so
        /// each registered group is handled once.
        /// </summary>
        private void OnGroupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems.OfType<IGroup>())
                {
                    newItem.SelectionChanged += OnGroupSelectionChanged;
                    newItem.ItemsChanged += this.OnItemsCollectionChanged;
                    newItem.ParentGroupChanged += this.OnItemParentGroupChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems.OfType<IGroup>())
                {
                    oldItem.SelectionChanged -= OnGroupSelectionChanged;
                    oldItem.ItemsChanged -= this.OnItemsCollectionChanged;
                    oldItem.ParentGroupChanged -= this.OnItemParentGroupChanged;
                }
            }

            if (this.GroupsChanged != null)
            {
                this.GroupsChanged(this, e);
            }

            this.UpdateRoots();
        }

        /// <summary>
        /// Added items take the sender as parent, and removed items move to the sender's parent, so
        /// taking an item out of a nested group lifts it one level. The internal flag stops the
        /// sender from being asked to remove the item a second time.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var group = sender as IGroup;
            if (group != null)
            {
                if (e.NewItems != null)
                {
                    e.NewItems.OfType<IGroupable>().ForEach(x => this.ChangeGroup(x, x.ParentGroup, sender as IGroup, true));
                }

                if (e.OldItems != null)
                {
                    e.OldItems.OfType<IGroupable>().ForEach(i => this.ChangeGroup(i, i.ParentGroup, group.ParentGroup, true));
                }
            }

            this.UpdateRoots();
        }

        /// <summary>
        /// Only selection spreads down to nested items; deselecting a group leaves its children as
        /// they are.
        /// </summary>
        private void OnGroupSelectionChanged(object sender, EventArgs e)
        {
            var group = sender as IGroup;
            if (group != null && group.IsSelected)
            {
                group.SelectRecursivly(group.IsSelected);
            }
        }

        private Group CreateGroup(string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "Group " + (this.index++);
            }

            var group = new Group(name);
            return group;
        }

        /// <summary>
        /// Stale roots are removed and missing ones appended instead of clearing and refilling, so
        /// existing entries keep their order and observers see only the actual changes.
        /// </summary>
        private void UpdateRoots()
        {
            var redundantRoots = this.rootGroups.Where(g => g.ParentGroup != null || !this.groups.Contains(g)).ToList();
            redundantRoots.ForEach(g => this.rootGroups.Remove(g));

            var roots = this.groups.Where(g => g.ParentGroup == null).Where(g => !this.rootGroups.Contains(g)).ToList();
            roots.ForEach(g => this.rootGroups.Add(g));
        }
    }
}
