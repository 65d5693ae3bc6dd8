using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Telerik.Windows.Controls.Automation.Peers;
using Telerik.Windows.Controls.Primitives;
using Telerik.Windows.Data;
using Telerik.Windows.Input;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A base class for all controls, displaying a data collection, i.e. which can bind to an ItemsSource; 
    /// it provides support for grouping and virtualization.
    /// </summary>
    /// <QualityBand>Preview</QualityBand>
    public partial class GridViewDataControl : BaseItemsControl, IScrollingServiceCore, IScrollingInfo, IDataControl, Telerik.Windows.Data.IWeakEventListener<PropertyChangedEventArgs>, Telerik.Windows.Data.IWeakEventListener<DataErrorsChangedEventArgs>
    {
        /// <summary>
        /// Private method which starts edit for an invalid cell and focuses
        /// </summary>
        private static void FocusInvalidCellByValidationResult(GridViewRow gridViewRow, IEnumerable<GridViewCellValidationResult> validationResults, GridViewValidationMode validationMode)
        {
            // The first result whose column has this validation mode set wins. The method returns
            // after it, so only one cell ever begins edit.
            foreach (var validationResult in validationResults)
            {
                GridViewCell errorCell = gridViewRow.GetCellFromPropertyName(validationResult.PropertyName);
                if (errorCell != null && errorCell.DataColumn != null && errorCell.DataColumn.GetEffectiveValidationMode().IsGridViewValidationModeSet(validationMode))
                {
                    FocusInvalidCell(errorCell, gridViewRow);
                    return;
                }
            }

            // If no result maps to a cell, the current column is used when it is editable for this
            // item, and otherwise the first editable bound column.
            if (gridViewRow.GridViewDataControl != null && gridViewRow.GridViewDataControl.ValidatesOnDataErrors.IsGridViewValidationModeSet(validationMode))
            {
                GridViewCell errorCell = null;
                if (gridViewRow.GridViewDataControl != null && gridViewRow.GridViewDataControl.CurrentColumn != null && gridViewRow.GridViewDataControl.CurrentColumn.CanEdit(gridViewRow.DataContext))
                {
                    errorCell = gridViewRow.Cells.OfType<GridViewCell>().Where(c => c.Column == gridViewRow.GridViewDataControl.CurrentColumn).FirstOrDefault();
                }

                if (errorCell == null)
                {
                    errorCell = gridViewRow.Cells.OfType<GridViewCell>().Where(c => c.DataColumn != null && c.DataColumn.CanEdit(gridViewRow.DataContext)).FirstOrDefault();
                }

                if (errorCell != null)
                {
                    FocusInvalidCell(errorCell, gridViewRow);
                }
            }
        }

        /// <summary>
        /// Actually focus the cell which has invalid value.
        /// </summary>
        /// <param name="errorCell">The error cell.</param>
        /// <param name="gridViewRow">The grid view row.</param>
        private static void FocusInvalidCell(GridViewCell errorCell, GridViewRow gridViewRow)
        {
            if (errorCell != null && gridViewRow != null)
            {
                // BeginEdit is queued at Render priority, so it runs after the current work.
                // HasInvalidCells is therefore set before the edit starts.
                gridViewRow.Dispatcher.BeginInvoke(new Action(errorCell.BeginEdit), DispatcherPriority.Render);

                gridViewRow.HasInvalidCells = true;
            }
        }

        /// <summary>
        /// Call DataAnnotation validation for all existing columns
        /// </summary>
        /// <param name="dataItem">Object for validation</param>
        /// <returns>an enumeration of all columns with error</returns>
        internal static IEnumerable<GridViewCellValidationResult> PerformDataAnnotationValidationForItem(object dataItem)
        {
            yield break;
        }

        internal static IEnumerable<string> GetAllDataErrorsForItem(object dataItem)
        {
            var result = new List<string>();

            //get all errors
            var dataAnnotationErrors = PerformDataAnnotationValidationForItem(dataItem);
            if (dataAnnotationErrors != null)
            {
                result.AddRange(dataAnnotationErrors.Select(vr => vr.ErrorMessage));
            }

            result.AddRange(GridViewBoundColumnBase.GetDataErrorValidationErrors(dataItem, string.Empty));

            return result;
        }

        /// <summary>
        /// Sets the invalid row tool tip.
        /// </summary>
        /// <param name="gridViewRow">The grid view row.</param>
        /// <param name="validationResults">The validation results.</param>
        private static void SetInvalidRowToolTip(GridViewRow gridViewRow, IEnumerable<GridViewCellValidationResult> validationResults)
        {
            // All messages are joined with new lines. When the joined text is empty, the row
            // tooltip is cleared instead of set.
            string content = string.Join(Environment.NewLine, validationResults.Select(r => r.ErrorMessage).ToArray());
            if (!string.IsNullOrEmpty(content))
            {
                ToolTipService.SetToolTip(gridViewRow, content);
                gridViewRow.UserErrors = validationResults.Select(r => r.ErrorMessage);

                // Matching is by substring, so a property name matches any column whose data
                // member name contains it. The first such column gets the error.
                Func<GridViewBoundColumnBase, string, bool> dataMemberNameContains = (GridViewBoundColumnBase c, string pn) => c.GetDataMemberName().Contains(pn);

                foreach (var vr in validationResults)
                {
                    if (!string.IsNullOrEmpty(vr.PropertyName))
                    {
                        GridViewCell cell = gridViewRow.Cells.OfType<GridViewCell>().Where(c => c.DataColumn != null).FirstOrDefault(c => dataMemberNameContains(c.DataColumn, vr.PropertyName));
                        if (cell != null)
                        {
                            cell.IsValid = false;
                            // New messages are appended to the cell's existing errors instead of
                            // replacing them.
                            var errors = cell.Errors != null ? cell.Errors.OfType<string>().ToList() : new List<string>();
                            errors.Add(vr.ErrorMessage);
                            cell.Errors = errors;
                        }
                    }
                }
            }
            else
            {
                ToolTipService.SetToolTip(gridViewRow, null);
            }
        }

        /// <summary>
        /// Raises the row validating event.
        /// </summary>
        /// <param name="gridViewRow">The grid view row.</param>
        /// <returns>
        /// Returns the RowValidatingEventArgs after call;
        /// the RowValidatingEvent.
        /// </returns>
        private GridViewRowValidatingEventArgs RaiseRowValidatingEvent(GridViewRow gridViewRow)
        {
            bool hasInvalidCellsBeforeEditEndedEvent = false;
            //validate each cell that is in edit mode first
            foreach (GridViewCell cell in gridViewRow.Cells)
            {
                // Only cells still in edit mode that have not yet passed validation are validated
                // again before the row event.
                if (cell.IsInEditMode && !cell.ValidationPassed)
                {
                    if (!PerformCellValidation(cell))
                    {
                        cell.EditorPresenter.IsContentValid = false;
                        hasInvalidCellsBeforeEditEndedEvent = true;
                    }
                    else
                        cell.EditorPresenter.IsContentValid = true;
                }
            }

            //then raise the row event
            var editOperationType = GridViewEditOperationType.Edit;
            if (this.Items.IsAddingNew)
            {
                editOperationType = GridViewEditOperationType.Insert;
            }

            // Handlers receive the snapshot of old values taken when the row edit began.
            var args = new GridViewRowValidatingEventArgs(gridViewRow, this.currentlyEditedRowOldValues, RowValidatingEvent);
            args.EditOperationType = editOperationType;

            // When a cell is already invalid, RowValidating is not raised and the row is reported
            // invalid directly.
            if (hasInvalidCellsBeforeEditEndedEvent)
            {
                args.IsValid = false;
            }
            else
            {
                gridViewRow.RaiseRowRelatedEditingEvent(args);
            }

            return args;
        }

        internal static void RaiseRowEditEndedEventAndUpdateGridState(GridViewRow gridViewRow, object newDataItem, GridViewEditAction editAction, GridViewEditOperationType editOperationType, GridViewDataControl parentGrid)
        {
            if (parentGrid == null)
            {
                return;
            }

            var rowEditEndedEvent = new GridViewRowEditEndedEventArgs(gridViewRow, newDataItem, RowEditEndedEvent, parentGrid.currentlyEditedRowOldValues);
            rowEditEndedEvent.EditAction = editAction;
            rowEditEndedEvent.EditOperationType = editOperationType;

            // The event is raised before the old values are cleared, so handlers can still read
            // them.
            parentGrid.RaiseEvent(rowEditEndedEvent);
            parentGrid.currentlyEditedRowOldValues = null;

            // Aggregates are recalculated after every commit or cancel, because values may have
            // changed or been restored.
            parentGrid.CalculateAggregates();

            gridViewRow.RowEditFinalize();

            // Only a commit under InViewMode validation re-reads the item's data errors and marks
            // the row invalid.
            if (editAction == GridViewEditAction.Commit && parentGrid.ValidatesOnDataErrors.IsGridViewValidationModeSet(GridViewValidationMode.InViewMode))
            {
                IEnumerable<string> errors = GetAllDataErrorsForItem(gridViewRow.DataContext);
                if (errors.Count() > 0)
                {
                    gridViewRow.DataErrors = errors;
                    gridViewRow.IsRowValid = false;
                }
            }

            parentGrid.SuggestCommandRequery();
        }

        /// <summary>
        /// Cancels an edit operation on the row or the cell that is currently being edited.
        /// </summary>
        public void CancelEdit()
        {
            CancelEdit(GridViewEditingUnit.Row);
        }

        /// <summary>
        /// Cancels any edit operation which happens on owner grid
        /// </summary>
        /// <param name="editingUnit">The editing unit.</param>
        internal void CancelEdit(GridViewEditingUnit editingUnit)
        {
            // The current cell is canceled first. For a row unit, the whole row is then restored
            // as well.
            this.CancelCellEdit(this.CurrentCell);

            if (editingUnit == GridViewEditingUnit.Row)
            {
                this.CancelRowEdit(this.RowInEditMode);
            }
        }

        /// <summary>
        /// Cancels any edit operation on cell
        /// </summary>
        /// <param name="cell">grid cell</param>
        internal void CancelCellEdit(GridViewCell cell)
        {
            if (cell == null)
            {
                return;
            }
            this.FocusableControls = null;

            if (cell.IsInEditMode)
            {
                cell.RaiseCellEditEndedEvent(GridViewEditAction.Cancel);

                // Only this cell's column is restored. The old-value snapshot is kept for a later
                // row cancel.
                GridViewDataControl.ReturnOldValuesToRow(new List<GridViewColumn> { cell.DataColumn }, this.currentlyEditedRowOldValues, cell.DataContext);

                cell.UpdateCellValue();
                cell.IsInEditMode = false;

                if (cell.DataColumn != null && cell.DataColumn.GetEffectiveValidationMode().IsGridViewValidationModeSet(GridViewValidationMode.InViewMode))
                {
                    // With InViewMode validation, the cell stays invalid while the item still
                    // reports data errors.
                    cell.IsValid = cell.GetDataErrors().Count() > 0 ? false : true;
                }
                else
                {
                    cell.IsValid = true;
                }

                if (cell.IsValid)
                {
                    cell.RestoreOriginalToolTip();
                }
            }
            else
            {
                // A cell not in edit mode means the edit is at row level, so the parent row is
                // canceled instead.
                this.CancelRowEdit(cell.ParentRow as GridViewRow);
            }
        }

        /// <summary>
        /// Cancel edit in case of row validation event failure
        /// </summary>
        /// <param name="gridViewRow">Grid view row</param>
        internal void CancelRowEdit(GridViewRow gridViewRow)
        {
            // Nothing is done unless the row's grid is in edit mode.
            if (gridViewRow == null || gridViewRow.GridViewDataControl == null || !gridViewRow.GridViewDataControl.IsInEditMode)
            {
                return;
            }

            // Old values are written back before the row leaves edit mode and before the
            // collection view cancels.
            GridViewDataControl.ReturnOldValuesToRow(gridViewRow.GridViewDataControl.Columns, this.currentlyEditedRowOldValues, gridViewRow.DataContext);
            gridViewRow.SetOutOfEditMode();

            if (gridViewRow.IsValid)
            {
                ToolTipService.SetToolTip(gridViewRow, null);
            }

            GridViewDataControl.CancelEditInternal(gridViewRow, gridViewRow.GridViewDataControl.Items, gridViewRow.GridViewDataControl);
        }

        private static void CancelEditInternal(GridViewRow gridViewRow, IEditableCollectionView editableCollectionView, GridViewDataControl parentGrid)
        {
            GridViewEditOperationType editOperationType = GridViewEditOperationType.Edit;
            // An InvalidOperationException from CancelEdit is ignored, so CancelNew and the ended
            // event still run.
            if (editableCollectionView.IsEditingItem)
            {
                try
                {
                    editableCollectionView.CancelEdit();
                }
                catch (InvalidOperationException)
                {
                }
            }

            // Canceling a new item removes it from the view and reports the operation as an
            // Insert.
            if (editableCollectionView.IsAddingNew)
            {
                editableCollectionView.CancelNew();
                editOperationType = GridViewEditOperationType.Insert;
            }

            RaiseRowEditEndedEventAndUpdateGridState(gridViewRow, null, GridViewEditAction.Cancel, editOperationType, parentGrid);
        }

        /// <summary>
        /// Return old values to the DataContext item from the provided dictionary of old values
        /// which map column DataMemberBinding.Path to an object
        /// </summary>
        /// <param name="oldValues">dictionary of old values with string key which is column DataMemberBinding.Path</param>
        /// <param name="dataItem">item to which to have values returned</param>
        private static void ReturnOldValuesToRow(IList<GridViewColumn> columns, Dictionary<string, object> oldValues, object dataItem)
        {
            // A null snapshot means no old values were captured, so nothing is restored.
            if (oldValues == null)
            {
                return;
            }

            try
            {
                foreach (GridViewColumn column in columns)
                {
                    var dataColumn = column as GridViewBoundColumnBase;
                    if (dataColumn != null && dataColumn.ItemPropertyInfo != null)
                    {
                        string propertyName = dataColumn.ItemPropertyInfo.Name;
                        // Keys are matched against the column's ItemPropertyInfo name. Columns
                        // without an entry are left untouched.
                        if (oldValues.ContainsKey(propertyName))
                        {
                            // The setter is called only when the value differs, which avoids
                            // change notifications for unchanged properties.
                            if (!object.Equals(dataColumn.ItemPropertyInfo.GetValue(dataItem), oldValues[propertyName]))
                            {
                                dataColumn.ItemPropertyInfo.SetValue(dataItem, oldValues[propertyName]);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Class implements generic abstract methods of <see cref="GridViewDataControl.LayoutStrategyBase"/>
        /// in the plain layout strategy concept.
        /// </summary>
        private partial class FlatLayoutStrategy : LayoutStrategyBase
        {
            public FlatLayoutStrategy(GridViewDataControl owner)
                : base(owner)
            {
            }

            private FlatContainerGenerator FlatContainerGenerator
            {
                get { return this.ItemContainerGeneratorInternal as FlatContainerGenerator; }
            }

            private void ToggleGroupsExpandState(IEnumerable<IGroup> groups, bool expand)
            {
                foreach (IGroup group in groups)
                {
                    var storedExpandState = this.GetGroupExpandStateFromItemStorage(group);
                    // The panel is only told about groups whose state actually changes, or that
                    // have no stored state yet. Expanding an already expanded group sends no
                    // notification.
                    if (!storedExpandState.HasValue || storedExpandState.Value != expand)
                    {
                        this.StoreGroupExpandState(group, expand);
                        this.VirtualizingPanel.OnGroupExpandStateChanged(group, expand);
                    }
                }
            }

            /// <summary>
            /// Expands a single group.
            /// </summary>
            /// <param name="group"></param>
            public override void ExpandGroup(IGroup group)
            {
                // Ancestors are expanded together with the group, so the group never stays hidden
                // under a collapsed parent.
                this.ToggleGroupsExpandState(group.ParentsAndSelf(), true);

                var queryableGroup = group as QueryableCollectionViewGroup;

                bool shouldInvalidateIndexStorage = true;

                // Ranges are updated in place only when the group header row is found in the flat
                // rows. Otherwise the whole index storage is rebuilt.
                if (queryableGroup != null && this.VirtualizingPanel.IndexStorage != null)
                {
                    int groupHeaderIndex = this.FlatContainerGenerator.Rows.IndexOf(new GroupRowItem(queryableGroup, GroupRowType.GroupHeader));

                    if (groupHeaderIndex > -1)
                    {
                        int newRowCount = queryableGroup.GetRowCount(this.IsGroupExpanded, this.Owner.ShowGroupFooters, this.FlatContainerGenerator.Rows.GroupToRowCountCache);
                        // The expand state is stored before the row count is taken, so the count
                        // reflects the group as expanded. The header row already has a slot in the
                        // index storage, so only the rows under it are inserted. For example, a
                        // count of 5 (header, 3 items and a footer) inserts 4 entries of RowHeight
                        // after the header index.
                        this.VirtualizingPanel.IndexStorage.InsertRange(groupHeaderIndex, this.Owner.RowHeight, newRowCount - 1);

                        shouldInvalidateIndexStorage = false;
                    }
                }

                if (shouldInvalidateIndexStorage)
                {
                    this.VirtualizingPanel.InvalidateIndexStorage();
                }

                this.VirtualizingPanel.InvalidateMeasure();
            }

            /// <summary>
            /// Collapses a single group.
            /// </summary>
            /// <param name="group"></param>
            public override void CollapseGroup(IGroup group)
            {
                // Only this group is collapsed. The stored states of its parents and subgroups
                // stay as they are, so they apply again when the group is reopened.
                this.ToggleGroupsExpandState(new[] { group }, false);

                var queryableGroup = group as QueryableCollectionViewGroup;

                bool shouldInvalidateIndexStorage = true;

                // If the header row is found, the index storage counts as handled even when the
                // panel has no storage, so no full rebuild is requested.
                if (queryableGroup != null)
                {
                    int groupHeaderIndex = this.FlatContainerGenerator.Rows.IndexOf(new GroupRowItem(queryableGroup, GroupRowType.GroupHeader));

                    if (groupHeaderIndex > -1)
                    {
                        int newRowCount = queryableGroup.GetRowCount(this.IsGroupExpanded, this.Owner.ShowGroupFooters, this.FlatContainerGenerator.Rows.GroupToRowCountCache);
                        if (this.VirtualizingPanel.IndexStorage != null)
                        {
                            this.VirtualizingPanel.IndexStorage.RemoveRange(groupHeaderIndex, newRowCount - 1);
                        }

                        shouldInvalidateIndexStorage = false;
                    }
                }

                if (shouldInvalidateIndexStorage)
                {
                    this.VirtualizingPanel.InvalidateIndexStorage();
                }

                this.VirtualizingPanel.InvalidateMeasure();
            }

            /// <summary>
            /// Expands all groups.
            /// </summary>
            public override void ExpandAllGroups()
            {
                this.ToggleGroupsExpandState(this.Groups.SelectRecursive(g => g.Subgroups), true);

                // Expanding every group, nested ones included, changes too many ranges to patch,
                // so the index storage is rebuilt as a whole.
                this.VirtualizingPanel.InvalidateIndexStorage();
                this.VirtualizingPanel.InvalidateMeasure();
            }

            /// <summary>
            /// Collapses all groups.
            /// </summary>
            public override void CollapseAllGroups()
            {
                this.ToggleGroupsExpandState(this.Groups.SelectRecursive(g => g.Subgroups), false);

                this.VirtualizingPanel.InvalidateIndexStorage();
                this.VirtualizingPanel.InvalidateMeasure();
            }

            /// <summary>
            /// Stores a group expand state in the item attached storage.
            /// </summary>
            /// <param name="group"></param>
            /// <param name="isExpanded"></param>
            public override void StoreGroupExpandState(IGroup group, bool isExpanded)
            {
                // The state is keyed by the group's hash code, so two groups with equal hash codes
                // share one stored expand state.
                int groupHashCode = group.GetHashCode();
                this.ItemStorage.SetValue(groupHashCode, GroupHeaderRow.IsExpandedProperty, isExpanded);
            }

            /// <summary>
            /// Handles changes when <see cref="GridViewDataControl.ShowGroupFooters"/> property changes.
            /// </summary>
            public override void OnShowGroupFootersChange()
            {
                // Group footers add or remove rows, so the whole container generator is rebuilt
                // instead of patching rows.
                this.Owner.RecreateItemContainerGenerator();
            }

            /// <summary>
            /// Updates the scroll indicator text.
            /// </summary>
            /// <param name="isScrolling"></param><param name="itemIndex"></param>
            public override void UpdateScrollIndicator(bool isScrolling, int itemIndex)
            {
                this.Owner.IsScrolling = isScrolling;

                if (this.Owner.ScrollIndicator != null && this.Items != null)
                {
                    if (!this.Items.IsGrouped)
                    {
                        if (itemIndex >= 0 && itemIndex < this.Items.Count)
                        {
                            // A VirtualQueryableCollectionView source is read by enumeration
                            // instead of by indexer.
                            var dataItem = this.Owner.ItemsSource is VirtualQueryableCollectionView ? this.Items.OfType<object>().ElementAtOrDefault(itemIndex) : this.Items[itemIndex];
                            this.Owner.ScrollIndicator.UpdateDataItem(dataItem);
                        }
                    }
                    else
                    {
                        var rows = this.FlatContainerGenerator.Rows;
                        // Indexes outside the flat row count are ignored. For 10 rows, the valid
                        // range is 0 to 9.
                        if (itemIndex < 0 || itemIndex > rows.CalculateRowCount() - 1)
                        {
                            return;
                        }

                        // Only the single row at itemIndex is read. A group header updates the
                        // indicator's group, and any other row updates its data item.
                        var rowItems = rows.GetRowItemsAtRange(itemIndex, itemIndex);
                        foreach (var rowItem in rowItems)
                        {
                            GroupRowItem groupHeaderItem = rowItem as GroupRowItem;
                            if (groupHeaderItem != null)
                            {
                                this.Owner.ScrollIndicator.UpdateGroupItem(groupHeaderItem.Group);
                            }
                            else
                            {
                                this.Owner.ScrollIndicator.UpdateDataItem(rowItem);
                            }
                        }
                    }
                }
            }

            private bool? GetGroupExpandStateFromItemStorage(IGroup group)
            {
                int groupHashCode = group.GetHashCode();
                object attachedValue;
                bool found = this.ItemStorage.TryGetValue(groupHashCode, GroupHeaderRow.IsExpandedProperty, out attachedValue);
                if (found)
                {
                    // The stored value is always written as a bool by StoreGroupExpandState, so
                    // the cast holds.
                    return (bool)attachedValue;
                }

                return null;
            }

            /// <summary>
            /// Is group expanded.
            /// </summary>
            /// <param name="group"></param>
            /// <returns></returns>
            public override bool IsGroupExpanded(IGroup group)
            {
                bool? expanded = this.GetGroupExpandStateFromItemStorage(group);
                if (expanded.HasValue)
                {
                    return expanded.Value;
                }

                // A group with no stored state follows AutoExpandGroups. Once a state is stored,
                // that setting no longer affects the group.
                return this.AutoExpandGroups;
            }

            /// <summary>
            /// Gets the <see cref="GridViewRow"/> instance for the item.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <param name="forceGroupExpand">
            /// Passing <c>true</c> to this parameter will ensure the group which the item is contained into will be expanded.
            /// </param>
            /// <returns>The generated <see cref="GridViewRow"/> or <c>null</c> if there is no row generated for the item.</returns>
            public override GridViewRow GetRowForItem(object item, bool forceGroupExpand)
            {
                IContainerGenerator containerGenerator = this.Owner.ItemContainerGenerator;
                if (containerGenerator != null)
                {
                    return containerGenerator.ContainerFromItem(item) as GridViewRow;
                }

                return null;
            }

            /// <summary>
            /// Notifies the group rows.
            /// </summary>
            /// <param name="d">The d.</param>
            /// <param name="propertyName">Name of the property.</param>
            /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
            /// <param name="target">The target.</param>
            public override void NotifyChildGroupRows(DependencyObject d, string propertyName, DependencyPropertyChangedEventArgs e, UpdateTarget target)
            {
                if (this.VirtualizingPanel != null)
                {
                    // Only header and footer rows currently realized in the panel are notified.
                    foreach (GroupHeaderRow groupRow in this.VirtualizingPanel.Children.OfType<GroupHeaderRow>())
                    {
                        groupRow.NotifyPropertyChanged(d, propertyName, e, target);
                    }

                    foreach (GridViewGroupFooterRow footerRow in this.VirtualizingPanel.Children.OfType<GridViewGroupFooterRow>())
                    {
                        footerRow.NotifyPropertyChanged(d, propertyName, e, target);
                    }
                }
            }

            /// <summary>
            /// Notifies the group rows.
            /// </summary>
            /// <param name="modifiedItems">The modified items.</param>
            public override void NotifyGroupsForModifiedItems(System.Collections.IEnumerable modifiedItems)
            {
                // The flat strategy does not support group-level notifications or group
                // containers, so it throws here.
                throw new NotSupportedException();
            }

            /// <summary>
            /// Prepares the container for group.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <param name="item">The item.</param>
            public override void PrepareContainerForGroup(DependencyObject element, object item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Clears the container for group.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <param name="item">The item.</param>
            public override void ClearContainerForGroup(DependencyObject element, object item)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Base class for every layout strategy, defining the abstract methods which subclasses should implement
        /// to support various layout concepts.
        /// </summary>
        private abstract class LayoutStrategyBase
        {
            private int bringIntoViewAttempts;

            public abstract void NotifyGroupsForModifiedItems(System.Collections.IEnumerable modifiedItems);
            public abstract void PrepareContainerForGroup(DependencyObject element, object item);
            public abstract void ClearContainerForGroup(DependencyObject element, object item);

            public abstract void ExpandGroup(IGroup group);
            public abstract void CollapseGroup(IGroup group);
            public abstract void ExpandAllGroups();
            public abstract void CollapseAllGroups();

            public abstract void StoreGroupExpandState(IGroup group, bool isExpanded);

            public abstract void OnShowGroupFootersChange();

            public abstract void UpdateScrollIndicator(bool isScrolling, int itemIndex);

            public abstract GridViewRow GetRowForItem(object item, bool forceGroupExpand);

            public abstract bool IsGroupExpanded(IGroup group);

            public abstract void NotifyChildGroupRows(DependencyObject d, string propertyName, DependencyPropertyChangedEventArgs e, UpdateTarget target);

            public abstract void ScrollRowIndexIntoView(int index, Action<FrameworkElement> scrollFinishedCallback, Action scrollFailedCallback);

            public abstract void ScrollRowIntoView(object dataItem, Action<FrameworkElement> scrollFinishedCallback, Action scrollFailedCallback);

            public abstract RadRowItem FindContainerForDataItem(object item);

            /// <summary>
            /// Initializes a new instance of the <see cref="LayoutStrategyBase" /> class.
            /// </summary>
            /// <param name="owner">The owner.</param>
            public LayoutStrategyBase(GridViewDataControl owner)
            {
                this.Owner = owner;
            }
            
            /// <summary>
            /// Gets the number of attempts for bringing a row into view.
            /// </summary>
            /// <value>The number of attempts.</value>
            public int BringIntoViewAttempts
            {
                get
                {
                    return this.bringIntoViewAttempts;
                }
                set
                {
                    if (this.bringIntoViewAttempts != value)
                    {
                        this.bringIntoViewAttempts = value;
                    }
                }
            }

            /// <summary>
            /// Gets the owner.
            /// </summary>
            protected GridViewDataControl Owner
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the container manager.
            /// </summary>
            protected IContainerGeneratorInternal ItemContainerGeneratorInternal
            {
                [DebuggerStepThrough]
                get { return this.Owner.ItemContainerGeneratorInternal; }
            }

            /// <summary>
            /// Gets the groups of the owner.
            /// </summary>
            protected IEnumerable<IGroup> Groups
            {
                [DebuggerStepThrough]
                get { return this.Owner.Groups; }
            }

            /// <summary>
            /// Gets the enable row virtualization.
            /// </summary>
            protected bool EnableRowVirtualization
            {
                [DebuggerStepThrough]
                get { return this.Owner.EnableRowVirtualization; }
            }

            /// <summary>
            /// Gets the group row style.
            /// </summary>
            protected Style GroupRowStyle
            {
                [DebuggerStepThrough]
                get { return this.Owner.GroupRowStyle; }
            }

            /// <summary>
            /// Gets the group row style selector.
            /// </summary>
            protected StyleSelector GroupRowStyleSelector
            {
                [DebuggerStepThrough]
                get { return this.Owner.GroupRowStyleSelector; }
            }

            /// <summary>
            /// Gets the item storage.
            /// </summary>
            protected ItemAttachedStorage ItemStorage
            {
                [DebuggerStepThrough]
                get { return this.Owner.ItemStorage; }
            }

            /// <summary>
            /// Gets the virtualizing panel.
            /// </summary>
            protected GridViewVirtualizingPanel VirtualizingPanel
            {
                [DebuggerStepThrough]
                get { return this.Owner.VirtualizingPanel; }
            }

            /// <summary>
            /// Gets the value that specifies whether the item ownerr is grouping.
            /// </summary>
            protected bool IsGrouping
            {
                [DebuggerStepThrough]
                get { return this.Owner.IsGrouping; }
            }

            /// <summary>
            /// Gets a value indicating whether to the group automatically.
            /// </summary>
            protected bool AutoExpandGroups
            {
                [DebuggerStepThrough]
                get { return this.Owner.AutoExpandGroups; }
            }

            /// <summary>
            /// Gets DataItemCollection. 
            /// </summary>
            protected DataItemCollection Items
            {
                [DebuggerStepThrough]
                get { return this.Owner.Items; }
            }

            [DebuggerStepThrough]
            protected void RestoreItemValue(DependencyObject container, DependencyProperty property, object item)
            {
                this.Owner.RestoreItemValue(container, property, item);
            }
        }

        /// <summary>
        /// This is a converter responsible to distribute the desired 
        /// child collections for the respective Child Table
        /// </summary>
        internal class ChildTableDefinitionsConverter : System.Windows.Data.IValueConverter
        {
            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The converter parameter is returned as a bool, and the value is ignored. A
                // parameter that is not a bool throws InvalidCastException.
                return (bool)parameter;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            #endregion
        }

        /// <summary>
        /// Indicates whether the editable collection source has fixed size.
        /// </summary>
        internal bool IsSourceCollectionFixedSize
        {
            get
            {
                // A grid without Items counts as fixed size.
                return this.Items == null || this.Items.IsSourceCollectionFixedSize();
            }
        }

        /// <summary>
        /// Wrapper to add new, survives AddNewItem not being supported 
        /// </summary>
        /// <returns>created object</returns>
        internal object AddNew()
        {
            // Returns null when the view cannot add new items.
            if (this.Items != null && this.Items.CanAddNew)
            {
                return this.Items.AddNew();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// AddsNew(obj) can throw exception if situation not permitted, catch handled here
        /// </summary>
        /// <param name="newItem">the obj to add</param>
        /// <returns>true if added, false otherwise</returns>
        internal bool AddNew(object newItem)
        {
            // An InvalidOperationException from the view is reported as false instead of thrown.
            try
            {
                this.Items.AddNew(newItem);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        internal bool HasPendingEdit
        {
            get
            {
                // A pending edit needs a current cell whose parent control is in edit mode.
                return (this.CurrentCell == null) ? false : (this.CurrentCell.ParentDataControl != null && this.CurrentCell.ParentDataControl.IsInEditMode);
            }
        }

        /// <summary>
        /// Commits pending edits on the current row or cell.
        /// </summary>
        /// <returns>A Boolean value that indicates if the commit has been successful. This value is <c> True </c> if the commit is successful and the edit is ended; otherwise,  <c> False </c> </returns>
        public bool CommitEdit()
        {
            // With no row in edit mode there is nothing to commit, so the call succeeds.
            if (this.RowInEditMode == null)
            {
                return true;
            }

            // Without a current cell, the row is committed directly. Otherwise the commit goes
            // through the current cell.
            if (this.CurrentCell == null)
            {
                return this.CommitRowEdit(this.RowInEditMode);
            }

            return this.CommitCellEdit(this.CurrentCell, true);
        }

        #region SharedDataController
        bool IDataControl.CanUserSelect
        {
            get { return this.CanUserSelect; }
        }
        #endregion
    }
}
