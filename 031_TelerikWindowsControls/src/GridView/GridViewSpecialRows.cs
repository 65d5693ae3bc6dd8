/*
 * Builds the grid's non-data rows and cells: group headers and footers, the column header and
 * footer rows, the new-item row and the group panel. Header, footer and group footer rows rebuild
 * their cells in Refresh from the owning GridViewDataControl's columns and indent them by its
 * ExpanderWidth. GridViewHeaderRow passes the same ordered column list to CommonHeaderPresenter,
 * which lays out the merged column-group headers level by level. Clicks on group headers and on
 * the new row become calls on the grid. Group panel cells instead raise a bubbling routed event
 * that an ancestor handles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The header row of a group among the flattened rows; a click toggles the group.
    /// </summary>
    public class GroupHeaderRow : GridViewRowItem
    {
        /// <summary>
        /// Defaults to false. A click then sets it from the grid's own expanded state rather than
        /// flipping it locally.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GroupHeaderRow), new PropertyMetadata(false));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(GroupHeaderRow), new PropertyMetadata(null));

        static GroupHeaderRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupHeaderRow), new FrameworkPropertyMetadata(typeof(GroupHeaderRow)));
        }

        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// When this is null, or the row has no grid, a click neither toggles anything nor marks
        /// the event handled.
        /// </summary>
        public IGroup Group { get; internal set; }

        internal override void ClearContainer(GridViewDataControl owner)
        {
            owner.ClearContainerForGroupOverrideInternal(this, this.Item);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (this.GridViewDataControl != null && this.Group != null)
            {
                // The grid's state decides the direction, not IsExpanded, so a stale property
                // value cannot invert the toggle.
                if (this.GridViewDataControl.IsGroupExpanded(this.Group))
                {
                    this.GridViewDataControl.CollapseGroup(this.Group);
                }
                else
                {
                    this.GridViewDataControl.ExpandGroup(this.Group);
                }

                // Read back after the call so the property matches whatever the grid actually did.
                this.IsExpanded = this.GridViewDataControl.IsGroupExpanded(this.Group);
                // Marking the event handled stops the bubbling click from reaching outer handlers
                // as well.
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// The container the grid makes for a group item.
    /// </summary>
    public class GridViewGroupRow : GroupHeaderRow
    {
        static GridViewGroupRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewGroupRow), new FrameworkPropertyMetadata(typeof(GridViewGroupRow)));
        }
    }

    /// <summary>
    /// The footer row of a group: each column's aggregates over the group.
    /// </summary>
    public class GridViewGroupFooterRow : GridViewRowItem
    {
        static GridViewGroupFooterRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewGroupFooterRow), new FrameworkPropertyMetadata(typeof(GridViewGroupFooterRow)));
        }

        public IGroup Group { get; internal set; }

        /// <summary>
        /// The grid and group must be set before Refresh, which returns early while either is null.
        /// </summary>
        internal void Prepare(GridViewDataControl grid, IGroup group)
        {
            this.GridViewDataControl = grid;
            this.Group = group;
            this.ShouldRaiseLoaded = true;
            this.Refresh();
        }

        internal void Refresh()
        {
            var grid = this.GridViewDataControl;
            if (grid == null || this.Group == null)
            {
                return;
            }

            // Leaves room at the left equal to the grid's expander width before the first cell.
            this.Padding = new Thickness(grid.ExpanderWidth, 0, 0, 0);
            // EnsureCells creates a GridViewFooterCell per column through the factory and returns
            // those columns. The loop then casts Cells[i], relying on cell i belonging to column
            // i.
            var columns = this.EnsureCells(grid, column => new GridViewFooterCell());
            for (int i = 0; i < columns.Count; i++)
            {
                var cell = (GridViewFooterCell)this.Cells[i];
                cell.Column = columns[i];
                columns[i].ApplyWidth(cell);
                // Joins the formatted value of each aggregate result for this group with ", ".
                // Results formatted "12" and "3.5" give "12, 3.5"; a column with no results gets
                // an empty string.
                cell.Content = string.Join(", ", columns[i].GetAggregateResults(this.Group).Select(r => string.Format("{0}", r.FormattedValue)).ToArray());
            }
        }

        internal override void ClearContainer(GridViewDataControl owner)
        {
            // Cleared through the same grid hook as group header rows.
            owner.ClearContainerForGroupOverrideInternal(this, this.Item);
        }
    }

    /// <summary>
    /// A column header cell; a click sorts by the column.
    /// </summary>
    public class GridViewHeaderCell : ContentControl
    {
        static GridViewHeaderCell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewHeaderCell), new FrameworkPropertyMetadata(typeof(GridViewHeaderCell)));
        }

        public GridViewColumn Column { get; internal set; }
    }

    /// <summary>
    /// A column footer (or group footer) cell.
    /// </summary>
    public class GridViewFooterCell : ContentControl
    {
        static GridViewFooterCell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewFooterCell), new FrameworkPropertyMetadata(typeof(GridViewFooterCell)));
        }

        public GridViewColumn Column { get; internal set; }
    }

    /// <summary>
    /// The column header row; it holds the merged headers of the column groups.
    /// </summary>
    public class GridViewHeaderRow : GridViewRowItem
    {
        static GridViewHeaderRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewHeaderRow), new FrameworkPropertyMetadata(typeof(GridViewHeaderRow)));
        }

        public GridViewHeaderRow()
        {
            this.CommonHeaderPresenter = new CommonHeaderPresenter();
        }

        public CommonHeaderPresenter CommonHeaderPresenter { get; private set; }

        /// <summary>
        /// Rebuilds the header cells and the merged headers from the grid's columns.
        /// </summary>
        internal void Refresh()
        {
            var grid = this.GridViewDataControl;
            if (grid == null)
            {
                return;
            }

            this.Padding = new Thickness(grid.ExpanderWidth, 0, 0, 0);
            // Only visible columns, ordered by DisplayIndex. Columns with DisplayIndex 2, 0 and 1
            // appear as the second, third and first.
            var columns = grid.Columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            // Unlike the footer rows, header cells are thrown away and created anew on every
            // refresh.
            this.Cells.Clear();
            foreach (var column in columns)
            {
                var cell = new GridViewHeaderCell { Column = column, Content = column.Header };
                column.ApplyWidth(cell);
                this.Cells.Add(cell);
            }

            // Receives the same filtered, ordered list, so merged spans line up by position with
            // the header cells just built.
            this.CommonHeaderPresenter.Update(grid.ColumnGroups, columns);
        }
    }

    /// <summary>
    /// The column footer row.
    /// </summary>
    public class GridViewFooterRow : GridViewRowItem
    {
        static GridViewFooterRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewFooterRow), new FrameworkPropertyMetadata(typeof(GridViewFooterRow)));
        }

        internal void Refresh()
        {
            var grid = this.GridViewDataControl;
            if (grid == null)
            {
                return;
            }

            this.Padding = new Thickness(grid.ExpanderWidth, 0, 0, 0);
            var columns = this.EnsureCells(grid, column => new GridViewFooterCell());
            for (int i = 0; i < columns.Count; i++)
            {
                var cell = (GridViewFooterCell)this.Cells[i];
                cell.Column = columns[i];
                columns[i].ApplyWidth(cell);
                // Shows the column's Footer value as is, with no aggregation.
                cell.Content = columns[i].Footer;
            }
        }
    }

    /// <summary>
    /// The "click here to add a new item" row: a click adds an item through the items' editable view and edits it here.
    /// </summary>
    public class GridViewNewRow : GridViewRow
    {
        static GridViewNewRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewNewRow), new FrameworkPropertyMetadata(typeof(GridViewNewRow)));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Outside edit mode a click only starts an insert and skips the base handling. While
            // editing, the row behaves as an ordinary row.
            if (this.GridViewDataControl != null && !this.IsInEditMode)
            {
                this.GridViewDataControl.BeginInsert();
                e.Handled = true;
                return;
            }

            base.OnMouseLeftButtonDown(e);
        }
    }

    /// <summary>
    /// Shows the row details.
    /// </summary>
    public class DetailsPresenter : ContentControl
    {
        static DetailsPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DetailsPresenter), new FrameworkPropertyMetadata(typeof(DetailsPresenter)));
        }
    }

    /// <summary>
    /// The grid's items scroll viewer.
    /// </summary>
    public class GridViewScrollViewer : ScrollViewer
    {
    }

    /// <summary>
    /// The merged headers of the column groups, one row per group level; <see cref="HeaderRows"/> shows them, each
    /// group's header as wide as the columns it spans.
    /// </summary>
    public class CommonHeaderPresenter : Control
    {
        /// <summary>
        /// One list of spans per group level, top level first. headerRows holds the matching visual
        /// panel for each level at the same index.
        /// </summary>
        private readonly List<List<HeaderSpan>> rows = new List<List<HeaderSpan>>();
        private readonly ObservableCollection<FrameworkElement> headerRows = new ObservableCollection<FrameworkElement>();

        static CommonHeaderPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommonHeaderPresenter), new FrameworkPropertyMetadata(typeof(CommonHeaderPresenter)));
        }

        /// <summary>
        /// The number of group levels above the column headers.
        /// </summary>
        public int RowCount
        {
            get { return this.rows.Count; }
        }

        public ObservableCollection<FrameworkElement> HeaderRows
        {
            get { return this.headerRows; }
        }

        public IEnumerable<IExportableElement> GetExportableCellsAtRow(int rowIndex)
        {
            // An index outside the built levels yields an empty sequence rather than throwing.
            return rowIndex >= 0 && rowIndex < this.rows.Count ? this.rows[rowIndex].Cast<IExportableElement>() : Enumerable.Empty<IExportableElement>();
        }

        /// <summary>
        /// Each column lies under the path of groups down to the group its ColumnGroupName names;
        /// neighbouring columns under the same group at a level share one merged cell.
        /// </summary>
        internal void Update(IEnumerable<GridViewColumnGroup> groups, IList<GridViewColumn> columns)
        {
            // Both collections are cleared, so each call replaces the previous layout entirely.
            this.rows.Clear();
            this.headerRows.Clear();
            // Each column gets its path from a root group down to the group its ColumnGroupName
            // names. An empty name, or a name not found, gives an empty path.
            var paths = columns.Select(c => FindPath(groups, c.ColumnGroupName) ?? new List<GridViewColumnGroup>()).ToList();
            // The number of levels is the longest path. With no columns, or no column in any
            // group, no rows are built.
            int depth = paths.Count == 0 ? 0 : paths.Max(p => p.Count);
            for (int level = 0; level < depth; level++)
            {
                var row = new List<HeaderSpan>();
                HeaderSpan last = null;
                for (int i = 0; i < paths.Count; i++)
                {
                    // A column whose path is shorter than this level has no group here and gets a
                    // blank span.
                    GridViewColumnGroup group = level < paths[i].Count ? paths[i][level] : null;
                    // Only neighbouring columns merge, and blank spans never merge. With paths
                    // [G1], [G1], [] and widths 50, 80, 40, level 0 holds G1 spanning 2 columns at
                    // width 130, then a blank span of width 40. G1 columns split by another column
                    // would form two separate spans.
                    if (last != null && group != null && last.Group == group)
                    {
                        last.ExportedElementColumnSpan++;
                    }
                    else
                    {
                        last = new HeaderSpan(group);
                        row.Add(last);
                    }

                    // The span's width is the sum of the CellWidth of every column it covers.
                    last.Width += columns[i].CellWidth;
                }

                this.rows.Add(row);
                // Each level becomes one horizontal strip of header cells placed side by side.
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                foreach (HeaderSpan span in row)
                {
                    panel.Children.Add(span.CreateHeader());
                }

                this.headerRows.Add(panel);
            }
        }

        /// <summary>
        /// Depth-first search in collection order that returns the first group with the given name.
        /// A name used twice resolves to the first match found.
        /// </summary>
        private static List<GridViewColumnGroup> FindPath(IEnumerable<GridViewColumnGroup> groups, string name)
        {
            // The null check on groups also ends recursion into a group whose ChildGroups is null.
            if (string.IsNullOrEmpty(name) || groups == null)
            {
                return null;
            }

            foreach (var group in groups)
            {
                if (group.Name == name)
                {
                    // A group matching the name is returned before its own children are searched.
                    return new List<GridViewColumnGroup> { group };
                }

                var childPath = FindPath(group.ChildGroups, name);
                if (childPath != null)
                {
                    // Each parent is prepended on the way back up, so the finished path runs from
                    // root to match.
                    childPath.Insert(0, group);
                    return childPath;
                }
            }

            return null;
        }

        /// <summary>
        /// One merged header cell at one level. Content is the group's Header, or null for a blank
        /// span.
        /// </summary>
        private class HeaderSpan : IExportableElement
        {
            public HeaderSpan(GridViewColumnGroup group)
            {
                this.Group = group;
                // Starts at one column; Update increments it for each neighbouring column under
                // the same group.
                this.ExportedElementColumnSpan = 1;
            }

            public GridViewColumnGroup Group { get; private set; }

            public object Content
            {
                get { return this.Group != null ? this.Group.Header : null; }
            }

            public int ExportedElementColumnSpan { get; set; }

            public double Width { get; set; }

            public FrameworkElement CreateHeader()
            {
                // Width comes from the widths accumulated in Update, so the cell spans exactly its
                // columns.
                var header = new GridViewHeaderCell { Width = this.Width, Content = this.Content };
                if (this.Group != null)
                {
                    // The template is copied even when null. The Style is replaced only when the
                    // group sets one, otherwise the default header style stays.
                    header.ContentTemplate = this.Group.HeaderTemplate;
                    if (this.Group.HeaderStyle != null)
                    {
                        header.Style = this.Group.HeaderStyle;
                    }
                }

                return header;
            }
        }
    }

    /// <summary>
    /// What a group panel cell asks the grid to do with its group.
    /// </summary>
    public enum GroupAction
    {
        /// <summary>
        /// The only action any cell in this file raises.
        /// </summary>
        Remove
    }

    public class RequestGroupActionEventArgs : RoutedEventArgs
    {
        public RequestGroupActionEventArgs(RoutedEvent routedEvent, object source, object groupDescriptor, GroupAction action)
            : base(routedEvent, source)
        {
            this.GroupDescriptor = groupDescriptor;
            this.Action = action;
        }

        public object GroupDescriptor { get; private set; }

        public GroupAction Action { get; private set; }
    }

    /// <summary>
    /// The panel listing the grid's group descriptors.
    /// </summary>
    public class GridViewGroupPanel : ItemsControl
    {
        static GridViewGroupPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewGroupPanel), new FrameworkPropertyMetadata(typeof(GridViewGroupPanel)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewGroupPanelCell();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already cells are used directly instead of being wrapped.
            return item is GridViewGroupPanelCell;
        }
    }

    /// <summary>
    /// One group descriptor in the group panel; a right click (or Delete) asks to remove it.
    /// </summary>
    public class GridViewGroupPanelCell : ContentControl
    {
        /// <summary>
        /// Bubbles, so the group panel or the grid above it can handle the request for any cell.
        /// </summary>
        public static readonly RoutedEvent RequestGroupActionEvent =
            EventManager.RegisterRoutedEvent("RequestGroupAction", RoutingStrategy.Bubble, typeof(EventHandler<RequestGroupActionEventArgs>), typeof(GridViewGroupPanelCell));

        static GridViewGroupPanelCell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewGroupPanelCell), new FrameworkPropertyMetadata(typeof(GridViewGroupPanelCell)));
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            // Any right button release asks to remove the cell's descriptor, which is taken from
            // DataContext.
            this.RaiseEvent(new RequestGroupActionEventArgs(RequestGroupActionEvent, this, this.DataContext, GroupAction.Remove));
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Delete raises the same request as a right click; every other key passes through
            // unhandled.
            if (e.Key == Key.Delete)
            {
                this.RaiseEvent(new RequestGroupActionEventArgs(RequestGroupActionEvent, this, this.DataContext, GroupAction.Remove));
                e.Handled = true;
            }
        }
    }
}
