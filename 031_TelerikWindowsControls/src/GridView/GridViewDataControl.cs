/*
 * Provides part of the grid control: it maps routed select-all, copy and paste commands onto grid
 * operations, runs delete requests through cancelable Deleting and Deleted events, resolves a
 * child grid's items source from the parent grid's table definitions, and rebuilds template parts
 * and bindings when the template is applied. Keyboard navigation first tries to move focus to the
 * new-item row and only then falls back to scrolling to the top. OnApplyTemplate follows a fixed
 * order. It detaches from the old template's rows and presenter, looks up the new parts, and
 * rewires scrolling and events. It then runs deferred column-width actions, child-table creation
 * and any pending Bind call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Specialized;

using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Represents a Telerik WPF GridView control.
    /// </summary>
    public partial class GridViewDataControl : BaseItemsControl, IScrollingServiceCore, IScrollingInfo, IDataControl,
        Telerik.Windows.Data.IWeakEventListener<PropertyChangedEventArgs>, Telerik.Windows.Data.IWeakEventListener<System.ComponentModel.DataErrorsChangedEventArgs>
    {
        #region Internal methods

        /// <summary>
        /// Posts measure, arrange and scroll-info invalidation of the internal scroll host at
        /// ApplicationIdle priority, so they run after pending higher-priority dispatcher work, in
        /// the order posted; nothing is queued while the host is null.
        /// </summary>
        internal void InvalidateScrollHost()
        {
            if (this.InternalScrollHost != null)
            {
                this.Dispatcher.BeginInvoke(new Action(this.InternalScrollHost.InvalidateMeasure), DispatcherPriority.ApplicationIdle);
                this.Dispatcher.BeginInvoke(new Action(this.InternalScrollHost.InvalidateArrange), DispatcherPriority.ApplicationIdle);
                this.Dispatcher.BeginInvoke(new Action(this.InternalScrollHost.InvalidateScrollInfo), DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// The base implementation always answers false; derived controls can override it.
        /// </summary>
        internal virtual bool IsRootDataControl()
        {
            return false;
        }

        #endregion Internal methods

        #region ISelectable:  Open_For_Inheritance

        /// <summary>
        /// True only when the current cell sits in the row that is in edit mode and the cell's
        /// DataContext, or its row's Item when that is null, equals the row's DataContext; then the
        /// row's own IsInEditMode decides. A current cell in any other row gives false.
        /// </summary>
        internal bool IsInEditMode
        {
            get
            {
                GridViewCell currentCell = this.CurrentCell;
                return (currentCell != null && currentCell.ParentRow != null && currentCell.ParentRow.Equals(this.RowInEditMode) && currentCell != null && object.Equals(currentCell.DataContext ?? currentCell.ParentRow.Item, this.RowInEditMode.DataContext)) ?
                                        this.RowInEditMode.IsInEditMode : false;
            }
        }

        #endregion ISelectable

        #region Event handlers

        /// <summary>
        /// Returns false when there is no collection view. Otherwise focusing the visible new row
        /// wins and returns false; only when that fails and the key is Up, PageUp or Home does it
        /// scroll to the top, returning whether a panel was scrolled. Down with no visible new row
        /// returns false.
        /// </summary>
        internal bool HandleKeyBoardNavigation(Key key)
        {
            if(this.Items.CollectionView == null)
            {
                return false;
            }

            bool focusMoved = this.MoveFocusToNewRow();
            return !focusMoved && GridViewDataControl.IsUpNavigationKey(key) && this.ScrollToTop();
        }

        private static bool IsUpNavigationKey(Key key)
        {
            // Key.Prior is the PageUp key.
            return key == Key.Up || key == Key.Prior || key == Key.Home;
        }

        /// <summary>
        /// Sets the virtualizing panel's vertical offset to 0; with no panel it returns false, so
        /// the caller reports the key as not handled.
        /// </summary>
        private bool ScrollToTop()
        {
            GridViewVirtualizingPanel panel = this.VirtualizingPanel;
            if(panel != null)
            {
                panel.SetVerticalOffset(0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when the new row is missing or not Visible (Collapsed or Hidden);
        /// otherwise it selects the row and returns true. While the row is editing, focus goes to
        /// the editing element of its first cell in edit mode; otherwise the row itself takes
        /// focus.
        /// </summary>
        private bool MoveFocusToNewRow()
        {
            if (this.NewRow == null)
            {
                return false;
            }

            if(this.NewRow.Visibility != Visibility.Visible)
            {
                return false;
            }

            this.NewRow.IsSelected = true;
            if (this.NewRow.IsInEditMode)
            {
                foreach (GridViewCell cell in this.NewRow.Cells)
                {
                    if (cell.IsInEditMode)
                    {
                        (cell.GetEditingElement() as UIElement)?.Focus();
                        // Only the first cell found in edit mode is focused.
                        break;
                    }
                }
            }
            else
                this.NewRow.Focus();

            return true;
        }

        #endregion Event handlers
        #region Dependency properies

        #region Show group footers measure invalidation

        /// <summary>
        /// Static property-changed callback; it forwards to the instance so the layout strategy can
        /// react to the new ShowGroupFooters value.
        /// </summary>
        private static void OnShowGroupFootersPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            GridViewDataControl grid = ((GridViewDataControl)dependencyObject);
            grid.OnShowGroupFootersChange();
        }

        private void OnShowGroupFootersChange()
        {
            this.LayoutStrategy.OnShowGroupFootersChange();
        }

        #endregion

        #endregion Dependency properies       

        #region Methods      

        #region Validation & binding

        /// <summary>
        /// Executes the <see paramref="actionToExecute"/> only when collection view is not asynchronous (BeginInit can no longer be called).
        /// Stores the <see paramref="actionToExecute"/> in queue and executes it during ItemsSourceChanged if the grid is currently asynchronous.
        /// </summary>
        /// <param name="actionToExecute"></param>
        private void ExecuteAsyncAction(Action actionToExecute)
        {
            var isAsynchronous = this.Items.CollectionView != null && this.Items.CollectionView.IsAsynchronous;

            // With no collection view, or a synchronous one, the action runs at once.
            if (!isAsynchronous)
            {
                actionToExecute();
            }
            else
            {
                if (this.Items.CollectionView != null)
                {
                    NotifyCollectionChangedEventHandler handler = null;
                    // The handler unsubscribes before running the action, so the action runs once,
                    // on the first CollectionChanged, and not on later changes.
                    handler = (s, e) =>
                    {
                        this.Items.CollectionView.CollectionChanged -= handler;

                        actionToExecute();
                    };

                    this.Items.CollectionView.CollectionChanged += handler;
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent row of the owning child grid.
        /// </summary>
        /// <value>The parent row.</value>
        public GridViewRow ParentRow
        {
            get { return (GridViewRow)GetValue(ParentRowProperty); }
            set { SetValue(GridViewDataControl.ParentRowProperty, value); }
        }        

        /// <summary>
        /// One-way binding from this control's own Language to LanguagePropertyRelayProperty, so
        /// every later Language change flows into the relay property.
        /// </summary>
        private void BindLanguagePropertyRelay()
        {
            Binding binding = new Binding("Language");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            this.SetBinding(LanguagePropertyRelayProperty, binding);
        }

        #endregion Validation & binding

        #region Commands

        internal Telerik.Windows.Controls.GridView.Selection.CompositeSelectionHandler GetSelectionHandler()
        {
            return this.Selection;
        }
        #endregion Commands

        #region IClipboardHandler

        #region SelectAllCommand

        private static void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            GridViewDataControl grid = sender as GridViewDataControl;
            if (grid != null)
            {
                grid.SelectAll();
            }

            // Marked handled even when the sender is not a grid, which stops further routing of
            // the command.
            e.Handled = true;
        }

        private static void SelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridViewDataControl grid = sender as GridViewDataControl;
            if (grid != null)
            {
                // Select-all is allowed only when the selection mode is not Single and users may
                // select; for a non-grid sender CanExecute keeps its default.
                e.CanExecute = grid.SelectionMode != System.Windows.Controls.SelectionMode.Single && grid.CanUserSelect;
            }

            e.Handled = true;
        }

        #endregion SelectAllCommand

        #region CopyCommand

        private static void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            GridViewDataControl grid = sender as GridViewDataControl;
            // When copying is not allowed the event stays unhandled, so it can keep routing to
            // other handlers.
            if (!grid.CanCopyToClipboard)
            {
                return;
            }

            grid.CopyToClipboard();
            e.Handled = true;
        }

        private static void CopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridViewDataControl grid = sender as GridViewDataControl;
            // Mirrors CanCopyToClipboard and leaves the event unhandled.
            e.CanExecute = grid.CanCopyToClipboard;
        }

        #endregion CopyCommand

        #region PasteCommand

        private static void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            GridViewDataControl grid = sender as GridViewDataControl;
            // As with copy, a disallowed paste leaves the event unhandled.
            if (!grid.CanPasteFromClipboard)
            {
                return;
            }

            grid.PasteFromClipboard();

            e.Handled = true;
        }

        private static void PasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridViewDataControl grid = sender as GridViewDataControl;
            e.CanExecute = grid.CanPasteFromClipboard;
        }

        #endregion PasteCommand

        #endregion IClipboardHandler

        #region Selection

        protected override void InitializeSelection()
        {
            // The handler is created once and only when ShouldHandleSelection is true; later calls
            // keep the existing handler.
            if (this.ItemSelection == null && this.ShouldHandleSelection)
            {
                this.ItemSelection = new Telerik.Windows.Controls.GridView.Selection.GridViewItemSelectionHandler(this.Items, this, false);
            }
        }

        private void InitializeSelectionMode()
        {
            // Until the selection handler exists, the mode is not pushed anywhere.
            if (this.ItemSelection != null)
            {
                this.ItemSelection.SelectionMode = this.SelectionMode;
            }
        }

        #endregion Selection

        /// <summary>
        /// Creates the child tables.
        /// </summary>
        private void CreateChildTables()
        {
            // The nearest GridViewRow ancestor becomes this grid's parent row.
            this.ParentRow = this.ParentOfType<GridViewRow>();
            // A child table is built from a definition only when the parent grid has no hierarchy
            // template or template selector, this grid is not inside a DetailsPresenter and has no
            // ItemsSource, and a definition exists at the index equal to the number of child grids
            // already registered on the row. Example: a row holding one child grid gives the next
            // grid definition index 1.
            if (ParentRow != null && ParentRow.GridViewDataControl != null &&
                ParentRow.GridViewDataControl.HierarchyChildTemplate == null &&
                ParentRow.GridViewDataControl.HierarchyChildTemplateSelector == null &&
                this.ParentOfType<DetailsPresenter>() == null &&
                this.ItemsSource == null &&
                ParentRow.GridViewDataControl.ChildTableDefinitions.ElementAtOrDefault(ParentRow.ChildDataControls.Count) != null)
            {
                var parentControlDefinition = ParentRow.GridViewDataControl.ChildTableDefinitions.ElementAt(ParentRow.ChildDataControls.Count);

                this.TableDefinition.CopyPropertiesFrom(parentControlDefinition);

                if(parentControlDefinition.Relation != null && !parentControlDefinition.Relation.IsSelfReference)
                {
                    // The definition's Owner is set to this grid only for relations that are not
                    // self-referencing.
                    parentControlDefinition.Owner = this;
                }

                this.InitializeItemsSourceFromTableDefinition(parentControlDefinition);

                // Registering here raises the row's child count, so the next sibling grid picks
                // the next definition.
                ParentRow.ChildDataControls.Add(this);
            }
        }

        /// <summary>
        /// Without a relation the definition's DataSource is used as is. With one, the parent items
        /// come from the owner grid for a self-reference, or from the parent row's grid otherwise.
        /// A definition DataSource replaces them with a new collection over its transformed source,
        /// and the relation then derives the items for the parent row's DataContext.
        /// </summary>
        internal void InitializeItemsSourceFromTableDefinition(TableDefinition definition)
        {
            object dataSource = definition.DataSource;

            RelationBase relation = definition.Relation as RelationBase;
            if (relation != null)
            {
                DataItemCollection parentDataItems = null;

                if (relation.IsSelfReference)
                {
                    GridViewDataControl parentDataControl = definition.Owner as GridViewDataControl;
                    if (parentDataControl != null)
                    {
                        parentDataItems = parentDataControl.Items;
                    }
                }
                else
                {
                    // This branch reads ParentRow, which CreateChildTables assigns before calling
                    // this method.
                    parentDataItems = this.ParentRow.GridViewDataControl.Items;
                }

                if(definition.DataSource != null)
                {
                    parentDataItems = new DataItemCollection();
                    parentDataItems.SetItemsSource(this.TransformItemsSource(definition.DataSource));
                }    

                dataSource = relation.GetDataSource(this.ParentRow.DataContext, parentDataItems);
            }

            this.ItemsSource = dataSource;
        }

        internal virtual void OnDeleting(GridViewDeletingEventArgs args)
        {
            // The RoutedEvent is assigned before raising; the args are created in this file
            // without it.
            args.RoutedEvent = GridViewDataControl.DeletingEvent;
            base.RaiseEvent(args);
        }

        internal virtual void OnDeleted(GridViewDeletedEventArgs args)
        {
            args.RoutedEvent = GridViewDataControl.DeletedEvent;
            this.RaiseEvent(args);
        }

        internal bool TryDeleteSelectedItems()
        {
            // Passing null asks whether the current selection may be deleted.
            if (this.GetCanExecuteDelete(null))
            {
                this.DeleteSelectedItems();
                return true;
            }

            return false;
        }

        internal bool TryDeleteItem(object item)
        {
            // Returns true only when deletion is allowed and no Deleting handler cancels; Deleted
            // is raised after the item is removed.
            if (this.GetCanExecuteDelete(item))
            {
                GridViewDeletingEventArgs eventArgs = new GridViewDeletingEventArgs(this, new[] { item });
                this.OnDeleting(eventArgs);
                if (!eventArgs.Cancel)
                {
                    this.DeleteItems(new[] { item });
                    GridViewDeletedEventArgs deletedArgs = new GridViewDeletedEventArgs(this, new[] { item });
                    this.OnDeleted(deletedArgs);
                    return true;
                }

                return false;
            }

            return false;
        }

        private void DeleteSelectedItems()
        {
            // The same selection snapshot is handed to the Deleting handlers, to DeleteItems and
            // to the Deleted handlers.
            var selectedItemsCopy = this.SelectedItems.ToReadOnlyCollection();
            GridViewDeletingEventArgs eventArgs = new GridViewDeletingEventArgs(this, selectedItemsCopy);
            this.OnDeleting(eventArgs);
            if (!eventArgs.Cancel)
            {
                this.DeleteItems(selectedItemsCopy);
                GridViewDeletedEventArgs deletedArgs = new GridViewDeletedEventArgs(this, selectedItemsCopy);
                this.OnDeleted(deletedArgs);
            }
        }

        /// <summary>
        /// Deletes the specified items.
        /// </summary>
        /// <param name="itemsToDelete">The items to delete.</param>
        internal virtual void DeleteItems(IEnumerable<object> itemsToDelete)
        {
            // Aggregates are recalculated only if the sequence yielded at least one item; an empty
            // sequence changes nothing.
            bool anyItemWasDeleted = false;

            foreach (var item in itemsToDelete)
            {
                anyItemWasDeleted = true;

                this.Items.Remove(item);
            }

            if (anyItemWasDeleted)
            {
                this.CalculateAggregates();
            }

        }

        private void RefreshNonAutoGeneratedColumnsDataRelatedProperties()
        {
            foreach (var column in this.InternalColumns.OfType<GridViewColumn>().Where(column => !column.IsAutoGenerated))
            {
                column.RefreshDataRelatedProperties();
            }
        }

        /// <summary>
        /// Initialize the DisplayIndexes for the Columns of this GridView
        /// </summary>
        internal void InitializeDisplayIndex()
        {
            this.InternalColumns.InitializeDisplayIndexes();
            // FrozenColumnCount is coerced after the indexes are rebuilt so its value is
            // re-checked against the new column layout.
            this.CoerceValue(GridViewDataControl.FrozenColumnCountProperty);
        }

        private void UninitializeDisplayIndexes()
        {
            this.InternalColumns.ClearDisplayIndexMap();
        }

        #endregion Methods
        #region Layout

        #region Overrides

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The generator is recreated and ItemsHost cleared before the base call so nothing
            // from the old template is reused.
            this.RecreateItemContainerGenerator();
            ItemsHost = null;

            // Detaches from the previous presenter's SizeChanged before the template changes; the
            // field is set to null further down.
            if (this.internalScrollContentPresenter != null)
            {
                this.internalScrollContentPresenter.SizeChanged -= this.OnInternalScrollContentPresenterSizeChanged;
            }

            base.OnApplyTemplate();

            // Column descriptors were initialized before before GridView was loaded, so column binding in column descriptors should be also initialized in OnApplyTemplate.
            // For controls inside of DataTemplate in the column cell binding should not be updated.
            foreach (var columnDescriptor in this.GroupDescriptors.OfType<ColumnGroupDescriptor>())
            {
                var bindingExpression = columnDescriptor.ReadLocalValue(ColumnGroupDescriptor.ColumnProperty) as BindingExpression;
                // Only a local binding whose ElementName equals this grid's Name is replaced, with
                // a copy bound directly to this grid.
                if (bindingExpression != null && bindingExpression.ParentBinding != null && bindingExpression.ParentBinding.ElementName == this.Name)
                {
                    BindingOperations.SetBinding(columnDescriptor, ColumnGroupDescriptor.ColumnProperty, this.GetBindingForColumnDescriptor(bindingExpression));
                }
            }

            foreach (var columnDescriptor in this.SortDescriptors.OfType<ColumnSortDescriptor>())
            {
                var bindingExpression = columnDescriptor.ReadLocalValue(ColumnSortDescriptor.ColumnProperty) as BindingExpression;
                if (bindingExpression != null && bindingExpression.ParentBinding != null && bindingExpression.ParentBinding.ElementName == this.Name)
                {
                    BindingOperations.SetBinding(columnDescriptor, ColumnSortDescriptor.ColumnProperty, this.GetBindingForColumnDescriptor(bindingExpression));
                }
            }

            // Row references are cleared on the old header, footer and new rows before the new
            // template parts are looked up and linked.
            this.ClearRowReferences(this.HeaderRow);
            this.ClearRowReferences(this.FooterRow);
            this.ClearRowReferences(this.NewRow);

            this.HeaderRow = this.GetTemplateChild("PART_HeaderRow") as GridViewHeaderRow;
            this.FooterRow = this.GetTemplateChild("PART_FooterRow") as GridViewFooterRow;
            this.NewRow = this.GetTemplateChild("PART_AddNewRow") as GridViewNewRow;
            this.GroupPanel = this.GetTemplateChild("PART_GroupPanel") as GridViewGroupPanel;

            this.EnsureDragDropController();

            this.SetRowReferences(this.HeaderRow, this);
            this.SetRowReferences(this.FooterRow, this);
            this.SetRowReferences(this.NewRow, this);

            this.internalScrollContentPresenter = null;
            this.internalScrollHost = null;

            // Row tracking state is reset together with the scroll controls for the new template.
            this.rowTrackingRoot.Clear();

            this.EnsureInternalScrollControls();

            ItemsScrollViewer = (GridViewScrollViewer)this.GetTemplateChild(ItemsScrollViewerPartName);

            this.UpdateScrollViewer();

            ItemsHost = this.GetTemplateChild("PART_GridViewVirtualizingPanel") as Panel;

            this.InitializeGroupCount();

            this.WireUpEvents();

            ChangeVisualState(false);

            // Runs the column-width actions collected in initColumnWidthActions now that the
            // template parts exist.
            this.ExecuteScheduledColumnWidthInits();

            this.CreateChildTables();

            // The visual state follows IsBusy: Busy or Idle.
            if (this.IsBusy)
            {
                GridVisualStates.GoToState(this, true, new string[] { "Busy" });
            }
            else
            {
                GridVisualStates.GoToState(this, true, new string[] { "Idle" });
            }

            // A pending Bind runs with NewDataSource and the flag is reset, so it happens once per
            // pending request.
            if (this.shouldBind)
            {
                this.Bind(this.NewDataSource);
                this.shouldBind = false;
            }

            this.AddHandler(GridViewGroupPanelCell.RequestGroupActionEvent, new EventHandler<RequestGroupActionEventArgs>(OnGroupPanelCellRequestGroupAction));
            this.AddHandler(SelectionKeyEvent, new RoutedEventHandler(SelectionKeyPressed));
            // ControlLoaded turns true only after the handlers above are attached.
            this.ControlLoaded = true;

            bool any = false;

            foreach(GridViewColumn column in this.Columns)
            {
                // Columns that have no DataControl yet are attached to this grid.
                if(column.DataControl == null)
                {
                    column.DataControl = this;
                }

                if (this.AlternationCount > 1 && !column.IsAutoGenerated)
                {
                    if (column.Width.IsStar)
                    {
                        any = true;
                    }
                }
            }

            if(any)
            {
                this.InternalColumns.InvalidateColumnWidthsCalculation();
            }
        }

        /// <summary>
        /// Copies the original binding's path, converter, formatting, mode and validation settings,
        /// but uses this grid as Source instead of an element name.
        /// </summary>
        private Binding GetBindingForColumnDescriptor(BindingExpression be)
        {
            Binding b = new Binding() { Source = this };

            b.Converter = be.ParentBinding.Converter;
            b.ConverterCulture = be.ParentBinding.ConverterCulture;
            b.ConverterParameter = be.ParentBinding.ConverterParameter;
            b.Path = be.ParentBinding.Path;
            b.TargetNullValue = be.ParentBinding.TargetNullValue;
            b.FallbackValue = be.ParentBinding.FallbackValue;
            b.Mode = be.ParentBinding.Mode;
            b.UpdateSourceTrigger = be.ParentBinding.UpdateSourceTrigger;
            b.StringFormat = be.ParentBinding.StringFormat;
            b.BindsDirectlyToSource = be.ParentBinding.BindsDirectlyToSource;
            b.NotifyOnValidationError = be.ParentBinding.NotifyOnValidationError;
            b.ValidatesOnDataErrors = be.ParentBinding.ValidatesOnDataErrors;
            b.ValidatesOnExceptions = be.ParentBinding.ValidatesOnExceptions;

            return b;
        }

        /// <summary>
        /// Runs each queued action in order, then clears the list so they do not run again on the
        /// next template application.
        /// </summary>
        private void ExecuteScheduledColumnWidthInits()
        {
            foreach(Action action in this.initColumnWidthActions)
            {
                action();
            }

            this.initColumnWidthActions.Clear();
        }

        #endregion Overrides

        #endregion Layout

        #region Implementation of IScrollingService

        /// <summary>
        /// Set to true at the end of OnApplyTemplate.
        /// </summary>
        internal bool ControlLoaded { get; private set; }

        #endregion Implementation of IScrollingService

        #region Properties
        internal double RowPanelHeight
        {
            get;
            set;
        }

        #endregion Properties
    }
}
