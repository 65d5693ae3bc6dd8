/*
 * Shows map items over a RadMap by putting each item's container into a cell about 256 screen
 * pixels square at the current zoom, or into a cluster that stands for several nearby items. Items
 * enter through Items. Each change notification creates a container and a MapObjectInfo, stores it
 * in handledObjects and places it through AddItemToClusterOrCell. Map zoom, size and viewport
 * events re-arrange the cells and rebuild clusters. When a VirtualizationSource is set, a
 * background thread splits the view into request cells, raises a request for each uncached one,
 * adds the returned items and prunes items outside the requested area; it marshals every change to
 * the Items collection to the dispatcher and waits for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls.Map
{
    /// <summary>
    /// Because Items is the ContentProperty, elements declared as XAML content of the layer are
    /// added to Items and handled like any other map item.
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(FrameworkElement))]
    [DefaultProperty("Items")]
    [ContentProperty("Items")]
    public class VisualizationLayer : Control, ILayer
    {
        /// <summary>
        /// Snapshot of the view that UpdateThreadParameters builds on the UI thread. The request
        /// thread reads it in RunDataRequests and DataRequest, so the worker never reads dependency
        /// properties or map state for these values.
        /// </summary>
        private struct RequestThreadParams
        {
            /// <summary>
            /// Zoom band of the active grid: the grid's own MinZoom and the next grid's MinZoom, or
            /// the map's MaxZoomLevel for the last grid. Both values go into every request key and
            /// every MapItemsRequestEventArgs.
            /// </summary>
            internal double MinZoom;
            internal double MaxZoom;
            /// <summary>
            /// Corners of the visible area in logical coordinates. GetValidLogicalPoint clamps each
            /// coordinate into the 0..1 range.
            /// </summary>
            internal Point TopLeft;
            internal Point BottomRight;
            /// <summary>
            /// Logical height and width of one request cell. RunDataRequests steps across the view
            /// by these amounts.
            /// </summary>
            internal double LatitudeMultiplier;
            internal double LongitudeMultiplier;
            internal LocationRect LocationRect;
        }

        /// <summary>
        /// When true, MapZoomingFinished prepares every container again and force-refreshes the
        /// cells after each zoom gesture. Switching it on prepares the item containers at once, and
        /// the cluster containers too while clustering is enabled.
        /// </summary>
        public static readonly DependencyProperty AllowDataTemplateForZoomLevelProperty = DependencyProperty.Register("AllowDataTemplateForZoomLevel", typeof(bool), typeof(VisualizationLayer), new PropertyMetadata(false, AllowDataTemplateForZoomLevelChanged));
        /// <summary>
        /// Shares the ClusteringEnabled callback, so toggling automatic threshold calculation also
        /// rebuilds every container through OnRefresh.
        /// </summary>
        public static readonly DependencyProperty AutoCalculateClusteringThresholdProperty = DependencyProperty.Register("AutoCalculateClusteringThreshold", typeof(bool), typeof(VisualizationLayer), new PropertyMetadata(true, ClusteringEnabledChangedHandler));
        public static readonly DependencyProperty ClusterGeneratorProperty = DependencyProperty.Register("ClusterGenerator", typeof(IClusterGenerator), typeof(VisualizationLayer), new PropertyMetadata(ClusterGeneratorChangedHandler));
        public static readonly DependencyProperty ClusteringEnabledProperty = DependencyProperty.Register("ClusteringEnabled", typeof(bool), typeof(VisualizationLayer), new PropertyMetadata(ClusteringEnabledChangedHandler));
        /// <summary>
        /// Zoom level from which clustering stops. AddItemToCluster clusters only below it, or
        /// while automatic calculation is still pending. With AutoCalculateClusteringThreshold on,
        /// ResetClusteringThreshold and ResetItems overwrite it.
        /// </summary>
        public static readonly DependencyProperty ClusteringEnabledThresholdProperty = DependencyProperty.Register("ClusteringEnabledThreshold", typeof(int), typeof(VisualizationLayer), new PropertyMetadata(20));
        /// <summary>
        /// ResetItems fixes the automatic threshold at the current zoom once no cluster holds more
        /// items than this. With the default of 1, that happens as soon as every cluster holds a
        /// single item.
        /// </summary>
        public static readonly DependencyProperty ClusteringEnabledThresholdMinItemsProperty = DependencyProperty.Register("ClusteringEnabledThresholdMinItems", typeof(int), typeof(VisualizationLayer), new PropertyMetadata(1));
        public static readonly DependencyProperty ClusterItemTemplateProperty = DependencyProperty.Register("ClusterItemTemplate", typeof(DataTemplate), typeof(VisualizationLayer), new PropertyMetadata(ClusterItemTemplateChangedHandler));
        public static readonly DependencyProperty ClusterTemplateSelectorProperty = DependencyProperty.Register("ClusterTemplateSelector", typeof(DataTemplateSelector), typeof(VisualizationLayer), new PropertyMetadata(ClusterTemplateSelectorChangedHandler));
        public static readonly DependencyProperty ColorizerProperty = DependencyProperty.Register("Colorizer", typeof(IMapShapeColorizer), typeof(VisualizationLayer), new PropertyMetadata(ColorizerChanged));
        public static readonly DependencyProperty DefaultClusterTemplateProperty = DependencyProperty.Register("DefaultClusterTemplate", typeof(DataTemplate), typeof(VisualizationLayer), new PropertyMetadata());
        public static readonly DependencyProperty DefaultItemTemplateProperty = DependencyProperty.Register("DefaultItemTemplate", typeof(DataTemplate), typeof(VisualizationLayer), new PropertyMetadata());
        public static readonly DependencyProperty DefaultKmlItemTemplateProperty = DependencyProperty.Register("DefaultKmlItemTemplate", typeof(DataTemplate), typeof(VisualizationLayer), new PropertyMetadata());
        /// <summary>
        /// When true, MapZoomingFinished removes the clusters that the generator reports as needing
        /// regeneration. ResetItems then places their items into new or remaining clusters, and the
        /// threshold may be recalculated.
        /// </summary>
        public static readonly DependencyProperty GenerateClustersOnZoomProperty = DependencyProperty.Register("GenerateClustersOnZoom", typeof(bool), typeof(VisualizationLayer), new PropertyMetadata(true));
        public static readonly DependencyProperty HighlightFillProperty = DependencyProperty.Register("HighlightFill", typeof(MapShapeFill), typeof(VisualizationLayer), new PropertyMetadata(null, ShapeFillChangedHandler));
        /// <summary>
        /// The public ItemsSource getter reads Items.ItemsSource rather than this property. The
        /// change callback forwards the new value to Items.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(VisualizationLayer), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(VisualizationLayer), new PropertyMetadata(null, OnItemTemplateChanged));
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(VisualizationLayer), new PropertyMetadata(null, OnItemTemplateSelectorChanged));
        public static readonly DependencyProperty PropertyAccessorProperty = DependencyProperty.Register("PropertyAccessor", typeof(IMapPropertyAccessor), typeof(VisualizationLayer), new PropertyMetadata(null));
        public static readonly DependencyProperty ReaderProperty = DependencyProperty.Register("Reader", typeof(AsyncReaderBase), typeof(VisualizationLayer), new PropertyMetadata(null, ReaderChanged));
        /// <summary>
        /// Copied into the renderWhileMotion field each time the worker fetches parameters. When
        /// false, ContinueThread turns false as soon as the view changes again, and the worker
        /// drops the rest of its current pass.
        /// </summary>
        public static readonly DependencyProperty RenderWhileMotionProperty = DependencyProperty.Register("RenderWhileMotion", typeof(bool), typeof(VisualizationLayer), new PropertyMetadata(true));
        public static readonly DependencyProperty ShapeFillProperty = DependencyProperty.Register("ShapeFill", typeof(MapShapeFill), typeof(VisualizationLayer), new PropertyMetadata(null, ShapeFillChangedHandler));
        public static readonly DependencyProperty ShapeTemplateProperty = DependencyProperty.Register("ShapeTemplate", typeof(DataTemplate), typeof(VisualizationLayer), new PropertyMetadata(null, ShapeTemplateChangedHandler));
        /// <summary>
        /// Its change callback swaps the request-event subscription, starts or stops the background
        /// thread, and clears and re-requests all virtual items.
        /// </summary>
        public static readonly DependencyProperty VirtualizationSourceProperty = DependencyProperty.Register("VirtualizationSource", typeof(IMapItemsVirtualizationSource), typeof(VisualizationLayer), new PropertyMetadata(null, VirtualizationSourceChanged));
        /// <summary>
        /// Registered without a default value; the constructor stores a fresh
        /// ZoomLevelGridCollection in each layer.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelGridListProperty = DependencyProperty.Register("ZoomLevelGridList", typeof(ZoomLevelGridCollection), typeof(VisualizationLayer), new PropertyMetadata());
        /// <summary>
        /// Attached to every generated container so that hit-testing in GetItemsInLocation can map
        /// a ContentPresenter back to its data item.
        /// </summary>
        internal static readonly DependencyProperty ItemForItemContainerProperty = DependencyProperty.RegisterAttached("ItemForItemContainer", typeof(object), typeof(VisualizationLayer), new FrameworkPropertyMetadata(null));

        private const string CellCanvasPartName = "PART_CellCanvas";
        private const string LayerRootPartName = "PART_LayerRoot";
        /// <summary>
        /// When zooming out would show more than this many items in view (expanded clusters count
        /// all their items, collapsed ones count as one), MapZoomChanged detaches every item from
        /// its cell ahead of the rebuild.
        /// </summary>
        private const int PreliminaryClearThreshold = 2000;

        /// <summary>
        /// Cloned into any shape that has no fill of its own while ShapeFill is null: a
        /// half-transparent fill with a 1-pixel white stroke.
        /// </summary>
        private readonly MapShapeFill defaultShapeFill = new MapShapeFill { Fill = new SolidColorBrush(Color.FromArgb(127, 95, 127, 127)), StrokeThickness = 1, Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)) };
        /// <summary>
        /// False until ResetItems fixes the automatic clustering threshold;
        /// ResetClusteringThreshold sets it back to false.
        /// </summary>
        private bool clusteringThresholdCalculated;
        /// <summary>
        /// Zoom level the cell grid is built for. Only OnMapChanged and MapZoomingFinished update
        /// it, so during a zoom gesture the cells stay keyed to the zoom level at which the gesture
        /// began.
        /// </summary>
        private int currentZoomLevel;
        
        /// <summary>
        /// Every live cluster, keyed by its ClusterData through ReferenceEqualityComparer. The
        /// value is the Cluster that wraps the cluster's container.
        /// </summary>
        private Dictionary<ClusterData, Cluster> clusters = new Dictionary<ClusterData, Cluster>(new ReferenceEqualityComparer());
        private MapObjectInfo focusedInfo;
        /// <summary>
        /// One MapObjectInfo per item, keyed through ReferenceEqualityComparer. The background
        /// thread reads it too, so most accesses hold handledObjectsSynchronizer.
        /// </summary>
        private Dictionary<object, MapObjectInfo> handledObjects = new Dictionary<object, MapObjectInfo>(new ReferenceEqualityComparer());
        private readonly object handledObjectsSynchronizer = new object();
        /// <summary>
        /// Zoom level, then cell UniqueId, then cell. Tables for other zoom levels stay in memory
        /// until Dispose; GetLayerCellsAtZoomLevel creates a missing table on first use.
        /// </summary>
        private Dictionary<int, Dictionary<int, MapLayerCell>> layerCells = new Dictionary<int, Dictionary<int, MapLayerCell>>();
        /// <summary>
        /// One-based grid index used for the last request pass, or -1 when no grid applies. A
        /// different index on zoom makes UpdateVirtualItemsForZoom clear all virtual items.
        /// </summary>
        private int lastRequestedIndex = -1;
        private MapItemsCollection items;
        private MapLegend legend;
        /// <summary>
        /// Held weakly, so the layer does not keep a removed map alive. The MapControl getter
        /// returns null once the target has been collected.
        /// </summary>
        private WeakReference mapControl;
        /// <summary>
        /// Lower-right bound of the request grid in logical coordinates. CreateThreadParameters
        /// resets it to (1,1) on every pass.
        /// </summary>
        private Point bottomRightOfRegion;

        /// <summary>
        /// Plain copy of RenderWhileMotion that the worker can read. WPF allows dependency-property
        /// reads only on the owning dispatcher thread.
        /// </summary>
        private bool renderWhileMotion = true;
        /// <summary>
        /// Keys of the request cells already asked for in the current zoom band. A key that is
        /// present suppresses a second request for the same cell.
        /// </summary>
        private HashSet<string> requestCache = new HashSet<string>();
        private readonly object requestCacheSynchronizer = new object();
        /// <summary>
        /// Geographic area covered by the last RunDataRequests pass. CheckResponseRegion tests
        /// responses against it, and RemoveUnusedItems removes items outside it.
        /// </summary>
        private LocationRect requestLocationRect;
        /// <summary>
        /// Responses that EnqueueResponse adds on the UI thread and AddItemsFromResponseQueue
        /// drains on the worker. Both sides lock responseQueueSynchronizer.
        /// </summary>
        private Queue<MapItemsRequestEventArgs> responseQueue = new Queue<MapItemsRequestEventArgs>();
        private readonly object responseQueueSynchronizer = new object();
        /// <summary>
        /// Manual-reset event that StopBackgroundThread sets. The worker checks it after each
        /// parameter fetch and exits when it is set.
        /// </summary>
        private ManualResetEvent resetThread;

        /// <summary>
        /// Milliseconds the worker sleeps after adding each response's items.
        /// </summary>
        private int sleepAfterRegionAdded = 15;

        private Thread thread;
        private RequestThreadParams threadParams;
        /// <summary>
        /// True while the UI thread has produced usable request parameters. UpdateVirtualItems sets
        /// it to false on every view change, which lets the worker notice motion between steps.
        /// </summary>
        private bool threadParametersChanged;
        private readonly object parametersSynchronizer = new object();
        /// <summary>
        /// Upper-left bound of the request grid in logical coordinates; CreateThreadParameters
        /// resets it to (0,0).
        /// </summary>
        private Point topLeftOfRegion;
        /// <summary>
        /// Milliseconds the worker waits after fetching parameters before it issues requests. A pan
        /// or zoom in that window clears threadParametersChanged and defers the requests.
        /// </summary>
        private int updateSleepTime = 150;
        /// <summary>
        /// Auto-reset event; each Set lets the worker run one pass. It is created signalled, so the
        /// first pass starts at once.
        /// </summary>
        private AutoResetEvent virtualSourceProcessorManager;
        /// <summary>
        /// Cache of the logical height of one cell row, 256 pixels, for each zoom level.
        /// ResetLayerRegions empties it.
        /// </summary>
        private Dictionary<int, double> zoomLevelRegions = new Dictionary<int, double>();

        static VisualizationLayer()
        {
            // Makes WPF look up the theme style keyed by this type; the style's template has to
            // supply PART_CellCanvas for any item to be displayed.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VisualizationLayer), new FrameworkPropertyMetadata(typeof(VisualizationLayer)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationLayer"/> class.
        /// </summary>
        public VisualizationLayer()
        {
            // UseLayoutRounding is false here, so ArrangeCell never rounds cell positions unless a
            // user switches layout rounding back on.
            this.VerticalContentAlignment = VerticalAlignment.Top;
            this.HorizontalContentAlignment = HorizontalAlignment.Left;
            this.UseLayoutRounding = false;
            this.UseBitmapCache = true;
            this.IsInItemAllocationStage = false;
            this.UseDefaultPropertyAccessor = true;
            // The generator is set while ClusteringEnabled is still false, so
            // ClusterGeneratorChangedHandler does not link it to the layer;
            // ClusteringEnabledChangedHandler assigns its Layer later.
            this.ClusterGenerator = new DefaultClusterGenerator();

            // SetValue gives each layer its own grid collection, because the property metadata
            // holds no default instance.
            this.SetValue(VisualizationLayer.ZoomLevelGridListProperty, new ZoomLevelGridCollection());

            // The background request thread runs only while the layer is loaded and a
            // VirtualizationSource is set.
            this.Loaded += this.VisualizationLayerLoaded;
            this.Unloaded += this.VisualizationLayerUnloaded;
        }

        /// <summary>
        /// Raised from PrepareItemContainer after a shape's container has been prepared, and from
        /// ClearItemContainer when the container is emptied.
        /// </summary>
        public event System.EventHandler<MapShapeOperationEventArgs> MapShapeVisualizationCreated;
        public event System.EventHandler<MapShapeOperationEventArgs> MapShapeVisualizationRemoved;

        /// <summary>
        /// Subscribed to the current VirtualizationSource's MapItemsRequest handler. DataRequest
        /// raises it from the background thread.
        /// </summary>
        private event MapItemsRequestEventArgsEventHandler ItemsRequestHandler;

        public bool AllowDataTemplateForZoomLevel
        {
            get
            {
                return (bool)this.GetValue(AllowDataTemplateForZoomLevelProperty);
            }
            set
            {
                this.SetValue(AllowDataTemplateForZoomLevelProperty, value);
            }
        }

        public bool AutoCalculateClusteringThreshold
        {
            get
            {
                return (bool)this.GetValue(VisualizationLayer.AutoCalculateClusteringThresholdProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.AutoCalculateClusteringThresholdProperty, value);
            }
        }

        public IClusterGenerator ClusterGenerator
        {
            get
            {
                return (IClusterGenerator)this.GetValue(VisualizationLayer.ClusterGeneratorProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ClusterGeneratorProperty, value);
            }
        }

        public bool ClusteringEnabled
        {
            get
            {
                return (bool)this.GetValue(VisualizationLayer.ClusteringEnabledProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ClusteringEnabledProperty, value);
            }
        }

        public int ClusteringEnabledThreshold
        {
            get
            {
                return (int)this.GetValue(VisualizationLayer.ClusteringEnabledThresholdProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ClusteringEnabledThresholdProperty, value);
            }
        }

        public int ClusteringEnabledThresholdMinItems
        {
            get
            {
                return (int)this.GetValue(VisualizationLayer.ClusteringEnabledThresholdMinItemsProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ClusteringEnabledThresholdMinItemsProperty, value);
            }
        }

        public DataTemplate ClusterItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(VisualizationLayer.ClusterItemTemplateProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ClusterItemTemplateProperty, value);
            }
        }

        public DataTemplateSelector ClusterTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)this.GetValue(VisualizationLayer.ClusterTemplateSelectorProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ClusterTemplateSelectorProperty, value);
            }
        }

        public IMapShapeColorizer Colorizer
        {
            get
            {
                return (IMapShapeColorizer)this.GetValue(VisualizationLayer.ColorizerProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ColorizerProperty, value);
            }
        }

        public DataTemplate DefaultClusterTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(VisualizationLayer.DefaultClusterTemplateProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.DefaultClusterTemplateProperty, value);
            }
        }

        public DataTemplate DefaultItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(VisualizationLayer.DefaultItemTemplateProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.DefaultItemTemplateProperty, value);
            }
        }

        public DataTemplate DefaultKmlItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(VisualizationLayer.DefaultKmlItemTemplateProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.DefaultKmlItemTemplateProperty, value);
            }
        }

        public bool GenerateClustersOnZoom
        {
            get
            {
                return (bool)this.GetValue(VisualizationLayer.GenerateClustersOnZoomProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.GenerateClustersOnZoomProperty, value);
            }
        }

        public MapShapeFill HighlightFill
        {
            get
            {
                return (MapShapeFill)this.GetValue(VisualizationLayer.HighlightFillProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.HighlightFillProperty, value);
            }
        }

        /// <summary>
        /// Created on first access, so reading Items (also through ItemsSource) is enough to create
        /// the collection.
        /// </summary>
        public MapItemsCollection Items
        {
            get
            {
                if (this.items == null)
                {
                    this.CreateItemCollectionAndGenerator();
                }
                return this.items;
            }
        }

        public System.Collections.IEnumerable ItemsSource
        {
            get
            {
                return this.Items.ItemsSource;
            }
            set
            {
                // A null value clears the local value, together with any binding, instead of
                // storing null. The change callback then clears the items source only when no
                // binding remains.
                if (value == null)
                {
                    this.ClearValue(VisualizationLayer.ItemsSourceProperty);
                    return;
                }

                this.SetValue(VisualizationLayer.ItemsSourceProperty, value);
            }
        }

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(VisualizationLayer.ItemTemplateProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ItemTemplateProperty, value);
            }
        }

        public DataTemplateSelector ItemTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)this.GetValue(VisualizationLayer.ItemTemplateSelectorProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ItemTemplateSelectorProperty, value);
            }
        }

        public RadMap MapControl
        {
            get
            {
                // Returns null both when no map was assigned and when the weakly held map has been
                // collected.
                return (this.mapControl != null && this.mapControl.IsAlive) ? (this.mapControl.Target as RadMap) : null;
            }
            set
            {
                RadMap oldMap = null;

                if (this.mapControl != null && this.mapControl.IsAlive)
                {
                    oldMap = this.mapControl.Target as RadMap;
                }

                // Stores only a weak reference, then moves the zoom and size event subscriptions
                // from the old map to the new one in OnMapChanged.
                this.mapControl = value != null ? new WeakReference(value) : null;
                this.OnMapChanged(oldMap, value);
            }
        }

        public IMapPropertyAccessor PropertyAccessor
        {
            get
            {
                return (IMapPropertyAccessor)this.GetValue(PropertyAccessorProperty);
            }
            set
            {
                this.SetValue(PropertyAccessorProperty, value);
            }
        }

        public AsyncReaderBase Reader
        {
            get
            {
                return (AsyncReaderBase)this.GetValue(ReaderProperty);
            }
            set
            {
                this.SetValue(ReaderProperty, value);
            }
        }

        public bool RenderWhileMotion
        {
            get
            {
                return (bool)this.GetValue(VisualizationLayer.RenderWhileMotionProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.RenderWhileMotionProperty, value);
            }
        }

        public MapShapeFill ShapeFill
        {
            get
            {
                return (MapShapeFill)this.GetValue(VisualizationLayer.ShapeFillProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ShapeFillProperty, value);
            }
        }

        public DataTemplate ShapeTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(VisualizationLayer.ShapeTemplateProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.ShapeTemplateProperty, value);
            }
        }

        public bool UseBitmapCache
        {
            get;
            set;
        }

        /// <summary>
        /// When true and no PropertyAccessor is set, the first lookup that needs one creates a
        /// DefaultPropertyAccessor for that item's type. Later items reuse it, whatever their type.
        /// </summary>
        public bool UseDefaultPropertyAccessor
        {
            get;
            set;
        }

        public IMapItemsVirtualizationSource VirtualizationSource
        {
            get
            {
                return (IMapItemsVirtualizationSource)this.GetValue(VisualizationLayer.VirtualizationSourceProperty);
            }
            set
            {
                this.SetValue(VisualizationLayer.VirtualizationSourceProperty, value);
            }
        }

        public ZoomLevelGridCollection ZoomLevelGridList
        {
            get
            {
                return (ZoomLevelGridCollection)this.GetValue(VisualizationLayer.ZoomLevelGridListProperty);
            }
        }

        /// <summary>
        /// Looked up in the applied template on every access; null until OnApplyTemplate. Cell and
        /// cluster placement does nothing while it is null.
        /// </summary>
        internal Canvas CellCanvas
        {
            get
            {
                return GetTemplateChild(CellCanvasPartName) as Canvas;
            }
        }

        internal Grid LayerRoot
        {
            get
            {
                return GetTemplateChild(LayerRootPartName) as Grid;
            }
        }

        /// <summary>
        /// True only while AddItemToClusterOrCell runs, marking that an item is being assigned to a
        /// cluster or cell.
        /// </summary>
        internal bool IsInItemAllocationStage
        {
            get;
            set;
        }

        /// <summary>
        /// True only while the map reports an active zoom gesture that has already raised its zoom
        /// change. ILayer.MultiscaleImage_ViewportChanged uses it to skip forced cell refreshes
        /// during the gesture.
        /// </summary>
        internal bool IsZoomingActive
        {
            get
            {
                return this.MapControl != null && 
                    this.MapControl.ZoomingStarted.IsZoomingActive && 
                    this.MapControl.ZoomingStarted.ZoomChangedCalled;
            }
        }

        internal MapLegend Legend
        {
            get
            {
                return this.legend;
            }
            set
            {
                // Assigning a legend refreshes it at once from the current Colorizer, if that
                // colorizer provides ranges.
                this.legend = value;

                if (this.legend != null)
                {
                    this.UpdateLegend(this.Colorizer, null);
                }
            }
        }

        /// <summary>
        /// Zoom level at the start of the current zoom gesture. MapZoomChanging records it only
        /// while no gesture is active, and MapZoomChanged compares it with the new level.
        /// </summary>
        internal int PreviousZoomLevel
        {
            get;
            set;
        }

        private bool ContinueThread
        {
            get
            {
                // The worker keeps going while RenderWhileMotion was on at the last fetch, or
                // while no view change has cleared the parameter state since.
                return this.renderWhileMotion || this.GetParametersState();
            }
        }

        /// <summary>
        /// Computes a rectangle containing every item: shapes contribute their GeoBounds corners,
        /// and other items contribute the location read through the given accessor. Items without a
        /// location are skipped, and if no item has one the default LocationRect is returned.
        /// </summary>
        public static LocationRect GetBestView(IEnumerable<object> itemsList, IMapPropertyAccessor propertyAccessor, Size defaultSize)
        {
            LocationRect result = new LocationRect();
            Location northEast = Location.Empty;
            Location southWest = Location.Empty;

            foreach (object item in itemsList)
            {
                MapShapeData mapShapeData = item as MapShapeData;
                Location newLocation = Location.Empty;

                if (mapShapeData != null)
                {
                    newLocation = mapShapeData.GeoBounds.Northeast;
                }
                else
                {
                    newLocation = MapMathHelper.GetLocationFromItem(item, propertyAccessor);
                }

                // The first location seen becomes the corner as it is, even when empty; later
                // non-empty locations widen it to the maximum latitude and longitude.
                if (northEast.IsEmpty)
                {
                    northEast = newLocation;
                }
                else if (!newLocation.IsEmpty)
                {
                    northEast.Latitude = Math.Max(northEast.Latitude, newLocation.Latitude);
                    northEast.Longitude = Math.Max(northEast.Longitude, newLocation.Longitude);
                }

                // A non-shape item uses the same location for both corners, so a single point item
                // gives both corners equal.
                if (mapShapeData != null)
                {
                    newLocation = mapShapeData.GeoBounds.Southwest;
                }

                if (southWest.IsEmpty)
                {
                    southWest = newLocation;
                }
                else if (!newLocation.IsEmpty)
                {
                    southWest.Latitude = Math.Min(southWest.Latitude, newLocation.Latitude);
                    southWest.Longitude = Math.Min(southWest.Longitude, newLocation.Longitude);
                }
            }

            if (!northEast.IsEmpty && !southWest.IsEmpty)
            {
                result = new LocationRect(northEast, southWest);

                // An empty result is replaced by a box of defaultSize centred on the north-west
                // corner. With North 42, West 23 and the default 0.2 by 0.2, the box spans
                // 42.1/22.9 to 41.9/23.1.
                if (result.IsEmpty)
                {
                    result = new LocationRect(
                        new Location(result.North + defaultSize.Height / 2, result.West - defaultSize.Width / 2),
                        new Location(result.North - defaultSize.Height / 2, result.West + defaultSize.Width / 2));
                }
            }

            return result;
        }

        /// <summary>
        /// Re-places one item after its position may have changed. A FrameworkElement is replaced
        /// by its DataContext, so either a container or the data item may be passed in.
        /// </summary>
        public void ArrangeItem(object item)
        {
            FrameworkElement element = item as FrameworkElement;
            if (element != null && element.DataContext != null)
            {
                item = element.DataContext;
            }

            ClusterData cd = item as ClusterData;
            if (cd != null)
            {
                Cluster cluster;
                if (this.clusters.TryGetValue(cd, out cluster))
                {
                    // Clearing the cached location forces GetLocationFromInfo to read it again
                    // from the item when the cluster is placed.
                    cluster.SetLocation(Location.Empty, this, false);
                    // Placement is skipped while the current cell is inside its own
                    // MeasureOverride, so this call does not change the cell's children during
                    // that cell's measure pass.
                    if (cluster.ParentCell == null || !cluster.ParentCell.RunningMeasureOverride)
                    {
                        this.AddItemToLayerCell(cluster);
                    }
                }
            }
            else
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);

                    MapObjectInfo info;
                    // Plain items are re-placed only when their MapObjectInfo reports
                    // UpdatePositionRequired; they go through AddItemToClusterOrCell, so a moved
                    // item can change cluster.
                    if (this.handledObjects.TryGetValue(item, out info) && info.UpdatePositionRequired)
                    {
                        info.SetLocation(Location.Empty, this, false);
                        if (info.ParentCell == null || !info.ParentCell.RunningMeasureOverride)
                        {
                            this.AddItemToClusterOrCell(info);
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.handledObjectsSynchronizer);
                    }
                }
            }
        }

        public void Dispose()
        {
            // The worker is stopped first so it cannot add or remove items during teardown; then
            // the cells of every zoom level, not just the current one, are disposed.
            this.StopBackgroundThread();

            foreach (int key in this.layerCells.Keys)
            {
                Dictionary<int, MapLayerCell> currentZoomLayerCells = this.layerCells[key];
                foreach (MapLayerCell cell in currentZoomLayerCells.Values)
                {
                    cell.Dispose();
                }
                currentZoomLayerCells.Clear();
            }

            this.RemoveAllInternal();
        }

        public LocationRect GetBestView(IEnumerable<object> itemsList)
        {
            // Uses a 0.2 by 0.2 degree box when all items fall on one location.
            return this.GetBestView(itemsList, new Size(0.2, 0.2));
        }

        /// <summary>
        /// Same corner accumulation as the static overload, except that non-shape locations come
        /// from GetLocationFromItem. Only items this layer already holds in handledObjects
        /// contribute a point, and items it does not hold are skipped.
        /// </summary>
        public LocationRect GetBestView(IEnumerable<object> itemsList, Size defaultSize)
        {
            LocationRect result = new LocationRect();
            Location northEast = Location.Empty;
            Location southWest = Location.Empty;

            foreach (object item in itemsList)
            {
                MapShapeData mapShapeData = item as MapShapeData;
                Location newLocation = Location.Empty;

                if (mapShapeData != null)
                {
                    newLocation = mapShapeData.GeoBounds.Northeast;
                }
                else
                {
                    newLocation = this.GetLocationFromItem(item);
                }

                if (northEast.IsEmpty)
                {
                    northEast = newLocation;
                }
                else if (!newLocation.IsEmpty)
                {
                    northEast.Latitude = Math.Max(northEast.Latitude, newLocation.Latitude);
                    northEast.Longitude = Math.Max(northEast.Longitude, newLocation.Longitude);
                }

                if (mapShapeData != null)
                {
                    newLocation = mapShapeData.GeoBounds.Southwest;
                }

                if (southWest.IsEmpty)
                {
                    southWest = newLocation;
                }
                else if (!newLocation.IsEmpty)
                {
                    southWest.Latitude = Math.Min(southWest.Latitude, newLocation.Latitude);
                    southWest.Longitude = Math.Min(southWest.Longitude, newLocation.Longitude);
                }
            }

            if (!northEast.IsEmpty && !southWest.IsEmpty)
            {
                result = new LocationRect(northEast, southWest);

                if (result.IsEmpty)
                {
                    result = new LocationRect(
                        new Location(result.North + defaultSize.Height / 2, result.West - defaultSize.Width / 2),
                        new Location(result.North - defaultSize.Height / 2, result.West + defaultSize.Width / 2));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ClusterData of the cluster that currently holds the item, or null when the
        /// item is unknown or not clustered.
        /// </summary>
        public ClusterData GetClusterForItem(object item)
        {
            ClusterData cluster = null;
            MapObjectInfo mapObjectInfo = null;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                if (this.handledObjects.TryGetValue(item, out mapObjectInfo) && mapObjectInfo.Cluster != null)
                {
                    cluster = mapObjectInfo.Cluster.Item as ClusterData;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.handledObjectsSynchronizer);
                }
            }

            return cluster;
        }

        /// <summary>
        /// Hit-tests at the screen point of the location. Runs lazily, so the hit test happens when
        /// the result is first enumerated.
        /// </summary>
        public IEnumerable<object> GetItemsInLocation(Location location)
        {
            IEnumerable<UIElement> elements = MapMathHelper.GetElementsInHostCoordinates<UIElement>(this, location.GetPoint(this.MapControl));

            foreach (UIElement element in elements)
            {
                // Enumeration stops at the first VisualizationLayer met, so elements behind that
                // layer are not reported.
                if (element is VisualizationLayer)
                {
                    break;
                }

                ContentPresenter presenter = element as ContentPresenter;
                if (presenter != null)
                {
                    // Generated containers are mapped back to their data items through the
                    // attached property set by LinkContainerToItem.
                    object item = presenter.GetValue(VisualizationLayer.ItemForItemContainerProperty);
                    if (item != null)
                    {
                        yield return item;
                    }
                }
                else
                {
                    // Other elements are reported directly, but only when they carry a non-empty
                    // MapLayer.Location.
                    FrameworkElement frmElement = element as FrameworkElement;
                    if (frmElement != null)
                    {
                        Location elementLocation = MapLayer.GetLocation(frmElement);
                        if (!elementLocation.IsEmpty)
                        {
                            yield return frmElement;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns items whose location is inside the rectangle, plus shapes whose GeoBounds only
        /// intersect it. Items with no resolvable location are skipped.
        /// </summary>
        public IEnumerable<object> GetItemsInRectangle(LocationRect rectangle)
        {
            if (this.MapControl != null && this.MapControl.IsInitialized)
            {
                rectangle.MapControl = this.MapControl;
            }

            bool lockTaken = false;
            try
            {
                // The lock is taken on the first MoveNext and held across every yield until the
                // loop ends or the enumerator is disposed. Monitor locks belong to a thread, so
                // the whole enumeration has to run on one thread.
                Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                foreach (MapObjectInfo info in this.handledObjects.Values)
                {
                    Location location = this.GetLocationFromInfo(info);
                    if (location.IsEmpty)
                    {
                        continue;
                    }

                    if (rectangle.Contains(location))
                    {
                        yield return info.Item;
                    }
                    else
                    {
                        MapShapeData shapeData = info.Item as MapShapeData;
                        if (shapeData == null)
                        {
                            continue;
                        }

                        LocationRect geoBounds = shapeData.GeoBounds;
                        if (!geoBounds.Intersect(rectangle))
                        {
                            continue;
                        }

                        yield return info.Item;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.handledObjectsSynchronizer);
                }
            }
        }

        /// <summary>
        /// Resolves a numeric data member in three steps: the DependencyObject's attached value,
        /// then the PropertyAccessor, then values read from the item's generated ContentPresenter.
        /// NaN means every step failed.
        /// </summary>
        public double GetDoubleFromItem(object item, DataMember dataMember)
        {
            double doubleValue = double.NaN;

            DependencyObject dependencyObject = item as DependencyObject;
            if (dependencyObject != null)
            {
                doubleValue = MapMathHelper.GetDoubleFromDependencyObject(dependencyObject, dataMember);
            }

            MapObjectInfo mapObjectInfo;
            ContentPresenter container;

            if (double.IsNaN(doubleValue))
            {
                if (this.PropertyAccessor != null)
                {
                    doubleValue = this.PropertyAccessor.GetDouble(item, dataMember);
                }
                else if (this.PropertyAccessor == null && this.UseDefaultPropertyAccessor)
                {
                    // The accessor is built from this item's type and stored in PropertyAccessor,
                    // so every later lookup for any item uses it.
                    this.PropertyAccessor = new DefaultPropertyAccessor(item.GetType());
                    doubleValue = this.PropertyAccessor.GetDouble(item, dataMember);
                }

                // Last resort for items whose value comes only from their data template: read it
                // from the container the layer generated for the item.
                if (double.IsNaN(doubleValue))
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);

                        if (this.handledObjects.TryGetValue(item, out mapObjectInfo))
                        {
                            container = mapObjectInfo.Container as ContentPresenter;

                            if (container != null)
                            {
                                doubleValue = MapMathHelper.GetDoubleFromContentPresenter(container, dataMember);
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.handledObjectsSynchronizer);
                        }
                    }
                }
            }

            return doubleValue;
        }

        /// <summary>
        /// Same three-step lookup as GetDoubleFromItem, for the HotSpot; null means none was found.
        /// </summary>
        public HotSpot GetHotSpotFromItem(object item)
        {
            HotSpot hotSpot = null;
            DependencyObject dependencyObject = item as DependencyObject;

            if (dependencyObject != null)
            {
                hotSpot = MapLayer.GetHotSpot(dependencyObject);
            }

            MapObjectInfo mapObjectInfo;
            ContentPresenter container;

            if (hotSpot == null)
            {
                if (this.PropertyAccessor != null)
                {
                    hotSpot = this.PropertyAccessor.GetHotspot(item);
                }
                else if (this.PropertyAccessor == null && this.UseDefaultPropertyAccessor)
                {
                    this.PropertyAccessor = new DefaultPropertyAccessor(item.GetType());
                    hotSpot = this.PropertyAccessor.GetHotspot(item);
                }

                if (hotSpot == null)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);

                        if (this.handledObjects.TryGetValue(item, out mapObjectInfo))
                        {
                            container = mapObjectInfo.Container as ContentPresenter;

                            if (container != null)
                            {
                                hotSpot = MapMathHelper.GetHotspotFromContentPresenter(container);
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.handledObjectsSynchronizer);
                        }
                    }
                }
            }

            return hotSpot;
        }

        /// <summary>
        /// Returns the cached location, or resolves it from the item through the accessor, then a
        /// newly created default accessor, then the container. A resolved location is cached with
        /// SetLocation. It takes no lock itself, so callers that may run with the worker hold
        /// handledObjectsSynchronizer.
        /// </summary>
        public Location GetLocationFromInfo(MapObjectInfo info)
        {
            Location location = info.Location;

            if (location.IsEmpty)
            {
                location = MapMathHelper.GetLocationFromItem(info.Item, this.PropertyAccessor);

                // ExtendedDataProvider items skip the default-accessor and container fallbacks;
                // their location comes only from MapMathHelper.
                if (location.IsEmpty && !(info.Item is ExtendedDataProvider))
                {
                    // This branch runs only when no accessor exists; if a user accessor is set and
                    // returned nothing, the container is the next source.
                    if (this.PropertyAccessor == null && this.UseDefaultPropertyAccessor)
                    {
                        this.PropertyAccessor = new DefaultPropertyAccessor(info.Item.GetType());
                        location = this.PropertyAccessor.GetLocation(info.Item);
                    }

                    if (location.IsEmpty)
                    {
                        ContentPresenter container = info.Container as ContentPresenter;
                        if (container != null)
                        {
                            location = MapMathHelper.GetLocationFromContentPresenter(container);
                        }
                    }
                }

                if (!location.IsEmpty)
                {
                    info.SetLocation(location, this, false);
                }
            }

            return location;
        }

        /// <summary>
        /// Returns Location.Empty for an item the layer does not hold.
        /// </summary>
        public Location GetLocationFromItem(object item)
        {
            Location location = Location.Empty;
            MapObjectInfo info;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);

                if (this.handledObjects.TryGetValue(item, out info))
                {
                    location = this.GetLocationFromInfo(info);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.handledObjectsSynchronizer);
                }
            }

            return location;
        }

        /// <summary>
        /// Same three-step lookup as GetDoubleFromItem, for the item's ZoomRange; ZoomRange.Empty
        /// means none was found.
        /// </summary>
        public ZoomRange GetZoomRangeFromItem(object item)
        {
            ZoomRange zoomRange = ZoomRange.Empty;
            DependencyObject dependencyObject = item as DependencyObject;

            if (dependencyObject != null)
            {
                zoomRange = MapLayer.GetZoomRange(dependencyObject);
            }

            MapObjectInfo mapObjectInfo;
            ContentPresenter container;

            if (zoomRange.IsEmpty)
            {
                if (this.PropertyAccessor != null)
                {
                    zoomRange = this.PropertyAccessor.GetZoomRange(item);
                }
                else if (this.PropertyAccessor == null && this.UseDefaultPropertyAccessor)
                {
                    this.PropertyAccessor = new DefaultPropertyAccessor(item.GetType());
                    zoomRange = this.PropertyAccessor.GetZoomRange(item);
                }

                if (zoomRange.IsEmpty)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);

                        if (this.handledObjects.TryGetValue(item, out mapObjectInfo))
                        {
                            container = mapObjectInfo.Container as ContentPresenter;

                            if (container != null)
                            {
                                zoomRange = MapMathHelper.GetZoomRangeFromContentPresenter(container);
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.handledObjectsSynchronizer);
                        }
                    }
                }
            }

            return zoomRange;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Items added before the template was applied could not be placed because CellCanvas
            // was null; placing everything again here puts them into cells.
            this.ResetItems();
        }

        /// <summary>
        /// Drops all virtual items, queued responses and request keys, then wakes the worker so the
        /// visible area is requested again.
        /// </summary>
        public void RefreshVirtualSource()
        {
            this.ClearItems();
            this.UpdateVirtualItems();
        }

        /// <summary>
        /// Starts a new automatic calculation: the threshold goes to the map's MaxZoomLevel (20
        /// without a map), so clustering applies at every zoom until ResetItems fixes it again.
        /// </summary>
        public void ResetClusteringThreshold()
        {
            if (this.AutoCalculateClusteringThreshold)
            {
                this.clusteringThresholdCalculated = false;
                this.ClusteringEnabledThreshold = this.MapControl != null ? this.MapControl.MaxZoomLevel : 20;
            }
        }

        /// <summary>
        /// Places every held item again, recalculates the automatic threshold if needed, expands
        /// single-item clusters and re-arranges the cells. forceRefresh makes every non-empty cell
        /// refresh its content.
        /// </summary>
        public void ResetItems(bool forceRefresh = false)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                foreach (MapObjectInfo info in this.handledObjects.Values)
                {
                    this.AddItemToClusterOrCell(info);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.handledObjectsSynchronizer);
                }
            }

            if (this.ClusteringEnabled && this.GenerateClustersOnZoom && this.AutoCalculateClusteringThreshold)
            {
                bool shouldResetThreshold = false;
                lock (this.handledObjectsSynchronizer)
                {
                    // The threshold is left unchanged when exactly one cluster exists and it holds
                    // every handled item.
                    if (this.clusters.Count != 1 || this.clusters.First().Key.Count != this.handledObjects.Count)
                    {
                        if (this.clusteringThresholdCalculated)
                        {
                            // Once calculated, the threshold can only move again while the current
                            // zoom is below it.
                            if (this.currentZoomLevel < this.ClusteringEnabledThreshold)
                            {
                                shouldResetThreshold = true;
                            }
                        }
                        else
                        {
                            shouldResetThreshold = true;
                        }
                    }
                }

                if (shouldResetThreshold)
                {
                    // If no cluster holds more than ClusteringEnabledThresholdMinItems items, the
                    // current zoom becomes the threshold. With MinItems 1 at zoom 12 and every
                    // cluster holding one item, the threshold becomes 12, so items placed later at
                    // zoom 12 or deeper are not clustered.
                    ClusterData cluster = this.clusters.Keys.Where(cl => cl.Count > this.ClusteringEnabledThresholdMinItems).FirstOrDefault();
                    if (cluster == null)
                    {
                        this.ClusteringEnabledThreshold = this.currentZoomLevel;
                        this.clusteringThresholdCalculated = true;
                    }
                }
            }

            // Runs after placement so that clusters created by this pass are expanded as well.
            this.ExpandSingleItemClusters();
            RefreshCells(forceRefresh);
        }

        void ILayer.MultiscaleImage_MotionFinished(object sender, RoutedEventArgs e)
        {
            // The final view after a pan or zoom animation wakes the worker and places cells on
            // whole pixels when rounding is enabled.
            this.UpdateVirtualItems();
            this.ArrangeCells(true, false);
        }

        void ILayer.MultiscaleImage_ViewportChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateVirtualItems();
            // During motion, cell positions are not rounded, and cells are force-refreshed only
            // when no zoom gesture is active.
            this.ArrangeCells(false, !this.IsZoomingActive);
        }

        internal static void MeasureItem(MapObjectInfo info)
        {
            // Containers that are not UIElements are skipped. The infinite size lets the container
            // take its desired size.
            UIElement element = info.Container as UIElement;

            if (element != null)
            {
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
        }

        /// <summary>
        /// Takes the cluster's items out of their cells and restores the locations saved by Expand.
        /// If HideExpanded hid the cluster marker, the marker goes back into a cell.
        /// </summary>
        internal void Collapse(ClusterData clusterData)
        {
            Cluster cluster;
            if (clusterData != null && this.clusters.TryGetValue(clusterData, out cluster))
            {
                foreach (MapObjectInfo info in clusterData.Items.Values)
                {
                    this.RemoveItemFromLayerCell(info);
                    info.RestoreLocation(this);
                }
                
                if (clusterData.HideExpanded && cluster.ParentCell == null)
                {
                    this.AddItemToLayerCell(cluster);
                }
            }
        }

        /// <summary>
        /// Places each of the cluster's items into a cell, either at its own location or, with
        /// expandToPolygon, on a circle around the cluster. ExpandRadius is converted from pixels
        /// to a geographic size at the cluster's location.
        /// </summary>
        internal void Expand(ClusterData clusterData, bool expandToPolygon)
        {
            Cluster cluster;
            if (clusterData != null && this.clusters.TryGetValue(clusterData, out cluster))
            {
                Size screenRadius = Size.Empty;

                if (expandToPolygon)
                {
                    screenRadius = this.MapControl.GetGeoSize(clusterData.Location, new Size(clusterData.ExpandRadius, clusterData.ExpandRadius));
                }

                int pos = 0;
                foreach (MapObjectInfo info in clusterData.Items.Values)
                {
                    if (expandToPolygon)
                    {
                        // The item's own location is saved first so Collapse, or a later
                        // non-polygon expand, can put it back.
                        info.BackupLocation();
                        // Items are spread evenly around the circle. With four items and a radius
                        // of 0.01 latitude by 0.02 longitude, they land at +0.01 latitude, +0.02
                        // longitude, -0.01 latitude and -0.02 longitude from the centre.
                        double radian = 2 * Math.PI * pos / clusterData.Count;
                        Location offsetLocation = new Location(clusterData.Location.Latitude + screenRadius.Height * Math.Cos(radian), clusterData.Location.Longitude + screenRadius.Width * Math.Sin(radian));

                        info.SetLocation(offsetLocation, this, false);
                    }
                    else
                    {
                        info.RestoreLocation(this);
                    }

                    this.AddItemToLayerCell(info);

                    pos++;
                }

                // With HideExpanded the cluster marker leaves its cell while the items are shown.
                if (clusterData.HideExpanded)
                {
                    this.RemoveItemFromLayerCell(cluster);
                }
            }
        }

        /// <summary>
        /// Entry point for responses to an items request; it may be called from any thread. The
        /// response is queued on the dispatcher, and EnqueueResponse then wakes the worker.
        /// </summary>
        internal void AddItems(MapItemsRequestEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action<MapItemsRequestEventArgs>(this.EnqueueResponse), e);
        }

        internal void MeasureShape(MapShapeData data)
        {
            MapObjectInfo info;
            // Reads handledObjects without taking handledObjectsSynchronizer.
            if (this.handledObjects.TryGetValue(data, out info))
            {
                MeasureItem(info);
            }
        }

        internal void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The index of focusedInfo is adjusted before any handler for the change runs.
            AdjustItemInfo(e, this.focusedInfo);
            this.ProcessCollectionChangedAction(sender, e);
        }

        /// <summary>
        /// Takes every item and cluster off the screen and releases every container, but leaves
        /// Items as it is. The outer finally empties handledObjects and clusters even if a disposal
        /// throws.
        /// </summary>
        internal void RemoveAllInternal()
        {
            bool lockTaken;

            try
            {
                lockTaken = false;
                try
                {
                    Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);

                    foreach (MapObjectInfo info in this.handledObjects.Values)
                    {
                        // RemoveItemFromCluster returns false in every path, so each item is also
                        // removed from its cell.
                        if (!this.RemoveItemFromCluster(info))
                        {
                            this.RemoveItemFromLayerCell(info);
                        }
                        this.DisposeContainer(info);
                        info.Dispose();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.handledObjectsSynchronizer);
                    }
                }

                // Copied to an array because RemoveCluster removes entries from the dictionary
                // being iterated.
                Cluster[] clusterList = this.clusters.Values.ToArray();
                foreach (Cluster cl in clusterList)
                {
                    this.RemoveCluster(cl);
                }

                if (this.CellCanvas != null)
                {
                    // Any cell still on the canvas is removed; the cell tables in layerCells are
                    // not emptied here.
                    this.CellCanvas.Children.Clear();
                }
            }
            finally
            {
                lockTaken = false;
                try
                {
                    Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                    this.handledObjects.Clear();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.handledObjectsSynchronizer);
                    }
                }

                this.clusters.Clear();
            }
        }

        /// <summary>
        /// Drops the scale transform on a shape's container and measures it again.
        /// </summary>
        internal void ResetScaleTransformOnShape(MapShapeData data)
        {
            MapObjectInfo info;
            if (this.handledObjects.TryGetValue(data, out info))
            {
                info.ClearScaleTransformOnShape();
                MeasureItem(info);
            }
        }

        internal void ResetLayerRegions()
        {
            // Drops cached row heights so they are computed again, for example after the map
            // provider changes.
            this.zoomLevelRegions.Clear();
        }

        /// <summary>
        /// Picks the content template: ShapeTemplate for shapes; for clusters,
        /// ClusterTemplateSelector, then ClusterItemTemplate, then DefaultClusterTemplate; for
        /// other items, ItemTemplateSelector, then ItemTemplate, then DefaultKmlItemTemplate for
        /// KML points, then DefaultItemTemplate.
        /// </summary>
        internal void SetContentTemplate(ContentPresenter presenter, object item)
        {
            MapShapeData shapeData = item as MapShapeData;

            if (shapeData != null)
            {
                // A shape without a ShapeTemplate keeps whatever ContentTemplate the presenter
                // already has.
                if (this.ShapeTemplate != null)
                {
                    presenter.ContentTemplate = this.ShapeTemplate;
                    return;
                }
            }
            else
            {
                DataTemplate template = null;
                ClusterData cluster = item as ClusterData;
                
                if (cluster != null)
                {
                    if (this.ClusterTemplateSelector != null)
                    {
                        template = this.ClusterTemplateSelector.SelectTemplate(item, presenter);
                    }
                    else if (this.ClusterItemTemplate != null)
                    {
                        template = this.ClusterItemTemplate;
                    }
                    else
                    {
                        template = this.DefaultClusterTemplate;
                    }
                }
                else
                {
                    if (this.ItemTemplateSelector != null)
                    {
                        template = this.ItemTemplateSelector.SelectTemplate(item, presenter);
                    }
                    else if (this.ItemTemplate != null)
                    {
                        template = this.ItemTemplate;
                    }
                    else if (item is KmlPointData)
                    {
                        template = this.DefaultKmlItemTemplate;
                    }
                    else
                    {
                        template = this.DefaultItemTemplate;
                    }
                }

                if (template != null)
                {
                    // A template whose root is a MapShapeBindableWrapper is not applied itself;
                    // PreprocessMapShapeTemplate swaps the presenter's content and template
                    // instead.
                    if (!this.PreprocessMapShapeTemplate(template, presenter, item))
                    {
                        presenter.ContentTemplate = template;
                        return;
                    }
                }
                else
                {
                    // A null template is assigned as well, which clears a template left over from
                    // an earlier preparation.
                    presenter.ContentTemplate = template;
                    return;
                }
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Clips the layer to its arranged size before the base arrange, once a map is
            // attached.
            this.SetClip(finalSize);
            finalSize = base.ArrangeOverride(finalSize);

            return finalSize;
        }

        /// <summary>
        /// Moves the four map event subscriptions from the old map to the new one. Reassigning the
        /// same map removes and re-adds them, so each handler stays subscribed once.
        /// </summary>
        protected void OnMapChanged(RadMap oldMap, RadMap newMap)
        {
            if (oldMap != null)
            {
                oldMap.ZoomChanging -= this.MapZoomChanging;
                oldMap.ZoomChanged -= this.MapZoomChanged;
                oldMap.ZoomingFinished -= this.MapZoomingFinished;
                oldMap.SizeChanged -= this.MapSizeChanged;
            }

            if (newMap != null)
            {
                newMap.ZoomChanging += this.MapZoomChanging;
                newMap.ZoomChanged += this.MapZoomChanged;
                newMap.ZoomingFinished += this.MapZoomingFinished;
                newMap.SizeChanged += this.MapSizeChanged;

                // Both the cell grid zoom and the gesture start zoom take the new map's current
                // level.
                this.currentZoomLevel = this.MapControl.ZoomLevel;
                this.PreviousZoomLevel = this.MapControl.ZoomLevel;

                if (oldMap != newMap)
                {
                    // A different map resets the automatic clustering threshold and recomputes
                    // every item's logical coordinates for the new map's projection.
                    this.ResetClusteringThreshold();
                    this.UpdateLogicalCoordinates();
                }
            }
        }

        /// <summary>
        /// Sets a rectangular clip from (0,0) to the given size; without a map nothing changes.
        /// </summary>
        protected void SetClip(Size size)
        {
            if (this.MapControl != null)
            {
                RectangleGeometry clipGeometry = new RectangleGeometry()
                {
                    Rect = new Rect(new Point(0, 0), size)
                };
                this.Clip = clipGeometry;
                this.ClipToBounds = true;
            }
        }

        /// <summary>
        /// Applies an Items change to the stored index of a single info; a null info is ignored.
        /// </summary>
        private static void AdjustItemInfo(NotifyCollectionChangedEventArgs e, MapObjectInfo info)
        {
            if (info != null)
            {
                MapObjectInfo[] infos = new MapObjectInfo[] { info };
                AdjustItemInfos(e, infos);
            }
        }

        /// <summary>
        /// Shifts stored indexes as the collection changed. Add at 3 moves indexes 3 and up by one.
        /// Remove at 3 sets index 3 to -1 and moves indexes above it down by one. Move from 2 to 5
        /// sends index 2 to 5 and shifts 3..5 down by one. Move from 5 to 2 shifts 2..4 up by one.
        /// </summary>
        private static void AdjustItemInfos(NotifyCollectionChangedEventArgs e, IEnumerable<MapObjectInfo> list)
        {
            NotifyCollectionChangedAction action = e.Action;
            int rangeEnd;
            int rangeStart;
            int shift;

            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (MapObjectInfo item in list)
                    {
                        int index = item.Index;
                        if (index >= e.NewStartingIndex)
                        {
                            item.Index = index + 1;
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (MapObjectInfo item in list)
                    {
                        int index = item.Index;
                        if (index > e.OldStartingIndex)
                        {
                            item.Index = index - 1;
                        }
                        else if (index == e.OldStartingIndex)
                        {
                            item.Index = -1;
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    if (e.OldStartingIndex < e.NewStartingIndex)
                    {
                        rangeStart = e.OldStartingIndex + 1;
                        rangeEnd = e.NewStartingIndex;
                        shift = -1;
                    }
                    else
                    {
                        rangeStart = e.NewStartingIndex;
                        rangeEnd = e.OldStartingIndex - 1;
                        shift = 1;
                    }

                    foreach (MapObjectInfo item in list)
                    {
                        int index = item.Index;
                        if (index == e.OldStartingIndex)
                        {
                            item.Index = e.NewStartingIndex;
                        }
                        else if (rangeStart <= index && index <= rangeEnd)
                        {
                            item.Index = index + shift;
                        }
                    }
                    break;

                // A replace keeps the same position, so indexes stay as they are.
                case NotifyCollectionChangedAction.Replace:
                    break;

                // After a reset no position is known, so every index becomes -1.
                case NotifyCollectionChangedAction.Reset:
                    foreach (MapObjectInfo item in list)
                    {
                        item.Index = -1;
                    }
                    break;
            }
        }

        private static void AllowDataTemplateForZoomLevelChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;

            // Only switching the option on has an effect. Switching it off leaves the current
            // containers as they are.
            if (target != null && (bool)eventArgs.NewValue)
            {
                target.ResetItemTemplate();

                if (target.ClusteringEnabled)
                {
                    target.ResetClusterTemplate();
                }
            }
        }

        /// <summary>
        /// The old generator is unlinked and the new one linked, then every container is rebuilt.
        /// While clustering is off nothing happens, and the generator is linked later by
        /// ClusteringEnabledChangedHandler.
        /// </summary>
        private static void ClusterGeneratorChangedHandler(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;

            if (target != null && target.ClusteringEnabled)
            {
                IClusterGenerator oldValue = eventArgs.OldValue as IClusterGenerator;
                if (oldValue != null)
                {
                    oldValue.Layer = null;
                }

                IClusterGenerator newValue = eventArgs.NewValue as IClusterGenerator;
                if (newValue != null)
                {
                    newValue.Layer = target;
                }

                target.OnRefresh();
            }
        }

        private static void ClusteringEnabledChangedHandler(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;

            if (target != null)
            {
                // Links the generator set in the constructor, or any generator set while
                // clustering was off, before the rebuild.
                if (target.ClusterGenerator != null && target.ClusterGenerator.Layer == null)
                {
                    target.ClusterGenerator.Layer = target;
                }

                // OnRefresh discards every container and cluster and adds each item again, so the
                // new clustering settings apply to every item.
                target.OnRefresh();
            }
        }

        private static void ClusterItemTemplateChangedHandler(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;

            // Cluster containers are prepared again only while clustering is on; otherwise the new
            // template applies to clusters created later.
            if (target != null && target.ClusteringEnabled)
            {
                target.ResetClusterTemplate();
            }
        }

        private static void ClusterTemplateSelectorChangedHandler(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;

            if (target != null && target.ClusteringEnabled)
            {
                target.ResetClusterTemplate();
            }
        }

        /// <summary>
        /// Moves the legend subscription to the new colorizer and prepares it with every item that
        /// implements IExtendedData. Unless the colorizer works in Separately mode, the whole list
        /// is coloured at once.
        /// </summary>
        private static void ColorizerChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;
            if (target != null)
            {
                IMapShapeColorizer colorizer = eventArgs.OldValue as IMapShapeColorizer;
                if (colorizer != null)
                {
                    colorizer.UpdateLegend -= target.UpdateLegend;
                }

                colorizer = eventArgs.NewValue as IMapShapeColorizer;
                if (colorizer != null)
                {
                    colorizer.UpdateLegend += target.UpdateLegend;

                    IEnumerable<object> colors = target.GetElementsForColorizerReset();

                    colorizer.Prepare(colors);
                    if (colorizer.IsPrepared && (colorizer.UsageMode & ColorizerUsageMode.Separately) == 0)
                    {
                        target.ColorizeList(colors);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a request key from the zoom band and the cell's logical corners, formatted with
        /// the invariant culture so the same cell gives the same key whatever the thread culture.
        /// </summary>
        private static string GetKey(double minZoom, double maxZoom, Point upperLeft, Point lowerRight)
        {
            return minZoom.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + maxZoom.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + upperLeft.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + lowerRight.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Clamps a value into [min, max]; max is applied last, so it wins if min is greater than
        /// max.
        /// </summary>
        private static double GetValidLogicalCoordinate(double logicalCoordinate, double min, double max)
        {
            logicalCoordinate = Math.Max(min, logicalCoordinate);
            logicalCoordinate = Math.Min(logicalCoordinate, max);

            return logicalCoordinate;
        }

        /// <summary>
        /// Clamps both coordinates of a logical point into the 0..1 range.
        /// </summary>
        private static Point GetValidLogicalPoint(Point logicalPoint)
        {
            logicalPoint.X = VisualizationLayer.GetValidLogicalCoordinate(logicalPoint.X, 0.0, 1);
            logicalPoint.Y = VisualizationLayer.GetValidLogicalCoordinate(logicalPoint.Y, 0, 1);

            return logicalPoint;
        }

        /// <summary>
        /// Decides whether an item survives pruning: shapes must intersect the rectangle, point
        /// items must lie in it, and items with no cached location always count as inside, so they
        /// are never pruned.
        /// </summary>
        private static bool InRegion(LocationRect rect, MapObjectInfo info)
        {
            MapShapeData shapeData = info.Item as MapShapeData;

            if (shapeData != null)
            {
                return rect.Intersect(shapeData.GeoBounds);
            }

            if (info.Location.IsEmpty)
            {
                return true;
            }

            return rect.Contains(info.Location);
        }

        /// <summary>
        /// Records the item on its container and, unless the item is its own container, makes the
        /// item the container's DataContext.
        /// </summary>
        private static void LinkContainerToItem(DependencyObject container, object item)
        {
            container.ClearValue(VisualizationLayer.ItemForItemContainerProperty);
            container.SetValue(VisualizationLayer.ItemForItemContainerProperty, item);

            if (container != item)
            {
                container.SetValue(FrameworkElement.DataContextProperty, item);
            }
        }

        /// <summary>
        /// Forwards the new source to Items. A null value clears the source only when no binding is
        /// attached; a bound property passes the null on to Items instead.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = (VisualizationLayer)source;
            IEnumerable oldValue = (IEnumerable)eventArgs.OldValue;
            IEnumerable newValue = (IEnumerable)eventArgs.NewValue;
            BindingExpression itemsSource = target.GetBindingExpression(VisualizationLayer.ItemsSourceProperty);
            bool isBound = itemsSource != null && itemsSource.ParentBinding != null;

            if (eventArgs.NewValue == null && !isBound)
            {
                target.Items.ClearItemsSource();
            }
            else
            {
                target.Items.SetItemsSource(newValue);
            }
        }

        private static void OnItemTemplateChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;

            if (target != null)
            {
                target.ResetItemTemplate();
            }
        }

        private static void OnItemTemplateSelectorChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;

            if (target != null)
            {
                target.ResetItemTemplate();
            }
        }

        /// <summary>
        /// Moves the completion handlers and the reader's Layer link from the old reader to the new
        /// one.
        /// </summary>
        private static void ReaderChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;
            if (target != null)
            {
                AsyncReaderBase reader;

                if (eventArgs.OldValue != null)
                {
                    reader = (AsyncReaderBase)eventArgs.OldValue;
                    reader.PreviewReadShapeDataCompleted -= target.Reader_PreviewReadShapeDataCompleted;
                    reader.ReadShapeDataCompleted -= target.Reader_ReadShapeDataCompleted;
                    reader.Layer = null;
                }

                reader = (AsyncReaderBase)eventArgs.NewValue;
                if (reader != null)
                {
                    reader.Layer = target;
                    reader.PreviewReadShapeDataCompleted += target.Reader_PreviewReadShapeDataCompleted;
                    reader.ReadShapeDataCompleted += target.Reader_ReadShapeDataCompleted;
                }
            }
        }

        /// <summary>
        /// Attaches a tooltip only when the data defines a template, format or style. A template
        /// wins over a format, and a format is shown through ExtendedDataConverter bound to the
        /// Data member. The style is applied in every case, even when it is null.
        /// </summary>
        private static void SetToolTip(ExtendedDataProvider data, FrameworkElement container)
        {
            bool hasToolTipValues = data.ToolTipTemplate != null || data.ToolTipFormat != null || data.ToolTipStyle != null;
            if (hasToolTipValues)
            {
                ToolTip toolTip = new ToolTip();

                if (data.ToolTipTemplate != null)
                {
                    toolTip.Content = data.ExtendedData;
                    toolTip.ContentTemplate = data.ToolTipTemplate;
                }
                else if (data.ToolTipFormat != null)
                {
                    Binding dataBinding = new Binding()
                    {
                        Converter = new ExtendedDataConverter(),
                        ConverterParameter = data.ToolTipFormat,
                        Source = data.ExtendedData,
                        Path = new PropertyPath("Data", new object[0])
                    };
                    toolTip.SetBinding(ContentControl.ContentProperty, dataBinding);
                }
                else if (data.ToolTipStyle != null)
                {
                    toolTip.Content = data.ExtendedData;
                }

                toolTip.Style = data.ToolTipStyle;
                ToolTipService.SetToolTip(container, toolTip);
            }
        }

        /// <summary>
        /// Pushes the layer's fills into shapes whose own fill is null; shapes that already hold a
        /// fill, including clones given by SetShapeFill, keep theirs. Here the layer's instance is
        /// assigned as it is, not cloned.
        /// </summary>
        private static void ShapeFillChangedHandler(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;
            if (target != null)
            {
                MapShapeData shapeData;
                foreach (object item in target.Items)
                {
                    shapeData = item as MapShapeData;
                    if (shapeData != null)
                    {
                        if (shapeData.ShapeFill == null)
                        {
                            shapeData.ShapeFill = target.ShapeFill;
                        }

                        if (shapeData.HighlightFill == null)
                        {
                            shapeData.HighlightFill = target.HighlightFill;
                        }
                    }
                }
            }
        }

        private static void ShapeTemplateChangedHandler(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Reverses LinkContainerToItem; the container's DataContext is cleared only when it was
        /// set from the item.
        /// </summary>
        private static void UnlinkContainerFromItem(MapObjectInfo mapObjectInfo)
        {
            mapObjectInfo.Container.ClearValue(VisualizationLayer.ItemForItemContainerProperty);
            if (mapObjectInfo.Container != mapObjectInfo.Item)
            {
                mapObjectInfo.Container.ClearValue(FrameworkElement.DataContextProperty);
            }
        }

        private static void VirtualizationSourceChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            VisualizationLayer target = source as VisualizationLayer;

            if (target != null)
            {
                // Swaps the request subscription and starts or stops the worker, then clears all
                // virtual items and wakes the worker for a fresh pass.
                target.SetVirtualizationSourceEvents(eventArgs.OldValue, eventArgs.NewValue);
                target.RefreshVirtualSource();
            }
        }

        /// <summary>
        /// Runs on the worker. A response for a zoom band or area that no longer matches the view
        /// is discarded, and its key is dropped from the cache so the cell can be requested again.
        /// Items the layer already holds are filtered out.
        /// </summary>
        private void AddItemsFromResponse(MapItemsRequestEventArgs e)
        {
            bool correctRegion = this.CheckResponseRegion(e);
            if (!correctRegion)
            {
                this.RemoveRequestCacheItem(e.RequestId);
                return;
            }

            List<object> shapeList = new List<object>();

            if (e.ReturnedObjects != null)
            {
                // A null ReturnedObjects is treated as an empty response.
                shapeList = e.ReturnedObjects.ToList();
            }

            if (shapeList.Count > 0)
            {
                Collection<object> correctShapes = new Collection<object>();
                foreach (object item in shapeList)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                        if (!this.handledObjects.ContainsKey(item))
                        {
                            correctShapes.Add(item);
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.handledObjectsSynchronizer);
                        }
                    }
                }

                if (correctShapes.Count > 0)
                {
                    this.AddItemsFromResponse(correctShapes);
                }
            }
        }

        /// <summary>
        /// Runs on the worker and blocks until the UI thread has added the items, so the worker's
        /// next step sees the new items in handledObjects.
        /// </summary>
        private void AddItemsFromResponse(Collection<object> shapes)
        {
            using (ManualResetEvent handler = new ManualResetEvent(false))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (object shape in shapes)
                    {
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                            // Checked again on the UI thread, because another response may have
                            // added the same item since the worker filtered the list.
                            if (!this.handledObjects.ContainsKey(shape))
                            {
                                this.Items.Add(shape);
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(this.handledObjectsSynchronizer);
                            }
                        }
                    }

                    // Items added here may leave a cluster with one member; the cluster is
                    // expanded before the worker resumes.
                    this.ExpandSingleItemClusters();
                    handler.Set();
                }));
                handler.WaitOne();
            }
        }

        /// <summary>
        /// Drains queued responses one at a time, pausing sleepAfterRegionAdded milliseconds after
        /// each. If the view changes and ContinueThread turns false, the rest stay queued for the
        /// next pass.
        /// </summary>
        private void AddItemsFromResponseQueue()
        {
            MapItemsRequestEventArgs queueResponse = null;
            do
            {
                queueResponse = null;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this.responseQueueSynchronizer, ref lockTaken);

                    if (this.responseQueue.Count > 0)
                    {
                        queueResponse = this.responseQueue.Dequeue();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.responseQueueSynchronizer);
                    }
                }
                if (queueResponse != null)
                {
                    this.AddItemsFromResponse(queueResponse);
                    queueResponse.Dispose();
                    Thread.Sleep(this.sleepAfterRegionAdded);
                    if (!this.ContinueThread)
                    {
                        return;
                    }
                }
            }
            while (queueResponse != null);
        }

        /// <summary>
        /// Tries to put the item into a cluster and returns true when it ends up in one. An item
        /// that leaves its cluster's region is removed from it first. When no existing cluster's
        /// region accepts the item, a new cluster is created at the item's location. A clustered
        /// item is taken out of its own cell, because the cluster marker stands for it.
        /// </summary>
        private bool AddItemToCluster(MapObjectInfo newInfo)
        {
            bool result = false;

            IClusterGenerator clusterGenerator = this.ClusterGenerator;
            if (this.ClusteringEnabled && clusterGenerator != null && this.CellCanvas != null && this.MapControl != null && newInfo.Item != null)
            {
                int zoomLevel = this.MapControl.ZoomLevel;

                // Clustering applies below ClusteringEnabledThreshold, and at any zoom while an
                // automatic threshold is still pending.
                if (zoomLevel < this.ClusteringEnabledThreshold || (this.AutoCalculateClusteringThreshold && !this.clusteringThresholdCalculated))
                {
                    if (newInfo.Cluster != null && !clusterGenerator.IsItemInClusterRegion(newInfo.Cluster.Item as ClusterData, newInfo, zoomLevel))
                    {
                        this.RemoveItemFromCluster(newInfo);
                    }

                    if (newInfo.Cluster == null)
                    {
                        Location location = newInfo.Location;
                        if (location.IsEmpty)
                        {
                            // Resolving the location caches it in the info, which the next test
                            // reads.
                            this.GetLocationFromInfo(newInfo);
                        }

                        ClusterData newCluster = null;
                        // With more than 600 clusters and a known location, the region test runs
                        // as a parallel query.
                        if (!newInfo.Location.IsEmpty && this.clusters.Count > 600)
                        {
                            newCluster = this.clusters.Keys.AsParallel().Where(cl => clusterGenerator.IsItemInClusterRegion(cl, newInfo, zoomLevel)).FirstOrDefault();
                        }
                        else
                        {
                            newCluster = this.clusters.Keys.Where(cl => clusterGenerator.IsItemInClusterRegion(cl, newInfo, zoomLevel)).FirstOrDefault();
                        }

                        if (newCluster == null)
                        {
                            // Items without a resolvable location create no cluster and return
                            // false, so the caller tries a cell, which also needs a location.
                            Location itemLocation = this.GetLocationFromInfo(newInfo);
                            if (!itemLocation.IsEmpty)
                            {
                                newCluster = clusterGenerator.CreateCluster(itemLocation, newInfo.Item);
                                Cluster cluster = this.GenerateClusterContainer(newCluster);
                                this.clusters.Add(newCluster, cluster);

                                // The new cluster's container is placed in a cell before the item
                                // joins it.
                                this.AddItemToLayerCell(cluster);
                            }
                        }

                        if (newCluster != null)
                        {
                            newCluster.Add(newInfo);

                            Cluster cluster = this.clusters[newCluster];
                            newInfo.Cluster = cluster;
                            result = true;
                        }
                    }
                    else
                    {
                        // An item already in a cluster whose region still accepts it stays there.
                        result = true;
                    }

                    if (result && newInfo.ParentCell != null)
                    {
                        newInfo.ParentCell.RemoveItem(newInfo);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Places an item into a cluster if possible and otherwise into a layer cell.
        /// </summary>
        private void AddItemToClusterOrCell(MapObjectInfo info)
        {
            this.IsInItemAllocationStage = true;
            if (!this.AddItemToCluster(info))
            {
                this.AddItemToLayerCell(info);
            }

            this.IsInItemAllocationStage = false;
        }

        /// <summary>
        /// Finds the cell for the item's location and moves the item there. Items whose location
        /// stays unknown are not placed in any cell. It does nothing until the template has
        /// supplied CellCanvas and a map is attached.
        /// </summary>
        private void AddItemToLayerCell(MapObjectInfo info)
        {
            if (this.CellCanvas != null && this.MapControl != null)
            {
                Location location = this.GetLocationFromInfo(info);

                // When the location can only come from the data template, the presenter is placed
                // on the live canvas for one measure pass, so a location set in the template
                // content can be read, and then put back where it was.
                if (location.IsEmpty && !(info.Item is ExtendedDataProvider))
                {
                    ContentPresenter presenter = info.Container as ContentPresenter;
                    if (presenter != null)
                    {
                        if (info.ParentCell == null)
                        {
                            // A presenter with no cell is not yet in the visual tree, so it is
                            // added to the canvas just for the measure.
                            this.CellCanvas.Children.Add(presenter);
                        }
                        else if (info.ParentCell.Visibility != Visibility.Visible)
                        {
                            info.ParentCell.Children.Remove(presenter);
                            this.CellCanvas.Children.Add(presenter);
                        }

                        presenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        location = MapMathHelper.GetLocationFromContentPresenter(presenter);

                        if (info.ParentCell == null)
                        {
                            this.CellCanvas.Children.Remove(presenter);
                        }
                        else if (info.ParentCell.Visibility != Visibility.Visible)
                        {
                            this.CellCanvas.Children.Remove(presenter);
                            info.ParentCell.Children.Add(presenter);
                        }
                    }
                }

                if (!location.IsEmpty)
                {
                    info.SetLocation(location, this, false);

                    MapShapeData shapeData = info.Item as MapShapeData;
                    if (shapeData != null)
                    {
                        // Moving a shape between cells is bracketed by Lock and Unlock on the
                        // shape data.
                        shapeData.Lock();
                    }

                    MapLayerCell oldCell = info.ParentCell;
                    MapLayerCell actualCell = this.GetCellForLocation(info.Location, info.LogicalCoordinates);

                    if (oldCell == actualCell)
                    {
                        // Same cell as before: only the cell's arrange is invalidated so the item
                        // is positioned again.
                        actualCell?.InvalidateArrange();
                    }
                    else
                    {
                        if (oldCell != null)
                        {
                            this.RemoveItemFromLayerCell(info);
                        }

                        if (actualCell != null)
                        {
                            // The cell's extended region grows to cover the item, which matters
                            // for shapes larger than one cell, before the visibility test in
                            // ArrangeCell.
                            actualCell.UpdateExtendedRegion(info);
                            if (!this.CellCanvas.Children.Contains(actualCell))
                            {
                                // A cell not yet on the canvas is positioned and added first, if
                                // it intersects the view.
                                this.ArrangeCell(actualCell, true);
                            }

                            actualCell.AddItem(info);
                        }
                    }

                    if (shapeData != null)
                    {
                        shapeData.Unlock();
                    }
                }
            }
        }

        /// <summary>
        /// Shows and positions a cell whose extended region intersects the map view, or hides it
        /// and takes it off the canvas. Hidden cells stay in the zoom table, so they can be shown
        /// again later without being rebuilt.
        /// </summary>
        private void ArrangeCell(MapLayerCell cell, bool useLayoutRounding, bool forceRefresh = false)
        {
            // Any scale transform left from a zoom gesture is dropped on every arrange.
            cell.ShapeScaleTransform = null;
            if (cell.ExtendedRegion.Intersect(this.MapControl.LocationRect))
            {
                Visibility oldVisibility = cell.Visibility;
                if (oldVisibility != Visibility.Visible)
                {
                    cell.Visibility = Visibility.Visible;
                }

                Point cellPosition = cell.LogicalCoordinates;

                Point pixelPoint = Location.LogicalToPixel(this.MapControl, cellPosition);

                // A NaN or infinite pixel position, for example from a view that is not yet laid
                // out, leaves the cell where it is and off the canvas if it was not already there.
                if (!double.IsNaN(pixelPoint.X) && !double.IsNaN(pixelPoint.Y) && !double.IsInfinity(pixelPoint.X) && !double.IsInfinity(pixelPoint.Y))
                {
                    // Rounds to whole pixels only when both the layer's UseLayoutRounding and the
                    // caller ask for it; the constructor turns the layer setting off.
                    if (this.UseLayoutRounding)
                    {
                        if (useLayoutRounding)
                        {
                            pixelPoint = new Point(Math.Round(pixelPoint.X), Math.Round(pixelPoint.Y));
                        }
                    }

                    // A cell that was hidden, or a forced refresh, makes the cell rebuild its
                    // content.
                    if (oldVisibility != Visibility.Visible || forceRefresh)
                    {
                        cell.Refresh();
                    }

                    double left = Canvas.GetLeft(cell);
                    double top = Canvas.GetTop(cell);

                    // Writes the position only when it differs at the third decimal. An unset
                    // Canvas.Left reads as NaN, which never compares equal, so the first arrange
                    // always sets it.
                    if (Math.Round(left, 3) != Math.Round(pixelPoint.X, 3))
                    {
                        Canvas.SetLeft(cell, pixelPoint.X);
                    }

                    if (Math.Round(top, 3) != Math.Round(pixelPoint.Y, 3))
                    {
                        Canvas.SetTop(cell, pixelPoint.Y);
                    }

                    if (!this.CellCanvas.Children.Contains(cell))
                    {
                        this.CellCanvas.Children.Add(cell);
                    }
                }
            }
            else
            {
                // A cell outside the view is collapsed, its shapes lose their scale transform, and
                // it leaves the canvas.
                cell.Visibility = Visibility.Collapsed;
                cell.ClearScaleTransformOnShapes();
                this.CellCanvas.Children.Remove(cell);
            }
        }

        /// <summary>
        /// Arranges every cell of the current zoom level, including cells currently hidden, which
        /// become visible again when they re-enter the view.
        /// </summary>
        private void ArrangeCells(bool useLayoutRounding, bool forceRefresh)
        {
            Dictionary<int, MapLayerCell> currentCellList = this.GetLayerCellsAtCurrentZoom();
            foreach (MapLayerCell cell in currentCellList.Values)
            {
                this.ArrangeCell(cell, useLayoutRounding, forceRefresh);
            }
        }

        /// <summary>
        /// Runs on the worker and waits while the UI thread compares the response's zoom band and
        /// region with the current map zoom and the area of the last request pass.
        /// </summary>
        private bool CheckResponseRegion(MapItemsRequestEventArgs e)
        {
            using (ManualResetEvent handler = new ManualResetEvent(false))
            {
                bool correctRegion = false;
                // requestLocationRect is read on the worker when BeginInvoke is called, then
                // passed into the UI-thread check as rect.
                this.Dispatcher.BeginInvoke(new Action<LocationRect>((rect) =>
                {
                    int zoomLevel = this.MapControl == null ? -1 : this.MapControl.ZoomLevel;
                    LocationRect region = e.Region;
                    // The zoom band is half-open: [MinZoom, MaxZoom), except that the map's
                    // maximum zoom is included when it is the band's MaxZoom. With no map,
                    // zoomLevel is -1, so the test fails for any non-negative MinZoom.
                    if (zoomLevel >= e.MinZoom
                        && (zoomLevel < e.MaxZoom || (this.MapControl != null && zoomLevel == this.MapControl.MaxZoomLevel && zoomLevel == e.MaxZoom))
                        && rect.Intersect(region))
                    {
                        correctRegion = true;
                    }

                    handler.Set();
                }), this.requestLocationRect);
                handler.WaitOne();

                return correctRegion;
            }
        }

        /// <summary>
        /// Empties a container: the content goes first, then any shape path's geometry, and the
        /// template last. The removal event is raised only for shapes.
        /// </summary>
        private void ClearItemContainer(MapObjectInfo info)
        {
            ContentPresenter container = info.Container as ContentPresenter;
            if (container != null)
            {
                container.Content = null;

                MapShapeData shapeData = info.Item as MapShapeData;
                if (shapeData != null)
                {
                    Path path = container.FindChildByType<Path>();
                    if (path != null)
                    {
                        path.ClearValue(Path.DataProperty);
                    }

                    if (this.MapShapeVisualizationRemoved != null)
                    {
                        this.MapShapeVisualizationRemoved(this, new MapShapeOperationEventArgs(shapeData, null, info.Container as FrameworkElement));
                    }
                }

                container.ContentTemplate = null;
            }
        }

        /// <summary>
        /// Drops queued responses, then removes every item through Items, then forgets every
        /// requested key so all cells are requested again.
        /// </summary>
        private void ClearItems()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.responseQueueSynchronizer, ref lockTaken);
                this.responseQueue.Clear();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.responseQueueSynchronizer);
                }
            }

            this.Items.Clear();
            
            lockTaken = false;
            try
            {
                Monitor.Enter(this.requestCacheSynchronizer, ref lockTaken);
                this.requestCache.Clear();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.requestCacheSynchronizer);
                }
            }
        }

        private void ClearScaleTransformOnShapes()
        {
            Dictionary<int, MapLayerCell> currentCellList = this.GetLayerCellsAtCurrentZoom();
            foreach (MapLayerCell cell in currentCellList.Values)
            {
                cell.ClearScaleTransformOnShapes();
            }
        }

        /// <summary>
        /// Lets the colorizer colour the whole list, then switches each shape back to its regular
        /// fill so the new colours show.
        /// </summary>
        private void ColorizeList(IEnumerable<object> list)
        {
            this.Colorizer.Colorize(list);

            MapShapeData shDat;
            foreach (object data in list)
            {
                shDat = data as MapShapeData;
                if (shDat != null)
                {
                    shDat.UseRegularFill();
                }
            }
        }

        /// <summary>
        /// Re-colours after an Items change when the colorizer is flagged for a reset and supports
        /// it. The flag is cleared afterwards, so one change triggers one recolouring.
        /// </summary>
        private void ColorizeObjects(NotifyCollectionChangedEventArgs args)
        {
            if (this.Colorizer != null && (this.Colorizer.UsageMode & ColorizerUsageMode.ResetOnItemsChanged) != 0 && this.Colorizer.ResetOnItemsChanged)
            {
                IEnumerable<object> list = null;
                // With NewItemReset, a pure addition prepares and colours only the added items;
                // any other change uses every item.
                if ((this.Colorizer.UsageMode & ColorizerUsageMode.NewItemReset) != 0 && args.NewItems != null && args.NewItems.Count > 0 && (args.OldItems == null || args.OldItems.Count == 0))
                {
                    list = this.GetElementsForColorizerReset(args.NewItems);
                }
                else
                {
                    list = this.GetElementsForColorizerReset();
                }

                this.Colorizer.Prepare(list);
                if (this.Colorizer.IsPrepared && (this.Colorizer.UsageMode & ColorizerUsageMode.Separately) == 0)
                {
                    this.ColorizeList(list);
                }

                this.Colorizer.ResetOnItemsChanged = false;
            }
        }

        /// <summary>
        /// A UIElement item is its own container; any other item gets a new ContentPresenter. KML
        /// points attach their events to that presenter.
        /// </summary>
        private DependencyObject CreateContainer(object item)
        {
            DependencyObject container = null;
            if (item is UIElement)
            {
                container = item as DependencyObject;
            }
            else
            {
                container = new ContentPresenter();

                KmlPointData pointData = item as KmlPointData;
                if (pointData != null)
                {
                    pointData.AttachEvents(container as FrameworkElement);
                }
            }

            this.PrepareItemContainer(container, item);
            VisualizationLayer.LinkContainerToItem(container, item);

            return container;
        }

        /// <summary>
        /// Creates the collection that owns the items; OnCollectionChanged is the path through
        /// which its changes reach the layer.
        /// </summary>
        private void CreateItemCollectionAndGenerator()
        {
            this.items = new MapItemsCollection(this);
        }

        /// <summary>
        /// Builds the request parameters for the one-based grid index. The band runs from that
        /// grid's MinZoom up to the next grid's MinZoom, or to the map's MaxZoomLevel for the last
        /// grid.
        /// </summary>
        private RequestThreadParams CreateThreadParameters(int matrixIndex)
        {
            this.topLeftOfRegion = new Point(0, 0);
            this.bottomRightOfRegion = new Point(1, 1);

            // matrixIndex is one-based, so the active grid sits at matrixIndex - 1 and the next
            // grid at matrixIndex.
            ZoomLevelGrid currentGrid = this.ZoomLevelGridList[matrixIndex - 1];
            ZoomLevelGrid nextGrid = matrixIndex == this.ZoomLevelGridList.Count ? null : this.ZoomLevelGridList[matrixIndex];

            double sourceMinZoom = currentGrid.MinZoom;
            double destMinZoom = nextGrid == null ? this.MapControl.MaxZoomLevel : nextGrid.MinZoom;

            Point topLeft = VisualizationLayer.GetValidLogicalPoint(this.MapControl.LogicalOrigin);
            Point bottomRight = this.MapControl.LogicalOrigin;
            bottomRight = new Point(bottomRight.X + this.MapControl.MapViewLogicalSize.Width, this.MapControl.LogicalOrigin.Y + this.MapControl.MapViewLogicalSize.Height);
            bottomRight = VisualizationLayer.GetValidLogicalPoint(bottomRight);

            // Request cells keep a fixed logical size across the band: the view's logical width is
            // scaled back by 2^(zoom - MinZoom). For a 1024-pixel-wide map showing 0.25 logical
            // units at MinZoom with CellWidth 256, each cell is 0.25 × 256 / 1024 = 0.0625 wide.
            double regionMultiplierDelta = Math.Pow(2, this.MapControl.ZoomLevel - sourceMinZoom);
            Size regionRatio = this.MapControl.MapViewLogicalSize;
            double regionVerticalMultiplier = regionRatio.Width * currentGrid.CellWidth * regionMultiplierDelta / this.MapControl.ActualWidth;
            double regionHorizontalMultiplier = this.MapControl.MapViewLogicalSize.Height * currentGrid.CellHeight * regionMultiplierDelta / this.MapControl.ActualHeight;

            RequestThreadParams result = new RequestThreadParams
            {
                MinZoom = sourceMinZoom,
                MaxZoom = destMinZoom,
                TopLeft = topLeft,
                BottomRight = bottomRight,
                LatitudeMultiplier = regionHorizontalMultiplier,
                LongitudeMultiplier = regionVerticalMultiplier,
                LocationRect = this.MapControl.LocationRect,
            };

            return result;
        }

        /// <summary>
        /// Records the cell's key as still in use, then requests the cell only when the key is not
        /// cached and the worker should continue.
        /// </summary>
        private void DataRequest(HashSet<string> usedKeys, Point upperLeft, Point lowerRight)
        {
            string requestKey = VisualizationLayer.GetKey(this.threadParams.MinZoom, this.threadParams.MaxZoom, upperLeft, lowerRight);
            // The key is recorded even when no request is sent, so RemoveUnusedRequestCacheItems
            // keeps it.
            usedKeys.Add(requestKey);
            bool requestSent;

            if (this.ContinueThread)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this.requestCacheSynchronizer, ref lockTaken);
                    requestSent = this.requestCache.Contains(requestKey);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.requestCacheSynchronizer);
                    }
                }

                if (!requestSent)
                {
                    this.DataRequest(this.threadParams.MinZoom, this.threadParams.MaxZoom, upperLeft, lowerRight);
                }
            }
        }

        /// <summary>
        /// Converts the cell to geographic corners and raises a request only when the cell
        /// intersects the current view. The cache is checked and updated under one lock, so a key
        /// is requested at most once while it stays cached.
        /// </summary>
        private void DataRequest(double minZoom, double maxZoom, Point upperLeft, Point lowerRight)
        {
            if (this.MapControl != null)
            {
                Location location1 = this.MapControl.SpatialReference.LogicalToGeographic(upperLeft);
                Location location2 = this.MapControl.SpatialReference.LogicalToGeographic(lowerRight);

                LocationRect region = new LocationRect(location1, location2);

                if (this.MapControl.LocationRect.Intersect(region))
                {
                    string requestKey = VisualizationLayer.GetKey(minZoom, maxZoom, upperLeft, lowerRight);
                    bool requestSent = false;

                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.requestCacheSynchronizer, ref lockTaken);
                        if (!this.requestCache.Contains(requestKey))
                        {
                            this.requestCache.Add(requestKey);
                            requestSent = true;
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.requestCacheSynchronizer);
                        }
                    }

                    if (requestSent)
                    {
                        MapItemsRequestEventArgs args = new MapItemsRequestEventArgs(minZoom, maxZoom, location1, location2, requestKey);
                        args.Layer = this;
                        // The event is raised on the calling thread, which is the worker when
                        // called through RunDataRequests; the handler receives the key as the
                        // request id.
                        this.ItemsRequestHandler(this, args);
                    }
                }
            }
        }

        /// <summary>
        /// Releases an item's container: KML events are detached, shapes deactivated, the container
        /// emptied and unlinked, and the info's layout handler detached. After this the info has no
        /// container and a shape has no parent cell.
        /// </summary>
        private void DisposeContainer(MapObjectInfo info)
        {
            KmlPointData pointData = info.Item as KmlPointData;
            if (pointData != null)
            {
                pointData.DetachEvents(info.Container as FrameworkElement);
            }

            MapShapeData shapeData = info.Item as MapShapeData;
            if (shapeData != null)
            {
                shapeData.Deactivate();
            }

            this.ClearItemContainer(info);
            VisualizationLayer.UnlinkContainerFromItem(info);
            info.DetachLayoutUpdated();
            info.Container = null;

            if (shapeData != null)
            {
                shapeData.ParentCell = null;
            }
        }

        /// <summary>
        /// Runs on the UI thread through AddItems. It queues the response and wakes the worker;
        /// without a running worker the response stays queued.
        /// </summary>
        private void EnqueueResponse(MapItemsRequestEventArgs e)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.responseQueueSynchronizer, ref lockTaken);
                this.responseQueue.Enqueue(e);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.responseQueueSynchronizer);
                }
            }

            if (this.thread != null)
            {
                this.virtualSourceProcessorManager.Set();
            }
        }

        /// <summary>
        /// Automatically expands clusters which are single
        /// </summary>
        private void ExpandSingleItemClusters()
        {
            // A cluster marked to auto-expand is expanded as soon as it holds exactly one item.
            foreach (ClusterData data in this.clusters.Keys)
            {
                if (data.AutoExpandWhenSingle && data.Count == 1)
                {
                    data.ClusterState = ClusterState.Expanded;
                }
            }
        }

        /// <summary>
        /// Wraps a cluster's data in a container built the same way as an item's.
        /// </summary>
        private Cluster GenerateClusterContainer(ClusterData item)
        {
            DependencyObject container = this.CreateContainer(item);
            Cluster cluster = new Cluster(item, container);

            return cluster;
        }

        /// <summary>
        /// Creates the item's container and its bookkeeping info at the given index.
        /// </summary>
        private MapObjectInfo GenerateContainer(object item, int index)
        {
            DependencyObject container = this.CreateContainer(item);
            MapObjectInfo mapObjectInfo = new MapObjectInfo(item, container, index);

            return mapObjectInfo;
        }

        /// <summary>
        /// Caches the logical height of a 256-pixel row at this zoom; without a map or provider
        /// nothing is cached.
        /// </summary>
        private void GenerateZoomLevelRegions(int zoomLevel)
        {
            double zoomLevelRegion;
            if (this.MapControl != null && this.MapControl.Provider != null && !this.zoomLevelRegions.TryGetValue(zoomLevel, out zoomLevelRegion))
            {
                zoomLevelRegion = MapMathHelper.PixelToLogicalSize(this.MapControl.Provider, 256, zoomLevel);
                this.zoomLevelRegions.Add(zoomLevel, zoomLevelRegion);
            }
        }

        private MapLayerCell GetCellForItem(MapObjectInfo info)
        {
            MapLayerCell cell = null;

            if (this.MapControl != null && this.MapControl.Provider != null)
            {
                Dictionary<int, MapLayerCell> currentCellList = this.GetLayerCellsAtCurrentZoom();
                cell = currentCellList.Values.Where(c => c.Contains(info)).FirstOrDefault();
            }

            return cell;
        }

        /// <summary>
        /// Returns the cell for a location at the current zoom and creates it if needed. Rows come
        /// from the logical Y coordinate, columns from the longitude, each about 256 pixels wide.
        /// The cell is keyed by its region's UniqueId.
        /// </summary>
        private MapLayerCell GetCellForLocation(Location location, Point logical)
        {
            MapLayerCell result = null;

            if (this.MapControl != null && this.MapControl.Provider != null)
            {
                double zoomLevelRegion;
                if (!this.zoomLevelRegions.TryGetValue(this.currentZoomLevel, out zoomLevelRegion))
                {
                    this.GenerateZoomLevelRegions(this.currentZoomLevel);
                    zoomLevelRegion = this.zoomLevelRegions[this.currentZoomLevel];
                }

                // Snaps the logical Y down to the start of its row: with a row height of 0.25, Y
                // 0.6 gives floor(2.4) × 0.25 = 0.5, so the row spans 0.5 to 0.75.
                double mn = Math.Floor(logical.Y / zoomLevelRegion) * zoomLevelRegion;
                Location location1 = this.MapControl.Provider.SpatialReference.LogicalToGeographic(new Point(0, mn));
                Location location2 = this.MapControl.Provider.SpatialReference.LogicalToGeographic(new Point(0, mn + zoomLevelRegion));
                LocationRect region = new LocationRect(location1, location2);

                Size logicalSize = MapMathHelper.GetGeoSizeAtZoomLevel(this.MapControl.Provider, this.currentZoomLevel, location1, new Size(256, 256));
                // Snaps the longitude to the start of its column: with MinLongitude -180 and
                // columns 90 degrees wide, longitude 100 gives -180 + floor(280 / 90) × 90 = 90,
                // so the cell spans 90 to 180.
                double lon = this.MapControl.Provider.SpatialReference.MinLongitude + Math.Floor((location.Longitude - this.MapControl.Provider.SpatialReference.MinLongitude) / logicalSize.Width) * logicalSize.Width;
                location1 = new Location(region.North, lon);
                location2 = new Location(region.South, lon + logicalSize.Width);

                LocationRect extendedRegion = new LocationRect(location1, location2);

                Dictionary<int, MapLayerCell> currentCellList = this.GetLayerCellsAtCurrentZoom();

                if (!currentCellList.TryGetValue(extendedRegion.UniqueId, out result))
                {
                    result = new MapLayerCell()
                    {
                        Layer = this,
                        ExtendedRegion = extendedRegion,
                        Region = extendedRegion,
                        LogicalCoordinates = this.MapControl.SpatialReference.GeographicToLogical(extendedRegion.Northwest),
                        LogicalSize = this.MapControl.GetLogicalSize(extendedRegion),
                        ZoomLevel = this.currentZoomLevel,
                    };
                    currentCellList.Add(extendedRegion.UniqueId, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Every item in Items that implements IExtendedData, enumerated lazily.
        /// </summary>
        private IEnumerable<object> GetElementsForColorizerReset()
        {
            return this.GetElementsForColorizerReset(this.Items);
        }

        private IEnumerable<object> GetElementsForColorizerReset(System.Collections.IList list)
        {
            foreach (object item in list)
            {
                if (item is IExtendedData)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Every IExtendedData item in Items followed by every one in the given list; an item in
        /// both is enumerated twice.
        /// </summary>
        private IEnumerable<object> GetElementsForColorizerResetExtended(System.Collections.IList list)
        {
            foreach (object item in this.Items)
            {
                if (item is IExtendedData)
                {
                    yield return item;
                }
            }

            foreach (object item in list)
            {
                if (item is IExtendedData)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The cell table for currentZoomLevel, created empty on first use.
        /// </summary>
        private Dictionary<int, MapLayerCell> GetLayerCellsAtCurrentZoom()
        {
            return this.GetLayerCellsAtZoomLevel(this.currentZoomLevel);
        }

        private Dictionary<int, MapLayerCell> GetLayerCellsAtZoomLevel(int zoomLevel)
        {
            Dictionary<int, MapLayerCell> result;
            if (!this.layerCells.TryGetValue(zoomLevel, out result))
            {
                result = new Dictionary<int, MapLayerCell>();
                this.layerCells.Add(zoomLevel, result);
            }

            return result;
        }

        /// <summary>
        /// Runs on the worker: it blocks until the UI thread has refreshed threadParams and the
        /// state flag, then returns that flag.
        /// </summary>
        private bool GetParameters()
        {
            using (ManualResetEvent handler = new ManualResetEvent(false))
            {
                this.Dispatcher.BeginInvoke(new Action<ManualResetEvent>(this.UpdateThreadParameters), handler);
                handler.WaitOne();
            }

            return this.GetParametersState();
        }

        /// <summary>
        /// Reads the flag under parametersSynchronizer, because the UI thread and the worker both
        /// write it.
        /// </summary>
        private bool GetParametersState()
        {
            bool value;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.parametersSynchronizer, ref lockTaken);
                value = this.threadParametersChanged;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.parametersSynchronizer);
                }
            }

            return value;
        }

        /// <summary>
        /// Clamps a point into the request grid bounds, which CreateThreadParameters sets to the
        /// whole 0..1 logical square.
        /// </summary>
        private Point GetValidRegionPoint(Point logicalPoint)
        {
            logicalPoint.X = VisualizationLayer.GetValidLogicalCoordinate(logicalPoint.X, this.topLeftOfRegion.X, this.bottomRightOfRegion.X);
            logicalPoint.Y = VisualizationLayer.GetValidLogicalCoordinate(logicalPoint.Y, this.topLeftOfRegion.Y, this.bottomRightOfRegion.Y);

            return logicalPoint;
        }

        private void MapSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resized map gets a new clip, and its cells are moved to their new pixel positions.
            this.SetClip(e.NewSize);
            this.RefreshCells();
        }

        private void MapZoomChanging(object sender, PropertyChangingEventArgs e)
        {
            // Only the zoom level before the first change of a gesture is recorded, so
            // PreviousZoomLevel keeps the level the gesture started from.
            if (!this.MapControl.ZoomingStarted.IsZoomingActive)
            {
                this.PreviousZoomLevel = (int)e.OldValue;
            }
        }

        /// <summary>
        /// Handles a zoom change. The worker state is updated first. When zooming out would fill
        /// the view with more than PreliminaryClearThreshold items, everything is taken out of the
        /// cells before MapZoomingFinished places it again.
        /// </summary>
        private void MapZoomChanged(object sender, EventArgs e)
        {
            int increment;

            LocationRect viewPort = this.MapControl.LocationRect;
            viewPort.MapControl = this.MapControl;
            // Clears virtual items if the new zoom falls into a different grid band.
            this.UpdateVirtualItemsForZoom();

            if (this.PreviousZoomLevel > this.MapControl.ZoomLevel)
            {
                // Without clustering, or when this zoom-out crosses below the clustering
                // threshold, individual items are counted; otherwise clusters are counted.
                if (!this.ClusteringEnabled || (this.PreviousZoomLevel >= this.ClusteringEnabledThreshold && this.MapControl.ZoomLevel < this.ClusteringEnabledThreshold))
                {
                    lock (this.handledObjectsSynchronizer)
                    {
                        increment = this.handledObjects.Values.Where(info => viewPort.Contains(this.GetLocationFromInfo(info))).Count();
                        if (increment > VisualizationLayer.PreliminaryClearThreshold)
                        {
                            foreach (MapObjectInfo info in this.handledObjects.Values)
                            {
                                if (!this.RemoveItemFromCluster(info))
                                {
                                    this.RemoveItemFromLayerCell(info);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Collapsed clusters count as one marker each; clusters in any other state
                    // count all their items, because their items are shown separately.
                    increment = 0;
                    foreach (Cluster cluster in this.clusters.Values)
                    {
                        if (viewPort.Contains(this.GetLocationFromInfo(cluster)))
                        {
                            ClusterData data = cluster.Item as ClusterData;

                            if (data != null)
                            {
                                if (data.ClusterState != ClusterState.None)
                                {
                                    increment += data.Count;
                                }
                                else
                                {
                                    increment++;
                                }
                            }
                        }
                    }

                    if (increment > VisualizationLayer.PreliminaryClearThreshold)
                    {
                        foreach (Cluster cluster in this.clusters.Values)
                        {
                            ClusterData data = cluster.Item as ClusterData;

                            if (data != null)
                            {
                                if (data.ClusterState != ClusterState.None)
                                {
                                    foreach (MapObjectInfo info in data.Items.Values)
                                    {
                                        this.RemoveItemFromLayerCell(info);
                                    }
                                }

                                this.RemoveItemFromLayerCell(cluster);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adopts the new zoom as the cell grid zoom, then defers the rebuild to the dispatcher. It
        /// re-prepares templates if they depend on zoom, drops clusters the generator flags, and
        /// places every item again; the placement is forced when templates depend on zoom.
        /// </summary>
        private void MapZoomingFinished(object sender, RoutedEventArgs e)
        {
            this.currentZoomLevel = this.MapControl.ZoomLevel;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.AllowDataTemplateForZoomLevel)
                {
                    this.ResetItemTemplate();
                }

                if (this.ClusteringEnabled)
                {
                    if (this.GenerateClustersOnZoom)
                    {
                        // Flagged clusters are collected first, because RemoveCluster changes the
                        // dictionary being iterated.
                        List<Cluster> removeList = new List<Cluster>();
                        foreach (Cluster cl in this.clusters.Values)
                        {
                            if (this.ClusterGenerator.RegenerationNeeded(cl.Item as ClusterData, this.currentZoomLevel))
                            {
                                removeList.Add(cl);
                            }
                        }

                        foreach (Cluster cl in removeList)
                        {
                            this.RemoveCluster(cl);
                        }
                    }

                    if (this.AllowDataTemplateForZoomLevel)
                    {
                        this.ResetClusterTemplate();
                    }
                }

                this.ResetItems(this.AllowDataTemplateForZoomLevel);
            }));
        }

        /// <summary>
        /// Registers a new item: it fixes the index, renumbers the items after it, creates its
        /// container and info, places it, and activates shape data last.
        /// </summary>
        private void OnItemAdded(object item, int index)
        {
            this.ValidateAndCorrectIndex(item, ref index);

            int count = this.Items.Count;
            // The item already sits at index in Items, so every later item's stored index is set
            // to its current position.
            for (int i = index + 1; i < count; i++)
            {
                object currentItem = this.Items[i];
                if (currentItem != null)
                {
                    MapObjectInfo info = null;
                    bool lockTaken = false;

                    try
                    {
                        Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);

                        if (this.handledObjects.TryGetValue(currentItem, out info))
                        {
                            info.Index = i;
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.handledObjectsSynchronizer);
                        }
                    }
                }
            }

            MapObjectInfo containerObject = this.GenerateContainer(item, index);

            bool lockTaken2 = false;
            try
            {
                Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken2);
                // Adding the same item twice throws here, because handledObjects is keyed by the
                // item.
                this.handledObjects.Add(containerObject.Item, containerObject);
            }
            finally
            {
                if (lockTaken2)
                {
                    Monitor.Exit(this.handledObjectsSynchronizer);
                }
            }

            this.AddItemToClusterOrCell(containerObject);

            MapShapeData data = item as MapShapeData;
            if (data != null)
            {
                data.Activate();
            }
        }

        /// <summary>
        /// A replace is handled as a removal followed by an addition at the same index.
        /// </summary>
        private void OnItemReplaced(object removed, object added, int index)
        {
            this.OnItemRemoved(removed, index);
            this.OnItemAdded(added, index);
        }

        /// <summary>
        /// Unregisters a removed item: renumbers the items that moved up, takes it out of its
        /// cluster and cell, and releases its container and info.
        /// </summary>
        private void OnItemRemoved(object item, int index)
        {
            MapObjectInfo info = null;
            this.ValidateAndCorrectIndex(item, ref index);

            int count = this.Items.Count;
            // After the removal, the items from index onward have moved up one place and are
            // renumbered to their current positions.
            for (int i = index; i < count; i++)
            {
                object currentItem = this.Items[i];
                if (currentItem != null)
                {
                    info = null;
                    bool lockTakenInfo = false;

                    try
                    {
                        Monitor.Enter(this.handledObjectsSynchronizer, ref lockTakenInfo);

                        if (this.handledObjects.TryGetValue(currentItem, out info))
                        {
                            info.Index = i;
                        }
                    }
                    finally
                    {
                        if (lockTakenInfo)
                        {
                            Monitor.Exit(this.handledObjectsSynchronizer);
                        }
                    }
                }
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);

                if (this.handledObjects.TryGetValue(item, out info))
                {
                    if (!this.RemoveItemFromCluster(info))
                    {
                        this.RemoveItemFromLayerCell(info);
                    }
                    this.DisposeContainer(info);
                    info.Dispose();
                    this.handledObjects.Remove(item);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.handledObjectsSynchronizer);
                }
            }
        }

        /// <summary>
        /// Rebuilds everything from Items in order, then flags the colorizer so ColorizeObjects
        /// recolours the whole set.
        /// </summary>
        private void OnRefresh()
        {
            this.RemoveAllInternal();
            int count = this.Items.Count;
            for (int i = 0; i < count; i++)
            {
                object item = this.Items[i];

                this.OnItemAdded(item, i);
            }

            if (this.Colorizer != null)
            {
                this.Colorizer.ResetOnItemsChanged = true;
            }
        }

        /// <summary>
        /// Fills a ContentPresenter with the item and its template, then adds a tooltip for
        /// extended data and wires shape data to the layer, its colour and its fill. Items that are
        /// their own UIElement container are left unchanged.
        /// </summary>
        private void PrepareItemContainer(DependencyObject container, object item)
        {
            ContentPresenter presenter = container as ContentPresenter;
            if (presenter != null)
            {
                presenter.Content = item;
                this.SetContentTemplate(presenter, item);

                ExtendedDataProvider extendedDataProvider = item as ExtendedDataProvider;
                if (extendedDataProvider != null)
                {
                    VisualizationLayer.SetToolTip(extendedDataProvider, presenter);
                }

                MapShapeData shapeData = item as MapShapeData;
                // A MapShapeBindableWrapper template puts its shape data in Content, so shape data
                // is also looked for there.
                if (shapeData == null)
                {
                    shapeData = presenter.Content as MapShapeData;
                }

                if (shapeData != null)
                {
                    shapeData.Layer = this;

                    // In Separately mode each shape is coloured as it is prepared, instead of all
                    // at once in ColorizeList.
                    if (this.Colorizer != null && (this.Colorizer.UsageMode & ColorizerUsageMode.Separately) != 0)
                    {
                        this.Colorizer.SetColor(shapeData);
                    }

                    this.SetShapeFill(shapeData);
                    shapeData.UseRegularFill();

                    if (this.MapShapeVisualizationCreated != null)
                    {
                        this.MapShapeVisualizationCreated(this, new MapShapeOperationEventArgs(shapeData, null, container as FrameworkElement));
                    }
                }
            }
        }

        /// <summary>
        /// Loads the template once; if its root is a MapShapeBindableWrapper bound to the item, the
        /// presenter shows the wrapper's shape data through ShapeTemplate. Returns true when the
        /// swap was made.
        /// </summary>
        private bool PreprocessMapShapeTemplate(DataTemplate template, ContentPresenter presenter, object item)
        {
            MapShapeBindableWrapper wrapper = template.LoadContent() as MapShapeBindableWrapper;

            if (wrapper != null)
            {
                wrapper.DataContext = item;
                wrapper.ShapeData.Layer = this;

                wrapper.UpdateShapeData();
                presenter.Content = wrapper.ShapeData;

                presenter.ContentTemplate = this.ShapeTemplate;
            }

            return wrapper != null;
        }

        /// <summary>
        /// Handles single-item Add, Remove and Replace notifications from Items, and Reset from any
        /// sender. Each handled change also restarts the automatic threshold calculation and may
        /// recolour.
        /// </summary>
        private void ProcessCollectionChangedAction(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Notifications arriving before Items exists are ignored.
            if (this.items != null && (sender == this.Items || args.Action == NotifyCollectionChangedAction.Reset))
            {
                this.ResetClusteringThreshold();

                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Only one item per notification is supported; a range notification
                        // throws.
                        if (args.NewItems.Count != 1)
                        {
                            throw new System.NotSupportedException("Range Actions Not Supported");
                        }

                        this.OnItemAdded(args.NewItems[0], args.NewStartingIndex);
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        if (args.OldItems.Count != 1)
                        {
                            throw new System.NotSupportedException("Range Actions Not Supported");
                        }

                        this.OnItemRemoved(args.OldItems[0], args.OldStartingIndex);
                        break;

                    case NotifyCollectionChangedAction.Replace:
                        if (args.OldItems.Count != 1)
                        {
                            throw new System.NotSupportedException("Range Actions Not Supported");
                        }

                        this.OnItemReplaced(args.OldItems[0], args.NewItems[0], args.NewStartingIndex);
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        this.OnRefresh();
                        break;

                    // Move and any other action throw.
                    default:
                        throw new System.NotSupportedException(string.Format("Unexpected Collection Change Action: {0}", args.Action));
                }

                this.ColorizeObjects(args);
            }
        }

        /// <summary>
        /// When a reader is about to publish items, the colorizer is prepared either with only the
        /// new items (NewItemReset) or with existing and new items together, and its reset flag is
        /// cleared.
        /// </summary>
        private void Reader_PreviewReadShapeDataCompleted(object sender, PreviewReadShapeDataCompletedEventArgs e)
        {
            if (this.Colorizer != null && e.Error == null && (this.Colorizer.UsageMode & ColorizerUsageMode.ResetOnItemsChanged) != 0)
            {
                IEnumerable<object> list = null;
                if ((this.Colorizer.UsageMode & ColorizerUsageMode.NewItemReset) != 0)
                {
                    list = this.GetElementsForColorizerReset(e.Items);
                }
                else
                {
                    list = this.GetElementsForColorizerResetExtended(e.Items);
                }

                this.Colorizer.Prepare(list);
                if (this.Colorizer.IsPrepared && (this.Colorizer.UsageMode & ColorizerUsageMode.Separately) == 0)
                {
                    this.ColorizeList(list);
                }

                this.Colorizer.ResetOnItemsChanged = false;
            }
        }

        /// <summary>
        /// A successful read flags the colorizer, so the next Items change recolours.
        /// </summary>
        private void Reader_ReadShapeDataCompleted(object sender, ReadShapeDataCompletedEventArgs e)
        {
            if (this.Colorizer != null && e.Error == null)
            {
                this.Colorizer.ResetOnItemsChanged = true;
            }
        }

        /// <summary>
        /// Positions every non-empty cell of the current zoom and drops empty cells from the zoom
        /// table and from the canvas.
        /// </summary>
        private void RefreshCells(bool forceRefresh = false)
        {
            if (this.MapControl != null && this.CellCanvas != null)
            {
                Dictionary<int, MapLayerCell> currentCellList = this.GetLayerCellsAtCurrentZoom();
                List<MapLayerCell> toRemove = new List<MapLayerCell>();

                foreach (MapLayerCell cell in currentCellList.Values)
                {
                    if (cell.Children.Count == 0)
                    {
                        toRemove.Add(cell);
                    }
                    else
                    {
                        this.ArrangeCell(cell, true, forceRefresh);
                    }
                }

                foreach (MapLayerCell cell in toRemove)
                {
                    currentCellList.Remove(cell.Region.UniqueId);
                }

                // The children are copied first, because removing cells while enumerating the
                // canvas's own collection would change it. Every child is cast to MapLayerCell, so
                // the canvas must hold only cells at this point.
                UIElement[] children = new UIElement[this.CellCanvas.Children.Count];
                this.CellCanvas.Children.CopyTo(children, 0);
                foreach (UIElement child in children)
                {
                    MapLayerCell cell = (MapLayerCell)child;
                    if (cell.Children.Count == 0)
                    {
                        cell.ClearScaleTransformOnShapes();
                        this.CellCanvas.Children.Remove(cell);
                    }
                }
            }
        }

        /// <summary>
        /// Worker loop. Each signal fetches parameters on the UI thread, then waits
        /// updateSleepTime. If parameters are still valid, it issues requests, prunes stale keys
        /// and items, and adds queued responses. Movement during the wait marks the parameters as
        /// changed, and the pass starts over.
        /// </summary>
        private void RequestThread(object parameter)
        {
            object[] paramArray = parameter as object[];
            ManualResetEvent resetThread = paramArray[0] as ManualResetEvent;
            AutoResetEvent virtualSourceProcessorManager = paramArray[1] as AutoResetEvent;

            bool exitThread = false;

            while (!exitThread)
            {
                // Blocks until UpdateVirtualItems, EnqueueResponse, StopBackgroundThread or the
                // initial signal sets the event.
                WaitHandle.WaitAll(new WaitHandle[] { virtualSourceProcessorManager });
                bool changedState = this.GetParameters();

                // Without usable parameters the worker only waits, and exits if the reset event is
                // set.
                if (!changedState)
                {
                    if (resetThread.WaitOne(this.updateSleepTime))
                    {
                        exitThread = true;
                        break;
                    }

                    continue;
                }

                // This wait doubles as the stop check: a set reset event ends the loop.
                if (resetThread.WaitOne(this.updateSleepTime))
                {
                    exitThread = true;
                    break;
                }

                if (this.ContinueThread)
                {
                    // Parameters are fetched a second time after the wait, so requests use the
                    // view as it is now.
                    changedState = this.GetParameters();

                    if (changedState)
                    {
                        HashSet<string> usedKeys = this.RunDataRequests();

                        if (this.ContinueThread)
                        {
                            this.RemoveVirtualItems(usedKeys);
                        }

                        if (this.ContinueThread)
                        {
                            this.AddItemsFromResponseQueue();
                        }
                    }
                }
            }

            // The worker closes both events it was given; StopBackgroundThread has already
            // released the fields that held them.
            resetThread.Close();
            virtualSourceProcessorManager.Close();
        }

        /// <summary>
        /// Removes a cluster completely: the marker leaves its cell, the entry leaves the
        /// dictionary, then the cluster and its container are disposed.
        /// </summary>
        private void RemoveCluster(Cluster cluster)
        {
            this.RemoveItemFromLayerCell(cluster);

            ClusterData data = cluster.Item as ClusterData;
            this.clusters.Remove(data);

            cluster.Dispose();
            this.DisposeContainer(cluster);
        }

        /// <summary>
        /// Takes the item out of its cluster and deletes the cluster when it becomes empty and
        /// DeleteWhenEmpty is set. It returns false in every path, so callers that branch on the
        /// result also detach the item from its cell.
        /// </summary>
        private bool RemoveItemFromCluster(MapObjectInfo info)
        {
            bool result = false;

            if (this.ClusteringEnabled && info.Cluster != null)
            {
                ClusterData data = info.Cluster.Item as ClusterData;
                if (data != null)
                {
                    data.Remove(info);

                    if (data.Count == 0 && data.DeleteWhenEmpty)
                    {
                        this.RemoveCluster(info.Cluster);
                    }
                }

                info.Cluster = null;
            }

            return result;
        }

        /// <summary>
        /// Detaches the item from its cell. A cell whose Children count is already zero is first
        /// dropped from the zoom table and the canvas.
        /// </summary>
        private void RemoveItemFromLayerCell(MapObjectInfo info)
        {
            if (info.ParentCell != null)
            {
                if (info.ParentCell.Children.Count == 0)
                {
                    this.RemoveLayerCell(info.ParentCell);
                }

                info.ParentCell.RemoveItem(info);
                info.ParentCell = null;
            }
        }

        /// <summary>
        /// Forgets the cell at the current zoom and takes it off the canvas after clearing its
        /// shapes' scale transforms.
        /// </summary>
        private void RemoveLayerCell(MapLayerCell cell)
        {
            Dictionary<int, MapLayerCell> currentCellList = this.GetLayerCellsAtCurrentZoom();
            currentCellList.Remove(cell.Region.UniqueId);
            
            if (this.CellCanvas != null)
            {
                cell.ClearScaleTransformOnShapes();
                this.CellCanvas.Children.Remove(cell);
            }
        }

        /// <summary>
        /// Forgets one request key, so the cell can be requested again.
        /// </summary>
        private void RemoveRequestCacheItem(string key)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.requestCacheSynchronizer, ref lockTaken);
                if (this.requestCache.Contains(key))
                {
                    this.requestCache.Remove(key);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.requestCacheSynchronizer);
                }
            }
        }

        /// <summary>
        /// Runs on the worker: it collects items that fall outside the last requested area and
        /// removes them from Items on the UI thread.
        /// </summary>
        private void RemoveUnusedItems()
        {
            MapObjectInfo[] unused = null;
            bool lockTaken = false;
            {
                unused = null;
                LocationRect rect = this.requestLocationRect;
                try
                {
                    Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                    unused = this.handledObjects.Values.Where(item => !VisualizationLayer.InRegion(rect, item)).ToArray();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.handledObjectsSynchronizer);
                    }
                }
            }

            if (unused.Length > 0)
            {
                this.RemoveUnusedItems(unused);
            }
        }

        /// <summary>
        /// Blocks the worker until the UI thread has removed the items; each removal goes through
        /// the collection-change path.
        /// </summary>
        private void RemoveUnusedItems(MapObjectInfo[] list)
        {
            using (ManualResetEvent handler = new ManualResetEvent(false))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (MapObjectInfo info in list)
                    {
                        this.Items.Remove(info.Item);
                    }
                    handler.Set();
                }));

                handler.WaitOne();
            }
        }

        /// <summary>
        /// Forgets every cached key that the last pass did not produce. The keys are copied under
        /// the lock and removed one at a time.
        /// </summary>
        private void RemoveUnusedRequestCacheItems(HashSet<string> usedKeys)
        {
            string[] unusedKeys;
            bool lockTaken;

            lockTaken = false;
            try
            {
                Monitor.Enter(this.requestCacheSynchronizer, ref lockTaken);
                unusedKeys = this.requestCache.Cast<string>().Where(c => !usedKeys.Contains(c)).ToArray();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.requestCacheSynchronizer);
                }
            }

            foreach (string key in unusedKeys)
            {
                this.RemoveRequestCacheItem(key);
            }
        }

        /// <summary>
        /// Prunes keys first and then items, so cells that left the view are requested again if
        /// they come back.
        /// </summary>
        private void RemoveVirtualItems(HashSet<string> usedKeys)
        {
            this.RemoveUnusedRequestCacheItems(usedKeys);
            this.RemoveUnusedItems();
        }

        /// <summary>
        /// Covers the visible logical area with fixed-size request cells aligned to the grid
        /// origin. It requests each one and records its key, and stores the covered geographic area
        /// in requestLocationRect. Returns the keys produced in this pass.
        /// </summary>
        private HashSet<string> RunDataRequests()
        {
            HashSet<string> usedKeys = new HashSet<string>();

            double longitudeMultiplier = this.threadParams.LongitudeMultiplier;
            double latitudeMultiplier = this.threadParams.LatitudeMultiplier;

            // Cell indexes of the view's edges. With cells 0.0625 wide and the view spanning X
            // 0.30 to 0.55, left is (int)4.8 = 4 and right is ceil(8.8) = 9, so columns 4 to 8
            // cover 0.25 to 0.5625.
            int leftPosition = (int)((this.threadParams.TopLeft.X - this.topLeftOfRegion.X) / longitudeMultiplier);
            int upPosition = (int)((this.threadParams.TopLeft.Y - this.topLeftOfRegion.Y) / latitudeMultiplier);
            int rightPosition = (int)Math.Ceiling((this.threadParams.BottomRight.X - this.topLeftOfRegion.X) / longitudeMultiplier);
            int downPosition = (int)Math.Ceiling((this.threadParams.BottomRight.Y - this.topLeftOfRegion.Y) / latitudeMultiplier);

            // A view entirely before the grid origin, or with no width or height, sends nothing
            // and leaves requestLocationRect as it was.
            if (rightPosition > 0 && downPosition > 0 && rightPosition > leftPosition && downPosition > upPosition)
            {
                // Negative indexes, from a view starting before the origin, are clamped to the
                // first row or column.
                leftPosition = leftPosition < 0 ? 0 : leftPosition;
                upPosition = upPosition < 0 ? 0 : upPosition;
                Point referencePoint = new Point(this.topLeftOfRegion.X + longitudeMultiplier * leftPosition, this.topLeftOfRegion.Y + latitudeMultiplier * upPosition);
                referencePoint = this.GetValidRegionPoint(referencePoint);
                double xHelper = referencePoint.X;
                bool finishedVerticalRange = false;

                Point wholeBottomRight = referencePoint;
                Point wholeUpperLeft = referencePoint;

                for (int y = upPosition; y < downPosition && !finishedVerticalRange; y++)
                {
                    referencePoint.X = xHelper;

                    bool finishedHorizontalRange = false;
                    for (int x = leftPosition; x < rightPosition && !finishedHorizontalRange; x++)
                    {
                        Point currentBottomRight = new Point(referencePoint.X + longitudeMultiplier, referencePoint.Y + latitudeMultiplier);
                        currentBottomRight = this.GetValidRegionPoint(currentBottomRight);
                        this.DataRequest(usedKeys, referencePoint, currentBottomRight);

                        // Each cell is clamped to the grid bounds, and reaching the bound ends the
                        // row or the whole scan early.
                        finishedVerticalRange = currentBottomRight.Y >= this.bottomRightOfRegion.Y;
                        finishedHorizontalRange = currentBottomRight.X >= this.bottomRightOfRegion.X;

                        referencePoint.X = currentBottomRight.X;
                        wholeBottomRight = currentBottomRight;
                    }
                    referencePoint.Y += latitudeMultiplier;
                }

                // The covered area runs from the first cell's upper-left corner to the last cell's
                // lower-right corner; the map is read from the worker thread here.
                if (this.MapControl != null)
                {
                    Location wholeUpperLeftLocation = this.MapControl.SpatialReference.LogicalToGeographic(wholeUpperLeft);
                    Location wholeBottomRightLocation = this.MapControl.SpatialReference.LogicalToGeographic(wholeBottomRight);
                    this.requestLocationRect = new LocationRect(wholeUpperLeftLocation, wholeBottomRightLocation);
                }
            }

            return usedKeys;
        }

        /// <summary>
        /// Prepares every cluster container again with the current cluster templates.
        /// </summary>
        private void ResetClusterTemplate()
        {
            foreach (Cluster cluster in this.clusters.Values)
            {
                this.PrepareItemContainer(cluster.Container, cluster.Item);
            }
        }

        /// <summary>
        /// Prepares every item container again with the current templates and fills, under the
        /// handledObjects lock.
        /// </summary>
        private void ResetItemTemplate()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                foreach (MapObjectInfo info in this.handledObjects.Values)
                {
                    this.PrepareItemContainer(info.Container, info.Item);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.handledObjectsSynchronizer);
                }
            }
        }

        /// <summary>
        /// Moves the request event from the old source to the new one. A new source after an old
        /// one drops items from the old source, and the worker starts; without a source the worker
        /// stops.
        /// </summary>
        private void SetVirtualizationSourceEvents(object oldObject, object newObject)
        {
            IMapItemsVirtualizationSource oldSource = oldObject as IMapItemsVirtualizationSource;
            if (oldSource != null)
            {
                this.ItemsRequestHandler -= oldSource.MapItemsRequest;
            }

            IMapItemsVirtualizationSource source = newObject as IMapItemsVirtualizationSource;
            if (source != null)
            {
                this.ItemsRequestHandler += source.MapItemsRequest;

                if (oldSource != null)
                {
                    this.ClearItems();
                }

                this.StartBackgroundThread();
            }
            else
            {
                this.StopBackgroundThread();
            }
        }

        /// <summary>
        /// Writes the flag under parametersSynchronizer so that the worker and the UI thread see
        /// one value.
        /// </summary>
        private void SetParametersState(bool state)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.parametersSynchronizer, ref lockTaken);
                this.threadParametersChanged = state;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.parametersSynchronizer);
                }
            }
        }

        /// <summary>
        /// Gives a shape its own clone of the layer's highlight fill and shape fill, or of the
        /// default fill, wherever the shape has none. Fills the shape already has are kept.
        /// </summary>
        private void SetShapeFill(MapShapeData data)
        {
            if (data.HighlightFill == null && this.HighlightFill != null)
            {
                data.HighlightFill = this.HighlightFill.Clone();
            }

            if (data.ShapeFill == null)
            {
                if (this.ShapeFill != null)
                {
                    data.ShapeFill = this.ShapeFill.Clone();
                }
                else
                {
                    data.ShapeFill = this.defaultShapeFill.Clone();
                }
            }
        }

        /// <summary>
        /// Starts the worker once; a second call while one runs does nothing. It is a background
        /// thread, so it does not keep the process alive.
        /// </summary>
        private void StartBackgroundThread()
        {
            if (this.thread == null)
            {
                this.resetThread = new ManualResetEvent(false);
                // Created signalled, so the worker makes its first pass immediately.
                this.virtualSourceProcessorManager = new AutoResetEvent(true);
                Thread newThread = new Thread(this.RequestThread);
                newThread.IsBackground = true;
                newThread.Start(new object[] { this.resetThread, this.virtualSourceProcessorManager });
                this.thread = newThread;
            }
        }

        /// <summary>
        /// Clears the fields first, so later wake-ups see no thread. Then it sets the reset event
        /// and wakes the worker, which exits after its next parameter fetch and closes both events.
        /// </summary>
        private void StopBackgroundThread()
        {
            if (this.thread != null)
            {
                this.thread = null;
                this.resetThread.Set();
                this.resetThread = null;
                this.virtualSourceProcessorManager.Set();
                this.virtualSourceProcessorManager = null;
            }
        }

        /// <summary>
        /// Refreshes the legend only for a colorizer that provides ranges.
        /// </summary>
        private void UpdateLegend(object sender, EventArgs e)
        {
            IMapShapeColorizer colorizer = sender as IMapShapeColorizer;

            if (this.legend != null && colorizer != null && (colorizer.UsageMode & ColorizerUsageMode.ProvidesRanges) != 0)
            {
                this.legend.Refresh(colorizer);
            }
        }

        /// <summary>
        /// Passes every item's current location back through SetLocation with its last argument
        /// true, so logical coordinates are recomputed for the current map.
        /// </summary>
        private void UpdateLogicalCoordinates()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.handledObjectsSynchronizer, ref lockTaken);
                foreach (MapObjectInfo info in this.handledObjects.Values)
                {
                    info.SetLocation(info.Location, this, true);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.handledObjectsSynchronizer);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread for the worker. When the map is sized, the layer is visible, a
        /// source is set and grids exist, it marks parameters valid and copies RenderWhileMotion.
        /// It picks the grid for the zoom and builds threadParams. It always releases the waiting
        /// worker.
        /// </summary>
        private void UpdateThreadParameters(ManualResetEvent handler)
        {
            ZoomLevelGridCollection gridList = this.ZoomLevelGridList;

            if (this.MapControl != null && this.MapControl.ActualWidth > 0 && this.MapControl.ActualHeight > 0 && this.Visibility == Visibility.Visible &&
                this.VirtualizationSource != null && gridList != null && gridList.Count > 0)
            {
                this.SetParametersState(true);
                this.renderWhileMotion = this.RenderWhileMotion;

                // Scans from the last grid down and takes the first whose MinZoom is at most the
                // zoom. With MinZooms 3, 9 and 14 at zoom 10, index is 1 and matrixIndex is 2,
                // giving the band 9 to 14.
                int index = gridList.Count - 1;
                int matrixIndex = -1;
                int zoomLevel = this.MapControl.ZoomLevel;

                for (; index > -1; index--)
                {
                    if (gridList[index].MinZoom <= zoomLevel)
                    {
                        matrixIndex = index + 1;
                        break;
                    }
                }

                // When no grid applies, threadParams keeps its previous values and
                // lastRequestedIndex becomes -1.
                if (index != -1 && matrixIndex != -1)
                {
                    this.threadParams = this.CreateThreadParameters(matrixIndex);
                }

                this.lastRequestedIndex = matrixIndex;
            }
            else
            {
                this.SetParametersState(false);
            }

            handler.Set();
        }

        /// <summary>
        /// Called on every viewport change: it marks the parameters as changed, which halts the
        /// worker's pass when RenderWhileMotion is off, and wakes the worker to start over.
        /// </summary>
        private void UpdateVirtualItems()
        {
            if (this.thread != null)
            {
                this.SetParametersState(false);
                this.virtualSourceProcessorManager.Set();
            }
        }

        /// <summary>
        /// On zoom, it clears every virtual item when the zoom leaves all grid bands or lands in a
        /// different band than the last request. Moving from zoom 8 to 9 with grids at 3 and 9
        /// changes the band from 1 to 2 and clears everything.
        /// </summary>
        private void UpdateVirtualItemsForZoom()
        {
            ZoomLevelGridCollection gridList = this.ZoomLevelGridList;

            if (this.thread != null && this.MapControl != null && this.MapControl.ActualWidth > 0 && this.MapControl.ActualHeight > 0 && 
                this.Visibility == Visibility.Visible && 
                this.VirtualizationSource != null && gridList != null && gridList.Count > 0)
            {
                int index = gridList.Count - 1;
                int matrixIndex = -1;
                int zoomLevel = this.MapControl.ZoomLevel;

                for (; index > -1; index--)
                {
                    if (gridList[index].MinZoom <= zoomLevel)
                    {
                        matrixIndex = index + 1;
                        break;
                    }
                }

                // No grid covers this zoom, so nothing from the old band stays.
                if (index == -1)
                {
                    this.ClearItems();
                }
                else if (matrixIndex != this.lastRequestedIndex)
                {
                    this.ClearItems();
                }

                this.lastRequestedIndex = matrixIndex;
            }
        }

        /// <summary>
        /// Replaces a negative index with the item's position in Items. An item that cannot be
        /// found throws InvalidOperationException.
        /// </summary>
        private void ValidateAndCorrectIndex(object item, ref int index)
        {
            if (index < 0)
            {
                index = this.Items.IndexOf(item);
                if (index < 0)
                {
                    throw new InvalidOperationException(string.Format("Collection Add Event Missing Item: {0}", item));
                }
            }
        }

        private void VisualizationLayerLoaded(object sender, RoutedEventArgs e)
        {
            // A source set before the layer was loaded gets its worker here.
            if (this.VirtualizationSource != null)
            {
                this.StartBackgroundThread();
            }
        }

        private void VisualizationLayerUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloading stops the worker, and it restarts when the layer is loaded again.
            this.StopBackgroundThread();
        }
    }
}
