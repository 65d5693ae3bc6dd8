using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The grid's properties, events, state and the operations its other parts call.
    /// </summary>
    public partial class GridViewDataControl : IGeneratorHost
    {
        /// <summary>
        /// Name of the template part that EnsureInternalScrollControls takes as the rows' scroll
        /// viewer; when the template lacks it, ColumnsViewportWidth falls back to the grid's own
        /// ActualWidth.
        /// </summary>
        internal const string ItemsScrollViewerPartName = "PART_ItemsScrollViewer";
        /// <summary>
        /// Names shared by the grid-line property registrations below, so registration and lookup
        /// use one string.
        /// </summary>
        internal const string GridLinesVisibilityPropertyName = "GridLinesVisibility";
        internal const string VerticalGridLinesBrushPropertyName = "VerticalGridLinesBrush";
        internal const string HorizontalGridLinesBrushPropertyName = "HorizontalGridLinesBrush";

        #region Dependency properties

        /// <summary>
        /// ShowColumnHeaders and ShowInsertRow are both registered with this property's change
        /// callback, which passes the old and new values to OnShowColumnHeadersChanged.
        /// </summary>
        public static readonly DependencyProperty ShowColumnHeadersProperty = DependencyProperty.Register("ShowColumnHeaders", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true, OnShowColumnHeadersPropertyChanged));
        /// <summary>
        /// The three visibility flags here each have their own callback; ChangeVisualState maps
        /// each flag to a pair of Visible/Collapsed visual states.
        /// </summary>
        public static readonly DependencyProperty ShowColumnFootersProperty = DependencyProperty.Register("ShowColumnFooters", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(false, OnShowColumnFootersChanged));
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register("ShowGroupPanel", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true, OnShowGroupPanelChanged));
        public static readonly DependencyProperty ShowGroupFootersProperty = DependencyProperty.Register("ShowGroupFooters", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(false, OnShowGroupFootersPropertyChanged));
        /// <summary>
        /// RealTime is the default; only in Deferred mode does dragging the vertical thumb feed the
        /// scroll indicator with isScrolling set (see OnItemsScrollBarScroll).
        /// </summary>
        public static readonly DependencyProperty ScrollModeProperty = DependencyProperty.Register("ScrollMode", typeof(ScrollUpdateMode), typeof(GridViewDataControl), new PropertyMetadata(ScrollUpdateMode.RealTime, OnScrollModeChanged));
        public static readonly DependencyProperty GridLinesVisibilityProperty = DependencyProperty.Register(GridLinesVisibilityPropertyName, typeof(GridLinesVisibility), typeof(GridViewDataControl), new PropertyMetadata(GridLinesVisibility.Both, OnGridLinesVisibilityPropertyChanged));
        public static readonly DependencyProperty VerticalGridLinesBrushProperty = DependencyProperty.Register(VerticalGridLinesBrushPropertyName, typeof(Brush), typeof(GridViewDataControl), new PropertyMetadata(Brushes.LightGray, OnVerticalGridLinesBrushPropertyChanged));
        public static readonly DependencyProperty HorizontalGridLinesBrushProperty = DependencyProperty.Register(HorizontalGridLinesBrushPropertyName, typeof(Brush), typeof(GridViewDataControl), new PropertyMetadata(Brushes.LightGray, OnHorizontalGridLinesBrushPropertyChanged));
        /// <summary>
        /// FrozenColumnCount has no change callback; CoerceFrozenColumnCount clamps each value into
        /// the range 0 to Columns.Count.
        /// </summary>
        public static readonly DependencyProperty FrozenColumnCountProperty = DependencyProperty.Register("FrozenColumnCount", typeof(int), typeof(GridViewDataControl), new PropertyMetadata(0, null, CoerceFrozenColumnCount));
        public static readonly DependencyProperty ReorderColumnsModeProperty = DependencyProperty.Register("ReorderColumnsMode", typeof(ColumnReorderOptions), typeof(GridViewDataControl), new PropertyMetadata(ColumnReorderOptions.Reorder));
        public static readonly DependencyProperty ParentRowProperty = DependencyProperty.Register("ParentRow", typeof(GridViewRow), typeof(GridViewDataControl), new PropertyMetadata(null));
        public static readonly DependencyProperty LanguagePropertyRelayProperty = DependencyProperty.Register("LanguagePropertyRelay", typeof(XmlLanguage), typeof(GridViewDataControl), new PropertyMetadata(null, OnLanguagePropertyRelayChanged));
        /// <summary>
        /// From here the row appearance properties share OnRowLayoutPropertyChanged, which releases
        /// the realized rows and remeasures the panel so every visible row is prepared again with
        /// the new value; RowHeight defaults to 24.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register("RowHeight", typeof(double), typeof(GridViewDataControl), new PropertyMetadata(24d, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty AlternateRowBackgroundProperty = DependencyProperty.Register("AlternateRowBackground", typeof(Brush), typeof(GridViewDataControl), new PropertyMetadata(null, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty AlternateRowStyleProperty = DependencyProperty.Register("AlternateRowStyle", typeof(Style), typeof(GridViewDataControl), new PropertyMetadata(null, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty AlternateRowStyleSelectorProperty = DependencyProperty.Register("AlternateRowStyleSelector", typeof(StyleSelector), typeof(GridViewDataControl), new PropertyMetadata(null, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty RowStyleProperty = DependencyProperty.Register("RowStyle", typeof(Style), typeof(GridViewDataControl), new PropertyMetadata(null, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty RowStyleSelectorProperty = DependencyProperty.Register("RowStyleSelector", typeof(StyleSelector), typeof(GridViewDataControl), new PropertyMetadata(null, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty GroupRowStyleProperty = DependencyProperty.Register("GroupRowStyle", typeof(Style), typeof(GridViewDataControl), new PropertyMetadata(null, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty GroupRowStyleSelectorProperty = DependencyProperty.Register("GroupRowStyleSelector", typeof(StyleSelector), typeof(GridViewDataControl), new PropertyMetadata(null, OnRowLayoutPropertyChanged));
        /// <summary>
        /// AutoExpandGroups and AutoGenerateColumns have no callbacks. AutoGenerateColumns is read
        /// by Bind and OnItemsCollectionChanged, so a new value takes effect at the next bind or
        /// items change.
        /// </summary>
        public static readonly DependencyProperty AutoExpandGroupsProperty = DependencyProperty.Register("AutoExpandGroups", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(false));
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableRowVirtualizationProperty = DependencyProperty.Register("EnableRowVirtualization", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty ShowInsertRowProperty = DependencyProperty.Register("ShowInsertRow", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(false, OnShowColumnHeadersPropertyChanged));
        /// <summary>
        /// IsBusy switches between the Busy and Idle visual states; a SelectionMode change makes
        /// the selection handling initialize its mode again.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(false, OnIsBusyChanged));
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(GridViewDataControl), new PropertyMetadata(SelectionMode.Single, OnSelectionModeChanged));
        public static readonly DependencyProperty CanUserSelectProperty = DependencyProperty.Register("CanUserSelect", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));
        /// <summary>
        /// Default validation mode; PerformCellValidation asks the column for its effective mode,
        /// so this is a grid-wide default.
        /// </summary>
        public static readonly DependencyProperty ValidatesOnDataErrorsProperty = DependencyProperty.Register("ValidatesOnDataErrors", typeof(GridViewValidationMode), typeof(GridViewDataControl), new PropertyMetadata(GridViewValidationMode.Default));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(false));
        public static readonly DependencyProperty RowDetailsTemplateProperty = DependencyProperty.Register("RowDetailsTemplate", typeof(DataTemplate), typeof(GridViewDataControl), new PropertyMetadata(null, FixMemoryLeakOnDataTemplateChanged));
        public static readonly DependencyProperty RowDetailsVisibilityProperty = DependencyProperty.Register("RowDetailsVisibility", typeof(Visibility), typeof(GridViewDataControl), new PropertyMetadata(Visibility.Collapsed, OnRowLayoutPropertyChanged));
        public static readonly DependencyProperty HierarchyChildTemplateProperty = DependencyProperty.Register("HierarchyChildTemplate", typeof(DataTemplate), typeof(GridViewDataControl), new PropertyMetadata(null, FixMemoryLeakOnDataTemplateChanged));
        public static readonly DependencyProperty HierarchyChildTemplateSelectorProperty = DependencyProperty.Register("HierarchyChildTemplateSelector", typeof(DataTemplateSelector), typeof(GridViewDataControl), new PropertyMetadata(null));
        /// <summary>
        /// Read-only from outside: the CLR setter is internal, so only grid code flips it.
        /// </summary>
        public static readonly DependencyProperty IsScrollingProperty = DependencyProperty.Register("IsScrolling", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(false));

        #endregion

        #region Routed events

        /// <summary>
        /// Every routed event here bubbles, so handlers on the grid's ancestors also receive it;
        /// the CLR event wrappers below attach through AddHandler and RemoveHandler.
        /// </summary>
        public static readonly RoutedEvent DeletingEvent = EventManager.RegisterRoutedEvent("Deleting", RoutingStrategy.Bubble, typeof(EventHandler<GridViewDeletingEventArgs>), typeof(GridViewDataControl));
        public static readonly RoutedEvent DeletedEvent = EventManager.RegisterRoutedEvent("Deleted", RoutingStrategy.Bubble, typeof(EventHandler<GridViewDeletedEventArgs>), typeof(GridViewDataControl));
        public static readonly RoutedEvent RowActivatedEvent = EventManager.RegisterRoutedEvent("RowActivated", RoutingStrategy.Bubble, typeof(EventHandler<RowEventArgs>), typeof(GridViewDataControl));
        public static readonly RoutedEvent RowValidatingEvent = EventManager.RegisterRoutedEvent("RowValidating", RoutingStrategy.Bubble, typeof(EventHandler<GridViewRowValidatingEventArgs>), typeof(GridViewDataControl));
        public static readonly RoutedEvent RowEditEndedEvent = EventManager.RegisterRoutedEvent("RowEditEnded", RoutingStrategy.Bubble, typeof(EventHandler<GridViewRowEditEndedEventArgs>), typeof(GridViewDataControl));
        public static readonly RoutedEvent CellEditEndedEvent = EventManager.RegisterRoutedEvent("CellEditEnded", RoutingStrategy.Bubble, typeof(EventHandler<GridViewCellEditEndedEventArgs>), typeof(GridViewDataControl));
        public static readonly RoutedEvent DataErrorEvent = EventManager.RegisterRoutedEvent("DataError", RoutingStrategy.Bubble, typeof(EventHandler<DataErrorEventArgs>), typeof(GridViewDataControl));
        /// <summary>
        /// Raised for the Space key in OnKeyDown; SelectionKeyPressed handles it on the grid.
        /// </summary>
        public static readonly RoutedEvent SelectionKeyEvent = EventManager.RegisterRoutedEvent("SelectionKey", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GridViewDataControl));

        #endregion

        /// <summary>
        /// Created once in the constructor with Owner set to this and never replaced, so Columns
        /// and InternalColumns return the same instance.
        /// </summary>
        private readonly GridViewColumnCollection columns;
        /// <summary>
        /// Backs SelectedItems and SelectedItem. OnItemsCollectionChanged removes entries that are
        /// no longer in Items, and SyncSelectedRows marks rows from it.
        /// </summary>
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        private readonly ObservableCollection<GridViewColumnGroup> columnGroups = new ObservableCollection<GridViewColumnGroup>();
        /// <summary>
        /// Realized rows that SetCurrentItem, SyncSelectedRows and NotifyPropertyChanged update. It
        /// is a set, so a row is tracked once at most.
        /// </summary>
        private readonly HashSet<GridViewRowItem> rowTrackingRoot = new HashSet<GridViewRowItem>();
        private readonly List<Action> initColumnWidthActions = new List<Action>();
        private CultureInfo cultureInfo;
        private GridViewCell currentCellContainer;
        /// <summary>
        /// Snapshot taken in BeginRowEdit, keyed by item property name; a second column bound to
        /// the same property overwrites the same key with the same value.
        /// </summary>
        private Dictionary<string, object> currentlyEditedRowOldValues;
        /// <summary>
        /// Set to true by OnRowClicked and back to false by OnMouseLeftButtonUp, so it spans one
        /// press of the left button.
        /// </summary>
        private bool handleSelectionOnMouseUp;
        private IList<int> inpcSubscriptions;
        private IList<int> indeiSubscriptions;
        private IDictionary<int, IEnumerable<IDisposable>> propertyDescriptorValueChangedSubscriptions;
        private ScrollContentPresenter internalScrollContentPresenter;
        private ScrollViewer internalScrollHost;
        /// <summary>
        /// Set when a data source arrives before the control has loaded, marking that the full Bind
        /// is still owed.
        /// </summary>
        private bool shouldBind;
        /// <summary>
        /// Mirrors GroupDescriptors.Count &gt; 0 and is written only through SetIsGrouping.
        /// </summary>
        private bool isGrouping;
        /// <summary>
        /// Replaced as a whole in RecreateItemContainerGenerator; ItemContainerGenerator and
        /// ItemContainerGeneratorInternal both return this field, so callers that fetch it again
        /// see the new generator.
        /// </summary>
        private IContainerGeneratorInternal itemContainerGenerator;

        /// <summary>
        /// Runs once for the type. It points the default style key at this type so its theme style
        /// applies, and it registers class-wide bindings for SelectAll, Copy and Paste, so each
        /// instance answers these commands without bindings of its own.
        /// </summary>
        static GridViewDataControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(typeof(GridViewDataControl)));
            CommandManager.RegisterClassCommandBinding(typeof(GridViewDataControl), new CommandBinding(ApplicationCommands.SelectAll, SelectAllExecuted, SelectAllCanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridViewDataControl), new CommandBinding(ApplicationCommands.Copy, CopyExecuted, CopyCanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridViewDataControl), new CommandBinding(ApplicationCommands.Paste, PasteExecuted, PasteCanExecute));
        }

        /// <summary>
        /// The columns handler is attached right after the collection is created, so every column
        /// added later gets DataControl set. The layout strategy, selection handlers and container
        /// generator all receive this instance, and the Items lambdas capture it.
        /// </summary>
        public GridViewDataControl()
        {
            this.columns = new GridViewColumnCollection { Owner = this };
            this.columns.CollectionChanged += this.OnColumnsCollectionChanged;
            this.ItemStorage = new ItemAttachedStorage();
            this.ItemHeightsStorage = new ItemDataCellPresenterHeightStroage();
            this.TableDefinition = new TableDefinition();
            this.LayoutStrategy = new FlatLayoutStrategy(this);
            this.Selection = new Telerik.Windows.Controls.GridView.Selection.CompositeSelectionHandler(this);
            this.SelectionDrag = new Telerik.Windows.Controls.GridView.Selection.SelectionDragHandler(this);
            this.IsLocalizationLanguageRespected = true;
            this.ShouldHandleSelection = true;
            this.itemContainerGenerator = new FlatContainerGenerator(this);
            this.InitializeSelection();
            this.InitializeCultureInfo();
            this.BindLanguagePropertyRelay();
            // A descriptor change updates the grouping flag and, once loaded, rebuilds the
            // containers; every items change may generate columns and prunes the selection and
            // current item.
            this.Items.GroupDescriptors.CollectionChanged += (s, e) => this.OnGroupDescriptorsChanged();
            this.Items.CollectionChanged += (s, e) => this.OnItemsCollectionChanged(e);
            // A column group change re-renders only the header and footer rows; data rows are left
            // alone.
            this.columnGroups.CollectionChanged += (s, e) => this.RefreshHeaderAndFooter();
        }

        #region Events

        public event EventHandler<GridViewDeletingEventArgs> Deleting
        {
            add { this.AddHandler(DeletingEvent, value); }
            remove { this.RemoveHandler(DeletingEvent, value); }
        }

        public event EventHandler<GridViewDeletedEventArgs> Deleted
        {
            add { this.AddHandler(DeletedEvent, value); }
            remove { this.RemoveHandler(DeletedEvent, value); }
        }

        public event EventHandler<RowEventArgs> RowActivated
        {
            add { this.AddHandler(RowActivatedEvent, value); }
            remove { this.RemoveHandler(RowActivatedEvent, value); }
        }

        public event EventHandler<GridViewRowValidatingEventArgs> RowValidating
        {
            add { this.AddHandler(RowValidatingEvent, value); }
            remove { this.RemoveHandler(RowValidatingEvent, value); }
        }

        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded
        {
            add { this.AddHandler(RowEditEndedEvent, value); }
            remove { this.RemoveHandler(RowEditEndedEvent, value); }
        }

        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded
        {
            add { this.AddHandler(CellEditEndedEvent, value); }
            remove { this.RemoveHandler(CellEditEndedEvent, value); }
        }

        /// <summary>
        /// Plain CLR events, not routed: they reach only handlers on this grid and are raised by
        /// OnRowLoaded and OnRowUnloaded with the grid as sender.
        /// </summary>
        public event EventHandler<RowLoadedEventArgs> RowLoaded;

        public event EventHandler<RowUnloadedEventArgs> RowUnloaded;

        /// <summary>
        /// Raised through OnElementExporting and OnElementExported while an export renders.
        /// </summary>
        public event EventHandler<GridViewElementExportingEventArgs> ElementExporting;

        public event EventHandler<GridViewElementExportedEventArgs> ElementExported;

        #endregion

        #region Properties

        public bool ShowColumnHeaders
        {
            get { return (bool)this.GetValue(ShowColumnHeadersProperty); }
            set { this.SetValue(ShowColumnHeadersProperty, value); }
        }

        public bool ShowColumnFooters
        {
            get { return (bool)this.GetValue(ShowColumnFootersProperty); }
            set { this.SetValue(ShowColumnFootersProperty, value); }
        }

        public bool ShowGroupPanel
        {
            get { return (bool)this.GetValue(ShowGroupPanelProperty); }
            set { this.SetValue(ShowGroupPanelProperty, value); }
        }

        public bool ShowGroupFooters
        {
            get { return (bool)this.GetValue(ShowGroupFootersProperty); }
            set { this.SetValue(ShowGroupFootersProperty, value); }
        }

        public ScrollUpdateMode ScrollMode
        {
            get { return (ScrollUpdateMode)this.GetValue(ScrollModeProperty); }
            set { this.SetValue(ScrollModeProperty, value); }
        }

        public int FrozenColumnCount
        {
            get { return (int)this.GetValue(FrozenColumnCountProperty); }
            set { this.SetValue(FrozenColumnCountProperty, value); }
        }

        public double RowHeight
        {
            get { return (double)this.GetValue(RowHeightProperty); }
            set { this.SetValue(RowHeightProperty, value); }
        }

        public Brush AlternateRowBackground
        {
            get { return (Brush)this.GetValue(AlternateRowBackgroundProperty); }
            set { this.SetValue(AlternateRowBackgroundProperty, value); }
        }

        public Style AlternateRowStyle
        {
            get { return (Style)this.GetValue(AlternateRowStyleProperty); }
            set { this.SetValue(AlternateRowStyleProperty, value); }
        }

        public StyleSelector AlternateRowStyleSelector
        {
            get { return (StyleSelector)this.GetValue(AlternateRowStyleSelectorProperty); }
            set { this.SetValue(AlternateRowStyleSelectorProperty, value); }
        }

        public Style RowStyle
        {
            get { return (Style)this.GetValue(RowStyleProperty); }
            set { this.SetValue(RowStyleProperty, value); }
        }

        public StyleSelector RowStyleSelector
        {
            get { return (StyleSelector)this.GetValue(RowStyleSelectorProperty); }
            set { this.SetValue(RowStyleSelectorProperty, value); }
        }

        public Style GroupRowStyle
        {
            get { return (Style)this.GetValue(GroupRowStyleProperty); }
            set { this.SetValue(GroupRowStyleProperty, value); }
        }

        public StyleSelector GroupRowStyleSelector
        {
            get { return (StyleSelector)this.GetValue(GroupRowStyleSelectorProperty); }
            set { this.SetValue(GroupRowStyleSelectorProperty, value); }
        }

        public bool AutoExpandGroups
        {
            get { return (bool)this.GetValue(AutoExpandGroupsProperty); }
            set { this.SetValue(AutoExpandGroupsProperty, value); }
        }

        public bool AutoGenerateColumns
        {
            get { return (bool)this.GetValue(AutoGenerateColumnsProperty); }
            set { this.SetValue(AutoGenerateColumnsProperty, value); }
        }

        public bool EnableRowVirtualization
        {
            get { return (bool)this.GetValue(EnableRowVirtualizationProperty); }
            set { this.SetValue(EnableRowVirtualizationProperty, value); }
        }

        public bool ShowInsertRow
        {
            get { return (bool)this.GetValue(ShowInsertRowProperty); }
            set { this.SetValue(ShowInsertRowProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)this.GetValue(IsBusyProperty); }
            set { this.SetValue(IsBusyProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)this.GetValue(SelectionModeProperty); }
            set { this.SetValue(SelectionModeProperty, value); }
        }

        public bool CanUserSelect
        {
            get { return (bool)this.GetValue(CanUserSelectProperty); }
            set { this.SetValue(CanUserSelectProperty, value); }
        }

        public GridViewValidationMode ValidatesOnDataErrors
        {
            get { return (GridViewValidationMode)this.GetValue(ValidatesOnDataErrorsProperty); }
            set { this.SetValue(ValidatesOnDataErrorsProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        public DataTemplate RowDetailsTemplate
        {
            get { return (DataTemplate)this.GetValue(RowDetailsTemplateProperty); }
            set { this.SetValue(RowDetailsTemplateProperty, value); }
        }

        public Visibility RowDetailsVisibility
        {
            get { return (Visibility)this.GetValue(RowDetailsVisibilityProperty); }
            set { this.SetValue(RowDetailsVisibilityProperty, value); }
        }

        public DataTemplate HierarchyChildTemplate
        {
            get { return (DataTemplate)this.GetValue(HierarchyChildTemplateProperty); }
            set { this.SetValue(HierarchyChildTemplateProperty, value); }
        }

        public DataTemplateSelector HierarchyChildTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(HierarchyChildTemplateSelectorProperty); }
            set { this.SetValue(HierarchyChildTemplateSelectorProperty, value); }
        }

        public bool IsScrolling
        {
            get { return (bool)this.GetValue(IsScrollingProperty); }
            internal set { this.SetValue(IsScrollingProperty, value); }
        }

        /// <summary>
        /// When true, the grid formats with the culture of its Language; else with the current culture.
        /// </summary>
        public bool IsLocalizationLanguageRespected { get; set; }

        /// <summary>
        /// The same instance as InternalColumns; adding to it triggers OnColumnsCollectionChanged,
        /// which links the column to this grid.
        /// </summary>
        public GridViewColumnCollection Columns
        {
            get { return this.columns; }
        }

        internal GridViewColumnCollection InternalColumns
        {
            get { return this.columns; }
        }

        /// <summary>
        /// The column groups whose merged headers stand above the column headers.
        /// </summary>
        public ObservableCollection<GridViewColumnGroup> ColumnGroups
        {
            get { return this.columnGroups; }
        }

        /// <summary>
        /// These descriptors live on Items, so grouping and sorting are applied by the items view,
        /// not by the rows.
        /// </summary>
        public GroupDescriptorCollection GroupDescriptors
        {
            get { return this.Items.GroupDescriptors; }
        }

        public SortDescriptorCollection SortDescriptors
        {
            get { return this.Items.SortDescriptors; }
        }

        /// <summary>
        /// The top-level groups of the items (empty when not grouped).
        /// </summary>
        public IEnumerable<IGroup> Groups
        {
            // Groups are read only while Items reports IsGrouped and has a non-null Groups; OfType
            // drops any entry that is not an IGroup.
            get { return this.Items.IsGrouped && this.Items.Groups != null ? this.Items.Groups.OfType<IGroup>() : Enumerable.Empty<IGroup>(); }
        }

        public IList SelectedItems
        {
            // Exposes the live collection, not a copy, so changes made through it bypass
            // SyncSelectedRows until the next sync.
            get { return this.selectedItems; }
        }

        public object SelectedItem
        {
            // The first entry in the collection's order, or null when nothing is selected.
            get { return this.selectedItems.FirstOrDefault(); }
        }

        /// <summary>
        /// Written only by SetCurrentItem, which also marks the tracked rows.
        /// </summary>
        public object CurrentItem { get; private set; }

        public GridViewColumn CurrentColumn { get; set; }

        public GridViewCell CurrentCell
        {
            // The cell last set as current; it can belong to a row that now shows another item,
            // which the Left/Right handling in OnKeyDown checks for.
            get
            {
                return this.currentCellContainer;
            }

            set
            {
                // A non-null cell also sets CurrentColumn and makes its row's item current, or
                // null when the cell has no parent row. Setting null clears only the cell and
                // leaves CurrentColumn and CurrentItem as they were.
                this.currentCellContainer = value;
                if (value != null)
                {
                    this.CurrentColumn = value.Column;
                    this.SetCurrentItem(value.ParentRow != null ? value.ParentRow.Item : null);
                }
            }
        }

        /// <summary>
        /// BeginRowEdit calls CommitEdit before it assigns a different row, and returns false
        /// without switching when that commit fails.
        /// </summary>
        public GridViewRow RowInEditMode { get; internal set; }

        public GridViewHeaderRow HeaderRow { get; private set; }

        public GridViewFooterRow FooterRow { get; private set; }

        public GridViewNewRow NewRow { get; private set; }

        public GridViewGroupPanel GroupPanel { get; private set; }

        public TableDefinition TableDefinition { get; private set; }

        /// <summary>
        /// The child tables of this grid's table: one child grid per definition under each expanded row.
        /// </summary>
        public IList<TableDefinition> ChildTableDefinitions
        {
            get { return this.TableDefinition.ChildTableDefinitions; }
        }

        /// <summary>
        /// A FlatContainerGenerator from the constructor on; after RecreateItemContainerGenerator,
        /// a reference to the old one points at a disposed generator if that type is disposable.
        /// </summary>
        public override IContainerGenerator ItemContainerGenerator
        {
            get { return this.itemContainerGenerator; }
        }

        internal IContainerGeneratorInternal ItemContainerGeneratorInternal
        {
            get { return this.itemContainerGenerator; }
        }

        internal GridViewScrollViewer ItemsScrollViewer { get; private set; }

        internal Panel ItemsHost { get; private set; }

        /// <summary>
        /// Null when ItemsHost is another kind of panel or is not set yet; callers in this class
        /// check for null first.
        /// </summary>
        internal GridViewVirtualizingPanel VirtualizingPanel
        {
            get { return this.ItemsHost as GridViewVirtualizingPanel; }
        }

        internal ScrollViewer InternalScrollHost
        {
            get { return this.internalScrollHost; }
        }

        internal ScrollPositionIndicator ScrollIndicator { get; private set; }

        /// <summary>
        /// Starts as a FlatLayoutStrategy; expanding and collapsing groups, scrolling a row into
        /// view, finding a row's container and the scroll indicator are delegated to it.
        /// </summary>
        private LayoutStrategyBase LayoutStrategy { get; set; }

        internal Telerik.Windows.Controls.GridView.Selection.GridViewItemSelectionHandler ItemSelection { get; private set; }

        internal Telerik.Windows.Controls.GridView.Selection.CompositeSelectionHandler Selection { get; private set; }

        internal Telerik.Windows.Controls.GridView.Selection.SelectionDragHandler SelectionDrag { get; private set; }

        /// <summary>
        /// True from the constructor on.
        /// </summary>
        internal bool ShouldHandleSelection { get; set; }

        internal bool ShouldKeepScrollState { get; set; }

        /// <summary>
        /// Reflects the last SetIsGrouping call.
        /// </summary>
        internal bool IsGrouping
        {
            get { return this.isGrouping; }
        }

        /// <summary>
        /// The controls of the edited row that take focus in turn; reset when an edit ends.
        /// </summary>
        internal IList<UIElement> FocusableControls { get; set; }

        /// <summary>
        /// Set while a touch is down inside the grid.
        /// </summary>
        internal bool IsTapInside { get; private set; }

        /// <summary>
        /// The data source waiting for the template to be bound.
        /// </summary>
        internal object NewDataSource { get; private set; }

        /// <summary>
        /// Containers made for plain data items are GridViewRow instances.
        /// </summary>
        Type IGeneratorHost.DefaultContainerType
        {
            get { return typeof(GridViewRow); }
        }

        #endregion

        #region Binding and columns

        protected override void OnItemsSourceChanged(object oldValue, object newValue)
        {
            // Recorded in both cases. Before load only the items get the transformed source, and
            // shouldBind notes that columns, display indexes and containers are still owed; after
            // load the full Bind runs at once.
            this.NewDataSource = newValue;
            if (!this.ControlLoaded)
            {
                this.shouldBind = true;
                this.Items.SetItemsSource(this.TransformItemsSource(newValue));
                return;
            }

            this.Bind(newValue);
        }

        /// <summary>
        /// Binds the items to the data source: columns generated for it, display indexes set, containers made anew.
        /// </summary>
        internal void Bind(object dataSource)
        {
            // The source is set first because GenerateColumns reads Items and its
            // SourceCollection.
            this.Items.SetItemsSource(this.TransformItemsSource(dataSource));
            if (this.AutoGenerateColumns)
            {
                this.GenerateColumns();
            }

            // Runs after generation, so manual columns get their data-related settings over the
            // new source; display indexes are then numbered over the final column set.
            this.RefreshNonAutoGeneratedColumnsDataRelatedProperties();
            this.InitializeDisplayIndex();
            this.RefreshHeaderAndFooter();
            // Last, so the new containers are built for the final columns and grouping.
            this.RecreateItemContainerGenerator();
        }

        /// <summary>
        /// A DataTable is shown through its default view and an IListSource through its list; other sources as they are.
        /// </summary>
        internal IEnumerable TransformItemsSource(object dataSource)
        {
            // DataTable is checked before IListSource, which DataTable also implements, so a table
            // yields its DefaultView directly. A source that is none of these three gives null.
            DataTable table = dataSource as DataTable;
            if (table != null)
            {
                return table.DefaultView;
            }

            IListSource listSource = dataSource as IListSource;
            if (listSource != null)
            {
                return listSource.GetList();
            }

            return dataSource as IEnumerable;
        }

        private void GenerateColumns()
        {
            // Copied to a list before removal so the collection is not changed while it is
            // enumerated; each Remove also fires OnColumnsCollectionChanged, which detaches the
            // column.
            foreach (var column in this.columns.Where(c => c.IsAutoGenerated).ToList())
            {
                this.columns.Remove(column);
            }

            // Schema comes from an ITypedList source, which works even with no items, or else from
            // the first item; an empty source that is not typed generates nothing.
            object first = this.Items.Count > 0 ? this.Items[0] : null;
            PropertyDescriptorCollection properties = null;
            ITypedList typedList = this.Items.SourceCollection as ITypedList;
            if (typedList != null)
            {
                properties = typedList.GetItemProperties(null);
            }
            else if (first != null)
            {
                properties = TypeDescriptor.GetProperties(first);
            }

            if (properties == null)
            {
                return;
            }

            // Example: an item with Name (string) and Active (bool) and a manual column bound to
            // Name gives only a check box column for Active, headed by its display name. Each Add
            // fires OnColumnsCollectionChanged, so display indexes and header and footer refresh
            // per column.
            foreach (PropertyDescriptor property in properties)
            {
                // The duplicate check also sees columns added earlier in this loop, so each data
                // member name gets one column at most.
                if (!property.IsBrowsable || this.columns.OfType<GridViewBoundColumnBase>().Any(c => c.GetDataMemberName() == property.Name))
                {
                    continue;
                }

                // Both bool and bool? get a check box column; every other property type gets a
                // data column.
                GridViewBoundColumnBase column = property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?)
                    ? (GridViewBoundColumnBase)new GridViewCheckBoxColumn()
                    : new GridViewDataColumn();
                column.Header = property.DisplayName;
                // UniqueName and the binding path are the property name; the header is the display
                // name, which can differ.
                column.UniqueName = property.Name;
                column.DataMemberBinding = new Binding(property.Name);
                // A read-only property gives a read-only column, which paste and editing respect.
                column.IsReadOnly = property.IsReadOnly;
                column.IsAutoGenerated = true;
                this.columns.Add(column);
            }
        }

        /// <summary>
        /// The first item of a source gives the generated columns; items that are gone leave the selection and the current item.
        /// Before the template is applied, AutoGenerateColumns may still be set: Bind generates then.
        /// </summary>
        private void OnItemsCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Example: a grid loaded over an empty list has no generated columns; the first Add
            // makes Count 1 and columns are generated from that item.
            if (this.ControlLoaded && this.AutoGenerateColumns && this.Items.Count > 0 && !this.columns.Any(c => c.IsAutoGenerated))
            {
                this.GenerateColumns();
            }

            // Add and Move cannot take items away, so only Remove, Replace and Reset prune.
            // Example: A and B selected and B current, then B removed: B leaves selectedItems,
            // rows resync and CurrentItem becomes null.
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                // Collected first so selectedItems is not changed during its own enumeration.
                var gone = this.selectedItems.Where(i => !this.Items.Contains(i)).ToList();
                foreach (object item in gone)
                {
                    this.selectedItems.Remove(item);
                }

                // Rows are resynced only when something actually left the selection.
                if (gone.Count > 0)
                {
                    this.SyncSelectedRows();
                }

                if (this.CurrentItem != null && !this.Items.Contains(this.CurrentItem))
                {
                    this.SetCurrentItem(null);
                }
            }
        }

        private void OnColumnsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                // A removed column first updates the selection with its display index and then
                // loses its link to the grid.
                foreach (GridViewColumn column in e.OldItems)
                {
                    this.UpdateSelectionOnColumnsChanged(ColumnCollectionChangedAction.Remove, column.DisplayIndex, column, -1);
                    column.DataControl = null;
                }
            }

            if (e.NewItems != null)
            {
                foreach (GridViewColumn column in e.NewItems)
                {
                    column.DataControl = this;
                }
            }

            // After any change, display indexes, header and footer and the visible rows are
            // rebuilt, since the cells of every row depend on the column set.
            this.InitializeDisplayIndex();
            this.RefreshHeaderAndFooter();
            this.RefreshVisualizedRows();
        }

        internal void RefreshHeaderAndFooter()
        {
            // Either row may still be null before the template supplies it; each missing one is
            // skipped.
            if (this.HeaderRow != null)
            {
                this.HeaderRow.Refresh();
            }

            if (this.FooterRow != null)
            {
                this.FooterRow.Refresh();
            }
        }

        internal void ClearRowReferences(GridViewRowItem row)
        {
            if (row != null)
            {
                // Only the grid link is dropped; a null row is ignored.
                row.GridViewDataControl = null;
            }
        }

        internal void SetRowReferences(GridViewRowItem row, GridViewDataControl grid)
        {
            if (row == null)
            {
                return;
            }

            // Header and footer rows rebuild their cells for the new grid; other rows get only the
            // reference.
            row.GridViewDataControl = grid;
            if (row is GridViewHeaderRow)
            {
                ((GridViewHeaderRow)row).Refresh();
            }
            else if (row is GridViewFooterRow)
            {
                ((GridViewFooterRow)row).Refresh();
            }
        }

        #endregion

        #region Containers and layout

        /// <summary>
        /// Replaces the container generator (releasing every container) and lays the rows out anew.
        /// </summary>
        internal void RecreateItemContainerGenerator()
        {
            // The old generator is disposed only when its type implements IDisposable.
            var old = this.itemContainerGenerator as IDisposable;
            if (old != null)
            {
                old.Dispose();
            }

            this.itemContainerGenerator = new FlatContainerGenerator(this);
            // The grouping flag is brought in step with the descriptors on every rebuild.
            this.SetIsGrouping(this.GroupDescriptors.Count > 0);
            if (this.VirtualizingPanel != null)
            {
                // Children are cleared and the index storage invalidated so no container or offset
                // from the old generator survives; the remeasure then realizes rows from the new
                // one.
                this.VirtualizingPanel.Children.Clear();
                this.VirtualizingPanel.InvalidateIndexStorage();
                this.VirtualizingPanel.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Prepares every visible row again on the next layout.
        /// </summary>
        internal void RefreshVisualizedRows()
        {
            if (this.itemContainerGenerator != null)
            {
                // Release runs on the current generator, which is not replaced; the remeasure then
                // prepares the visible rows again.
                this.itemContainerGenerator.Release();
            }

            if (this.VirtualizingPanel != null)
            {
                this.VirtualizingPanel.InvalidateMeasure();
            }
        }

        private void EnsureInternalScrollControls()
        {
            // Each part is looked up only while its field is null, so SizeChanged is attached at
            // most once per presenter.
            if (this.internalScrollHost == null)
            {
                this.internalScrollHost = this.GetTemplateChild(ItemsScrollViewerPartName) as ScrollViewer;
                this.ScrollIndicator = this.GetTemplateChild("PART_ScrollPositionIndicator") as ScrollPositionIndicator;
            }

            if (this.internalScrollHost != null && this.internalScrollContentPresenter == null)
            {
                // The scroll viewer's template is applied first so its parts exist before FindName
                // looks for the content presenter.
                this.internalScrollHost.ApplyTemplate();
                this.internalScrollContentPresenter = this.internalScrollHost.Template != null
                    ? this.internalScrollHost.Template.FindName("PART_ScrollContentPresenter", this.internalScrollHost) as ScrollContentPresenter
                    : null;
                if (this.internalScrollContentPresenter != null)
                {
                    this.internalScrollContentPresenter.SizeChanged += this.OnInternalScrollContentPresenterSizeChanged;
                }
            }
        }

        /// <summary>
        /// The width star columns share: the rows' viewport less the expander column before the cells (Generic.xaml).
        /// </summary>
        internal double ColumnsViewportWidth
        {
            // Example: with the presenter 600 wide and child tables present the result is 584;
            // before the presenter is found, the grid's ActualWidth stands in.
            get { return (this.internalScrollContentPresenter != null ? this.internalScrollContentPresenter.ActualWidth : this.ActualWidth) - this.ExpanderWidth; }
        }

        /// <summary>
        /// The data rows' expander before the cells is shown (16 px) only with child tables; the header and footer rows
        /// reserve it as their left padding.
        /// </summary>
        internal double ExpanderWidth
        {
            get { return this.ChildTableDefinitions.Count > 0 ? 16 : 0; }
        }

        private void OnInternalScrollContentPresenterSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The presenter's height becomes RowPanelHeight, and any size change marks the column
            // widths for recalculation against the new viewport.
            this.RowPanelHeight = e.NewSize.Height;
            this.InternalColumns.InvalidateColumnWidthsCalculation();
        }

        /// <summary>
        /// Lets the group panel show the group descriptors and take dropped columns to group by.
        /// </summary>
        private void EnsureDragDropController()
        {
            // Without a group panel in the template there is nothing to wire.
            if (this.GroupPanel == null)
            {
                return;
            }

            this.GroupPanel.ItemsSource = this.GroupDescriptors;
            this.GroupPanel.AllowDrop = true;
            // Removing before adding keeps a single Drop handler however often this runs.
            this.GroupPanel.Drop -= this.OnGroupPanelDrop;
            this.GroupPanel.Drop += this.OnGroupPanelDrop;
        }

        private void OnGroupPanelDrop(object sender, DragEventArgs e)
        {
            // The dragged column is looked up under the data column type first, then under the
            // check box column type.
            GridViewColumn column = e.Data.GetData(typeof(GridViewDataColumn)) as GridViewColumn ?? e.Data.GetData(typeof(GridViewCheckBoxColumn)) as GridViewColumn;
            // Only this grid's own columns group; a column from another grid is ignored and the
            // drop stays unhandled.
            if (column != null && column.DataControl == this)
            {
                // Adding the descriptor fires OnGroupDescriptorsChanged through the constructor's
                // subscription, which rebuilds the containers once loaded.
                this.GroupDescriptors.Add(new ColumnGroupDescriptor { Column = column });
                e.Handled = true;
            }
        }

        private void WireUpEvents()
        {
            // Each handler is removed before being added, so calling this again does not double
            // the subscriptions.
            this.SizeChanged -= this.OnGridSizeChanged;
            this.SizeChanged += this.OnGridSizeChanged;
            if (this.ItemsScrollViewer != null)
            {
                // ScrollBar.ScrollEvent is a routed event, so scroll bars inside the viewer reach
                // this handler through AddHandler.
                this.ItemsScrollViewer.RemoveHandler(ScrollBar.ScrollEvent, new ScrollEventHandler(this.OnItemsScrollBarScroll));
                this.ItemsScrollViewer.AddHandler(ScrollBar.ScrollEvent, new ScrollEventHandler(this.OnItemsScrollBarScroll));
                this.ItemsScrollViewer.ScrollChanged -= this.OnItemsScrollChanged;
                this.ItemsScrollViewer.ScrollChanged += this.OnItemsScrollChanged;
            }
        }

        /// <summary>
        /// The header, footer and new rows follow the rows' horizontal scrolling (scroll viewers of editors report here too).
        /// </summary>
        private void OnItemsScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged from nested scroll viewers bubbles up too; only the rows viewer's own
            // offset moves these rows.
            if (e.OriginalSource != this.ItemsScrollViewer)
            {
                return;
            }

            foreach (GridViewRowItem row in new GridViewRowItem[] { this.HeaderRow, this.FooterRow, this.NewRow })
            {
                if (row != null)
                {
                    // Example: a horizontal offset of 120 gives a left margin of -120, shifting
                    // these rows left by the distance the cells scrolled.
                    row.Margin = new Thickness(-e.HorizontalOffset, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// While the vertical thumb is dragged in deferred scrolling, the indicator shows the row at the thumb's offset.
        /// </summary>
        private void OnItemsScrollBarScroll(object sender, ScrollEventArgs e)
        {
            ScrollBar scrollBar = e.OriginalSource as ScrollBar;
            // Only the vertical bar counts, and only once the panel and its index storage exist.
            if (scrollBar == null || scrollBar.Orientation != Orientation.Vertical || this.VirtualizingPanel == null || this.VirtualizingPanel.IndexStorage == null)
            {
                return;
            }

            // isScrolling is true only for a thumb drag in Deferred mode; every other scroll event
            // passes false along with the index.
            bool isScrolling = this.ScrollMode == ScrollUpdateMode.Deferred && e.ScrollEventType == ScrollEventType.ThumbTrack;
            // IndexFromOffset maps the bar's new vertical offset to the row index at that
            // position.
            this.LayoutStrategy.UpdateScrollIndicator(isScrolling, this.VirtualizingPanel.IndexStorage.IndexFromOffset(e.NewValue));
        }

        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any size change marks the column widths for recalculation.
            this.InternalColumns.InvalidateColumnWidthsCalculation();
        }

        /// <summary>
        /// Prepares a group header (group, header text, expand state, style) or a group footer row.
        /// </summary>
        protected virtual void PrepareContainerForGroupItemOverride(DependencyObject element, object item)
        {
            GroupRowItem groupRowItem = item as GroupRowItem;
            // The item is either a GroupRowItem wrapping the group or the group itself.
            IGroup group = groupRowItem != null ? groupRowItem.Group : item as IGroup;
            StyleManager.SetThemeFromParent(element, this);

            GroupHeaderRow header = element as GroupHeaderRow;
            if (header != null && group != null)
            {
                header.GridViewDataControl = this;
                header.Item = item;
                header.Group = group;
                header.ShouldRaiseLoaded = true;
                // Example: a group at Level 2 gets indent 1 and uses the second descriptor's
                // format. At Level 1 the indent is 0 and the first descriptor applies; at Level 0
                // the lookup index is -1, so the format is {0}.
                header.IndentLevel = Math.Max(0, group.Level - 1);
                ColumnGroupDescriptor descriptor = this.GroupDescriptors.ElementAtOrDefault(group.Level - 1) as ColumnGroupDescriptor;
                string format = descriptor != null && descriptor.Column != null ? descriptor.Column.EffectiveGroupHeaderFormatString : "{0}";
                // The key is formatted with the grid's culture, falling back to the current
                // culture when that is null.
                header.Header = string.Format(this.GetCultureInfo() ?? CultureInfo.CurrentCulture, BindingToExpressionHelper.PrepareStringFormat(format), group.Key);
                // The expand state comes from the grid's stored state, not from the container, so
                // a recycled header shows the right state.
                header.IsExpanded = this.IsGroupExpanded(group);
                // GroupRowStyle wins; the selector is asked only without it, and a null result
                // leaves the header's style as it was.
                Style style = this.GroupRowStyle ?? (this.GroupRowStyleSelector != null ? this.GroupRowStyleSelector.SelectStyle(group, header) : null);
                if (style != null)
                {
                    header.Style = style;
                }

                // A header returns here, so it is never also prepared as a footer.
                return;
            }

            GridViewGroupFooterRow footer = element as GridViewGroupFooterRow;
            if (footer != null && group != null)
            {
                footer.Item = item;
                // The footer takes the grid and the group and prepares its own content.
                footer.Prepare(this, group);
            }
        }

        protected virtual void ClearContainerForGroupOverride(DependencyObject element, object item)
        {
            // Group and item are dropped so a recycled container holds no reference to data it no
            // longer shows.
            GroupHeaderRow header = element as GroupHeaderRow;
            if (header != null)
            {
                header.Group = null;
                header.Item = null;
            }

            GridViewGroupFooterRow footer = element as GridViewGroupFooterRow;
            if (footer != null)
            {
                footer.Group = null;
                footer.Item = null;
            }
        }

        /// <summary>
        /// Releases the containers of group headers and footers.
        /// </summary>
        private void ClearGroupRows()
        {
            var generator = this.itemContainerGenerator as FlatContainerGenerator;
            if (generator != null)
            {
                // The keys are copied to a list so the live key collection is not enumerated while
                // containers are released.
                foreach (var item in generator.RealizedContainers.Keys.OfType<GroupRowItem>().ToList())
                {
                    generator.ReleaseRealizedContainer(item);
                }
            }
        }

        private void InitializeGroupCount()
        {
            this.SetIsGrouping(this.GroupDescriptors.Count > 0);
        }

        internal void SetIsGrouping(bool value)
        {
            this.isGrouping = value;
        }

        private void OnGroupDescriptorsChanged()
        {
            // Before the control loads only the flag changes; the container rebuild waits until it
            // has loaded.
            this.SetIsGrouping(this.GroupDescriptors.Count > 0);
            if (this.ControlLoaded)
            {
                this.RecreateItemContainerGenerator();
            }
        }

        public void ExpandGroup(IGroup group)
        {
            // The strategy stores the state, and UpdateGroupHeaderRows then pushes it into the
            // realized headers; the same holds for the three methods below.
            this.LayoutStrategy.ExpandGroup(group);
            this.UpdateGroupHeaderRows();
        }

        public void CollapseGroup(IGroup group)
        {
            this.LayoutStrategy.CollapseGroup(group);
            this.UpdateGroupHeaderRows();
        }

        public void ExpandAllGroups()
        {
            this.LayoutStrategy.ExpandAllGroups();
            this.UpdateGroupHeaderRows();
        }

        public void CollapseAllGroups()
        {
            this.LayoutStrategy.CollapseAllGroups();
            this.UpdateGroupHeaderRows();
        }

        /// <summary>
        /// Realized group headers are kept (not prepared again), so they take the stored expand state here.
        /// </summary>
        private void UpdateGroupHeaderRows()
        {
            var generator = this.itemContainerGenerator as FlatContainerGenerator;
            if (generator != null)
            {
                // Headers without a group, which are cleared containers, are skipped.
                foreach (GroupHeaderRow header in generator.RealizedContainers.Values.OfType<GroupHeaderRow>().Where(h => h.Group != null))
                {
                    header.IsExpanded = this.IsGroupExpanded(header.Group);
                }
            }
        }

        public void ScrollIntoView(object dataItem)
        {
            // No callbacks are passed, so nothing happens after the scroll or when the item is not
            // found.
            this.LayoutStrategy.ScrollRowIntoView(dataItem, null, null);
        }

        internal GridViewRow GetRowForItem(object item)
        {
            return this.LayoutStrategy.GetRowForItem(item, false);
        }

        /// <summary>
        /// Recomputes the column footers and the realized group footers.
        /// </summary>
        internal void CalculateAggregates()
        {
            // The column footers and only the group footers now in the panel are refreshed; others
            // compute when they are prepared.
            if (this.FooterRow != null)
            {
                this.FooterRow.Refresh();
            }

            if (this.VirtualizingPanel != null)
            {
                foreach (GridViewGroupFooterRow footer in this.VirtualizingPanel.Children.OfType<GridViewGroupFooterRow>())
                {
                    footer.Refresh();
                }
            }
        }

        /// <summary>
        /// Relays a changed grid property to the tracked rows, the header/footer/new rows and the group rows.
        /// </summary>
        internal void NotifyPropertyChanged(DependencyObject d, string propertyName, DependencyPropertyChangedEventArgs e, UpdateTarget target)
        {
            // The tracked set is copied so rows can change it while they handle the notice.
            foreach (var row in this.rowTrackingRoot.ToList())
            {
                row.NotifyPropertyChanged(d, propertyName, e, target);
            }

            foreach (GridViewRowItem row in new GridViewRowItem[] { this.HeaderRow, this.FooterRow, this.NewRow })
            {
                if (row != null)
                {
                    row.NotifyPropertyChanged(d, propertyName, e, target);
                }
            }

            // Group rows are reached through the layout strategy, not through rowTrackingRoot.
            this.LayoutStrategy.NotifyChildGroupRows(d, propertyName, e, target);
        }

        private static void OnNotifyColumnHeaderPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the header row is told, with the Rows target; data rows are not notified.
            GridViewDataControl grid = (GridViewDataControl)sender;
            if (grid.HeaderRow != null)
            {
                grid.HeaderRow.NotifyPropertyChanged(sender, e.Property.Name, e, UpdateTarget.Rows);
            }
        }

        /// <summary>
        /// A changed template rebuilds what shows it: the header row of a column or the visible rows of a grid.
        /// </summary>
        internal static void FixMemoryLeakOnDataTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is either a grid or a column; a column not yet in a grid has a null DataControl
            // and triggers nothing.
            GridViewDataControl grid = d as GridViewDataControl ?? (d is GridViewColumn ? ((GridViewColumn)d).DataControl : null);
            if (grid != null)
            {
                grid.RefreshHeaderAndFooter();
                grid.RefreshVisualizedRows();
            }
        }

        private void OnRowLoaded(RowLoadedEventArgs args)
        {
            // The handler is copied to a local so an unsubscribe between the check and the call
            // cannot leave it null.
            var handler = this.RowLoaded;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnRowUnloaded(RowUnloadedEventArgs args)
        {
            var handler = this.RowUnloaded;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected internal override void ChangeVisualState(bool useTransitions)
        {
            // Four independent state groups, each switched from one flag: headers, footers, group
            // panel and insert row.
            GridVisualStates.GoToState(this, useTransitions, this.ShowColumnHeaders ? "ColumnHeadersVisible" : "ColumnHeadersCollapsed");
            GridVisualStates.GoToState(this, useTransitions, this.ShowColumnFooters ? "ColumnFootersVisible" : "ColumnFootersCollapsed");
            GridVisualStates.GoToState(this, useTransitions, this.ShowGroupPanel ? "GroupPanelVisible" : "GroupPanelCollapsed");
            GridVisualStates.GoToState(this, useTransitions, this.ShowInsertRow ? "InsertRowVisible" : "InsertRowCollapsed");
        }

        private static void OnShowColumnHeadersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridViewDataControl)d).OnShowColumnHeadersChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private static void OnRowLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridViewDataControl)d).RefreshVisualizedRows();
        }

        private static void OnLanguagePropertyRelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridViewDataControl)d).UpdateCultureInfoIfNeeded();
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Busy or Idle, always with transitions.
            GridVisualStates.GoToState((GridViewDataControl)d, true, (bool)e.NewValue ? "Busy" : "Idle");
        }

        private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridViewDataControl)d).InitializeSelectionMode();
        }

        private static object CoerceFrozenColumnCount(DependencyObject d, object value)
        {
            GridViewDataControl grid = (GridViewDataControl)d;
            // Example: setting 5 with 3 columns reads back 3; setting -1 reads back 0.
            return Math.Max(0, Math.Min((int)value, grid.Columns.Count));
        }

        #endregion

        #region Selection and input

        internal void SetCurrentItem(object item)
        {
            // object.Equals is used, so an equal but different instance counts as already current
            // and nothing is updated.
            if (object.Equals(this.CurrentItem, item))
            {
                return;
            }

            this.CurrentItem = item;
            // Only tracked GridViewRow instances are marked; PersistIsCurrentPropertry applies the
            // same rule to a single row.
            foreach (var row in this.rowTrackingRoot.OfType<GridViewRow>())
            {
                row.IsCurrent = item != null && object.Equals(row.Item, item);
            }
        }

        internal void SyncSelectedRows()
        {
            foreach (var row in this.rowTrackingRoot.OfType<GridViewRow>())
            {
                // A row with a null item is never marked selected.
                row.IsSelected = row.Item != null && this.selectedItems.Contains(row.Item);
            }

            // Copy, Paste and Delete depend on the selection, so commands are asked to requery
            // their CanExecute.
            this.SuggestCommandRequery();
        }

        private void PersistIsSelectedProperty(GridViewRow row, object item)
        {
            row.IsSelected = item != null && this.selectedItems.Contains(item);
        }

        private void PersistIsCurrentPropertry(GridViewRow row, object item)
        {
            row.IsCurrent = item != null && object.Equals(item, this.CurrentItem);
        }

        /// <summary>
        /// A click on a row: a pending edit of another row is committed, the row becomes current and selected.
        /// </summary>
        internal void OnRowClicked(GridViewRow row, Point position)
        {
            // The commit may release the row, so its item is taken first.
            object item = row.Item;
            // A pending edit of another row must commit first; if it fails, the click changes
            // neither the current item nor the selection.
            if (this.RowInEditMode != null && this.RowInEditMode != row && !this.CommitEdit())
            {
                return;
            }

            // The captured item is used from here on, even if the commit released the row.
            this.SetCurrentItem(item);
            if (this.ItemSelection != null)
            {
                // Ctrl and Shift are read from the keyboard at click time and passed to the
                // selection handler.
                bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                this.ItemSelection.HandleItemClick(item, ctrl, shift);
            }

            // The drag starts at the click position with the clicked item as its anchor.
            this.SelectionDrag.Start(position, item);
            this.handleSelectionOnMouseUp = true;
        }

        /// <summary>
        /// The items scroll viewer leaves the navigation keys to the grid.
        /// </summary>
        protected override bool HandlesScrolling
        {
            get { return true; }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Base handling runs first; then any selection drag ends, whether or not a row click
            // started one.
            this.SelectionDrag.End();
            this.handleSelectionOnMouseUp = false;
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            // Set before base handling on touch down and cleared after it on touch up, so handlers
            // running inside base see true in both.
            this.IsTapInside = true;
            base.OnPreviewTouchDown(e);
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);
            this.IsTapInside = false;
        }

        /// <summary>
        /// Arrows move the current cell; Up/PageUp/Home on the first item go to the new row or the top;
        /// Space raises SelectionKey; Delete deletes the selection.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Keys already handled, or pressed while editing, are left to the editor.
            if (e.Handled || this.IsInEditMode)
            {
                return;
            }

            // Items are copied to a list to find the current index, which is -1 when there is no
            // current item or it has gone.
            var items = this.Items.Cast<object>().ToList();
            int index = this.CurrentItem != null ? items.IndexOf(this.CurrentItem) : -1;
            switch (e.Key)
            {
                case Key.Up:
                case Key.Prior:
                case Key.Home:
                    // Example: Up at index 3 moves to index 2; PageUp at index 3 moves to index 0.
                    // At index 0, and for Home at any index, HandleKeyBoardNavigation is tried
                    // first, and Home falls back to index 0 if that does not handle it.
                    if (index <= 0 || e.Key == Key.Home)
                    {
                        e.Handled = this.HandleKeyBoardNavigation(e.Key);
                    }

                    if (!e.Handled && index > 0)
                    {
                        this.MoveCurrentTo(items[e.Key == Key.Up ? index - 1 : 0]);
                        e.Handled = true;
                    }

                    break;
                case Key.Down:
                    // Example: with no current item the index is -1, so Down moves to the first
                    // item; on the last item it does nothing.
                    if (index + 1 < items.Count)
                    {
                        this.MoveCurrentTo(items[index + 1]);
                        e.Handled = true;
                    }

                    break;
                case Key.Next:
                case Key.End:
                    // The keys the items scroll viewer leaves to the grid (HandlesScrolling) and the grid does not move by.
                    if (this.ItemsScrollViewer != null)
                    {
                        if (e.Key == Key.Next)
                        {
                            this.ItemsScrollViewer.PageDown();
                        }
                        else
                        {
                            this.ItemsScrollViewer.ScrollToEnd();
                        }

                        e.Handled = true;
                    }

                    break;
                case Key.Left:
                case Key.Right:
                    // The current cell moves to the neighbouring column of its row (while that row still shows the current item).
                    var cells = this.CurrentCell != null && object.Equals(this.CurrentCell.DataContext, this.CurrentItem)
                        ? this.CurrentCell.ParentRow.Cells.OfType<GridViewCell>().ToList()
                        : new List<GridViewCell>();
                    // Example: on the third cell Left gives index 1 and Right gives 3; when the
                    // cell list is empty, IndexOf returns -1 and the index is 0 or -2, both out of
                    // range, so the key is left unhandled.
                    int cellIndex = cells.IndexOf(this.CurrentCell) + (e.Key == Key.Left ? -1 : 1);
                    if (cellIndex >= 0 && cellIndex < cells.Count)
                    {
                        this.FocusCell(cells[cellIndex]);
                        e.Handled = true;
                    }

                    break;
                case Key.Space:
                    // Left unhandled so that a check box column's own Space handler still toggles.
                    this.RaiseEvent(new RoutedEventArgs(SelectionKeyEvent, this));
                    break;
                case Key.Delete:
                    // Handled only when TryDeleteSelectedItems reports that it acted.
                    e.Handled = this.TryDeleteSelectedItems();
                    break;
            }
        }

        private void MoveCurrentTo(object item)
        {
            // The column is captured before the current item changes so focus stays in the same
            // column.
            GridViewColumn column = this.CurrentColumn;
            this.SetCurrentItem(item);
            // Keyboard moves change the selection only when CanUserSelect is set.
            if (this.ItemSelection != null && this.CanUserSelect)
            {
                this.ItemSelection.HandleItemClick(item, false, false);
            }

            // The current cell and the focus go with the item, in the same column, once its row is in view.
            this.LayoutStrategy.ScrollRowIntoView(item, row => this.FocusCell((row as GridViewRow)?.Cells.OfType<GridViewCell>().FirstOrDefault(c => column == null || c.Column == column)), null);
        }

        /// <summary>
        /// The cell becomes the current cell and takes the keyboard focus, scrolled into view.
        /// </summary>
        private void FocusCell(GridViewCell cell)
        {
            if (cell != null)
            {
                // Setting CurrentCell also sets CurrentColumn and the current item.
                this.CurrentCell = cell;
                cell.Focus();
                cell.BringIntoView();
            }
        }

        private void SelectionKeyPressed(object sender, RoutedEventArgs e)
        {
            if (this.ItemSelection != null && this.CurrentItem != null)
            {
                // The current item is passed as a click with Ctrl held and without Shift.
                this.ItemSelection.HandleItemClick(this.CurrentItem, true, false);
            }
        }

        private void OnGroupPanelCellRequestGroupAction(object sender, RequestGroupActionEventArgs e)
        {
            IGroupDescriptor descriptor = e.GroupDescriptor as IGroupDescriptor;
            // Only Remove is handled; other group actions stay unhandled.
            if (descriptor != null && e.Action == GroupAction.Remove)
            {
                this.GroupDescriptors.Remove(descriptor);
                e.Handled = true;
            }
        }

        public void SelectAll()
        {
            // Without an item selection handler this does nothing.
            if (this.ItemSelection != null)
            {
                this.ItemSelection.SelectAll();
            }
        }

        internal void SuggestCommandRequery()
        {
            // Asks all commands to re-evaluate CanExecute.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Deleting needs a writable, resizable source and no edit; with no item, a selection to delete.
        /// </summary>
        internal bool GetCanExecuteDelete(object item)
        {
            // Example: with a source of fixed size, or while editing, nothing can be deleted.
            // Otherwise a given item must be in Items, and with no item at least one must be
            // selected.
            if (this.IsReadOnly || this.IsInEditMode || this.IsSourceCollectionFixedSize)
            {
                return false;
            }

            return item != null ? this.Items.Contains(item) : this.selectedItems.Count > 0;
        }

        #endregion

        #region Clipboard

        internal bool CanCopyToClipboard
        {
            // Copy needs a selection and no edit in progress.
            get { return this.selectedItems.Count > 0 && !this.IsInEditMode; }
        }

        internal bool CanPasteFromClipboard
        {
            // Paste needs a writable grid, no edit, a current item as the anchor, and text on the
            // clipboard.
            get { return !this.IsReadOnly && !this.IsInEditMode && this.CurrentItem != null && Clipboard.ContainsText(); }
        }

        /// <summary>
        /// Copies the selected items in item order: a header line, then one line per item, cells tab-separated.
        /// </summary>
        internal void CopyToClipboard()
        {
            // Only visible columns, in display order, so the text matches what is shown.
            var visibleColumns = this.columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            var text = new StringBuilder();
            // Headers go through {0} formatting, so a null header becomes an empty string; paste
            // builds the same line to recognise it.
            text.AppendLine(string.Join("\t", visibleColumns.Select(c => string.Format("{0}", c.Header)).ToArray()));
            // Items are walked in Items order, not in selection order. Example: selected rows 5
            // and 2 come out as row 2 then row 5, after the header line.
            foreach (object item in this.Items.Cast<object>().Where(i => this.selectedItems.Contains(i)))
            {
                text.AppendLine(string.Join("\t", visibleColumns.Select(c => string.Format(this.GetCultureInfo(), "{0}", c.GetCellContent(item))).ToArray()));
            }

            Clipboard.SetText(text.ToString());
        }

        /// <summary>
        /// Pastes tab-separated lines (after the header line that copy writes) from the current item and column on,
        /// converting each value to the property type; a value that does not convert or set raises DataError.
        /// </summary>
        internal void PasteFromClipboard()
        {
            var visibleColumns = this.columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            var items = this.Items.Cast<object>().ToList();
            // itemIndex is -1 when the current item is not in Items, and then the loop stops at
            // once.
            int itemIndex = items.IndexOf(this.CurrentItem);
            // A hidden or missing current column starts at the first visible column.
            int columnIndex = Math.Max(0, this.CurrentColumn != null ? visibleColumns.IndexOf(this.CurrentColumn) : 0);
            // CRLF becomes LF and trailing line breaks are trimmed so no empty last line is
            // pasted.
            string[] lines = Clipboard.GetText().Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            string header = string.Join("\t", visibleColumns.Select(c => string.Format("{0}", c.Header)).ToArray());
            // The first line is skipped only when it equals the header line built from the same
            // columns.
            foreach (string line in lines.Skip(lines[0] == header ? 1 : 0))
            {
                if (itemIndex < 0 || itemIndex >= items.Count)
                {
                    break;
                }

                string[] values = line.Split('\t');
                for (int i = 0; i < values.Length && columnIndex + i < visibleColumns.Count; i++)
                {
                    var column = visibleColumns[columnIndex + i] as GridViewBoundColumnBase;
                    // Unbound and read-only columns are skipped but still use up their value
                    // position.
                    if (column == null || column.IsReadOnly || column.ItemPropertyInfo == null)
                    {
                        continue;
                    }

                    var converter = TypeDescriptor.GetConverter(column.ItemPropertyInfo.PropertyType);
                    try
                    {
                        // The value is set through the property directly, converted with the
                        // property type's converter and the grid's culture.
                        column.ItemPropertyInfo.SetValue(items[itemIndex], converter.ConvertFromString(null, this.GetCultureInfo(), values[i]));
                    }
                    catch (Exception ex)
                    {
                        // Any failure: .NET Framework's number converters wrap theirs in a plain Exception, setters throw their own.
                        this.RaiseEvent(new DataErrorEventArgs(ex, DataErrorEvent));
                    }
                }

                // Each line moves down one item; lines beyond the last item are ignored by the
                // check above.
                itemIndex++;
            }

            // Rows are prepared again so the pasted values show.
            this.RefreshVisualizedRows();
        }

        #endregion

        #region Editing

        /// <summary>
        /// Makes the row the edited row (committing another edited row first) and keeps its old values for a cancel.
        /// </summary>
        internal bool BeginRowEdit(GridViewRow row)
        {
            // Beginning an edit on the row already being edited succeeds without taking a new
            // snapshot.
            if (this.RowInEditMode == row)
            {
                return true;
            }

            if (this.RowInEditMode != null && !this.CommitEdit())
            {
                return false;
            }

            this.RowInEditMode = row;
            row.IsInEditMode = true;
            // A fresh snapshot per edit: the value of every bound column's property on the row
            // item.
            this.currentlyEditedRowOldValues = new Dictionary<string, object>();
            foreach (var column in this.columns.OfType<GridViewBoundColumnBase>().Where(c => c.ItemPropertyInfo != null))
            {
                this.currentlyEditedRowOldValues[column.ItemPropertyInfo.Name] = column.ItemPropertyInfo.GetValue(row.Item);
            }

            // A new item is already inside the add operation, so EditItem is called only for
            // existing items.
            if (!this.Items.IsAddingNew && row.Item != null)
            {
                this.Items.EditItem(row.Item);
            }

            return true;
        }

        /// <summary>
        /// Adds a new item through the items' editable view and edits it in the new row.
        /// </summary>
        internal void BeginInsert()
        {
            // Without a new row, or when the pending edit does not commit, nothing is inserted.
            if (this.NewRow == null || !this.CommitEdit())
            {
                return;
            }

            // AddNew can return null, and then the insert stops.
            object item = this.AddNew();
            if (item == null)
            {
                return;
            }

            this.NewRow.PrepareRow(item, this);
            // The first cell whose column can edit the new item starts editing; if none can, the
            // row is prepared without an open editor.
            var cell = this.NewRow.Cells.OfType<GridViewCell>().FirstOrDefault(c => c.DataColumn != null && c.DataColumn.CanEdit(item));
            if (cell != null)
            {
                cell.BeginEdit();
            }
        }

        /// <summary>
        /// Validates the edited value and writes it to the item; then, if asked, commits the row.
        /// </summary>
        internal bool CommitCellEdit(GridViewCell cell, bool commitRow)
        {
            if (cell == null)
            {
                // A missing cell counts as committed.
                return true;
            }

            if (cell.IsInEditMode)
            {
                if (!this.PerformCellValidation(cell))
                {
                    // On failure the editor is marked invalid and the cell stays in edit mode.
                    cell.EditorPresenter.IsContentValid = false;
                    return false;
                }

                // CellEditEnded is raised while the cell is still in edit mode; the cell then
                // leaves edit and shows the stored value.
                cell.RaiseCellEditEndedEvent(GridViewEditAction.Commit);
                cell.IsInEditMode = false;
                cell.UpdateCellValue();
                cell.UpdateIsValidState();
                this.FocusableControls = null;
            }

            // The row commits only when asked and only when a row is being edited; otherwise the
            // cell result stands.
            if (commitRow && this.RowInEditMode != null)
            {
                return this.CommitRowEdit(this.RowInEditMode);
            }

            return true;
        }

        /// <summary>
        /// Validates the row (RowValidating); a valid row is committed to the items and RowEditEnded raised,
        /// an invalid one stays in edit with the first invalid cell focused and the errors in its tooltip.
        /// </summary>
        internal bool CommitRowEdit(GridViewRow row)
        {
            if (row == null)
            {
                return true;
            }

            // RowValidating handlers can add results that make the row invalid.
            var args = this.RaiseRowValidatingEvent(row);
            if (!args.IsValid)
            {
                SetInvalidRowToolTip(row, args.ValidationResults);
                FocusInvalidCellByValidationResult(row, args.ValidationResults, GridViewValidationMode.InEditMode);
                return false;
            }

            // Cells still editing end with Commit events before the row leaves edit; the list is
            // copied since leaving edit can change the cells.
            foreach (GridViewCell cell in row.Cells.OfType<GridViewCell>().Where(c => c.IsInEditMode).ToList())
            {
                cell.RaiseCellEditEndedEvent(GridViewEditAction.Commit);
                cell.IsInEditMode = false;
            }

            // The row leaves edit before the items commit: a Reset they raise must not commit it again, and
            // releases the row, so its item is taken first.
            object item = row.Item;
            row.SetOutOfEditMode();
            // Edit unless the items were adding a new item, in which case the operation is
            // reported as Insert.
            GridViewEditOperationType operation = GridViewEditOperationType.Edit;
            if (this.Items.IsAddingNew)
            {
                this.Items.CommitNew();
                operation = GridViewEditOperationType.Insert;
            }
            else if (this.Items.IsEditingItem)
            {
                this.Items.CommitEdit();
            }

            // The row's error tooltip from an earlier failed commit is cleared.
            ToolTipService.SetToolTip(row, null);
            RaiseRowEditEndedEventAndUpdateGridState(row, item, GridViewEditAction.Commit, operation, this);
            // The new row is emptied after RowEditEnded, so handlers still see it filled.
            if (row is GridViewNewRow)
            {
                row.ClearRow(this);
            }

            return true;
        }

        /// <summary>
        /// Writes the editor's value to the item through the edit binding, then checks the binding's, the item's
        /// (IDataErrorInfo / INotifyDataErrorInfo) and the property's DataAnnotations errors.
        /// </summary>
        internal bool PerformCellValidation(GridViewCell cell)
        {
            var column = cell.DataColumn;
            FrameworkElement editor = cell.GetEditingElement();
            // Without a bound column or an open editor there is nothing to check, and the cell
            // counts as valid.
            if (column == null || editor == null)
            {
                return true;
            }

            var errors = new List<string>();
            // The editor's binding is pushed to the source first, so the checks below see the new
            // value on the item.
            BindingExpression expression = column.BindingTarget != null ? editor.GetBindingExpression(column.BindingTarget) : null;
            if (expression != null)
            {
                expression.UpdateSource();
                if (expression.HasError)
                {
                    errors.AddRange(Validation.GetErrors(editor).Select(v => string.Format("{0}", v.ErrorContent)));
                }
            }

            object item = cell.DataContext;
            string member = column.GetDataMemberName();
            // Each stage runs only if the stages before it found no errors. Example: a converter
            // error stops before DataAnnotations, and a failed Required attribute stops before
            // IDataErrorInfo.
            if (errors.Count == 0 && item != null && column.ItemPropertyInfo != null && !string.IsNullOrEmpty(member))
            {
                var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                var context = new ValidationContext(item, null, null) { MemberName = column.ItemPropertyInfo.Name };
                Validator.TryValidateProperty(column.ItemPropertyInfo.GetValue(item), context, results);
                errors.AddRange(results.Select(r => r.ErrorMessage));
            }

            if (errors.Count == 0 && column.GetEffectiveValidationMode().IsGridViewValidationModeSet(GridViewValidationMode.InEditMode))
            {
                // Item errors are read only when the column's effective mode includes InEditMode.
                errors.AddRange(GridViewBoundColumnBase.GetDataErrorValidationErrors(item, member));
            }

            cell.IsValid = errors.Count == 0;
            // Errors is null when valid, never an empty list.
            cell.Errors = errors.Count == 0 ? null : errors;
            cell.ValidationPassed = cell.IsValid;
            if (!cell.IsValid)
            {
                // Errors go to the tooltip one per line; a valid result does not clear an earlier
                // tooltip here.
                ToolTipService.SetToolTip(cell, string.Join(Environment.NewLine, errors.ToArray()));
            }

            return cell.IsValid;
        }

        #endregion

        #region Export

        internal void OnElementExporting(GridViewElementExportingEventArgs args)
        {
            // Same local-copy pattern as OnRowLoaded.
            var handler = this.ElementExporting;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        internal void OnElementExported(GridViewElementExportedEventArgs args)
        {
            var handler = this.ElementExported;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Writes the grid to the stream in the options' format (HTML, CSV, text or ExcelML), UTF-8 encoded.
        /// The stream stays open.
        /// </summary>
        public void Export(Stream stream, GridViewExportOptions options)
        {
            // UTF8Encoding(false) writes no byte order mark. The writer is neither closed nor
            // disposed, and Flush pushes its buffered output into the stream.
            var writer = new GridViewExportWriter(stream, new UTF8Encoding(false));
            writer.Source = this;
            writer.Options = options;
            writer.Render();
            writer.Flush();
        }

        #endregion

        #region IScrollingServiceCore, IScrollingInfo

        void IScrollingServiceCore.ScrollHorizontal(double offsetX)
        {
            // Does nothing until the rows scroll viewer exists.
            if (this.ItemsScrollViewer != null)
            {
                this.ItemsScrollViewer.ScrollToHorizontalOffset(offsetX);
            }
        }

        void IScrollingServiceCore.ScrollVertical(double offsetY)
        {
            if (this.ItemsScrollViewer != null)
            {
                this.ItemsScrollViewer.ScrollToVerticalOffset(offsetY);
            }
        }

        double IScrollingInfo.ExtentWidth
        {
            // Each scrolling value reads 0 until the rows scroll viewer exists.
            get { return this.ItemsScrollViewer != null ? this.ItemsScrollViewer.ExtentWidth : 0; }
        }

        double IScrollingInfo.ExtentHeight
        {
            get { return this.ItemsScrollViewer != null ? this.ItemsScrollViewer.ExtentHeight : 0; }
        }

        double IScrollingInfo.ViewportWidth
        {
            get { return this.ItemsScrollViewer != null ? this.ItemsScrollViewer.ViewportWidth : 0; }
        }

        double IScrollingInfo.ViewportHeight
        {
            get { return this.ItemsScrollViewer != null ? this.ItemsScrollViewer.ViewportHeight : 0; }
        }

        double IScrollingInfo.HorizontalOffset
        {
            get { return this.ItemsScrollViewer != null ? this.ItemsScrollViewer.HorizontalOffset : 0; }
        }

        double IScrollingInfo.VerticalOffset
        {
            get { return this.ItemsScrollViewer != null ? this.ItemsScrollViewer.VerticalOffset : 0; }
        }

        Point IScrollingInfo.TransformFromDropTargetToViewPort(Point positionInDropTarget)
        {
            // The point is converted from grid coordinates to the scroll viewer's, or returned
            // unchanged without a viewer.
            return this.ItemsScrollViewer != null ? this.TranslatePoint(positionInDropTarget, this.ItemsScrollViewer) : positionInDropTarget;
        }

        #endregion

        private partial class FlatLayoutStrategy
        {
            public override void ScrollRowIndexIntoView(int index, Action<FrameworkElement> scrollFinishedCallback, Action scrollFailedCallback)
            {
                // With no panel or a negative index, as from an item not in the rows, the failure
                // callback runs at once.
                if (this.VirtualizingPanel == null || index < 0)
                {
                    if (scrollFailedCallback != null)
                    {
                        scrollFailedCallback();
                    }

                    return;
                }

                // The panel scrolls first. The lookup is posted at Loaded priority, after layout
                // has had a chance to realize the row, so the container can be found.
                this.VirtualizingPanel.BringIndexIntoView(index);
                this.Owner.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FrameworkElement container = this.Owner.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
                    if (container != null)
                    {
                        // A found container resets the attempt counter before the finish callback
                        // runs; otherwise only the failure callback runs.
                        this.BringIntoViewAttempts = 0;
                        if (scrollFinishedCallback != null)
                        {
                            scrollFinishedCallback(container);
                        }
                    }
                    else if (scrollFailedCallback != null)
                    {
                        scrollFailedCallback();
                    }
                }), DispatcherPriority.Loaded);
            }

            public override void ScrollRowIntoView(object dataItem, Action<FrameworkElement> scrollFinishedCallback, Action scrollFailedCallback)
            {
                var generator = this.FlatContainerGenerator;
                // The index comes from the generator's flat row list, which includes group rows,
                // so it matches the panel's indexes; an item not found gives -1.
                int index = generator != null ? generator.Rows.IndexOf(dataItem) : -1;
                this.ScrollRowIndexIntoView(index, scrollFinishedCallback, scrollFailedCallback);
            }

            public override RadRowItem FindContainerForDataItem(object item)
            {
                // A container that is not a RadRowItem, or a missing generator, gives null.
                return this.Owner.ItemContainerGenerator != null ? this.Owner.ItemContainerGenerator.ContainerFromItem(item) as RadRowItem : null;
            }
        }
    }

    /// <summary>
    /// Shows the item or group at the top of the rows while the thumb is dragged in deferred scrolling.
    /// </summary>
    public class ScrollPositionIndicator : ContentControl
    {
        internal void UpdateDataItem(object dataItem)
        {
            // The data item itself becomes the content, shown through the control's template.
            this.Content = dataItem;
        }

        internal void UpdateGroupItem(IGroup group)
        {
            // A group shows its key; null clears the content.
            this.Content = group != null ? group.Key : null;
        }
    }
}
