/*
 * Gives group and sort keys for items by asking the descriptor's grid column for its cell content
 * for the item, so grouping and sorting by a column use the same per-item value; with no column
 * set, every item gets a null key.
 */
using System.ComponentModel;
using System.Windows;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Groups the items by the values of a grid column.
    /// </summary>
    public class ColumnGroupDescriptor : DependencyObject, IGroupDescriptor
    {
        /// <summary>
        /// Registered with no change callback, so setting Column only affects the keys computed
        /// afterwards.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(GridViewColumn), typeof(ColumnGroupDescriptor), new PropertyMetadata(null));

        public GridViewColumn Column
        {
            get { return (GridViewColumn)this.GetValue(ColumnProperty); }
            set { this.SetValue(ColumnProperty, value); }
        }

        public object GetGroupKey(object item)
        {
            return this.Column != null ? this.Column.GetCellContent(item) : null;
        }

        public override string ToString()
        {
            // Formatting through "{0}" turns a null header into an empty string, matching the case
            // with no column.
            return this.Column != null ? string.Format("{0}", this.Column.Header) : string.Empty;
        }
    }

    /// <summary>
    /// Sorts the items by the values of a grid column.
    /// </summary>
    public class ColumnSortDescriptor : DependencyObject, ISortDescriptor
    {
        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(GridViewColumn), typeof(ColumnSortDescriptor), new PropertyMetadata(null));

        public GridViewColumn Column
        {
            get { return (GridViewColumn)this.GetValue(ColumnProperty); }
            set { this.SetValue(ColumnProperty, value); }
        }

        /// <summary>
        /// A plain property, not a dependency property, defaulting to Ascending.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }

        public object GetSortKey(object item)
        {
            return this.Column != null ? this.Column.GetCellContent(item) : null;
        }
    }
}
