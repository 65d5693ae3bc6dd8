namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    ///   Settings Pane View control.
    /// </summary>
    public class SettingsPaneView : SettingsPaneBase
    {
        /// <summary>
        ///   Identifies the EditorPropertyName attached property.
        /// </summary>
        public readonly static DependencyProperty EditorPropertyNameProperty =
            DependencyProperty.RegisterAttached(
                "EditorPropertyName",
                typeof(string),
                typeof(SettingsPaneView),
                new PropertyMetadata(string.Empty, OnEditorPropertyNamePropertyChanged));

        /// <summary>
        ///   Identifies the EditorFallbackPropertyName attached property.
        /// </summary>
        public readonly static DependencyProperty EditorFallbackPropertyNameProperty =
            DependencyProperty.RegisterAttached(
                "EditorFallbackPropertyName",
                typeof(string),
                typeof(SettingsPaneView),
                new PropertyMetadata(string.Empty));

        /// <summary>
        ///   Identifies the EditorValue attached property.
        /// </summary>
        public readonly static DependencyProperty EditorValueProperty =
            DependencyProperty.RegisterAttached(
                "EditorValue",
                typeof(object),
                typeof(SettingsPaneView),
                new PropertyMetadata(null, OnEditorValuePropertyChanged));

        /// <summary>
        ///   Identifies the EditorTypeItem attached property.
        /// </summary>
        public readonly static DependencyProperty EditorTypeItemProperty =
            DependencyProperty.RegisterAttached(
                "EditorItemType",
                typeof(EditItemType),
                typeof(SettingsPaneView),
                new PropertyMetadata(EditItemType.None));

        /// <summary>
        ///   Identifies the ContainerEditProperty attached property.
        /// </summary>
        public readonly static DependencyProperty ContainerEditPropertyProperty =
            DependencyProperty.RegisterAttached(
                "ContainerEditProperty",
                typeof(ContainerEditProperty),
                typeof(SettingsPaneView),
                new PropertyMetadata(ContainerEditProperty.Visibility));

        /// <summary>
        ///   Identifies the ContainerEditItemType attached property.
        /// </summary>
        public readonly static DependencyProperty ContainerEditItemTypeProperty =
            DependencyProperty.RegisterAttached(
                "ContainerEditItemType",
                typeof(EditItemType),
                typeof(SettingsPaneView),
                new PropertyMetadata(EditItemType.None, OnContainerEditItemTypePropertyChanged));

        /// <summary>
        ///   Identifies the IsRadioButtonPanel attached property.
        /// </summary>
        public readonly static DependencyProperty IsRadioButtonPanelProperty =
            DependencyProperty.RegisterAttached(
                "IsRadioButtonPanel",
                typeof(bool),
                typeof(SettingsPaneView),
                new PropertyMetadata(false, OnIsRadioButtonPanelPropertyChanged));

        /// <summary>
        ///   Identifies the RadioButtonValue attached property.
        /// </summary>
        public readonly static DependencyProperty RadioButtonValueProperty =
            DependencyProperty.RegisterAttached(
                "RadioButtonValue",
                typeof(object),
                typeof(SettingsPaneView),
                new PropertyMetadata(null, OnRadioButtonValuePropertyChanged));

        /// <summary>
        ///   Identifies the CurrentEditType dependency property.
        /// </summary>
        public readonly static DependencyProperty CurrentEditTypeProperty =
            DependencyProperty.Register(
                "CurrentEditType",
                typeof(EditItemType),
                typeof(SettingsPaneView),
                new PropertyMetadata(EditItemType.None, OnCurrentEditTypePropertyChanged));

        /// <summary>
        ///   Identifies the RegisterEditor routed event.
        /// </summary>
        public readonly static RoutedEvent RegisterEditorEvent = EventManager.RegisterRoutedEvent("RegisterEditor", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(SettingsPaneView));

        /// <summary>
        ///   Identifies the RegisterContainer routed event.
        /// </summary>
        public readonly static RoutedEvent RegisterContainerEvent = EventManager.RegisterRoutedEvent("RegisterContainer", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(SettingsPaneView));

        /// <summary>
        ///   List of Editor controls.
        /// </summary>
        private readonly IList<DependencyObject> registeredEditors = new List<DependencyObject>();

        /// <summary>
        ///   List of Container that are set as controls.
        /// </summary>
        private readonly IList<DependencyObject> registeredContainers = new List<DependencyObject>();

        /// <summary>
        ///   The tab control.
        /// </summary>
        private RadTabControl tabControl;

        /// <summary>
        ///   Flag indicating whether the editor values are being refreshed.
        /// </summary>
        private bool isRefreshingEditorValue;

        /// <summary>
        ///   Collection of selected diagram items.
        /// </summary>
        private IEnumerable<IDiagramItem> contextItems;

        /// <summary>
        ///   Style tabcontrol.
        /// </summary>
        private RadTabControl styleSubTab;

        /// <summary>
        /// Initializes static members of the SettingsPaneView class.
        /// </summary>
        static SettingsPaneView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingsPaneView), new FrameworkPropertyMetadata(typeof(SettingsPaneView)));
        }

        /// <summary>
        /// Initializes a new instance of the SettingsPaneView class.
        /// </summary>
        public SettingsPaneView()
        {
            this.AddHandler(SettingsPaneView.RegisterEditorEvent, new RadRoutedEventHandler(this.OnRegisterEditor));
            this.AddHandler(SettingsPaneView.RegisterContainerEvent, new RadRoutedEventHandler(this.OnRegisterContainer));
        }

        /// <summary>
        ///   Occurs when an Editor control is registered.
        /// </summary>
        public event RadRoutedEventHandler RegisterEditor
        {
            add { this.AddHandler(RegisterEditorEvent, value); }
            remove { this.RemoveHandler(RegisterEditorEvent, value); }
        }

        /// <summary>
        ///   Occurs when a Container control is registered.
        /// </summary>
        public event RadRoutedEventHandler RegisterContainer
        {
            add { this.AddHandler(RegisterContainerEvent, value); }
            remove { this.RemoveHandler(RegisterContainerEvent, value); }
        }

        /// <summary>
        ///   Gets or sets collection of selected ContextItems.
        /// </summary>
        public IEnumerable<IDiagramItem> ContextItems
        {
            get
            {
                return this.contextItems;
            }

            set
            {
                if (this.contextItems != value)
                {
                    this.contextItems = value;
                    this.ResolveCurrentItemType();
                    this.UpdateEditorValues();
                }
            }
        }

        /// <summary>
        ///   Gets or sets the CurrentEditType.
        /// </summary>
        public EditItemType CurrentEditType
        {
            get { return (EditItemType)this.GetValue(CurrentEditTypeProperty); }
            set { this.SetValue(CurrentEditTypeProperty, value); }
        }

        /// <summary>
        ///   Gets the EditorFallbackPropertyName value.
        /// </summary>
        public static string GetEditorFallbackPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(EditorFallbackPropertyNameProperty);
        }

        /// <summary>
        ///   Assigns the EditorFallbackPropertyName value.
        /// </summary>
        public static void SetEditorFallbackPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(EditorFallbackPropertyNameProperty, value);
        }

        /// <summary>
        ///   Gets the ContainerEditProperty value.
        /// </summary>
        public static ContainerEditProperty GetContainerEditProperty(DependencyObject obj)
        {
            return (ContainerEditProperty)obj.GetValue(ContainerEditPropertyProperty);
        }

        /// <summary>
        ///   Assigns the ContainerEditProperty value.
        /// </summary>
        public static void SetContainerEditProperty(DependencyObject obj, ContainerEditProperty value)
        {
            obj.SetValue(ContainerEditPropertyProperty, value);
        }

        /// <summary>
        ///   Gets the ContainerEditItemType value.
        /// </summary>
        [TypeConverter(typeof(EditItemTypeTypeConverter))]
        public static EditItemType GetContainerEditItemType(DependencyObject obj)
        {
            return (EditItemType)obj.GetValue(ContainerEditItemTypeProperty);
        }

        /// <summary>
        ///   Assigns the ContainerEditItemType value.
        /// </summary>
        public static void SetContainerEditItemType(DependencyObject obj, EditItemType value)
        {
            obj.SetValue(ContainerEditItemTypeProperty, value);
        }

        /// <summary>
        ///   Gets the EditorItemType value.
        /// </summary>
        [TypeConverter(typeof(EditItemTypeTypeConverter))]
        public static EditItemType GetEditorItemType(DependencyObject obj)
        {
            return (EditItemType)obj.GetValue(EditorTypeItemProperty);
        }

        /// <summary>
        ///   Assigns the EditorItemType value.
        /// </summary>
        public static void SetEditorItemType(DependencyObject obj, EditItemType value)
        {
            obj.SetValue(EditorTypeItemProperty, value);
        }

        /// <summary>
        ///   Gets the EditorPropertyName value.
        /// </summary>
        public static string GetEditorPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(EditorPropertyNameProperty);
        }

        /// <summary>
        ///   Assigns the EditorPropertyName value.
        /// </summary>
        public static void SetEditorPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(EditorPropertyNameProperty, value);
        }

        /// <summary>
        ///   Gets the EditorValue value.
        /// </summary>
        public static object GetEditorValue(DependencyObject obj)
        {
            return (object)obj.GetValue(EditorValueProperty);
        }

        /// <summary>
        ///   Assigns the EditorValue value.
        /// </summary>
        public static void SetEditorValue(DependencyObject obj, object value)
        {
            obj.SetValue(EditorValueProperty, value);
        }

        /// <summary>
        ///   Gets the IsRadioButtonPanel value.
        /// </summary>
        public static bool GetIsRadioButtonPanel(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsRadioButtonPanelProperty);
        }

        /// <summary>
        ///   Assigns the IsRadioButtonPanel value.
        /// </summary>
        public static void SetIsRadioButtonPanel(DependencyObject obj, bool value)
        {
            obj.SetValue(IsRadioButtonPanelProperty, value);
        }

        /// <summary>
        ///   Gets the RadioButtonValue value.
        /// </summary>
        public static object GetRadioButtonValue(DependencyObject obj)
        {
            return (object)obj.GetValue(RadioButtonValueProperty);
        }

        /// <summary>
        ///   Assigns the RadioButtonValue value.
        /// </summary>
        public static void SetRadioButtonValue(DependencyObject obj, object value)
        {
            obj.SetValue(RadioButtonValueProperty, value);
        }

        /// <summary>
        ///   Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.styleSubTab = this.GetTemplateChild("StyleSubTab") as RadTabControl;
        }

        /// <summary>
        ///   Raised when the value of a given property has changed.
        /// </summary>
        protected internal virtual bool OnValueChanged(string propertyName, object newValue, EditItemType editItemType, object editor)
        {
            // Changes are ignored when the editor does not apply to the current selection kind,
            // while values are being pushed into editors, or when the editor was never registered,
            // so refreshing an editor does not write back to the items.
            if (!editItemType.HasFlag(this.CurrentEditType) || this.isRefreshingEditorValue || !this.registeredEditors.Contains(editor))
            {
                return false;
            }

            var res = true;
            // All per-item changes are grouped into one composite, so a single undo reverts the
            // edit across the whole selection.
            var composite = new CompositeCommand("Change " + propertyName);

            if (this.ContextItems != null && this.ContextItems.Count() != 0)
            {
                foreach (var item in this.ContextItems)
                {
                    //accounting for multivalue
                    var propertyNames = propertyName.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var values = new[] { newValue };
                    if (newValue is IMultiValueProvider)
                    {
                        // A multi-value provider supplies one value per property name; when there
                        // are fewer values than names, the last value is reused.
                        values = (newValue as IMultiValueProvider).GetValues();
                    }

                    for (int i = 0; i < propertyNames.Length; i++)
                    {
                        var isEditedObjectUIElement = false;
                        var oldValue = PropertyHelper.GetValueByPropertyPath(propertyNames[i], item, out isEditedObjectUIElement);

                        //ignore UI elements for now and update them bluntly
                        if (ShouldSkipUpdatingTheValue(oldValue, newValue))
                        {
                            continue;
                        }

                        var newVal = values.Length > i ? values[i] : values.Last();
                        // Properties on the item itself go through undoable commands, while
                        // DataContext paths are set directly.
                        if (isEditedObjectUIElement)
                        {
                            var command = SettingsPaneView.CreateDiscreteCommand(item, "Change " + propertyNames[i], propertyNames[i], newVal, oldValue);
                            composite.AddCommand(command);
                        }
                        else
                        {
                            // Setting a DataContext path returns immediately, so the remaining
                            // items and the pending composite are not applied.
                            PropertyHelper.SetPropertyViaPropertyPath(propertyName, item, newValue);
                            return res;
                        }
                    }
                }

                // A non-empty selection needs a Diagram to execute the composite; without one the
                // edit throws.
                if (this.Diagram != null)
                {
                    this.Diagram.UndoRedoService.ExecuteCommand(composite);
                }
                else
                {
                    throw new InvalidOperationException(Extensions.Properties.ExceptionResources.DiagramControlPropertyNotSet);
                }
            }

            return res;
        }

        /// <summary>
        ///   Called when a System.Windows.StyleManager.StyleKey is initialized.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(SettingsPaneView));
        }

        /// <summary>
        ///   Raised when the value of IsActive property has changed.
        /// </summary>
        protected override void OnIsActivePropertyChanged(bool oldValue, bool newValue)
        {
            base.OnIsActivePropertyChanged(oldValue, newValue);

            // Reset to NormalTab.
            if (this.styleSubTab != null)
            {
                // Each activation starts on the first style sub-tab.
                this.styleSubTab.SelectedIndex = 0;
            }

            if (newValue)
            {
                // Editors are refreshed on activation, so they show the current selection
                // when the pane appears.
                this.UpdateEditorValues();
            }
        }

        /// <summary>
        ///   Raised when additional content is activated.
        /// </summary>
        protected override void OnDiagramAdditionalContentActivated(object sender, AdditionalContentActivatedEventArgs e)
        {
            if (e != null)
            {
                this.ContextItems = e.ContextItems;
            }
        }

        /// <summary>
        ///   Raised when the diagram selection has changed.
        /// </summary>
        protected override void OnDiagramSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.tabControl != null)
            {
                var selectedTab = this.tabControl.SelectedItem as RadTabItem;
                // When a selection change has disabled the current tab, the first enabled tab is
                // selected instead; if none is enabled, the selection becomes null.
                if (selectedTab != null && !selectedTab.IsEnabled)
                {
                    // set selection to a different, enabled tab.
                    this.tabControl.SelectedItem = this.tabControl.Items.OfType<RadTabItem>().FirstOrDefault(x => x.IsEnabled);
                }
            }
        }

        /// <summary>
        ///   Sets the CurrentEditType by iterating the ContextItems collection.
        /// </summary>
        protected virtual void ResolveCurrentItemType()
        {
            if (this.ContextItems == null)
            {
                this.CurrentEditType = EditItemType.None;
                return;
            }

            if (this.ContextItems.Count() == 0)
            {
                this.CurrentEditType = EditItemType.None;
                return;
            }

            // A selection of only shapes or only connections gets that single kind; a mixed
            // selection gets both flags.
            if (this.ContextItems.OfType<IShape>().Count() == this.ContextItems.Count())
            {
                this.CurrentEditType = EditItemType.Shapes;
                return;
            }

            if (this.ContextItems.OfType<IConnection>().Count() == this.ContextItems.Count())
            {
                this.CurrentEditType = EditItemType.Connections;
                return;
            }

            this.CurrentEditType = EditItemType.Shapes | EditItemType.Connections;
        }

        /// <summary>
        ///   Creates an undoable command that changes a property of the given item.
        /// </summary>
        private static ICommand CreateDiscreteCommand(IDiagramItem item, string commandName, string propertyName, object newValue, object oldValue)
        {
            // The old value is captured at creation time, so undo restores the value the item had
            // before the edit.
            return new UndoableDelegateCommand(
                commandName,
                s => { PropertyHelper.SetProperty(propertyName, item, newValue); },
                s => { PropertyHelper.SetProperty(propertyName, item, oldValue); });
        }

        /// <summary>
        ///   Called when the value of CurrentEditTypeProperty has changed.
        /// </summary>
        private static void OnCurrentEditTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            (d as SettingsPaneView).UpdateContainers();
        }

        /// <summary>
        ///   Determines whether updating the value can be skipped.
        /// </summary>
        private static bool ShouldSkipUpdatingTheValue(object oldValue, object newValue)
        {
            // A null on either side is never considered equal, so null-to-null changes still
            // produce a command.
            return oldValue is FrameworkElement || (newValue != null && oldValue != null && newValue.Equals(oldValue));
        }

        /// <summary>
        ///   Called when the value of EditorValueProperty has changed.
        /// </summary>
        private static void OnEditorValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // Only editors inside a SettingsPaneView report changes; elsewhere the value change is
            // ignored.
            var pane = d.ParentOfType<SettingsPaneView>();
            if (pane != null)
            {
                pane.OnValueChanged(GetEditorPropertyName(d), args.NewValue, GetEditorItemType(d), d);
            }
        }

        /// <summary>
        ///   Called when the value of EditorPropertyNameProperty has changed.
        /// </summary>
        private static void OnEditorPropertyNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // Registration is postponed until Loaded so that the bubbling RegisterEditor event can
            // reach an ancestor pane in the visual tree.
            if (args.NewValue != null && !string.IsNullOrEmpty(args.NewValue.ToString()))
            {
                (d as FrameworkElement).Loaded += OnEditorLoaded;
            }
        }

        /// <summary>
        ///   Called when the value of ContainerEditItemTypeProperty has changed.
        /// </summary>
        private static void OnContainerEditItemTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && !string.IsNullOrEmpty(args.NewValue.ToString()))
            {
                (d as FrameworkElement).Loaded += OnContainerLoaded;
            }
        }

        /// <summary>
        ///   Called when the value of IsRadioButtonPanelProperty has changed.
        /// </summary>
        private static void OnIsRadioButtonPanelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var newValue = (bool)args.NewValue;
            var oldValue = (bool)args.OldValue;

            var element = d as FrameworkElement;

            // The old handler is removed first so that toggling the flag never attaches the
            // handler twice.
            if (oldValue)
            {
                element.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnRadioButtonClicked));
            }

            if (newValue)
            {
                // handledEventsToo is true because buttons mark Click as handled, and the panel
                // still needs to see it.
                element.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnRadioButtonClicked), true);
            }
        }

        /// <summary>
        ///   Called when the value of RadioButtonValueProperty has changed.
        /// </summary>
        private static void OnRadioButtonValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null)
            {
                var radioButtons = d.ChildrenOfType<RadRadioButton>();
                foreach (var radioButton in radioButtons)
                {
                    // Only the first child whose RadioButtonValue matches is checked; a null value
                    // leaves the check state unchanged.
                    if (args.NewValue.Equals(GetRadioButtonValue(radioButton)))
                    {
                        radioButton.IsChecked = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///   Called when the radio button inside a RadioButtonPanel has been clicked.
        /// </summary>
        private static void OnRadioButtonClicked(object sender, RoutedEventArgs e)
        {
            var panelContainer = sender as FrameworkElement;
            // Storing the clicked button's value on the panel triggers the panel's own value
            // change, which selects the matching button.
            SetRadioButtonValue(panelContainer, GetRadioButtonValue(e.OriginalSource as DependencyObject));
        }

        /// <summary>
        ///   Called when an editor has been fully-loaded.
        /// </summary>
        private static void OnEditorLoaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            element.RaiseEvent(new RadRoutedEventArgs(RegisterEditorEvent, element));
            // The handler is detached after the first load, so reloading an editor does not raise
            // registration again.
            element.Loaded -= OnEditorLoaded;
        }

        /// <summary>
        ///   Called when a container has been fully-loaded.
        /// </summary>
        private static void OnContainerLoaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            element.RaiseEvent(new RadRoutedEventArgs(RegisterContainerEvent, element));
            element.Loaded -= OnContainerLoaded;
        }

        /// <summary>
        ///   Called when a editor has been loaded or when the value of the current editor (highlighted tab) has changed.
        /// </summary>
        private void UpdateEditor(DependencyObject editor)
        {
            if (!GetEditorItemType(editor).HasFlag(this.CurrentEditType))
            {
                return;
            }

            var propertyName = GetEditorPropertyName(editor);
            var fallBackPropertyName = GetEditorFallbackPropertyName(editor);

            // Editors bound to several properties are never refreshed from the items.
            if (propertyName.Contains(','))
            {
                return;
            }

            // A single selection shows that item's value; a multiple selection shows a value only
            // when all items agree.
            var isSingleItemSelected = this.ContextItems != null && this.ContextItems.Count() == 1;
            IDiagramItem selectedItem = null;
            if (isSingleItemSelected)
            {
                selectedItem = this.ContextItems.FirstOrDefault();
            }

            if (isSingleItemSelected)
            {
                try
                {
                    object value = null;
                    if (!string.IsNullOrEmpty(fallBackPropertyName))
                    {
                        value = PropertyHelper.GetCoercedValue(fallBackPropertyName, selectedItem);
                    }
                    else
                    {
                        value = PropertyHelper.GetCoercedValue(propertyName, selectedItem);
                    }

                    // If the value is a UIElement or a brush, then exit method.
                    if (value is FrameworkElement || value is Brush)
                    {
                        return;
                    }

                    SetEditorValue(editor, value);
                }
                catch { }
            }
            else if (this.ContextItems != null)
            {
                var contextItemValues = this.ContextItems.Select(x => string.IsNullOrEmpty(fallBackPropertyName) ? PropertyHelper.GetCoercedValue(propertyName, x) : PropertyHelper.GetCoercedValue(fallBackPropertyName, x));
                // Mixed values clear the editor; an editor whose current value is already null is
                // left as it is.
                var isConsistent = contextItemValues.GroupBy(x => x).Count() == 1;

                // multi selection
                var currentValue = GetEditorValue(editor);
                if (currentValue != null)
                {
                    SetEditorValue(editor, isConsistent ? contextItemValues.FirstOrDefault() : null);
                }
            }
        }

        /// <summary>
        ///   Called each time the value of an editor needs to be updated.
        /// </summary>
        private void UpdateEditorValues()
        {
            if (this.IsActive)
            {
                // While this flag is set, OnValueChanged ignores the editor updates, so refreshing
                // the display does not create commands.
                this.isRefreshingEditorValue = true;
                var editingObjects = this.registeredEditors.Where(x => GetEditorItemType(x).HasFlag(this.CurrentEditType));
                foreach (var editingObject in editingObjects)
                {
                    this.UpdateEditor(editingObject);
                }

                this.isRefreshingEditorValue = false;
            }
        }

        /// <summary>
        ///   Updates the status of containers that are registered by checking which editor is highlighted and set the containers' properties.
        /// </summary>
        private void UpdateContainers()
        {
            foreach (var container in this.registeredContainers)
            {
                this.UpdateContainer(container);
            }
        }

        private void UpdateContainer(DependencyObject container)
        {
            var editItemType = GetContainerEditItemType(container);
            var editProperty = GetContainerEditProperty(container);
            // A container is shown or enabled only when its edit type includes every flag of the
            // current selection kind.
            var isEnabled = editItemType.HasFlag(this.CurrentEditType);

            switch (editProperty)
            {
                case ContainerEditProperty.IsEnabled:
                    (container as Control).IsEnabled = isEnabled;
                    break;
                case ContainerEditProperty.Visibility:
                    (container as FrameworkElement).Visibility = isEnabled ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        ///   Called when an editor has been registered.
        /// </summary>
        private void OnRegisterEditor(object sender, RadRoutedEventArgs args)
        {
            var editor = args.OriginalSource as DependencyObject;
            // An editor that is loaded again is refreshed but not added twice.
            if (!this.registeredEditors.Contains(editor))
            {
                this.registeredEditors.Add(editor);
            }

            this.isRefreshingEditorValue = true;

            this.UpdateEditor(editor);

            this.isRefreshingEditorValue = false;
        }

        /// <summary>
        ///   Called when a container has been registered.
        /// </summary>
        private void OnRegisterContainer(object sender, RadRoutedEventArgs args)
        {
            var container = args.OriginalSource as DependencyObject;
            if (!this.registeredContainers.Contains(container))
            {
                this.registeredContainers.Add(container);
            }

            this.UpdateContainer(container);
        }
    }
}
