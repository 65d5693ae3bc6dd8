/*
 * Implements a diagram shape that holds other diagram items and keeps the children, their
 * connections and the container's own bounds in step. Items arrive either directly in Items or
 * mirrored from ItemsSource. Each one is registered with the diagram, tagged with the attached
 * ParentContainer value and watched for property changes, so child bounds and z-index changes flow
 * back into UpdateContainerLayout and EnsureZIndices. Moving the container shifts every child by
 * the same delta, while a content-bounds change resizes the container around its children; the
 * isInternalUpdate, isInnerChildUpdate and isBatchOperation flags break the feedback loops between
 * the two. Collapsing hides descendants and shrinks the shape to its header, remembering what it
 * changed so that expanding reverts exactly that, and layout work waits for the Loaded event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using Point = System.Windows.Point;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents container object, which contains other child shapes.
    /// </summary>
    [ThemableAttribute]
    [ContentProperty("Items")]
    [DebuggerDisplay("ContainerShape {Name}, Items: {Items.Count}, Bounds [{ActualBounds.X} {ActualBounds.Y} {ActualBounds.Width} {ActualBounds.Height}]")]
    public class RadDiagramContainerShape : RadDiagramShapeBase, IContainerShape, IDragDropAware, ICollapsible, IThemable
    {
        /// <summary>
        /// Identifies the <see cref="Items"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty;

        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyPropertyExtensions.Register(
            "ItemsSource",
            typeof(IEnumerable),
            typeof(RadDiagramShapeBase),
            new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="IsDropEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDropEnabledProperty =  DependencyProperty.Register(
            "IsDropEnabled",
            typeof(bool),
            typeof(RadDiagramContainerShape),
            new PropertyMetadata(true, OnIsDropEnabledPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="IsCollapsible"/> property.
        /// </summary>
        public static readonly DependencyProperty IsCollapsibleProperty =  DependencyProperty.Register(
            "IsCollapsible",
            typeof(bool),
            typeof(RadDiagramContainerShape),
            new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsCollapsed"/> property.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty = DependencyPropertyExtensions.Register(
            "IsCollapsed",
            typeof(bool),
            typeof(RadDiagramContainerShape),
            new PropertyMetadata(false, OnIsCollapsedChanged, OnIsCollapsedCoerced));

        /// <summary>
        /// Identifies the <see cref="CollapsedContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedContentProperty = DependencyProperty.Register(
            "CollapsedContent",
            typeof(object),
            typeof(RadDiagramContainerShape),
            null);

        /// <summary>
        /// Identifies the <see cref="CollapsedContentTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedContentTemplateProperty = DependencyProperty.Register(
            "CollapsedContentTemplate",
            typeof(DataTemplate),
            typeof(RadDiagramContainerShape),
            null);

        /// <summary>
        /// Identifies the <see cref="IsCollapsedChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent IsCollapsedChangedEvent = EventManager.RegisterRoutedEvent(
            "IsCollapsedChanged",
            RoutingStrategy.Bubble,
            typeof(RadRoutedEventHandler),
            typeof(RadDiagramContainerShape));

        /// <summary>
        /// Items is read-only to callers; only this key can replace the collection, and the
        /// constructor uses it once to install a fresh DiagramItemCollection per instance.
        /// </summary>
        private static readonly DependencyPropertyKey ItemsPropertyKey = DependencyPropertyExtensions.RegisterReadOnly(
            "Items",
            typeof(DiagramItemCollection),
            typeof(RadDiagramContainerShape),
            null);

        /// <summary>
        /// Attached value stamped on each child's diagram container by InitializeItems. The Reset
        /// branch of OnItemsCollectionChanged uses it to find which diagram items belong to this
        /// container, and the Remove branch uses it to avoid clearing a parent that has since
        /// changed.
        /// </summary>
        private static readonly DependencyProperty ParentContainerProperty = DependencyProperty.RegisterAttached(
            "ParentContainer",
            typeof(RadDiagramContainerShape),
            typeof(RadDiagramContainerShape),
            new PropertyMetadata(null, OnParentContainerChanged));

        /// <summary>
        /// Descendants that this container switched to collapsed. Expanding re-expands only these,
        /// so items that were already collapsed on their own stay collapsed.
        /// </summary>
        private readonly List<IDiagramItem> collapsedItems = new List<IDiagramItem>();
        /// <summary>
        /// Descendants that were visible when the container collapsed. Expanding sets every one of
        /// them back to Visible.
        /// </summary>
        private readonly List<IDiagramItem> visibilityCollapsedItems = new List<IDiagramItem>();
        /// <summary>
        /// Area occupied by the children, before margins and header are added. Rect.Empty until the
        /// first layout pass, and the ContentBounds setter never stores Rect.Empty.
        /// </summary>
        private Rect contentBounds = Rect.Empty;
        /// <summary>
        /// Position delta accumulated by OnPositionChanged and applied to children by
        /// UpdatePosition, which then resets it to zero.
        /// </summary>
        private Point positionChange = new Point();
        private Rect minBounds = Rect.Empty;
        private FrameworkElement headerPresenter;
        private RadToggleButton toggleCollapseButton;
        /// <summary>
        /// True while AddItems or RemoveItems loops, so UpdateContainerLayout skips per-item
        /// relayouts and the batch relayouts once at the end.
        /// </summary>
        private bool isBatchOperation;
        /// <summary>
        /// True while the container changes its own bounds or position to fit its children, or
        /// during Deserialize. It stops those changes from moving the children or recomputing
        /// content bounds in a loop.
        /// </summary>
        private bool isInternalUpdate;
        /// <summary>
        /// True while UpdatePosition moves the children, so their Bounds notifications do not
        /// trigger a container relayout halfway through the move.
        /// </summary>
        private bool isInnerChildUpdate;
        /// <summary>
        /// Set when the collapsed state changes; the next Bounds change of the container refreshes
        /// all attached connections and then clears it.
        /// </summary>
        private bool isConnectionsDurty;
        /// <summary>
        /// Re-entrance guard for EnsureZIndices: shifting a child's ZIndex raises
        /// ChildPropertyChanged, which calls EnsureZIndices again.
        /// </summary>
        private bool zIndexManipulationInProgress;
        /// <summary>
        /// Becomes true in OnLoaded; until then UpdateContentBounds, UpdateContainerLayout,
        /// OnPositionChanged and OnChildBoundsChanged do no layout work.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Marks changes to Items made while syncing from ItemsSource, so OnItemsCollectionChanged
        /// does not treat them as forbidden direct edits.
        /// </summary>
        private bool isInnerChange;
        private IUndoRedoService undoRedoService;
        private IDataTransferService dataTransferService;

        static RadDiagramContainerShape()
        {
            // The public ItemsProperty must come from the read-only key so that both refer to the
            // same registered property.
            ItemsProperty = ItemsPropertyKey.DependencyProperty;
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadDiagramContainerShape), new FrameworkPropertyMetadata(typeof(RadDiagramContainerShape)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramContainerShape"/> class.
        /// </summary>
        public RadDiagramContainerShape()
        {
            // Each instance gets its own collection here, because the key's metadata has no
            // default value.
            this.SetValue(RadDiagramContainerShape.ItemsPropertyKey, new DiagramItemCollection());
            // Hooked before any item can be added, so every later change reaches
            // OnItemsCollectionChanged.
            this.Items.CollectionChanged += this.OnItemsCollectionChanged;
            this.IsRotationEnabled = false;

            // Drop must be allowed for the DragDropManager handlers below to receive drag and drop
            // events on this element.
            this.AllowDrop = true;
            DragDropManager.AddDragLeaveHandler(this, this.OnDragLeaveManager);
            DragDropManager.AddDragEnterHandler(this, this.OnDragEnterManager);
            DragDropManager.AddDropHandler(this, this.OnDropManager);

            // Layout is deferred until Loaded; see OnLoaded.
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Occurs when the <see cref="IsCollapsed"/> property value changes.
        /// </summary>
        public event RoutedEventHandler IsCollapsedChanged
        {
            // Stored through the routed event system so the event can bubble from this shape to
            // its ancestors.
            add
            {
                this.AddHandler(RadDiagramContainerShape.IsCollapsedChangedEvent, value);
            }

            remove
            {
                this.RemoveHandler(RadDiagramContainerShape.IsCollapsedChangedEvent, value);
            }
        }

        /// <summary>
        /// Gets or sets container minimum size
        /// </summary>
        public Rect MinBounds
        {
            get
            {
                // Not a dependency property; GetMinBounds and the ContentBounds setter overwrite
                // it after each layout or position update.
                return minBounds;
            }
            set
            {
                minBounds = value;
            }
        }

        /// <summary>
        /// <para>Gets or sets whether the container is collapsed/uncollapsed.</para>
        /// <para>When collapsing, items will not be removed from the Items collection.</para>
        /// </summary>
        public bool IsCollapsed
        {
            // Reads return the coerced value: OnIsCollapsedCoerced turns true into false unless
            // the shape is collapsible or its parent container is collapsed.
            get { return (bool)this.GetValue(RadDiagramContainerShape.IsCollapsedProperty); }
            set { this.SetValue(RadDiagramContainerShape.IsCollapsedProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the container is collapsible or not.
        /// </summary>
        public bool IsCollapsible
        {
            get { return (bool)this.GetValue(RadDiagramContainerShape.IsCollapsibleProperty); }
            set { this.SetValue(RadDiagramContainerShape.IsCollapsibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Items collection of the container.
        /// </summary>
        public DiagramItemCollection Items
        {
            // The collection is replaced only through ItemsPropertyKey, so handlers attached to it
            // in the constructor stay valid.
            get { return (DiagramItemCollection)this.GetValue(RadDiagramContainerShape.ItemsProperty); }
            private set { this.SetValue(RadDiagramContainerShape.ItemsPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the collection that is used to generate the content of the DiagramContainerShape.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                // While this is non-null, direct edits to Items throw once the shape belongs to a
                // diagram; Items is refilled from this source by OnItemsSourcePropertyChanged and
                // OnItemsSourceCollectionChanged.
                return (IEnumerable)this.GetValue(ItemsSourceProperty);
            }

            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsDropEnabled is enabled on RadDiagramContainerShape.
        /// </summary>
        public bool IsDropEnabled
        {
            get
            {
                return (bool)this.GetValue(IsDropEnabledProperty);
            }

            set
            {
                this.SetValue(IsDropEnabledProperty, value);
            }
        }

        bool IDragDropAware.IsDropPossible
        {
            get
            {
                // Forwards to the protected virtual property so overrides also apply to callers
                // that see only the interface.
                return this.IsDropPossible;
            }
        }

        /// <summary>
        /// Gets IDiagramItem children of the diagram container.
        /// </summary>
        public IEnumerable<IDiagramItem> Children
        {
            get
            {
                // Without a diagram there is no item-to-container mapping, so only entries that
                // are diagram items themselves are returned.
                if (this.Diagram == null)
                {
                    return this.Items.OfType<IDiagramItem>();
                }
                else
                {
                    // Entries may be data items; the diagram maps each to its visual container,
                    // and entries without one are filtered out by OfType.
                    return (from i in this.Items
                            select this.Diagram.GetContainerFromItem(i)).OfType<IDiagramItem>();
                }
            }
        }

        /// <summary>
        /// Gets content bounds for the container.
        /// </summary>
        public Rect ContentBounds
        {
            get
            {
                return this.contentBounds;
            }

            set
            {
                // Unchanged values and Rect.Empty are ignored, so an empty children rectangle
                // never resizes the container.
                if (this.contentBounds != value && value != Rect.Empty)
                {
                    this.contentBounds = value;

                    // Marks the following position and size changes as internal so
                    // OnPositionChanged does not move children and OnPropertyChanged does not
                    // recompute content bounds.
                    this.isInternalUpdate = true;

                    // The container box is the content area grown by the margin on every side plus
                    // the header height on top; see InflateBounds.
                    Rect bounds = this.InflateBounds(this.contentBounds);
                    this.Position = bounds.TopLeft;
                    this.Width = Math.Max(this.MinWidth, bounds.Width);
                    // A collapsed container keeps its header-only height and changes only width
                    // and position.
                    if (!this.IsCollapsed)
                    {
                        this.Height = Math.Max(this.MinHeight, bounds.Height);
                    }

                    this.isInternalUpdate = false;

                    // Recomputed after the flag is cleared, from the children's current bounds.
                    this.MinBounds = this.GetMinBounds();
                }
            }
        }

        public DataTemplate CollapsedContentTemplate
        {
            get { return (DataTemplate)this.GetValue(CollapsedContentTemplateProperty); }
            set { this.SetValue(CollapsedContentTemplateProperty, value); }
        }

        public object CollapsedContent
        {
            get { return this.GetValue(CollapsedContentProperty); }
            set { this.SetValue(CollapsedContentProperty, value); }
        }

        protected virtual bool IsDropPossible
        {
            get
            {
                // Drop is refused when disabled or collapsed. With an ItemsSource it is allowed
                // only when the diagram maps this shape to an IContainerItem data item, since
                // AddItemInternal can then add through that item.
                return this.IsDropEnabled && !this.IsCollapsed && (this.ItemsSource == null || this.Diagram.GetItemFromContainer(this) is IContainerItem);
            }
        }

        /// <summary>
        /// Saved by UpdateCollapsedState when collapsing and restored on expand; also written by
        /// Serialize and read back by Deserialize.
        /// </summary>
        private double RestoredMinHeight { get; set; }

        private double RestoredHeight { get; set; }

        private bool RestoredIsResizingEnabled { get; set; }

        /// <summary>
        /// Vertical space taken by the NormalContent template part including its margins, added
        /// above the content area by InflateBounds. It is zero before a template is applied or when
        /// the part is missing.
        /// </summary>
        private double HeaderHeight
        {
            get
            {
                if (this.headerPresenter == null)
                {
                    return 0;
                }

                return this.headerPresenter.ActualHeight + this.headerPresenter.Margin.Top + this.headerPresenter.Margin.Bottom;
            }
        }

        /// <summary>
        /// Returns the container that InitializeItems attached to this element, or null when none
        /// is set.
        /// </summary>
        public static RadDiagramContainerShape GetParentContainer(DependencyObject obj)
        {
            return (RadDiagramContainerShape)obj.GetValue(ParentContainerProperty);
        }

        /// <summary>
        /// Adjusts the size of the container, so that all child items are visible.
        /// </summary>
        public void FitToChildren()
        {
            // Sets ContentBounds to the union of the children's bounds, so the container is
            // repositioned and resized around them, keeping its collapsed height if collapsed.
            this.ContentBounds = ContainerService.GetChildrenBounds(this);
        }

        public override void Deserialize(SerializationInfo info)
        {
            // Raised for the whole restore so position and bounds changes made by the base class
            // do not move children or refit the container.
            this.isInternalUpdate = true;
            base.Deserialize(info);

            // IsCollapsible is restored before IsCollapsed because coercion drops IsCollapsed to
            // false unless the shape is collapsible.
            if (info["IsCollapsible"] != null)
            {
                // Values are parsed with the invariant culture, matching the strings Serialize
                // writes.
                this.IsCollapsible = Convert.ToBoolean(info["IsCollapsible"], System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // A missing key resets the property rather than keeping whatever value the shape
                // had before.
                this.ClearIfNoBindingAndSet(IsCollapsibleProperty);
            }

            if (info["IsCollapsed"] != null)
            {
                this.IsCollapsed = Convert.ToBoolean(info["IsCollapsed"], System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                this.ClearIfNoBindingAndSet(IsCollapsedProperty);
            }

            // The restored values below are left untouched when their keys are absent.
            if (info["RestoredHeight"] != null)
            {
                this.RestoredHeight = Convert.ToDouble(info["RestoredHeight"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (info["RestoredIsResizingEnabled"] != null)
            {
                this.RestoredIsResizingEnabled = Convert.ToBoolean(info["RestoredIsResizingEnabled"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (info["RestoredMinHeight"] != null)
            {
                this.RestoredMinHeight = Convert.ToDouble(info["RestoredMinHeight"], System.Globalization.CultureInfo.InvariantCulture);
            }

            this.isInternalUpdate = false;
        }

        public override SerializationInfo Serialize()
        {
            SerializationInfo diagramItemInfo = base.Serialize();
            // Collapse flags are written only when set locally, so defaults and style values are
            // not saved as explicit values.
            if (this.IsLocalValueSet(IsCollapsibleProperty))
            {
                diagramItemInfo["IsCollapsible"] = this.IsCollapsible;
            }

            if (this.IsLocalValueSet(RadDiagramContainerShape.IsCollapsedProperty))
            {
                diagramItemInfo["IsCollapsed"] = this.IsCollapsed;
            }

            // The restored sizes are always written, as invariant-culture strings so Deserialize
            // can parse them in any locale.
            diagramItemInfo["RestoredHeight"] = this.RestoredHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
            diagramItemInfo["RestoredMinHeight"] = this.RestoredMinHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
            diagramItemInfo["RestoredIsResizingEnabled"] = this.RestoredIsResizingEnabled;

            return diagramItemInfo;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are detached from the previous template parts first so a re-applied
            // template does not leave them subscribed twice.
            if (this.headerPresenter != null)
            {
                this.headerPresenter.SizeChanged -= this.HeaderPresenterSizeChanged;
            }

            if (this.toggleCollapseButton != null)
            {
                this.toggleCollapseButton.Click -= this.ToggleCollapseButtonClicked;
            }

            // Both parts are optional; a template without them leaves HeaderHeight at zero and no
            // toggle button.
            this.headerPresenter = this.GetTemplateChild("NormalContent") as FrameworkElement;
            this.toggleCollapseButton = this.GetTemplateChild("ToggleCollapseButton") as RadToggleButton;

            if (this.headerPresenter != null)
            {
                this.headerPresenter.SizeChanged += this.HeaderPresenterSizeChanged;
            }

            if (this.toggleCollapseButton != null)
            {
                this.toggleCollapseButton.Click += this.ToggleCollapseButtonClicked;
            }
        }

        void IContainerShape.OnContainerItemsDeserialized()
        {
            this.OnContainerItemsDeserialized();
        }

        void IThemable.ResetTheme()
        {
            // Restores the default style key so the theme's default style for this type applies
            // again.
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramContainerShape));
        }

        void IDragDropAware.OnDrop(DragItemsEventArgs args)
        {
            this.OnDrop(args);
        }

        void IDragDropAware.OnDragLeave(DragItemsEventArgs args)
        {
            this.OnDragLeave(args);
        }

        void IDragDropAware.OnDragEnter(DragItemsEventArgs args)
        {
            this.OnDragEnter(args);
        }

        void IContainerShape.AddItem(object item, Point? position)
        {
            this.AddItem(item, position);
        }

        void IContainerShape.AddItems(IEnumerable<object> items)
        {
            this.AddItems(items);
        }

        void IContainerShape.RemoveItems(IEnumerable<object> items)
        {
            this.RemoveItems(items);
        }

        void IContainerShape.RemoveItem(object item)
        {
            this.RemoveItem(item);
        }

        protected virtual void OnDrop(DragItemsEventArgs args)
        {
            // Switches the visual state only when IsDropPossible allows a drop; OnDropManager
            // calls this with null arguments, so overrides must accept null.
            if (this.IsDropPossible)
            {
                VisualStateManager.GoToState(this, "DropComplete", false);
            }
        }

        protected virtual void OnDragEnter(DragItemsEventArgs args)
        {
            if (this.IsDropPossible)
            {
                VisualStateManager.GoToState(this, "DragOver", false);
            }
        }

        protected virtual void OnDragLeave(DragItemsEventArgs args)
        {
            // Unlike enter and drop, the normal state is restored unconditionally.
            VisualStateManager.GoToState(this, "DropNormal", false);
        }

        /// <summary>
        /// Hook called by the IsDropEnabled property callback with the old and new values; it does
        /// nothing here, so overrides can react.
        /// </summary>
        protected virtual void OnIsDropEnabledPropertyChanged(bool oldValue, bool newValue)
        {
        }

        protected virtual void OnContainerItemsDeserialized()
        {
            // When the diagram maps this shape to an IContainerItem, the data item's Items become
            // the ItemsSource, replacing any current Items contents through
            // OnItemsSourcePropertyChanged.
            IContainerItem item = null;
            if (this.Diagram != null)
            {
                item = this.Diagram.GetItemFromContainer(this) as IContainerItem;
            }

            if (item != null)
            {
                this.ItemsSource = item.Items;
            }
        }

        protected override void Initialize(IGraphServiceLocator serviceLocator, IGraphInternal graph)
        {
            base.Initialize(serviceLocator, graph);
            // Items added before the shape joined a diagram were skipped by
            // OnItemsCollectionChanged, so they are registered now.
            this.InitializeItems(this.Items);
            // The data transfer and undo/redo services are kept for drops and undoable adds;
            // before this runs, undoable paths have no service to use.
            this.dataTransferService = serviceLocator.DataTransferService;
            this.undoRedoService = serviceLocator.UndoRedoService;
        }

        protected override void OnZIndexChanged(int newValue)
        {
            base.OnZIndexChanged(newValue);
            // Moving the container in z-order moves its children and their connections so they
            // stay above it.
            this.EnsureZIndices();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Bounds")
            {
                // Outside internal updates, a user resize or move refits the content area to
                // include the children.
                if (!this.isInternalUpdate)
                {
                    this.UpdateContentBounds();
                }

                if (this.isConnectionsDurty)
                {
                    // Runs after the bounds change that follows a collapse or expand, so
                    // connections are redrawn against the new geometry.
                    this.UpdateChildrenConnections();
                    this.isConnectionsDurty = false;
                }
            }
        }

        protected override void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            if (this.isLoaded && !this.isInternalUpdate)
            {
                // During a resize the position changes as an edge is dragged, and the children
                // must stay where they are.
                if (this.ServiceLocator == null || this.ServiceLocator.ResizingService == null || !this.ServiceLocator.ResizingService.IsResizing)
                {
                    // Deltas accumulate; for example a move from (10,10) to (30,15) adds (20,5),
                    // and UpdatePosition shifts each child by (20,5).
                    this.positionChange = this.positionChange.Add(newPosition.Substract(oldPosition));
                    this.UpdatePosition();
                }
            }

            base.OnPositionChanged(oldPosition, newPosition);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramContainerShape));
        }

        protected virtual void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes made before the shape joins a diagram are picked up later by Initialize.
            if (this.Diagram == null)
            {
                return;
            }

            // Direct edits are rejected while ItemsSource is set; ItemsSource syncing sets
            // isInnerChange to pass this check.
            if (this.ItemsSource != null && !this.isInnerChange)
            {
                throw new InvalidOperationException("The Items collection cannot be used together with the ItemsSource. Please set the ItemsSource to null first.");
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Adds the items to the diagram if needed, attaches this container as their
                    // parent and realigns z-indices.
                    this.InitializeItems(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    IEnumerable<object> old = e.OldItems.OfType<object>();
                    foreach (IDiagramItem diagramItem in old.Select(i => this.Diagram.GetContainerFromItem(i)).OfType<IDiagramItem>())
                    {
                        diagramItem.PropertyChanged -= this.ChildPropertyChanged;
                        var obj = diagramItem as DependencyObject;
                        var parentContainer = RadDiagramContainerShape.GetParentContainer(obj);
                        // The parent is cleared only if it is still this container, so an item
                        // already moved to another container keeps its new parent.
                        if (parentContainer == this)
                        {
                            RadDiagramContainerShape.SetParentContainer(obj, null);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset events carry no old items, so members are found by the attached parent
                    // value.
                    IEnumerable<DependencyObject> all = this.Diagram.DiagramItems().OfType<DependencyObject>();
                    DependencyObject[] objects = all.Where(i => RadDiagramContainerShape.GetParentContainer(i) == this).ToArray();

                    foreach (DependencyObject obj in objects)
                    {
                        var connection = obj as IConnection;
                        if (connection != null)
                        {
                            // Members of a cleared container are removed from the diagram as well,
                            // not just detached from it.
                            this.Diagram.RemoveConnection(connection, false);
                        }
                        else
                        {
                            this.Diagram.RemoveShape((IShape)obj, false);
                        }
                    }

                    break;
            }

            // Every action ends with a relayout, which UpdateContainerLayout skips before load,
            // during batches or during undo/redo.
            this.UpdateContainerLayout();
        }

        protected virtual void OnChildBoundsChanged(IDiagramItem diagramItem)
        {
            // Refits only when no drag, resize, rotation, manipulation-point edit or undo/redo is
            // in progress, so the container does not grow while a child is still being
            // manipulated.
            if (this.isLoaded && this.ServiceLocator != null && !this.ServiceLocator.DraggingService.IsDragging
                && !this.ServiceLocator.ResizingService.IsResizing && !this.ServiceLocator.RotationService.IsRotating
                && !this.ServiceLocator.ManipulationPointService.IsManipulating && !this.ServiceLocator.UndoRedoService.IsActive)
            {
                this.UpdateContainerLayout();
            }
        }

        /// <summary>
        /// Adds an item to Items.
        /// </summary>        
        protected void AddItem(object item, Point? position = null)
        {
            // Adds without creating an undoable command.
            this.AddItem(item, false, position);
        }

        /// <summary>
        /// Adds items to Items.
        /// </summary>
        /// <param name="items">The items to add.</param>
        /// <param name="updateLayout">Indicates whether the layout of the container will be refreshed.</param>
        protected void AddItems(IEnumerable<object> items, bool updateLayout = true)
        {
            // Suppresses the per-item relayout in UpdateContainerLayout; the layout is refreshed
            // once after the loop when updateLayout is true.
            this.isBatchOperation = true;

            foreach (object item in items)
            {
                this.AddItem(item);
            }

            this.isBatchOperation = false;
            if (updateLayout)
            {
                this.UpdateContainerLayout();
            }
        }

        /// <summary>
        /// Removes an item from the Items.
        /// </summary>
        protected void RemoveItem(object item)
        {
            // Removes without an undo entry and leaves the item in the diagram.
            this.RemoveItemInternal(item, false);
        }

        /// <summary>
        /// Removes items from the Items.
        /// </summary>
        /// <param name="items">The items to remove.</param>
        /// <param name="updateLayout">Indicates whether the layout of the container will be refreshed.</param>
        protected void RemoveItems(IEnumerable<object> items, bool updateLayout = true)
        {
            // Same batching as AddItems: one relayout after all removals when updateLayout is
            // true.
            this.isBatchOperation = true;
            foreach (object item in items)
            {
                this.RemoveItem(item);
            }

            this.isBatchOperation = false;
            if (updateLayout)
            {
                this.UpdateContainerLayout();
            }
        }

        private static object OnIsCollapsedCoerced(DependencyObject d, object baseValue)
        {
            var shape = d as RadDiagramContainerShape;
            // The requested value is kept if the shape is collapsible or its parent container is
            // collapsed. For example, with IsCollapsible false and an expanded parent, setting
            // IsCollapsed to true yields false; once the parent collapses, the same request is
            // allowed.
            if (shape != null && (shape.IsCollapsible || (shape.ParentContainer != null && ((ICollapsible)shape.ParentContainer).IsCollapsed)))
            {
                return baseValue;
            }

            return false;
        }

        private static void OnIsCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shape = d as RadDiagramContainerShape;
            if (shape != null)
            {
                // Passes true so resizing, heights and connection state are saved or restored as
                // part of a real state change.
                shape.UpdateCollapsedState(true);
                shape.OnPropertyChanged("IsCollapsed");
                // Raised after the state is applied, so handlers see the updated size and
                // children.
                shape.RaiseEvent(new RadRoutedEventArgs(IsCollapsedChangedEvent));
            }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = d as RadDiagramContainerShape;
            if (container == null)
            {
                return;
            }

            var oldValue = e.OldValue as INotifyCollectionChanged;
            if (oldValue != null)
            {
                // Stops tracking the previous source so its later changes no longer reach Items.
                oldValue.CollectionChanged -= container.OnItemsSourceCollectionChanged;
            }

            if (e.OldValue != null)
            {
                // The old source's items are cleared under isInnerChange, so the clear does not
                // trip the ItemsSource check in OnItemsCollectionChanged.
                container.isInnerChange = true;
                container.Items.Clear();
                container.isInnerChange = false;
            }

            var newValue = e.NewValue as INotifyCollectionChanged;
            if (newValue != null)
            {
                // After the clear above, Items can be non-empty only when there was no previous
                // source and items were added directly; mixing both is rejected.
                if (container.Items.Any())
                {
                    throw new InvalidOperationException("The ItemsSource cannot be used while the Items collection is used. Please clear the Items collection first.");
                }

                // Only observable sources are tracked; any other enumerable is copied once below
                // and not followed afterwards.
                newValue.CollectionChanged += container.OnItemsSourceCollectionChanged;
            }

            container.isInnerChange = true;
            // Setting ItemsSource to null leaves Items empty.
            if (container.ItemsSource != null)
            {
                container.Items.AddRange(container.ItemsSource.OfType<object>());
            }

            container.isInnerChange = false;
        }

        private static void OnIsDropEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as RadDiagramContainerShape;
            if (c != null)
            {
                c.OnIsDropEnabledPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        private static void SetParentContainer(DependencyObject obj, RadDiagramContainerShape value)
        {
            obj.SetValue(RadDiagramContainerShape.ParentContainerProperty, value);
        }

        private static void OnParentContainerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void AddItem(object item, bool isUndoable, Point? position = null)
        {
            if (isUndoable)
            {
                // Undoing an undoable add removes the item from the container and from the diagram
                // or its graph source.
                UndoableDelegateCommand undoable = new UndoableDelegateCommand("Container Add", x => this.AddItemInternal(item, position), x => this.RemoveItemInternal(item, true));
                // Needs the undo/redo service captured in Initialize.
                this.undoRedoService.ExecuteCommand(undoable);
                return;
            }

            this.AddItemInternal(item, position);
        }

        private void AddItemInternal(object item, Point? position = null)
        {
            // A null item is ignored.
            if (item == null)
            {
                return;
            }

            IContainerItem container = null;
            DependencyObject diagramItem = item as DependencyObject;
            if (this.Diagram != null)
            {
                // When this shape represents an IContainerItem data item, additions go through
                // that data item instead of Items.
                container = this.Diagram.GetItemFromContainer(this) as IContainerItem;
                if (diagramItem == null)
                {
                    diagramItem = this.Diagram.GetContainerFromItem(item) as DependencyObject;
                }
            }

            if (container != null)
            {
                container.AddItem(item);
            }
            else
            {
                // With an ItemsSource but no IContainerItem data item, the item is not added to
                // Items at all.
                if (this.ItemsSource == null)
                {
                    var shape = item as IShape;
                    if (shape != null && position.HasValue)
                    {
                        // A shape item gets its position before it enters Items, so registration
                        // and layout see the drop location.
                        shape.Position = position.Value;
                    }

                    this.Items.Add(item);
                }
            }

            if (this.Diagram != null)
            {
                var s = this.Diagram.GetContainerFromItem(item) as IShape;
                if (s != null)
                {
                    var childShapes = this.Children.OfType<IShape>();
                    // Connections linking the new shape with existing children are added to the
                    // container too, so links between members stay inside it.
                    var outgoingConnections = this.Diagram.GetOutgoingConnectionsForShape(s).Where(c => childShapes.Contains(c.Target));
                    var incomingConnections = this.Diagram.GetIncomingConnectionsForShape(s).Where(c => childShapes.Contains(c.Source));
                    IEnumerable<IConnection> connections = outgoingConnections.Union(incomingConnections);

                    this.AddItems(connections.Select(l => this.Diagram.GetItemFromContainer(l)));

                    if (position.HasValue)
                    {
                        // Also applied to the diagram container, which is needed when the item is
                        // a data object rather than a shape.
                        s.Position = position.Value;
                    }
                }
            }
        }

        private void RemoveItemInternal(object item, bool removeFromDiagram)
        {
            IContainerItem container = null;
            if (this.Diagram != null)
            {
                container = this.Diagram.GetItemFromContainer(this) as IContainerItem;
            }

            // Removal mirrors AddItemInternal: through the IContainerItem data item if present,
            // otherwise from Items only when there is no ItemsSource.
            if (container != null)
            {
                container.RemoveItem(item);
            }
            else
            {
                if (this.ItemsSource == null)
                {
                    this.Items.Remove(item);
                }
            }

            if (this.Diagram != null)
            {
                var s = this.Diagram.GetContainerFromItem(item) as IShape;
                if (s != null)
                {
                    // Connections of the removed shape that belonged to this container are removed
                    // from it too, without an intermediate relayout.
                    IEnumerable<IConnection> connections = this.Diagram.GetConnectionsForShape(s).Where(c => this.Children.Contains(c));
                    this.RemoveItems(connections.Select(l => this.Diagram.GetItemFromContainer(l)), false);
                }

                // Only the undo of an undoable add passes true; the item then leaves the diagram
                // through the graph source's RemoveNode if it is observable, or through the
                // diagram's Items when there is no graph source.
                if (removeFromDiagram)
                {
                    if (this.Diagram.GraphSource != null)
                    {
                        var graphSource = this.Diagram.GraphSource as IObservableGraphSource;
                        if (graphSource != null)
                        {
                            graphSource.RemoveNode(item);
                        }
                    }
                    else
                    {
                        this.Diagram.Items.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Performs updating the ContentBounds.
        /// </summary>
        private void UpdateContentBounds()
        {
            if (this.isLoaded)
            {
                // Combines the children's bounds with the container's own content area (its bounds
                // deflated by margin and header), so the content area grows to fit children but
                // never shrinks below the current container.
                this.ContentBounds = Utils.Union(ContainerService.GetChildrenBounds(this), this.InflateBounds(this.Bounds, false));
            }
        }

        private void UpdatePosition()
        {
            if (!this.isInternalUpdate)
            {
                // Children move as a side effect here; the flag keeps their Bounds notifications
                // from triggering a relayout of this container.
                this.isInnerChildUpdate = true;
                foreach (var shape in this.Children.OfType<IShape>().ToArray())
                {
                    // ToArray takes a snapshot, so position changes cannot disturb the
                    // enumeration.
                    shape.Position = shape.Position.Add(this.positionChange);
                }

                // Connections are left alone during an automatic layout.
                if (this.ServiceLocator != null && this.ServiceLocator.LayoutService != null && !this.ServiceLocator.LayoutService.IsLayouting)
                {
                    foreach (var connection in this.Children.OfType<IConnection>())
                    {
                        // Polyline and spline connections have stored points that must be shifted
                        // explicitly; other types are only updated.
                        if (connection.ConnectionType == ConnectionType.Polyline || connection.ConnectionType == ConnectionType.Spline)
                        {
                            connection.StartPoint = connection.StartPoint.Add(this.positionChange);
                            connection.EndPoint = connection.EndPoint.Add(this.positionChange);

                            for (int i = 0; i < connection.ConnectionPoints.Count; i++)
                            {
                                connection.ConnectionPoints[i] = connection.ConnectionPoints[i].Add(this.positionChange);
                            }
                        }

                        connection.Update(false);
                    }
                }

                this.isInnerChildUpdate = false;

                // The delta has been applied, so it is reset to avoid moving children twice.
                this.positionChange = new Point();
            }

            // Runs on every call, even during an internal update.
            this.MinBounds = this.GetMinBounds();
        }

        private void ToggleCollapseButtonClicked(object sender, RoutedEventArgs e)
        {
            // Both delegates flip the flag, so execute toggles and undo toggles back. Requires the
            // shape to be in a diagram.
            UndoableDelegateCommand undoable = new UndoableDelegateCommand("Toggle container collapsed.", x => this.IsCollapsed = !this.IsCollapsed, x => this.IsCollapsed = !this.IsCollapsed);
            this.Diagram.ServiceLocator.GetService<IUndoRedoService>().ExecuteCommand(undoable);
        }

        private void OnDragEnterManager(object sender, DragEventArgs e)
        {
            // The DragDropManager arguments are not passed on; the virtual hooks receive empty
            // arguments.
            DragItemsEventArgs args = new DragItemsEventArgs();
            this.OnDragEnter(args);
        }

        private void OnDragLeaveManager(object sender, DragEventArgs e)
        {
            var dragItemsEventArgs = new DragItemsEventArgs();
            this.OnDragLeave(dragItemsEventArgs);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;

            // Applies a collapsed state that was set before loading, for example by Deserialize,
            // without treating it as a user change.
            this.UpdateCollapsedState(false);
            this.UpdateContainerLayout();
        }

        private void UpdateCollapsedState(bool isChanging)
        {
            if (this.IsCollapsed)
            {
                // Walks all descendants returned by GetItemsRecursively, so nested containers and
                // their children are collapsed too.
                foreach (IDiagramItem item in this.GetItemsRecursively())
                {
                    // Only items switched here are recorded, so expanding leaves items that were
                    // already collapsed collapsed.
                    if (!((ICollapsible)item).IsCollapsed)
                    {
                        ((ICollapsible)item).IsCollapsed = true;
                        this.collapsedItems.Add(item);
                    }

                    // Hidden items must not stay selected.
                    item.IsSelected = false;

                    if (item.Visibility == System.Windows.Visibility.Visible)
                    {
                        // Every visible item is recorded for restoring on expand, while only those
                        // that are container shapes are set to Collapsed here.
                        this.visibilityCollapsedItems.Add(item);

                        var shape = item as IContainerShape;
                        if (shape != null)
                        {
                            shape.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }

                if (isChanging)
                {
                    // Resizing is disabled while collapsed and the previous setting is kept for
                    // expand.
                    this.RestoredIsResizingEnabled = this.IsResizingEnabled;
                    this.IsResizingEnabled = false;
                    this.isConnectionsDurty = true;
                }

                // MinHeight and Height are reset to their FrameworkElement defaults so the shape
                // shrinks to its header; an auto (NaN) height fails the check and is not saved.
                if (this.MinHeight > 0)
                {
                    this.RestoredMinHeight = this.MinHeight;
                    this.SetValue(FrameworkElement.MinHeightProperty, FrameworkElement.MinHeightProperty.GetMetadata(typeof(FrameworkElement)).DefaultValue);
                }

                if (this.Height > 0)
                {
                    this.RestoredHeight = this.Height;
                    this.SetValue(FrameworkElement.HeightProperty, FrameworkElement.HeightProperty.GetMetadata(typeof(FrameworkElement)).DefaultValue);
                }
            }
            else
            {
                // Reverts only what the collapse changed, using the two lists.
                foreach (IDiagramItem item in this.collapsedItems)
                {
                    ((ICollapsible)item).IsCollapsed = false;
                }

                foreach (IDiagramItem item in this.visibilityCollapsedItems)
                {
                    item.Visibility = Visibility.Visible;
                }

                if (isChanging)
                {
                    this.IsResizingEnabled = this.RestoredIsResizingEnabled;

                    // The lists are cleared only on a real expand; the Loaded path leaves them
                    // untouched.
                    this.collapsedItems.Clear();
                    this.visibilityCollapsedItems.Clear();
                    this.isConnectionsDurty = true;

                    // A zero saved value means nothing was saved, so the current height is kept.
                    if (this.RestoredMinHeight > 0)
                    {
                        this.MinHeight = this.RestoredMinHeight;
                    }

                    if (this.RestoredHeight > 0)
                    {
                        this.Height = this.RestoredHeight;
                    }
                }

            }

            if (this.toggleCollapseButton != null)
            {
                // Keeps the button in sync when IsCollapsed changes by code, undo or
                // deserialization rather than by a click.
                this.toggleCollapseButton.IsChecked = this.IsCollapsed;
            }

            var diagram = this.Diagram as RadDiagram;
            if (diagram != null)
            {
                // Refreshes the diagram's manipulation adorner, since size and resizing ability
                // may have changed.
                diagram.UpdateManipulationAdornerState();
            }
        }

        private void UpdateChildrenConnections()
        {
            if (this.Diagram != null)
            {
                var connections = this.Diagram.GetConnectionsForShapeRecursively(this);
                // Includes connections of nested items, so links into hidden children are redrawn
                // and deselected.
                foreach (var connection in connections)
                {
                    ((IConnection)connection).Update(false);
                    ((IDiagramItem)connection).IsSelected = false;
                }
            }
        }

        private void OnDropManager(object sender, DragEventArgs e)
        {
            // The drop point is converted to diagram coordinates; if the diagram is not a
            // UIElement it stays at (0,0).
            Point dropPosition = new Point();
            var sourceShape = this.Diagram as UIElement;
            if (sourceShape != null)
            {
                dropPosition = this.Diagram.TransformPoint(e.GetPosition(sourceShape));
            }

            Action<DataTransferResult> fileDropAction = fileDrop =>
            {
                if (fileDrop.Image != null)
                {
                    var shape = this.dataTransferService.CreateShapeFromImage(fileDrop.Image);
                    // The image shape is at least 200 wide, and its position is set from the drop
                    // point and this size before it is added.
                    Size size = new Size(Math.Max(fileDrop.Image.Width, 200), double.NaN);

                    shape.Position = new Point(dropPosition.X - (size.Width / 2), dropPosition.Y - (size.Height / 2));

                    // The new shape is added to the diagram first and then to this container as an
                    // undoable step.
                    this.Diagram.AddShape(shape, dropPosition, true);

                    this.AddItem(shape, true);
                }
            };

            Action<DataTransferResult> elementDropAction = elementDrop =>
            {
                if (elementDrop.Image != null)
                {
                    var shape = this.dataTransferService.CreateShapeFromImage(elementDrop.Image);
                    Size size = new Size(Math.Max(elementDrop.Image.Width, 200), double.NaN);

                    shape.Position = new Point(dropPosition.X - (size.Width / 2), dropPosition.Y - (size.Height / 2));

                    this.Diagram.AddShape(shape, dropPosition, true);

                    this.AddItem(shape, true);
                }
                else if (elementDrop.Items != null && elementDrop.Items.Any())
                {
                    // Each dropped item is centered on the drop point, using the reported shape
                    // size or else the item's own bounds; for a drop at (300,200) and size 100 by
                    // 60 the position is (250,170).
                    foreach (IDiagramItem item in elementDrop.Items)
                    {
                        Size size = elementDrop.ShapeSize;
                        if (size == Size.Empty)
                        {
                            size = item.Bounds.ToSize();
                        }

                        // The diagram maps the visual item back to its data item before the
                        // undoable add.
                        this.AddItem(this.Diagram.GetItemFromContainer(item), true, new Point(dropPosition.X - (size.Width / 2), dropPosition.Y - (size.Height / 2)));
                    }
                }
            };
            // Without a data transfer service nothing is added, but the drop is still marked
            // handled.
            if (this.dataTransferService != null)
            {
                this.dataTransferService.HandleDrop(e.Data as DataObject, fileDropAction, elementDropAction);
            }

            e.Handled = true;
            // Calls the hook with null arguments to update the drop visual state.
            this.OnDrop(null);
        }

        private void UpdateContainerLayout()
        {
            if (this.isLoaded)
            {
                if (this.isBatchOperation)
                {
                    return;
                }

                // During undo/redo the recorded commands restore sizes, so the container does not
                // refit on its own.
                if (this.ServiceLocator != null && this.ServiceLocator.UndoRedoService.IsActive)
                {
                    return;
                }

                this.UpdateContentBounds();
                // Minimum bounds follow the children's current extent after every refit.
                this.MinBounds = this.GetMinBounds();
            }
        }

        private void HeaderPresenterSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A taller or shorter header changes the inflation applied to the content area.
            this.UpdateContentBounds();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every mirrored change runs under isInnerChange so OnItemsCollectionChanged accepts
            // it.
            this.isInnerChange = true;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        this.Items.Add(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        this.Items.Remove(item);
                    }

                    break;
                // Replace and Move actions of the source are not mirrored; only add, remove and
                // reset are.
                case NotifyCollectionChangedAction.Reset:
                    this.Items.Clear();
                    break;
            }

            this.isInnerChange = false;
        }

        private void InitializeItems(IEnumerable items)
        {
            if (this.Diagram != null)
            {
                foreach (var item in items)
                {
                    // Items not yet in the diagram go through the graph source when there is one,
                    // and only an observable graph source receives them; otherwise they go into
                    // the diagram's Items.
                    if (!this.Diagram.Items.Contains(item))
                    {
                        if (this.Diagram.GraphSource != null)
                        {
                            var observaleSource = this.Diagram.GraphSource as IObservableGraphSource;
                            if (observaleSource != null)
                            {
                                this.AddNodeToSourceRecursively(item, observaleSource);
                            }
                        }
                        else
                        {
                            this.Diagram.Items.Add(item);
                        }
                    }

                    var diagramItem = this.Diagram.GetContainerFromItem(item);
                    if (diagramItem != null)
                    {
                        // Detaching first prevents a duplicate subscription when an item is
                        // initialized more than once, for example again from Initialize.
                        diagramItem.PropertyChanged -= this.ChildPropertyChanged;
                        diagramItem.PropertyChanged += this.ChildPropertyChanged;
                        SetParentContainer(diagramItem as DependencyObject, this);
                    }
                }

                // New members are lifted above the container in z-order.
                this.EnsureZIndices();
            }
        }

        private void AddNodeToSourceRecursively(object itemToAdd, IObservableGraphSource observaleSource)
        {
            var container = itemToAdd as IContainerItem;
            if (container != null && this.Diagram != null)
            {
                // Depth-first: a container item's missing children are added before the container
                // node itself.
                foreach (var child in container.Items)
                {
                    if (!this.Diagram.Items.Contains(child))
                    {
                        this.AddNodeToSourceRecursively(child, observaleSource);
                    }
                }
            }

            observaleSource.AddNode(itemToAdd);
        }

        private void ChildPropertyChanged(object sender, PropertyEventArgs e)
        {
            if (e.PropertyName == "Bounds")
            {
                // Bounds changes caused by the container itself are ignored to avoid loops.
                if (!this.isInternalUpdate && !this.isInnerChildUpdate)
                {
                    var diagramItem = sender as IDiagramItem;
                    if (diagramItem != null)
                    {
                        this.OnChildBoundsChanged(diagramItem);
                    }
                }
            }
            else if (e.PropertyName == "ZIndex")
            {
                // A child whose ZIndex changes is pushed back above the container; the guard in
                // EnsureZIndices ends the resulting recursion.
                this.EnsureZIndices();
            }
        }

        private Rect GetMinBounds()
        {
            // The children's extent grown by margin and header is the smallest box that still
            // contains them.
            var bounds = ContainerService.GetChildrenBounds(this);
            return this.InflateBounds(bounds);
        }

        private Rect InflateBounds(Rect bounds, bool isPositiveInflation = true)
        {
            // A positive inflation adds margin and header; a negative one removes them, turning
            // container bounds back into a content area.
            double margin = isPositiveInflation ? DiagramConstants.ContainerMargin : -DiagramConstants.ContainerMargin;
            double headerOffset = isPositiveInflation ? this.HeaderHeight : -this.HeaderHeight;

            // Sizes are clamped at zero. With an illustrative margin of 10 and header of 20,
            // (100,100,50,40) inflates to (90,70,70,80), and deflating (90,70,70,80) gives back
            // (100,100,50,40).
            double width = Math.Max(0, bounds.Width + (2 * margin));
            double height = Math.Max(0, bounds.Height + (2 * margin) + headerOffset);

            double left = bounds.X - margin;
            double top = bounds.Y - margin - headerOffset;

            return new Rect(left, top, width, height);
        }

        private void EnsureZIndices()
        {
            if (!this.zIndexManipulationInProgress)
            {
                this.zIndexManipulationInProgress = true;
                if (this.Diagram != null && this.Children.Any())
                {
                    // Connections of nested items move together with the children.
                    var connections = this.Diagram.GetConnectionsForShapeRecursively(this);
                    var childrenAndConnections = this.Children.Union(connections);
                    int min = childrenAndConnections.Min(i => i.ZIndex);
                    // The lowest member ends up one above max(0, ZIndex). For a container at 5 and
                    // a lowest child at 2, the shift is 4, so children at 2 and 3 go to 6 and 7; a
                    // negative shift lowers members that sit too high.
                    int shift = Math.Max(0, this.ZIndex) - min + 1;
                    foreach (var item in childrenAndConnections)
                    {
                        item.ZIndex += shift;
                    }
                }

                this.zIndexManipulationInProgress = false;
            }
        }

        // Explicit interface

        double IShape.MinHeight
        {
            // The explicit IShape and IDiagramItem members below forward to the element's own
            // framework properties.
            get { return this.MinHeight; }
            set { this.MinHeight = value; }
        }

        double IShape.MinWidth
        {
            get { return this.MinWidth; }
            set { this.MinWidth = value; }
        }

        double IShape.MaxHeight
        {
            get { return this.MaxHeight; }
            set { this.MaxHeight = value; }
        }

        double IShape.MaxWidth
        {
            get { return this.MaxWidth; }
            set { this.MaxWidth = value; }
        }

        bool IDiagramItem.IsEnabled
        {
            get { return this.IsEnabled; }
            set { this.IsEnabled = value; }
        }

        Visibility IDiagramItem.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }
    }
}
