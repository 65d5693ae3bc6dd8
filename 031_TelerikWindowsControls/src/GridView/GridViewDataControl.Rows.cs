/*
 * Manages the grid's row containers. A group item gets a GridViewGroupRow and any other item a
 * GridViewRow. Preparing a row tracks it, restores per-item values (details visibility, expansion,
 * height) from ItemStorage, subscribes to the item's change and error notifications keyed by its
 * hash code, and then applies alternation, hierarchy binding and row style. Clearing a row stores
 * those values back, disposes the item's descriptor subscriptions and raises RowUnloaded. Item
 * notifications are mapped back to rows through GetRowForItem, and collection changes reset
 * scrolling, editing and containers or drop stored values for removed items.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls.Layouts.Primitives;
using Telerik.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using Telerik.Windows.Controls.GridView.Data;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.TreeView;
using Telerik.Windows.Controls.Data.DataSource;
using Telerik.Windows.Controls.ScrollView;
using System.Windows.Markup;
using System.Globalization;
using System.Windows.Automation;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Data;
using System.ComponentModel.DataAnnotations;

namespace Telerik.Windows.Controls.GridView
{
    public partial class GridViewDataControl : BaseItemsControl, IScrollingServiceCore, IScrollingInfo, IDataControl, IWeakEventListener<PropertyChangedEventArgs>, IWeakEventListener<DataErrorsChangedEventArgs>
    {
        /// <summary>
        /// Casts the sender and unboxes both values, then forwards them to the overridable instance
        /// method.
        /// </summary>
        private static void OnShowColumnFootersChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((GridViewDataControl)sender).OnShowColumnFootersChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Called when the ShowColumnHeaders property has changed.
        /// </summary>
        protected virtual void OnShowColumnHeadersChanged(bool oldValue, bool newValue)
        {
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Called when the ShowColumnFooters property has changed.
        /// </summary>
        protected virtual void OnShowColumnFootersChanged(bool oldValue, bool newValue)
        {
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// The instance handler runs first, then the column header notification, and finally the
        /// ShowGroupPanel property change, so listeners of that event see the updated visual state.
        /// </summary>
        private static void OnShowGroupPanelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            GridViewDataControl gridView = (GridViewDataControl)sender;
            gridView.OnShowGroupPanelChanged((bool)e.OldValue, (bool)e.NewValue);

            GridViewDataControl.OnNotifyColumnHeaderPropertyChanged(sender, e);

            gridView.OnPropertyChanged("ShowGroupPanel");
        }

        /// <summary>
        /// Called when the ShowGroupPanel property has changed.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnShowGroupPanelChanged(bool oldValue, bool newValue)
        {
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Uses an "as" cast, so a sender of any other type is ignored without an exception.
        /// </summary>
        private static void OnScrollModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GridViewDataControl gridViewDataControl = sender as GridViewDataControl;
            if (gridViewDataControl != null)
            {
                gridViewDataControl.UpdateScrollViewer();
            }
        }

        private void UpdateScrollViewer()
        {
            if (this.ItemsScrollViewer != null)
            {
                // Deferred scrolling is on only for ScrollUpdateMode.Deferred, and any other mode
                // turns it off. A null viewer makes the call do nothing.
                this.ItemsScrollViewer.IsDeferredScrollingEnabled = this.ScrollMode == ScrollUpdateMode.Deferred;
            }
        }

        /// <summary>
        /// When implemented in a derived class, creates a new <see cref="T:System.Windows.DependencyObject"/> to serve 
        /// as a container for the item.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Windows.DependencyObject"/> 
        /// </returns>
        protected virtual DependencyObject CreateItem()
        {
            // Always returns a plain GridViewRow, unlike GetContainerForItemOverride, which
            // returns a group row for IGroup items.
            return new GridViewRow();
        }

        /// <summary>
        /// Resolves the style and its IsExpandable value first, so the hierarchy expand button
        /// style is applied to a row whose expandable state is already settled. A null row is
        /// ignored.
        /// </summary>
        internal void ApplyRowStyle(GridViewRow row)
        {
            if (row == null)
            {
                return;
            }

            this.TryUpdateIsExpandableState(row);

            row.ApplyHierarchyExpandButtonStyle();
        }

        /// <summary>
        /// Alternating rows use the AlternateRowStyle pair and other rows use the RowStyle pair.
        /// Returns whether the applied style carried its own IsExpandable setter, and false for a
        /// null row.
        /// </summary>
        internal bool TryUpdateIsExpandableState(GridViewRow row)
        {
            if (row == null)
            {
                return false;
            }

            if (row.IsAlternating)
            {
                return this.UpdateIsExpandable(row, this.AlternateRowStyle, this.AlternateRowStyleSelector);
            }

            return this.UpdateIsExpandable(row, this.RowStyle, this.RowStyleSelector);
        }

        /// <summary>
        /// An explicit style takes precedence over the selector. The selector is consulted only
        /// when rowStyle is null. With neither, only the alternate background brush is applied, and
        /// the result is false.
        /// </summary>
        private bool UpdateIsExpandable(GridViewRow row, Style rowStyle, StyleSelector styleSelector)
        {
            bool mergedPropertyExisted = false;
            if (rowStyle != null)
            {
                Setter isExpandableSetter = rowStyle.Setters
                    .OfType<Setter>()
                    .Where(s => s.Property == GridViewRow.IsExpandableProperty)
                    .FirstOrDefault();

                if (isExpandableSetter != null)
                {
                    // A local value outranks a style setter, so the value set on the row is
                    // cleared to let the style's IsExpandable setter take effect.
                    row.ClearValue(GridViewRow.IsExpandableProperty);
                    mergedPropertyExisted = true;
                }

                row.Style = rowStyle;
            }
            else if (styleSelector != null)
            {
                // The current IsExpandable value is read before clearing. If the selected style is
                // null or has no IsExpandable setter, that value is put back as a local value.
                object oldIsExpandableValue = row.GetValue(GridViewRow.IsExpandableProperty);
                row.ClearValue(GridViewRow.IsExpandableProperty);
                // The selector receives the row's DataContext as the item, so the choice can
                // depend on the bound data.
                Style selectorStyle = styleSelector.SelectStyle(row.DataContext, row);
                row.Style = selectorStyle;
                if (selectorStyle != null)
                {
                    Setter isExpandableSetter = selectorStyle.Setters
                        .OfType<Setter>()
                        .Where(s => s.Property == GridViewRow.IsExpandableProperty)
                        .FirstOrDefault();

                    if (isExpandableSetter == null)
                    {
                        row.SetValue(GridViewRow.IsExpandableProperty, oldIsExpandableValue);
                    }
                    else
                    {
                        mergedPropertyExisted = true;
                    }
                }
                else
                {
                    row.SetValue(GridViewRow.IsExpandableProperty, oldIsExpandableValue);
                }
            }
            else
            {
                // Without any style, a non-alternating row keeps whatever Background it already
                // has. An alternating row changes only when AlternateRowBackground is not null.
                if (row.IsAlternating && this.AlternateRowBackground != null)
                {
                    row.Background = this.AlternateRowBackground;
                }
            }

            return mergedPropertyExisted;
        }

        private bool IsCurrentCellCreated()
        {
            // Checks the backing field, so CurrentCell is read only once a current cell container
            // exists.
            return this.currentCellContainer != null;
        }

        /// <summary>
        /// When implemented in a derived class, undoes the effects of the 
        /// <see cref="M:System.Windows.Controls.ItemsControl.PrepareContainerForItemOverride(System.Windows.DependencyObject,System.Object)"/> method.
        /// </summary>
        /// <param name="element">The container element.</param>
        /// <param name="item">The item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // Elements that are not GridViewRow are left untouched. For a row, the item's values
            // are stored first, while the row still holds them, and the row is cleared afterwards.
            GridViewRow row = element as GridViewRow;

            if (row != null)
            {
                this.rowTrackingRoot.Remove(row);

                this.PersistItemPropeprties(item, row);
                row.ClearDetailsProvider();
                row.ClearHierarchy();

                this.ClearIctdSubscriptions(item);

                // RowUnloaded is raised before ClearRow, so handlers still get the row before it
                // is detached from this grid.
                this.OnRowUnloaded(new RowUnloadedEventArgs(row, row.GridViewDataControl));
                row.ClearRow(this);

                row.ClearIsCurrentProperty(true);
                row.ClearIsSelectedProperty(true);

                // A recycled container may next display another item, so a current cell that
                // belongs to this row is reset.
                if (this.IsCurrentCellCreated() && row.Equals(this.CurrentCell.ParentRow))
                {
                    this.CurrentCell = null;
                }
            }
        }

        /// <summary>
        /// DynamicClass items are skipped, matching AddIctdSubscriptions, which never registers
        /// them. Each stored subscription is disposed and the hash code entry is removed, so a
        /// later prepare subscribes again.
        /// </summary>
        private void ClearIctdSubscriptions(object item)
        {
            if (item is DynamicClass)
            {
                return;
            }

            if (item != null)
            {
                int hashCode = item.GetHashCode();
                if (this.PropertyDescriptorValueChangedSubscriptions.ContainsKey(hashCode))
                {
                    IEnumerable<IDisposable> listsubscriptions = this.PropertyDescriptorValueChangedSubscriptions[hashCode];

                    foreach (IDisposable subscription in listsubscriptions)
                    {
                        subscription.Dispose();
                    }

                    this.PropertyDescriptorValueChangedSubscriptions.Remove(hashCode);
                }
            }
        }

        /// <summary>
        /// Lazily created list of item hash codes whose PropertyChanged event is already
        /// subscribed. It prevents a second subscription when a recycled row prepares the same item
        /// again.
        /// </summary>
        private IList<int> InpcSubscriptions
        {
            get
            {
                if (this.inpcSubscriptions == null)
                {
                    this.inpcSubscriptions = new List<int>();
                }

                return this.inpcSubscriptions;
            }
        }

        void IWeakEventListener<PropertyChangedEventArgs>.ReceiveWeakEvent(object sender, PropertyChangedEventArgs args)
        {
            // The work is queued on the grid's dispatcher, and the row is looked up when the
            // callback runs. If the item has no realized row by then, the notification is dropped.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                GridViewRow row = this.GetRowForItem(sender);

                if (row != null)
                {
                    row.ProcessDataItemPropertyChanged(this, sender, args.PropertyName);
                }
            }));
        }

        private IList<int> IndeiSubscriptions
        {
            get
            {
                if (this.indeiSubscriptions == null)
                {
                    this.indeiSubscriptions = new List<int>();
                }

                return this.indeiSubscriptions;
            }
        }

        /// <summary>
        /// Unlike the property change path, this handler runs synchronously. It acts only when the
        /// validation mode includes InViewMode and the item currently has a realized row.
        /// </summary>
        void IWeakEventListener<DataErrorsChangedEventArgs>.ReceiveWeakEvent(object sender, DataErrorsChangedEventArgs args)
        {
            GridViewRow row = this.GetRowForItem(sender);
            if (row != null && this.ValidatesOnDataErrors.IsGridViewValidationModeSet(GridViewValidationMode.InViewMode))
            {
                GridViewCell cell;
                // The cell bound to the changed property refreshes its state first, and row-level
                // validity is recomputed afterwards.
                if (row.TryGetCellFromPropertyName(args.PropertyName, out cell))
                {
                    cell.UpdateIsValidState();
                }

                INotifyDataErrorInfo notifyDataErrorInfo = sender as INotifyDataErrorInfo;
                if (notifyDataErrorInfo != null)
                {
                    row.IsRowValid = !notifyDataErrorInfo.HasErrors;

                    // Per INotifyDataErrorInfo, an empty property name requests entity-level
                    // errors rather than the errors of a single property.
                    IEnumerable errors = notifyDataErrorInfo.GetErrors(String.Empty);
                    if (errors != null)
                    {
                        List<object> errorsList = new List<object>();
                        // The errors are copied into a list, so the row holds a snapshot rather
                        // than a lazily evaluated sequence.
                        errorsList.AddRange(errors.Cast<object>());
                        row.DataErrors = errorsList;
                    }
                    else
                    {
                        // With no entity-level errors, every cell refreshes, because the change
                        // may have cleared errors on any property.
                        foreach (GridViewCell cell1 in row.Cells.OfType<GridViewCell>())
                        {
                            cell1.UpdateIsValidState();
                        }

                        row.DataErrors = null;
                    }
                }
                else
                {
                    // A sender without INotifyDataErrorInfo is treated as valid, and every cell
                    // state is refreshed.
                    row.IsRowValid = true;

                    foreach (GridViewCell rowCell in row.Cells.OfType<GridViewCell>())
                    {
                        rowCell.UpdateIsValidState();
                    }

                    row.DataErrors = null;
                }
            }
        }

        /// <summary>
        /// Maps an item's hash code to the disposables of its property descriptor subscriptions. It
        /// is created on first access.
        /// </summary>
        private IDictionary<int, IEnumerable<IDisposable>> PropertyDescriptorValueChangedSubscriptions
        {
            get
            {
                if (this.propertyDescriptorValueChangedSubscriptions == null)
                {
                    this.propertyDescriptorValueChangedSubscriptions = new Dictionary<int, IEnumerable<IDisposable>>();
                }

                return this.propertyDescriptorValueChangedSubscriptions;
            }
        }

        private void PropertyDescriptorValueChanged(object sender, string propertyName)
        {
            // Follows the same path as PropertyChanged: it is queued on the dispatcher, and the
            // row is resolved when the callback runs.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                GridViewRow row = this.GetRowForItem(sender);

                if (row != null)
                {
                    row.ProcessDataItemPropertyChanged(this, sender, propertyName);
                }
            }));
        }

        /// <summary>
        /// When implemented in a derived class, is invoked 
        /// before the specified container is used to display the specified item.
        /// </summary>
        /// <param name="element">Element used to display the specified item.</param>
        /// <param name="item">Specified item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // The order matters. PrepareRow binds the item before subscriptions read its error
            // state, stored per-item values are restored after preparation so they win, and the
            // hierarchy binding is set before ApplyRowStyle so a style setter can replace it.
            this.EnsureInternalScrollControls();

            StyleManager.SetThemeFromParent(element, this);

            GridViewRow gridViewRow = element as GridViewRow;

            if (gridViewRow != null)
            {
                if (!this.rowTrackingRoot.Contains(gridViewRow))
                {
                    this.rowTrackingRoot.Add(gridViewRow);
                }

                this.PersistIsSelectedProperty(gridViewRow, item);
                this.PersistIsCurrentPropertry(gridViewRow, item);

                gridViewRow.PrepareRow(item, this);

                this.SubscribeForEvents(item, gridViewRow);

                this.RestoreItemPropeprties(item, gridViewRow);
                // The position within the group decides alternation, and only the last slot counts
                // as alternating. With AlternationCount 2, index 5 gives 5 % 2 = 1, which equals 2
                // - 1, so the row alternates. With AlternationCount 3, index 4 gives 1, so the row
                // does not.
                if (this.AlternationCount > 0)
                {
                    int index = this.Items.GroupIndexOf(gridViewRow.DataContext);
                    int alternation = index % this.AlternationCount;
                    SetAlternationIndex(element, alternation);
                    gridViewRow.IsAlternating = (alternation == this.AlternationCount - 1);
                }

                InitializeDisplayOfVisualCues(gridViewRow);
                // This must precede ApplyRowStyle. The binding set here is a local value, and
                // ApplyRowStyle clears it when the style defines IsExpandable; set afterwards, it
                // would override the style.
                this.InitializeHierarchyProperties(gridViewRow, item);

                this.ApplyRowStyle(gridViewRow);

                // Details, grid lines and hierarchy content are updated last, once the final style
                // is in place.
                gridViewRow.UpdateDetailsProvider();
                gridViewRow.UpdateGridLines();

                gridViewRow.PropagateRowDetailsStyle();
                gridViewRow.PopulateHierarchyContent();
            }
        }

        /// <summary>
        /// A null item or row is ignored. Items with PropertyChanged get one subscription per hash
        /// code. Other items fall back to per-descriptor subscriptions for the bound columns.
        /// </summary>
        private void SubscribeForEvents(object item, GridViewRow gridViewRow)
        {
            if (item == null || gridViewRow == null)
            {
                return;
            }

            INotifyPropertyChanged notifyPropertyChanged = item as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
            {
                if (!this.InpcSubscriptions.Contains(item.GetHashCode()))
                {
                    WeakEvent.Subscribe(nameof(INotifyPropertyChanged.PropertyChanged), notifyPropertyChanged,
                        (IWeakEventListener<PropertyChangedEventArgs>)this);

                    this.InpcSubscriptions.Add(item.GetHashCode());
                }
            }
            else
            {
                this.AddIctdSubscriptions(item);
            }

            INotifyDataErrorInfo notifyDataErrorInfo = item as INotifyDataErrorInfo;

            if (notifyDataErrorInfo != null)
            {
                // The row's validity is seeded only when the ErrorsChanged subscription is first
                // made for this hash code, and only in InViewMode.
                if (!this.IndeiSubscriptions.Contains(item.GetHashCode()))
                {
                    WeakEvent.Subscribe(nameof(INotifyDataErrorInfo.ErrorsChanged), notifyDataErrorInfo, (IWeakEventListener<DataErrorsChangedEventArgs>)this);
                    this.IndeiSubscriptions.Add(item.GetHashCode());

                    if (this.ValidatesOnDataErrors.IsGridViewValidationModeSet(GridViewValidationMode.InViewMode))
                    {
                        gridViewRow.IsRowValid = !notifyDataErrorInfo.HasErrors;
                        // Here the row receives the enumerable returned by GetErrors as is, while
                        // the ErrorsChanged handler stores a copied list.
                        gridViewRow.DataErrors = notifyDataErrorInfo.GetErrors(String.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Used for items without PropertyChanged. It subscribes to value changes of each distinct
        /// PropertyDescriptor behind the bound columns present at that time. An existing entry for
        /// the hash code is kept and not recomputed when columns change later.
        /// </summary>
        private void AddIctdSubscriptions(object item)
        {
            if (item is DynamicClass)
            {
                return;
            }

            if (item != null)
            {
                int hashCode = item.GetHashCode();
                if (!this.PropertyDescriptorValueChangedSubscriptions.ContainsKey(hashCode))
                {
                    // Distinct collapses columns that share a descriptor. Two columns bound to the
                    // same property yield one descriptor and one subscription. Descriptors that
                    // are not PropertyDescriptor instances are filtered out by OfType.
                    IEnumerable<PropertyDescriptor> propertyDescriptors = this.Columns.OfType<GridViewBoundColumnBase>()
                        .Where(i => i.ItemPropertyInfo != null).Select(i => (object)i.ItemPropertyInfo.Descriptor).OfType<PropertyDescriptor>().Distinct();

                    // ToArray runs the subscriptions now and keeps the exact disposables. A lazy
                    // Select would subscribe again each time ClearIctdSubscriptions enumerated it
                    // for disposal.
                    IDisposable[] subscriptions = propertyDescriptors.Select(descriptor => PropertyDescriptorValueChangedWeakEvent.Subscribe(descriptor, item, (PropertyDescriptor d, object c) => this.PropertyDescriptorValueChanged(item, d.Name))).ToArray();

                    this.PropertyDescriptorValueChangedSubscriptions.Add(hashCode, subscriptions);
                }
            }
        }

        internal virtual void InitializeHierarchyProperties(GridViewRowItem gridViewRow, object item)
        {
            // A Binding without a Path uses the row's DataContext as its value. The converter also
            // gets a flag telling whether any child table definitions exist.
            Binding isExpandableBinding = new Binding()
            {
                Converter = new ChildTableDefinitionsConverter(),
                ConverterParameter = this.ChildTableDefinitions.Count > 0
            };

            gridViewRow.SetBinding(GridViewRow.IsExpandableProperty, isExpandableBinding);

            gridViewRow.HasHierarchy = this.ChildTableDefinitions.Count > 0;
        }

        private static void InitializeDisplayOfVisualCues(GridViewRow gridViewRow)
        {
            if (gridViewRow != null)
            {
                gridViewRow.UpdateDisplayOfVisualCues();
            }
        }

        /// <summary>
        /// This wrapper and the other Internal methods below expose the protected container
        /// overrides to other types in the assembly.
        /// </summary>
        internal void PrepareContainerForGroupItemOverrideInternal(DependencyObject element, object item)
        {
            this.PrepareContainerForGroupItemOverride(element, item);
        }

        internal void RaiseRowLoaded(GridViewRowItem row)
        {
            // ShouldRaiseLoaded is cleared before the event, so RowLoaded fires at most once per
            // arming of the flag.
            if (row != null && row.ShouldRaiseLoaded)
            {
                row.ShouldRaiseLoaded = false;

                // Non-column element widths are set only while the grid is Visible, but the event
                // is raised either way.
                if (this.Visibility == System.Windows.Visibility.Visible)
                {
                    row.SetNonColumnElementsWidth();
                }

                RowLoadedEventArgs args = new RowLoadedEventArgs(row, this);
                this.OnRowLoaded(args);
            }
        }

        internal void RaiseRowActivated(GridViewRowItem row, object source)
        {
            var args = new RowEventArgs(GridViewDataControl.RowActivatedEvent, source, row);
            this.RaiseEvent(args);
        }

        private void PersistItemPropeprties(object item, GridViewRow gridViewRow)
        {
            // Only stores values into ItemStorage. The row's handlers are suspended for the
            // duration and resumed at the end.
            BeginRowPersistRestore(gridViewRow);

            this.ItemStorage.StoreValue(gridViewRow, GridViewRow.DetailsVisibilityProperty, item);
            this.ItemStorage.StoreValue(gridViewRow, GridViewRow.IsExpandableProperty, item);
            this.ItemStorage.StoreValue(gridViewRow, GridViewRow.IsExpandedProperty, item);
            // A NaN Height means the height was not set, so only explicit heights are stored.
            // Restoring Height for such an item then finds no entry and leaves the row unchanged.
            if (!double.IsNaN(gridViewRow.Height))
            {
                this.ItemStorage.StoreValue(gridViewRow, GridViewRow.HeightProperty, item);
            }

            EndRowPersistRestore(gridViewRow);
        }

        private void RestoreItemPropeprties(object item, GridViewRow gridViewRow)
        {
            // The restored values are applied between SuspendHandlers and ResumeHandlers on the
            // row.
            BeginRowPersistRestore(gridViewRow);

            this.RestoreItemValue(gridViewRow, GridViewRow.DetailsVisibilityProperty, item);
            this.RestoreItemValue(gridViewRow, GridViewRow.IsExpandableProperty, item);
            this.RestoreItemValue(gridViewRow, GridViewRow.IsExpandedProperty, item);
            this.RestoreItemValue(gridViewRow, GridViewRow.HeightProperty, item);

            EndRowPersistRestore(gridViewRow);
        }

        private static void BeginRowPersistRestore(GridViewRow row)
        {
            row.SuspendHandlers();
        }

        private static void EndRowPersistRestore(GridViewRow row)
        {
            row.ResumeHandlers();
        }

        private void RestoreItemValue(DependencyObject container, DependencyProperty property, object item)
        {
            object value;

            // Properties with no stored value for the item keep the row's current value.
            if (this.ItemStorage.TryGetValue(item, property, out value))
            {
                container.SetValue(property, value);
            }
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific container object.
        /// </summary>
        /// <param name="item">The specified item.</param>
        /// <returns>Container for the specified item.</returns>
        protected override DependencyObject GetContainerForItemOverride(object item)
        {
            if (item is IGroup)
            {
                return new GridViewGroupRow();
            }

            return new GridViewRow();
        }

        /// <summary>
        /// Returns null when no container is realized at the index or when the container is not a
        /// GridViewRow.
        /// </summary>
        internal GridViewRow GetRowFromIndex(int index)
        {
            return this.ItemContainerGenerator.ContainerFromIndex(index) as GridViewRow;
        }

        internal void PrepareContainerForItemInternal(DependencyObject element, object item)
        {
            this.PrepareContainerForItemOverride(element, item);
        }

        internal void ClearContainerForGroupOverrideInternal(DependencyObject element, object item)
        {
            this.ClearContainerForGroupOverride(element, item);
        }

        internal void ClearContainerForItemInternal(DependencyObject element, object item)
        {
            this.ClearContainerForItemOverride(element, item);
        }

        internal DependencyObject GetContainerForItemInternal(object item)
        {
            return this.GetContainerForItemOverride(item);
        }

        /// <summary>
        /// Holds per-item property values across container recycling. Values are written when a row
        /// is cleared, read back when a row is prepared, and dropped when an item is removed or
        /// replaced.
        /// </summary>
        internal ItemAttachedStorage ItemStorage
        {
            get;
            private set;
        }

        internal ItemDataCellPresenterHeightStroage ItemHeightsStorage
        {
            get;
            private set;
        }

        /// <summary>
        /// When overridden in a derived class, it is invoked whenever the 
        /// effective value of the AlternationCount property changes.
        /// </summary>
        protected override void OnAlternationCountChanged(int oldAlternationCount, int newAlternationCount)
        {
            // The generator is updated before the visible rows are refreshed, so re-prepared rows
            // recompute their alternation index and IsAlternating against the new count.
            this.ItemContainerGeneratorInternal.ChangeAlternationCount();
            this.RefreshVisualizedRows();
        }

        internal HashSet<GridViewRowItem> GetRowTrackingRoot()
        {
            return this.rowTrackingRoot;
        }

        internal int GetNumberOfTrackedRows()
        {
            return this.rowTrackingRoot.Count;
        }

        internal int GetNumberOfTrackedCells()
        {
            var rowsTracked = this.GetNumberOfTrackedRows();

            // This is an estimate of tracked rows times columns. For example, 20 tracked rows and
            // 8 columns give 160, whether or not every cell is realized.
            return rowsTracked * this.Columns.Count;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                // When the left button is no longer pressed, the drag ends before the move is
                // processed, so a release outside the grid does not leave a drag running.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    this.SelectionDrag.End();
                }
                var mousePosition = e.GetPosition(this);
                this.SelectionDrag.ProcessMouseMove(mousePosition);
                if (this.SelectionDrag.IsDragging)
                {
                    // Once a drag selection has started, the flag is cleared so the following
                    // mouse-up does not repeat the selection handling.
                    this.handleSelectionOnMouseUp = false;
                }
            }
            catch
            {
                // Any exception during drag processing ends the drag and clears the flag. The
                // event is marked handled in every case.
                this.SelectionDrag.End();
                this.handleSelectionOnMouseUp = false;
            }
            e.Handled = true;
        }

        ///<summary>
        /// Gets or sets a value that indicates whether the user can reorder columns. 
        /// </summary>
        public ColumnReorderOptions ReorderColumnsMode
        {
            get { return (ColumnReorderOptions)this.GetValue(ReorderColumnsModeProperty); }
            set { this.SetValue(ReorderColumnsModeProperty, value); }
        }

        internal DataErrorEventArgs RaiseDataErrorEvent(DataErrorEventArgs args)
        {
            // If no handler marks the routed event handled, the exception carried in the arguments
            // is thrown. Otherwise the arguments are returned to the caller.
            this.RaiseEvent(args);
            if (!args.Handled)
            {
                throw args.Exception;
            }

            return args;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Controls.ItemsControl.ItemsChanged"/> event.
        /// </summary>
        /// <param name="e">Information about the change.</param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // The keep-scroll decision is computed before base.OnItemsChanged runs. It compares
            // the panel's index storage count with the current item count.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.InitializeShouldKeepScrollState();
            }

            base.OnItemsChanged(e);

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A Reset invalidates the current cell. The edit is committed if possible and
                // cancelled when the commit fails.
                this.CurrentCell = null;

                if (!this.CommitEdit())
                {
                    this.CancelEdit();
                }

                // Scrolls to the top unless the item count is unchanged and the grid is not
                // grouped.
                if (this.ItemsScrollViewer != null && !this.ShouldKeepScrollState)
                {
                    this.ItemsScrollViewer.ScrollToTop();
                    this.ItemsScrollViewer.InvalidateScrollInfo();
                }

                if (this.IsGrouping)
                {
                    this.ClearGroupRows();
                }

                if (this.VirtualizingPanel != null)
                {
                    this.VirtualizingPanel.ClearBringIntoViewContainer();
                    if (this.ShouldDestroyContainersOnReset())
                    {
                        this.VirtualizingPanel.DestroyContainers();
                    }
                    else
                    {
                        this.VirtualizingPanel.ReuseContainers();
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // For each removed or replaced item, stored per-item values and the columns'
                // references to it are dropped, so later reuse does not restore stale state.
                foreach (object oldItem in e.OldItems)
                {
                    this.ItemStorage.ClearItem(oldItem);
                    foreach (GridViewBoundColumnBase column in this.Columns.OfType<GridViewBoundColumnBase>())
                    {
                        column.ClearOldItemReference(oldItem);
                    }
                }
            }

            // Runs for every action, but acts only on Remove and Replace.
            this.ClearBringIntoViewContainerOnCollectionChanged(e);
        }

        internal void RefreshVirtualizingPanel(NotifyGroupCollectionChangedEventArgs args)
        {
            // Index storage is invalidated before the measure is requested, so the next layout
            // pass rebuilds it.
            if (this.VirtualizingPanel != null)
            {
                this.VirtualizingPanel.InvalidateIndexStorage();
                this.VirtualizingPanel.InvalidateMeasure();
            }
        }

        private bool ShouldDestroyContainersOnReset()
        {
            return this.IsChangingGroupingState() || this.IsGrouping || this.AutoGenerateColumns || !this.ControlLoaded;
        }

        private bool IsChangingGroupingState()
        {
            // Pending group descriptors count as grouping even before IsGrouping is set.
            if (this.GroupDescriptors.Count > 0)
            {
                return true;
            }

            if (this.IsGrouping)
            {
                return true;
            }

            return false;
        }

        internal virtual void InitializeShouldKeepScrollState()
        {
            // When the panel, its index storage or Items is null, ShouldKeepScrollState keeps its
            // previous value.
            if (this.VirtualizingPanel != null &&
                this.VirtualizingPanel.IndexStorage != null &&
                this.Items != null)
            {
                // With 100 indexed and 100 current items and no grouping, the scroll state is
                // kept. With 100 against 120, or any grouping, the flag becomes false and Reset
                // scrolls to the top.
                if (this.VirtualizingPanel.IndexStorage.Count != this.Items.Count ||
                    this.IsGrouping ||
                    this.Items.IsGrouped)
                {
                    this.ShouldKeepScrollState = false;
                }
                else
                {
                    this.ShouldKeepScrollState = true;
                }
            }
        }

        private void ClearBringIntoViewContainerOnCollectionChanged(NotifyCollectionChangedEventArgs changedArgs)
        {
            // A null argument or a missing panel ends the method without changes.
            if (changedArgs == null ||
                this.VirtualizingPanel == null)
            {
                return;
            }

            if (changedArgs.Action == NotifyCollectionChangedAction.Remove ||
                changedArgs.Action == NotifyCollectionChangedAction.Replace)
            {
                this.VirtualizingPanel.ClearBringIntoViewContainer();
            }
        }

        internal bool IsShowInsertRow()
        {
            return this.ShowInsertRow;
        }

        internal bool IsGroupExpanded(IGroup group)
        {
            return this.LayoutStrategy.IsGroupExpanded(group);
        }

        internal override object GetItemAssotiatedWithContainer(Telerik.Windows.Controls.RadRowItem container)
        {
            // A null container yields null instead of throwing.
            if (container == null)
            {
                return null;
            }

            return container.Item;
        }

        #region public GridLinesVisibility GridLinesVisibility

        /// <summary>
        /// Gets or sets the visibility of grid lines.Set this property to 
        /// the appropriate enumeration value to cause horizontal, vertical, or both types of grid lines to be shown.
        /// </summary>
        public GridLinesVisibility GridLinesVisibility
        {
            get
            {
                return (GridLinesVisibility)this.GetValue(GridViewDataControl.GridLinesVisibilityProperty);
            }
            set
            {
                this.SetValue(GridViewDataControl.GridLinesVisibilityProperty, value);
            }
        }

        private static void OnGridLinesVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridViewDataControl grid = (GridViewDataControl)d;
            // A visibility change affects both cells and rows. The vertical brush below updates
            // only cells, and the horizontal brush updates only rows.
            grid.NotifyPropertyChanged(grid, GridViewDataControl.GridLinesVisibilityPropertyName, e, UpdateTarget.Cells | UpdateTarget.Rows);
        }

        #endregion

        #region public Brush VerticalGridLinesBrush

        /// <summary>
        /// Gets or sets a Brush that is used to draw vertical grid lines.
        /// </summary>
        public Brush VerticalGridLinesBrush
        {
            get
            {
                return (Brush)this.GetValue(GridViewDataControl.VerticalGridLinesBrushProperty);
            }
            set
            {
                this.SetValue(GridViewDataControl.VerticalGridLinesBrushProperty, value);
            }
        }

        private static void OnVerticalGridLinesBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridViewDataControl grid = (GridViewDataControl)d;
            grid.NotifyPropertyChanged(grid, GridViewDataControl.VerticalGridLinesBrushPropertyName, e, UpdateTarget.Cells);
        }

        #endregion

        #region public Brush HorizontalGridLinesBrush

        /// <summary>
        /// Gets or sets a Brush that is used to draw horizontal grid lines.
        /// </summary>
        public Brush HorizontalGridLinesBrush
        {
            get
            {
                return (Brush)this.GetValue(GridViewDataControl.HorizontalGridLinesBrushProperty);
            }
            set
            {
                this.SetValue(GridViewDataControl.HorizontalGridLinesBrushProperty, value);
            }
        }

        private static void OnHorizontalGridLinesBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridViewDataControl grid = (GridViewDataControl)d;
            grid.NotifyPropertyChanged(grid, GridViewDataControl.HorizontalGridLinesBrushPropertyName, e, UpdateTarget.Rows);
        }

        #endregion

        bool IDataControl.IsInEditMode
        {
            get
            {
                return this.IsInEditMode;
            }
        }

        /// <summary>
        /// Gets the current culture info to be used by the GridView columns.
        /// </summary>
        /// <returns>The culture.</returns>
        internal CultureInfo GetCultureInfo()
        {
            return this.cultureInfo;
        }

        private void InitializeCultureInfo()
        {
            // When the language setting is respected, the culture is built from Language. If
            // Language is null, cultureInfo keeps its previous value. Otherwise the current
            // culture is used and Language is overwritten to match it.
            if (this.IsLocalizationLanguageRespected)
            {
                if (this.ReadLocalValue(GridViewDataControl.LanguageProperty) != DependencyProperty.UnsetValue)
                {
                    this.cultureInfo = new CultureInfo(this.Language.IetfLanguageTag);
                    return;
                }
                else if (this.Language != null)
                {
                    this.cultureInfo = new CultureInfo(this.Language.IetfLanguageTag);
                    return;
                }
            }
            else
            {
                this.cultureInfo = CultureInfo.CurrentCulture;
                this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            }
        }

        private void UpdateCultureInfoIfNeeded()
        {
            // Nothing happens until a culture has been initialized. The && binds tighter than ||,
            // so outside design mode an unrespected language always reinitializes.
            if (this.cultureInfo != null)
            {
                // The names are compared after upper-casing with the same culture, so "en-US" and
                // "EN-us" match and do not trigger an update.
                if (this.cultureInfo.Name.ToUpper(this.cultureInfo) != this.Language.IetfLanguageTag.ToUpper(this.cultureInfo) || !Telerik.Windows.Controls.Design.Designer.IsInDesignMode && !this.IsLocalizationLanguageRespected)
                {
                    this.InitializeCultureInfo();
                    foreach (GridViewBoundColumnBase column in this.Columns.OfType<GridViewBoundColumnBase>())
                    {
                        // Setting the binding to null and back makes each bound column apply its
                        // DataMemberBinding again, so it picks up the new culture.
                        Binding binding = column.DataMemberBinding;
                        column.DataMemberBinding = null;
                        column.DataMemberBinding = binding;
                    }
                }
            }
        }

        internal void UpdateSelectionOnColumnsChanged(ColumnCollectionChangedAction action, int oldDisplayIndex, GridViewColumn oldColumn, int newDisplayIndex)
        {
            // Column insertions, removals and moves are forwarded so the selection can follow the
            // affected display indexes.
            this.Selection.HandleColumnsChanged(action, oldDisplayIndex, oldColumn, newDisplayIndex);
        }

        internal ICellLocator CellLocator
        {
            get;
            private set;
        }
    }
}
