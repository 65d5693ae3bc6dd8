using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.AutomationPeers;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Controls.Diagrams.ToolServices;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    using Diagrams;

    /// <summary>
    /// Represents a diagram control that hosts shapes and connections.
    /// </summary>
    [TemplatePart(Name = PartItemsHost, Type = typeof(Panel))]
    [TemplatePart(Name = PartSelectionRectangle, Type = typeof(Rectangle))]
    [TemplatePart(Name = PartManipulationAdorner, Type = typeof(ManipulationAdorner))]
    [TemplatePart(Name = PartDrawingAdorner, Type = typeof(DrawingAdorner))]
    [TemplatePart(Name = PartMainPanel, Type = typeof(Panel))]
    [TemplatePart(Name = PartItemInformationAdorner, Type = typeof(ItemInformationAdorner))]
    [TemplatePart(Name = PartAlignmentAdorner, Type = typeof(AlignmentAdorner))]
    [TemplatePart(Name = PartBackPanel, Type = typeof(Panel))]
    [ContentProperty("Items")]
    [Themable]
    public partial class RadDiagram : Control, ISupportContainerGenerator<RadDiagramItem>, IThemable, IGraphInternal, IGraph, ISerializable, ISupportManipulation
    {
        private const string PartItemsHost = "ItemsHost";
        private const string PartSelectionRectangle = "SelectionRectangle";
        private const string PartManipulationAdorner = "ManipulationAdorner";
        private const string PartDrawingAdorner = "DrawingAdorner";
        private const string PartConnectionManipulationAdorner = "ConnectionManipulationAdorner";
        private const string PartGroupsAdorner = "GroupsAdorner";
        private const string PartBackgroundGrid = "BackgroundGrid";
        private const string PartBackgroundPageGrid = "BackgroundPageGrid";
        private const string PartMainPanel = "MainPanel";
        private const string PartItemInformationAdorner = "ItemInformationAdorner";
        private const string PartAlignmentAdorner = "AlignmentAdorner";
        private const string PartBackPanel = "BackPanel";
        private const string HorizontalScrollbar = "HorizontalScrollbar";
        private const string VerticalScrollbar = "VerticalScrollbar";
        private const int InflateValue = 7;

        private bool isScrollbarValueChanging;
        private bool suppressScrollBarValueChanged;

        private readonly GenericContainerGenerator<RadDiagramItem> containerGenerator;
        private readonly GraphController controller;
        private readonly DiagramTransformationService transformationService;
        private AlignmentAdorner alignmentAdorner;
        private DiagramSurface itemsHost;
        private Rectangle rectangleSelectionVisual;
        private ManipulationAdorner manipulationAdorner;
        private DrawingAdorner drawingAdorner;
        private ConnectionManipulationAdorner connectionManipulationAdorner;
        private GroupsAdorner groupsAdorner;
        private ItemInformationAdorner itemInformationAdorner;
        private Panel mainPanel;
        private ScrollBar horizontalScrollbar;
        private ScrollBar verticalScrollbar;
        private Point lastMouseDownPoint;
        private Point lastMouseMovePoint;
        private ShapeCollection readonlyShapes;
        private ConnectionCollection readonlyConnections;
        private IConnector activeConnector;
        private bool isMouseCaptured;
        private bool isItemsChangingFromGraphSource;
        private bool isDiagramClicked;
        private bool isItemsCollectionChanged;
        private bool isLoaded;
        private bool isItemSelected;
        private Rect viewport;
        private bool connectorActivating;
        private LayoutType asyncLayoutType;
        private object asyncLayoutSettings;
        private bool shouldLayout;

        private bool isZoomProcessingInProgress;
        private bool isPanProcessingInProgress;
        private bool suppressViewportUpdate;

        /// <summary>
        /// Identifies the <see cref="ConnectionBridgeProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectionBridgeProperty = DependencyProperty.Register("ConnectionBridge", typeof(BridgeType), typeof(RadDiagram), new PropertyMetadata(BridgeType.None, OnBridgesPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RouteConnectionsProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RouteConnectionsProperty = DependencyProperty.Register("RouteConnections", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(false, OnRoutingPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ConnectionRoundedCornersProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectionRoundedCornersProperty = DependencyProperty.Register("ConnectionRoundedCorners", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true, OnCornerRoundingPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="PositionProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(Point), typeof(RadDiagram), new PropertyMetadata(new Point(), OnPositionPropertyChanged, OnPositionPropertyCoerced));

        /// <summary>
        /// Identifies the <see cref="ZoomProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(RadDiagram), new PropertyMetadata(1.0, OnZoomPropertyChanged, OnZoomPropertyCoerced));

        /// <summary>
        /// Identifies the <see cref="RectSelectionModeProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RectSelectionModeProperty = DependencyProperty.Register("RectSelectionMode", typeof(RectSelectionMode), typeof(RadDiagram), new PropertyMetadata(RectSelectionMode.Intersects));

        /// <summary>
        /// Identifies the <see cref="SelectionRectangleStyleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionRectangleStyleProperty = DependencyProperty.Register("SelectionRectangleStyle", typeof(Style), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="GraphSourceProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GraphSourceProperty = DependencyProperty.Register("GraphSource", typeof(IGraphSource), typeof(RadDiagram), new PropertyMetadata((object)null, (sender, e) => ((RadDiagram)sender).OnGraphSourcePropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="DisplayMemberPathProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(String), typeof(RadDiagram), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ShapeTemplateProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShapeTemplateProperty = DependencyProperty.Register("ShapeTemplate", typeof(DataTemplate), typeof(RadDiagram), new PropertyMetadata(null, (sender, e) => ((RadDiagram)sender).OnTemplateChanged(e)));

        /// <summary>
        /// Identifies the <see cref="ShapeTemplateSelectorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShapeTemplateSelectorProperty = DependencyProperty.Register("ShapeTemplateSelector", typeof(DataTemplateSelector), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="ShapeEditTemplateProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShapeEditTemplateProperty = DependencyProperty.Register("ShapeEditTemplate", typeof(DataTemplate), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="ShapeEditTemplateSelectorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShapeEditTemplateSelectorProperty = DependencyProperty.Register("ShapeEditTemplateSelector", typeof(DataTemplateSelector), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="ShapeStyleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShapeStyleProperty = DependencyProperty.Register("ShapeStyle", typeof(Style), typeof(RadDiagram), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ContainerShapeStyleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContainerShapeStyleProperty = DependencyProperty.Register("ContainerShapeStyle", typeof(Style), typeof(RadDiagram), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ConnectorStyleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectorStyleProperty = DependencyProperty.Register("ConnectorStyle", typeof(Style), typeof(RadDiagram), new PropertyMetadata(null, (sender, e) => ((RadDiagram)sender).UpdateShapesConnectorStyle((Style)e.NewValue, (Style)e.OldValue)));

        /// <summary>
        /// Identifies the <see cref="ShapeStyleSelectorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShapeStyleSelectorProperty = DependencyProperty.Register("ShapeStyleSelector", typeof(StyleSelector), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="ConnectionTemplateProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectionTemplateProperty = DependencyProperty.Register("ConnectionTemplate", typeof(DataTemplate), typeof(RadDiagram), new PropertyMetadata(null, (sender, e) => ((RadDiagram)sender).OnTemplateChanged(e)));

        /// <summary>
        /// Identifies the <see cref="ConnectionTemplateSelectorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectionTemplateSelectorProperty = DependencyProperty.Register("ConnectionTemplateSelector", typeof(DataTemplateSelector), typeof(RadDiagram), new PropertyMetadata((sender, e) => ((RadDiagram)sender).OnTemplateSelectorChanged(e)));

        /// <summary>
        /// Identifies the <see cref="ConnectionEditTemplateProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectionEditTemplateProperty = DependencyProperty.Register("ConnectionEditTemplate", typeof(DataTemplate), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="ConnectionEditTemplateSelectorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectionEditTemplateSelectorProperty = DependencyProperty.Register("ConnectionEditTemplateSelector", typeof(DataTemplateSelector), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="ConnectionStyleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectionStyleProperty = DependencyProperty.Register("ConnectionStyle", typeof(Style), typeof(RadDiagram), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ConnectionStyleSelectorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectionStyleSelectorProperty = DependencyProperty.Register("ConnectionStyleSelector", typeof(StyleSelector), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="ActiveToolProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveToolProperty = DependencyProperty.Register("ActiveTool", typeof(MouseTool), typeof(RadDiagram), new PropertyMetadata(MouseTool.PointerTool, (sender, e) => ((RadDiagram)sender).OnActiveToolPropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="SnapXProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SnapXProperty = DependencyProperty.Register("SnapX", typeof(int), typeof(RadDiagram), new PropertyMetadata(15));

        /// <summary>
        /// Identifies the <see cref="SnapYProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SnapYProperty = DependencyProperty.Register("SnapY", typeof(int), typeof(RadDiagram), new PropertyMetadata(15));

        /// <summary>
        /// Identifies the <see cref="IsSnapToGridEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSnapToGridEnabledProperty = DependencyProperty.Register("IsSnapToGridEnabled", typeof(bool), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="IsSnapToItemsEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSnapToItemsEnabledProperty = DependencyProperty.Register("IsSnapToItemsEnabled", typeof(bool), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="IsResizingEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsResizingEnabledProperty = DependencyProperty.Register("IsResizingEnabled", typeof(bool), typeof(RadDiagram), new PropertyMetadata(true, (sender, e) => ((RadDiagram)sender).OnIsResizingEnabledPropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="IsRotationEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRotationEnabledProperty = DependencyProperty.Register("IsRotationEnabled", typeof(bool), typeof(RadDiagram), new PropertyMetadata(true, (sender, e) => ((RadDiagram)sender).OnIsRotationEnabledPropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="IsBackgroundSurfaceVisibleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBackgroundSurfaceVisibleProperty = DependencyProperty.Register("IsBackgroundSurfaceVisible", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true, (sender, e) => ((RadDiagram)sender).OnIsBackgroundSurfaceVisibleChanged(e)));

        /// <summary>
        /// Identifies the <see cref="IsInformationAdornerVisibleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInformationAdornerVisibleProperty = DependencyProperty.Register("IsInformationAdornerVisible", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true, (sender, e) => ((RadDiagram)sender).OnIsInformationAdornerChanged(e)));

        /// <summary>
        /// Identifies the <see cref="IsEditableProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(RadDiagram), null);

        /// <summary>
        /// Identifies the <see cref="IsDraggingEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggingEnabledProperty = DependencyProperty.Register("IsDraggingEnabled", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true, (sender, e) => ((RadDiagram)sender).OnIsDraggingEnabledPropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="IsPanEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPanEnabledProperty = DependencyProperty.Register("IsPanEnabled", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsZoomEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsZoomEnabledProperty = DependencyProperty.Register("IsZoomEnabled", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsConnectorsManipulationEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsConnectorsManipulationEnabledProperty = DependencyProperty.Register("IsConnectorsManipulationEnabled", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true, (sender, e) => ((RadDiagram)sender).OnConnectorsManipulationEnabledPropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="IsManipulationAdornerVisibleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsManipulationAdornerVisibleProperty = DependencyProperty.Register("IsManipulationAdornerVisible", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true, (sender, e) => ((RadDiagram)sender).OnIsManipulationAdornerVisiblePropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="AllowDeleteProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowDeleteProperty = DependencyProperty.Register("AllowDelete", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="AllowCutProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowCutProperty = DependencyProperty.Register("AllowCut", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="AllowCopyProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowCopyProperty = DependencyProperty.Register("AllowCopy", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="AllowPasteProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowPasteProperty = DependencyProperty.Register("AllowPaste", typeof(Boolean), typeof(RadDiagram), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="GroupStyleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupStyleProperty = DependencyProperty.Register("GroupStyle", typeof(Style), typeof(RadDiagram), new PropertyMetadata((sender, e) => ((RadDiagram)sender).OnGroupStylePropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="SelectedIndexProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(RadDiagram), new PropertyMetadata(-1, (sender, e) => ((RadDiagram)sender).OnSelectedIndexPropertyChanged(e)));

        /// <summary>
        /// Identifies the <see cref="SelectedItemProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(RadDiagram), new PropertyMetadata(null, null, CoerceSelectedItem));

        /// <summary>
        /// Identifies the <see cref="SelectionModeProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(Telerik.Windows.Diagrams.Core.SelectionMode), typeof(RadDiagram), new PropertyMetadata(Telerik.Windows.Diagrams.Core.SelectionMode.Extended, (sender, e) => ((RadDiagram)sender).OnSelectionModePropertyChanged(e)));

        /// <summary>
        ///Identifies the <see cref="SupportTouchGesturesProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SupportTouchGesturesProperty = DependencyProperty.Register("SupportTouchGestures", typeof(bool), typeof(RadDiagram), new PropertyMetadata((sender, e) => ((RadDiagram)sender).OnSupportTouchGesturesPropertyChanged(e)));

        /// <summary>
        /// Identifies the AutoLayout dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoLayoutProperty = DependencyProperty.Register("AutoLayout", typeof(bool), typeof(RadDiagram), new PropertyMetadata(false));

        /// <summary>
        /// Repository for items used as shapes or connections.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty;

        /// <summary>
        /// Identifies the Viewport dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty;

        /// <summary>
        /// Identifies the <see cref="IsAdditionalContentVisibleProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAdditionalContentVisibleProperty;

        private static readonly DependencyPropertyKey ItemsPropertyKey;
        private static readonly DependencyPropertyKey ViewportPropertyKey;
        private static readonly DependencyPropertyKey IsAdditionalContentVisiblePropertyKey;

        /// <summary>
        /// Identifies the Deserialized routed event.
        /// </summary>
        public static readonly RoutedEvent DeserializedEvent = null;

        /// <summary>
        /// Identifies the Serialized routed event.
        /// </summary>
        public static readonly RoutedEvent SerializedEvent = null;

        /// <summary>
        /// Identifies the ShapeClicked routed event.
        /// </summary>
        public static readonly RoutedEvent ShapeClickedEvent = null;

        /// <summary>
        /// Identifies the ShapeDoubleClicked routed event.
        /// </summary>
        public static readonly RoutedEvent ShapeDoubleClickedEvent = null;

        /// <summary>
        /// Occurs when the Items collection is changed.
        /// </summary>
        public static readonly RoutedEvent ItemsChangedEvent = null;

        /// <summary>
        /// Occurs before the Items collection is changed.
        /// </summary>
        public static readonly RoutedEvent ItemsChangingEvent = null;

        /// <summary>
        /// Occurs when the Groups are changed.
        /// </summary>
        public static readonly RoutedEvent GroupsChangedEvent = null;

        /// <summary>
        /// Occurs when a shape is serialized.
        /// </summary>
        public static readonly RoutedEvent ShapeSerializedEvent;

        /// <summary>
        /// Occurs after the metadata is serialized.
        /// </summary>
        public static readonly RoutedEvent MetadataSerializedEvent;

        /// <summary>
        /// Occurs after the metadata is deserialized.
        /// </summary>
        public static readonly RoutedEvent MetadataDeserializedEvent;

        /// <summary>
        /// Occurs when shape is deserialized.
        /// </summary>
        public static readonly RoutedEvent ShapeDeserializedEvent = null;

        /// <summary>
        /// Occurs when a connection is Serialized.
        /// </summary>
        public static readonly RoutedEvent ConnectionSerializedEvent = null;

        /// <summary>
        /// Occurs when a connection is Deserialized.
        /// </summary>
        public static readonly RoutedEvent ConnectionDeserializedEvent = null;

        /// <summary>
        /// Occurs when a command is executed.
        /// </summary>
        public static readonly RoutedEvent CommandExecutedEvent;

        /// <summary>
        /// Occurs when the shapes is about to be resized.
        /// </summary>
        public static readonly RoutedEvent PreviewResizeEvent = null;

        /// <summary>
        /// Occurs after the shape or shapes are resized.
        /// </summary>
        public static readonly RoutedEvent ResizeEvent = null;

        /// <summary>
        /// Occurs when the shape is about to be dragged.
        /// </summary>
        public static readonly RoutedEvent PreviewDragEvent = null;

        /// <summary>
        /// Occurs when the diagram is about to be panned.
        /// </summary>
        public static readonly RoutedEvent PreviewPanEvent = null;

        /// <summary>
        /// Occurs after the diagram is panned.
        /// </summary>
        public static readonly RoutedEvent PanEvent = null;

        /// <summary>
        /// Occurs when the shape is about to be rotated.
        /// </summary>
        public static readonly RoutedEvent PreviewRotateEvent = null;

        /// <summary>
        /// Occurs after the shapes are rotated.
        /// </summary>
        public static readonly RoutedEvent RotateEvent = null;

        /// <summary>
        /// Occurs while items in the diagram are dragged.
        /// </summary>
        public static readonly RoutedEvent DragEvent = null;

        /// <summary>
        /// Occurs when the diagram is selected.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent = null;

        /// <summary>
        /// Occurs when the diagram is unselected.
        /// </summary>
        public static readonly RoutedEvent UnselectedEvent = null;

        /// <summary>
        /// Occurs when the diagram is selected or unselected.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = null;

        /// <summary>
        /// Occurs when the diagram is about to change its selection.
        /// </summary>
        public static readonly RoutedEvent PreviewSelectionChangedEvent = null;

        /// <summary>
        /// Occurs when the PositionProperty is changed.
        /// </summary>
        public static readonly RoutedEvent PositionChangedEvent = null;

        /// <summary>
        /// Occurs when the diagram is about to zoom in or out.
        /// </summary>
        public static readonly RoutedEvent PreviewZoomEvent = null;

        /// <summary>
        /// Occurs when the diagram is zoomed in or out.
        /// </summary>
        public static readonly RoutedEvent ZoomChangedEvent = null;

        /// <summary>
        /// Occurs when the connection manipulation is completed.
        /// </summary>
        public static readonly RoutedEvent ConnectionManipulationCompletedEvent = null;

        /// <summary>
        /// Occurs when the connection manipulation is started.
        /// </summary>
        public static readonly RoutedEvent ConnectionManipulationStartedEvent = null;
        
        /// <summary>
        /// Occurs after the diagram is loaded and the layout has been completed.
        /// </summary>
        public static readonly RoutedEvent DiagramLayoutCompletedEvent;

        /// <summary>
        /// Occurs when the content of a shape or a connection is requested and the content is not visible.
        /// </summary>
        public static readonly RoutedEvent PreviewAdditionalContentActivatedEvent = null;

        /// <summary>
        /// Occurs after the additional content of a shape or a connection is activated.
        /// </summary>
        public static readonly RoutedEvent AdditionalContentActivatedEvent = null;

        /// <summary>
        /// Occurs when the visual children of the diagram are changed.
        /// </summary>
        public event EventHandler VisualChildrenChanged;

        /// <summary>
        /// Occurs when the Items collection is changed.
        /// </summary>
        public event EventHandler<DiagramItemsChangedEventArgs> ItemsChanged
        {
            add
            {
                this.AddHandler(ItemsChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ItemsChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs before the Items collection is changed.
        /// </summary>
        public event EventHandler<DiagramItemsChangingEventArgs> ItemsChanging
        {
            add
            {
                this.AddHandler(ItemsChangingEvent, value);
            }
            remove
            {
                this.RemoveHandler(ItemsChangingEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the Groups are changed.
        /// </summary>
        public event EventHandler<DiagramItemsChangedEventArgs> GroupsChanged
        {
            add
            {
                this.AddHandler(GroupsChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(GroupsChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the diagram is deserialized.
        /// </summary>
        public event RadRoutedEventHandler Deserialized
        {
            add
            {
                this.AddHandler(DeserializedEvent, value);
            }
            remove
            {
                this.RemoveHandler(DeserializedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the diagram is serialized.
        /// </summary>
        public event RadRoutedEventHandler Serialized
        {
            add
            {
                this.AddHandler(SerializedEvent, value);
            }
            remove
            {
                this.RemoveHandler(SerializedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a shape is clicked.
        /// </summary>
        public event EventHandler<ShapeRoutedEventArgs> ShapeClicked
        {
            add
            {
                this.AddHandler(ShapeClickedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ShapeClickedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a shape is double clicked.
        /// </summary>
        public event EventHandler<ShapeRoutedEventArgs> ShapeDoubleClicked
        {
            add
            {
                this.AddHandler(ShapeDoubleClickedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ShapeDoubleClickedEvent, value);
            }
        }

        /// <summary>
        /// Occurs after the metadata is serialized.
        /// </summary>
        public event EventHandler<DiagramSerializationRoutedEventArgs> MetadataSerialized
        {
            add
            {
                this.AddHandler(MetadataSerializedEvent, value);
            }
            remove
            {
                this.RemoveHandler(MetadataSerializedEvent, value);
            }
        }

        /// <summary>
        /// Occurs after the metadata is deserialized.
        /// </summary>
        public event EventHandler<DiagramSerializationRoutedEventArgs> MetadataDeserialized
        {
            add
            {
                this.AddHandler(MetadataDeserializedEvent, value);
            }
            remove
            {
                this.RemoveHandler(MetadataDeserializedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a shape is serialized.
        /// </summary>
        public event EventHandler<ShapeSerializationRoutedEventArgs> ShapeSerialized
        {
            add
            {
                this.AddHandler(ShapeSerializedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ShapeSerializedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a shape is deserialized.
        /// </summary>
        public event EventHandler<ShapeSerializationRoutedEventArgs> ShapeDeserialized
        {
            add
            {
                this.AddHandler(ShapeDeserializedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ShapeDeserializedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a connection is serialized.
        /// </summary>
        public event EventHandler<ConnectionSerializationRoutedEventArgs> ConnectionSerialized
        {
            add
            {
                this.AddHandler(ConnectionSerializedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ConnectionSerializedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a connection is deserialized.
        /// </summary>
        public event EventHandler<ConnectionSerializationRoutedEventArgs> ConnectionDeserialized
        {
            add
            {
                this.AddHandler(ConnectionDeserializedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ConnectionDeserializedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a command is executed.
        /// </summary>
        public event EventHandler<CommandRoutedEventArgs> CommandExecuted
        {
            add
            {
                this.AddHandler(CommandExecutedEvent, value);
            }
            remove
            {
                this.RemoveHandler(CommandExecutedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the shapes are about to be resized.
        /// </summary>
        public event EventHandler<ResizeRoutedEventArgs> PreviewResize
        {
            add
            {
                this.AddHandler(PreviewResizeEvent, value);
            }
            remove
            {
                this.RemoveHandler(PreviewResizeEvent, value);
            }
        }

        /// <summary>
        /// Occurs after the shapes are resized.
        /// </summary>
        public event EventHandler<ResizeRoutedEventArgs> Resize
        {
            add
            {
                this.AddHandler(ResizeEvent, value);
            }
            remove
            {
                this.RemoveHandler(ResizeEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the diagram is about to be panned.
        /// </summary>
        public event EventHandler<PositionChangedRoutedEventArgs> PreviewPan
        {
            add
            {
                this.AddHandler(PreviewPanEvent, value);
            }
            remove
            {
                this.RemoveHandler(PreviewPanEvent, value);
            }
        }

        /// <summary>
        /// Occurs after the diagram is panned.
        /// </summary>
        public event EventHandler<PositionChangedRoutedEventArgs> Pan
        {
            add
            {
                this.AddHandler(PanEvent, value);
            }
            remove
            {
                this.RemoveHandler(PanEvent, value);
            }
        }

        /// <summary>
        /// Occurs while items in the diagram are dragged.
        /// </summary>
        public event EventHandler<DragRoutedEventArgs> Drag
        {
            add
            {
                this.AddHandler(DragEvent, value);
            }
            remove
            {
                this.RemoveHandler(DragEvent, value);
            }
        }

        /// <summary>
        /// Occurs when items are about to be dragged.
        /// </summary>
        public event EventHandler<DragRoutedEventArgs> PreviewDrag
        {
            add
            {
                this.AddHandler(PreviewDragEvent, value);
            }
            remove
            {
                this.RemoveHandler(PreviewDragEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the shapes are about to be rotated.
        /// </summary>
        public event EventHandler<RadRoutedEventArgs> PreviewRotate
        {
            add
            {
                this.AddHandler(PreviewRotateEvent, value);
            }
            remove
            {
                this.RemoveHandler(PreviewRotateEvent, value);
            }
        }

        private ScrollBarVisibility HorizontalScrollbarVisibility
        {
            get
            {
                return System.Windows.Controls.ScrollViewer.GetHorizontalScrollBarVisibility(this);
            }
        }

        private ScrollBarVisibility VerticalScrollbarVisibility
        {
            get
            {
                return System.Windows.Controls.ScrollViewer.GetVerticalScrollBarVisibility(this);
            }
        }

        /// <summary>
        /// Recomputes the scrollbar range and thumb from the items' bounds and the viewport. When
        /// both scrollbars are Hidden or Disabled, only their visibility is refreshed and their
        /// range is left as it was.
        /// </summary>
        void IGraphInternal.UpdateScrollbars()
        {
            if (((this.HorizontalScrollbarVisibility == ScrollBarVisibility.Hidden) || (this.HorizontalScrollbarVisibility == ScrollBarVisibility.Disabled))
                && ((this.VerticalScrollbarVisibility == ScrollBarVisibility.Hidden) || (this.VerticalScrollbarVisibility == ScrollBarVisibility.Disabled)))
            {
                this.UpdateScrollBarVisibility();
            }
            else
            {
                // Setting Minimum, Maximum or Value below can raise ValueChanged. This flag keeps
                // those events from feeding back into Position while the bars are rebuilt, and the
                // flag is cleared again at the end of this branch.
                this.suppressScrollBarValueChanged = true;

                Rect bounds = this.CalculateEnclosingBounds(true, true);

                // Rect.Empty is returned when there is nothing to enclose. With no items, the bars
                // get Maximum 0 instead of a range built from an empty rect.
                if (bounds != Rect.Empty)
                {
                    // The viewport is added to the union so the scroll range always covers the
                    // visible area, even when every item lies inside it or the view has panned
                    // into empty space.
                    bounds = Utils.Union(bounds, this.Viewport);
                    this.UpdateScrollBarDimensions(bounds);
                    // While a drag on a scrollbar is moving Position, the thumb already has the
                    // user's value. Writing the viewport's top-left back into it here would fight
                    // that drag.
                    if (!this.isScrollbarValueChanging)
                    {
                        this.UpdateScrollBarValues(this.Viewport.TopLeft);
                    }
                }
                else
                {
                    if (this.horizontalScrollbar != null)
                    {
                        this.horizontalScrollbar.Maximum = 0;
                    }

                    if (this.verticalScrollbar != null)
                    {
                        this.verticalScrollbar.Maximum = 0;
                    }
                }
                // Visibility is decided after the range and value are set, because the Auto case
                // compares the bar's Value with its Minimum and Maximum.
                this.UpdateScrollBarVisibility();

                this.suppressScrollBarValueChanged = false;
            }
        }

        /// <summary>
        /// Turns a vertical scrollbar move into a pan. Scrollbar values are in diagram units and
        /// Position is in screen units, so the difference is scaled by Zoom. The sign is reversed
        /// because moving the thumb down moves the content up.
        /// </summary>
        private void OnVerticalScrollbarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.suppressScrollBarValueChanged)
            {
                return;
            }

            // For example, a thumb move from 100 to 130 at Zoom 2 gives (100 - 130) * 2 = -60, so
            // Position.Y drops by 60.
            double value = (e.OldValue - e.NewValue) * Zoom;

            // This flag tells UpdateScrollbars, which runs again when Position changes, not to
            // write the viewport back into the scrollbar values during this user-driven change.
            this.isScrollbarValueChanging = true;
            this.Position = new Point(this.Position.X, this.Position.Y + value);
            this.isScrollbarValueChanging = false;
        }

        /// <summary>
        /// Does the same as the vertical handler on the X axis. A thumb move from 0 to 50 at Zoom
        /// 0.5 shifts Position.X by -25.
        /// </summary>
        private void OnHorizontalScrollbarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.suppressScrollBarValueChanged)
            {
                return;
            }

            this.isScrollbarValueChanging = true;
            double value = (e.OldValue - e.NewValue) * Zoom;

            this.Position = new Point(this.Position.X + value, this.Position.Y);
            this.isScrollbarValueChanging = false;
        }

        /// <summary>
        /// The scroll range runs from the left or top of the bounds to the far edge minus the
        /// viewport size. This way the thumb's Value is the viewport's top-left when the bar sits
        /// at its end.
        /// </summary>
        private void UpdateScrollBarDimensions(Rect rect)
        {
            // For example, bounds from 0 to 1000 wide with an 800-wide viewport give a horizontal
            // range of 0 to 200.
            double right = rect.Right - this.viewport.Width;
            double bottom = rect.Bottom - this.viewport.Height;

            if (horizontalScrollbar != null)
            {
                this.horizontalScrollbar.ViewportSize = this.viewport.Width;
                this.horizontalScrollbar.Minimum = rect.Left;
                this.horizontalScrollbar.Maximum = right;
                // One arrow-button step moves a twentieth of the full extent, so 1000 units wide
                // gives a step of 50. A page step moves one full viewport.
                this.horizontalScrollbar.SmallChange = rect.Width / 20;
                this.horizontalScrollbar.LargeChange = this.viewport.Width;
            }

            if (verticalScrollbar != null)
            {
                this.verticalScrollbar.ViewportSize = this.viewport.Height;
                this.verticalScrollbar.Minimum = rect.Top;
                this.verticalScrollbar.Maximum = bottom;
                this.verticalScrollbar.SmallChange = rect.Height / 20;
                this.verticalScrollbar.LargeChange = this.viewport.Height;
            }
        }

        /// <summary>
        /// Sets the thumbs from the viewport's top-left. Suppression keeps these writes from being
        /// read as user scrolling, which would shift Position again. The flag is reset to false on
        /// exit, even when the caller had set it first.
        /// </summary>
        private void UpdateScrollBarValues(Point startViewPort)
        {
            suppressScrollBarValueChanged = true;

            if (this.horizontalScrollbar != null)
            {
                this.horizontalScrollbar.Value = startViewPort.X;
            }

            if (this.verticalScrollbar != null)
            {
                this.verticalScrollbar.Value = startViewPort.Y;
            }

            suppressScrollBarValueChanged = false;
        }

        /// <summary>
        /// Applies the ScrollViewer attached visibility settings that are on this control to the
        /// template's scrollbars. Visibility is only assigned when it actually changes, to avoid
        /// extra layout passes.
        /// </summary>
        private void UpdateScrollBarVisibility()
        {
            if (this.horizontalScrollbar != null)
            {
                switch (this.HorizontalScrollbarVisibility)
                {
                    // With Auto, the bar collapses only when Minimum, Value and Maximum round to
                    // the same number, meaning nothing is left to scroll. Rounding absorbs
                    // sub-pixel differences from zoom scaling.
                    case ScrollBarVisibility.Auto:
                        bool isMinHorizontal = Math.Round(this.horizontalScrollbar.Minimum) == Math.Round(this.horizontalScrollbar.Value);
                        bool isMaxHorizontal = Math.Round(this.horizontalScrollbar.Value) == Math.Round(this.horizontalScrollbar.Maximum);
                        this.horizontalScrollbar.Visibility = (isMinHorizontal && isMaxHorizontal) ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    // Hidden and Disabled are treated alike here, and both collapse the bar.
                    // UpdateScrollbars also skips the range calculation when both axes are in
                    // either of these states.
                    case ScrollBarVisibility.Hidden:
                    case ScrollBarVisibility.Disabled:
                        if (this.horizontalScrollbar.Visibility != Visibility.Collapsed)
                        {
                            this.horizontalScrollbar.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case ScrollBarVisibility.Visible:
                        if (this.horizontalScrollbar.Visibility != Visibility.Visible)
                        {
                            this.horizontalScrollbar.Visibility = Visibility.Visible;
                        }
                        break;
                }
            }

            if (this.verticalScrollbar != null)
            {
                switch (this.VerticalScrollbarVisibility)
                {
                    // Uses the same rounding rule as the horizontal Auto case. A range of 0.2 to
                    // 0.4 with Value 0.3 rounds to 0 everywhere, so the bar collapses.
                    case ScrollBarVisibility.Auto:
                        bool isMinVertical = Math.Round(this.verticalScrollbar.Minimum) == Math.Round(this.verticalScrollbar.Value);
                        bool isMaxVertical = Math.Round(this.verticalScrollbar.Value) == Math.Round(this.verticalScrollbar.Maximum);
                        this.verticalScrollbar.Visibility = (isMinVertical && isMaxVertical) ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    case ScrollBarVisibility.Hidden:
                    case ScrollBarVisibility.Disabled:
                        if (this.verticalScrollbar.Visibility != Visibility.Collapsed)
                        {
                            this.verticalScrollbar.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case ScrollBarVisibility.Visible:
                        if (this.verticalScrollbar.Visibility != Visibility.Visible)
                        {
                            this.verticalScrollbar.Visibility = Visibility.Visible;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Wires touch gestures only when SupportTouchGestures is set and the template has a Panel
        /// named "TouchablePanel". If either is missing, touch handling is skipped and nothing is
        /// reported.
        /// </summary>
        private void InitializeTouch()
        {
            if (this.SupportTouchGestures)
            {
                var panelElement = this.GetTemplateChild("TouchablePanel") as Panel;
                if (panelElement != null)
                {
                    var touchableDiagram = new TouchableDiagram(this, panelElement);

                    var handler = Telerik.Windows.Input.Touch.TouchHandlersController.CreateTouchHandlersController(touchableDiagram);
                    // The controller's existing handlers are cleared first, so the diagram's touch
                    // handler is the only one registered on this panel.
                    handler.Handlers.Clear(); 
                    var touchHandler = new DiagramTouchHandler(handler, touchableDiagram);
                    handler.Handlers.AddLast(touchHandler);
                }

            }
        }
    }
}
