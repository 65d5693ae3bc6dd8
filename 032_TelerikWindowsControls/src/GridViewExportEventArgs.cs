namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Provides information for the <see cref="GridViewDataControl.Exporting"/> and <see cref="GridViewDataControl.Exported"/> events.
    /// </summary>
    public class GridViewExportEventArgs : GridViewElementExportingEventArgs
    {
        /// <summary>
        /// This type adds nothing to its base class. The whole-export events pass it so handlers
        /// get the same cancel, value and formatting members as the per-element events.
        /// </summary>
        internal GridViewExportEventArgs(ExportElement element, ExportFormat format, object value, object context)
            : base(element, format, value, context)
        {
        }
    }
}
