/*
 * Sets up the diagram control and routes its input and property changes into the graph controller.
 * The static constructor registers the read-only dependency properties, every bubbling routed
 * event, and class handlers for item selection and connector activation. The instance constructor
 * then builds, in order, the items collection, the container generator, the controller that takes
 * that generator, and the transformation service. OnApplyTemplate binds the template parts once
 * they exist, and the mouse and key handlers forward each gesture to the controller. The switches
 * for dragging, resizing, rotation, connectors and adorner visibility copy their new value onto
 * every item and then refresh the manipulation adorner.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Construction, template, input and property-change wiring of <see cref="RadDiagram"/>.
    /// </summary>
    public partial class RadDiagram
    {
        private readonly List<IShape> shapes = new List<IShape>();
        private readonly List<IConnection> connections = new List<IConnection>();
        private readonly List<object> selectedItems = new List<object>();
        private readonly List<object> finalAddedItems = new List<object>();
        private readonly List<object> finalRemovedItems = new List<object>();
        /// <summary>
        /// This is created once in the constructor and, being readonly, is never replaced.
        /// </summary>
        private readonly DiagramMetadata metadata;
        /// <summary>
        /// While this is false, a change of SelectedIndex leaves the selection alone. It starts
        /// true, so index changes select items once the diagram is loaded.
        /// </summary>
        private bool shouldChangeSelection = true;
        /// <summary>
        /// This is resolved from the template in OnApplyTemplate. It stays null before then, or
        /// when the template has no such part, which is why every use checks it.
        /// </summary>
        private Panel backPanel;

        static RadDiagram()
        {
            // Points the default style lookup at RadDiagram's own type, so the style keyed by this
            // type supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagram), new FrameworkPropertyMetadata(typeof(RadDiagram)));

            // Read-only registration keeps the key inside the class, so only the diagram can
            // assign Items. The public DependencyProperty field still allows reading and binding.
            // The value is null until the constructor assigns a collection.
            ItemsPropertyKey = DependencyProperty.RegisterReadOnly("Items", typeof(DiagramItemCollection), typeof(RadDiagram), new PropertyMetadata(null));
            ItemsProperty = ItemsPropertyKey.DependencyProperty;
            // Viewport starts as Rect.Empty. The property system calls OnViewportPropertyChanged
            // only when the new value differs from the old, so setting the same rectangle again
            // does not notify the controller.
            ViewportPropertyKey = DependencyProperty.RegisterReadOnly("Viewport", typeof(Rect), typeof(RadDiagram), new PropertyMetadata(Rect.Empty, OnViewportPropertyChanged));
            ViewportProperty = ViewportPropertyKey.DependencyProperty;
            IsAdditionalContentVisiblePropertyKey = DependencyProperty.RegisterReadOnly("IsAdditionalContentVisible", typeof(bool), typeof(RadDiagram), new PropertyMetadata(false));
            IsAdditionalContentVisibleProperty = IsAdditionalContentVisiblePropertyKey.DependencyProperty;

            // Every event is registered through Register, so all of them bubble and are owned by
            // RadDiagram. RegisterRoutedEvent rejects a second event with the same name on one
            // owner, so each name here must stay unique.
            DeserializedEvent = Register<RadRoutedEventHandler>("Deserialized");
            SerializedEvent = Register<RadRoutedEventHandler>("Serialized");
            ShapeClickedEvent = Register<EventHandler<ShapeRoutedEventArgs>>("ShapeClicked");
            ShapeDoubleClickedEvent = Register<EventHandler<ShapeRoutedEventArgs>>("ShapeDoubleClicked");
            ItemsChangedEvent = Register<EventHandler<DiagramItemsChangedEventArgs>>("ItemsChanged");
            ItemsChangingEvent = Register<EventHandler<DiagramItemsChangingEventArgs>>("ItemsChanging");
            GroupsChangedEvent = Register<EventHandler<DiagramItemsChangedEventArgs>>("GroupsChanged");
            ShapeSerializedEvent = Register<EventHandler<ShapeSerializationRoutedEventArgs>>("ShapeSerialized");
            ShapeDeserializedEvent = Register<EventHandler<ShapeSerializationRoutedEventArgs>>("ShapeDeserialized");
            MetadataSerializedEvent = Register<EventHandler<DiagramSerializationRoutedEventArgs>>("MetadataSerialized");
            MetadataDeserializedEvent = Register<EventHandler<DiagramSerializationRoutedEventArgs>>("MetadataDeserialized");
            ConnectionSerializedEvent = Register<EventHandler<ConnectionSerializationRoutedEventArgs>>("ConnectionSerialized");
            ConnectionDeserializedEvent = Register<EventHandler<ConnectionSerializationRoutedEventArgs>>("ConnectionDeserialized");
            CommandExecutedEvent = Register<EventHandler<CommandRoutedEventArgs>>("CommandExecuted");
            PreviewResizeEvent = Register<EventHandler<ResizeRoutedEventArgs>>("PreviewResize");
            ResizeEvent = Register<EventHandler<ResizeRoutedEventArgs>>("Resize");
            PreviewDragEvent = Register<EventHandler<DragRoutedEventArgs>>("PreviewDrag");
            DragEvent = Register<EventHandler<DragRoutedEventArgs>>("Drag");
            PreviewPanEvent = Register<EventHandler<PositionChangedRoutedEventArgs>>("PreviewPan");
            PanEvent = Register<EventHandler<PositionChangedRoutedEventArgs>>("Pan");
            PreviewRotateEvent = Register<EventHandler<RadRoutedEventArgs>>("PreviewRotate");
            RotateEvent = Register<EventHandler<RotateRoutedEventArgs>>("Rotate");
            SelectedEvent = Register<RadRoutedEventHandler>("Selected");
            UnselectedEvent = Register<RadRoutedEventHandler>("Unselected");
            SelectionChangedEvent = Register<SelectionChangedEventHandler>("SelectionChanged");
            PreviewSelectionChangedEvent = Register<SelectionChangedEventHandler>("PreviewSelectionChanged");
            PositionChangedEvent = Register<EventHandler<PositionChangedRoutedEventArgs>>("PositionChanged");
            PreviewZoomEvent = Register<EventHandler<DiagramZoomEventArgs>>("PreviewZoom");
            ZoomChangedEvent = Register<EventHandler<RadRoutedPropertyChangedEventArgs<double>>>("ZoomChanged");
            ConnectionManipulationCompletedEvent = Register<EventHandler<ManipulationRoutedEventArgs>>("ConnectionManipulationCompleted");
            ConnectionManipulationStartedEvent = Register<EventHandler<ManipulationRoutedEventArgs>>("ConnectionManipulationStarted");
            DiagramLayoutCompletedEvent = Register<RoutedEventHandler>("DiagramLayoutComplete");
            PreviewAdditionalContentActivatedEvent = Register<EventHandler<AdditionalContentActivatedEventArgs>>("PreviewAdditionalContentActivated");
            AdditionalContentActivatedEvent = Register<EventHandler<AdditionalContentActivatedEventArgs>>("AdditionalContentActivated");

            // Items raise Selected and Unselected on themselves; the diagram turns them into selection changes.
            EventManager.RegisterClassHandler(typeof(RadDiagram), SelectedEvent, new RadRoutedEventHandler(OnSelected));
            EventManager.RegisterClassHandler(typeof(RadDiagram), UnselectedEvent, new RadRoutedEventHandler(OnUnselected));

            // A connector raises ActivationChanged on itself, often outside the tree (its adorner is collapsed),
            // so the diagram learns of it through the connector's shape.
            EventManager.RegisterClassHandler(typeof(RadDiagramConnector), RadDiagramConnector.ActivationChangedEvent, new RadRoutedEventHandler(OnConnectorActivationChanged));

            // This runs once per type, as the last step of the static constructor, after every
            // routed event field above has been set.
            RegisterCommands();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagram"/> class.
        /// </summary>
        public RadDiagram()
        {
            this.metadata = new DiagramMetadata();
            this.Items = new DiagramItemCollection();
            // The handler is subscribed right after the collection is assigned, so every later
            // change to Items reaches OnItemsCollectionChanged.
            this.Items.CollectionChanged += this.OnItemsCollectionChanged;

            // The generator must exist before the controller, which takes it as an argument. The
            // data-transfer service can be registered only once the controller's service locator
            // exists.
            this.containerGenerator = new GenericContainerGenerator<RadDiagramItem>(this);
            this.controller = new GraphController(this, this.containerGenerator);
            this.controller.ServiceLocator.Register<IDataTransferService>(new DataTransferService(this));

            // The service is seeded with the Zoom value at construction time and with the
            // animation duration read through DiagramAnimations. Later duration changes arrive
            // through UpdateAnimationDuration.
            this.transformationService = new DiagramTransformationService(this.Zoom, DiagramAnimations.GetAnimationDuration(this));
            this.transformationService.DiagramTransformationStarted += this.PanAndZoomService_TransformationStarted;
            this.transformationService.DiagramTransformationCompleted += this.PanAndZoomService_TransformationCompleted;

            // These handlers are hooked only after the controller and the transformation service
            // have been created.
            this.Loaded += this.RadDiagramLoaded;
            this.SizeChanged += this.RadDiagramSizeChanged;
        }

        /// <summary>
        /// Occurs when the diagram is cleared.
        /// </summary>
        public event EventHandler DiagramCleared;

        /// <summary>
        /// Both background grids are set only in OnApplyTemplate from template parts. They are null
        /// before then, or when a part is missing.
        /// </summary>
        internal BackgroundGrid BackgroundGrid { get; private set; }

        internal BackgroundPageGrid BackgroundPageGrid { get; private set; }

        /// <summary>
        /// Falls back to the diagram's own size while there is no main panel, as before the
        /// template is applied. With no panel and an 800 by 600 diagram, the width is 800.
        /// </summary>
        internal double ItemsSurfaceActualWidth
        {
            get { return this.mainPanel != null ? this.mainPanel.ActualWidth : this.ActualWidth; }
        }

        internal double ItemsSurfaceActualHeight
        {
            get { return this.mainPanel != null ? this.mainPanel.ActualHeight : this.ActualHeight; }
        }

        /// <summary>
        /// The centre is half of each surface size, in control units rather than diagram
        /// coordinates: an 800 by 600 surface gives (400, 300).
        /// </summary>
        internal Point ItemsSurfaceCenter
        {
            get { return new Point(this.ItemsSurfaceActualWidth / 2, this.ItemsSurfaceActualHeight / 2); }
        }

        /// <summary>
        /// Every service property below reads through the controller's locator. They therefore see
        /// the same services the controller uses, including the data-transfer service registered in
        /// the constructor.
        /// </summary>
        internal IGraphServiceLocator Services
        {
            get { return this.controller.ServiceLocator; }
        }

        /// <summary>
        /// Gets the service that keeps the selected items.
        /// </summary>
        public ISelectionService<IDiagramItem> SelectionService
        {
            get { return this.Services.SelectionService; }
        }

        internal IAdornerService AdornerService
        {
            get { return this.Services.AdornerService; }
        }

        internal IGroupService GroupService
        {
            get { return this.Services.GroupService; }
        }

        internal IVirtualizationService VirtualizationService
        {
            get { return this.Services.VirtualizationService; }
        }

        /// <summary>
        /// Resolves the template parts, hooks the adorners, scrollbars and touch panel to the diagram and shows
        /// the items already added.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template can be applied more than once. Handlers on the previous parts are removed
            // before the parts are looked up again; otherwise the old parts would keep calling
            // back into the diagram.
            if (this.itemsHost != null)
            {
                this.itemsHost.LayoutUpdated -= this.OnItemsHostLayoutUpdated;
            }

            if (this.mainPanel != null)
            {
                this.mainPanel.SizeChanged -= this.MainPanelSizeChanged;
            }

            // Each part is fetched with as, so a missing part or one of a different type leaves
            // its field null. Every later use below checks for that.
            this.itemsHost = this.GetTemplateChild(PartItemsHost) as DiagramSurface;
            this.rectangleSelectionVisual = this.GetTemplateChild(PartSelectionRectangle) as Rectangle;
            this.mainPanel = this.GetTemplateChild(PartMainPanel) as Panel;
            this.backPanel = this.GetTemplateChild(PartBackPanel) as Panel;
            this.BackgroundGrid = this.GetTemplateChild(PartBackgroundGrid) as BackgroundGrid;
            this.BackgroundPageGrid = this.GetTemplateChild(PartBackgroundPageGrid) as BackgroundPageGrid;

            // Each grid gets a reference back to this diagram.
            if (this.BackgroundGrid != null)
            {
                this.BackgroundGrid.Diagram = this;
            }

            if (this.BackgroundPageGrid != null)
            {
                this.BackgroundPageGrid.Diagram = this;
            }

            if (this.backPanel != null)
            {
                // The current property value is applied here because
                // OnIsBackgroundSurfaceVisibleChanged does nothing while backPanel is still null.
                this.backPanel.Visibility = this.IsBackgroundSurfaceVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            if (this.rectangleSelectionVisual != null)
            {
                // The selection rectangle starts collapsed each time a template is applied.
                this.rectangleSelectionVisual.Visibility = Visibility.Collapsed;
            }

            if (this.itemsHost != null)
            {
                this.itemsHost.LayoutUpdated += this.OnItemsHostLayoutUpdated;
            }

            if (this.mainPanel != null)
            {
                this.mainPanel.SizeChanged += this.MainPanelSizeChanged;
            }

            this.ResolveAdorners();
            this.ResolveScrollbars();
            this.InitializeTouch();

            if (this.itemInformationAdorner != null)
            {
                // This is the same catch-up as for the back panel: OnIsInformationAdornerChanged
                // does nothing while the adorner is null.
                this.itemInformationAdorner.Visibility = this.IsInformationAdornerVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            // UpdateViewport maps the surface through transformationService, so the pan and zoom
            // transformation is set up and the items are added first. Before the first layout, the
            // actual sizes are usually 0, and UpdateViewport then returns without touching
            // Viewport.
            this.InitializePanAndZoomTransformation();
            this.AddItemsToCanvas();
            this.UpdateViewport();
        }

        /// <summary>
        /// Restores the diagram's default style key.
        /// </summary>
        public void ResetTheme()
        {
            // Sets the default style key back to RadDiagram through StyleManager.
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagram));
        }

        /// <summary>
        /// Refreshes the manipulation adorner from the selection: which handles it offers and where it lies.
        /// </summary>
        internal void UpdateManipulationAdornerState()
        {
            // When the template supplies no manipulation adorner, the refresh is skipped.
            if (this.manipulationAdorner != null)
            {
                this.UpdateManipulationAdorner();
            }
        }

        internal DiagramTransformationService TransformationService
        {
            get { return this.transformationService; }
        }

        /// <summary>
        /// Copies the selected items and pastes the copy next to them, without the clipboard.
        /// </summary>
        public void Duplicate()
        {
            // Copy returns serialized text. When that text is null or empty, nothing was copied
            // and Paste is not called.
            string copy = this.controller.Copy();
            if (!string.IsNullOrEmpty(copy))
            {
                this.controller.Paste(copy);
            }
        }

        /// <summary>
        /// Binds or unbinds the items' visibility to their virtualization state when virtualization is switched.
        /// </summary>
        internal void OnIsVirtualizingChanged()
        {
            // The flag is read once, so every item in the loop gets the same choice. The items are
            // bound or unbound first; only then do the virtualization service or the controller
            // act on the new mode.
            bool isVirtualizing = ((IGraph)this).IsVirtualizing;
            foreach (var item in this.DiagramItems().OfType<RadDiagramItem>())
            {
                if (isVirtualizing)
                {
                    item.BindVisibilityToVirtualizationVisibility();
                }
                else
                {
                    item.UnBindVisibilityToVirtualizationVisibility();
                }
            }

            if (isVirtualizing)
            {
                this.VirtualizationService.Virtualize();
            }
            else
            {
                this.controller.ForceRealization();
            }
        }

        internal void UpdateAnimationDuration(double duration)
        {
            // The constructor only seeds the duration; later changes reach the transformation
            // service here.
            this.transformationService.AnimationDuration = duration;
        }

        /// <summary>
        /// Decides whether Delete can run: something is selected and every selected item allows deletion.
        /// </summary>
        protected virtual void OnCanExecuteDeleteCommandOverride(object sender, CanExecuteRoutedEventArgs e)
        {
            // The snapshot is taken once, so the count and the All check see the same items. All
            // is true for an empty list, so Count > 0 is what makes an empty selection
            // non-deletable. With three items selected and one of them disallowing delete,
            // CanExecute is false.
            var selected = this.SelectionService.SelectedItems.ToList();
            e.CanExecute = this.AllowDelete && selected.Count > 0 && selected.All(i => i.AllowDelete);
        }

        /// <summary>
        /// Deletes the selected items as one undoable step.
        /// </summary>
        protected virtual void OnDeleteCommandExecutedOverride(object sender, ExecutedRoutedEventArgs e)
        {
            this.Delete();
        }

        /// <inheritdoc />
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The press point is kept in control coordinates. PointerArgs pairs it with its
            // TransformPoint result, so the controller receives both forms.
            this.isDiagramClicked = true;
            this.lastMouseDownPoint = e.GetPosition(this);
            var args = new PointerArgs(this.lastMouseDownPoint, this.TransformPoint(this.lastMouseDownPoint));
            // The second press of a double click (ClickCount 2) goes only to MouseDoubleClick, so
            // the controller does not also treat it as a new MouseDown.
            if (e.ClickCount > 1)
            {
                this.controller.MouseDoubleClick(args);
            }
            else
            {
                this.controller.MouseDown(args);
            }

            // Focus is updated after the controller has handled the press.
            this.UpdateFocusedElement();
        }

        /// <inheritdoc />
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The latest move point is kept in control coordinates, as the press point is.
            this.lastMouseMovePoint = e.GetPosition(this);
            this.controller.MouseMove(new PointerArgs(this.lastMouseMovePoint, this.TransformPoint(this.lastMouseMovePoint)));
        }

        /// <inheritdoc />
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Point position = e.GetPosition(this);
            this.controller.MouseUp(new PointerArgs(position, this.TransformPoint(position)));
        }

        /// <inheritdoc />
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Only keys that the base class or an element below left unhandled go to the
            // controller, and its return value marks the event handled. IsFocusWithinItem tells
            // the controller whether keyboard focus is inside an item.
            if (!e.Handled)
            {
                e.Handled = this.controller.KeyDown(new KeyArgs(e.Key, IsFocusWithinItem()));
            }
        }

        /// <inheritdoc />
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Applies the same rule as OnKeyDown, for key release.
            if (!e.Handled)
            {
                e.Handled = this.controller.KeyUp(new KeyArgs(e.Key, IsFocusWithinItem()));
            }
        }

        private void CutInternal()
        {
            // The controller puts the serialized items on the clipboard and deletes them undoably.
            this.controller.CutItems();
        }

        private void CopyInternal()
        {
            this.controller.Copy();
        }

        private static RoutedEvent Register<THandler>(string name)
        {
            // Every event gets the Bubble strategy and RadDiagram as its owner; THandler sets only
            // the handler type.
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(THandler), typeof(RadDiagram));
        }

        private static bool IsFocusWithinItem()
        {
            // With nothing focused, the result is false. Otherwise the focused element counts when
            // it is a RadDiagramItem itself, or when ParentOfType finds one above it.
            var focused = Keyboard.FocusedElement as DependencyObject;
            return focused != null && (focused is RadDiagramItem || focused.ParentOfType<RadDiagramItem>() != null);
        }

        private static void OnConnectorActivationChanged(object sender, RadRoutedEventArgs e)
        {
            // An active connector becomes diagram.activeConnector. An inactive one clears the
            // field only when it is the current one: with A active, B turning inactive changes
            // nothing, while A turning inactive sets the field to null. A shape that is not a
            // FrameworkElement, or not inside a diagram, ends the handler with no change.
            var connector = (IConnector)sender;
            var shape = connector.Shape as FrameworkElement;
            var diagram = shape != null ? shape.ParentOfType<RadDiagram>() : null;
            if (diagram != null && (connector.IsActive || diagram.activeConnector == connector))
            {
                diagram.activeConnector = connector.IsActive ? connector : null;
            }
        }

        private static void OnViewportPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagram = (RadDiagram)d;
            // The cached field is set first, then the controller is notified, and finally the
            // OnViewportChanged hook receives both the old and the new rectangle.
            diagram.viewport = (Rect)e.NewValue;
            diagram.controller.OnViewportChanged();
            diagram.OnViewportChanged((Rect)e.OldValue, (Rect)e.NewValue);
        }

        private void UpdateViewport()
        {
            // A zero or negative surface size, as before the first layout, leaves Viewport
            // unchanged. The scrollbars are refreshed only after a new viewport has been set.
            if (this.ItemsSurfaceActualWidth <= 0 || this.ItemsSurfaceActualHeight <= 0)
            {
                return;
            }

            // The visible surface mapped back through the zoom and pan gives the viewport in diagram units.
            this.Viewport = this.transformationService.TransformToOriginal(new Rect(0, 0, this.ItemsSurfaceActualWidth, this.ItemsSurfaceActualHeight));
            ((IGraphInternal)this).UpdateScrollbars();
        }

        private void RaiseItemsChangedEvent(NotifyCollectionChangedEventArgs e)
        {
            // The collection change's new items, old items and action are passed through
            // unchanged. For a Reset, both NewItems and OldItems are null.
            this.RaiseEvent(new DiagramItemsChangedEventArgs(ItemsChangedEvent, e.NewItems, e.OldItems, e.Action));
        }

        private void PushToItems(Action<IDiagramItem> apply)
        {
            // The change is applied to every item, and then the manipulation adorner is refreshed
            // once. The adorner's handles depend on the items' own flags:
            // ManipulationAdorner.Update enables resizing only when every selected item allows it.
            foreach (var item in this.DiagramItems())
            {
                apply(item);
            }

            this.UpdateManipulationAdornerState();
        }

        private void OnActiveToolPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.OnActiveToolChanged();
        }

        private void OnIsDraggingEnabledPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The diagram-wide value overwrites each item's own flag. Setting the property to
            // false therefore gives every item false, whatever each item held before.
            this.PushToItems(i => i.IsDraggingEnabled = (bool)e.NewValue);
        }

        private void OnIsResizingEnabledPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.PushToItems(i => i.IsResizingEnabled = (bool)e.NewValue);
        }

        private void OnIsRotationEnabledPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.PushToItems(i => i.IsRotationEnabled = (bool)e.NewValue);
        }

        private void OnConnectorsManipulationEnabledPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.PushToItems(i => i.IsConnectorsManipulationEnabled = (bool)e.NewValue);
        }

        private void OnIsManipulationAdornerVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.PushToItems(i => i.IsManipulationAdornerVisible = (bool)e.NewValue);
        }

        private void OnIsBackgroundSurfaceVisibleChanged(DependencyPropertyChangedEventArgs e)
        {
            // Before the template is applied, backPanel is null; OnApplyTemplate then applies the
            // value instead.
            if (this.backPanel != null)
            {
                this.backPanel.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void OnIsInformationAdornerChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.itemInformationAdorner != null)
            {
                this.itemInformationAdorner.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void OnGroupStylePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.UpdateGroupsAdorner();
        }

        private void OnGraphSourcePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Listeners hear GraphSourceChanging first. The old source's collection events are
            // detached before the controller switches, so they no longer reach the diagram. The
            // new source is attached only after the controller has taken it. A null on either side
            // skips that side's detach or attach.
            var oldSource = e.OldValue as IGraphSource;
            var newSource = e.NewValue as IGraphSource;
            this.RaiseGraphSourceChangingEvent();
            if (oldSource != null)
            {
                this.DetachCollectionChangedEvent(oldSource);
            }

            this.controller.OnGraphSourceChanged(newSource);
            if (newSource != null)
            {
                this.AttachCollectionChangedEvent(newSource);
            }

            this.RaiseGraphSourceChangedEvent();
        }

        private void OnSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The change is ignored while shouldChangeSelection is false or before the diagram is
            // loaded.
            if (!this.shouldChangeSelection || !this.isLoaded)
            {
                return;
            }

            int index = (int)e.NewValue;
            // An index outside Items deselects everything, for example -1, or 3 when there are
            // three items. The selection is copied with ToList first because deselecting changes
            // the collection being walked.
            if (index < 0 || index >= this.Items.Count)
            {
                this.SelectionService.SelectedItems.ToList().ForEach(i => this.controller.DeselectItem(i));
                return;
            }

            IDiagramItem container = this.containerGenerator.ContainerFromItem(this.Items[index]);
            // When the item has no container, nothing is selected and the current selection stays
            // as it was.
            if (container != null)
            {
                this.controller.SelectItem(container);
            }
        }

        private void OnSelectionModePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var mode = (Telerik.Windows.Diagrams.Core.SelectionMode)e.NewValue;
            // With three items selected, Single deselects the second and third in SelectedItems
            // order, None deselects all three, and any other mode skips all three and deselects
            // none.
            var selected = this.SelectionService.SelectedItems.ToList();
            // None keeps nothing selected and Single keeps only the first selected item.
            int keep = mode == Telerik.Windows.Diagrams.Core.SelectionMode.None ? 0 : mode == Telerik.Windows.Diagrams.Core.SelectionMode.Single ? 1 : selected.Count;
            selected.Skip(keep).ToList().ForEach(i => this.controller.DeselectItem(i));
        }

        private void OnSupportTouchGesturesPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only switching the property on does anything here, and only once a template exists;
            // switching it off leaves touch as it is.
            if ((bool)e.NewValue && this.Template != null)
            {
                this.InitializeTouch();
            }
        }

        private void OnTemplateChanged(DependencyPropertyChangedEventArgs e)
        {
            // OnTemplateSelectorChanged below takes the same path, so template and selector
            // changes are handled alike.
            this.UpdateStylesAndTemplates();
        }

        private void OnTemplateSelectorChanged(DependencyPropertyChangedEventArgs e)
        {
            this.UpdateStylesAndTemplates();
        }
    }
}
