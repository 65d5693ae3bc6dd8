/*
 * Keeps a list of selected diagram items in step with each item's IsSelected flag, raising a
 * cancellable preview event before a selection change and a change event after it. SelectItem,
 * DeselectItem and ClearSelection all go through SelectItems or DeselectItems. Those set
 * IsSelected on each item, then call SyncSelectedItems to add the item to the list or remove it. A
 * shared isInternalSelection flag makes any SelectItems or DeselectItems call that arrives during
 * such an IsSelected assignment return at once. Deselecting an item also clears the selection of
 * every group in its ParentGroup chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents basic implementation of <see cref="ISelectionService"/>.
    /// Tracks the selected items
    /// </summary>
    public class SelectionService : ISelectionService<IDiagramItem>
    {
        /// <summary>
        /// Holds items in the order they were added; SelectNextItem treats the last entry as the
        /// current item.
        /// </summary>
        private readonly List<IDiagramItem> selectedItems = new List<IDiagramItem>();
        /// <summary>
        /// Set just before each IsSelected assignment in SelectItems and DeselectItems. A nested
        /// call into either method clears it and returns without acting. It is reset to false once
        /// the loops finish.
        /// </summary>
        private bool isInternalSelection;

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionService"/> class.
        /// </summary>
        public SelectionService()
        {
        }
        #endregion

        #region events

        /// <summary>
        /// Occurs when the selection is changed.
        /// </summary>
        public event EventHandler<DiagramSelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Occurs when a selection is about to change.
        /// </summary>
        public event EventHandler<DiagramSelectionChangedEventArgs> PreviewSelectionChanged;

        #endregion

        #region properties

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public IEnumerable<IDiagramItem> SelectedItems
        {
            // Returns the internal list itself rather than a copy, so enumerations see later
            // changes; the two filtered properties below are evaluated lazily over this same list.
            get { return this.selectedItems; }
        }

        /// <summary>
        /// Gets the selected shapes.
        /// </summary>
        /// <value>The selected shapes.</value>
        public IEnumerable<IShape> SelectedShapes
        {
            get { return this.SelectedItems.OfType<IShape>(); }
        }

        /// <summary>
        /// Gets the selected connections.
        /// </summary>
        /// <value>The selected connections.</value>
        public IEnumerable<IConnection> SelectedConnections
        {
            get { return this.SelectedItems.OfType<IConnection>(); }
        }

        /// <summary>
        /// Gets the number of the selected items.
        /// </summary>
        /// <value>The selected items count.</value>
        public int SelectedItemsCount
        {
            get { return this.selectedItems.Count; }
        }

        #endregion

        /// <summary>
        /// Does not check that item is the single listed entry: it only needs the item's own flag
        /// set and exactly one selected item overall.
        /// </summary>
        public bool IsSingleSelected(IDiagramItem item)
        {
            if (item == null)
            {
                return false;
            }
            return item.IsSelected && this.selectedItems.Count == 1;
        }

        /// <summary>
        /// Reconciles the list with model.IsSelected and returns true only if the list changed,
        /// which callers use to decide whether SelectionChanged is raised. Adding an item that is
        /// already listed, or removing one that is not, returns false.
        /// </summary>
        public bool SyncSelectedItems(IDiagramItem model)
        {
            if (model.IsSelected)
            {
                if (!this.selectedItems.Contains(model))
                {
                    this.selectedItems.Add(model);
                    return true;
                }
            }
            else
            {
                if (this.selectedItems.Contains(model))
                {
                    this.selectedItems.Remove(model);
                    // An item leaving the selection takes every enclosing group, up the
                    // ParentGroup chain, out of the selected state too.
                    this.GetParentGroups(model).ForEach(g => g.IsSelected = false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deselects specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual void DeselectItem(IDiagramItem item)
        {
            this.DeselectItems(new[] { item });
        }

        public virtual void DeselectItems(IEnumerable<IDiagramItem> items)
        {
            // The reentrancy guard: a call made while an IsSelected assignment below is running
            // consumes the flag and does nothing.
            if (this.isInternalSelection)
            {
                this.isInternalSelection = false;
                return;
            }
            // Copied first because ClearSelection passes selectedItems itself, and
            // SyncSelectedItems removes from that list during the loop; enumerating the list
            // directly would throw InvalidOperationException.
            List<IDiagramItem> itemsToDeselect = items.ToList();

            if (itemsToDeselect.Count == 0)
            {
                return;
            }

            // A handler that sets Handled cancels the whole operation before any item changes.
            var ev = this.RaiseOnPreviewSelectionChanged(itemsToDeselect, new List<IDiagramItem>());

            if (ev.Handled)
            {
                return;
            }

            bool shouldRaiseSelectionChanged = false;
            foreach (IDiagramItem itemToDeselect in itemsToDeselect)
            {
                this.isInternalSelection = true;
                itemToDeselect.IsSelected = false;
                if (this.SyncSelectedItems(itemToDeselect))
                {
                    shouldRaiseSelectionChanged = true;
                }
            }
            this.isInternalSelection = false;
            if (shouldRaiseSelectionChanged)
            {
                // Reports the full requested list as removed, even items that were not selected;
                // the event fires only if at least one item actually changed.
                this.RaiseOnSelectionChanged(itemsToDeselect, new List<IDiagramItem>());
            }
        } 

        /// <summary>
        /// Selects the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="addToExistingSelection">if set to <c>true</c> then the <paramref name="item"/> will be added to the selection.</param>
        public virtual void SelectItem(IDiagramItem item, bool addToExistingSelection = false)
        {
            this.SelectItems(new[] { item }, addToExistingSelection);
        }

        public virtual void SelectItems(IEnumerable<IDiagramItem> items, bool addToExistingSelection = false)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (this.isInternalSelection)
            {
                this.isInternalSelection = false;
                return;
            }

            List<IDiagramItem> itemsToSelect = items.ToList();

            if (itemsToSelect.Count == 0)
            {
                return;
            }

            // Example: with A and B selected, SelectItems({B, C}) deselects only A and reports B
            // and C as added. With addToExistingSelection set, nothing is deselected.
            var itemsToDeselect = addToExistingSelection ?
                new List<IDiagramItem>() : this.selectedItems.Except(items).ToList();

            var ev = this.RaiseOnPreviewSelectionChanged(itemsToDeselect, itemsToSelect);

            if (ev.Handled)
            {
                return;
            }

            bool shouldRaiseSelectionChanged = false;
            if (!addToExistingSelection)
            {
                foreach (IDiagramItem itemToDeselect in itemsToDeselect)
                {
                    this.isInternalSelection = true;
                    itemToDeselect.IsSelected = false;
                    if (this.SyncSelectedItems(itemToDeselect))
                    {
                        shouldRaiseSelectionChanged = true;
                    }
                }
            }

            // Null entries are skipped here but stay in the lists passed to both events.
            // SelectItem(null) without adding deselects every current item and selects nothing.
            foreach (IDiagramItem itemToSelect in itemsToSelect.Where(itemToSelect => itemToSelect != null))
            {
                this.isInternalSelection = true;
                itemToSelect.IsSelected = true;
                if (this.SyncSelectedItems(itemToSelect))
                {
                    shouldRaiseSelectionChanged = true;
                }
            }
            this.isInternalSelection = false;
            if (shouldRaiseSelectionChanged)
            {
                this.RaiseOnSelectionChanged(itemsToDeselect, itemsToSelect);
            }
        }

        /// <summary>
        /// Clears the current selection.
        /// </summary>
        public virtual void ClearSelection()
        {
            this.DeselectItems(this.selectedItems);
        }

        public Rect GetSelectionBounds(bool isGraphVirtualized = false, bool actualBounds = false)
        {
            // With more than one item selected, actualBounds is forced to true regardless of the
            // argument.
            actualBounds |= this.SelectedItemsCount > 1;
            return this.SelectedItems.GetEnclosingBounds(isGraphVirtualized, actualBounds);
        }

        public void SelectNextItem(IList<IDiagramItem> orderedItems, bool moveBackward)
        {
            if (this.SelectedItemsCount == 0)
            {
                this.SelectItem(orderedItems.FirstOrDefault());
                return;
            }
            // Last() is the most recently added selected item. If that item is not in
            // orderedItems, IndexOf gives -1: moving forward then selects index 0, and moving
            // backward wraps to the last item.
            int indexOfCurrentlySelectedItem = orderedItems.IndexOf(this.SelectedItems.Last());
            if (moveBackward)
            {
                if (indexOfCurrentlySelectedItem > 0)
                {
                    this.SelectItem(orderedItems[indexOfCurrentlySelectedItem - 1]);
                }
                else
                {
                    this.SelectItem(orderedItems.LastOrDefault());
                }
            }
            else
            {
                // Example: for [A, B, C] with C current (index 2), the test 2 < 2 fails and
                // selection wraps to A. Moving backward from A wraps to C. Each branch replaces
                // the whole selection.
                if (indexOfCurrentlySelectedItem < orderedItems.Count - 1)
                {
                    this.SelectItem(orderedItems[indexOfCurrentlySelectedItem + 1]);
                }
                else
                {
                    this.SelectItem(orderedItems.FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// Yields the direct parent group first, then recurses so each further ancestor follows,
        /// moving outward. A null item or one without a parent yields nothing.
        /// </summary>
        private IEnumerable<IGroup> GetParentGroups(IGroupable item)
        {
            if (item != null && item.ParentGroup != null)
            {
                yield return item.ParentGroup;

                foreach (var grandparent in this.GetParentGroups(item.ParentGroup))
                {
                    yield return grandparent;
                }
            }
        }

        private void RaiseOnSelectionChanged(System.Collections.IList removedItems, System.Collections.IList addedItems)
        {
            // Copying the delegate to a local avoids invoking null if the last handler
            // unsubscribes after the check.
            var ev = this.SelectionChanged;
            if (ev != null)
            {
                ev(this, new DiagramSelectionChangedEventArgs(removedItems, addedItems));
            }
        }

        /// <summary>
        /// Returns the args even with no subscribers, so callers read Handled the same way in both
        /// cases.
        /// </summary>
        private DiagramSelectionChangedEventArgs RaiseOnPreviewSelectionChanged(System.Collections.IList removedItems, System.Collections.IList addedItems)
        {
            var ev = this.PreviewSelectionChanged;
            var args = new DiagramSelectionChangedEventArgs(removedItems, addedItems);
            if (ev != null)
            {
                ev(this, args);
            }

            return args;
        }
    }
}
