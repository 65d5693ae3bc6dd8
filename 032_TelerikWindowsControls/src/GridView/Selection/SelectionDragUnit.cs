namespace Telerik.Windows.Controls.GridView.Selection
{
    /// <summary>
    /// Defines the different selection drag units.
    /// </summary>
    internal enum SelectionDragUnit
    {
        /// <summary>
        /// No drag.
        /// </summary>
        None,

        /// <summary>
        /// Rows.
        /// </summary>
        Row,

        /// <summary>
        /// Cells.
        /// </summary>
        Cell
    }
}
