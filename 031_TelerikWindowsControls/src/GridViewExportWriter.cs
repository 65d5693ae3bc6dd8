/*
 * Writes the rows and columns of a grid control to a stream as HTML, ExcelML spreadsheet XML, CSV
 * or tab-separated text. Render checks its inputs and then writes in a fixed order: the table
 * start, the optional merged and plain header rows, the data rows (recursing into groups), the
 * optional footer row and the table end, then flushes. Before each table, row or cell is written,
 * the grid's exporting hook runs through RaiseExportingEventAndGetData, which may cancel the
 * element or supply a value, attributes and styles. After the element is written, the grid's
 * exported hook runs. The writer caches its column list and remembers whether the ExcelML column
 * tags were already written, so one instance serves one export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
 
 
namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Provides methods for exporting the RadGridView control. The export output is configured with the provided <see cref="GridViewExportOptions"/>/<see cref="GridViewCsvExportOptions"/> parameter.
    /// This class derives from <a href="http://msdn.microsoft.com/en-us/library/system.io.streamwriter.aspx" target="_blank">System.IO.StreamWriter.</a>
    /// Since the GridViewExportWriter derives from StreamWriter you should call Flush() before exiting the Using statement in order to make sure that all data is properly written / exported.
    /// This serves to make sure that the stream does not get accessed after being disposed and that the buffered data is properly written and flushed. 
    /// </summary>
    /// <example>
    /// <code>
    /// using (GridViewExportWriter writer = new GridViewExportWriter(stream, Encoding.Unicode)) 
    /// { 
    ///     writer.Source = grid; 
    ///     writer.Options = new GridViewExportOptions { Format = ExportFormat.Html, Items = grid.ItemsSource }; 
    ///     writer.Render(); 
    ///     writer.Flush();
    /// } 
    /// </code>
    /// </example>
    /// <seealso cref="System.IO.StreamWriter"/>
    /// <seealso cref="GridViewExportOptions"/>
    /// <seealso cref="GridViewCsvExportOptions"/>
    internal class GridViewExportWriter : StreamWriter
    {
        #region Fields
        /// <summary>
        /// Lazily built by the Columns getter and never rebuilt, so it reflects Source as it was on
        /// first access.
        /// </summary>
        private IList<IExportableColumn> columns;
        /// <summary>
        /// Set after the ExcelML Column tags are written so that they appear only once, ahead of
        /// the first header row, even when both merged header rows and the plain header row are
        /// rendered.
        /// </summary>
        private bool columnTagsAlreadyRendered;
        #endregion Fields
        #region c'tor
        /// <summary>
        /// Initializes a new instance of the <see cref="GridViewExportWriter" /> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="encoding">The encoding.</param>
        public GridViewExportWriter(Stream stream, Encoding encoding)
            : base(stream, encoding)
        {
        }
        #endregion c'tor
        #region Properties
        /// <summary>
        /// Gets or sets the source of the exported data. this is the GridViewDataControl.
        /// </summary>
        /// <value>The source.</value>
        public GridViewDataControl Source { get; set; }
        /// <summary>
        /// Gets or sets the options that are used to configure the export process.
        /// </summary>
        /// <value>The options.</value>
        public GridViewExportOptions Options { get; set; }
        /// <summary>
        /// Gets the exportable columns.
        /// </summary>
        /// <value>The columns.</value>
        public IList<IExportableColumn> Columns
        {
            get
            {
                // The list is built on first use. Hidden columns are dropped and the rest are
                // sorted by DisplayIndex, so the export follows the on-screen order rather than
                // the order of the grid's Columns collection. Source must be set before this is
                // read.
                if (this.columns == null)
                {
                    this.columns = this.Source.Columns.OfType<GridViewColumn>()
                        .Where(c => c.IsVisible)
                        .OrderBy(c => c.DisplayIndex)
                        .OfType<IExportableColumn>()
                        .ToList();
                }
                return this.columns;
            }
        }
 
        /// <summary>
        /// Cells in a CSV row are joined with this delimiter. GridViewCsvExportOptions supplies its
        /// effective delimiter; other option types use the class default.
        /// </summary>
        private string CsvSeparator
        {
            get
            {
                GridViewCsvExportOptions csvOptions = this.Options as GridViewCsvExportOptions;
                if (csvOptions != null)
                {
                    return csvOptions.EffectiveColumnDelimiter;
                }
 
                return GridViewCsvExportOptions.DefaultColumnDelimiter;
            }
        }
 
        /// <summary>
        /// Ends a CSV row. CSV options give their effective row delimiter; any other options type
        /// falls back to Environment.NewLine.
        /// </summary>
        private string CsvRowSeparator
        {
            get
            {
                GridViewCsvExportOptions csvOptions = this.Options as GridViewCsvExportOptions;
                if (csvOptions != null)
                {
                    return csvOptions.EffectiveRowDelimiter;
                }
 
                return Environment.NewLine;
            }
        }
 
        #endregion Properties
 
        #region Methods
 
        /// <summary>
        /// Starts the export process. Make sure that the Source, Options and Stream properties are properly initialized before calling this method.
        /// </summary>
        /// <example>
        /// <code>
        /// using (GridViewExportWriter writer = new GridViewExportWriter(stream, Encoding.Unicode)) 
        /// { 
        ///     writer.Source = grid; 
        ///     writer.Options = new GridViewExportOptions { Format = ExportFormat.Html, Items = grid.ItemsSource }; 
        ///     writer.Render(); 
        ///     writer.Flush();
        /// } 
        /// </code>
        /// </example>
        /// <exception cref="ArgumentException">Thrown when any of the Stream, Source and Options is null</exception>
        /// <exception cref="System.ObjectDisposedException">The <see cref="System.IO.StreamWriter">StreamWriter</see> is closed. </exception>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public void Render()
        {
            // A null stream and a stream that exists but cannot be written both fail here, before
            // any output is produced.
            if (this.BaseStream == null || (this.BaseStream != null && !this.BaseStream.CanWrite))
            {
                throw new ArgumentException("Please provide writable stream for export!");
            }
 
            if (this.Source == null)
            {
                throw new ArgumentException("Please provide GridViewDataControl for export!");
            }
 
            if (this.Options == null)
            {
                throw new ArgumentException("Please provide options for export!");
            }
 
            // The table start opens the document for HTML and ExcelML. CSV and Text write nothing
            // here.
            this.RenderTableBegin();
 
            if (this.Options.ShowColumnHeaders)
            {
                // Merged header rows go first so that they sit above the per-column header row. In
                // ExcelML the first of these rows also emits the Column width tags.
                this.RenderMergedHeaders();
                this.RenderHeaderRow();
            }
 
            // Explicit Options.Items win. Without them a grouping grid exports its top-level
            // groups, which RenderDataRows expands recursively, and otherwise the grid's flat
            // Items.
            this.RenderDataRows((IEnumerable) (this.Options.Items ?? (this.Source.IsGrouping ? (IEnumerable) this.Source.Items.Groups : this.Source.Items)));
 
            if (this.Options.ShowColumnFooters)
            {
                this.RenderFooterRow();
            }
 
            this.RenderTableEnd();
 
            // Flushing pushes the StreamWriter buffer into the stream, but the caller still owns
            // and disposes the writer.
            this.Flush();
        }
 
        /// <summary>
        /// Maps a CLR type to an ExcelML Data type name. Numeric types become Number, bool becomes
        /// Boolean and DateTime becomes DateTime. Any other type, and a null type, becomes String.
        /// </summary>
        private static string GetExcelMLType(Type type)
        {
            string result = "String";
            if (type != null)
            {
                if (type.IsNumericType())
                {
                    result = "Number";
                }
                else if (type == typeof(bool))
                {
                    result = "Boolean";
                }
                else if (type == typeof(DateTime))
                {
                    result = "DateTime";
                }
            }
 
            return result;
        }
 
        private static string GetEscapedString(string source, ExportFormat format)
        {
            switch (format)
            {
                case ExportFormat.ExcelML:
                // The ampersand is replaced first. Otherwise the '&' inside the "&lt;" and "&gt;"
                // produced by the later replacements would be escaped a second time.
                case ExportFormat.Html: return source.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                // CSV cells are wrapped in double quotes by their callers, so an embedded quote is
                // doubled: a"b becomes a""b.
                case ExportFormat.Csv: return source.Replace("\"", "\"\"");
                default: return source;
            }
        }
 
        /// <summary>
        /// Writes an opening HTML tag: table, tr for every row kind or td for every cell kind,
        /// followed by the precomputed attribute and style text from ExportData. Null attribute or
        /// style text writes nothing.
        /// </summary>
        private void RenderBeginTagWithAttributes(ExportElement element, ExportData data)
        {
            this.Write("<");
 
            switch (element)
            {
                case ExportElement.Table:
                    this.Write("table");
                    break;
                default:
                    if (IsRow(element))
                    {
                        this.Write("tr");
                    }
                    else if (IsCell(element))
                    {
                        this.Write("td");
                    }
 
                    break;
            }
 
            this.Write(data.Attributes);
            this.Write(data.Style);
            // Cell tags stay on the same line as their content. Table and row tags end the line so
            // that each row starts on its own line.
            if (IsCell(element))
            {
                this.Write(">");
            }
            else
            {
                this.WriteLine(">");
            }
        }
 
        /// <summary>
        /// Closes an element with the tag name that matches the format. HTML uses table, tr and td;
        /// ExcelML uses Table, Row and Cell. ExcelML's opening tags are written directly by other
        /// methods, but their closing tags come from here.
        /// </summary>
        private void RenderEndTag(ExportElement element)
        {
            this.Write("</");
            switch (element)
            {
                case ExportElement.Table:
                    string tagTable = "table";
                    if (this.Options.Format == ExportFormat.ExcelML)
                    {
                        tagTable = "Table";
                    }
 
                    this.Write(tagTable);
                    break;
                default:
                    if (IsRow(element))
                    {
                        string tagRow = "tr";
                        if (this.Options.Format == ExportFormat.ExcelML)
                        {
                            tagRow = "Row";
                        }
 
                        this.Write(tagRow);
                    }
                    else if (IsCell(element))
                    {
                        string tagCell = "td";
                        if (this.Options.Format == ExportFormat.ExcelML)
                        {
                            tagCell = "Cell";
                        }
 
                        this.Write(tagCell);
                    }
 
                    break;
            }
 
            if (IsCell(element))
            {
                this.Write(">");
            }
            else
            {
                this.WriteLine(">");
            }
        }
 
        /// <summary>
        /// Every row-like element kind maps to a single row tag, so callers can pass any of them to
        /// the tag writers.
        /// </summary>
        private static bool IsRow(ExportElement element)
        {
            return element == ExportElement.Row || element == ExportElement.HeaderRow || element == ExportElement.GroupHeaderRow
                || element == ExportElement.GroupFooterRow || element == ExportElement.FooterRow || element == ExportElement.CommonColumnHeadersRow;
        }
 
        /// <summary>
        /// Every cell-like element kind, including indent cells and merged header cells, maps to a
        /// single cell tag.
        /// </summary>
        private static bool IsCell(ExportElement element)
        {
            return element == ExportElement.Cell || element == ExportElement.HeaderCell || element == ExportElement.GroupIndentCell
                || element == ExportElement.GroupHeaderCell || element == ExportElement.GroupFooterCell || element == ExportElement.FooterCell || element == ExportElement.CommonColumnHeader;
        }
 
        /// <summary>
        /// The group is passed as the row context so that exporting handlers can tell which group
        /// the footer belongs to. The cells and the row end are written only when the row was not
        /// cancelled.
        /// </summary>
        private void RenderGroupFooterRow(IGroup group)
        {
            bool renderRow = this.RenderRowBegin(ExportElement.GroupFooterRow, group);
            if (renderRow)
            {
                this.RenderHeaderOrFooterCells(ExportElement.GroupFooterCell, group);
                this.RenderRowEnd();
            }
        }
 
        /// <summary>
        /// Writes one group: an HTML-only header row, then its items through RenderDataRows, which
        /// recurses into nested groups, then an optional footer row.
        /// </summary>
        private void RenderGroup(QueryableCollectionViewGroup group)
        {
            string groupHeader = string.Empty;
            // The descriptor is looked up at index Level - 1. An index outside the list gives
            // null, and the header text stays empty.
            ColumnGroupDescriptor descriptor = this.Source.GroupDescriptors.ElementAtOrDefault(group.Level - 1) as ColumnGroupDescriptor;
            if (descriptor != null && descriptor.Column != null)
            {
                // The column's group header format is applied to the group key, so a format such
                // as "Name: {0}" with key 5 gives "Name: 5".
                groupHeader = string.Format(BindingToExpressionHelper.PrepareStringFormat(descriptor.Column.EffectiveGroupHeaderFormatString), group.Key);
            }
 
            // A group header row is written only for HTML. For the other formats the group's items
            // follow the previous rows directly.
            if (this.Options.Format == ExportFormat.Html)
            {
                GridViewExportEventArgs groupRowEventArgs = new GridViewExportEventArgs(ExportElement.GroupHeaderRow, this.Options.Format, group, group);
                ExportData groupRowAttributes = this.RaiseExportingEventAndGetData(groupRowEventArgs);
 
                if (groupRowAttributes != null)
                {
                    this.RenderBeginTagWithAttributes(groupRowEventArgs.Element, groupRowAttributes);
                    // One indent cell is written per group level, so deeper groups are shifted
                    // further right.
                    this.RenderIndentCells(group.Level);
                    GridViewExportEventArgs groupCellArgs = new GridViewExportEventArgs(ExportElement.GroupHeaderCell, this.Options.Format, groupHeader, group);
 
                    // The header cell spans the remaining width. For example, 4 columns, 2 group
                    // descriptors and level 1 give colspan 4 + 2 - 1 = 5. Together with the 1
                    // indent cell this equals the 2 indent cells plus 4 data cells of a data row.
                    groupCellArgs.Attributes.Add("colspan", (this.Columns.Count + this.Source.GroupDescriptors.Count - group.Level).ToString());
 
                    ExportData groupCellAttributes = this.RaiseExportingEventAndGetData(groupCellArgs);
 
                    if (groupCellAttributes != null)
                    {
                        string value = string.Format("{0}", groupCellAttributes.Value);
                        if (groupCellAttributes.ShouldEncodeValue)
                        {
                            value = GetEscapedString(value, this.Options.Format);
                        }
 
                        this.RenderBeginTagWithAttributes(groupCellArgs.Element, groupCellAttributes);
                        this.Write(value);
                        this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.GroupHeaderCell, this.Options.Format, group, this));
                    }
 
                    // The closing td and tr are written even when the header cell was cancelled,
                    // so the row that was opened is still closed.
                    this.RenderEndTag(groupCellArgs.Element);
                    this.RenderEndTag(groupRowEventArgs.Element);
                    this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.GroupHeaderRow, this.Options.Format, group, this));
                }
            }
 
            this.RenderDataRows(group.Items);
            if (this.Options.ShowGroupFooters)
            {
                this.RenderGroupFooterRow(group);
                this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.GroupFooterRow, this.Options.Format, group, this));
            }
        }
 
        /// <summary>
        /// Writes one cell per exportable column for an item. HTML and ExcelML cells are streamed
        /// as they are built. Text and CSV cells are collected into a list and joined once at the
        /// end.
        /// </summary>
        private void RenderDataCells(object item)
        {
            List<string> csvCells = new List<string>();
            foreach (IExportableColumn column in this.Columns)
            {
                // The column extracts the cell content from the item. A handler may replace that
                // content, and the replacement is what gets written.
                GridViewExportEventArgs e = new GridViewExportEventArgs(ExportElement.Cell, this.Options.Format, column.GetCellContent(item), column);
                ExportData exportAttributes = this.RaiseExportingEventAndGetData(e);
 
                if (exportAttributes != null)
                {
                    // IConvertible values are formatted with Options.ActualCulture. Other values
                    // go through their ToString. A null value becomes an empty string.
                    var cellValueInvariant = string.Format("{0}", exportAttributes.Value is IConvertible ? ((IConvertible)exportAttributes.Value).ToString(this.Options.ActualCulture) : exportAttributes.Value);
                    var cellValue = exportAttributes.ShouldEncodeValue ? GetEscapedString(cellValueInvariant, this.Options.Format) : cellValueInvariant;
                    if (this.Options.Format == ExportFormat.Csv || this.Options.Format == ExportFormat.Text)
                    {
                        // Every CSV and Text cell is quoted. Quotes inside the value were already
                        // doubled for CSV when encoding was requested.
                        csvCells.Add(string.Format("\"{0}\"", cellValue));
                    }
                    else
                    {
                        if (this.Options.Format == ExportFormat.Html)
                        {
                            this.RenderBeginTagWithAttributes(e.Element, exportAttributes);
                            // The format overload is used so that braces inside the value are
                            // written literally and are not read as format items.
                            this.Write("{0}", cellValue);
                            this.RenderEndTag(e.Element);
                        }
                        else if (this.Options.Format == ExportFormat.ExcelML)
                        {
                            // A null value is treated as object, which ends in the final branch
                            // and is typed as String.
                            Type cellType = exportAttributes.Value != null ? exportAttributes.Value.GetType() : typeof(object);
 
                            string cellInvariantValue = cellValueInvariant;
 
                            string style = string.Empty;
                            // Booleans are written as 1 or 0, the form the Boolean Data type
                            // expects.
                            if (cellType == typeof(bool))
                            {
                                if (exportAttributes.Value != null)
                                {
                                    cellInvariantValue = (bool)exportAttributes.Value ? "1" : "0";
                                }
                                else
                                {
                                    cellInvariantValue = "0";
                                }
                            }
                            else if (cellType == typeof(DateTime))
                            {
                                // Without a column format string, dates are tagged with the
                                // GeneralDate style defined in the workbook header. With a format
                                // string the cell becomes a String that keeps the
                                // culture-formatted text.
                                if (string.IsNullOrEmpty(column.DataFormatString))
                                {
                                    style = "ss:StyleID=\"GeneralDate\"";
                                    cellInvariantValue = exportAttributes.Value != null ? ((DateTime)exportAttributes.Value).ToString("yyyy-MM-ddTHH:mm:sss.fff") : string.Empty;
                                }
                                else
                                {
                                    cellType = typeof(string);
                                }
                            }
                            else if (cellType.IsNumericType())
                            {
                                IConvertible convertibleValue = exportAttributes.Value as IConvertible;
                                if (convertibleValue != null)
                                {
                                    // Numbers are rewritten with the invariant culture, so a value
                                    // shown as 1,5 under a comma-decimal culture is stored as 1.5.
                                    cellInvariantValue = convertibleValue.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            else
                            {
                                // Other types use the escaped text, because their content is
                                // placed inside XML.
                                cellInvariantValue = cellValue;
                            }
 
                            // An explicit 1-based column index keeps each cell in its own column
                            // when a handler cancels earlier cells in the row, since cancelled
                            // cells are not written at all.
                            string cellIndexAttribute = string.Format("ss:Index=\"{0}\"", this.Columns.IndexOf(column) + 1);
                            string cellValueElement = string.Format("<Data ss:Type=\"{0}\">{1}</Data>", GetExcelMLType(cellType), cellInvariantValue);
                            
                            this.Write("<Cell {0} {1}>", cellIndexAttribute, style);
                            this.Write("{0}", cellValueElement);
                            this.RenderEndTag(e.Element);
                        }
 
                        this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.Cell, this.Options.Format, column, this));
                    }
                }
            }
 
            // Text rows join cells with a tab. CSV rows use the configured delimiter. The caller
            // then writes the row terminator.
            if (this.Options.Format == ExportFormat.Text)
            {
                this.Write(string.Join("\t", csvCells.ToArray()));
            }
            else if (this.Options.Format == ExportFormat.Csv)
            {
                this.Write(string.Join(this.CsvSeparator, csvCells.ToArray()));
            }
        }
 
        /// <summary>
        /// Walks a sequence of items in order. Null entries are skipped, groups are expanded
        /// through RenderGroup, and every other item becomes a row.
        /// </summary>
        private void RenderDataRows(IEnumerable items)
        {
            foreach (object item in items)
            {
                if (item != null)
                {
                    QueryableCollectionViewGroup group = item as QueryableCollectionViewGroup;
                    if (group != null)
                    {
                        this.RenderGroup(group);
                    }
                    else
                    {
                        // The visual container, if one has been generated, is passed as the row
                        // context so that exporting handlers can read it. Items that are scrolled
                        // out of view may have no container.
                        var container = this.Source.ItemContainerGenerator.ContainerFromItem(item);
                        GridViewExportEventArgs e = new GridViewExportEventArgs(ExportElement.Row, this.Options.Format, item, container);
                        ExportData exportAttributes = this.RaiseExportingEventAndGetData(e);
                        if (exportAttributes != null)
                        {
                            if (this.Options.Format == ExportFormat.Html)
                            {
                                this.RenderBeginTagWithAttributes(e.Element, exportAttributes);
                                // Data rows always get one indent cell per group descriptor, so
                                // their cells line up under the group header cells.
                                this.RenderIndentCells(this.Source.GroupDescriptors.Count);
                            }
                            else if (this.Options.Format == ExportFormat.ExcelML)
                            {
                                // A plain Row tag is written without attributes, because ExcelML
                                // rows take no HTML styles.
                                this.WriteLine("<Row>");
                            }
 
                            this.RenderDataCells(item);
                            if (this.Options.Format == ExportFormat.Html || this.Options.Format == ExportFormat.ExcelML)
                            {
                                this.RenderEndTag(e.Element);
                            }
                            else if (this.Options.Format == ExportFormat.Text)
                            {
                                this.WriteLine();
                            }
                            else if (this.Options.Format == ExportFormat.Csv)
                            {
                                this.Write(this.CsvRowSeparator);
                            }
 
                            // The exported hook runs only for rows that were not cancelled.
                            this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.Row, this.Options.Format, item, this));
                        }
                    }
                }
            }
        }
 
        /// <summary>
        /// ExcelML needs the XML declaration, the Workbook root, the GeneralDate style used by date
        /// cells and an open Worksheet and Table. HTML writes a table tag whose default border
        /// attributes a handler may override or cancel.
        /// </summary>
        private void RenderTableBegin()
        {
            switch (this.Options.Format)
            {
                case ExportFormat.ExcelML:
                    this.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    this.WriteLine("<?mso-application progid=\"Excel.Sheet\"?>");
                    this.WriteLine("<Workbook xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\" xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
                    this.WriteLine("<Styles>");
                    this.WriteLine("<Style ss:ID=\"GeneralDate\">");
                    this.WriteLine("<NumberFormat ss:Format=\"General Date\"/>");
                    this.WriteLine("</Style>");
                    this.WriteLine("</Styles>");
                    this.WriteLine("<Worksheet ss:Name=\"Worksheet1\">");
                    this.WriteLine("<Table>");
                    break;
                case ExportFormat.Html:
                    GridViewExportEventArgs e = new GridViewExportEventArgs(ExportElement.Table, this.Options.Format, null, this);
 
                    // These defaults are added before the exporting hook runs, so a handler can
                    // see and change them.
                    e.Attributes.Add("border", "1");
                    e.Styles.Add("border-collapse", "collapse");
 
                    ExportData tableData = this.RaiseExportingEventAndGetData(e);
                    if (tableData != null)
                    {
                        this.RenderBeginTagWithAttributes(e.Element, tableData);
                    }
 
                    break;
            }
        }
 
        /// <summary>
        /// Closes the table for HTML and ExcelML and then raises the Table exported hook for every
        /// format. For ExcelML the AutoFilter element must follow the Table and precede the
        /// Worksheet close.
        /// </summary>
        private void RenderTableEnd()
        {
            if (this.Options.Format == ExportFormat.Html || this.Options.Format == ExportFormat.ExcelML)
            {
                this.RenderEndTag(ExportElement.Table);
                if (this.Options.Format == ExportFormat.ExcelML)
                {
                    if (this.Options.ShowColumnHeaders)
                    {
                        this.RenderAutoFilterXLMLTags();
                    }
 
                    this.WriteLine("</Worksheet>");
                    this.WriteLine("</Workbook>");
                }
            }
 
            this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.Table, this.Options.Format, null, this));
        }
 
        /// <summary>
        /// Places an ExcelML AutoFilter on the header row. With 2 merged header rows the header row
        /// is row 3, giving R3C1:R3Cn. Here n counts the visible GridViewBoundColumnBase columns.
        /// </summary>
        private void RenderAutoFilterXLMLTags()
        {
            int headerRowIndex = 1;
            if (this.Source.HeaderRow != null && this.Source.HeaderRow.CommonHeaderPresenter != null)
            {
                headerRowIndex = this.Source.HeaderRow.CommonHeaderPresenter.RowCount + 1;
            }
 
            this.WriteLine("<AutoFilter x:Range=\"R{0}C1:R{0}C{1}\" xmlns=\"urn:schemas-microsoft-com:office:excel\"></AutoFilter>", 
                headerRowIndex, 
                this.Source.Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).Count());
        }
 
        private void RenderFooterRow()
        {
            // The grid's footer row object is passed as the row context.
            bool renderRow = this.RenderRowBegin(ExportElement.FooterRow, this.Source.FooterRow);
            if (renderRow)
            {
                this.RenderHeaderOrFooterCells(ExportElement.FooterCell, null);
                this.RenderRowEnd();
            }
 
            // This exported hook is raised whether or not the footer row was cancelled.
            this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.FooterRow, this.Options.Format, this.Source.FooterRow, this));
        }
 
        /// <summary>
        /// Writes empty narrow cells, one per group level, in front of a row's content. Each indent
        /// cell can be cancelled separately.
        /// </summary>
        private void RenderIndentCells(int count)
        {
            for (int i = 0; i < count; i++)
            {
                GridViewExportEventArgs e = new GridViewExportEventArgs(ExportElement.GroupIndentCell, this.Options.Format, null, null);
                e.Attributes.Add("width", "20");
                ExportData exportAttributes = this.RaiseExportingEventAndGetData(e);
                if (exportAttributes != null)
                {
                    this.RenderBeginTagWithAttributes(e.Element, exportAttributes);
                    this.RenderEndTag(e.Element);
                }
            }
        }
 
        /// <summary>
        /// Opens a row of the given kind and returns false when a handler cancels it, in which case
        /// callers write neither the cells nor the row end. Text and CSV write nothing at the start
        /// of a row.
        /// </summary>
        private bool RenderRowBegin(ExportElement element, object context)
        {
            GridViewExportEventArgs e = new GridViewExportEventArgs(element, this.Options.Format, null, context);
            ExportData exportAttributes = this.RaiseExportingEventAndGetData(e);
 
            if (exportAttributes != null)
            {
                if (this.Options.Format == ExportFormat.Html)
                {
                    this.RenderBeginTagWithAttributes(e.Element, exportAttributes);
                    // Every header, footer and group footer row gets one indent cell per group
                    // descriptor, so its cells line up with the data rows.
                    this.RenderIndentCells(this.Source.GroupDescriptors.Count);
                }
                else if (this.Options.Format == ExportFormat.ExcelML)
                {
                    // The Column tags must come before the first Row in an ExcelML Table. The
                    // first header row, merged or plain, triggers them, and the flag keeps them
                    // from repeating.
                    if (element == ExportElement.CommonColumnHeadersRow || element == ExportElement.HeaderRow)
                    {
                        this.RenderExcelMLColumnTags();
                    }
 
                    this.WriteLine("<Row>");
                }
 
                return true;
            }
 
            return false;
        }
 
        private void RenderExcelMLColumnTags()
        {
            if (this.columnTagsAlreadyRendered)
            {
                return;
            }
 
            foreach (IExportableColumn column in this.Columns)
            {
                if (column is GridViewBoundColumnBase)
                {
                    // A non-positive exported width falls back to 100, so a column of width 0
                    // still gets a usable size.
                    this.Write("<Column ss:Width=\"{0}\"></Column>", column.ExportedElementWidth > 0 ? (int)column.ExportedElementWidth : 100);
                }
            }
 
            this.columnTagsAlreadyRendered = true;
        }
 
        /// <summary>
        /// Closes a row opened by RenderRowBegin. HTML always writes a closing tr whatever the row
        /// kind. Text ends the line, CSV writes the row delimiter and ExcelML closes the Row.
        /// </summary>
        private void RenderRowEnd()
        {
            if (this.Options.Format == ExportFormat.Html)
            {
                this.RenderEndTag(ExportElement.Row);
            }
            else if (this.Options.Format == ExportFormat.Text)
            {
                this.WriteLine();
            }
            else if (this.Options.Format == ExportFormat.Csv)
            {
                this.Write(this.CsvRowSeparator);
            }
            else if (this.Options.Format == ExportFormat.ExcelML)
            {
                this.WriteLine("</Row>");
            }
        }
 
        /// <summary>
        /// Writes one row of merged column headers from the common header presenter. Each header
        /// cell carries its column span.
        /// </summary>
        private void RenderMergedHeaderCells(CommonHeaderPresenter commonHeaderPresenter, int rowIndex)
        {
            List<string> csvCells = new List<string>();
 
            int cellIndex = 0;
            IEnumerable<IExportableElement> cells = commonHeaderPresenter.GetExportableCellsAtRow(rowIndex);
            foreach (IExportableElement cell in cells)
            {
                // For HTML the span becomes a colspan attribute. For CSV and Text the header text
                // is repeated once per spanned column so that the columns still line up.
                int cellColumnSpan = cell.ExportedElementColumnSpan;
                GridViewExportEventArgs e = new GridViewExportEventArgs(ExportElement.CommonColumnHeader, this.Options.Format, cell.Content, null);
                e.Attributes.Add("colspan", cellColumnSpan.ToString());
                ExportData exportAttributes = this.RaiseExportingEventAndGetData(e);
                if (exportAttributes != null)
                {
                    string value = string.Format("{0}", exportAttributes.Value);
                    string cellValue = exportAttributes.ShouldEncodeValue ? GetEscapedString(value, this.Options.Format) : value;
                    if (this.Options.Format == ExportFormat.Csv || this.Options.Format == ExportFormat.Text)
                    {
                        for (int i = 0; i < cellColumnSpan; i++)
                        {
                            csvCells.Add(string.Format("\"{0}\"", value));
                        }
                    }
                    else if (this.Options.Format == ExportFormat.Html)
                    {
                        this.RenderBeginTagWithAttributes(e.Element, exportAttributes);
                        this.Write(cellValue);
                        this.RenderEndTag(e.Element);
                    }
                    else if (this.Options.Format == ExportFormat.ExcelML)
                    {
                        // A span of 3 gives MergeAcross="2", because ExcelML counts the extra
                        // columns covered rather than the total.
                        string cellMergeAttribute = string.Format("ss:MergeAcross=\"{0}\"", cellColumnSpan - 1);
                        // The running index starts at the sum of the earlier spans. Spans 2 and 3
                        // place the cells at indexes 1 and 3.
                        string cellIndexAttribute = string.Format("ss:Index=\"{0}\"", cellIndex + 1);
                        string cellValueElement = string.Format("<Data ss:Type=\"String\">{0}</Data>", cellValue);
                        this.Write("<Cell {0} {1}>{2}</Cell>", cellMergeAttribute, cellIndexAttribute, cellValueElement);
                    }
 
                    if (this.Options.Format == ExportFormat.Html || this.Options.Format == ExportFormat.ExcelML)
                    {
                        this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.CommonColumnHeader, this.Options.Format, null, this));
                    }
                }
 
                // The index advances even for cancelled cells, so later cells keep their
                // positions.
                cellIndex += cell.ExportedElementColumnSpan;
            }
 
            if (this.Options.Format == ExportFormat.Text)
            {
                this.Write(string.Join("\t", csvCells.ToArray()));
            }
            else if (this.Options.Format == ExportFormat.Csv)
            {
                this.Write(string.Join(this.CsvSeparator, csvCells.ToArray()));
            }
        }
 
        /// <summary>
        /// Writes the header, footer or group footer cells for every exportable column. The column
        /// supplies content for the element kind. If it has none, the context is used, which is the
        /// group for group footers.
        /// </summary>
        private void RenderHeaderOrFooterCells(ExportElement element, object context)
        {
            List<string> csvCells = new List<string>();
            foreach (IExportableColumn column in this.Columns)
            {
                GridViewExportEventArgs e = new GridViewExportEventArgs(element, this.Options.Format, column.GetCellContent(element) ?? context, column);
                ExportData exportAttributes = this.RaiseExportingEventAndGetData(e);
 
                if (exportAttributes != null)
                {
                    // When the value is still the group itself, the column gave no footer content,
                    // so the formatted aggregate results are joined instead. Two results "a" and
                    // "b" give "a, b", and a null formatted value counts as empty.
                    if (element == ExportElement.GroupFooterCell && exportAttributes.Value == context)
                    {
                        QueryableCollectionViewGroup group = context as QueryableCollectionViewGroup;
                        GridViewColumn cellColumn = column as GridViewColumn;
                        if (group != null && cellColumn != null)
                        {
                            exportAttributes.Value = string.Join(", ", cellColumn.GetAggregateResults(group).Select(r => r.FormattedValue != null ? r.FormattedValue.ToString() : string.Empty).ToArray());
                        }
                    }
 
                    string value = string.Format("{0}", exportAttributes.Value);
                    string cellValue = exportAttributes.ShouldEncodeValue ? GetEscapedString(value, this.Options.Format) : value;
                    if (this.Options.Format == ExportFormat.Csv || this.Options.Format == ExportFormat.Text)
                    {
                        // CSV and Text header and footer cells are built from the value rather
                        // than from the encoded text.
                        csvCells.Add(string.Format("\"{0}\"", exportAttributes.Value));
                    }
                    else if (this.Options.Format == ExportFormat.Html)
                    {
                        this.RenderBeginTagWithAttributes(e.Element, exportAttributes);
                        this.Write(cellValue);
                        this.RenderEndTag(e.Element);
                        this.Source.OnElementExported(new GridViewElementExportedEventArgs(element, this.Options.Format, column, this));
                    }
                    else if (this.Options.Format == ExportFormat.ExcelML)
                    {
                        string cellIndexAttribute = string.Format("ss:Index=\"{0}\"", this.Columns.IndexOf(column) + 1);
                        string cellValueElement = string.Format("<Data ss:Type=\"String\">{0}</Data>", cellValue);
                        this.Write("<Cell {0}>{1}</Cell>", cellIndexAttribute, cellValueElement);
                        this.Source.OnElementExported(new GridViewElementExportedEventArgs(element, this.Options.Format, column, this));
                    }
                }
            }
 
            if (this.Options.Format == ExportFormat.Text)
            {
                this.Write(string.Join("\t", csvCells.ToArray()));
            }
            else if (this.Options.Format == ExportFormat.Csv)
            {
                this.Write(string.Join(this.CsvSeparator, csvCells.ToArray()));
            }
        }
 
        /// <summary>
        /// The plain header row uses the grid's header row as context. Its exported hook runs only
        /// when the row was not cancelled.
        /// </summary>
        private void RenderHeaderRow()
        {
            bool renderRow = this.RenderRowBegin(ExportElement.HeaderRow, this.Source.HeaderRow);
            if (renderRow)
            {
                this.RenderHeaderOrFooterCells(ExportElement.HeaderCell, null);
                this.RenderRowEnd();
                this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.HeaderRow, this.Options.Format, this.Source.HeaderRow, this));
            }
        }
 
        private void RenderMergedHeaders()
        {
            // Without a common header presenter there are no merged header rows to write.
            if (this.Source.HeaderRow == null || this.Source.HeaderRow.CommonHeaderPresenter == null)
            {
                return;
            }
 
            CommonHeaderPresenter presenter = this.Source.HeaderRow.CommonHeaderPresenter;
            // One merged header row is written per presenter row. Each row is opened and closed
            // like any other row, so it also gets indent cells in HTML.
            for (int rowIndex = 0; rowIndex < presenter.RowCount; rowIndex++)
            {
                bool renderRow = this.RenderRowBegin(ExportElement.CommonColumnHeadersRow, null);
                if (renderRow)
                {
                    this.RenderMergedHeaderCells(presenter, rowIndex);
                    this.RenderRowEnd();
                    this.Source.OnElementExported(new GridViewElementExportedEventArgs(ExportElement.CommonColumnHeadersRow, this.Options.Format, null, this));
                }
            }
        }
 
        /// <summary>
        /// Raises the exporting hook and turns the handler's choices into ready-to-write strings.
        /// Returns null when the handler sets Cancel, and every caller then skips the element.
        /// Styles from the typed properties are added to the handler's Styles before they are
        /// serialised.
        /// </summary>
        private ExportData RaiseExportingEventAndGetData(GridViewElementExportingEventArgs args)
        {
            ExportData result = new ExportData();
            this.Source.OnElementExporting(args);
            if (args.Cancel)
            {
                return null;
            }
 
            if (args.Background != null)
            {
                // Removing the two characters after the first one turns a text such as #AARRGGBB
                // into #RRGGBB, dropping the alpha pair that CSS colour values do not take.
                args.Styles.Add("background", args.Background.ToString().Remove(1, 2));
            }
 
            if (args.Foreground != null)
            {
                args.Styles.Add("color", args.Foreground.ToString().Remove(1, 2));
            }
 
            if (args.FontFamily != null)
            {
                args.Styles.Add("font-family", args.FontFamily.ToString());
            }
 
            if (args.FontSize != null)
            {
                args.Styles.Add("font-size", args.FontSize.ToString());
            }
 
            if (args.FontWeight != null)
            {
                args.Styles.Add("font-weight", args.FontWeight.ToString());
            }
 
            if (args.Height != null)
            {
                args.Styles.Add("height", args.Height.ToString());
            }
 
            // A NaN width is skipped so that it never reaches the style text.
            if (args.Width != null && !double.IsNaN(args.Width.Value))
            {
                args.Styles.Add("width", args.Width.ToString());
            }
 
            if (args.TextAlignment != null)
            {
                args.Styles.Add("text-align", args.TextAlignment.ToString().ToLower(CultureInfo.InvariantCulture));
            }
 
            if (args.VerticalAlignment != null)
            {
                string align = string.Empty;
                // Center and Stretch both map to the CSS value middle. Top and Bottom are
                // lower-cased as they are.
                if (args.VerticalAlignment != VerticalAlignment.Center && args.VerticalAlignment != VerticalAlignment.Stretch)
                {
                    align = args.VerticalAlignment.ToString().ToLower(CultureInfo.InvariantCulture);
                }
                else
                {
                    align = "middle";
                }
 
                args.Styles.Add("vertical-align", align);
            }
 
            if (args.Styles.Any())
            {
                // The styles become one style attribute with a leading space, for example
                // style="color:#FF0000;height:20", so the text can follow the tag name directly.
                result.Style = string.Format(" style=\"{0}\"", string.Join(";", args.Styles.Select(s => string.Format("{0}:{1}", s.Key, s.Value)).ToArray()));
            }
 
            if (args.Attributes.Any())
            {
                // Each attribute begins with its own space, so the joined text can be appended
                // directly after the tag name.
                result.Attributes = string.Join(" ", args.Attributes.Select(s => string.Format(" {0}=\"{1}\"", s.Key, s.Value)).ToArray());
            }
 
            result.Value = args.Value;
            result.ShouldEncodeValue = args.ShouldEncodeValue;
            return result;
        }
        #endregion Methods
 
        /// <summary>
        /// Carries the result of one exporting hook: the serialised style and attribute text, which
        /// is null when there are none, the value to write, and whether that value must be escaped
        /// for the output format.
        /// </summary>
        internal class ExportData
        {
            public string Style { get; set; }
 
            public string Attributes { get; set; }
 
            public object Value { get; set; }
 
            public bool ShouldEncodeValue { get; set; }
        }
    }
}
