namespace Telerik.Windows.Controls.Map
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Whether the map is inside a zoom: IsZoomingActive from the first zoom change until the
    /// zoom settles, and ZoomChangedCalled once the zoom level has changed during it.
    /// </summary>
    public class MapZoomingState
    {
        public bool IsZoomingActive { get; internal set; }

        public bool ZoomChangedCalled { get; internal set; }
    }

    /// <summary>
    /// Base of the map providers: the projection of the map and its imagery settings.
    /// </summary>
    public abstract class MapProviderBase : DependencyObject
    {
        internal static readonly ISpatialReference DefaultSpatialReference = new MercatorProjection();

        /// <summary>
        /// Gets the projection of the map: spherical Mercator unless a provider gives its own.
        /// </summary>
        public virtual ISpatialReference SpatialReference
        {
            get { return DefaultSpatialReference; }
        }

        /// <summary>
        /// Gets the width, in pixels, of one tile of the imagery; the world is this wide at zoom 0.
        /// </summary>
        public virtual int TileSize
        {
            get { return 256; }
        }
    }

    /// <summary>
    /// A provider whose imagery comes from tile sources, keyed by their UniqueId.
    /// </summary>
    public abstract class TiledProvider : MapProviderBase
    {
        protected TiledProvider()
        {
            this.MapSources = new Dictionary<string, TiledMapSource>();
        }

        public Dictionary<string, TiledMapSource> MapSources { get; private set; }

        /// <summary>
        /// Copies the provider settings shared by all tiled providers onto a copy.
        /// </summary>
        protected void InheritParameters(TiledProvider copy)
        {
            foreach (var pair in this.MapSources)
            {
                if (!copy.MapSources.ContainsKey(pair.Key))
                {
                    copy.MapSources.Add(pair.Key, pair.Value);
                }
            }
        }
    }

    /// <summary>
    /// A source of map tiles: at tile level n the world is 2^n pixels wide, so with 256-pixel
    /// tiles tile level 8 is zoom level 0.
    /// </summary>
    public abstract class TiledMapSource
    {
        protected TiledMapSource(int minZoomLevel, int maxZoomLevel, int tileWidth, int tileHeight)
        {
            this.MinZoomLevel = minZoomLevel;
            this.MaxZoomLevel = maxZoomLevel;
            this.TileWidth = tileWidth;
            this.TileHeight = tileHeight;
            this.UniqueId = this.GetType().FullName;
        }

        public event EventHandler InitializeCompleted;

        public int MinZoomLevel { get; private set; }

        public int MaxZoomLevel { get; private set; }

        public int TileWidth { get; private set; }

        public int TileHeight { get; private set; }

        public string UniqueId { get; protected set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Prepares the source; it must end by raising InitializeCompleted.
        /// </summary>
        public virtual void Initialize()
        {
            this.RaiseInitializeCompleted();
        }

        internal Uri GetTileUri(int tileLevel, int tilePositionX, int tilePositionY)
        {
            return this.GetTile(tileLevel, tilePositionX, tilePositionY);
        }

        /// <summary>
        /// Converts a tile level to a zoom level: the tile level less the power of two of the
        /// tile width (8 for 256-pixel tiles).
        /// </summary>
        protected int ConvertTileToZoomLevel(int tileLevel)
        {
            return tileLevel - (int)Math.Round(Math.Log(this.TileWidth, 2));
        }

        protected abstract Uri GetTile(int tileLevel, int tilePositionX, int tilePositionY);

        protected void RaiseInitializeCompleted()
        {
            this.IsInitialized = true;
            var handler = this.InitializeCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The map: a Mercator view of the world at a zoom level (the world is TileSize * 2^zoom
    /// pixels wide) around a center, hosting layers that it hands itself to.
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
    public class RadMap : ItemsControl
    {
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(int), typeof(RadMap), new FrameworkPropertyMetadata(1, OnZoomLevelChanged, CoerceZoomLevel));
        public static readonly DependencyProperty InternalZoomLevelProperty = DependencyProperty.Register("InternalZoomLevel", typeof(int), typeof(RadMap), new PropertyMetadata(1, OnInternalZoomLevelChanged));
        public static readonly DependencyProperty MinZoomLevelProperty = DependencyProperty.Register("MinZoomLevel", typeof(int), typeof(RadMap), new PropertyMetadata(1, OnZoomBoundsChanged));
        public static readonly DependencyProperty MaxZoomLevelProperty = DependencyProperty.Register("MaxZoomLevel", typeof(int), typeof(RadMap), new PropertyMetadata(20, OnZoomBoundsChanged));
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Location), typeof(RadMap), new PropertyMetadata(new Location(0, 0), OnViewChanged));
        public static readonly DependencyProperty ProviderProperty = DependencyProperty.Register("Provider", typeof(MapProviderBase), typeof(RadMap), new PropertyMetadata(null, OnViewChanged));
        public static readonly DependencyProperty UseSpringAnimationsProperty = DependencyProperty.Register("UseSpringAnimations", typeof(bool), typeof(RadMap), new PropertyMetadata(false));
        public static readonly DependencyProperty ZoomBarVisibilityProperty = DependencyProperty.Register("ZoomBarVisibility", typeof(Visibility), typeof(RadMap), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty ZoomBarPresetsVisibilityProperty = DependencyProperty.Register("ZoomBarPresetsVisibility", typeof(Visibility), typeof(RadMap), new PropertyMetadata(Visibility.Visible));

        public static readonly RoutedEvent ZoomingFinishedEvent = EventManager.RegisterRoutedEvent("ZoomingFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadMap));

        static RadMap()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadMap), new FrameworkPropertyMetadata(typeof(RadMap)));
        }

        private readonly object viewSynchronizer = new object();
        private MapTilesPresenter tilesPresenter;
        private ISpatialReference spatialReference = MapProviderBase.DefaultSpatialReference;
        private LocationRect locationRect;

        public RadMap()
        {
            this.ZoomingStarted = new MapZoomingState();
            this.UpdateView();
        }

        public event EventHandler<PropertyChangingEventArgs> ZoomChanging;

        public event EventHandler ZoomChanged;

        public event RoutedEventHandler ZoomingFinished
        {
            add { this.AddHandler(ZoomingFinishedEvent, value); }
            remove { this.RemoveHandler(ZoomingFinishedEvent, value); }
        }

        public int ZoomLevel
        {
            get { return (int)this.GetValue(ZoomLevelProperty); }
            set { this.SetValue(ZoomLevelProperty, value); }
        }

        public int MinZoomLevel
        {
            get { return (int)this.GetValue(MinZoomLevelProperty); }
            set { this.SetValue(MinZoomLevelProperty, value); }
        }

        public int MaxZoomLevel
        {
            get { return (int)this.GetValue(MaxZoomLevelProperty); }
            set { this.SetValue(MaxZoomLevelProperty, value); }
        }

        [TypeConverter(typeof(LocationConverter))]
        public Location Center
        {
            get { return (Location)this.GetValue(CenterProperty); }
            set { this.SetValue(CenterProperty, value); }
        }

        public MapProviderBase Provider
        {
            get { return (MapProviderBase)this.GetValue(ProviderProperty); }
            set { this.SetValue(ProviderProperty, value); }
        }

        public bool UseSpringAnimations
        {
            get { return (bool)this.GetValue(UseSpringAnimationsProperty); }
            set { this.SetValue(UseSpringAnimationsProperty, value); }
        }

        public Visibility ZoomBarVisibility
        {
            get { return (Visibility)this.GetValue(ZoomBarVisibilityProperty); }
            set { this.SetValue(ZoomBarVisibilityProperty, value); }
        }

        public Visibility ZoomBarPresetsVisibility
        {
            get { return (Visibility)this.GetValue(ZoomBarPresetsVisibilityProperty); }
            set { this.SetValue(ZoomBarPresetsVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets the zoom state, read by the layers while a zoom is under way.
        /// </summary>
        public MapZoomingState ZoomingStarted { get; private set; }

        /// <summary>
        /// Gets the projection of the provider, or spherical Mercator without one. It is a copy
        /// kept by UpdateView, so the layers' request thread may read it.
        /// </summary>
        public ISpatialReference SpatialReference
        {
            get
            {
                lock (this.viewSynchronizer)
                {
                    return this.spatialReference;
                }
            }
        }

        /// <summary>
        /// Gets the width of the whole world in pixels at the current zoom.
        /// </summary>
        public double WorldPixelSize
        {
            get { return (this.Provider != null ? this.Provider.TileSize : 256) * Math.Pow(2, this.ZoomLevel); }
        }

        /// <summary>
        /// Gets the part of the logical world (the unit square) the view shows.
        /// </summary>
        public Size MapViewLogicalSize
        {
            get
            {
                double world = this.WorldPixelSize;
                return new Size(this.ActualWidth / world, this.ActualHeight / world);
            }
        }

        /// <summary>
        /// Gets the logical point at the top left of the view.
        /// </summary>
        public Point LogicalOrigin
        {
            get
            {
                Point center = this.SpatialReference.GeographicToLogical(this.Center);
                Size size = this.MapViewLogicalSize;
                return new Point(center.X - (size.Width / 2), center.Y - (size.Height / 2));
            }
        }

        /// <summary>
        /// Gets the geographic rectangle the view shows: a copy kept by UpdateView, so the layers'
        /// request thread may read it.
        /// </summary>
        public LocationRect LocationRect
        {
            get
            {
                lock (this.viewSynchronizer)
                {
                    return this.locationRect;
                }
            }
        }

        /// <summary>
        /// Gets the logical size of a geographic rectangle.
        /// </summary>
        public Size GetLogicalSize(LocationRect rect)
        {
            Point northWest = this.SpatialReference.GeographicToLogical(rect.Northwest);
            Point southEast = this.SpatialReference.GeographicToLogical(rect.Southeast);
            return new Size(Math.Abs(southEast.X - northWest.X), Math.Abs(southEast.Y - northWest.Y));
        }

        /// <summary>
        /// Gets the geographic size (degrees of longitude by degrees of latitude) of a pixel size
        /// placed at a location at the current zoom.
        /// </summary>
        public Size GetGeoSize(Location location, Size pixelSize)
        {
            return MapMathHelper.GetGeoSizeAtZoomLevel(this.Provider, this.ZoomLevel, location, pixelSize);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.tilesPresenter = this.GetTemplateChild("PART_TilesPresenter") as MapTilesPresenter;
            if (this.tilesPresenter != null)
            {
                this.tilesPresenter.Map = this;
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            SetMap(element, this);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            SetMap(element, null);
            base.ClearContainerForItemOverride(element, item);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.UpdateView();
            this.NotifyLayers(false);
        }

        private static void SetMap(DependencyObject element, RadMap map)
        {
            var visualizationLayer = element as VisualizationLayer;
            if (visualizationLayer != null)
            {
                visualizationLayer.MapControl = map;
            }

            var mapLayer = element as MapLayer;
            if (mapLayer != null)
            {
                mapLayer.MapControl = map;
            }

            var mapControl = element as MapBaseControl;
            if (mapControl != null)
            {
                mapControl.MapControl = map;
            }
        }

        private static object CoerceZoomLevel(DependencyObject d, object value)
        {
            RadMap map = (RadMap)d;
            return Math.Max(map.MinZoomLevel, Math.Min(map.MaxZoomLevel, (int)value));
        }

        private static void OnZoomBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ZoomLevelProperty);
        }

        private static void OnInternalZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadMap)d).ZoomLevel = (int)e.NewValue;
        }

        /// <summary>
        /// A zoom change is announced before it is seen (ZoomChanging), then reported
        /// (ZoomChanged), and the zoom ends with ZoomingFinished once the layers were told.
        /// </summary>
        private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadMap map = (RadMap)d;
            var changing = map.ZoomChanging;
            if (changing != null)
            {
                changing(map, new PropertyChangingEventArgs(e.OldValue, e.NewValue));
            }

            map.ZoomingStarted.IsZoomingActive = true;
            map.ZoomingStarted.ZoomChangedCalled = true;
            map.UpdateView();
            map.SetCurrentValue(InternalZoomLevelProperty, e.NewValue);
            var changed = map.ZoomChanged;
            if (changed != null)
            {
                changed(map, EventArgs.Empty);
            }

            map.ZoomingStarted.IsZoomingActive = false;
            map.ZoomingStarted.ZoomChangedCalled = false;
            map.NotifyLayers(true);
            map.RaiseEvent(new RoutedEventArgs(ZoomingFinishedEvent, map));
        }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadMap)d).UpdateView();
            ((RadMap)d).NotifyLayers(false);
        }

        /// <summary>
        /// Copies the projection and the viewed rectangle from the provider, centre, zoom and size,
        /// on the UI thread.
        /// </summary>
        private void UpdateView()
        {
            var provider = this.Provider;
            var reference = provider != null && provider.SpatialReference != null ? provider.SpatialReference : MapProviderBase.DefaultSpatialReference;
            lock (this.viewSynchronizer)
            {
                this.spatialReference = reference;
            }

            Point origin = this.LogicalOrigin;
            Size size = this.MapViewLogicalSize;
            var rect = new LocationRect(reference.LogicalToGeographic(origin), reference.LogicalToGeographic(new Point(origin.X + size.Width, origin.Y + size.Height))) { MapControl = this };
            lock (this.viewSynchronizer)
            {
                this.locationRect = rect;
            }
        }

        private void NotifyLayers(bool motionFinished)
        {
            if (this.tilesPresenter != null)
            {
                this.tilesPresenter.Refresh();
            }

            foreach (object item in this.Items)
            {
                ILayer layer = item as ILayer;
                if (layer != null)
                {
                    layer.MultiscaleImage_ViewportChanged(this, new RoutedEventArgs());
                    if (motionFinished)
                    {
                        layer.MultiscaleImage_MotionFinished(this, new RoutedEventArgs());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Base of the controls that work on a map (the zoom bar): they are told when their map is
    /// set and initialized and their own template is applied.
    /// </summary>
    public abstract class MapBaseControl : Control
    {
        public static readonly DependencyProperty MapControlProperty = DependencyProperty.Register("MapControl", typeof(RadMap), typeof(MapBaseControl), new PropertyMetadata(null, OnMapControlChanged));

        private bool templateApplied;

        public RadMap MapControl
        {
            get { return (RadMap)this.GetValue(MapControlProperty); }
            set { this.SetValue(MapControlProperty, value); }
        }

        /// <summary>
        /// Initializes with the map again once the template parts are there.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.templateApplied = true;
            RadMap map = this.MapControl;
            if (map != null && map.IsInitialized)
            {
                this.OnMapInitialize(null, map);
            }
        }

        protected virtual void OnMapInitialize(RadMap oldMapControl, RadMap newMapControl)
        {
        }

        private static void OnMapControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapBaseControl control = (MapBaseControl)d;
            RadMap oldMap = e.OldValue as RadMap;
            RadMap newMap = e.NewValue as RadMap;
            if (newMap == null || newMap.IsInitialized)
            {
                control.InitializeMap(oldMap, newMap);
                return;
            }

            EventHandler handler = null;
            handler = (s, args) =>
            {
                newMap.Initialized -= handler;
                if (control.MapControl == newMap)
                {
                    control.InitializeMap(oldMap, newMap);
                }
            };
            newMap.Initialized += handler;
        }

        /// <summary>
        /// A new map waits for the template; OnApplyTemplate then initializes with it.
        /// </summary>
        private void InitializeMap(RadMap oldMap, RadMap newMap)
        {
            if (newMap == null || this.templateApplied)
            {
                this.OnMapInitialize(oldMap, newMap);
            }
        }
    }

    /// <summary>
    /// A command shown by a map control: its routed command and parameter, how it is drawn, and
    /// whether it is offered.
    /// </summary>
    public class CommandDescription
    {
        public CommandDescription()
        {
            this.IsAllowed = true;
        }

        public RoutedUICommand Command { get; set; }

        public object CommandParameter { get; set; }

        public DataTemplate DataTemplate { get; set; }

        public Uri ImageUri { get; set; }

        public bool IsAllowed { get; set; }
    }

    /// <summary>
    /// The map math the layers share: sizes at a zoom, and values read from item containers.
    /// </summary>
    internal static class MapMathHelper
    {
        /// <summary>
        /// A point is valid when it is finite and not the off-screen marker (-10000, -10000).
        /// </summary>
        public static bool IsPositionValid(Point point)
        {
            return !double.IsNaN(point.X) && !double.IsNaN(point.Y) && !double.IsInfinity(point.X) && !double.IsInfinity(point.Y)
                && !(point.X == -10000 && point.Y == -10000);
        }

        /// <summary>
        /// Gets the logical size of a pixel length at a zoom level.
        /// </summary>
        public static double PixelToLogicalSize(MapProviderBase provider, double pixels, int zoomLevel)
        {
            return pixels / ((provider != null ? provider.TileSize : 256) * Math.Pow(2, zoomLevel));
        }

        /// <summary>
        /// Gets the geographic size of a pixel size whose top left sits at the location.
        /// </summary>
        public static Size GetGeoSizeAtZoomLevel(MapProviderBase provider, int zoomLevel, Location location, Size pixelSize)
        {
            ISpatialReference reference = provider != null && provider.SpatialReference != null ? provider.SpatialReference : MapProviderBase.DefaultSpatialReference;
            Point logical = reference.GeographicToLogical(location);
            double width = PixelToLogicalSize(provider, pixelSize.Width, zoomLevel);
            double height = PixelToLogicalSize(provider, pixelSize.Height, zoomLevel);
            Location corner = reference.LogicalToGeographic(new Point(logical.X + width, logical.Y + height));
            return new Size(Math.Abs(corner.Longitude - location.Longitude), Math.Abs(location.Latitude - corner.Latitude));
        }

        public static IEnumerable<T> GetElementsInHostCoordinates<T>(UIElement host, Point point) where T : DependencyObject
        {
            return host.GetElementsInHostCoordinates<T>(point);
        }

        /// <summary>
        /// Gets the location of an item: the Location of a cluster, the attached Location of an
        /// element, the north-west corner of a shape's bounds or the Location of a placemark, else
        /// the accessor's. A cluster is answered first, without loading the element and shape types.
        /// </summary>
        public static Location GetLocationFromItem(object item, IMapPropertyAccessor propertyAccessor)
        {
            ClusterData cluster = item as ClusterData;
            if (cluster != null)
            {
                return cluster.Location;
            }

            Location location = GetLocationFromElementOrShape(item);
            return location.IsEmpty && !(item is DependencyObject) && propertyAccessor != null && item != null ? propertyAccessor.GetLocation(item) : location;
        }

        public static Location GetLocationFromContentPresenter(DependencyObject container)
        {
            DependencyObject element = GetPresented(container);
            Location location = MapLayer.GetLocation(container);
            return location.IsEmpty && element != null ? MapLayer.GetLocation(element) : location;
        }

        public static ZoomRange GetZoomRangeFromContentPresenter(DependencyObject container)
        {
            DependencyObject element = GetPresented(container);
            ZoomRange range = MapLayer.GetZoomRange(container);
            return range.IsEmpty && element != null ? MapLayer.GetZoomRange(element) : range;
        }

        public static HotSpot GetHotspotFromContentPresenter(DependencyObject container)
        {
            DependencyObject element = GetPresented(container);
            return MapLayer.GetHotSpot(container) ?? (element != null ? MapLayer.GetHotSpot(element) : null);
        }

        public static double GetDoubleFromContentPresenter(DependencyObject container, DataMember dataMember)
        {
            double value = GetDoubleFromDependencyObject(container, dataMember);
            DependencyObject element = GetPresented(container);
            return double.IsNaN(value) && element != null ? GetDoubleFromDependencyObject(element, dataMember) : value;
        }

        public static double GetDoubleFromDependencyObject(DependencyObject element, DataMember dataMember)
        {
            switch (dataMember)
            {
                case DataMember.ZoomLevel:
                    return MapLayer.GetBaseZoomLevel(element);
                case DataMember.MinScale:
                    return MapLayer.GetMinScale(element);
                case DataMember.MaxScale:
                    return MapLayer.GetMaxScale(element);
                default:
                    return double.NaN;
            }
        }

        private static Location GetLocationFromElementOrShape(object item)
        {
            DependencyObject element = item as DependencyObject;
            if (element != null)
            {
                return MapLayer.GetLocation(element);
            }

            MapShapeData shape = item as MapShapeData;
            if (shape != null)
            {
                return shape.GeoBounds.Northwest;
            }

            KmlPointData point = item as KmlPointData;
            return point != null ? point.Location : Location.Empty;
        }

        /// <summary>
        /// Gets the first visual child of a content presenter: the root of its template.
        /// </summary>
        private static DependencyObject GetPresented(DependencyObject container)
        {
            ContentPresenter presenter = container as ContentPresenter;
            if (presenter == null)
            {
                return null;
            }

            return System.Windows.Media.VisualTreeHelper.GetChildrenCount(presenter) > 0 ? System.Windows.Media.VisualTreeHelper.GetChild(presenter, 0) : presenter.Content as DependencyObject;
        }
    }

    /// <summary>
    /// Draws the imagery of the map's tiled provider: the tiles of each source that the view
    /// shows at the map's zoom, as images placed on the view.
    /// </summary>
    public class MapTilesPresenter : Canvas
    {
        private readonly Dictionary<string, System.Windows.Controls.Image> tiles = new Dictionary<string, System.Windows.Controls.Image>();

        public MapTilesPresenter()
        {
            this.ClipToBounds = true;
            this.IsHitTestVisible = false;
        }

        public RadMap Map { get; internal set; }

        /// <summary>
        /// Shows the tiles the view needs and drops the others.
        /// </summary>
        public void Refresh()
        {
            RadMap map = this.Map;
            TiledProvider provider = map == null ? null : map.Provider as TiledProvider;
            var visible = new HashSet<string>();
            if (provider != null && map.ActualWidth > 0 && map.ActualHeight > 0)
            {
                foreach (TiledMapSource source in provider.MapSources.Values)
                {
                    if (!source.IsInitialized)
                    {
                        source.Initialize();
                    }

                    this.ShowTiles(map, source, visible);
                }
            }

            foreach (string key in this.tiles.Keys.Where(k => !visible.Contains(k)).ToList())
            {
                this.Children.Remove(this.tiles[key]);
                this.tiles.Remove(key);
            }
        }

        private void ShowTiles(RadMap map, TiledMapSource source, HashSet<string> visible)
        {
            int zoom = Math.Max(source.MinZoomLevel, Math.Min(source.MaxZoomLevel, map.ZoomLevel));
            int count = 1 << zoom;
            int tileLevel = zoom + (int)Math.Round(Math.Log(source.TileWidth, 2));
            double world = source.TileWidth * Math.Pow(2, map.ZoomLevel);
            Point origin = map.LogicalOrigin;
            Size view = map.MapViewLogicalSize;
            int firstX = Math.Max(0, (int)Math.Floor(origin.X * count));
            int lastX = Math.Min(count - 1, (int)Math.Floor((origin.X + view.Width) * count));
            int firstY = Math.Max(0, (int)Math.Floor(origin.Y * count));
            int lastY = Math.Min(count - 1, (int)Math.Floor((origin.Y + view.Height) * count));
            double tileSize = world / count;
            for (int x = firstX; x <= lastX; x++)
            {
                for (int y = firstY; y <= lastY; y++)
                {
                    string key = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}", source.UniqueId, tileLevel, x, y);
                    System.Windows.Controls.Image image;
                    if (!this.tiles.TryGetValue(key, out image))
                    {
                        Uri uri = source.GetTileUri(tileLevel, x, y);
                        if (uri == null)
                        {
                            continue;
                        }

                        image = new System.Windows.Controls.Image { Source = new System.Windows.Media.Imaging.BitmapImage(uri), Stretch = System.Windows.Media.Stretch.Fill };
                        this.tiles.Add(key, image);
                        this.Children.Add(image);
                    }

                    visible.Add(key);
                    image.Width = tileSize;
                    image.Height = tileSize;
                    Canvas.SetLeft(image, ((double)x / count - origin.X) * world);
                    Canvas.SetTop(image, ((double)y / count - origin.Y) * world);
                }
            }
        }
    }
}
