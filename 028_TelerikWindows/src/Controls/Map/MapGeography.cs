namespace Telerik.Windows.Controls.Map
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows;

    /// <summary>
    /// A geographic point in degrees. The default value is <see cref="Empty"/>: a location that
    /// was never given a coordinate, unlike (0, 0).
    /// </summary>
    [TypeConverter(typeof(LocationConverter))]
    public struct Location : IEquatable<Location>
    {
        public static readonly Location Empty = new Location();

        private double latitude;
        private double longitude;
        private bool isSet;

        public Location(double latitude, double longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.isSet = true;
        }

        public double Latitude
        {
            get { return this.latitude; }
            set { this.latitude = value; this.isSet = true; }
        }

        public double Longitude
        {
            get { return this.longitude; }
            set { this.longitude = value; this.isSet = true; }
        }

        public bool IsEmpty
        {
            get { return !this.isSet; }
        }

        public static bool operator ==(Location left, Location right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Location left, Location right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Converts a logical point (the world is the unit square) to a pixel point of the map's
        /// view.
        /// </summary>
        public static Point LogicalToPixel(RadMap map, Point logicalPoint)
        {
            Size viewSize = map.MapViewLogicalSize;
            Point origin = map.LogicalOrigin;
            return new Point(
                (logicalPoint.X - origin.X) / viewSize.Width * map.ActualWidth,
                (logicalPoint.Y - origin.Y) / viewSize.Height * map.ActualHeight);
        }

        /// <summary>
        /// Gets the pixel point of this location in the map's view.
        /// </summary>
        public Point GetPoint(RadMap map)
        {
            return LogicalToPixel(map, map.SpatialReference.GeographicToLogical(this));
        }

        public bool Equals(Location other)
        {
            return this.isSet == other.isSet && this.latitude.Equals(other.latitude) && this.longitude.Equals(other.longitude);
        }

        public override bool Equals(object obj)
        {
            return obj is Location && this.Equals((Location)obj);
        }

        public override int GetHashCode()
        {
            return this.isSet ? this.latitude.GetHashCode() ^ (this.longitude.GetHashCode() << 1) : 0;
        }

        public override string ToString()
        {
            return this.isSet ? string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.latitude, this.longitude) : string.Empty;
        }
    }

    /// <summary>
    /// Reads a location written "latitude,longitude" in the invariant culture.
    /// </summary>
    public class LocationConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            string[] parts = text.Split(',');
            if (parts.Length != 2)
            {
                throw new FormatException("A location is written as latitude,longitude.");
            }

            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// A geographic rectangle between two corners; the default one is empty.
    /// </summary>
    public struct LocationRect
    {
        private object mapControl;

        public LocationRect(Location first, Location second)
            : this()
        {
            this.North = Math.Max(first.Latitude, second.Latitude);
            this.South = Math.Min(first.Latitude, second.Latitude);
            this.West = Math.Min(first.Longitude, second.Longitude);
            this.East = Math.Max(first.Longitude, second.Longitude);
        }

        public double North { get; private set; }

        public double South { get; private set; }

        public double West { get; private set; }

        public double East { get; private set; }

        /// <summary>
        /// Gets whether the rectangle has no area (a single point, or the default rectangle).
        /// </summary>
        public bool IsEmpty
        {
            get { return this.Width == 0 || this.Height == 0; }
        }

        /// <summary>
        /// Gets or sets the map the rectangle was taken from; it is held untyped so the rectangle
        /// loads without the WPF framework.
        /// </summary>
        public RadMap MapControl
        {
            get { return (RadMap)this.mapControl; }
            set { this.mapControl = value; }
        }

        public Location Northwest
        {
            get { return new Location(this.North, this.West); }
        }

        public Location Northeast
        {
            get { return new Location(this.North, this.East); }
        }

        public Location Southwest
        {
            get { return new Location(this.South, this.West); }
        }

        public Location Southeast
        {
            get { return new Location(this.South, this.East); }
        }

        public double Width
        {
            get { return this.East - this.West; }
        }

        public double Height
        {
            get { return this.North - this.South; }
        }

        /// <summary>
        /// Gets a key of the rectangle's corners; equal rectangles give equal keys.
        /// </summary>
        public int UniqueId
        {
            get
            {
                unchecked
                {
                    int hash = 17;
                    hash = (hash * 31) + this.North.GetHashCode();
                    hash = (hash * 31) + this.West.GetHashCode();
                    hash = (hash * 31) + this.South.GetHashCode();
                    return (hash * 31) + this.East.GetHashCode();
                }
            }
        }

        public static bool operator ==(LocationRect left, LocationRect right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(LocationRect left, LocationRect right)
        {
            return !(left == right);
        }

        public bool Contains(Location location)
        {
            return !this.IsEmpty && !location.IsEmpty
                && location.Latitude <= this.North && location.Latitude >= this.South
                && location.Longitude >= this.West && location.Longitude <= this.East;
        }

        /// <summary>
        /// Returns whether the two rectangles share any point.
        /// </summary>
        public bool Intersect(LocationRect other)
        {
            return !this.IsEmpty && !other.IsEmpty
                && other.West <= this.East && other.East >= this.West
                && other.South <= this.North && other.North >= this.South;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LocationRect))
            {
                return false;
            }

            LocationRect other = (LocationRect)obj;
            return this.North == other.North && this.South == other.South && this.West == other.West && this.East == other.East;
        }

        public override int GetHashCode()
        {
            return this.UniqueId;
        }
    }

    /// <summary>
    /// The zoom levels, from Min to Max inclusive, at which an item is shown.
    /// </summary>
    public struct ZoomRange
    {
        public static readonly ZoomRange Empty = new ZoomRange();

        private readonly bool isSet;

        public ZoomRange(double min, double max)
            : this()
        {
            this.Min = min;
            this.Max = max;
            this.isSet = true;
        }

        public double Min { get; private set; }

        public double Max { get; private set; }

        public bool IsEmpty
        {
            get { return !this.isSet; }
        }

        public bool InRange(double zoomLevel)
        {
            return this.isSet && zoomLevel >= this.Min && zoomLevel <= this.Max;
        }
    }

    /// <summary>
    /// The point of an item that sits on its location: X and Y in pixels, or as fractions of the
    /// element when their units are fractions; the point of a named inner element when
    /// ElementName is set.
    /// </summary>
    public class HotSpot
    {
        public HotSpot()
        {
            this.XUnits = HotSpotUnit.Fraction;
            this.YUnits = HotSpotUnit.Fraction;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public HotSpotUnit XUnits { get; set; }

        public HotSpotUnit YUnits { get; set; }

        public string ElementName { get; set; }

        /// <summary>
        /// Gets how far the element is moved so the hotspot sits on the location, and the render
        /// origin that keeps the hotspot in place when the element is scaled.
        /// </summary>
        internal HotSpotShift GetShift(FrameworkElement element, FrameworkElement hotSpotElement)
        {
            Size size = hotSpotElement.DesiredSize;
            double x = this.XUnits == HotSpotUnit.Fraction ? this.X * size.Width : this.X;
            double y = this.YUnits == HotSpotUnit.Fraction ? this.Y * size.Height : this.Y;
            Point point = new Point(x, y);
            if (!object.ReferenceEquals(element, hotSpotElement))
            {
                GeneralTransformHelper.TryTranslate(hotSpotElement, element, ref point);
            }

            Size elementSize = element.DesiredSize;
            Point origin = new Point(elementSize.Width > 0 ? point.X / elementSize.Width : 0, elementSize.Height > 0 ? point.Y / elementSize.Height : 0);
            return new HotSpotShift(point, origin);
        }
    }

    public enum HotSpotUnit
    {
        Pixels,
        Fraction
    }

    internal struct HotSpotShift
    {
        public HotSpotShift(Point decrement, Point transformOrigin)
        {
            this.Decrement = decrement;
            this.TransformOrigin = transformOrigin;
        }

        public Point Decrement { get; private set; }

        public Point TransformOrigin { get; private set; }
    }

    internal static class GeneralTransformHelper
    {
        public static void TryTranslate(UIElement from, UIElement to, ref Point point)
        {
            try
            {
                point = from.TranslatePoint(point, to);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// The double members an item may carry for the map.
    /// </summary>
    public enum DataMember
    {
        ZoomLevel,
        MinScale,
        MaxScale
    }

    /// <summary>
    /// Reads the map values (location, zoom range, hotspot and doubles) of the layer's items.
    /// </summary>
    public interface IMapPropertyAccessor
    {
        double GetDouble(object item, DataMember dataMember);

        HotSpot GetHotspot(object item);

        Location GetLocation(object item);

        ZoomRange GetZoomRange(object item);
    }

    /// <summary>
    /// Reports a change that is about to happen, with the old and the new value.
    /// </summary>
    public class PropertyChangingEventArgs : EventArgs
    {
        public PropertyChangingEventArgs(object oldValue, object newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    /// <summary>
    /// Compares keys by reference, so items whose Equals is overridden stay distinct.
    /// </summary>
    internal class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public new bool Equals(object x, object y)
        {
            return object.ReferenceEquals(x, y);
        }

        public int GetHashCode(object obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }

    /// <summary>
    /// Converts between geographic locations and logical points (the world as the unit square).
    /// </summary>
    public interface ISpatialReference
    {
        double MinLatitude { get; }

        double MaxLatitude { get; }

        double MinLongitude { get; }

        double MaxLongitude { get; }

        Point GeographicToLogical(Location geographicPoint);

        Location LogicalToGeographic(Point logicalPoint);
    }

    /// <summary>
    /// The spherical Mercator projection: longitude maps linearly to X, latitude by the Mercator
    /// formula to Y, north up; latitudes are clipped at about ±85.05°.
    /// </summary>
    public class MercatorProjection : ISpatialReference
    {
        public double MinLatitude
        {
            get { return -85.05112878; }
        }

        public double MaxLatitude
        {
            get { return 85.05112878; }
        }

        public double MinLongitude
        {
            get { return -180; }
        }

        public double MaxLongitude
        {
            get { return 180; }
        }

        public Point GeographicToLogical(Location geographicPoint)
        {
            double latitude = Math.Max(this.MinLatitude, Math.Min(this.MaxLatitude, geographicPoint.Latitude));
            double x = (geographicPoint.Longitude - this.MinLongitude) / (this.MaxLongitude - this.MinLongitude);
            double sinLatitude = Math.Sin(latitude * Math.PI / 180);
            double y = 0.5 - (Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI));
            return new Point(x, y);
        }

        public Location LogicalToGeographic(Point logicalPoint)
        {
            double longitude = this.MinLongitude + (logicalPoint.X * (this.MaxLongitude - this.MinLongitude));
            double latitude = 90 - (360 * Math.Atan(Math.Exp((logicalPoint.Y - 0.5) * 2 * Math.PI)) / Math.PI);
            return new Location(latitude, longitude);
        }
    }
}
