/*
 * Row containers for a grid, with visual states chosen through GridVisualStates, which tries state
 * names in order and stops at the first one the template defines. RadRowItem holds the item and
 * its selected and current flags, and a change to either flag updates the visual states.
 * GridViewRowItem adds indent, a cell list rebuilt to match the visible columns, and grid-line
 * borders, and it exposes itself to the grid's virtualization through IVirtualizedContainer, whose
 * Clear hands the row back to the owner grid. GridViewRow binds the row to an item in PrepareRow
 * and resets it for reuse in ClearRow. It also tracks edit mode, row and cell validity, details,
 * and the child content created on expand, and that expand handling is skipped while a suspend
 * counter is above zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A row container bound to one item.
    /// </summary>
    public abstract class RadRowItem : Control
    {
        /// <summary>
        /// A change to IsSelected or IsCurrent runs ChangeVisualState with transitions, so the
        /// template follows either flag with no extra call.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(RadRowItem), new PropertyMetadata(false, OnVisualPropertyChanged));

        public static readonly DependencyProperty IsCurrentProperty =
            DependencyProperty.Register("IsCurrent", typeof(bool), typeof(RadRowItem), new PropertyMetadata(false, OnVisualPropertyChanged));

        /// <summary>
        /// Item has no change callback, so setting it alone does not touch cells or visual states;
        /// PrepareRow prepares the cells separately.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(object), typeof(RadRowItem), new PropertyMetadata(null));

        public object Item
        {
            get { return this.GetValue(ItemProperty); }
            set { this.SetValue(ItemProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        public bool IsCurrent
        {
            get { return (bool)this.GetValue(IsCurrentProperty); }
            set { this.SetValue(IsCurrentProperty, value); }
        }

        /// <summary>
        /// Moves the row to the visual states of its current values.
        /// </summary>
        protected internal virtual void ChangeVisualState(bool useTransitions)
        {
            // Each call passes a single name, so if the template lacks that state the row stays in
            // whatever state it had for that flag.
            GridView.GridVisualStates.GoToState(this, useTransitions, this.IsSelected ? "Selected" : "Unselected");
            GridView.GridVisualStates.GoToState(this, useTransitions, this.IsCurrent ? "Current" : "NotCurrent");
        }

        /// <summary>
        /// The callback is shared by both flag properties, and the cast assumes the value was set
        /// on a RadRowItem.
        /// </summary>
        private static void OnVisualPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadRowItem)d).ChangeVisualState(true);
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Moves a control to the first of the given visual states that its template defines.
    /// </summary>
    internal static class GridVisualStates
    {
        /// <summary>
        /// Names are tried in the order given and the loop stops at the first one for which
        /// VisualStateManager.GoToState returns true, so later names act as fallbacks. If no name
        /// matches, or the array is empty, the control keeps its current state.
        /// </summary>
        public static void GoToState(Control control, bool useTransitions, params string[] stateNames)
        {
            foreach (string stateName in stateNames)
            {
                if (VisualStateManager.GoToState(control, stateName, useTransitions))
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Base of every grid row: cells, indent and recycling.
    /// </summary>
    public abstract class GridViewRowItem : RadRowItem, IVirtualizedContainer
    {
        /// <summary>
        /// Width added per indent level: IndentLevel 3 gives an IndentWidth of 3 * 20 = 60 in
        /// SetNonColumnElementsWidth.
        /// </summary>
        private const double IndentStep = 20;

        /// <summary>
        /// IndentLevel has no change callback, so IndentWidth follows it only when
        /// SetNonColumnElementsWidth is called.
        /// </summary>
        public static readonly DependencyProperty IndentLevelProperty =
            DependencyProperty.Register("IndentLevel", typeof(int), typeof(GridViewRowItem), new PropertyMetadata(0));

        public static readonly DependencyProperty IndentWidthProperty =
            DependencyProperty.Register("IndentWidth", typeof(double), typeof(GridViewRowItem), new PropertyMetadata(0d));

        /// <summary>
        /// The row owns these cells and keeps them across items; EnsureCells recreates them only
        /// when the number of visible columns changes.
        /// </summary>
        private readonly ObservableCollection<FrameworkElement> cells = new ObservableCollection<FrameworkElement>();

        public int IndentLevel
        {
            get { return (int)this.GetValue(IndentLevelProperty); }
            set { this.SetValue(IndentLevelProperty, value); }
        }

        /// <summary>
        /// The width of the indent before the cells (group levels); set by <see cref="SetNonColumnElementsWidth"/>.
        /// </summary>
        public double IndentWidth
        {
            get { return (double)this.GetValue(IndentWidthProperty); }
            private set { this.SetValue(IndentWidthProperty, value); }
        }

        public ObservableCollection<FrameworkElement> Cells
        {
            get { return this.cells; }
        }

        /// <summary>
        /// PrepareRow sets this, and the grid-dependent methods below return or skip their work
        /// while it is null.
        /// </summary>
        public GridViewDataControl GridViewDataControl { get; internal set; }

        public bool HasHierarchy { get; set; }

        /// <summary>
        /// PrepareRow sets this to true, and nothing in this class sets it back.
        /// </summary>
        internal bool ShouldRaiseLoaded { get; set; }

        internal void SetNonColumnElementsWidth()
        {
            // Recomputed from IndentLevel on every call, so level 2 gives 40.
            this.IndentWidth = this.IndentLevel * IndentStep;
        }

        /// <summary>
        /// Rebuilds the cells for the grid's visible columns in display order.
        /// </summary>
        internal IList<GridViewColumn> EnsureCells(GridViewDataControl grid, Func<GridViewColumn, FrameworkElement> createCell)
        {
            // Only visible columns, sorted by DisplayIndex, so cell i lines up with columns[i] in
            // the returned list, which PrepareRow relies on.
            var columns = grid.Columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            // Only the count is compared. If a different column set of the same size becomes
            // visible (hide one column and show another, five cells before and after), the
            // existing cells are kept and the caller re-prepares them for the new columns.
            if (this.cells.Count != columns.Count)
            {
                // Clear and the following Adds each raise collection change notifications, so
                // anything bound to Cells sees a reset followed by one add per column.
                this.cells.Clear();
                foreach (var column in columns)
                {
                    this.cells.Add(createCell(column));
                }
            }

            return columns;
        }

        /// <summary>
        /// Relays a changed grid property to the row and/or its cells.
        /// </summary>
        internal virtual void NotifyPropertyChanged(DependencyObject d, string propertyName, DependencyPropertyChangedEventArgs e, UpdateTarget target)
        {
            // UpdateTarget is tested as flags, so a value combining Rows and Cells runs both
            // branches; d, propertyName and e are not read here.
            if ((target & UpdateTarget.Rows) == UpdateTarget.Rows)
            {
                this.UpdateGridLines();
            }

            if ((target & UpdateTarget.Cells) == UpdateTarget.Cells)
            {
                // Only GridViewCell entries are refreshed, and other elements in Cells are
                // skipped.
                foreach (GridViewCell cell in this.cells.OfType<GridViewCell>())
                {
                    cell.UpdateGridLines();
                }
            }
        }

        /// <summary>
        /// Draws the horizontal grid line below the row when the grid shows horizontal lines.
        /// </summary>
        internal virtual void UpdateGridLines()
        {
            // Before PrepareRow sets the grid there is nothing to read, so the border is left
            // unchanged.
            var grid = this.GridViewDataControl;
            if (grid == null)
            {
                return;
            }

            bool horizontal = grid.GridLinesVisibility == GridLinesVisibility.Horizontal || grid.GridLinesVisibility == GridLinesVisibility.Both;
            // The brush is assigned even when horizontal lines are off; the zero thickness is what
            // hides the line, and a bottom thickness of 1 draws one line under the row.
            this.BorderBrush = grid.HorizontalGridLinesBrush;
            this.BorderThickness = horizontal ? new Thickness(0, 0, 0, 1) : new Thickness(0);
        }

        FrameworkElement IVirtualizedContainer.Container
        {
            get { return this; }
        }

        Type IVirtualizedContainer.ContainerType
        {
            get { return this.GetType(); }
        }

        /// <summary>
        /// The recycler reads this through the interface, and GridViewRow overrides the virtual
        /// property to keep rows in edit mode from being recycled.
        /// </summary>
        bool IVirtualizedContainer.ShouldNotRecycle
        {
            get { return this.ShouldNotRecycle; }
        }

        /// <summary>
        /// The row only stores this flag for its virtualizing owner and does not read it itself.
        /// </summary>
        bool IVirtualizedContainer.ShouldPrepare { get; set; }

        /// <summary>
        /// Routed through the virtual ClearContainer so subclasses can change what clearing does.
        /// </summary>
        void IVirtualizedContainer.Clear(GridViewDataControl owner)
        {
            this.ClearContainer(owner);
        }

        internal virtual bool ShouldNotRecycle
        {
            get { return false; }
        }

        internal virtual void ClearContainer(GridViewDataControl owner)
        {
            // Hands the row and its current Item back to the owner grid, which is responsible for
            // releasing the container.
            owner.ClearContainerForItemInternal(this, this.Item);
        }
    }

    /// <summary>
    /// A data row: its cells, edit state, validation, details and child grids.
    /// </summary>
    public class GridViewRow : GridViewRowItem
    {
        /// <summary>
        /// Setting this to true creates child content and setting it to false clears it, through
        /// OnIsExpandedChanged, unless handlers are suspended.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GridViewRow), new PropertyMetadata(false, OnIsExpandedChanged));

        public static readonly DependencyProperty IsExpandableProperty =
            DependencyProperty.Register("IsExpandable", typeof(bool), typeof(GridViewRow), new PropertyMetadata(false));

        public static readonly DependencyProperty DetailsVisibilityProperty =
            DependencyProperty.Register("DetailsVisibility", typeof(Visibility), typeof(GridViewRow), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty DetailsTemplateProperty =
            DependencyProperty.Register("DetailsTemplate", typeof(DataTemplate), typeof(GridViewRow), new PropertyMetadata(null));

        public static readonly DependencyProperty HierarchyChildContentProperty =
            DependencyProperty.Register("HierarchyChildContent", typeof(object), typeof(GridViewRow), new PropertyMetadata(null));

        /// <summary>
        /// The public property has only a getter; the value is written solely by UpdateIsValid from
        /// the two private flags, and each change moves the row to the Valid or Invalid state.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(GridViewRow), new PropertyMetadata(true, OnValidityChanged));

        /// <summary>
        /// ChildDataControls returns this list itself, so callers add to it directly, and
        /// ClearHierarchy empties it.
        /// </summary>
        private readonly List<GridViewDataControl> childDataControls = new List<GridViewDataControl>();
        private bool isRowValid = true;
        private bool hasInvalidCells;
        /// <summary>
        /// A nesting counter for SuspendHandlers and ResumeHandlers; above zero, IsExpanded changes
        /// are ignored.
        /// </summary>
        private int suspendCount;

        static GridViewRow()
        {
            // Makes the default style lookup use GridViewRow as its key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(typeof(GridViewRow)));
        }

        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        public bool IsExpandable
        {
            get { return (bool)this.GetValue(IsExpandableProperty); }
            set { this.SetValue(IsExpandableProperty, value); }
        }

        public Visibility DetailsVisibility
        {
            get { return (Visibility)this.GetValue(DetailsVisibilityProperty); }
            set { this.SetValue(DetailsVisibilityProperty, value); }
        }

        public DataTemplate DetailsTemplate
        {
            get { return (DataTemplate)this.GetValue(DetailsTemplateProperty); }
            set { this.SetValue(DetailsTemplateProperty, value); }
        }

        public object HierarchyChildContent
        {
            get { return this.GetValue(HierarchyChildContentProperty); }
            set { this.SetValue(HierarchyChildContentProperty, value); }
        }

        public IList<GridViewDataControl> ChildDataControls
        {
            get { return this.childDataControls; }
        }

        public bool IsAlternating { get; internal set; }

        public bool IsInEditMode { get; internal set; }

        /// <summary>
        /// Valid when the item has no row-level error and no cell is invalid.
        /// </summary>
        public bool IsValid
        {
            get { return (bool)this.GetValue(IsValidProperty); }
        }

        public bool IsRowValid
        {
            get { return this.isRowValid; }
            // The setter always recomputes IsValid. For example, IsRowValid true with
            // HasInvalidCells true still yields IsValid false.
            set
            {
                this.isRowValid = value;
                this.UpdateIsValid();
            }
        }

        public bool HasInvalidCells
        {
            get { return this.hasInvalidCells; }
            set
            {
                this.hasInvalidCells = value;
                this.UpdateIsValid();
            }
        }

        public IEnumerable DataErrors { get; set; }

        public IEnumerable UserErrors { get; set; }

        /// <summary>
        /// A row in edit mode reports that it must not be recycled.
        /// </summary>
        internal override bool ShouldNotRecycle
        {
            get { return this.IsInEditMode; }
        }

        private void UpdateIsValid()
        {
            // A dependency property callback fires only when the effective value changes, so the
            // visual state switches only when the combined result flips.
            this.SetValue(IsValidProperty, this.isRowValid && !this.hasInvalidCells);
        }

        /// <summary>
        /// Binds the row to the item: its grid, data context and one cell per visible column.
        /// </summary>
        internal virtual void PrepareRow(object item, GridViewDataControl grid)
        {
            // Alternation is reset first, and the grid sets it again for the new item.
            this.ClearAlternation();
            this.GridViewDataControl = grid;
            this.Item = item;
            // The data context is the item as well, so bindings in the row template resolve
            // against the item.
            this.DataContext = item;
            this.ShouldRaiseLoaded = true;
            // The factory runs only when the visible column count changed; otherwise the existing
            // cells are reused.
            var columns = this.EnsureCells(grid, column => new GridViewCell());
            // Cell i is prepared for columns[i]. The cast relies on every cell being a
            // GridViewCell, which holds when EnsureCells built them with this factory.
            for (int i = 0; i < columns.Count; i++)
            {
                ((GridViewCell)this.Cells[i]).Prepare(this, columns[i], item);
            }
        }

        /// <summary>
        /// Resets a row for reuse by emptying cell content and item state; GridViewDataControl, the
        /// cells themselves and the selection flags are left as they are.
        /// </summary>
        internal virtual void ClearRow(GridViewDataControl grid)
        {
            foreach (GridViewCell cell in this.Cells.OfType<GridViewCell>())
            {
                cell.Content = null;
                cell.DataContext = null;
            }

            this.ClearAlternation();
            this.Item = null;
            this.DataContext = null;
            this.IsInEditMode = false;
            // The flags are written directly and UpdateIsValid runs once, so IsValid returns to
            // true in a single update rather than one per setter.
            this.isRowValid = true;
            this.hasInvalidCells = false;
            this.UpdateIsValid();
            this.DataErrors = null;
            this.UserErrors = null;
        }

        /// <summary>
        /// The grid sets the alternation (and its background) again for the item the row is prepared for.
        /// </summary>
        private void ClearAlternation()
        {
            this.IsAlternating = false;
            this.ClearValue(BackgroundProperty);
        }

        /// <summary>
        /// False does nothing. True removes the local value so a style or default value applies
        /// again.
        /// </summary>
        internal void ClearIsSelectedProperty(bool clear)
        {
            if (clear)
            {
                this.ClearValue(IsSelectedProperty);
            }
        }

        internal void ClearIsCurrentProperty(bool clear)
        {
            if (clear)
            {
                this.ClearValue(IsCurrentProperty);
            }
        }

        /// <summary>
        /// Each call must be matched by ResumeHandlers; nested suspends need as many resumes.
        /// </summary>
        internal void SuspendHandlers()
        {
            this.suspendCount++;
        }

        internal void ResumeHandlers()
        {
            // Clamped at zero, so extra resumes cannot leave the count negative and block a later
            // suspend; two suspends need two resumes.
            this.suspendCount = Math.Max(0, this.suspendCount - 1);
        }

        private bool HandlersSuspended
        {
            get { return this.suspendCount > 0; }
        }

        /// <summary>
        /// Takes the details template from the grid.
        /// </summary>
        internal void UpdateDetailsProvider()
        {
            // Without a grid the current template is kept.
            if (this.GridViewDataControl != null)
            {
                this.DetailsTemplate = this.GridViewDataControl.RowDetailsTemplate;
            }
        }

        internal void ClearDetailsProvider()
        {
            this.ClearValue(DetailsTemplateProperty);
        }

        /// <summary>
        /// Gives the details the grid's row details visibility unless the item has its own (restored) value.
        /// </summary>
        internal void PropagateRowDetailsStyle()
        {
            // UnsetValue means no local value exists. Once this method sets one, later calls leave
            // it alone even if the grid's RowDetailsVisibility changes, until the local value is
            // cleared.
            if (this.GridViewDataControl != null && this.ReadLocalValue(DetailsVisibilityProperty) == DependencyProperty.UnsetValue)
            {
                this.DetailsVisibility = this.GridViewDataControl.RowDetailsVisibility;
            }
        }

        /// <summary>
        /// Creates the child grid (or the hierarchy template content) of an expanded row.
        /// </summary>
        internal void PopulateHierarchyContent()
        {
            var grid = this.GridViewDataControl;
            // Runs only for an expanded row that has a grid and no content yet, so repeated calls
            // never replace existing content.
            if (grid == null || !this.IsExpanded || this.HierarchyChildContent != null)
            {
                return;
            }

            if (grid.HierarchyChildTemplate != null || grid.HierarchyChildTemplateSelector != null)
            {
                // A template on the grid wins, and the selector is asked only when no template is
                // set; the selector may still return null.
                var template = grid.HierarchyChildTemplate ?? grid.HierarchyChildTemplateSelector.SelectTemplate(this.Item, this);
                this.HierarchyChildContent = new ContentPresenter { Content = this.Item, ContentTemplate = template };
            }
            else if (grid.ChildTableDefinitions.Count > 0)
            {
                // One new GridViewDataControl per child table definition, stacked vertically.
                var panel = new StackPanel();
                foreach (var definition in grid.ChildTableDefinitions)
                {
                    panel.Children.Add(new GridViewDataControl());
                }

                this.HierarchyChildContent = panel;
            }
        }

        /// <summary>
        /// Clearing the local value returns HierarchyChildContent to its default, so the next
        /// expand builds the content again.
        /// </summary>
        internal void ClearHierarchy()
        {
            this.ClearValue(HierarchyChildContentProperty);
            this.childDataControls.Clear();
        }

        /// <summary>
        /// Shows the expand button only on expandable rows.
        /// </summary>
        internal void ApplyHierarchyExpandButtonStyle()
        {
            // Applied without transitions.
            GridVisualStates.GoToState(this, false, this.IsExpandable ? "Expandable" : "NotExpandable");
        }

        internal void UpdateDisplayOfVisualCues()
        {
            // Re-applies the selection, current and validity states without transitions, for
            // example after a row is prepared.
            this.ChangeVisualState(false);
            GridVisualStates.GoToState(this, false, this.IsValid ? "Valid" : "Invalid");
        }

        internal override void UpdateGridLines()
        {
            // The row's own bottom line is set first, then each cell's lines.
            base.UpdateGridLines();
            foreach (GridViewCell cell in this.Cells.OfType<GridViewCell>())
            {
                cell.UpdateGridLines();
            }
        }

        public GridViewCell GetCellFromPropertyName(string propertyName)
        {
            GridViewCell cell;
            this.TryGetCellFromPropertyName(propertyName, out cell);
            return cell;
        }

        /// <summary>
        /// Matches on the column's data member name and takes the first match; a null or empty name
        /// returns false with a null cell.
        /// </summary>
        public bool TryGetCellFromPropertyName(string propertyName, out GridViewCell cell)
        {
            cell = string.IsNullOrEmpty(propertyName) ? null :
                this.Cells.OfType<GridViewCell>().FirstOrDefault(c => c.DataColumn != null && c.DataColumn.GetDataMemberName() == propertyName);
            return cell != null;
        }

        /// <summary>
        /// Shows a changed item property in its cell (unless the cell is being edited) and re-validates it.
        /// </summary>
        internal void ProcessDataItemPropertyChanged(GridViewDataControl grid, object item, string propertyName)
        {
            // Compared with object.Equals, so a row that has been recycled to another item ignores
            // notifications for the old one.
            if (!object.Equals(this.Item, item))
            {
                return;
            }

            // A null or empty property name means every cell is refreshed.
            IEnumerable<GridViewCell> cells = string.IsNullOrEmpty(propertyName)
                ? this.Cells.OfType<GridViewCell>()
                : this.Cells.OfType<GridViewCell>().Where(c => c.DataColumn != null && c.DataColumn.GetDataMemberName() == propertyName);
            // Iterates over a snapshot, so changes to Cells during the updates do not break the
            // loop.
            foreach (GridViewCell cell in cells.ToList())
            {
                // A cell being edited keeps the editor's value, but its validity is still
                // refreshed.
                if (!cell.IsInEditMode)
                {
                    cell.UpdateCellValue();
                }

                cell.UpdateIsValidState();
            }
        }

        internal void RaiseRowRelatedEditingEvent(RoutedEventArgs args)
        {
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Ends the row edit: no cell stays in edit mode and the row is no longer the grid's edited row.
        /// </summary>
        internal void RowEditFinalize()
        {
            this.SetOutOfEditMode();
            // Recomputed after edit mode ends, so the row reflects the cells' final validity; the
            // setter also updates IsValid.
            this.HasInvalidCells = this.Cells.OfType<GridViewCell>().Any(c => !c.IsValid);
            this.UpdateDisplayOfVisualCues();
        }

        internal void SetOutOfEditMode()
        {
            foreach (GridViewCell cell in this.Cells.OfType<GridViewCell>())
            {
                if (cell.IsInEditMode)
                {
                    cell.IsInEditMode = false;
                    cell.UpdateCellValue();
                }
            }

            this.IsInEditMode = false;
            // The grid's edited row is cleared only when it points to this row, so another row's
            // edit state is left alone.
            if (this.GridViewDataControl != null && this.GridViewDataControl.RowInEditMode == this)
            {
                this.GridViewDataControl.RowInEditMode = null;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Focus is taken only when it is not already inside the row, so a focused cell editor
            // keeps it.
            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
            }

            // A cleared row with no item does not report clicks; the position is given relative to
            // the grid.
            if (this.GridViewDataControl != null && this.Item != null)
            {
                this.GridViewDataControl.OnRowClicked(this, e.GetPosition(this.GridViewDataControl));
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (this.GridViewDataControl != null)
            {
                // Passes the element that was double-clicked along with the row.
                this.GridViewDataControl.RaiseRowActivated(this, e.OriginalSource);
            }
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridViewRow row = (GridViewRow)d;
            // While suspended, IsExpanded can change without creating or clearing child content.
            if (row.HandlersSuspended)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                row.PopulateHierarchyContent();
            }
            else
            {
                row.ClearHierarchy();
            }
        }

        private static void OnValidityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Uses transitions because the change happens while the row is displayed.
            GridVisualStates.GoToState((GridViewRow)d, true, (bool)e.NewValue ? "Valid" : "Invalid");
        }
    }
}
