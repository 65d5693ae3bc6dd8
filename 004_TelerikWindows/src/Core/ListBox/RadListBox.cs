/*
 * Implements a list box that selects through ListControl's helper, moves its highlight with keys
 * and can reorder its items by dragging. Setting DragDropBehavior subscribes drag handlers and
 * marks item containers draggable. The drag carries the item itself, and a drop moves it inside
 * the bound IList. The template's scroll viewer backs the scrolling interfaces that drag-drop and
 * touch scrolling use. Each member that reads it returns zero or does nothing before a template is
 * applied. RadListBoxItem sends clicks to the parent list's helper, and the automation peers
 * expose the list and its items as List and ListItem.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Internal;
using Telerik.Windows.Controls.Primitives;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using Telerik.Windows.Input.Touch;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A list of selectable <see cref="RadListBoxItem"/>s with keyboard paging, touch scrolling and,
    /// when <see cref="DragDropBehavior"/> is set, reordering by drag and drop.
    /// </summary>
    [TemplatePart(Name = ScrollViewerPartName, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = DropVisualPlaceholderPartName, Type = typeof(ContentPresenter))]
    public class RadListBox : ListControl, IScrollingInfo, IScrollingServiceCore
    {
        /// <summary>
        /// Raised by a <see cref="RadListBoxItem"/> on itself when a click or tap selects it.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedWithClickEvent =
            EventManager.RegisterRoutedEvent("SelectionChangedWithClick", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadListBox));

        /// <summary>
        /// Only null versus non-null and whether the value is an IDropVisualProvider matter;
        /// OnDragDropBehaviorChanged rewires everything on each change.
        /// </summary>
        public static readonly DependencyProperty DragDropBehaviorProperty =
            DependencyProperty.Register("DragDropBehavior", typeof(object), typeof(RadListBox), new PropertyMetadata(null, OnDragDropBehaviorChanged));

        private const string ScrollViewerPartName = "PART_ScrollViewer";
        private const string DropVisualPlaceholderPartName = "PART_DropVisualPlaceholder";

        /// <summary>
        /// Created on first use by the DropVisualHelper property, so lists without drag-drop never
        /// allocate it.
        /// </summary>
        private DropVisualHelper dropVisualHelper;

        static RadListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadListBox), new FrameworkPropertyMetadata(typeof(RadListBox)));
        }

        public RadListBox()
        {
            // The two lambdas are evaluated lazily, so grouping state and panel availability are
            // read at call time, not at construction.
            this.PanelHelper = new PanelHelper(
                new GroupingHelper(this.Items, () => this.IsGrouping, this.GetItemsPanel),
                () => this.IsLoaded && this.GetItemsPanel() != null,
                this.GetItemsPanel,
                this,
                this);
            // Called after loading and after every layout pass, so work the helper held back while
            // its readiness check (loaded and panel present) failed can run once the panel exists.
            this.Loaded += (s, e) => this.PanelHelper.ResumeExecution();
            this.LayoutUpdated += (s, e) => this.PanelHelper.ResumeExecution();
            // Registers a touch adapter for this list with the touch manager so touch input can
            // scroll it.
            TouchManager.RegisterTouchableElement(new TouchableListBox(this));
        }

        public event EventHandler<RadRoutedEventArgs> SelectionChangedWithClick
        {
            add { this.AddHandler(SelectionChangedWithClickEvent, value); }
            remove { this.RemoveHandler(SelectionChangedWithClickEvent, value); }
        }

        /// <summary>
        /// Gets or sets the drag-drop behavior; any non-null value lets the items be dragged and
        /// dropped to reorder them, with a drop cue (an <see cref="IDropVisualProvider"/> value gives its own).
        /// </summary>
        public object DragDropBehavior
        {
            get { return this.GetValue(DragDropBehaviorProperty); }
            set { this.SetValue(DragDropBehaviorProperty, value); }
        }

        /// <summary>
        /// Gets the scroll viewer of the template.
        /// </summary>
        public ScrollViewer ScrollViewer { get; private set; }

        internal PanelHelper PanelHelper { get; private set; }

        /// <summary>
        /// All six scrolling metrics read zero until OnApplyTemplate finds a scroll viewer, so
        /// callers see an empty, unscrollable area instead of an exception.
        /// </summary>
        double IScrollingInfo.ExtentWidth { get { return this.ScrollViewer != null ? this.ScrollViewer.ExtentWidth : 0; } }

        double IScrollingInfo.ExtentHeight { get { return this.ScrollViewer != null ? this.ScrollViewer.ExtentHeight : 0; } }

        double IScrollingInfo.ViewportWidth { get { return this.ScrollViewer != null ? this.ScrollViewer.ViewportWidth : 0; } }

        double IScrollingInfo.ViewportHeight { get { return this.ScrollViewer != null ? this.ScrollViewer.ViewportHeight : 0; } }

        double IScrollingInfo.HorizontalOffset { get { return this.ScrollViewer != null ? this.ScrollViewer.HorizontalOffset : 0; } }

        double IScrollingInfo.VerticalOffset { get { return this.ScrollViewer != null ? this.ScrollViewer.VerticalOffset : 0; } }

        /// <summary>
        /// The list pages and moves by itself (<see cref="OnKeyDown"/>), so the template's scroll
        /// viewer leaves the arrow and paging keys to it.
        /// </summary>
        protected override bool HandlesScrolling
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the template's scroll viewer (by default the part <c>PART_ScrollViewer</c>).
        /// </summary>
        protected virtual ScrollViewer GetScrollViewerPart()
        {
            return this.GetTemplateChild(ScrollViewerPartName) as ScrollViewer;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Re-read on every template change; a template without the part leaves ScrollViewer
            // null, which every scrolling member tolerates.
            this.ScrollViewer = this.GetScrollViewerPart();
            var placeholder = this.GetTemplateChild(DropVisualPlaceholderPartName) as ContentPresenter;
            if (placeholder != null)
            {
                // The placeholder part is optional; without it, drop cues have nowhere to show but
                // dragging still works.
                this.DropVisualHelper.SetDropVisualPlaceholder(placeholder);
            }
        }

        Point IScrollingInfo.TransformFromDropTargetToViewPort(Point positionInDropTarget)
        {
            // Without a scroll viewer the point is returned unchanged, treating the list itself as
            // the viewport.
            return this.ScrollViewer != null ? this.TranslatePoint(positionInDropTarget, this.ScrollViewer) : positionInDropTarget;
        }

        void IScrollingServiceCore.ScrollHorizontal(double offsetX)
        {
            if (this.ScrollViewer != null)
            {
                this.ScrollViewer.ScrollToHorizontalOffset(offsetX);
            }
        }

        void IScrollingServiceCore.ScrollVertical(double offsetY)
        {
            if (this.ScrollViewer != null)
            {
                this.ScrollViewer.ScrollToVerticalOffset(offsetY);
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadListBoxItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadListBoxItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // New containers become draggable here; containers that already exist when the
            // behavior is set are handled in OnDragDropBehaviorChanged.
            if (this.DragDropBehavior != null)
            {
                DragDropManager.SetAllowDrag(element, true);
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadListBoxAutomationPeer(this);
        }

        /// <summary>
        /// Up/Down/Home/End and PageUp/PageDown move the highlight and select that item.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Runs after the base class so a key it already handled is not processed twice; an
            // empty list has no index to move to.
            if (e.Handled || this.Items.Count == 0)
            {
                return;
            }

            // With no highlight (-1), navigation starts from index 0.
            int from = Math.Max(0, this.HighlightedIndex);
            int to;
            switch (e.Key)
            {
                case Key.Up: to = from - 1; break;
                // Down with nothing highlighted lands on the first item, not the second.
                case Key.Down: to = this.HighlightedIndex < 0 ? 0 : from + 1; break;
                case Key.Home: to = 0; break;
                case Key.End: to = this.Items.Count - 1; break;
                case Key.PageUp: to = this.PanelHelper.GetPageUpIndex(from); break;
                case Key.PageDown: to = this.PanelHelper.GetPageDownIndex(from); break;
                default: return;
            }

            // Clamps every target into range, e.g. with 5 items, Down from 4 gives 5, clamped to
            // 4, and Up from -1 gives -1, clamped to 0.
            to = Math.Max(0, Math.Min(this.Items.Count - 1, to));
            this.HighlightedIndex = to;
            // Returns null when the container is not generated (for example virtualized off
            // screen); then only SelectedIndex is set, without the helper or focus.
            var container = this.ItemContainerGenerator.ContainerFromIndex(to);
            if (container != null)
            {
                this.SelectionHelper.UpdateSelectionOnUserInteraction(container, SelectionMouseState.None);
                ((UIElement)container).Focus();
            }
            else
            {
                this.SelectedIndex = to;
            }

            // Scrolls the new index into view through the panel helper in both branches.
            this.PanelHelper.MakeVisible(to);
            e.Handled = true;
        }

        private DropVisualHelper DropVisualHelper
        {
            get
            {
                if (this.dropVisualHelper == null)
                {
                    this.dropVisualHelper = new DropVisualHelper();
                }

                return this.dropVisualHelper;
            }
        }

        private static void OnDragDropBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listBox = (RadListBox)d;
            bool enabled = e.NewValue != null;
            listBox.AllowDrop = enabled;
            // Handlers are always removed first so that replacing one non-null behavior with
            // another does not subscribe them twice.
            DragDropManager.RemoveDragInitializeHandler(listBox, listBox.OnDragInitialize);
            DragDropManager.RemoveDragOverHandler(listBox, listBox.OnDragOver);
            DragDropManager.RemoveDragLeaveHandler(listBox, listBox.OnDragLeave);
            DragDropManager.RemoveDropHandler(listBox, listBox.OnDrop);
            if (!enabled)
            {
                // Disabling clears the drop cue; containers keep whatever AllowDrag they already
                // have.
                listBox.DropVisualHelper.UpdateDropVisual(null);
                return;
            }

            // A behavior that is itself an IDropVisualProvider supplies the cue; any other value
            // gets the default linear one.
            listBox.DropVisualHelper.UpdateDropVisual(e.NewValue as IDropVisualProvider ?? new LinearDropVisualProvider());
            DragDropManager.AddDragInitializeHandler(listBox, listBox.OnDragInitialize);
            DragDropManager.AddDragOverHandler(listBox, listBox.OnDragOver);
            DragDropManager.AddDragLeaveHandler(listBox, listBox.OnDragLeave);
            DragDropManager.AddDropHandler(listBox, listBox.OnDrop);
            // Only realized containers exist at this point; later ones are handled in
            // PrepareContainerForItemOverride.
            foreach (var item in listBox.Items)
            {
                var container = listBox.ItemContainerGenerator.ContainerFromItem(item);
                if (container != null)
                {
                    DragDropManager.SetAllowDrag(container, true);
                }
            }
        }

        private void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            // The drag may start on any element inside an item; it falls back to the source itself
            // when that is the item.
            var container = (e.OriginalSource as DependencyObject).ParentOfType<RadListBoxItem>() ?? e.OriginalSource as RadListBoxItem;
            // Skips drags from items of a nested list, whose parent selector is another list.
            if (container == null || container.ParentSelector != this)
            {
                return;
            }

            object item = this.ItemContainerGenerator.ItemFromContainer(container);
            var visual = new ListBoxDragVisualProvider().GetDragVisual();
            visual.Content = item;
            visual.ContentTemplate = this.ItemTemplate;
            // The payload is the data item itself, which OnDrop later finds in the source list
            // with Contains.
            e.Data = item;
            e.DragVisual = visual;
            e.AllowedEffects = DragDropEffects.Move;
        }

        private void OnDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            // Over an item the cue is placed against that item; over empty list space it is placed
            // against the list.
            var target = (FrameworkElement)(e.OriginalSource as DependencyObject).ParentOfType<RadListBoxItem>() ?? this;
            this.DropVisualHelper.VisualizeDropPlaceholder(target, this.GetItemsPanel(), DataOf(e));
        }

        private void OnDragLeave(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            this.DropVisualHelper.HideDropPlaceholder();
        }

        /// <summary>
        /// Moves a dragged item of this list before the item it is dropped on (to the end when
        /// dropped on the list itself).
        /// </summary>
        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            this.DropVisualHelper.HideDropPlaceholder();
            object item = DataOf(e);
            // Uses the bound collection when it is an IList, or Items when nothing is bound; any
            // other bound collection gives null and the drop is ignored.
            IList source = this.ItemsSource as IList ?? (this.ItemsSource == null ? this.Items : null);
            // Arrays (fixed size), read-only lists and items from elsewhere are rejected, because
            // the move removes and re-inserts within this list.
            if (item == null || source == null || source.IsFixedSize || source.IsReadOnly || !source.Contains(item))
            {
                return;
            }

            var targetContainer = (e.OriginalSource as DependencyObject).ParentOfType<RadListBoxItem>();
            int oldIndex = source.IndexOf(item);
            // A drop on empty list space targets the last index, e.g. with [A,B,C,D] dragging A
            // there gives 3, and removing and re-inserting puts A at the end.
            int newIndex = targetContainer != null ? source.IndexOf(this.ItemContainerGenerator.ItemFromContainer(targetContainer)) : source.Count - 1;
            if (targetContainer != null && newIndex > oldIndex)
            {
                // Before the target, counted once the item is out of the list.
                newIndex--;
            }

            // Dropping an item on itself, or onto an item missing from the source (index -1),
            // changes nothing.
            if (newIndex < 0 || newIndex == oldIndex)
            {
                return;
            }

            // Example: [A,B,C,D], A dropped on C gives newIndex 2, decremented to 1; removal gives
            // [B,C,D], and inserting at 1 gives [B,A,C,D].
            source.RemoveAt(oldIndex);
            source.Insert(newIndex, item);
            // The moved item becomes the selection, which also restores it if the remove and
            // insert dropped its selection.
            this.SelectedItem = item;
            e.Handled = true;
        }

        private static object DataOf(Telerik.Windows.DragDrop.DragEventArgs e)
        {
            // A wrapped payload is unwrapped by taking the data of its first format; a payload
            // with no formats gives null and the drop is ignored.
            var data = e.Data as IDataObject;
            if (data == null)
            {
                return e.Data;
            }

            var formats = data.GetFormats();
            return formats.Length > 0 ? data.GetData(formats[0]) : null;
        }
    }

    /// <summary>
    /// An item of a <see cref="RadListBox"/>: a click selects it through its list's selection helper
    /// and raises <see cref="RadListBox.SelectionChangedWithClickEvent"/> on it.
    /// </summary>
    public class RadListBoxItem : ListBoxItem
    {
        /// <summary>
        /// Points the item at its own default style instead of the one ListBoxItem would use.
        /// </summary>
        static RadListBoxItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadListBoxItem), new FrameworkPropertyMetadata(typeof(RadListBoxItem)));
        }

        /// <summary>
        /// Gets the list that holds this item.
        /// </summary>
        public ListControl ParentSelector
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as ListControl; }
        }

        internal ListSelectionHelper SelectionHelper
        {
            get
            {
                // An item outside any ListControl, such as one standing alone, has no helper.
                var parent = this.ParentSelector;
                return parent != null ? parent.SelectionHelper : null;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // With no helper the standard ListBoxItem click handling applies.
            var helper = this.SelectionHelper;
            if (helper == null)
            {
                base.OnMouseLeftButtonDown(e);
                return;
            }

            this.Focus();
            // The helper decides select, toggle or replace from the list's mode and the Ctrl key;
            // the event is raised even when the helper ignored the click.
            helper.UpdateSelectionOnUserInteraction(this, SelectionMouseState.Left);
            this.RaiseEvent(new RadRoutedEventArgs(RadListBox.SelectionChangedWithClickEvent, this));
            // Marking it handled keeps the base ListBoxItem from applying its own selection logic
            // on top.
            e.Handled = true;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FrameworkElementAutomationPeer(this);
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// UI automation peer of a <see cref="RadListBox"/>.
    /// </summary>
    public class RadListBoxAutomationPeer : SelectorAutomationPeer
    {
        public RadListBoxAutomationPeer(Telerik.Windows.Controls.RadListBox owner)
            : base(owner)
        {
        }

        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            return new RadListBoxItemAutomationPeer(item, this);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.List;
        }

        protected override string GetClassNameCore()
        {
            return "RadListBox";
        }
    }

    /// <summary>
    /// UI automation peer of an item of a <see cref="RadListBox"/>.
    /// </summary>
    public class RadListBoxItemAutomationPeer : SelectorItemAutomationPeer
    {
        public RadListBoxItemAutomationPeer(object owner, RadListBoxAutomationPeer selectorAutomationPeer)
            : base(owner, selectorAutomationPeer)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ListItem;
        }

        protected override string GetClassNameCore()
        {
            return "RadListBoxItem";
        }
    }
}
