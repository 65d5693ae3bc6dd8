/*
 * Models grid columns and their widths. GridViewLength holds a width's unit and requested value,
 * plus a DisplayValue that layout fills in. The rows panel sets it for Auto columns and the column
 * collection sets it for star columns, sharing out what the other columns leave. CellWidth and
 * ApplyWidth read it whenever a header, footer or data cell is sized. Bound columns resolve their
 * binding path through TypeDescriptor for cell content and aggregates. They build display and edit
 * elements from one-way and explicit two-way copies of the column binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The unit of a column width.
    /// </summary>
    public enum GridViewLengthUnitType
    {
        Auto,
        Pixel,
        Star
    }

    /// <summary>
    /// A column width: pixels, auto or a star share; <see cref="DisplayValue"/> is the laid-out width.
    /// </summary>
    [TypeConverter(typeof(GridViewLengthConverter))]
    public struct GridViewLength
    {
        /// <summary>
        /// A pixel width; its DisplayValue equals the requested value.
        /// </summary>
        public GridViewLength(double value)
            : this(value, GridViewLengthUnitType.Pixel)
        {
        }

        public GridViewLength(double value, GridViewLengthUnitType unitType)
            : this()
        {
            this.Value = value;
            this.UnitType = unitType;
            // Auto and star widths start with a NaN DisplayValue, meaning no laid-out width yet;
            // CellWidth then falls back to 80.
            this.DisplayValue = unitType == GridViewLengthUnitType.Pixel ? value : double.NaN;
        }

        public static GridViewLength Auto
        {
            // The value of an Auto width plays no part in width sharing, which reads Value only
            // for star columns.
            get { return new GridViewLength(1, GridViewLengthUnitType.Auto); }
        }

        public double Value { get; private set; }

        public GridViewLengthUnitType UnitType { get; private set; }

        /// <summary>
        /// Because this is a struct, changing DisplayValue takes effect only when the changed copy
        /// is assigned back to the column's Width.
        /// </summary>
        public double DisplayValue { get; internal set; }

        public bool IsStar
        {
            get { return this.UnitType == GridViewLengthUnitType.Star; }
        }

        /// <summary>
        /// Lets a plain number be assigned as a pixel width, as in Width = 100.
        /// </summary>
        public static implicit operator GridViewLength(double value)
        {
            return new GridViewLength(value);
        }
    }

    /// <summary>
    /// Reads a <see cref="GridViewLength"/> from XAML text: a number of pixels, "Auto", "*" or "2*".
    /// </summary>
    public class GridViewLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(double) || sourceType == typeof(int) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Numbers become pixel widths.
            if (value is double || value is int)
            {
                return new GridViewLength(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }

            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            text = text.Trim();
            // The text is trimmed and compared without regard to case, so " auto " also gives
            // Auto.
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return GridViewLength.Auto;
            }

            // "*" gives 1 star and "2*" gives 2. The factor is parsed with the invariant culture
            // and without thousands separators, so "1,5*" throws a FormatException.
            if (text.EndsWith("*", StringComparison.Ordinal))
            {
                string factor = text.Substring(0, text.Length - 1);
                return new GridViewLength(factor.Length == 0 ? 1 : double.Parse(factor, NumberStyles.Float, CultureInfo.InvariantCulture), GridViewLengthUnitType.Star);
            }

            // Anything else must be a number of pixels; other text makes double.Parse throw a
            // FormatException.
            return new GridViewLength(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// One aggregate of a column over a group.
    /// </summary>
    public class AggregateResult
    {
        public AggregateResult(object value, string caption, string formatString)
        {
            this.Value = value;
            this.Caption = caption;
            this.FormatString = formatString;
        }

        public object Value { get; private set; }

        public string Caption { get; private set; }

        public string FormatString { get; private set; }

        public object FormattedValue
        {
            get { return string.Format(CultureInfo.CurrentCulture, BindingToExpressionHelper.PrepareStringFormat(this.FormatString), this.Value); }
        }
    }

    /// <summary>
    /// A column aggregate: a function of the column's values in a group.
    /// </summary>
    public class ColumnAggregateFunction
    {
        public ColumnAggregateFunction(string caption, Func<IEnumerable<object>, object> function)
        {
            this.Caption = caption;
            this.Function = function;
        }

        public string Caption { get; private set; }

        public string ResultFormatString { get; set; }

        /// <summary>
        /// Receives the cell contents of every leaf item in the group.
        /// </summary>
        public Func<IEnumerable<object>, object> Function { get; private set; }
    }

    /// <summary>
    /// A grid column: header, footer, width, order, visibility and the cell it shows.
    /// </summary>
    public abstract class GridViewColumn : DependencyObject, IExportableColumn
    {
        /// <summary>
        /// Changing the header or the visibility refreshes the grid's header row; changing the
        /// footer does not.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(GridViewColumn), new PropertyMetadata(null, OnHeaderChanged));

        public static readonly DependencyProperty FooterProperty =
            DependencyProperty.Register("Footer", typeof(object), typeof(GridViewColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true, OnHeaderChanged));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GridViewColumn), new PropertyMetadata(false));

        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(GridViewColumn), new PropertyMetadata(null, GridViewDataControl.FixMemoryLeakOnDataTemplateChanged));

        private readonly ObservableCollection<ColumnAggregateFunction> aggregateFunctions = new ObservableCollection<ColumnAggregateFunction>();

        protected GridViewColumn()
        {
            // A DisplayIndex of -1 marks the column as unnumbered until the collection assigns it
            // an index.
            this.DisplayIndex = -1;
            this.Width = GridViewLength.Auto;
        }

        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public object Footer
        {
            get { return this.GetValue(FooterProperty); }
            set { this.SetValue(FooterProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)this.GetValue(IsVisibleProperty); }
            set { this.SetValue(IsVisibleProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)this.GetValue(CellTemplateProperty); }
            set { this.SetValue(CellTemplateProperty, value); }
        }

        public string UniqueName { get; set; }

        /// <summary>
        /// The <see cref="GridViewColumnGroup.Name"/> of the group whose merged header spans this column.
        /// </summary>
        public string ColumnGroupName { get; set; }

        public int DisplayIndex { get; set; }

        /// <summary>
        /// A plain property with no change notification, so width changes reach cells only when the
        /// rows are refreshed or re-measured.
        /// </summary>
        public GridViewLength Width { get; set; }

        public GridViewDataControl DataControl { get; internal set; }

        public bool IsAutoGenerated { get; internal set; }

        public string DataFormatString { get; set; }

        public string GroupHeaderFormatString { get; set; }

        public string EffectiveGroupHeaderFormatString
        {
            // With no format of its own, the group header shows the value as it is.
            get { return string.IsNullOrEmpty(this.GroupHeaderFormatString) ? "{0}" : this.GroupHeaderFormatString; }
        }

        public IList<ColumnAggregateFunction> AggregateFunctions
        {
            get { return this.aggregateFunctions; }
        }

        /// <summary>
        /// The width the column's header and cells take: the laid-out width, or <see cref="AutoCellWidth"/> before an
        /// Auto or star column has one.
        /// </summary>
        internal double CellWidth
        {
            // For example, an Auto column before its first measure gives 80, after widening to 120
            // it gives 120, and a 100-pixel column gives 100.
            get { return double.IsNaN(this.Width.DisplayValue) ? AutoCellWidth : this.Width.DisplayValue; }
        }

        internal const double AutoCellWidth = 80;

        /// <summary>
        /// Sizes a header, footer or data cell of the column: a pixel or star column's width; an Auto column's cell takes
        /// its content's width, at least the column's widest cell so far (the rows panel widens the column).
        /// </summary>
        internal void ApplyWidth(FrameworkElement cell)
        {
            // Auto cells get a NaN Width so their content can size them, and a MinWidth equal to
            // the column's width so far. Pixel and star cells get a fixed Width and a MinWidth of
            // 0. For example, an Auto column at 120 gives a cell with no set width and a minimum
            // of 120.
            bool auto = this.Width.UnitType == GridViewLengthUnitType.Auto;
            cell.Width = auto ? double.NaN : this.CellWidth;
            cell.MinWidth = auto && !double.IsNaN(this.Width.DisplayValue) ? this.Width.DisplayValue : 0;
        }

        public double ExportedElementWidth
        {
            // Exports report 0 for a column that has not been laid out yet.
            get { return double.IsNaN(this.Width.DisplayValue) ? 0 : this.Width.DisplayValue; }
        }

        public virtual bool CanEdit(object item)
        {
            // Editing needs the column to be attached to a grid and neither the column nor the
            // grid to be read-only.
            return !this.IsReadOnly && this.DataControl != null && !this.DataControl.IsReadOnly;
        }

        /// <summary>
        /// The header for <see cref="ExportElement.HeaderCell"/>, the footer for <see cref="ExportElement.FooterCell"/>,
        /// else nothing (bound columns give the item's value).
        /// </summary>
        public virtual object GetCellContent(object item)
        {
            if (item is ExportElement)
            {
                switch ((ExportElement)item)
                {
                    case ExportElement.HeaderCell:
                        return this.Header;
                    case ExportElement.FooterCell:
                        return this.Footer;
                }
            }

            return null;
        }

        /// <summary>
        /// Values are taken from every leaf item, so a group with two subgroups of 3 and 2 items
        /// gives 5 values. Every function runs on that same list, and the results are built right
        /// away.
        /// </summary>
        public IEnumerable<AggregateResult> GetAggregateResults(IGroup group)
        {
            if (group == null)
            {
                return Enumerable.Empty<AggregateResult>();
            }

            var values = LeafItems(group).Select(item => this.GetCellContent(item)).ToList();
            return this.aggregateFunctions.Select(f => new AggregateResult(f.Function(values), f.Caption, f.ResultFormatString)).ToList();
        }

        private static IEnumerable<object> LeafItems(IGroup group)
        {
            // Recurses once per level of group nesting.
            if (group.HasSubgroups)
            {
                return group.Subgroups.SelectMany(LeafItems);
            }

            return group.Items.Cast<object>();
        }

        /// <summary>
        /// Forgets what the column learnt from the previous data (property info and the like).
        /// </summary>
        internal virtual void RefreshDataRelatedProperties()
        {
        }

        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            // A template shows the whole item; without one the cell is an empty TextBlock.
            if (this.CellTemplate != null)
            {
                return new ContentPresenter { Content = dataItem, ContentTemplate = this.CellTemplate };
            }

            return new TextBlock();
        }

        public virtual FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            return null;
        }

        protected internal virtual object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            return null;
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (GridViewColumn)d;
            // Does nothing until the column is attached to a grid that has a header row.
            if (column.DataControl != null && column.DataControl.HeaderRow != null)
            {
                column.DataControl.HeaderRow.Refresh();
            }
        }
    }

    /// <summary>
    /// The item property a bound column reads and writes.
    /// </summary>
    public class ItemPropertyInfo
    {
        public ItemPropertyInfo(PropertyDescriptor descriptor)
        {
            this.Descriptor = descriptor;
        }

        public PropertyDescriptor Descriptor { get; private set; }

        public string Name
        {
            get { return this.Descriptor.Name; }
        }

        public Type PropertyType
        {
            get { return this.Descriptor.PropertyType; }
        }

        public object GetValue(object item)
        {
            // A null item reads as null.
            return item == null ? null : this.Descriptor.GetValue(item);
        }

        public void SetValue(object item, object value)
        {
            // A null item or a read-only property is skipped without an error.
            if (item != null && !this.Descriptor.IsReadOnly)
            {
                this.Descriptor.SetValue(item, value);
            }
        }
    }

    /// <summary>
    /// A column bound to an item property through <see cref="DataMemberBinding"/>.
    /// </summary>
    public abstract class GridViewBoundColumnBase : GridViewColumn
    {
        private Binding dataMemberBinding;
        private ItemPropertyInfo itemPropertyInfo;
        /// <summary>
        /// Marks the lookup as done, so a lookup that found no property is not repeated; it stays
        /// false while the grid has no items, so the lookup is tried again later.
        /// </summary>
        private bool itemPropertyInfoResolved;

        protected GridViewBoundColumnBase()
        {
            this.EditTriggers = GridViewEditTriggers.Default;
            this.BindingTarget = TextBlock.TextProperty;
        }

        public Binding DataMemberBinding
        {
            get
            {
                return this.dataMemberBinding;
            }

            set
            {
                // A new binding clears the cached property info, so the next read looks it up
                // again.
                this.dataMemberBinding = value;
                this.RefreshDataRelatedProperties();
            }
        }

        public GridViewValidationMode? ValidatesOnDataErrors { get; set; }

        public GridViewEditTriggers EditTriggers { get; set; }

        public Style EditorStyle { get; set; }

        /// <summary>
        /// The property of the edit element that the edit binding targets.
        /// </summary>
        public DependencyProperty BindingTarget { get; protected set; }

        /// <summary>
        /// Cells bind to the item when the column has a binding path.
        /// </summary>
        protected bool ShouldUseBinding
        {
            get { return this.DataMemberBinding != null && this.DataMemberBinding.Path != null && !string.IsNullOrEmpty(this.DataMemberBinding.Path.Path); }
        }

        /// <summary>
        /// The item property of the binding path (first level), looked up on the grid's first item.
        /// </summary>
        public ItemPropertyInfo ItemPropertyInfo
        {
            get
            {
                if (!this.itemPropertyInfoResolved && this.DataControl != null && this.ShouldUseBinding)
                {
                    // The item type is taken from the first item only, and its result is then used
                    // for every row.
                    object item = this.DataControl.Items.Count > 0 ? this.DataControl.Items[0] : null;
                    if (item != null)
                    {
                        var descriptor = TypeDescriptor.GetProperties(item)[this.GetDataMemberName()];
                        this.itemPropertyInfo = descriptor != null ? new ItemPropertyInfo(descriptor) : null;
                        this.itemPropertyInfoResolved = true;
                    }
                }

                return this.itemPropertyInfo;
            }
        }

        public string GetDataMemberName()
        {
            // An empty string, never null, when there is no binding or path.
            return this.DataMemberBinding != null && this.DataMemberBinding.Path != null ? this.DataMemberBinding.Path.Path ?? string.Empty : string.Empty;
        }

        public GridViewValidationMode GetEffectiveValidationMode()
        {
            // The column's own setting wins; a detached column with none falls back to Default.
            if (this.ValidatesOnDataErrors.HasValue)
            {
                return this.ValidatesOnDataErrors.Value;
            }

            return this.DataControl != null ? this.DataControl.ValidatesOnDataErrors : GridViewValidationMode.Default;
        }

        /// <summary>
        /// The item's own errors: IDataErrorInfo (Error for the whole item, the indexer for a property) and INotifyDataErrorInfo.
        /// </summary>
        public static IEnumerable<string> GetDataErrorValidationErrors(object dataItem, string propertyName)
        {
            var errors = new List<string>();
            IDataErrorInfo dataErrorInfo = dataItem as IDataErrorInfo;
            if (dataErrorInfo != null)
            {
                // An empty or null property name asks IDataErrorInfo for the item-level error;
                // otherwise the property's indexer is used.
                string error = string.IsNullOrEmpty(propertyName) ? dataErrorInfo.Error : dataErrorInfo[propertyName];
                if (!string.IsNullOrEmpty(error))
                {
                    errors.Add(error);
                }
            }

            INotifyDataErrorInfo notifyDataErrorInfo = dataItem as INotifyDataErrorInfo;
            if (notifyDataErrorInfo != null)
            {
                // An item may implement both interfaces, in which case the errors from both are
                // combined; null entries are skipped.
                IEnumerable itemErrors = notifyDataErrorInfo.GetErrors(propertyName ?? string.Empty);
                if (itemErrors != null)
                {
                    errors.AddRange(itemErrors.Cast<object>().Where(o => o != null).Select(o => o.ToString()));
                }
            }

            return errors;
        }

        internal void ClearOldItemReference(object item)
        {
            // Acts only once the grid has no items, so the next read resolves against the new
            // first item.
            if (this.DataControl != null && this.DataControl.Items.Count == 0)
            {
                this.itemPropertyInfo = null;
                this.itemPropertyInfoResolved = false;
            }
        }

        internal override void RefreshDataRelatedProperties()
        {
            this.itemPropertyInfo = null;
            this.itemPropertyInfoResolved = false;
        }

        public static void SetTheme(FrameworkElement element, GridViewCell cell)
        {
            StyleManager.SetThemeFromParent(element, cell);
        }

        /// <summary>
        /// The item's value at the binding path; for an <see cref="ExportElement"/> the header or footer.
        /// </summary>
        public override object GetCellContent(object item)
        {
            if (item is ExportElement)
            {
                return base.GetCellContent(item);
            }

            if (item == null || !this.ShouldUseBinding)
            {
                return null;
            }

            // The path is walked one dotted segment at a time. For example, "Customer.Name" reads
            // Customer and then Name, and returns null if Customer is null or either property is
            // missing.
            object value = item;
            foreach (string part in this.GetDataMemberName().Split('.'))
            {
                if (value == null)
                {
                    return null;
                }

                var descriptor = TypeDescriptor.GetProperties(value)[part];
                if (descriptor == null)
                {
                    return null;
                }

                value = descriptor.GetValue(value);
            }

            return value;
        }

        protected void SetBindingIfNeeded(FrameworkElement element, DependencyProperty property)
        {
            // An existing binding on the element is never replaced, so repeated calls have no
            // further effect.
            if (BindingOperations.GetBinding(element, property) == null)
            {
                element.SetBinding(property, GridView.BindingExtensions.CloneBinding(this.DataMemberBinding, this.GetEffectiveValidationMode()));
            }
        }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            // A cell template, or a column without a path, uses the base element instead.
            if (this.CellTemplate != null || !this.ShouldUseBinding)
            {
                return base.CreateCellElement(cell, dataItem);
            }

            // The cell's existing TextBlock is reused, and its Text binding is replaced.
            var textBlock = cell.Content as TextBlock ?? new TextBlock();
            var binding = GridView.BindingExtensions.CloneBinding(this.DataMemberBinding, this.GetEffectiveValidationMode());
            // DataFormatString applies only when the binding has no StringFormat of its own.
            if (!string.IsNullOrEmpty(this.DataFormatString) && string.IsNullOrEmpty(binding.StringFormat))
            {
                binding.StringFormat = this.DataFormatString;
            }

            textBlock.SetBinding(TextBlock.TextProperty, binding);
            return textBlock;
        }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            var textBox = new TextBox();
            if (this.ShouldUseBinding)
            {
                // Edits reach the item only when the binding's source is updated explicitly, and
                // the edit target becomes the TextBox text.
                textBox.SetBinding(TextBox.TextProperty, GridView.BindingExtensions.CloneBindingForEdit(this.DataMemberBinding, this.GetEffectiveValidationMode()));
                this.BindingTarget = TextBox.TextProperty;
            }

            if (this.EditorStyle != null)
            {
                textBox.Style = this.EditorStyle;
            }

            return textBox;
        }

        protected internal override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            TextBox textBox = editingElement as TextBox;
            if (textBox != null)
            {
                // The whole text is selected so typing replaces it, and the text from before the
                // edit is returned.
                textBox.SelectAll();
                return textBox.Text;
            }

            return null;
        }
    }

    /// <summary>
    /// The text column the grid generates for each item property.
    /// </summary>
    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }

    /// <summary>
    /// The read-only check box a check box column shows.
    /// </summary>
    public class GridViewCheckBox : CheckBox
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The grid's columns; keeps their display indexes and star widths.
    /// </summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        internal GridViewDataControl Owner { get; set; }

        /// <summary>
        /// Gives columns without a display index the next free one, in collection order.
        /// </summary>
        internal void InitializeDisplayIndexes()
        {
            // Numbering continues after the highest index in use, and starts at 0 when every
            // column is -1. For example, indexes -1, 3 and -1 become 4, 3 and 5.
            int next = this.Count == 0 ? 0 : Math.Max(0, this.Max(c => c.DisplayIndex) + 1);
            foreach (var column in this)
            {
                if (column.DisplayIndex < 0)
                {
                    column.DisplayIndex = next++;
                }
            }
        }

        internal void ClearDisplayIndexMap()
        {
            // After this, InitializeDisplayIndexes numbers every column from 0 in collection
            // order.
            foreach (var column in this)
            {
                column.DisplayIndex = -1;
            }
        }

        /// <summary>
        /// Shares the width the other columns leave between the star columns by their factors; the rows and headers
        /// then take the new widths.
        /// </summary>
        internal void InvalidateColumnWidthsCalculation()
        {
            // Nothing is shared out before the grid has a width.
            if (this.Owner == null || this.Owner.ActualWidth <= 0)
            {
                return;
            }

            // Auto columns that have not been measured count as 80 each.
            double fixedWidth = this.Where(c => c.IsVisible && !c.Width.IsStar).Sum(c => c.CellWidth);
            double stars = this.Where(c => c.IsVisible && c.Width.IsStar).Sum(c => c.Width.Value);
            double rest = Math.Max(0, this.Owner.ColumnsViewportWidth - fixedWidth);
            bool changed = false;
            foreach (var column in this.Where(c => c.IsVisible && c.Width.IsStar).ToList())
            {
                var width = column.Width;
                // For example, a 600-pixel viewport with 200 fixed and factors of 1 and 3 leaves
                // 400, which gives 100 and 300. If the factors total 0, every star column gets 0.
                width.DisplayValue = stars > 0 ? rest * width.Value / stars : 0;
                // Compared with the old width before it is assigned; an old NaN always counts as
                // changed.
                changed |= width.DisplayValue != column.Width.DisplayValue;
                column.Width = width;
            }

            // The header, footer and rows are refreshed only when some star width actually moved.
            if (changed)
            {
                this.Owner.RefreshHeaderAndFooter();
                this.Owner.RefreshVisualizedRows();
            }
        }

        protected override void InsertItem(int index, GridViewColumn item)
        {
            // The column is attached before it is inserted, so handlers of the collection's change
            // event see it with its grid set.
            item.DataControl = this.Owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Copies of a column binding for display and for edit.
    /// </summary>
    public static class BindingExtensions
    {
        /// <summary>
        /// A one-way copy for display.
        /// </summary>
        public static Binding CloneBinding(Binding binding, GridViewValidationMode validationMode)
        {
            Binding clone = Copy(binding);
            clone.Mode = BindingMode.OneWay;
            // The copy validates data errors only when the view-mode flag is set.
            clone.ValidatesOnDataErrors = validationMode.IsGridViewValidationModeSet(GridViewValidationMode.InViewMode);
            return clone;
        }

        /// <summary>
        /// A two-way copy that writes to the item only when the edit is committed (explicit update).
        /// </summary>
        public static Binding CloneBindingForEdit(Binding binding, GridViewValidationMode validationMode)
        {
            Binding clone = Copy(binding);
            clone.Mode = BindingMode.TwoWay;
            // Explicit means the item is written only when the edit commits the binding.
            // Exceptions from conversion or the setter become validation errors that raise the
            // validation error event.
            clone.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            clone.ValidatesOnDataErrors = validationMode.IsGridViewValidationModeSet(GridViewValidationMode.InEditMode);
            clone.ValidatesOnExceptions = true;
            clone.NotifyOnValidationError = true;
            return clone;
        }

        private static Binding Copy(Binding binding)
        {
            Binding clone = new Binding();
            // A null binding gives an empty one, which binds to the element's data context itself.
            if (binding == null)
            {
                return clone;
            }

            // Mode, update trigger and validation settings are not copied; each caller sets them.
            clone.Path = binding.Path;
            clone.Converter = binding.Converter;
            clone.ConverterParameter = binding.ConverterParameter;
            clone.ConverterCulture = binding.ConverterCulture;
            clone.StringFormat = binding.StringFormat;
            clone.TargetNullValue = binding.TargetNullValue;
            clone.FallbackValue = binding.FallbackValue;
            if (binding.Source != null)
            {
                clone.Source = binding.Source;
            }

            return clone;
        }
    }

    /// <summary>
    /// Element helpers of the grid's columns.
    /// </summary>
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Hides the validation adorner of a display element (the cell shows errors itself).
        /// </summary>
        public static FrameworkElement RemoveErrorTemplate(FrameworkElement element)
        {
            // A null error template removes the validation adorner; the same element is returned
            // so calls can be chained.
            Validation.SetErrorTemplate(element, null);
            return element;
        }
    }
}
