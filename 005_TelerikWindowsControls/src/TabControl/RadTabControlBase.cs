/*
 * Keeps a selector's tab strip and its selected content in step, and swaps the control's and its
 * tabs' templates to match the strip's side. A selection change, or a change to ContentTemplate or
 * ContentTemplateSelector, runs UpdateSelectedContent, which copies the selected tab's content and
 * templates into the SelectedContent properties. Changes to those properties, and to
 * IsContentPreserved, then reach the OnSelectedContentChanged hook. A TabStripPlacement change
 * applies the matching placement template to the control and passes the placement to every tab
 * container. Whenever nothing is selected and items exist, loading or changing the items selects
 * the first one.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Telerik.Windows.Controls.TabControl;

    /// <summary>
    /// The base of the tab controls: a strip of tab items and the content of the selected one.
    /// </summary>
    public class RadTabControlBase : Selector
    {
        public static readonly DependencyProperty AlignProperty = Register("Align", typeof(TabStripAlign), TabStripAlign.Left);

        public static readonly DependencyProperty AllTabsEqualHeightProperty = Register("AllTabsEqualHeight", typeof(bool), false);

        public static readonly DependencyProperty AllowDragOverTabProperty = Register("AllowDragOverTab", typeof(bool), false);

        public static readonly DependencyProperty AllowDragReorderProperty = Register("AllowDragReorder", typeof(bool), false);

        /// <summary>
        /// The four placement templates share one callback, so changing any of them reapplies the
        /// template for the current placement, even when the changed one belongs to another side.
        /// </summary>
        public static readonly DependencyProperty TopTemplateProperty = Register("TopTemplate", typeof(ControlTemplate), null, OnPlacementTemplateChanged);

        public static readonly DependencyProperty BottomTemplateProperty = Register("BottomTemplate", typeof(ControlTemplate), null, OnPlacementTemplateChanged);

        public static readonly DependencyProperty LeftTemplateProperty = Register("LeftTemplate", typeof(ControlTemplate), null, OnPlacementTemplateChanged);

        public static readonly DependencyProperty RightTemplateProperty = Register("RightTemplate", typeof(ControlTemplate), null, OnPlacementTemplateChanged);

        /// <summary>
        /// A change to either content source recomputes the selected content at once, so the new
        /// template also reaches the tab that is already selected.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty = Register("ContentTemplate", typeof(DataTemplate), null, OnSelectedContentSourceChanged);

        public static readonly DependencyProperty ContentTemplateSelectorProperty = Register("ContentTemplateSelector", typeof(DataTemplateSelector), null, OnSelectedContentSourceChanged);

        public static readonly DependencyProperty DropDownButtonStyleProperty = Register("DropDownButtonStyle", typeof(Style), null);

        public static readonly DependencyProperty DropDownDisplayMemberPathProperty = Register("DropDownDisplayMemberPath", typeof(string), null);

        public static readonly DependencyProperty DropDownDisplayModeProperty = Register("DropDownDisplayMode", typeof(TabControlDropDownDisplayMode), TabControlDropDownDisplayMode.Collapsed);

        public static readonly DependencyProperty DropDownStyleProperty = Register("DropDownStyle", typeof(Style), null);

        /// <summary>
        /// This and the three SelectedContent properties below share the callback that calls
        /// OnSelectedContentChanged, which runs only when a value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsContentPreservedProperty = Register("IsContentPreserved", typeof(bool), false, OnSelectedContentChanged);

        /// <summary>
        /// Toggling this raises exactly one of the two drop-down events: true raises DropDownOpened
        /// and false raises DropDownClosed.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = Register("IsDropDownOpen", typeof(bool), false, OnIsDropDownOpenChanged);

        public static readonly DependencyProperty ItemDropDownContentTemplateProperty = Register("ItemDropDownContentTemplate", typeof(DataTemplate), null);

        public static readonly DependencyProperty ItemDropDownContentTemplateSelectorProperty = Register("ItemDropDownContentTemplateSelector", typeof(DataTemplateSelector), null);

        public static readonly DependencyProperty OverflowModeProperty = Register("OverflowMode", typeof(TabOverflowMode), TabOverflowMode.Scroll);

        public static readonly DependencyProperty ReorderTabRowsProperty = Register("ReorderTabRows", typeof(bool), true);

        public static readonly DependencyProperty ScrollModeProperty = Register("ScrollMode", typeof(TabControlScrollMode), TabControlScrollMode.Item);

        public static readonly DependencyProperty SelectedContentProperty = Register("SelectedContent", typeof(object), null, OnSelectedContentChanged);

        public static readonly DependencyProperty SelectedContentTemplateProperty = Register("SelectedContentTemplate", typeof(DataTemplate), null, OnSelectedContentChanged);

        public static readonly DependencyProperty SelectedContentTemplateSelectorProperty = Register("SelectedContentTemplateSelector", typeof(DataTemplateSelector), null, OnSelectedContentChanged);

        public static readonly DependencyProperty SupressSelectedContentTemplateReapplyingProperty = Register("SupressSelectedContentTemplateReapplying", typeof(bool), false);

        public static readonly DependencyProperty TabOrientationProperty = Register("TabOrientation", typeof(Orientation), Orientation.Horizontal);

        /// <summary>
        /// Its callback retemplates the control and every existing tab container; containers
        /// created later receive the placement in PrepareContainerForItemOverride.
        /// </summary>
        public static readonly DependencyProperty TabStripPlacementProperty = Register("TabStripPlacement", typeof(Dock), Dock.Top, OnTabStripPlacementChanged);

        /// <summary>
        /// Raised when the drop-down with the list of tabs opens.
        /// </summary>
        public static readonly RoutedEvent DropDownOpenedEvent =
            EventManager.RegisterRoutedEvent("DropDownOpened", RoutingStrategy.Bubble, typeof(DropDownEventHandler), typeof(RadTabControlBase));

        /// <summary>
        /// Raised when the drop-down with the list of tabs closes.
        /// </summary>
        public static readonly RoutedEvent DropDownClosedEvent =
            EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble, typeof(DropDownEventHandler), typeof(RadTabControlBase));

        public RadTabControlBase()
        {
            // Default selection is on from the start, so the first Loaded, or the first items
            // added, select item 0.
            this.IsDefaultItemSelected = true;
            // Items assigned before the control is loaded may not yet be selected at that point,
            // so the selection is checked again on Loaded; a selection that already exists is
            // never replaced.
            this.Loaded += (sender, e) => this.SelectDefaultItem();
        }

        public virtual event DropDownEventHandler DropDownOpened
        {
            // The event is a routed event, so handlers are stored by the element's handler store
            // rather than in a delegate field; the event bubbles from the control to its
            // ancestors.
            add { this.AddHandler(DropDownOpenedEvent, value); }
            remove { this.RemoveHandler(DropDownOpenedEvent, value); }
        }

        public virtual event DropDownEventHandler DropDownClosed
        {
            add { this.AddHandler(DropDownClosedEvent, value); }
            remove { this.RemoveHandler(DropDownClosedEvent, value); }
        }

        public virtual TabStripAlign Align
        {
            get { return (TabStripAlign)this.GetValue(AlignProperty); }
            set { this.SetValue(AlignProperty, value); }
        }

        public virtual bool AllTabsEqualHeight
        {
            get { return (bool)this.GetValue(AllTabsEqualHeightProperty); }
            set { this.SetValue(AllTabsEqualHeightProperty, value); }
        }

        public virtual bool AllowDragOverTab
        {
            get { return (bool)this.GetValue(AllowDragOverTabProperty); }
            set { this.SetValue(AllowDragOverTabProperty, value); }
        }

        public virtual bool AllowDragReorder
        {
            get { return (bool)this.GetValue(AllowDragReorderProperty); }
            set { this.SetValue(AllowDragReorderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template of the control while its tab strip is at the top (null: the style's template).
        /// </summary>
        public virtual ControlTemplate TopTemplate
        {
            get { return (ControlTemplate)this.GetValue(TopTemplateProperty); }
            set { this.SetValue(TopTemplateProperty, value); }
        }

        public virtual ControlTemplate BottomTemplate
        {
            get { return (ControlTemplate)this.GetValue(BottomTemplateProperty); }
            set { this.SetValue(BottomTemplateProperty, value); }
        }

        public virtual ControlTemplate LeftTemplate
        {
            get { return (ControlTemplate)this.GetValue(LeftTemplateProperty); }
            set { this.SetValue(LeftTemplateProperty, value); }
        }

        public virtual ControlTemplate RightTemplate
        {
            get { return (ControlTemplate)this.GetValue(RightTemplateProperty); }
            set { this.SetValue(RightTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template of the selected data item's content.
        /// </summary>
        public virtual DataTemplate ContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
            set { this.SetValue(ContentTemplateProperty, value); }
        }

        public virtual DataTemplateSelector ContentTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(ContentTemplateSelectorProperty); }
            set { this.SetValue(ContentTemplateSelectorProperty, value); }
        }

        public virtual Style DropDownButtonStyle
        {
            get { return (Style)this.GetValue(DropDownButtonStyleProperty); }
            set { this.SetValue(DropDownButtonStyleProperty, value); }
        }

        public virtual string DropDownDisplayMemberPath
        {
            get { return (string)this.GetValue(DropDownDisplayMemberPathProperty); }
            set { this.SetValue(DropDownDisplayMemberPathProperty, value); }
        }

        public virtual TabControlDropDownDisplayMode DropDownDisplayMode
        {
            get { return (TabControlDropDownDisplayMode)this.GetValue(DropDownDisplayModeProperty); }
            set { this.SetValue(DropDownDisplayModeProperty, value); }
        }

        public virtual Style DropDownStyle
        {
            get { return (Style)this.GetValue(DropDownStyleProperty); }
            set { this.SetValue(DropDownStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether each tab's content is kept (in its own presenter) when another tab is selected.
        /// </summary>
        public virtual bool IsContentPreserved
        {
            get { return (bool)this.GetValue(IsContentPreservedProperty); }
            set { this.SetValue(IsContentPreservedProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the drop-down with the list of tabs is open; a change raises DropDownOpened or DropDownClosed.
        /// </summary>
        public virtual bool IsDropDownOpen
        {
            get { return (bool)this.GetValue(IsDropDownOpenProperty); }
            set { this.SetValue(IsDropDownOpenProperty, value); }
        }

        public virtual DataTemplate ItemDropDownContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ItemDropDownContentTemplateProperty); }
            set { this.SetValue(ItemDropDownContentTemplateProperty, value); }
        }

        public virtual DataTemplateSelector ItemDropDownContentTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(ItemDropDownContentTemplateSelectorProperty); }
            set { this.SetValue(ItemDropDownContentTemplateSelectorProperty, value); }
        }

        public virtual TabOverflowMode OverflowMode
        {
            get { return (TabOverflowMode)this.GetValue(OverflowModeProperty); }
            set { this.SetValue(OverflowModeProperty, value); }
        }

        public virtual bool ReorderTabRows
        {
            get { return (bool)this.GetValue(ReorderTabRowsProperty); }
            set { this.SetValue(ReorderTabRowsProperty, value); }
        }

        public virtual TabControlScrollMode ScrollMode
        {
            get { return (TabControlScrollMode)this.GetValue(ScrollModeProperty); }
            set { this.SetValue(ScrollModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content of the selected tab: a tab item's Content, or the selected data item itself.
        /// </summary>
        public virtual object SelectedContent
        {
            get { return this.GetValue(SelectedContentProperty); }
            set { this.SetValue(SelectedContentProperty, value); }
        }

        public virtual DataTemplate SelectedContentTemplate
        {
            get { return (DataTemplate)this.GetValue(SelectedContentTemplateProperty); }
            set { this.SetValue(SelectedContentTemplateProperty, value); }
        }

        public virtual DataTemplateSelector SelectedContentTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(SelectedContentTemplateSelectorProperty); }
            set { this.SetValue(SelectedContentTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether a selection change leaves SelectedContentTemplate(Selector) as they are.
        /// </summary>
        public virtual bool SupressSelectedContentTemplateReapplying
        {
            get { return (bool)this.GetValue(SupressSelectedContentTemplateReapplyingProperty); }
            set { this.SetValue(SupressSelectedContentTemplateReapplyingProperty, value); }
        }

        public virtual Orientation TabOrientation
        {
            get { return (Orientation)this.GetValue(TabOrientationProperty); }
            set { this.SetValue(TabOrientationProperty, value); }
        }

        public virtual Dock TabStripPlacement
        {
            get { return (Dock)this.GetValue(TabStripPlacementProperty); }
            set { this.SetValue(TabStripPlacementProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the first item is selected when nothing is (on load and when the items change).
        /// </summary>
        public bool IsDefaultItemSelected { get; set; }

        /// <summary>
        /// Gets or sets whether more than one item may be selected; a tab control selects one.
        /// </summary>
        protected bool CanSelectMultipleItems { get; set; }

        /// <summary>
        /// Maps a placement to its template; Dock.Top, and any value not listed, returns top, so
        /// for example Dock.Left returns left and Dock.Top returns top. RadTabItem uses the same
        /// mapping for its own four templates.
        /// </summary>
        internal static ControlTemplate GetPlacementTemplate(Dock placement, ControlTemplate top, ControlTemplate bottom, ControlTemplate left, ControlTemplate right)
        {
            switch (placement)
            {
                case Dock.Bottom:
                    return bottom;
                case Dock.Left:
                    return left;
                case Dock.Right:
                    return right;
                default:
                    return top;
            }
        }

        /// <summary>
        /// Sets SelectedContent (and, unless suppressed, its templates) from the selected item.
        /// </summary>
        internal void UpdateSelectedContent()
        {
            // SelectedItem is either a tab container that was added directly, or a data item whose
            // container was generated.
            object item = this.SelectedItem;
            RadTabItem tabItem = item as RadTabItem;

            // A tab shows its Content, while a data item is shown as itself; with no selection,
            // SelectedContent becomes null.
            this.SelectedContent = tabItem != null ? tabItem.Content : item;

            // When the flag is set, SelectedContent still changes but both template properties
            // keep whatever value they already had.
            if (!this.SupressSelectedContentTemplateReapplying)
            {
                // The tab's own template pair is used whole when either half is set. For example,
                // if a tab has only a ContentTemplateSelector, SelectedContentTemplate becomes
                // null and the selector becomes the tab's selector, and the control's
                // ContentTemplate is ignored.
                bool hasOwnTemplate = tabItem != null && (tabItem.ContentTemplate != null || tabItem.ContentTemplateSelector != null);
                // These are assigned with SetValue on every selection change, so a value the
                // application gave SelectedContentTemplate or its selector is replaced here unless
                // SupressSelectedContentTemplateReapplying is true.
                this.SelectedContentTemplate = hasOwnTemplate ? tabItem.ContentTemplate : this.ContentTemplate;
                this.SelectedContentTemplateSelector = hasOwnTemplate ? tabItem.ContentTemplateSelector : this.ContentTemplateSelector;
            }
        }

        /// <summary>
        /// Called when what the selected content shows changes.
        /// </summary>
        internal virtual void OnSelectedContentChanged()
        {
        }

        /// <summary>
        /// Applies the strip placement: the control's and the tab items' templates for it.
        /// </summary>
        internal virtual void OnTabStripPlacementChanged()
        {
            // The control's template is applied first, and then each tab is retemplated for the
            // same side.
            this.ApplyPlacementTemplate();

            // Only containers that are RadTabItem are updated; other IRadTabItem containers keep
            // their template.
            foreach (RadTabItem tabItem in this.GetContainers<RadTabItem>())
            {
                tabItem.UpdatePlacement(this.TabStripPlacement);
            }
        }

        /// <summary>
        /// This is the factory for generated containers. An override can return another
        /// IRadTabItem, and its Control becomes the container.
        /// </summary>
        protected virtual IRadTabItem GetContainer()
        {
            return new RadTabItem();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return this.GetContainer().Control;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Any IRadTabItem in Items is shown as its own tab, and no container is generated for
            // it.
            return item is IRadTabItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            RadTabItem tabItem = element as RadTabItem;
            if (tabItem != null)
            {
                // Each new or reused tab takes the control's theme and current placement, so
                // containers created after a placement change still match the strip's side.
                StyleManager.SetThemeFromParent(tabItem, this);
                tabItem.UpdatePlacement(this.TabStripPlacement);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The framework's arguments are rewrapped with the same removed and added items, so
            // all selection changes go through the virtual overload below.
            this.OnSelectionChanged(new RadSelectionChangedEventArgs(e.RoutedEvent, e.RemovedItems, e.AddedItems));
        }

        /// <summary>
        /// Updates the selected content and raises SelectionChanged.
        /// </summary>
        protected virtual void OnSelectionChanged(RadSelectionChangedEventArgs e)
        {
            // The content is updated before the base raises SelectionChanged, so handlers already
            // read the new SelectedContent.
            this.UpdateSelectedContent();
            base.OnSelectionChanged(e);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Default selection runs after the base has processed the change. For example, adding
            // the first item to an empty control selects it, because SelectedIndex is still -1.
            this.SelectDefaultItem();
        }

        private static DependencyProperty Register(string name, Type type, object defaultValue, PropertyChangedCallback callback = null)
        {
            // The helper registers every property with RadTabControlBase as owner and plain
            // PropertyMetadata; the callback is optional and may be null.
            return DependencyProperty.Register(name, type, typeof(RadTabControlBase), new PropertyMetadata(defaultValue, callback));
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tabControl = (RadTabControlBase)d;
            // The control is the source of the event, and the event bubbles from it.
            tabControl.RaiseEvent(new DropDownEventArgs((bool)e.NewValue ? DropDownOpenedEvent : DropDownClosedEvent, tabControl));
        }

        private static void OnSelectedContentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadTabControlBase)d).UpdateSelectedContent();
        }

        private static void OnSelectedContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadTabControlBase)d).OnSelectedContentChanged();
        }

        private static void OnPlacementTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadTabControlBase)d).ApplyPlacementTemplate();
        }

        private static void OnTabStripPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadTabControlBase)d).OnTabStripPlacementChanged();
        }

        /// <summary>
        /// Only a non-null template for the current placement is applied. If that template is null,
        /// the Template property keeps whatever template the control already has.
        /// </summary>
        private void ApplyPlacementTemplate()
        {
            ControlTemplate template = GetPlacementTemplate(this.TabStripPlacement, this.TopTemplate, this.BottomTemplate, this.LeftTemplate, this.RightTemplate);
            if (template != null)
            {
                this.Template = template;
            }
        }

        private void SelectDefaultItem()
        {
            // All three checks must hold. For example, with three items and SelectedIndex -1, item
            // 0 is selected; with no items, or with any item already selected, nothing changes.
            if (this.IsDefaultItemSelected && this.SelectedIndex < 0 && this.Items.Count > 0)
            {
                // SetCurrentValue sets the value without removing a binding or local value on
                // SelectedIndex.
                this.SetCurrentValue(SelectedIndexProperty, 0);
            }
        }
    }
}
