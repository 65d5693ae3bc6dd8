using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using Telerik.Windows.Controls.Primitives;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Data;
using Telerik.Windows.Automation.Peers;
using System.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a text box control where the user can enter text. When the user enters text that 
    /// matches the string in a provided collection of possible results, the auto-completion box operates 
    /// to provide the user with appropriate selections. In addition, the user can select one item.
    /// </summary>
    [ThemableAttribute]
    public class RadAutoCompleteBox : Control, IPopupWrapperOwner, IAutocompleteInteraction, IDisposable
    {
        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(RadAutoCompleteBox), new PropertyMetadata(Enumerable.Empty<object>(), OnItemsSourceChanged));

        /// <summary>
        /// Identifies the SelectionMode DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(AutoCompleteSelectionMode), typeof(RadAutoCompleteBox), new PropertyMetadata(AutoCompleteSelectionMode.Multiple, OnSelectionModeChanged));

        /// <summary>
        /// Identifies the SelectedItem DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
           DependencyProperty.Register("SelectedItem", typeof(object), typeof(RadAutoCompleteBox), new PropertyMetadata(OnSelectedItemChanged));

        /// <summary>
        /// Identifies the SelectedItems DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
           DependencyProperty.Register("SelectedItems", typeof(IEnumerable), typeof(RadAutoCompleteBox), new PropertyMetadata(null, OnSelectedItemsChanged));

        /// <summary>
        /// Identifies the TextSearchMode DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty TextSearchModeProperty =
            DependencyProperty.Register("TextSearchMode", typeof(TextSearchMode), typeof(RadAutoCompleteBox), new PropertyMetadata(TextSearchMode.StartsWith, OnTextSearchModeChanged));

        /// <summary>
        /// Identifies the <see cref="TextSearchPath"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty TextSearchPathProperty =
            DependencyProperty.Register("TextSearchPath", typeof(string), typeof(RadAutoCompleteBox), new PropertyMetadata(string.Empty, OnTextSearchPathChanged));

        /// <summary>
        /// Identifies the <see cref="DisplayMemberPath"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(RadAutoCompleteBox), new PropertyMetadata(string.Empty, OnDisplayMemberPathChanged));

        /// <summary>
        /// Identifies the <see cref="IsDropDownOpen"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(RadAutoCompleteBox), new PropertyMetadata(false, OnIsDropDownOpenChanged));

        /// <summary>
        /// Identifies the <see cref="DropDownItemTemplate"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DropDownItemTemplateProperty =
            DependencyProperty.Register("DropDownItemTemplate", typeof(DataTemplate), typeof(RadAutoCompleteBox));

        /// <summary>
        /// Identifies the <see cref="BoxesItemTemplate"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty BoxesItemTemplateProperty =
            DependencyProperty.Register("BoxesItemTemplate", typeof(DataTemplate), typeof(RadAutoCompleteBox));

        /// <summary>
        /// Identifies the <see cref="WatermarkContent"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register("WatermarkContent", typeof(object), typeof(RadAutoCompleteBox), new PropertyMetadata(string.Empty, OnWatermarkContentChanged));

        /// <summary>
        /// Identifies the <see cref="MaxDropDownHeight"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty =
            DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(RadAutoCompleteBox), new PropertyMetadata(200.0));

        /// <summary>
        /// Identifies the <see cref="AutoCompleteMode"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty AutoCompleteModeProperty =
            DependencyProperty.Register("AutoCompleteMode", typeof(AutoCompleteMode), typeof(RadAutoCompleteBox), new PropertyMetadata(AutoCompleteMode.SuggestAppend, OnAutoCompleteModeChanged));

        /// <summary>
        /// Identifies the <see cref="TextBoxStyle"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(RadAutoCompleteBox), new PropertyMetadata(OnTextBoxStyleChanged));

        /// <summary>
        /// Identifies the <see cref="FilteringBehavior"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty FilteringBehaviorProperty =
            DependencyProperty.Register("FilteringBehavior", typeof(IFilteringBehavior), typeof(RadAutoCompleteBox), new PropertyMetadata(new FilteringBehavior(), OnFilteringBehaviorChanged));

        /// <summary>
        /// Identifies the <see cref="IsHighlighted"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(RadAutoCompleteBox), new PropertyMetadata(false, OnIsHighlightedChanged));

        /// <summary>
        /// Identifies the <see cref="DropDownPlacement"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DropDownPlacementProperty =
            DependencyProperty.Register("DropDownPlacement", typeof(AutoCompleteDropDownPlacement), typeof(RadAutoCompleteBox), new PropertyMetadata(AutoCompleteDropDownPlacement.Control, OnDropDownPlacementChanged));

        /// <summary>
        /// Identifies the <see cref="DropDownWidth"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DropDownWidthProperty =
            DependencyProperty.Register("DropDownWidth", typeof(GridLength), typeof(RadAutoCompleteBox), new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnDropDownWidthChanged));

        /// <summary>
        /// Identifies the <see cref="MinDropDownWidth"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MinDropDownWidthProperty =
            DependencyProperty.Register("MinDropDownWidth", typeof(double), typeof(RadAutoCompleteBox), new PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="MaxDropDownWidth"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownWidthProperty =
            DependencyProperty.Register("MaxDropDownWidth", typeof(double), typeof(RadAutoCompleteBox), new PropertyMetadata(double.PositiveInfinity));

        /// <summary>
        /// Identifies the <see cref="FilteredItems"/> DependencyPropertyKey.
        /// </summary>
        private static readonly DependencyPropertyKey FilteredItemsPropertyKey =
           DependencyPropertyExtensions.RegisterReadOnly("FilteredItems", typeof(IEnumerable), typeof(RadAutoCompleteBox), new PropertyMetadata(Enumerable.Empty<object>()));

        /// <summary>
        /// Identifies the <see cref="FilteredItems"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty FilteredItemsProperty;

        /// <summary>
        /// Identifies the <see cref="SearchText"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
           DependencyProperty.Register("SearchText", typeof(string), typeof(RadAutoCompleteBox), new PropertyMetadata(string.Empty, OnSearchTextChanged));

        /// <summary>
        /// A SelectionChanged event identifier.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadAutoCompleteBox));

        private bool isLoaded;

        private AutoCompleteBoxesItemsControl autoCompleteBoxesItemsControl;
        private ITextSource textSource;
        private IPopupWrapper popupWrapper;
        private AutoCompleteHelper autoCompleteHelper;

        private RadListBox itemsControlPart;
        private RadWatermarkTextBox textBoxPart;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadAutocompleteBox"/> class.
        /// </summary>
        static RadAutoCompleteBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadAutoCompleteBox), new FrameworkPropertyMetadata(typeof(RadAutoCompleteBox)));
            // Static field initializers run before the static constructor body, so the key is
            // already registered at this point.
            FilteredItemsProperty = FilteredItemsPropertyKey.DependencyProperty;

            RegisterCommand(RadAutoCompleteBoxCommands.RemoveItem, OnRemoveItemExecuted, OnQueryRemoveItemCanExecuted);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadAutocompleteBox"/> class.
        /// </summary>
        public RadAutoCompleteBox()
            : base()
        {
            // Registered with handledEventsToo set to true, so the control still sees key presses
            // that the inner text box or list has already marked handled.
            this.AddHandler(KeyDownEvent, new KeyEventHandler(this.OnAutoCompleteBoxKeyDown), true);
            this.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(this.OnAutoCompletePreviewKeyDown), true);
            this.AddHandler(LostFocusEvent, new RoutedEventHandler(this.OnLostFocusInternal));

            // The helper gets a snapshot of the property values at construction time, which are
            // the defaults. Every later change reaches it only through the Update* calls in the
            // property-changed handlers, so a new property that the helper depends on needs its
            // own update call.
            this.autoCompleteHelper = new AutoCompleteHelper(this, new Func<IList>(this.GetItems), this.TextSearchPath, this.TextSearchMode, this.SelectionMode, this.AutoCompleteMode, this.FilteringBehavior);
            this.autoCompleteHelper.SelectionChanged += new SelectionChangedEventHandler(OnAutoCompleteHelperSelectionChanged);

            this.MouseEnter += new MouseEventHandler(this.OnAutoCompleteBoxMouseEnter);
            this.MouseLeave += new MouseEventHandler(this.OnAutoCompleteBoxMouseLeave);

            this.SizeChanged += new SizeChangedEventHandler(OnAutoCompleteBoxSizeChanged);
            this.Populated += this.OnAutoCompleteBoxPopulated;
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Occurs when the SelectedItem property is changed.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add
            {
                this.AddHandler(SelectionChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(SelectionChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs after the TextBox.Text changes and before the items are populated
        /// into the list box portion of the RadAutoCompleteBox.
        /// </summary>
        public event EventHandler<CancelRoutedEventArgs> Populating;

        /// <summary>
        /// Occurs after the items have been populated in the ItemsSource of the RadAutoCompleteBox.
        /// </summary>
        public event EventHandler Populated;

        /// <summary>
        /// Raised when the SearchText of RadAutoCompleteBox has been changed.
        /// </summary>
        public event EventHandler SearchTextChanged;

        /// <summary>
        /// Gets or sets the collection used to generate the content of the control’s text box suggestion popup.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(ItemsSourceProperty);
            }
            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the current search text of the RadAutoCompleteBox.
        /// </summary>
        public string SearchText
        {
            get
            {
                return (string)this.GetValue(SearchTextProperty);
            }
            set
            {
                this.SetValue(SearchTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selection mode of the RadAutoCompleteBox.
        /// </summary>
        /// <value>
        /// The selection mode of the RadAutoCompleteBox. The default value is AutoCompleteSelectionMode.Multiple.
        /// </value>
        public AutoCompleteSelectionMode SelectionMode
        {
            get
            {
                return (AutoCompleteSelectionMode)this.GetValue(SelectionModeProperty);
            }
            set
            {
                this.SetValue(SelectionModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected item of the RadAutoCompleteBox.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return this.GetValue(SelectedItemProperty);
            }
            set
            {
                this.SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected items of the RadAutoCompleteBox.
        /// </summary>
        public IEnumerable SelectedItems
        {
            get
            {
                ((IAutocompleteInteraction)this).InitializeSelectedItemsCollectionIfRequired();

                return (IEnumerable)this.GetValue(SelectedItemsProperty);
            }
            set
            {
                this.SetValue(SelectedItemsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the content that is displayed when the RadAutoCompleteBox is empty.
        /// </summary>
        public object WatermarkContent
        {
            get
            {
                return this.GetValue(WatermarkContentProperty);
            }
            set
            {
                this.SetValue(WatermarkContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Text matching method the RadAutoCompleteBox uses when it auto-completes text.
        /// </summary>
        public TextSearchMode TextSearchMode
        {
            get
            {
                return (TextSearchMode)this.GetValue(TextSearchModeProperty);
            }
            set
            {
                this.SetValue(TextSearchModeProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the path that is used to get the strings for text completion in
        /// the RadAutoCompleteBox control.
        /// </summary>
        public string TextSearchPath
        {
            get
            {
                return (string)this.GetValue(TextSearchPathProperty);
            }
            set
            {
                this.SetValue(TextSearchPathProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the path that is used to display string values for data items
        /// in the text box portion of the RadAutoCompleteBox control.
        /// </summary>
        public string DisplayMemberPath
        {
            get
            {
                return (string)this.GetValue(DisplayMemberPathProperty);
            }
            set
            {
                this.SetValue(DisplayMemberPathProperty, value);
            }
        }

        /// <summary>
        /// Gets the collection of filtered items in the list box.
        /// </summary>
        public IEnumerable FilteredItems
        {
            get
            {
                return (IEnumerable)this.GetValue(FilteredItemsProperty);
            }

            private set
            {
                this.SetValue(FilteredItemsPropertyKey, value);
            }
        }

        /// <summary>
        ///  Gets or sets the minimum width used for the list items display portion of the
        ///  RadAutoCompleteBox control.
        /// </summary>
        public double MinDropDownWidth
        {
            get
            {
                return (double)this.GetValue(MinDropDownWidthProperty);
            }
            set
            {
                this.SetValue(MinDropDownWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum width used for the list items display portion of the
        /// RadAutoCompleteBox control.
        /// </summary>
        public double MaxDropDownWidth
        {
            get
            {
                return (double)this.GetValue(MaxDropDownWidthProperty);
            }
            set
            {
                this.SetValue(MaxDropDownWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the suggestion drop-down of a
        /// RadAutoCompleteBox control is currently open.
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return (bool)this.GetValue(IsDropDownOpenProperty);
            }
            set
            {
                this.SetValue(IsDropDownOpenProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the System.Windows.DataTemplate that is used to display the
        /// AutoCompleteBox drop down items.
        /// </summary>
        public DataTemplate DropDownItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(DropDownItemTemplateProperty);
            }
            set
            {
                this.SetValue(DropDownItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the System.Windows.DataTemplate that is used to display an already selected item.
        /// </summary>
        public DataTemplate BoxesItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(BoxesItemTemplateProperty);
            }
            set
            {
                this.SetValue(BoxesItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum height that can be achieved by the
        /// suggestion drop-down of an RadAutocompleteBox.
        /// </summary>
        public double MaxDropDownHeight
        {
            get
            {
                return (double)this.GetValue(MaxDropDownHeightProperty);
            }
            set
            {
                this.SetValue(MaxDropDownHeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that determines how the string representation of an
        /// item in the ItemsSource collection is completed to the text box when
        /// auto-completion searching is used.
        /// </summary>
        public AutoCompleteMode AutoCompleteMode
        {
            get
            {
                return (AutoCompleteMode)this.GetValue(AutoCompleteModeProperty);
            }
            set
            {
                this.SetValue(AutoCompleteModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Style that is applied to the text box portion of the
        /// RadAutoCompleteBox control.
        /// </summary>
        public Style TextBoxStyle
        {
            get
            {
                return (Style)this.GetValue(TextBoxStyleProperty);
            }
            set
            {
                this.SetValue(TextBoxStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the filtering behavior used when populating the RadAutoCompleteBox.
        /// </summary>
        public IFilteringBehavior FilteringBehavior
        {
            get
            {
                return (IFilteringBehavior)this.GetValue(FilteringBehaviorProperty);
            }
            set
            {
                this.SetValue(FilteringBehaviorProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the RadAutoCompleteBox is currently highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return (bool)this.GetValue(IsHighlightedProperty);
            }
            set
            {
                this.SetValue(IsHighlightedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the UI element the drop-down of the AutoCompleteBox is aligned to.
        /// </summary>
        public AutoCompleteDropDownPlacement DropDownPlacement
        {
            get
            {
                return (AutoCompleteDropDownPlacement)this.GetValue(DropDownPlacementProperty);
            }
            set
            {
                this.SetValue(DropDownPlacementProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the drop down element.
        /// </summary>
        public GridLength DropDownWidth
        {
            get
            {
                return (GridLength)this.GetValue(DropDownWidthProperty);
            }
            set
            {
                this.SetValue(DropDownWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the filtered items. This property is for internal use only.
        /// </summary>
        IEnumerable IAutocompleteInteraction.FilteredItems
        {
            get
            {
                return this.FilteredItems;
            }
            set
            {
                this.FilteredItems = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the keyboard is focused.
        /// </summary>
        internal bool IsKeyboardFocusWithinInternal
        {
            get
            {
                FrameworkElement focusedElement = FocusManagerHelper.GetFocusedElement(this) as FrameworkElement;
                // The drop-down items live in a popup, outside this control's visual tree.
                // IsAncestorOf would miss them, so focus on a list item is matched through its
                // owning items control.
                return focusedElement != null &&
                        (focusedElement == this || this.IsAncestorOf(focusedElement) || ItemsControl.ItemsControlFromItemContainer(focusedElement) == this.itemsControlPart);
            }
        }

        /// <summary>
        /// Gets a reference to the control's <see cref="AutoCompleteHelper"/>.
        /// </summary>
        internal AutoCompleteHelper AutoCompleteHelper
        {
            get { return this.autoCompleteHelper; }
        }

        /// <summary>
        /// Gets a reference to the control's <see cref="AutoCompleteBoxesItemsControl"/> control part.
        /// </summary>
        internal AutoCompleteBoxesItemsControl BoxesItemsControl
        {
            get { return this.autoCompleteBoxesItemsControl; }
        }

        /// <summary>
        /// Gets a refence to the control's <see cref="RadWatermarkTextBox"/> control part.
        /// </summary>
        internal RadWatermarkTextBox WatermarkTextBox
        {
            get { return this.textBoxPart; }
        }

        private bool IsInDesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        /// <summary>
        /// Called when the control template is applied; initializes the template parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The click handler is removed from the previous list before the template parts are
            // replaced, so an old list from an earlier template stops calling back.
            if (this.itemsControlPart != null)
            {
                this.itemsControlPart.RemoveHandler(RadListBox.SelectionChangedWithClickEvent, new RoutedEventHandler(this.OnItemsControlPartMouseClicked));
            }

            this.InitializeItemsControlPart();
            this.InitializeBoxesItemsControl();
            this.InitializeTextBoxPart();

            // Registered with handledEventsToo set to true, so the click is still seen after the
            // list has marked it handled.
            this.itemsControlPart.AddHandler(RadListBox.SelectionChangedWithClickEvent, new RoutedEventHandler(this.OnItemsControlPartMouseClicked), true);

            this.autoCompleteHelper.UpdateListControl(this.itemsControlPart);

            this.InitializeDropDownPopup();

            this.GoToState(false);
        }

        /// <summary>
        /// Disposes the RadAutoCompleteBox.
        /// </summary>
        public void Dispose()
        {
            this.autoCompleteHelper = null;
        }

        /// <summary>
        /// Inities the population logic of the RadAutoCompleteBox.
        /// </summary>
        /// <param name="searchText">The text to start the population with.</param>
        public void Populate(string searchText)
        {
            // Population runs only while the user is in the control. A call made without keyboard
            // focus is silently ignored.
            if (FocusManagerHelper.IsKeyboardFocusWithin(this))
            {
                this.autoCompleteHelper.Populate(searchText);
            }
        }

        /// <summary>
        /// Returning false keeps the popup open. That happens when focus has moved onto a drop-down
        /// item, or when nothing is focused.
        /// </summary>
        bool IPopupWrapperOwner.ShouldCloseOnKeyboardFocusWithinChanged(UIElement eventOriginalSource)
        {
            return !this.IsFocusedElementDropDownItem();
        }

        bool IPopupWrapperOwner.ShouldCloseOnMouseButtonDown(UIElement originalSource)
        {
            return false;
        }

        /// <summary>
        /// A click on a selected-item box, or on the boxes panel itself, must not close the
        /// drop-down.
        /// </summary>
        bool IPopupWrapperOwner.ShouldCloseOnMouseButtonUp(UIElement eventOriginalSource)
        {
            // if the item selected is part of the boxes items control
            return !this.autoCompleteBoxesItemsControl.IsAncestorOf(eventOriginalSource) &&
                    this.autoCompleteBoxesItemsControl != eventOriginalSource;
        }

        bool IPopupWrapperOwner.ShouldRecaptureMouse(DependencyObject eventOriginalSource)
        {
            return false;
        }

        /// <summary>
        /// With no subscribers, population always proceeds. Otherwise it is blocked whenever a
        /// handler sets Cancel.
        /// </summary>
        bool IAutocompleteInteraction.OnPopulating(string text)
        {
            if (this.Populating != null)
            {
                CancelRoutedEventArgs args = new CancelRoutedEventArgs();
                this.Populating(this, args);
                return !args.Cancel;
            }

            return true;
        }

        void IAutocompleteInteraction.OnPopulated(string text)
        {
            if (this.Populated != null)
            {
                this.Populated(this, new EventArgs());
            }
        }

        void IAutocompleteInteraction.InitializeSelectedItemsCollectionIfRequired()
        {
            if (this.GetValue(RadAutoCompleteBox.SelectedItemsProperty) == null)
            {
                this.SelectedItems = new ObservableCollection<object>();
            }
        }
 
        IEnumerable IAutocompleteInteraction.GetSelectedItems()
        {
            return (IEnumerable)this.GetValue(RadAutoCompleteBox.SelectedItemsProperty);
        }

        /// <summary>
        /// Raises the Initialized event and applies the default style key of the control.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadAutoCompleteBox));
        }

        /// <summary>
        /// Called when the TextSearchPath property is changed.
        /// </summary>
        protected virtual void OnTextSearchPathChanged()
        {
            this.autoCompleteHelper.UpdateTextSearchPath(this.TextSearchPath);
            this.UpdateTextSourceText();

            // TextSearchPath and DisplayMemberPath copy each other only when the other is empty.
            // After one copy both are set, so the two handlers cannot keep triggering each other.
            if (!string.IsNullOrEmpty(this.TextSearchPath) && string.IsNullOrEmpty(this.DisplayMemberPath))
            {
                this.DisplayMemberPath = this.TextSearchPath;
            }
        }

        /// <summary>
        /// Called when the DisplayMemberPath property is changed.
        /// </summary>
        protected virtual void OnDisplayMemberPathChanged()
        {
            this.UpdateItemsControlDisplayMemberPath();

            // This mirrors the rule in OnTextSearchPathChanged. Setting TextSearchPath here runs
            // OnTextSearchPathChanged, which then finds DisplayMemberPath already set and stops.
            if (!string.IsNullOrEmpty(this.DisplayMemberPath) && string.IsNullOrEmpty(this.TextSearchPath))
            {
                this.SetValue(RadAutoCompleteBox.TextSearchPathProperty, this.DisplayMemberPath);
            }
        }

        /// <summary>
        /// Called when the ItemsSource property is changed.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        protected virtual void OnItemsSourceChanged(object newValue, object oldValue)
        {
            INotifyCollectionChanged observableOldValue = oldValue as INotifyCollectionChanged;
            if (observableOldValue != null)
            {
                observableOldValue.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.OnItemsSourceCollectionChanged);
            }

            INotifyCollectionChanged observableNewValue = newValue as INotifyCollectionChanged;
            if (observableNewValue != null)
            {
                observableNewValue.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnItemsSourceCollectionChanged);
            }

            // Before Loaded there is nothing to refresh. Populate also does nothing unless
            // keyboard focus is inside the control.
            if (this.isLoaded)
            {
                this.Populate(this.SearchText);
            }
        }

        /// <summary>
        /// Called when the IsDropDownOpen property is changed.
        /// </summary>
        /// <param name="isOpen">Value indicating whether the drop down is currently open.</param>
        /// <remarks>If AutoCompleteMode is AutoCompleteMode.Suggest, drop-down should stay open.</remarks>
        protected virtual void OnIsDropDownOpenChanged(bool isOpen)
        {
            // SuggestAppend and Suggest, the modes with a drop-down, also drive the popup from
            // here; in every mode the template binds the popup's IsOpen to IsDropDownOpen.
            if (this.AutoCompleteMode == AutoCompleteMode.SuggestAppend || 
                this.AutoCompleteMode == AutoCompleteMode.Suggest)
            {
                if (isOpen)
                {
                    this.OpenDropDown();
                }
                else
                {
                    this.CloseDropDown();
                }
            }
        }

        /// <summary>
        /// Called when the SelectionMode property value is changed.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnSelectionModeChanged(AutoCompleteSelectionMode newValue)
        {
            this.autoCompleteHelper.UpdateSelectionMode(this.SelectionMode);
            this.UpdateAddItemAdapter();
            this.GoToState(true);
        }

        /// <summary>
        /// Called when the SelectedItem property is changed.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnSelectedItemChanged(object newValue)
        {
            this.autoCompleteHelper.SelectedItem = newValue;
        }

        /// <summary>
        /// Called when the SelectedItems property is changed.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnSelectedItemsChanged(IEnumerable newValue)
        {
            if (this.autoCompleteHelper != null)
            {
                this.autoCompleteHelper.SelectedItems = newValue;

                // In Multiple mode SelectedItem follows the first entry of SelectedItems. For
                // example, items {A, B} give A, and an empty or null collection gives null.
                if (this.SelectionMode == AutoCompleteSelectionMode.Multiple)
                {
                    this.SelectedItem = this.SelectedItems != null ? this.SelectedItems.OfType<object>().FirstOrDefault() : null;
                }
            }
        }

        /// <summary>
        /// Called when the associated AutoCompleteMode changes.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnAutoCompleteModeChanged(AutoCompleteMode newValue)
        {
            this.autoCompleteHelper.UpdateAutoCompleteMode(this.AutoCompleteMode);
        }

        /// <summary>
        /// Called when the associated TextBoxStyle changes.
        /// </summary>
        protected virtual void OnTextBoxStyleChanged()
        {
            if (this.textBoxPart != null)
            {
                this.textBoxPart.Style = this.TextBoxStyle;
            }
        }

        /// <summary>
        /// Called when the associated FilteringBehavior changes.
        /// </summary>
        protected virtual void OnFilteringBehaviorChanged()
        {
            this.InitializeFilteringBehavior();
        }

        /// <summary>
        /// Called when the IsHighlighted property is changed.
        /// </summary>
        protected virtual void OnIsHighlightedChanged()
        {
            this.GoToState(true);
        }

        /// <summary>
        /// Called when the associated TextSearchMode changes.
        /// </summary>
        /// <param name="textSearchMode">New TextSearchMode.</param>
        protected virtual void OnTextSearchModeChanged(TextSearchMode textSearchMode)
        {
            this.autoCompleteHelper.UpdateTextSearchMode(textSearchMode);
        }

        /// <summary>
        /// Called when the WatermarkContent is changed.
        /// </summary>
        protected virtual void OnWatermarkContentChanged()
        {
            this.UpdateWatermarkContent();
        }

        /// <summary>
        /// Raises the SelectionChanged event.
        /// </summary>
        /// <param name="e">The SelectionChangedEventsArgs.</param>
        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            this.RaiseEvent(new SelectionChangedEventArgs(RadAutoCompleteBox.SelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }

        /// <summary>
        /// Moves the control to the visual states that match its current state.
        /// </summary>
        /// <param name="useTransition">Whether to use transitions between the states.</param>
        protected void GoToState(bool useTransition)
        {
            // Two independent state groups are set: one for enabled, open or hover, and one for
            // focus. Disabled takes precedence over drop-down open, which takes precedence over
            // mouse-over.
            if (!this.IsEnabled)
            {
                this.GoToState(useTransition, "Disabled");
            }
            else if (this.IsDropDownOpen)
            {
                this.GoToState(useTransition, "DropDownOpen");
            }
            else if (this.IsHighlighted)
            {
                this.GoToState(useTransition, "MouseOver");
            }
            else
            {
                this.GoToState(useTransition, "Normal");
            }

            if (this.IsKeyboardFocusWithinInternal)
            {
                this.GoToState(useTransition, "Focused");
            }
            else
            {
                this.GoToState(useTransition, "Unfocused");
            }
        }

        /// <summary>
        /// Called when the control loses focus.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.GoToState(true);
        }

        /// <summary>
        /// Called when the control gets focus.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            this.GoToState(true);
        }

        /// <summary>
        /// Called when the control gets keyboard focus; moves the focus to the text box part.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Keyboard focus that lands on the control itself, or on some other inner part, is
            // moved to the text box, where typing happens.
            FrameworkElement focusedElement = FocusManagerHelper.GetFocusedElement(this) as FrameworkElement;
            if (focusedElement != null)
            {
                bool isTextBoxFocused = FocusManagerHelper.IsKeyboardFocusWithin(this.textBoxPart) || FocusManagerHelper.IsKeyboardFocused(this.textBoxPart);
                if (!isTextBoxFocused)
                {
                    this.textBoxPart.Focus();
                }
            }

            this.GoToState(true);
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer" /> subclass to
        /// be used by the automation infrastructure.
        /// </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer" />.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadAutoCompleteBoxAutomationPeer(this);
        }

        /// <summary>
        /// A class command binding applies to every RadAutoCompleteBox instance, so the remove
        /// button in a box template can target the parent control.
        /// </summary>
        private static void RegisterCommand(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            CommandManager.RegisterClassCommandBinding(typeof(RadAutoCompleteBox), new CommandBinding(command, executed, canExecute));
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = (RadAutoCompleteBox)d;
            self.OnItemsSourceChanged(e.NewValue, e.OldValue);
        }

        private static void OnTextSearchModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadAutoCompleteBox)d).OnTextSearchModeChanged((TextSearchMode)e.NewValue);
        }

        private static void OnTextSearchPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RadAutoCompleteBox).OnTextSearchPathChanged();
        }

        private static void OnDisplayMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RadAutoCompleteBox).OnDisplayMemberPathChanged();
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnIsDropDownOpenChanged((bool)e.NewValue);
            }
        }

        private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnSelectionModeChanged((AutoCompleteSelectionMode)e.NewValue);
            }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnSelectedItemChanged(e.NewValue);
            }
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnSelectedItemsChanged((IEnumerable)e.NewValue);
            }
        }

        private static void OnAutoCompleteModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnAutoCompleteModeChanged((AutoCompleteMode)e.NewValue);
            }
        }

        private static void OnTextBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnTextBoxStyleChanged();
            }
        }

        private static void OnFilteringBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnFilteringBehaviorChanged();
            }
        }

        private static void OnIsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnIsHighlightedChanged();
            }
        }

        private static void OnDropDownPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.UpdateDropDownWidth();
                self.InitializeDropDownPopup();
            }
        }

        private static void OnDropDownWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.UpdateDropDownWidth();
            }
        }

        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                // The new SearchText is pushed into the text box first. SearchTextChanged
                // listeners therefore see text that matches the box.
                if (self.textSource != null)
                {
                    self.textSource.Text = self.SearchText;
                }

                self.OnSearchTextChanged();
            }
        }

        private static void OnWatermarkContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadAutoCompleteBox self = d as RadAutoCompleteBox;
            if (self != null)
            {
                self.OnWatermarkContentChanged();
            }
        }

        private static void OnQueryRemoveItemCanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            // RemoveItem can always execute. OnRemoveItemExecuted ignores senders that are not a
            // RadAutoCompleteBox.
            e.CanExecute = true;
        }

        private static void OnRemoveItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RadAutoCompleteBox self = sender as RadAutoCompleteBox;
            if (self != null)
            {
                object parameter = e.Parameter;
                self.autoCompleteHelper.RemoveFromSelection(parameter);
            }
        }

        #region Initialization

        /// <summary>
        /// This runs on every template apply and on every DropDownPlacement change. The old wrapper
        /// is unhooked and disposed first, so only one wrapper ever drives the popup and the
        /// Opened/Closed handlers never run twice.
        /// </summary>
        private void InitializeDropDownPopup()
        {
            if (this.popupWrapper != null)
            {
                this.popupWrapper.Opened -= this.OnPopupWrapperOpened;
                this.popupWrapper.Closed -= this.OnPopupWrapperClosed;
                ((IDisposable)this.popupWrapper).Dispose(); 
                this.popupWrapper = null;
            }

            Popup popup = this.GetTemplateChild("PART_Popup") as Popup;
            if (popup != null)
            {
                FrameworkElement placementTarget = null;

                // Control placement anchors the drop-down to the whole control. Any other
                // placement anchors it to the text box, so it follows the typing position beside
                // the boxes.
                if (this.DropDownPlacement == AutoCompleteDropDownPlacement.Control)
                {
                    placementTarget = this;
                }
                else
                {
                    placementTarget = this.textBoxPart;
                }

                popup.PlacementTarget = placementTarget;
                this.popupWrapper = new AutoClosePopupWrapper(popup, this, true);

                this.popupWrapper.Opened += this.OnPopupWrapperOpened;
                this.popupWrapper.Closed += this.OnPopupWrapperClosed;
            }
        }

        private void InitializeItemsControlPart()
        {
            this.itemsControlPart = (RadListBox)this.GetTemplateChild("PART_ListBox");
            this.UpdateItemsControlDisplayMemberPath();
            this.UpdateDropDownWidth();
        }

        private void UpdateItemsControlDisplayMemberPath()
        {
            // A DropDownItemTemplate takes precedence. DisplayMemberPath reaches the list only
            // when no template is set.
            if (this.DropDownItemTemplate == null && this.itemsControlPart != null)
            {
                this.itemsControlPart.DisplayMemberPath = this.DisplayMemberPath;
            }
        }

        private void InitializeBoxesItemsControl()
        {
            if (this.autoCompleteBoxesItemsControl != null)
            {
                // The old adapter is detached before it is disposed, so the boxes control never
                // holds a disposed source.
                AddItemAdapterCollection adapter = (AddItemAdapterCollection)this.autoCompleteBoxesItemsControl.ItemsSource;
                this.autoCompleteBoxesItemsControl.ItemsSource = null;
                adapter.Dispose();
            }

            this.autoCompleteBoxesItemsControl = (AutoCompleteBoxesItemsControl)this.GetTemplateChild("PART_Boxes");
            AddItemAdapterCollection addItemAdapter = this.InitializeAddItemAdapter();
            this.autoCompleteBoxesItemsControl.ItemsSource = addItemAdapter;

            var autoCompleteTheme = StyleManager.GetTheme(this);
            var boxesItemsControlTheme = StyleManager.GetTheme(this.autoCompleteBoxesItemsControl);

            // The boxes control gets the control's theme only when the two differ, so a theme that
            // already matches is not set again.
            if (autoCompleteTheme != boxesItemsControlTheme)
            {
                StyleManager.SetThemeFromParent(this.autoCompleteBoxesItemsControl, this);
            }
        }

        private AddItemAdapterCollection InitializeAddItemAdapter()
        {
            AddItemAdapterCollection adapter = new AddItemAdapterCollection();
            adapter.AdditionalItemPosition = AdditionalItemPosition.Last;

            this.SetSourceToAdditemAdapter(adapter);

            return adapter;
        }

        private void InitializeTextBoxPart()
        {
            // The watermark text box is created only once and reused on every template apply. It
            // is handed back to the new adapter below, and its size subscription is made only
            // once.
            if (this.textBoxPart == null)
            {
                this.textBoxPart = new RadWatermarkTextBox();
                this.textBoxPart.Style = this.TextBoxStyle;
                this.textBoxPart.Name = "WatermarkTextBox";
                this.textBoxPart.SizeChanged += new SizeChangedEventHandler(this.OnTextBoxPartSizeChanged);

                this.textBoxPart.WatermarkContent = this.WatermarkContent;
            }

            if (this.autoCompleteBoxesItemsControl.ItemsSource is AddItemAdapterCollection)
            {
                AddItemAdapterCollection adapter = (AddItemAdapterCollection)this.autoCompleteBoxesItemsControl.ItemsSource;
                // The text box becomes the adapter's extra item. With AdditionalItemPosition.Last
                // it is placed after all the selection boxes.
                adapter.AdditionalItem = this.textBoxPart;
            }

            // The previous text source is unhooked and disposed before a new one wraps the same
            // text box. Otherwise user edits would be reported twice.
            if (this.textSource != null)
            {
                this.textSource.TextChangedByUserInteraction -= new EventHandler<TextChangedByUserInteractionEventArgs>(this.OnTextSourceTextChangedByUserInteraction);

                TextBoxTextSource textBoxTextSource = this.textSource as TextBoxTextSource;
                if (textBoxTextSource != null)
                {
                    textBoxTextSource.Dispose();
                }
            }

            this.textSource = new TextBoxTextSource(this.textBoxPart);
            this.textSource.TextChangedByUserInteraction += new EventHandler<TextChangedByUserInteractionEventArgs>(this.OnTextSourceTextChangedByUserInteraction);

            this.autoCompleteHelper.UpdateTextSource(this.textSource);

            // This pushes the current selection or search text into the newly created text source,
            // so the box shows the right text after a template apply.
            this.UpdateTextSourceText();

            this.UpdateWatermarkContent();
        }

        private void UpdateTextSourceText()
        {
            if (this.textSource != null)
            {
                // In Single mode with a selection, the box shows the selected item's text rather
                // than the search text. A null SearchText is shown as empty.
                if (this.SelectedItem != null && this.SelectionMode == AutoCompleteSelectionMode.Single)
                {
                    this.textSource.Text = this.autoCompleteHelper.SelectionMode.GetTextFromItem(this.SelectedItem);
                }
                else if (this.SearchText != null)
                {
                    this.textSource.Text = this.SearchText;
                }
                else
                {
                    this.textSource.Text = string.Empty;
                }
            }
        }

        private void InitializeFilteringBehavior()
        {
            if (this.autoCompleteHelper != null)
            {
                this.autoCompleteHelper.FilteringBehavior = this.FilteringBehavior;
            }
        }

        private void OnLostFocusInternal(object sender, RoutedEventArgs e)
        {
            this.GoToState(true);
        }
        #endregion

        private void UpdateWatermarkContent()
        {
            if (this.textBoxPart != null)
            {
                this.textBoxPart.WatermarkContent = this.WatermarkContent;
            }
        }

        private void UpdateDropDownWidth()
        {
            if (this.itemsControlPart != null)
            {
                // Absolute widths are used as given. Auto becomes NaN so the list sizes to its
                // content. Star copies the anchor's actual width: with Control placement on a
                // 300-wide control, the list becomes 300 wide. Star waits until the text box
                // exists.
                if (this.DropDownWidth.IsAbsolute)
                {
                    this.itemsControlPart.Width = this.DropDownWidth.Value;
                }
                else if (this.DropDownWidth.IsAuto)
                {
                    this.itemsControlPart.Width = double.NaN;
                }
                else if (this.DropDownWidth.IsStar && this.textBoxPart != null)
                {
                    if (this.DropDownPlacement == AutoCompleteDropDownPlacement.Control)
                    {
                        this.itemsControlPart.Width = this.ActualWidth; 
                    }
                    else if (this.DropDownPlacement == AutoCompleteDropDownPlacement.Cursor)
                    {
                        this.itemsControlPart.Width = this.textBoxPart.ActualWidth;
                    }
                }
            }
        }

        private IList GetItems()
        {
            // This always returns a new list copy, empty when ItemsSource is null. Filtering
            // therefore works on a snapshot, not on the live source.
            IList items = Enumerable.Empty<object>().ToList();

            if (this.ItemsSource != null)
            {
                items = this.ItemsSource.OfType<object>().ToList();
            }

            return items;
        }

        private void SetSourceToAdditemAdapter(AddItemAdapterCollection addItemAdapter)
        {
            // In multiple-style modes the adapter binds to SelectedItems through TemplatedParent,
            // so a box appears for each selected item. In Single mode the source is empty and only
            // the text box is shown.
            if (this.SelectionMode != AutoCompleteSelectionMode.Single)
            {
                Binding binding = new Binding("SelectedItems");
                binding.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
                BindingOperations.SetBinding(addItemAdapter, AddItemAdapterCollection.SourceProperty, binding);
            }
            else
            {
                addItemAdapter.Source = Enumerable.Empty<object>();
            }
        }

        private void OpenDropDown()
        {
            this.popupWrapper.IsOpen = true;
        }

        private void CloseDropDown()
        {
            this.popupWrapper.IsOpen = false;
            // Clearing the list selection means the next opening starts with no item selected.
            this.itemsControlPart.SelectedIndex = -1;
        }

        private bool HandleKeyDown(Key systemKey)
        {
            return this.autoCompleteHelper.HandleKeyDown(systemKey);
        }

        private void UpdateAddItemAdapter()
        {
            if (this.autoCompleteBoxesItemsControl != null)
            {
                AddItemAdapterCollection items = this.autoCompleteBoxesItemsControl.ItemsSource as AddItemAdapterCollection;

                if (items != null)
                {
                    this.SetSourceToAdditemAdapter(items);
                }
            }
        }

        private bool IsFocusedElementDropDownItem()
        {
            FrameworkElement focusedElement = FocusManagerHelper.GetFocusedElement(this) as FrameworkElement;
            return focusedElement == null ||
                    ItemsControl.ItemsControlFromItemContainer(focusedElement) == this.itemsControlPart;
        }

        private void GoToState(bool useTransitions, string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                VisualStateManager.GoToState(this, name, useTransitions);
            }
        }

        #region Event Handlers

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.GoToState(true);
        }

        /// <summary>
        /// Loaded and Unloaded take turns subscribing each other. IsEnabledChanged is therefore
        /// hooked exactly once for each time the control is loaded, and released on unload, even if
        /// the control is loaded again later.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.GoToState(true);

            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(this.OnIsEnabledChanged);
            this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);
            this.isLoaded = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.IsEnabledChanged -= new DependencyPropertyChangedEventHandler(this.OnIsEnabledChanged);
            this.Unloaded -= new RoutedEventHandler(this.OnUnloaded);
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.isLoaded = false;
        }

        private void OnTextBoxPartSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateDropDownWidth();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            string searchText = this.SearchText;
            this.Populate(searchText);
        }

        private void OnTextSourceTextChangedByUserInteraction(object sender, TextChangedByUserInteractionEventArgs e)
        {
            this.SearchText = this.autoCompleteHelper.GetSearchText();
        }

        private void OnSearchTextChanged()
        {
            if (this.SearchTextChanged != null)
            {
                this.SearchTextChanged(this, new EventArgs());
            }
        }

        private void OnAutoCompleteBoxKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            // A key that a list item has already handled is not processed a second time.
            if (e.Handled && e.OriginalSource is RadListBoxItem)
            {
                return;
            }

            // When Alt is held down, WPF reports Key.System and puts the real key in SystemKey.
            if (key == Key.System)
            {
                key = e.SystemKey;
            }

            if (this.HandleKeyDown(key))
            {
                e.Handled = true;
            }
        }

        private void OnAutoCompletePreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The text selection is recorded before the key changes it, so the helper can compare
            // the state before and after the keystroke.
            this.autoCompleteHelper.SaveLastTextSelectionStartAndLength();
        }

        /// <summary>
        /// The wrapper can close by itself, for example through auto-close. This keeps the property
        /// in sync, and the guard avoids a redundant property change.
        /// </summary>
        private void OnPopupWrapperClosed(object sender, EventArgs e)
        {
            if (this.IsDropDownOpen)
            {
                this.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// This keeps IsDropDownOpen in sync when the popup is opened by something other than the
        /// property.
        /// </summary>
        private void OnPopupWrapperOpened(object sender, EventArgs e)
        {
            if (!this.IsDropDownOpen)
            {
                this.IsDropDownOpen = true;
            }
        }

        private void OnItemsControlPartMouseClicked(object sender, RoutedEventArgs e)
        {
            object selectedItem = this.itemsControlPart.SelectedItem;
            if (selectedItem != null)
            {
                // The clicked list index is passed to the helper before the drop-down closes.
                // Focus then goes back to the text box so typing can continue.
                this.autoCompleteHelper.HighlightItem(this.itemsControlPart.SelectedIndex);
                this.autoCompleteHelper.CloseDropDown(true);

                this.textBoxPart.Focus();
            }
        }

        private void OnAutoCompleteBoxMouseLeave(object sender, MouseEventArgs e)
        {
            this.IsHighlighted = false;
        }

        private void OnAutoCompleteBoxMouseEnter(object sender, MouseEventArgs e)
        {
            this.IsHighlighted = true;
        }

        /// <summary>
        /// Width syncing is skipped in the designer.
        /// </summary>
        private void OnAutoCompleteBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.IsInDesignMode)
            {
                return;
            }

            this.UpdateDropDownWidth();
        }

        private void OnAutoCompleteBoxPopulated(object sender, EventArgs e)
        {
            if (this.itemsControlPart != null)
            {
                // After population the helper's highlight is aligned with the list's highlighted
                // index.
                this.autoCompleteHelper.HighlightedIndex = this.itemsControlPart.HighlightedIndex;
            }
        }

        private void OnAutoCompleteHelperSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In Multiple mode the typed text is cleared after a new item is added, which leaves
            // the box ready for the next entry.
            if (e.AddedItems.Count > 0 && this.SelectionMode == AutoCompleteSelectionMode.Multiple)
            {
                this.SearchText = string.Empty;
            }

            this.OnSelectionChanged(e);
        }

#endregion
    }
}
