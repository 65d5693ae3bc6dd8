/*
 * Handles how input changes the grid's selection. GridViewItemSelectionHandler applies clicks,
 * ranges and select-all straight to the grid's SelectedItems list and then asks the grid to sync
 * its rows. It keeps an anchor item that Shift-clicks extend from. SelectionDragHandler is called
 * in the order Start, ProcessMouseMove and End: once the pointer has moved past a small distance,
 * the row under it extends the selection from the pressed item through SelectRange.
 * CompositeSelectionHandler clears the current column and cell when that column is removed or the
 * columns are reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Data;

namespace Telerik.Windows.Data.Selection
{
    /// <summary>
    /// The selection changes an input may make.
    /// </summary>
    [Flags]
    internal enum SelectionModificationOptions
    {
        None = 0,
        Select = 1,
        Unselect = 2,
        Toggle = 4,
        Extend = 8,
        /// <summary>
        /// All combines the four single-bit options, which gives 15.
        /// </summary>
        All = Select | Unselect | Toggle | Extend
    }
}

namespace Telerik.Windows.Controls.GridView.Selection
{
    /// <summary>
    /// Selected cells added and removed.
    /// </summary>
    internal class NotifyCellInfoCollectionChangedEventArgs : EventArgs
    {
        public NotifyCellInfoCollectionChangedEventArgs(IList addedItems, IList removedItems)
        {
            this.AddedItems = addedItems;
            this.RemovedItems = removedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    /// <summary>
    /// Item selection of the grid: keeps <see cref="GridViewDataControl.SelectedItems"/> by the selection mode.
    /// </summary>
    internal class GridViewItemSelectionHandler
    {
        private readonly DataItemCollection items;
        private readonly GridViewDataControl owner;
        /// <summary>
        /// The last item clicked or toggled; it is the start of a Shift range and is not moved by
        /// the range itself, so repeated Shift-clicks extend from the same item.
        /// </summary>
        private object anchor;

        public GridViewItemSelectionHandler(DataItemCollection items, GridViewDataControl owner, bool isCellSelection)
        {
            this.items = items;
            this.owner = owner;
        }

        public SelectionMode SelectionMode { get; set; }

        private IList Selected
        {
            get { return this.owner.SelectedItems; }
        }

        /// <summary>
        /// A click: Single replaces the selection; Multiple toggles the item; Extended replaces it, Ctrl toggles, Shift extends from the anchor.
        /// </summary>
        public void HandleItemClick(object item, bool ctrl, bool shift)
        {
            // A null item, or a grid that does not allow the user to select, leaves the selection
            // unchanged.
            if (item == null || !this.owner.CanUserSelect)
            {
                return;
            }

            // Multiple toggles whatever the modifiers are. Extended toggles only with Ctrl and
            // without Shift, so Ctrl+Shift takes the range branch when an anchor exists.
            if (this.SelectionMode == SelectionMode.Multiple || (this.SelectionMode == SelectionMode.Extended && ctrl && !shift))
            {
                if (this.Selected.Contains(item))
                {
                    this.Selected.Remove(item);
                }
                else
                {
                    this.Selected.Add(item);
                }

                this.anchor = item;
            }
            else if (this.SelectionMode == SelectionMode.Extended && shift && this.anchor != null)
            {
                this.SelectRange(this.anchor, item);
            }
            else
            {
                this.Selected.Clear();
                this.Selected.Add(item);
                this.anchor = item;
            }

            this.owner.SyncSelectedRows();
        }

        /// <summary>
        /// Selects the items from the anchor to the item, in item order.
        /// </summary>
        public void SelectRange(object from, object to)
        {
            // Single mode ignores range requests.
            if (this.SelectionMode == SelectionMode.Single)
            {
                return;
            }

            // Positions come from the full item order; IndexOf uses equality and finds the first
            // match. If either end is missing, the selection is left as it is.
            var all = this.items.Cast<object>().ToList();
            int start = all.IndexOf(from);
            int end = all.IndexOf(to);
            if (start < 0 || end < 0)
            {
                return;
            }

            // The range replaces the whole selection, so items chosen with Ctrl outside it are
            // dropped. For example, an anchor at 5 and a target at 2 select items 2 through 5.
            this.Selected.Clear();
            for (int i = Math.Min(start, end); i <= Math.Max(start, end); i++)
            {
                this.Selected.Add(all[i]);
            }

            this.owner.SyncSelectedRows();
        }

        public void SelectAll()
        {
            // Single mode ignores select-all.
            if (this.SelectionMode == SelectionMode.Single)
            {
                return;
            }

            this.Selected.Clear();
            foreach (object item in this.items)
            {
                this.Selected.Add(item);
            }

            this.owner.SyncSelectedRows();
        }
    }

    /// <summary>
    /// The grid's selection front: item selection plus the column bookkeeping of the current cell.
    /// </summary>
    internal class CompositeSelectionHandler
    {
        private readonly GridViewDataControl owner;

        public CompositeSelectionHandler(GridViewDataControl owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A removed column cannot stay current.
        /// </summary>
        public void HandleColumnsChanged(ColumnCollectionChangedAction action, int oldDisplayIndex, GridViewColumn oldColumn, int newDisplayIndex)
        {
            // A Reset, or a Remove without a known old column, clears the current column and cell
            // as well; other actions keep them.
            if ((action == ColumnCollectionChangedAction.Remove || action == ColumnCollectionChangedAction.Reset) &&
                (oldColumn == null || this.owner.CurrentColumn == oldColumn))
            {
                this.owner.CurrentColumn = null;
                this.owner.CurrentCell = null;
            }
        }
    }

    /// <summary>
    /// Drag selection: pressing on a row starts it, moving over other rows extends the selection to them.
    /// </summary>
    internal class SelectionDragHandler
    {
        /// <summary>
        /// The distance the pointer must move from the press before a drag begins.
        /// </summary>
        private const double MinimumDragDistance = 4;
        private readonly GridViewDataControl owner;
        private Point? start;
        private object startItem;

        public SelectionDragHandler(GridViewDataControl owner)
        {
            this.owner = owner;
        }

        public bool IsDragging { get; private set; }

        public void Start(Point position, object item)
        {
            this.start = position;
            this.startItem = item;
            this.IsDragging = false;
        }

        public void ProcessMouseMove(Point position)
        {
            // Moves are ignored before Start, when there is no item selection, or in Single mode.
            if (!this.start.HasValue || this.owner.ItemSelection == null || this.owner.SelectionMode == SelectionMode.Single)
            {
                return;
            }

            // The threshold is checked only until dragging begins. For example, a press at (10,10)
            // and a move to (12,12) is about 2.8 away, so it is ignored; a move to (13,14) is 5
            // away and starts the drag.
            if (!this.IsDragging && (position - this.start.Value).Length < MinimumDragDistance)
            {
                return;
            }

            this.IsDragging = true;
            // The position is hit-tested in the grid's coordinates, and the search walks up to the
            // enclosing row.
            var element = this.owner.InputHitTest(position) as DependencyObject;
            var row = element != null ? (element as GridViewRow ?? element.ParentOfType<GridViewRow>()) : null;
            if (row != null && row.Item != null)
            {
                // If the pressed item is not among the grid's items, SelectRange changes nothing.
                this.owner.ItemSelection.SelectRange(this.startItem, row.Item);
            }
        }

        public void End()
        {
            this.start = null;
            this.startItem = null;
            this.IsDragging = false;
        }
    }
}
