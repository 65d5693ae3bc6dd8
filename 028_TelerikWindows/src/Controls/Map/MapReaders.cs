/*
 * Reads map shapes in the background and places map elements on an information layer. A reader
 * takes its parameters from SetBaseParameters, registers a callback, and then starts a
 * BackgroundMapShapeDataReader, which runs Read on its own thread. The callback moves the result
 * to the UI thread, where OnReadCompleted raises the Preview event, adds the shapes to the layer
 * and raises the Completed event. The shapefile reader parses the .shp records and joins each one
 * by record number to the attributes read from the .dbf file beside it. MapCanvas places each
 * layer child by projecting its Location onto the layer's map and shifting it by its hotspot.
 */
namespace Telerik.Windows.Controls.Map
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Cache;
    using System.Text;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Reports the shapes a reader has read, before they join the layer.
    /// </summary>
    public class PreviewReadShapeDataCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Items is the list that is added to the layer next, so a Preview handler that changes it
        /// changes what the layer receives.
        /// </summary>
        public PreviewReadShapeDataCompletedEventArgs(System.Collections.IList items, Exception error, object userState)
        {
            this.Items = items;
            this.Error = error;
            this.UserState = userState;
        }

        public System.Collections.IList Items { get; private set; }

        public Exception Error { get; private set; }

        public object UserState { get; private set; }
    }

    /// <summary>
    /// Reports the end of a read, after its shapes joined the layer.
    /// </summary>
    public class ReadShapeDataCompletedEventArgs : EventArgs
    {
        public ReadShapeDataCompletedEventArgs(Exception error, object userState)
        {
            this.Error = error;
            this.UserState = userState;
        }

        public Exception Error { get; private set; }

        public object UserState { get; private set; }
    }

    /// <summary>
    /// What a background read needs: the reader that does it, its id and state, and the cache
    /// rule of its web requests.
    /// </summary>
    internal class BackgroundReaderBaseParameters
    {
        public BackgroundMapShapeDataReader BackgroundReader { get; set; }

        public int ReaderId { get; set; }

        public object UserState { get; set; }

        public RequestCacheLevel RequestCacheLevel { get; set; }

        public AsyncReaderBase Owner { get; set; }
    }

    /// <summary>
    /// A background read from a file: its address, or a stream.
    /// </summary>
    internal class BackgroundFileReaderBaseParameters : BackgroundReaderBaseParameters
    {
        public Uri Source { get; set; }

        public Stream StreamSource { get; set; }
    }

    /// <summary>
    /// Base of the shape readers of a layer: a read runs on a background thread, and its shapes
    /// are handed to the layer on the UI thread, between the Preview and the Completed events.
    /// </summary>
    public abstract class AsyncReaderBase : DependencyObject
    {
        /// <summary>
        /// Read into the parameters of each read by SetBaseParameters, so a change affects only
        /// reads started after it.
        /// </summary>
        public static readonly DependencyProperty RequestCacheLevelProperty = DependencyProperty.Register("RequestCacheLevel", typeof(RequestCacheLevel), typeof(AsyncReaderBase), new PropertyMetadata(RequestCacheLevel.Default));

        /// <summary>
        /// Shared by all readers; Interlocked.Increment gives each read a distinct, increasing id
        /// even when reads start on different threads.
        /// </summary>
        private static int lastReaderId;

        private VisualizationLayer layer;

        public event EventHandler<PreviewReadShapeDataCompletedEventArgs> PreviewReadShapeDataCompleted;

        public event EventHandler<ReadShapeDataCompletedEventArgs> ReadShapeDataCompleted;

        public RequestCacheLevel RequestCacheLevel
        {
            get { return (RequestCacheLevel)this.GetValue(RequestCacheLevelProperty); }
            set { this.SetValue(RequestCacheLevelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the layer the read shapes join. A reader given a new layer reads its
        /// source, which XAML may have set before the reader joined the layer.
        /// </summary>
        public VisualizationLayer Layer
        {
            get
            {
                return this.layer;
            }

            set
            {
                // A read starts only when a non-null layer replaces a different one; assigning the
                // same layer again or assigning null does not read.
                bool arrived = value != null && value != this.layer;
                this.layer = value;
                if (arrived)
                {
                    this.ReadAsync();
                }
            }
        }

        public abstract int ReadAsync();

        public abstract int ReadAsync(object userState);

        /// <summary>
        /// A changed source starts a new read when the reader belongs to a layer.
        /// </summary>
        protected static void ReaderPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            AsyncReaderBase reader = source as AsyncReaderBase;
            // A reader with no layer yet does not read, because the Layer setter reads once the
            // layer is assigned; a source cleared to null never starts a read.
            if (reader != null && reader.Layer != null && eventArgs.NewValue != null)
            {
                reader.ReadAsync();
            }
        }

        internal void SetBaseParameters(BackgroundReaderBaseParameters parameters)
        {
            parameters.Owner = this;
            parameters.ReaderId = Interlocked.Increment(ref lastReaderId);
            parameters.RequestCacheLevel = this.RequestCacheLevel;
        }

        internal void RegisterBackgroundReader(BackgroundReaderBaseParameters parameters)
        {
            // BackgroundReader must already be set. The Completed callback must be set before the
            // background read starts, because the worker reads it only once, when it finishes.
            // BeginInvoke moves the result from the worker thread to the UI thread. UserState is
            // read from parameters when the read finishes.
            parameters.BackgroundReader.Completed = (items, error) => this.Dispatcher.BeginInvoke(new Action(() => this.OnReadCompleted(items, error, parameters.UserState)));
        }

        private void OnReadCompleted(IList<object> items, Exception error, object userState)
        {
            // Preview runs before the items join the layer, so its handlers can still inspect or
            // change the list.
            var preview = this.PreviewReadShapeDataCompleted;
            if (preview != null)
            {
                preview(this, new PreviewReadShapeDataCompletedEventArgs(items as System.Collections.IList, error, userState));
            }

            // The layer is read when the read finishes, not when it starts, so the shapes go to
            // the current layer. If the reader has lost its layer, or the read failed, nothing is
            // added, but ReadShapeDataCompleted is still raised with the error.
            VisualizationLayer layer = this.Layer;
            if (layer != null && items != null && error == null)
            {
                foreach (object item in items)
                {
                    layer.Items.Add(item);
                }
            }

            var completed = this.ReadShapeDataCompleted;
            if (completed != null)
            {
                completed(this, new ReadShapeDataCompletedEventArgs(error, userState));
            }
        }
    }

    /// <summary>
    /// Base of the readers that read a file.
    /// </summary>
    public abstract class AsyncFileReaderBase : AsyncReaderBase
    {
    }

    /// <summary>
    /// Reads shapes on a background thread and reports them, or the error, through Completed.
    /// </summary>
    internal abstract class BackgroundMapShapeDataReader
    {
        public Action<IList<object>, Exception> Completed { get; set; }

        public void ReadAsync(BackgroundReaderBaseParameters parameters)
        {
            // Each call starts a new thread. An exception from Read is caught and passed to
            // Completed with null items, so a failed read still reports its end.
            var thread = new Thread(() =>
            {
                IList<object> items = null;
                Exception error = null;
                try
                {
                    items = this.Read(parameters);
                }
                catch (Exception e)
                {
                    error = e;
                }

                var completed = this.Completed;
                if (completed != null)
                {
                    completed(items, error);
                }
            });
            // A background thread does not keep the process alive if the application exits during
            // a read.
            thread.IsBackground = true;
            thread.Start();
        }

        internal abstract IList<object> Read(BackgroundReaderBaseParameters parameters);

        /// <summary>
        /// Opens an address: a file path, or a web address read with the cache rule.
        /// </summary>
        protected static Stream Open(Uri uri, RequestCacheLevel cacheLevel)
        {
            // Relative addresses are opened as local paths from their original text, and absolute
            // file addresses from their LocalPath.
            if (!uri.IsAbsoluteUri || uri.IsFile)
            {
                return File.OpenRead(uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString);
            }

            WebRequest request = WebRequest.Create(uri);
            request.CachePolicy = new RequestCachePolicy(cacheLevel);
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                // The response is copied into memory, so the returned stream stays readable after
                // the response and its stream are disposed, and it starts at position 0. The
                // caller disposes it.
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                return copy;
            }
        }
    }

    /// <summary>
    /// Reads an ESRI shapefile: the shapes of the .shp file (points, multipoints, polylines and
    /// polygons, with their Z and M variants read as plain ones), and the attributes of the .dbf
    /// file beside it as each shape's extended data. X is taken as longitude and Y as latitude.
    /// </summary>
    internal class BackgroundShapeFileStreamReader : BackgroundMapShapeDataReader
    {
        private const int FileCode = 9994;

        internal override IList<object> Read(BackgroundReaderBaseParameters parameters)
        {
            // A parameters object that is not a file parameters object throws here, and the worker
            // reports that as the error.
            var fileParameters = (BackgroundFileReaderBaseParameters)parameters;
            var shapeParameters = parameters as BackgroundShapeFileReaderParameters;
            Encoding encoding = shapeParameters != null && shapeParameters.Encoding != null ? shapeParameters.Encoding : Encoding.UTF8;
            List<MapShapeData> shapes;
            List<ExtendedData> records = null;
            if (fileParameters.Source != null)
            {
                // The attribute file is found by replacing the extension, for example
                // "maps/world.shp" becomes "maps/world.dbf". An IOException or WebException while
                // reading it leaves records null, so the shapes are still read, without
                // attributes.
                Uri dbfUri = new Uri(Path.ChangeExtension(fileParameters.Source.OriginalString, ".dbf"), UriKind.RelativeOrAbsolute);
                try
                {
                    using (Stream dbf = Open(dbfUri, parameters.RequestCacheLevel))
                    {
                        records = ReadRecords(dbf, encoding);
                    }
                }
                catch (IOException)
                {
                }
                catch (WebException)
                {
                }

                using (Stream shp = Open(fileParameters.Source, parameters.RequestCacheLevel))
                {
                    shapes = ReadShapes(shp, records);
                }
            }
            else
            {
                // A stream source has no sibling file to find, so its shapes get no attributes.
                shapes = ReadShapes(fileParameters.StreamSource, null);
            }

            return shapes.Cast<object>().ToList();
        }

        /// <summary>
        /// Reads the shapes, giving each the attributes of its record number (1-based) in records.
        /// </summary>
        internal static List<MapShapeData> ReadShapes(Stream stream, List<ExtendedData> records)
        {
            var reader = new BinaryReader(stream);
            // The header values are big-endian; for example the bytes 00 00 27 0A give 9994.
            if (ReadBigEndianInt32(reader) != FileCode)
            {
                throw new InvalidDataException("The stream is not a shapefile.");
            }

            reader.ReadBytes(20);
            // The header stores the length in 16-bit words, so 50 words means 100 bytes. That is
            // only the header, so the loop reads no records.
            long fileLength = ReadBigEndianInt32(reader) * 2L;
            // These skips together with the two reads make up the 100-byte header, so position
            // tracks the offset of the next record.
            reader.ReadBytes(72);
            long position = 100;
            var shapes = new List<MapShapeData>();
            while (position + 8 <= fileLength)
            {
                int number = ReadBigEndianInt32(reader);
                // Each record header holds its number and its content length in 16-bit words. The
                // content is read into its own buffer, so the bytes ReadShape does not read, such
                // as Z and M values, never shift the next record.
                int contentLength = ReadBigEndianInt32(reader) * 2;
                byte[] content = reader.ReadBytes(contentLength);
                if (content.Length < contentLength)
                {
                    throw new EndOfStreamException("The shapefile ends inside a record.");
                }

                MapShapeData shape = ReadShape(new BinaryReader(new MemoryStream(content)));
                if (shape != null)
                {
                    // Record numbers start at 1, so record 3 takes records[2]. A number outside
                    // the list, or a deleted record stored as null, leaves the shape with no
                    // attributes.
                    if (records != null && number > 0 && number <= records.Count)
                    {
                        shape.ExtendedData = records[number - 1];
                    }

                    shapes.Add(shape);
                }

                position += 8 + contentLength;
            }

            return shapes;
        }

        /// <summary>
        /// Reads the attributes of each record, in record order; a deleted record gives null.
        /// </summary>
        internal static List<ExtendedData> ReadRecords(Stream stream, Encoding encoding)
        {
            var reader = new BinaryReader(stream);
            // The dBase header is parsed as 4 skipped bytes, a little-endian record count, the
            // header length, a skipped record length and 20 more bytes, which makes 32 bytes.
            reader.ReadBytes(4);
            int count = reader.ReadInt32();
            int headerLength = reader.ReadInt16();
            reader.ReadInt16();
            reader.ReadBytes(20);
            var fields = new List<Tuple<string, char, int>>();
            int read = 32;
            // Each field descriptor is 32 bytes, with the name in bytes 0–10, the type in byte 11
            // and the width in byte 16. For example, a header length of 97 reads two descriptors,
            // reaching 96, and the 1 byte left is skipped.
            while (read + 32 <= headerLength)
            {
                byte[] descriptor = reader.ReadBytes(32);
                read += 32;
                if (descriptor[0] == 0x0D)
                {
                    break;
                }

                string name = Encoding.ASCII.GetString(descriptor, 0, 11).TrimEnd('\0', ' ');
                fields.Add(Tuple.Create(name, (char)descriptor[11], (int)descriptor[16]));
            }

            reader.ReadBytes(Math.Max(0, headerLength - read));
            var records = new List<ExtendedData>();
            for (int i = 0; i < count; i++)
            {
                // Each record is a deletion flag byte followed by every field's fixed-width text,
                // in descriptor order. A deleted record is read through in full so the next one
                // starts at the right byte.
                byte deleted = reader.ReadByte();
                var data = new ExtendedData();
                foreach (var field in fields)
                {
                    string text = encoding.GetString(reader.ReadBytes(field.Item3)).Trim('\0', ' ');
                    data.SetValue(field.Item1, ParseField(text, field.Item2));
                }

                records.Add(deleted != (byte)'*' ? data : null);
            }

            return records;
        }

        private static object ParseField(string text, char type)
        {
            double number;
            DateTime date;
            switch (char.ToUpperInvariant(type))
            {
                case 'N':
                case 'F':
                    // Text that does not parse gives null rather than throwing, including empty
                    // numeric or date fields.
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : null;
                case 'D':
                    return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
                case 'L':
                    // A logical field is true when it starts with Y, y, T or t, and false for any
                    // other letter. It is null when empty or "?".
                    return text.Length == 0 || text == "?" ? null : (object)("YyTt".IndexOf(text[0]) >= 0);
                default:
                    return text;
            }
        }

        private static MapShapeData ReadShape(BinaryReader reader)
        {
            int shapeType = reader.ReadInt32();
            // The remainder groups each plain type with its Z and M variants: 13 and 23 read as 3.
            // Type 0 and any other remainder give null, and ReadShapes skips that record.
            switch (shapeType % 10)
            {
                case 1:
                    return new PointData { Location = ReadLocation(reader) };
                case 3:
                case 5:
                    // Skips the bounding box of four doubles.
                    reader.ReadBytes(32);
                    int partCount = reader.ReadInt32();
                    int pointCount = reader.ReadInt32();
                    int[] starts = Enumerable.Range(0, partCount).Select(i => reader.ReadInt32()).ToArray();
                    Location[] points = Enumerable.Range(0, pointCount).Select(i => ReadLocation(reader)).ToArray();
                    var parts = new List<IList<Location>>();
                    for (int i = 0; i < partCount; i++)
                    {
                        // A part runs from its start index up to the next part's start, and the
                        // last part runs to the end. For example, 7 points with starts [0, 4] give
                        // parts of 4 and 3 points.
                        int end = i + 1 < partCount ? starts[i + 1] : pointCount;
                        parts.Add(points.Skip(starts[i]).Take(end - starts[i]).ToList());
                    }

                    if (shapeType % 10 == 5)
                    {
                        var polygon = new PolygonData();
                        parts.ForEach(polygon.Rings.Add);
                        return polygon;
                    }

                    var polyline = new PolylineData();
                    parts.ForEach(polyline.Parts.Add);
                    return polyline;
                case 8:
                    reader.ReadBytes(32);
                    int count = reader.ReadInt32();
                    // A multipoint becomes a polyline with one single-location part per point.
                    var multiPoint = new PolylineData();
                    for (int i = 0; i < count; i++)
                    {
                        multiPoint.Parts.Add(new List<Location> { ReadLocation(reader) });
                    }

                    return multiPoint;
                default:
                    return null;
            }
        }

        private static Location ReadLocation(BinaryReader reader)
        {
            // The X value is read before the Y value, and the Location constructor takes them in
            // the order (y, x).
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            return new Location(y, x);
        }

        private static int ReadBigEndianInt32(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(4);
            if (bytes.Length < 4)
            {
                throw new EndOfStreamException();
            }

            // Big-endian: the first byte is the most significant, unlike BinaryReader.ReadInt32.
            return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        }
    }

    /// <summary>
    /// A layer of map elements placed at their attached Location, with the region of all of
    /// them.
    /// </summary>
    public class InformationLayer : MapLayer
    {
        public InformationLayer()
        {
            this.Region = new LocationRect();
            var factory = new FrameworkElementFactory(typeof(MapCanvas));
            // MapCanvas is the items panel, so every item container is placed by its attached
            // Location.
            this.ItemsPanel = new System.Windows.Controls.ItemsPanelTemplate(factory);
        }

        /// <summary>
        /// Gets the geographic rectangle of all the items' locations.
        /// </summary>
        public LocationRect Region { get; private set; }

        public void SetRegionFromItems()
        {
            // Each item's location is taken from its generated container, or from the item itself
            // when it is a DependencyObject. Items without a location are skipped.
            var locations = this.Items.Cast<object>()
                .Select(item => this.ItemContainerGenerator.ContainerFromItem(item) ?? item as DependencyObject)
                .Where(container => container != null)
                .Select(container => MapLayer.GetLocation(container))
                .Where(location => !location.IsEmpty)
                .ToList();
            // The top-left corner takes the largest latitude and smallest longitude. For example,
            // locations (10, 20) and (30, 5) give corners (30, 5) and (10, 20). Region changes
            // only when this method is called.
            this.Region = locations.Count == 0 ? new LocationRect() : new LocationRect(
                new Location(locations.Max(l => l.Latitude), locations.Min(l => l.Longitude)),
                new Location(locations.Min(l => l.Latitude), locations.Max(l => l.Longitude)));
        }

        /// <summary>
        /// Places one element again at its location.
        /// </summary>
        public void ArrangeItem(UIElement element)
        {
            var canvas = System.Windows.Media.VisualTreeHelper.GetParent(element) as MapCanvas;
            if (canvas != null)
            {
                // Invalidating the canvas re-places all its children on the next layout pass, not
                // only this element. An element that is not directly inside a MapCanvas is left as
                // it is.
                canvas.InvalidateArrange();
            }
        }

        public override void MultiscaleImage_ViewportChanged(object sender, RoutedEventArgs e)
        {
            var panel = this.GetItemsPanel();
            if (panel != null)
            {
                // When the map viewport changes, the panel is re-arranged so its children follow
                // the map.
                panel.InvalidateArrange();
            }
        }

        protected override void OnMapChanged(RadMap oldMap, RadMap newMap)
        {
            // A new map has a different projection, so the items are placed again through the
            // viewport handler.
            this.MultiscaleImage_ViewportChanged(this, new RoutedEventArgs());
        }

        protected override void SetClip(Size size)
        {
            // Clips the layer to its own size, starting at its top-left corner.
            this.Clip = new System.Windows.Media.RectangleGeometry(new Rect(size));
        }
    }

    /// <summary>
    /// An information layer whose items move: a moved item is placed again.
    /// </summary>
    public class DynamicLayer : InformationLayer
    {
        public void MoveItem(UIElement element, Location location)
        {
            // The location is set only when it changed, but the item is always arranged again.
            if (MapLayer.GetLocation(element) != location)
            {
                MapLayer.SetLocation(element, location);
            }

            this.ArrangeItem(element);
        }
    }

    /// <summary>
    /// The items panel of an information layer: each child's attached Location (or that of the
    /// root of its template) is placed on the layer's map, its hotspot (a fraction of its size) on
    /// the point.
    /// </summary>
    public class MapCanvas : System.Windows.Controls.Panel
    {
        public InformationLayer Layer
        {
            // Null when the canvas is not the items host of an InformationLayer; ArrangeOverride
            // then moves every child off-screen.
            get { return System.Windows.Controls.ItemsControl.GetItemsOwner(this) as InformationLayer; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in this.InternalChildren)
            {
                // Children are measured without limits so each one takes its full desired size.
                // The canvas itself asks for no space.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            InformationLayer layer = this.Layer;
            RadMap map = layer == null ? null : layer.MapControl;
            foreach (UIElement child in this.InternalChildren)
            {
                Location location = MapMathHelper.GetLocationFromContentPresenter(child);
                if (map == null || location.IsEmpty)
                {
                    // A child with no map or no location is arranged far outside the visible area,
                    // which hides it while it stays in the tree.
                    child.Arrange(new Rect(new Point(-10000, -10000), child.DesiredSize));
                    continue;
                }

                Point point = location.GetPoint(map);
                HotSpot hotSpot = MapMathHelper.GetHotspotFromContentPresenter(child);
                if (hotSpot != null)
                {
                    // A fraction hotspot is scaled by the child's size, and any other unit is
                    // subtracted as given. For example, a hotspot of (0.5, 1) in fractions on a
                    // 40×20 child moves the point left by 20 and up by 20, putting the bottom
                    // centre on the location.
                    point.X -= hotSpot.XUnits == HotSpotUnit.Fraction ? hotSpot.X * child.DesiredSize.Width : hotSpot.X;
                    point.Y -= hotSpot.YUnits == HotSpotUnit.Fraction ? hotSpot.Y * child.DesiredSize.Height : hotSpot.Y;
                }

                child.Arrange(new Rect(point, child.DesiredSize));
            }

            return finalSize;
        }
    }

    /// <summary>
    /// A shape element of an information layer, drawn on its map canvas.
    /// </summary>
    public abstract class MapShape : System.Windows.Shapes.Shape
    {
        public MapCanvas MapCanvas
        {
            // This is the direct visual parent only; a shape nested inside another element gets
            // null.
            get { return System.Windows.Media.VisualTreeHelper.GetParent(this) as MapCanvas; }
        }
    }
}
