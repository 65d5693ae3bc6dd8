using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Diagrams.Core;
using SelectionMode = Telerik.Windows.Diagrams.Core.SelectionMode;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents the RadDiagram control.
    /// </summary>
    public partial class RadDiagram : Control, ISupportContainerGenerator<RadDiagramItem>, IThemable, IGraphInternal, IGraph, ISerializable, ISupportManipulation
    {
        /// <summary>
        /// Writes only values that were set locally on this control, so inherited, styled or
        /// default values are not saved and are left to the defaults when the diagram is loaded. A
        /// null metadata object makes this do nothing.
        /// </summary>
        void SerializeDiagramMetadata(SerializationInfo metadataInfo)
        {
            if (metadataInfo == null)
            {
                return;
            }

            // A locally set but null Background is skipped, because there is no brush to read the
            // info from.
            if (this.IsLocalValueSet(Control.BackgroundProperty) && Background != null)
            {
                metadataInfo["Background"] = Background.GetBrushInfo("Background");
            }

            // The graph paper values are attached properties read from this control. Each one is
            // saved only when it was set locally here. The stroke is also skipped when it is null,
            // for the same reason as the background.
            if (this.IsLocalValueSet(GraphPaper.LineStrokeProperty) && GraphPaper.GetLineStroke(this) != null)
            {
                metadataInfo["GraphPaperLineStroke"] = GraphPaper.GetLineStroke(this).GetBrushInfo("GraphPaperLineStroke");
            }

            if (this.IsLocalValueSet(GraphPaper.LineThicknessProperty))
            {
                // Numbers and the dash array are written in invariant form, so the saved text
                // reads back the same under any culture.
                metadataInfo["GraphPaperLineThickness"] = GraphPaper.GetLineThickness(this).ToInvariant();
            }

            if (this.IsLocalValueSet(GraphPaper.CellSizeProperty))
            {
                metadataInfo["GraphPaperCellSize"] = GraphPaper.GetCellSize(this).ToInvariant();
            }

            if (this.IsLocalValueSet(GraphPaper.LineStrokeDashArrayProperty))
            {
                metadataInfo["GraphPaperLineStrokeDashArray"] = GraphPaper.GetLineStrokeDashArray(this).ToInvariant();
            }
        }

        /// <summary>
        /// Turns the selection change lists, which hold containers, into the data items behind
        /// them. The results go into the shared finalRemovedItems and finalAddedItems lists. Both
        /// lists are cleared first, so they only ever hold the result of the latest call and must
        /// be read before the next one.
        /// </summary>
        void GetActualRemovedAndAddedItems(IList removedItems, IList addedItems)
        {
            finalRemovedItems.Clear();
            finalAddedItems.Clear();
            // Entries whose container maps to no item are dropped, so the output lists can be
            // shorter than the input lists.
            foreach (var item in removedItems)
            {
                var originalItem = ContainerGenerator.ItemFromContainer(item as IDiagramItem);
                if (originalItem != null)
                {
                    finalRemovedItems.Add(originalItem);
                }
            }

            foreach (var item in addedItems)
            {
                var originalItem = ContainerGenerator.ItemFromContainer(item as IDiagramItem);
                if (originalItem != null)
                {
                    finalAddedItems.Add(originalItem);
                }
            }
        }

        /// <summary>
        /// Keeps selectedItems in step with the containers the selection service added or removed.
        /// Entries that are not IDiagramItem are ignored.
        /// </summary>
        void UpdateSelectedItemsProperty(IList removedItems, IList addedItems)
        {
            foreach (var item in removedItems.OfType<IDiagramItem>())
            {
                var originalItem = ContainerGenerator.ItemFromContainer(item);
                // The Contains checks keep selectedItems free of duplicates. Removing an item that
                // was never recorded does nothing.
                if (originalItem != null && this.selectedItems.Contains(originalItem))
                {
                    this.selectedItems.Remove(originalItem);
                }
            }

            foreach (var item in addedItems.OfType<IDiagramItem>())
            {
                var originalItem = ContainerGenerator.ItemFromContainer(item);
                if (originalItem != null && !this.selectedItems.Contains(originalItem))
                {
                    this.selectedItems.Add(originalItem);
                }
            }

            // Refreshes visual states for every selected container, not only the changed ones.
            // Connections and shapes that stay selected therefore redraw as well.
            this.SelectionService.SelectedItems.OfType<RadDiagramItem>().ForEach(i => i.UpdateVisualStates());
        }

        /// <summary>
        /// Raises the preview event first and the main event only when the preview allows it.
        /// Nothing is raised, and the adorner content visibility is left as it was, when the
        /// control is not loaded or nothing is selected.
        /// </summary>
        void RaiseAdditionalContentActivationEvents()
        {
            AdditionalContentActivatedEventArgs preEvent = null;
            if (this.IsLoaded && this.selectedItems.Count > 0)
            {
                // This is a deferred query. It is evaluated again at every use below, so it
                // reflects the selection as it is at that moment.
                var selectedContainers = this.SelectedItems.Select(x => this.ContainerGenerator.ContainerFromItem(x));
                preEvent = new AdditionalContentActivatedEventArgs(RadDiagram.PreviewAdditionalContentActivatedEvent)
                {
                    ContextItems = selectedContainers
                };

                this.RaiseEvent(preEvent);

                // The main event fires only when all of these hold: the preview was not handled, a
                // handler left a non-empty ContextItems, and at least one of those items is still
                // a selected container. A handler can replace ContextItems but cannot point it
                // wholly outside the selection. If any condition fails, the additional content is
                // hidden.
                if (preEvent.Handled == false && preEvent.ContextItems != null && preEvent.ContextItems.Count() > 0 && selectedContainers.Intersect(preEvent.ContextItems).Count() > 0)
                {
                    // Handlers of the main event receive the ContextItems as the preview handlers
                    // left them, not the original selection.
                    var args = new AdditionalContentActivatedEventArgs(RadDiagram.AdditionalContentActivatedEvent)
                    {
                        ContextItems = preEvent.ContextItems
                    };

                    this.RaiseEvent(args);
                    UpdateItemInformationAdornerAdditionalContentVisiblity(true);
                }
                else
                {
                    UpdateItemInformationAdornerAdditionalContentVisiblity(false);
                }
            }
        }

        /// <summary>
        /// Raised when the selection bounds are changed.
        /// </summary>
        public event EventHandler SelectionBoundsChanged;

        /// <summary>
        /// Gets or sets whether the <see cref="RadDiagram"/> control will handle touch gestures.
        /// </summary>
        public bool SupportTouchGestures
        {
            get { return (bool)this.GetValue(SupportTouchGesturesProperty); }
            set { this.SetValue(SupportTouchGesturesProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether link directions are ignored.
        /// </summary>
        public bool IgnoreLinkDirection { get; set; }

        /// <summary>
        /// Gets or sets the current active tool of the <see cref="RadDiagram"/>
        /// </summary>
        public MouseTool ActiveTool
        {
            get { return (MouseTool)this.GetValue(ActiveToolProperty); }
            set { this.SetValue(ActiveToolProperty, value); }
        }

        /// <summary>
        /// Gets or sets the position of the diagram canvas minus the current viewport. 
        /// </summary>
        public Point Position
        {
            get { return (Point)this.GetValue(PositionProperty); }
            set { this.SetValue(PositionProperty, value); }
        }
        /// <summary>
        /// Gets or sets the <see cref="BridgeType"/> for the connections.
        /// </summary>
        public BridgeType ConnectionBridge
        {
            get { return (BridgeType)this.GetValue(ConnectionBridgeProperty); }
            set { this.SetValue(ConnectionBridgeProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the connections should be routed.
        /// </summary>
        public bool RouteConnections
        {
            get { return (bool)this.GetValue(RouteConnectionsProperty); }
            set { this.SetValue(RouteConnectionsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the connections rounded corners are enabled or not.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the connections rounded corners are enabled; otherwise, <c>false</c>.
        /// </value>
        public bool ConnectionRoundedCorners
        {
            get { return (bool)this.GetValue(ConnectionRoundedCornersProperty); }
            set { this.SetValue(ConnectionRoundedCornersProperty, value); }
        }

        /// <summary>
        /// Gets or sets the zoom factor of the <see cref="Telerik.Windows.Controls.RadDiagram"/>
        /// </summary>
        public double Zoom
        {
            get { return (double)this.GetValue(ZoomProperty); }
            set { this.SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the ItemInformation adorner is visible.
        /// </summary>
        public bool IsInformationAdornerVisible
        {
            get { return (bool)this.GetValue(IsInformationAdornerVisibleProperty); }
            set { this.SetValue(IsInformationAdornerVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="Telerik.Windows.Controls.RadDiagram"/> autolayouts its items.
        /// </summary>
        public bool AutoLayout
        {
            get { return (bool)this.GetValue(AutoLayoutProperty); }
            set { this.SetValue(AutoLayoutProperty, value); }
        }

        /// <summary>
        /// Gets the view port of the <see cref="Telerik.Windows.Controls.RadDiagram"/>
        /// </summary>
        public Rect Viewport
        {
            get { return this.viewport; }
            // The property value is written only when it differs from the current field, so
            // setting an equal rectangle raises no property change.
            private set
            {
                if (this.viewport != value)
                {
                    this.SetValue(ViewportPropertyKey, value);
                }
            }
        }

        /// <summary>
        /// Gets the collection of <see cref="Telerik.Windows.Diagrams.Core.IShape"/>s
        /// </summary>
        public ShapeCollection Shapes
        {
            // The read-only wrapper is created on first access and reused afterwards. It wraps the
            // live shapes collection, so it reflects later additions and removals.
            get { return readonlyShapes ?? (readonlyShapes = new ShapeCollection(shapes)); }
        }

        /// <summary>
        /// Gets the collection of <see cref="Telerik.Windows.Diagrams.Core.IGroup"/>s
        /// </summary>
        public IEnumerable<IGroup> Groups
        {
            get { return this.GroupService.RootGroups; }
        }

        /// <summary>
        /// Gets or sets the style of the <see cref="Telerik.Windows.Diagrams.Core.IGroup"/>s.
        /// </summary>
        public Style GroupStyle
        {
            get { return (Style)this.GetValue(GroupStyleProperty); }
            set { this.SetValue(GroupStyleProperty, value); }
        }

        /// <summary>
        /// Gets the collection of <see cref="Telerik.Windows.Diagrams.Core.IConnection"/>s
        /// </summary>
        public ConnectionCollection Connections
        {
            // The connections wrapper is created lazily and reused in the same way as the shapes
            // wrapper.
            get { return readonlyConnections ?? (readonlyConnections = new ConnectionCollection(connections)); }
        }

        /// <summary>
        /// Gets the instance of the <see cref="DiagramMetadata"/> class which represents the metadata needed for serialization.
        /// </summary>

        public DiagramMetadata Metadata
        {
            get { return this.metadata; }
        }

        /// <summary>
        /// Gets or sets x size of the grid.
        /// </summary>
        public int SnapX
        {
            get { return (int)this.GetValue(SnapXProperty); }
            set { this.SetValue(SnapXProperty, value); }
        }

        /// <summary>
        /// Gets or sets y size of the grid.
        /// </summary>
        public int SnapY
        {
            get { return (int)this.GetValue(SnapYProperty); }
            set { this.SetValue(SnapYProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether snapping to the grid is enabled.
        /// </summary>
        public bool IsSnapToGridEnabled
        {
            get { return (bool)this.GetValue(IsSnapToGridEnabledProperty); }
            set { this.SetValue(IsSnapToGridEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether snapping to diagram items (to another shape or connection) is enabled.
        /// </summary>
        public bool IsSnapToItemsEnabled
        {
            get { return (bool)this.GetValue(IsSnapToItemsEnabledProperty); }
            set { this.SetValue(IsSnapToItemsEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the background surface is visible
        /// </summary>
        public bool IsBackgroundSurfaceVisible
        {
            get { return (bool)GetValue(IsBackgroundSurfaceVisibleProperty); }
            set { this.SetValue(IsBackgroundSurfaceVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="Telerik.Windows.Controls.RadDiagram"/> control has mouse captured or not.
        /// </summary>
        public bool IsMouseCaptured
        {
            get { return this.isMouseCaptured; }
            set
            {
                // The mouse is captured or released only when the value actually changes. Setting
                // the same value twice does not call CaptureMouse or ReleaseMouseCapture again.
                if (this.isMouseCaptured != value)
                {
                    this.isMouseCaptured = value;
                    if (this.isMouseCaptured)
                    {
                        this.CaptureMouse();
                    }
                    else
                    {
                        this.ReleaseMouseCapture();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether rotating shapes is enabled.
        /// </summary>
        public bool IsRotationEnabled
        {
            get { return (bool)this.GetValue(IsRotationEnabledProperty); }
            set { this.SetValue(IsRotationEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether resizing shapes is enabled.
        /// </summary>
        public bool IsResizingEnabled
        {
            get { return (bool)this.GetValue(IsResizingEnabledProperty); }
            set { this.SetValue(IsResizingEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether editing the text of shapes is enabled.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)this.GetValue(IsEditableProperty); }
            set { this.SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether dragging a shape (moving it) is enabled.
        /// </summary>
        public bool IsDraggingEnabled
        {
            get { return (bool)this.GetValue(IsDraggingEnabledProperty); }
            set { this.SetValue(IsDraggingEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether panning (scrolling) the <see cref="Telerik.Windows.Controls.RadDiagram"/> control is enabled.
        /// </summary>
        public bool IsPanEnabled
        {
            get { return (bool)this.GetValue(IsPanEnabledProperty); }
            set { this.SetValue(IsPanEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether zooming of the <see cref="Telerik.Windows.Controls.RadDiagram"/> control is enabled .
        /// </summary>
        public bool IsZoomEnabled
        {
            get { return (bool)this.GetValue(IsZoomEnabledProperty); }
            set { this.SetValue(IsZoomEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether connectors manipulation is enabled.
        /// </summary>
        public bool IsConnectorsManipulationEnabled
        {
            get { return (bool)this.GetValue(IsConnectorsManipulationEnabledProperty); }
            set { this.SetValue(IsConnectorsManipulationEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the manipulation adorner is visible.
        /// </summary>
        public bool IsManipulationAdornerVisible
        {
            get { return (bool)this.GetValue(IsManipulationAdornerVisibleProperty); }
            set { this.SetValue(IsManipulationAdornerVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether deleting a shape is allowed.  
        /// </summary>
        public bool AllowDelete
        {
            get { return (bool)this.GetValue(AllowDeleteProperty); }
            set { this.SetValue(AllowDeleteProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether cut-ing a shape and it's visualization is allowed. 
        /// </summary>
        public bool AllowCut
        {
            get { return (bool)this.GetValue(AllowCutProperty); }
            set { this.SetValue(AllowCutProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether copying to clipboard a shape and it's visualization is allowed.
        /// </summary>
        public bool AllowCopy
        {
            get { return (bool)this.GetValue(AllowCopyProperty); }
            set { this.SetValue(AllowCopyProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether pasting a shape and it's visualization is allowed. 
        /// </summary>
        public bool AllowPaste
        {
            get { return (bool)this.GetValue(AllowPasteProperty); }
            set { this.SetValue(AllowPasteProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="IGraphSource"/> object that will be used from the <see cref="Telerik.Windows.Controls.RadDiagram"/> control.
        /// </summary>
        public IGraphSource GraphSource
        {
            get { return (IGraphSource)this.GetValue(GraphSourceProperty); }
            set { this.SetValue(GraphSourceProperty, value); }
        }

        /// <summary>
        /// Gets the collection of <see cref="RadDiagramItem"/>s visualized by this control
        /// </summary>
        public DiagramItemCollection Items
        {
            get { return (DiagramItemCollection)this.GetValue(ItemsProperty); }
            private set { this.SetValue(ItemsPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the style of the adorner rectangle.
        /// </summary>

        public Style SelectionRectangleStyle
        {
            get { return (Style)this.GetValue(SelectionRectangleStyleProperty); }
            set { this.SetValue(SelectionRectangleStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the found property if the item is of type different from <see cref="IShape"/> or <see cref="IConnection"/>
        /// </summary>
        public string DisplayMemberPath
        {
            get { return (string)this.GetValue(DisplayMemberPathProperty); }
            set { this.SetValue(DisplayMemberPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplate for <see cref="Telerik.Windows.Diagrams.Core.IShape"/> instances.
        /// </summary>
        /// <seealso cref="ShapeTemplateSelector"/>
        public DataTemplate ShapeTemplate
        {
            get { return (DataTemplate)this.GetValue(ShapeTemplateProperty); }
            set { this.SetValue(ShapeTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplateSelector for <see cref="Telerik.Windows.Diagrams.Core.IShape"/> instances.
        /// </summary>
        public DataTemplateSelector ShapeTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(ShapeTemplateSelectorProperty); }
            set { this.SetValue(ShapeTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to visualize the edited <see cref="Telerik.Windows.Diagrams.Core.IShape"/> instances.
        /// </summary>
        /// <seealso cref="ShapeEditTemplateSelector"/>
        public DataTemplate ShapeEditTemplate
        {
            get { return (DataTemplate)this.GetValue(ShapeEditTemplateProperty); }
            set { this.SetValue(ShapeEditTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplateSelector used to visualize the edited <see cref="Telerik.Windows.Diagrams.Core.IShape"/> instances.
        /// </summary>
        /// <seealso cref="ShapeEditTemplate"/>
        public DataTemplateSelector ShapeEditTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(ShapeEditTemplateSelectorProperty); }
            set { this.SetValue(ShapeEditTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default Style of the <see cref="Telerik.Windows.Diagrams.Core.IShape"/> instances.
        /// </summary>
        /// <seealso cref="ShapeStyleSelector"/>
        public Style ShapeStyle
        {
            get { return (Style)this.GetValue(ShapeStyleProperty); }
            set { this.SetValue(ShapeStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default <see cref="ContainerShape"/> Style for the diagram.
        /// </summary>
        public Style ContainerShapeStyle
        {
            get { return (Style)this.GetValue(ContainerShapeStyleProperty); }
            set { this.SetValue(ContainerShapeStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default connector Style for all shapes in the diagram, unless specified otherwise for a single shape.
        /// </summary>
        public Style ConnectorStyle
        {
            get { return (Style)this.GetValue(ConnectorStyleProperty); }
            set { this.SetValue(ConnectorStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets StyleSelector for the <see cref="Telerik.Windows.Diagrams.Core.IShape"/> instances.
        /// </summary>
        public StyleSelector ShapeStyleSelector
        {
            get { return (StyleSelector)this.GetValue(ShapeStyleSelectorProperty); }
            set { this.SetValue(ShapeStyleSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplate for <see cref="Telerik.Windows.Diagrams.Core.IConnection"/> instances.
        /// </summary>
        /// <seealso cref="ConnectionTemplateSelector"/>
        public DataTemplate ConnectionTemplate
        {
            get { return (DataTemplate)this.GetValue(ConnectionTemplateProperty); }
            set { this.SetValue(ConnectionTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplateSelector for <see cref="Telerik.Windows.Diagrams.Core.IConnection"/> instances.
        /// </summary>
        public DataTemplateSelector ConnectionTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(ConnectionTemplateSelectorProperty); }
            set { this.SetValue(ConnectionTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to visualize the edited <see cref="Telerik.Windows.Diagrams.Core.IConnection"/> instances.
        /// </summary>
        /// <seealso cref="ConnectionEditTemplateSelector"/>
        public DataTemplate ConnectionEditTemplate
        {
            get { return (DataTemplate)this.GetValue(ConnectionEditTemplateProperty); }
            set { this.SetValue(ConnectionEditTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplateSelector used to visualize the edited <see cref="Telerik.Windows.Diagrams.Core.IConnection"/> instances.
        /// </summary>
        /// <seealso cref="ConnectionEditTemplate"/>
        public DataTemplateSelector ConnectionEditTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(ConnectionEditTemplateSelectorProperty); }
            set { this.SetValue(ConnectionEditTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default Style of the <see cref="Telerik.Windows.Diagrams.Core.IConnection"/> instances.
        /// </summary>
        /// <seealso cref="ConnectionStyleSelector"/>
        public Style ConnectionStyle
        {
            get { return (Style)this.GetValue(ConnectionStyleProperty); }
            set { this.SetValue(ConnectionStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets StyleSelector for the <see cref="Telerik.Windows.Diagrams.Core.IConnection"/> instances.
        /// </summary>
        public StyleSelector ConnectionStyleSelector
        {
            get { return (StyleSelector)this.GetValue(ConnectionStyleSelectorProperty); }
            set { this.SetValue(ConnectionStyleSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets <see cref="RectSelectionMode"/> that specifies which IShape objects are selected.
        /// </summary>
        public RectSelectionMode RectSelectionMode
        {
            get { return (RectSelectionMode)this.GetValue(RectSelectionModeProperty); }
            set { this.SetValue(RectSelectionModeProperty, value); }
        }

        /// <summary>
        /// Gets <see cref="IContainerGenerator"/> instance for the diagram.
        /// </summary>
        public IContainerGenerator<RadDiagramItem> ContainerGenerator
        {
            get { return this.containerGenerator; }
        }

        /// <summary>
        /// Gets the UndoRedo service.
        /// </summary>
        public IUndoRedoService UndoRedoService
        {
            get { return this.Services.UndoRedoService; }
        }

        /// <summary>
        /// Gets the IRoutingService.
        /// </summary>
        public IRoutingService RoutingService
        {
            get { return (this.ServiceLocator as IGraphServiceLocator).RoutingService; }
        }

        /// <summary>
        /// Gets a collection of the selected items.
        /// </summary>
        public IEnumerable<object> SelectedItems
        {
            get { return selectedItems; }
        }

        /// <summary>
        /// Gets the <see cref="IServiceLocator"/> used by the diagram.
        /// </summary>
        public IServiceLocator ServiceLocator
        {
            get { return this.controller.ServiceLocator; }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected index.
        /// </summary>
        /// <value>
        /// The selected index.
        /// </value>
        public int SelectedIndex
        {
            get { return (int)this.GetValue(SelectedIndexProperty); }
            set { this.SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Gets the bounds of the selected items.
        /// </summary>
        public Rect SelectionBounds
        {
            get { return this.AdornerService.AdornerBounds; }
        }

        /// <summary>
        /// Gets or sets the selection mode.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)this.GetValue(SelectionModeProperty); }
            set { this.SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the ItemInformationAdorner additional content is visible.
        /// </summary>
        public bool IsAdditionalContentVisible
        {
            get { return (bool)this.GetValue(IsAdditionalContentVisibleProperty); }
            private set { this.SetValue(IsAdditionalContentVisiblePropertyKey, value); }
        }

        /// <summary>
        /// Layouts the diagram using specific layouting algorithm.
        /// </summary>
        /// <param name="type">The type of the layouting algorithm.</param>
        /// <param name="settings">The params.</param>
        public void Layout(LayoutType type = default(LayoutType), object settings = null)
        {
            // The layout runs at once through the controller. LayoutAsync below only records the
            // request.
            this.controller.Layout(type, settings);
        }

        /// <summary>
        /// Schedules a layout with the specified algorithm and settings.
        /// </summary>
        public void LayoutAsync(LayoutType type = default(LayoutType), object settings = null)
        {
            // Only stores the request and raises a flag. Repeated calls before the layout runs
            // overwrite each other, so the last type and settings win.
            this.asyncLayoutType = type;
            this.asyncLayoutSettings = settings;
            this.shouldLayout = true;
        }

        /// <summary>
        /// Creates a new connection between shape and automatically adds it to the diagram.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <seealso cref="AddGlidingConnection"/>
        /// <seealso cref="AddConnection(IShape, IShape, string, string, bool)"/>
        /// <seealso cref="AddConnection(IShape, IShape, string, bool)"/>
        /// <returns>The new connection.</returns>
        public IConnection AddConnection(IShape source, IShape target, bool isUndoable = false)
        {
            // An end uses the Gliding connector when its shape already has one, and Auto
            // otherwise. A null shape also gets Auto, because this overload does not switch
            // connectors itself.
            var sourceConnectorPosition = source != null && source.Connectors.Contains(ConnectorPosition.Gliding) ? ConnectorPosition.Gliding : ConnectorPosition.Auto;
            var targetConnectorPosition = target != null && target.Connectors.Contains(ConnectorPosition.Gliding) ? ConnectorPosition.Gliding : ConnectorPosition.Auto;
            return AddConnection(source, target, sourceConnectorPosition, targetConnectorPosition, isUndoable);
        }

        /// <summary>
        /// Adds a gliding connection - using this method will: 
        /// 1) Switch two <see cref="RadDiagramShape"/> from their original connectors to the Gliding connector - meaning that they can't be have connections without sending that as parameter.
        /// 2) Adds a gliding connection between the two shapes.
        /// </summary>
        /// <param name="source">The source shape which needs to switch to the Gliding connector.</param>
        /// <param name="target">The target shape which needs to switch to the Gliding connector.</param>
        /// <returns>Gliding connection that connects the <paramref name="source"/> and <paramref name="target"/> shape</returns>
        /// <seealso cref="AddConnection(IShape, IShape, bool)"/>
        /// <seealso cref="AddConnection(IShape, IShape, string, bool)"/>
        /// <seealso cref="AddConnection(IShape, IShape, string, string, bool)"/>
        public IConnection AddGlidingConnection(IShape source, IShape target, bool isUndoable = false)
        {
            // Both ends must be RadDiagramShapeBase instances, since the connector flags below
            // exist only there. Any other shape type, including null, ends in the exception at the
            // bottom.
            var sourceAsRadDiagramShape = source as RadDiagramShapeBase;
            var targetAsRadDiagramShape = target as RadDiagramShapeBase;
            if (sourceAsRadDiagramShape != null && targetAsRadDiagramShape != null)
            {
                if (source.Connectors != null)
                {
                    // Gliding and custom connectors are excluded here. Only a shape that still has
                    // regular connectors and already has links cannot switch, because switching
                    // would leave those links without their connectors.
                    var connectors = source.Connectors.Where(c => c.Name != ConnectorPosition.Gliding && !ConnectorPosition.IsCustom(c)).ToArray();
                    if (connectors.Any() && (source.IncomingLinks.Any() || source.OutgoingLinks.Any()))
                    {
                        throw new ArgumentException(string.Format(Diagrams.Properties.ExceptionResources.SwitchToGlidingButAlreadyHasConnections, "source"));
                    }
                }

                if (target.Connectors != null)
                {
                    var connectors = target.Connectors.Where(c => c.Name != ConnectorPosition.Gliding && !ConnectorPosition.IsCustom(c)).ToArray();
                    if (connectors.Any() && (target.IncomingLinks.Any() || target.OutgoingLinks.Any()))
                    {
                        throw new ArgumentException(string.Format(Diagrams.Properties.ExceptionResources.SwitchToGlidingButAlreadyHasConnections, "target"));
                    }
                }

                // The flags are changed only after both checks have passed. If the target fails
                // its check, the source is left as it was.
                sourceAsRadDiagramShape.UseDefaultConnectors = false;
                sourceAsRadDiagramShape.UseGlidingConnector = true;

                targetAsRadDiagramShape.UseDefaultConnectors = false;
                targetAsRadDiagramShape.UseGlidingConnector = true;

                // Both shapes now carry the Gliding connector, so the overload below finds it and
                // needs no further switching.
                return AddConnection(source, target, ConnectorPosition.Gliding, ConnectorPosition.Gliding, isUndoable);
            }

            // Reached only when either shape is not a RadDiagramShapeBase. The same message is
            // reused here without naming an end.
            throw new ArgumentException(Diagrams.Properties.ExceptionResources.SwitchToGlidingButAlreadyHasConnections);
        }

        /// <summary>
        /// Adds as same connector position for both shapes. 
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="connectorsPosition">The connectors position.</param>
        /// <param name="isUndoable">if set to <c>true</c> [is undoable].</param>
        /// <returns></returns>
        /// <seealso cref="AddConnection(IShape, IShape, bool)"/>
        /// <seealso cref="AddConnection(IShape, IShape, string, string, bool)"/>
        /// <seealso cref="AddGlidingConnection"/>
        public IConnection AddConnection(IShape source, IShape target, string connectorsPosition, bool isUndoable = false)
        {
            return this.AddConnection(source, target, connectorsPosition, connectorsPosition, isUndoable);
        }

        /// <summary>
        /// Creates a new connection between shape and automatically adds it to the diagram.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="sourceConnector">The position name of the connector of the source shape.</param>
        /// <param name="targetConnector">The position name of the connector of the target shape.</param>
        /// <seealso cref="AddConnection(IShape, IShape, bool)"/>
        /// <seealso cref="AddConnection(IShape, IShape, string, bool)"/>
        /// <seealso cref="AddGlidingConnection"/>
        /// <returns>The new connection.</returns>
        public IConnection AddConnection(IShape source, IShape target, string sourceConnector, string targetConnector, bool isUndoable = false)
        {
            if (source != null)
            {
                // A shape currently using the Gliding connector is moved back to its default
                // connectors when a different connector name is requested for it.
                if (source.Connectors.Contains(ConnectorPosition.Gliding) &&
                    sourceConnector != ConnectorPosition.Gliding)
                {
                    RadDiagramShape.AttemptToSetDefaultConnector(source);
                }

                // The reverse case: a Gliding end is requested on a shape that lacks the
                // connector, so the shape is switched to it first.
                if (sourceConnector == ConnectorPosition.Gliding && !source.Connectors.Contains(ConnectorPosition.Gliding))
                {
                    RadDiagramShape.AttemptToSetGlidingConnector(source);
                }
            }

            if (target != null)
            {
                if (target.Connectors.Contains(ConnectorPosition.Gliding) &&
                    targetConnector != ConnectorPosition.Gliding)
                {
                    RadDiagramShape.AttemptToSetDefaultConnector(target);
                }

                if (targetConnector == ConnectorPosition.Gliding && !target.Connectors.Contains(ConnectorPosition.Gliding))
                {
                    RadDiagramShape.AttemptToSetGlidingConnector(target);
                }
            }

            // The connector positions are assigned after creation, and only for ends that have a
            // shape. A null end keeps whatever the controller gave it. A null connection is
            // returned as is.
            var connection = this.controller.CreateConnection(source, target, isUndoable);
            if (connection != null)
            {
                if (source != null)
                {
                    connection.SourceConnectorPosition = sourceConnector;
                }

                if (target != null)
                {
                    connection.TargetConnectorPosition = targetConnector;
                }
            }

            return connection;
        }

        /// <summary>
        /// Adds the connection between the specified points.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="isUndoable">if set to <c>true</c> [is undoable].</param>
        /// <returns></returns>
        public IConnection AddConnection(Point startPoint, Point endPoint, bool isUndoable = false)
        {
            // The container is generated with no source and no target, so the connection floats
            // and is placed only by its two points.
            var radDiagramItem = this.containerGenerator.GenerateConnectionContainer(null, null);
            var connectionItem = radDiagramItem as IConnection;

            // If the generated container is not an IConnection, no points are set, and null is
            // passed on and returned.
            if (connectionItem != null)
            {
                connectionItem.StartPoint = startPoint;
                connectionItem.EndPoint = endPoint;
            }

            this.AddConnection(connectionItem, isUndoable);
            return connectionItem;
        }

        /// <summary>
        /// Adds the specified connection to the diagram.
        /// </summary>
        /// <param name="connection">The connection to be added.</param>
        /// <returns>The added connection.</returns>
        public IConnection AddConnection(IConnection connection, bool isUndoable = false)
        {
            controller.AddConnection(connection, isUndoable);
            return connection;
        }

        /// <summary>
        /// Adds a new <see cref="Telerik.Windows.Diagrams.Core.IShape" /> with the specified content to the diagram.
        /// </summary>
        /// <param name="content" />
        /// <param name="geometry">The geometry.</param>
        /// <returns>The new shape</returns>
        public IShape AddShape(object content, Geometry geometry = null, Point? position = null, bool isUndoable = false)
        {
            // The geometry is applied only when the created shape is a RadDiagramShape. Passing
            // null still overwrites the geometry with null.
            var shape = this.controller.AddShape(content, isUndoable);
            var diagramShape = shape as RadDiagramShape;
            if (diagramShape != null)
            {
                diagramShape.Geometry = geometry;
            }

            // Without a position, the shape keeps whatever position the controller assigned it.
            if (position.HasValue)
            {
                shape.Position = position.Value;
            }

            return shape;
        }
    }
}
