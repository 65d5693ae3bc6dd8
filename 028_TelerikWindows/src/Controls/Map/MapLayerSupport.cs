namespace Telerik.Windows.Controls.Map
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// A layer of the map, told when the map's view moves and when it settles.
    /// </summary>
    public interface ILayer
    {
        void MultiscaleImage_MotionFinished(object sender, RoutedEventArgs e);

        void MultiscaleImage_ViewportChanged(object sender, RoutedEventArgs e);
    }

    public enum ClusterState
    {
        None,
        Collapsed,
        Expanded,
        ExpandedToPolygon
    }

    public enum ArrowDirection
    {
        Left,
        Up,
        Right,
        Down
    }

    /// <summary>
    /// Gathers items that lie close together into clusters.
    /// </summary>
    public interface IClusterGenerator
    {
        VisualizationLayer Layer { get; set; }

        ClusterData CreateCluster(Location center, object item);

        bool IsItemInClusterRegion(ClusterData cluster, MapObjectInfo info, int zoomLevel);

        bool RegenerationNeeded(ClusterData cluster, int zoomLevel);
    }

    /// <summary>
    /// How a colorizer is used: whether it colours each shape as it is made, is reset when the
    /// items change (or prepares only new items), and gives ranges for a legend.
    /// </summary>
    [Flags]
    public enum ColorizerUsageMode
    {
        None = 0,
        Separately = 1,
        ResetOnItemsChanged = 2,
        NewItemReset = 4,
        ProvidesRanges = 8
    }

    /// <summary>
    /// Colours the shapes of a layer from their extended data.
    /// </summary>
    public interface IMapShapeColorizer
    {
        event EventHandler UpdateLegend;

        bool IsPrepared { get; }

        bool ResetOnItemsChanged { get; set; }

        ColorizerUsageMode UsageMode { get; }

        void Prepare(IEnumerable<object> extendedDataCollection);

        void Colorize(IEnumerable<object> extendedDataCollection);

        void SetColor(object extendedDataItem);
    }

    /// <summary>
    /// Hands the layer its items region by region, as the view needs them.
    /// </summary>
    public interface IMapItemsVirtualizationSource
    {
        void MapItemsRequest(object sender, MapItemsRequestEventArgs eventArgs);
    }

    public delegate void MapItemsRequestEventArgsEventHandler(object sender, MapItemsRequestEventArgs eventArgs);

    /// <summary>
    /// A request for the items of a region at a range of zoom levels; the source answers with
    /// <see cref="CompleteItemsRequest"/>, from any thread.
    /// </summary>
    public class MapItemsRequestEventArgs : EventArgs, IDisposable
    {
        public MapItemsRequestEventArgs(double minZoom, double maxZoom, Location upperLeft, Location lowerRight, string requestId)
        {
            this.MinZoom = minZoom;
            this.MaxZoom = maxZoom;
            this.UpperLeft = upperLeft;
            this.LowerRight = lowerRight;
            this.Region = new LocationRect(upperLeft, lowerRight);
            this.RequestId = requestId;
        }

        public double MinZoom { get; private set; }

        public double MaxZoom { get; private set; }

        public Location UpperLeft { get; private set; }

        public Location LowerRight { get; private set; }

        public LocationRect Region { get; private set; }

        public string RequestId { get; private set; }

        public VisualizationLayer Layer { get; set; }

        public IEnumerable<object> ReturnedObjects { get; private set; }

        public void CompleteItemsRequest(IEnumerable<object> items)
        {
            this.ReturnedObjects = items;
            VisualizationLayer layer = this.Layer;
            if (layer != null)
            {
                layer.AddItems(this);
            }
        }

        public void Dispose()
        {
            this.ReturnedObjects = null;
            this.Layer = null;
        }
    }

    /// <summary>
    /// Reports a shape visual made or removed by a layer.
    /// </summary>
    public class MapShapeOperationEventArgs : EventArgs
    {
        public MapShapeOperationEventArgs(MapShapeData shapeData, object originalItem, FrameworkElement container)
        {
            this.ShapeData = shapeData;
            this.OriginalItem = originalItem;
            this.Container = container;
        }

        public MapShapeData ShapeData { get; private set; }

        public object OriginalItem { get; private set; }

        public FrameworkElement Container { get; private set; }
    }

    /// <summary>
    /// The items of a visualization layer: its own, or a copy of an items source that it follows.
    /// Every change is passed to the layer.
    /// </summary>
    public class MapItemsCollection : ObservableCollection<object>
    {
        private readonly VisualizationLayer layer;

        public MapItemsCollection(VisualizationLayer layer)
        {
            this.layer = layer;
        }

        public IEnumerable ItemsSource { get; private set; }

        public void SetItemsSource(IEnumerable source)
        {
            this.ClearItemsSource();
            this.ItemsSource = source;
            if (source == null)
            {
                return;
            }

            var notifying = source as INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged += this.OnSourceCollectionChanged;
            }

            foreach (object item in source)
            {
                this.Add(item);
            }
        }

        public void ClearItemsSource()
        {
            var notifying = this.ItemsSource as INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged -= this.OnSourceCollectionChanged;
            }

            this.ItemsSource = null;
            this.Clear();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (this.layer != null)
            {
                this.layer.OnCollectionChanged(this, e);
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        this.Insert(e.NewStartingIndex < 0 ? this.Count : Math.Min(this.Count, e.NewStartingIndex + i), e.NewItems[i]);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        this.Remove(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        int index = this.IndexOf(e.OldItems[i]);
                        if (index >= 0)
                        {
                            this[index] = e.NewItems[i];
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Move:
                    this.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    this.Clear();
                    foreach (object item in this.ItemsSource)
                    {
                        this.Add(item);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Virtualization grid of one zoom band: from MinZoom on, regions are requested in cells of
    /// CellWidth by CellHeight pixels.
    /// </summary>
    public class ZoomLevelGrid
    {
        public ZoomLevelGrid()
        {
            this.CellWidth = 256;
            this.CellHeight = 256;
        }

        public int MinZoom { get; set; }

        public double CellWidth { get; set; }

        public double CellHeight { get; set; }
    }

    public class ZoomLevelGridCollection : ObservableCollection<ZoomLevelGrid>
    {
    }

    /// <summary>
    /// Named attribute values of a shape (the fields of a .dbf record).
    /// </summary>
    public class ExtendedData : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public event PropertyChangedEventHandler PropertyChanged;

        public IDictionary<string, object> Data
        {
            get { return this.data; }
        }

        public object GetValue(string propertyName)
        {
            object value;
            return this.data.TryGetValue(propertyName, out value) ? value : null;
        }

        public void SetValue(string propertyName, object value)
        {
            this.data[propertyName] = value;
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Data"));
            }
        }
    }

    public interface IExtendedData
    {
        ExtendedData ExtendedData { get; }
    }

    /// <summary>
    /// An item with extended data and the settings of the tooltip that shows it.
    /// </summary>
    public abstract class ExtendedDataProvider : IExtendedData, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ExtendedData ExtendedData { get; set; }

        public string ToolTipFormat { get; set; }

        public Style ToolTipStyle { get; set; }

        public DataTemplate ToolTipTemplate { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Writes the values of extended data into a format whose {Name} or {Name:format} parts name
    /// the fields.
    /// </summary>
    public class ExtendedDataConverter : IValueConverter
    {
        private static readonly Regex FieldPattern = new Regex(@"\{(?<name>[^{}:]+)(:(?<format>[^{}]*))?\}");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var data = value as IDictionary<string, object>;
            string format = parameter as string;
            if (data == null || format == null)
            {
                return value;
            }

            return FieldPattern.Replace(format, match =>
            {
                object field;
                if (!data.TryGetValue(match.Groups["name"].Value, out field) || field == null)
                {
                    return string.Empty;
                }

                string fieldFormat = match.Groups["format"].Value;
                var formattable = field as IFormattable;
                return formattable != null && fieldFormat.Length > 0 ? formattable.ToString(fieldFormat, culture) : System.Convert.ToString(field, culture);
            });
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The fill of a shape: its brush, outline brush and outline thickness.
    /// </summary>
    public class MapShapeFill
    {
        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public MapShapeFill Clone()
        {
            return new MapShapeFill { Fill = this.Fill, Stroke = this.Stroke, StrokeThickness = this.StrokeThickness };
        }
    }

    /// <summary>
    /// The data of a shape a layer shows (read from a file or built in code): its geographic
    /// points and bounds, the geometry they make at the map's zoom, measured from the shape's
    /// north-west corner, and the fill it is drawn with.
    /// </summary>
    public abstract class MapShapeData : ExtendedDataProvider
    {
        private ISpatialReference spatialReference;
        private Geometry geometry;
        private MapShapeFill currentFill;
        private int lockCount;
        private bool isActive;

        public MapShapeFill ShapeFill { get; set; }

        public MapShapeFill HighlightFill { get; set; }

        public Brush Fill
        {
            get { return this.currentFill == null ? null : this.currentFill.Fill; }
        }

        public Brush Stroke
        {
            get { return this.currentFill == null ? null : this.currentFill.Stroke; }
        }

        public double StrokeThickness
        {
            get { return this.currentFill == null ? 0 : this.currentFill.StrokeThickness; }
        }

        /// <summary>
        /// Gets the shape's geometry in pixels at the map's zoom, from its north-west corner.
        /// </summary>
        public Geometry Geometry
        {
            get { return this.geometry; }
        }

        public abstract LocationRect GeoBounds { get; }

        public VisualizationLayer Layer { get; set; }

        internal MapLayerCell ParentCell { get; set; }

        /// <summary>
        /// Gets or sets the projection the shape is placed by; setting it places the shape again.
        /// </summary>
        public ISpatialReference SpatialReference
        {
            get
            {
                return this.spatialReference;
            }

            set
            {
                this.spatialReference = value;
                this.BaseLogicalPoint = value == null ? new Point() : value.GeographicToLogical(this.GeoBounds.Northwest);
                this.UpdateGeometry();
            }
        }

        /// <summary>
        /// Gets the logical point of the shape's north-west corner, where its visual is placed.
        /// </summary>
        public Point BaseLogicalPoint { get; private set; }

        public void Activate()
        {
            this.isActive = true;
            this.UpdateGeometry();
        }

        public void Deactivate()
        {
            this.isActive = false;
            this.geometry = null;
            this.OnPropertyChanged("Geometry");
        }

        /// <summary>
        /// Holds geometry updates back while the shape moves between cells.
        /// </summary>
        public void Lock()
        {
            this.lockCount++;
        }

        public void Unlock()
        {
            if (this.lockCount > 0 && --this.lockCount == 0)
            {
                this.UpdateGeometry();
            }
        }

        public void UseRegularFill()
        {
            this.SetCurrentFill(this.ShapeFill);
        }

        /// <summary>
        /// Rebuilds the geometry for the layer's map at its current zoom.
        /// </summary>
        internal void UpdateGeometry()
        {
            RadMap map = this.Layer == null ? null : this.Layer.MapControl;
            if (!this.isActive || this.lockCount > 0 || map == null || this.spatialReference == null)
            {
                return;
            }

            double world = map.WorldPixelSize;
            Point origin = this.BaseLogicalPoint;
            Func<Location, Point> toPixel = location =>
            {
                Point logical = this.spatialReference.GeographicToLogical(location);
                return new Point((logical.X - origin.X) * world, (logical.Y - origin.Y) * world);
            };
            this.geometry = this.CreateGeometry(toPixel);
            if (this.geometry != null && this.geometry.CanFreeze)
            {
                this.geometry.Freeze();
            }

            this.OnPropertyChanged("Geometry");
        }

        protected abstract Geometry CreateGeometry(Func<Location, Point> toPixel);

        protected static LocationRect GetBounds(IEnumerable<Location> points)
        {
            var list = points.Where(p => !p.IsEmpty).ToList();
            if (list.Count == 0)
            {
                return new LocationRect();
            }

            return new LocationRect(new Location(list.Max(p => p.Latitude), list.Min(p => p.Longitude)), new Location(list.Min(p => p.Latitude), list.Max(p => p.Longitude)));
        }

        private void SetCurrentFill(MapShapeFill fill)
        {
            this.currentFill = fill;
            this.OnPropertyChanged("Fill");
            this.OnPropertyChanged("Stroke");
            this.OnPropertyChanged("StrokeThickness");
        }
    }

    /// <summary>
    /// A shape of one or more closed rings (outer rings and holes, filled even-odd).
    /// </summary>
    public class PolygonData : MapShapeData
    {
        public PolygonData()
        {
            this.Rings = new List<IList<Location>>();
        }

        public IList<IList<Location>> Rings { get; private set; }

        public override LocationRect GeoBounds
        {
            get { return GetBounds(this.Rings.SelectMany(r => r)); }
        }

        protected override Geometry CreateGeometry(Func<Location, Point> toPixel)
        {
            return CreatePathGeometry(this.Rings, toPixel, true);
        }

        internal static Geometry CreatePathGeometry(IEnumerable<IList<Location>> parts, Func<Location, Point> toPixel, bool closed)
        {
            var geometry = new StreamGeometry { FillRule = FillRule.EvenOdd };
            using (StreamGeometryContext context = geometry.Open())
            {
                foreach (IList<Location> part in parts.Where(p => p.Count > 0))
                {
                    context.BeginFigure(toPixel(part[0]), closed, closed);
                    context.PolyLineTo(part.Skip(1).Select(toPixel).ToList(), true, true);
                }
            }

            return geometry;
        }
    }

    /// <summary>
    /// A shape of one or more open lines.
    /// </summary>
    public class PolylineData : MapShapeData
    {
        public PolylineData()
        {
            this.Parts = new List<IList<Location>>();
        }

        public IList<IList<Location>> Parts { get; private set; }

        public override LocationRect GeoBounds
        {
            get { return GetBounds(this.Parts.SelectMany(r => r)); }
        }

        protected override Geometry CreateGeometry(Func<Location, Point> toPixel)
        {
            return PolygonData.CreatePathGeometry(this.Parts, toPixel, false);
        }
    }

    /// <summary>
    /// A point shape, drawn as a small circle.
    /// </summary>
    public class PointData : MapShapeData
    {
        public PointData()
        {
            this.Radius = 3;
        }

        public Location Location { get; set; }

        public double Radius { get; set; }

        public override LocationRect GeoBounds
        {
            get { return GetBounds(new[] { this.Location }); }
        }

        protected override Geometry CreateGeometry(Func<Location, Point> toPixel)
        {
            return new EllipseGeometry(toPixel(this.Location), this.Radius, this.Radius);
        }
    }

    /// <summary>
    /// The root of a DataTemplate that builds shape data from a bound item: its bound values are
    /// copied into <see cref="ShapeData"/> by <see cref="UpdateShapeData"/>.
    /// </summary>
    public class MapShapeBindableWrapper : FrameworkElement
    {
        public static readonly DependencyProperty ShapeDataProperty = DependencyProperty.Register("ShapeData", typeof(MapShapeData), typeof(MapShapeBindableWrapper), new PropertyMetadata(null));
        public static readonly DependencyProperty ShapeFillProperty = DependencyProperty.Register("ShapeFill", typeof(MapShapeFill), typeof(MapShapeBindableWrapper), new PropertyMetadata(null));
        public static readonly DependencyProperty ExtendedDataProperty = DependencyProperty.Register("ExtendedData", typeof(ExtendedData), typeof(MapShapeBindableWrapper), new PropertyMetadata(null));

        public MapShapeData ShapeData
        {
            get { return (MapShapeData)this.GetValue(ShapeDataProperty); }
            set { this.SetValue(ShapeDataProperty, value); }
        }

        public MapShapeFill ShapeFill
        {
            get { return (MapShapeFill)this.GetValue(ShapeFillProperty); }
            set { this.SetValue(ShapeFillProperty, value); }
        }

        public ExtendedData ExtendedData
        {
            get { return (ExtendedData)this.GetValue(ExtendedDataProperty); }
            set { this.SetValue(ExtendedDataProperty, value); }
        }

        public void UpdateShapeData()
        {
            MapShapeData data = this.ShapeData;
            if (data == null)
            {
                return;
            }

            if (this.ShapeFill != null)
            {
                data.ShapeFill = this.ShapeFill;
            }

            if (this.ExtendedData != null)
            {
                data.ExtendedData = this.ExtendedData;
            }
        }
    }

    /// <summary>
    /// A point placemark read from KML: its container is placed at its location.
    /// </summary>
    public class KmlPointData : ExtendedDataProvider
    {
        public Location Location { get; set; }

        public string Name { get; set; }

        internal void AttachEvents(FrameworkElement container)
        {
            if (container != null)
            {
                MapLayer.SetLocation(container, this.Location);
            }
        }

        internal void DetachEvents(FrameworkElement container)
        {
            if (container != null)
            {
                container.ClearValue(MapLayer.LocationProperty);
            }
        }
    }

    /// <summary>
    /// One cell of a visualization layer: a canvas covering a geographic region at one zoom, on
    /// which the items of the region are placed at their logical points.
    /// </summary>
    public class MapLayerCell : Canvas, IDisposable
    {
        private readonly List<MapObjectInfo> items = new List<MapObjectInfo>();

        public VisualizationLayer Layer { get; set; }

        public LocationRect Region { get; set; }

        /// <summary>
        /// Gets or sets the region grown to hold the shapes that reach past the cell.
        /// </summary>
        public LocationRect ExtendedRegion { get; set; }

        public Point LogicalCoordinates { get; set; }

        public Size LogicalSize { get; set; }

        public int ZoomLevel { get; set; }

        public ScaleTransform ShapeScaleTransform { get; set; }

        internal bool RunningMeasureOverride { get; private set; }

        internal bool IsZoomingActive
        {
            get { return this.Layer != null && this.Layer.IsZoomingActive; }
        }

        internal bool Contains(MapObjectInfo info)
        {
            return this.items.Contains(info);
        }

        internal void AddItem(MapObjectInfo info)
        {
            if (!this.items.Contains(info))
            {
                this.items.Add(info);
            }

            info.ParentCell = this;
            var shapeData = info.Item as MapShapeData;
            if (shapeData != null)
            {
                shapeData.ParentCell = this;
            }

            UIElement element = info.Container as UIElement;
            if (element != null && !this.Children.Contains(element) && VisualTreeHelper.GetParent(element) == null)
            {
                this.Children.Add(element);
            }

            this.InvalidateArrange();
        }

        internal void RemoveItem(MapObjectInfo info)
        {
            this.items.Remove(info);
            if (info.ParentCell == this)
            {
                info.ParentCell = null;
            }

            UIElement element = info.Container as UIElement;
            if (element != null)
            {
                this.Children.Remove(element);
            }
        }

        /// <summary>
        /// Grows the extended region to hold the bounds of the item's shape.
        /// </summary>
        internal void UpdateExtendedRegion(MapObjectInfo info)
        {
            var shapeData = info.Item as MapShapeData;
            if (shapeData == null || shapeData.GeoBounds.IsEmpty || this.ExtendedRegion.IsEmpty)
            {
                return;
            }

            LocationRect bounds = shapeData.GeoBounds;
            LocationRect region = this.ExtendedRegion;
            this.ExtendedRegion = new LocationRect(
                new Location(Math.Max(region.North, bounds.North), Math.Min(region.West, bounds.West)),
                new Location(Math.Min(region.South, bounds.South), Math.Max(region.East, bounds.East)));
        }

        /// <summary>
        /// Gets the point of a logical point inside this cell, in pixels at the map's zoom.
        /// </summary>
        internal Point GetPointFromLogical(Point logicalPoint)
        {
            RadMap map = this.Layer == null ? null : this.Layer.MapControl;
            if (map == null)
            {
                return new Point(-10000, -10000);
            }

            double world = map.WorldPixelSize;
            return new Point((logicalPoint.X - this.LogicalCoordinates.X) * world, (logicalPoint.Y - this.LogicalCoordinates.Y) * world);
        }

        /// <summary>
        /// Places every item again, rebuilding shape geometries for the current zoom.
        /// </summary>
        internal void Refresh()
        {
            foreach (MapObjectInfo info in this.items.ToList())
            {
                var shapeData = info.Item as MapShapeData;
                if (shapeData != null)
                {
                    shapeData.UpdateGeometry();
                }

                info.InvalidatePosition();
            }

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        internal void ClearScaleTransformOnShapes()
        {
            foreach (MapObjectInfo info in this.items)
            {
                info.ClearScaleTransformOnShape();
            }
        }

        public void Dispose()
        {
            foreach (MapObjectInfo info in this.items.ToList())
            {
                this.RemoveItem(info);
            }

            this.Children.Clear();
            this.Layer = null;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this.RunningMeasureOverride = true;
            try
            {
                foreach (UIElement child in this.Children)
                {
                    child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                }
            }
            finally
            {
                this.RunningMeasureOverride = false;
            }

            return new Size();
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (MapObjectInfo info in this.items.ToList())
            {
                info.Arrange(this);
            }

            return arrangeSize;
        }
    }

    /// <summary>
    /// Shows the ranges of the layer's colorizer; the colorizer is its DataContext, so its
    /// template binds to what the colorizer offers.
    /// </summary>
    public class MapLegend : Control
    {
        static MapLegend()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MapLegend), new FrameworkPropertyMetadata(typeof(MapLegend)));
        }

        public static readonly DependencyProperty LayerProperty = DependencyProperty.Register("Layer", typeof(VisualizationLayer), typeof(MapLegend), new PropertyMetadata(null, OnLayerChanged));

        /// <summary>
        /// Gets or sets the layer whose colorizer the legend shows.
        /// </summary>
        public VisualizationLayer Layer
        {
            get { return (VisualizationLayer)this.GetValue(LayerProperty); }
            set { this.SetValue(LayerProperty, value); }
        }

        public void Refresh(IMapShapeColorizer colorizer)
        {
            this.DataContext = null;
            this.DataContext = colorizer;
        }

        private static void OnLayerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var legend = (MapLegend)d;
            var oldLayer = e.OldValue as VisualizationLayer;
            if (oldLayer != null && oldLayer.Legend == legend)
            {
                oldLayer.Legend = null;
            }

            var newLayer = e.NewValue as VisualizationLayer;
            if (newLayer != null)
            {
                newLayer.Legend = legend;
            }
        }
    }
}
