using System;
using System.Collections;
using System.Globalization;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The output formats of the grid export.
    /// </summary>
    public enum ExportFormat
    {
        Csv,
        ExcelML,
        Html,
        Text
    }

    /// <summary>
    /// The elements the export writes, each announced by ElementExporting.
    /// </summary>
    public enum ExportElement
    {
        Cell,
        CommonColumnHeader,
        CommonColumnHeadersRow,
        FooterCell,
        FooterRow,
        GroupFooterCell,
        GroupFooterRow,
        GroupHeaderCell,
        GroupHeaderRow,
        GroupIndentCell,
        HeaderCell,
        HeaderRow,
        Row,
        Table
    }

    /// <summary>
    /// Options of <see cref="GridView.GridViewDataControl.Export"/>.
    /// </summary>
    public class GridViewExportOptions
    {
        private CultureInfo culture;

        public GridViewExportOptions()
        {
            this.ShowColumnHeaders = true;
        }

        public ExportFormat Format { get; set; }

        /// <summary>
        /// The items to export; null exports the grid's own items (or groups).
        /// </summary>
        public IEnumerable Items { get; set; }

        public bool ShowColumnHeaders { get; set; }

        public bool ShowColumnFooters { get; set; }

        public bool ShowGroupFooters { get; set; }

        public CultureInfo Culture
        {
            get { return this.culture; }
            set { this.culture = value; }
        }

        /// <summary>
        /// The culture values are formatted with: the set one, else the current culture.
        /// </summary>
        public CultureInfo ActualCulture
        {
            get { return this.culture ?? CultureInfo.CurrentCulture; }
        }
    }

    /// <summary>
    /// Export options with the CSV delimiters.
    /// </summary>
    public class GridViewCsvExportOptions : GridViewExportOptions
    {
        public const string DefaultColumnDelimiter = ",";

        public GridViewCsvExportOptions()
        {
            this.Format = ExportFormat.Csv;
        }

        public string ColumnDelimiter { get; set; }

        public string RowDelimiter { get; set; }

        /// <summary>
        /// The set column delimiter, or "," when none is set.
        /// </summary>
        public string EffectiveColumnDelimiter
        {
            get { return string.IsNullOrEmpty(this.ColumnDelimiter) ? DefaultColumnDelimiter : this.ColumnDelimiter; }
        }

        /// <summary>
        /// The set row delimiter, or the new line when none is set.
        /// </summary>
        public string EffectiveRowDelimiter
        {
            get { return string.IsNullOrEmpty(this.RowDelimiter) ? Environment.NewLine : this.RowDelimiter; }
        }
    }

    /// <summary>
    /// An element of a merged header row that the export writes.
    /// </summary>
    public interface IExportableElement
    {
        object Content { get; }

        int ExportedElementColumnSpan { get; }
    }

    /// <summary>
    /// A column that the export writes.
    /// </summary>
    public interface IExportableColumn
    {
        string DataFormatString { get; }

        double ExportedElementWidth { get; }

        /// <summary>
        /// The cell value of a data item, or the header/footer content for an <see cref="ExportElement"/>.
        /// </summary>
        object GetCellContent(object item);
    }

    /// <summary>
    /// Turns a binding format into a composite format string.
    /// </summary>
    public static class BindingToExpressionHelper
    {
        /// <summary>
        /// "{0:N2}" stays as it is; "N2" becomes "{0:N2}"; null or empty becomes "{0}".
        /// </summary>
        public static string PrepareStringFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return "{0}";
            }

            if (format.Contains("{0"))
            {
                return format;
            }

            return "{0:" + format + "}";
        }
    }
}
