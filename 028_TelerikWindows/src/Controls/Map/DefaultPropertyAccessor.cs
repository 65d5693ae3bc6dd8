namespace Telerik.Windows.Controls.Map
{
    using System;
    using System.Reflection;
    
    /// <summary>
    /// Provides access to the map data properties.
    /// </summary>
    public class DefaultPropertyAccessor : IMapPropertyAccessor
    {
        private Type itemType;
        private PropertyInfo locationProperty;
        private PropertyInfo zoomRangeProperty;
        private PropertyInfo baseZoomLevelProperty;
        private PropertyInfo hotspotProperty;
        private PropertyInfo minScaleProperty;
        private PropertyInfo maxScaleProperty;
    
        /// <summary>
        /// Creates a new instance of the DefaultPropertyAccessor class.
        /// </summary>
        /// <param name="itemType">The type of items to use.</param>
        public DefaultPropertyAccessor(Type itemType)
        {
            this.itemType = itemType;

            // Only public instance properties are scanned; the first property of each special type
            // wins, and doubles are matched by exact name.
            var properties = itemType.GetProperties();
            foreach (var property in properties)
            {
                if (property.PropertyType == typeof(Location))
                {
                    if (this.locationProperty == null)
                    {
                        this.locationProperty = property;
                    }
                    continue;
                }

                if (property.PropertyType == typeof(ZoomRange))
                {
                    if (this.zoomRangeProperty == null)
                    {
                        this.zoomRangeProperty = property;
                    }
                    continue;
                }

                if (property.PropertyType == typeof(HotSpot))
                {
                    if (this.hotspotProperty == null)
                    {
                        this.hotspotProperty = property;
                    }
                    continue;
                }

                if (property.PropertyType == typeof(double))
                {
                    switch (property.Name)
                    {
                        case "BaseZoomLevel":
                            this.baseZoomLevelProperty = property;
                            break;
                        case "MinScale":
                            this.minScaleProperty = property;
                            break;
                        case "MaxScale":
                            this.maxScaleProperty = property;
                            break;
                    }

                    continue;
                }
            }
        }

        /// <summary>
        /// Gets the particular item's double property associated with the provided <see cref="DataMember" />.
        /// </summary>
        /// <param name="item">the item</param>
        /// <param name="dataMember">indicates the type of double property to retrieve</param>
        /// <returns>the requested property (Double.NaN if not found)</returns>
        public double GetDouble(object item, DataMember dataMember)
        {
            double value = double.NaN;

            PropertyInfo property = null;
            // Items not of the configured type yield the defaults instead of failing in GetValue;
            // a null item throws.
            if (this.itemType.IsAssignableFrom(item.GetType()))
            {
                switch (dataMember)
                {
                    case DataMember.MaxScale: property = this.maxScaleProperty;break;
                    case DataMember.MinScale: property = this.minScaleProperty;break;
                    case DataMember.ZoomLevel: property = this.baseZoomLevelProperty;break;
                }
                if (property != null)
                {
                    // NaN here too when the property is absent, so callers treat missing and NaN
                    // alike.
                    value = (double)property.GetValue(item, null);
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the particular item's Hotspot.
        /// </summary>
        /// <param name="item">the item</param>
        /// <returns>the item's hotspot</returns>
        public HotSpot GetHotspot(object item)
        {
            HotSpot spot = null;

            if (this.itemType.IsAssignableFrom(item.GetType()) && this.hotspotProperty != null)
            {
                spot = this.hotspotProperty.GetValue(item, null) as HotSpot;
            }

            return spot;
        }

        /// <summary>
        /// Gets the particular item's Location.
        /// </summary>
        /// <param name="item">the item</param>
        /// <returns>the item's Geographical Location</returns>
        public Location GetLocation(object item)
        {
            Location location = Location.Empty;

            if (this.itemType.IsAssignableFrom(item.GetType()) && this.locationProperty != null)
            {
                // The cast throws if the property returns null, so it must yield a Location value.
                location = (Location)this.locationProperty.GetValue(item, null);
            }

            return location;
        }

        /// <summary>
        /// Gets the Zoom Range property value for the item.
        /// </summary>
        /// <param name="item">the item</param>
        /// <returns>the item's zoom range</returns>
        public ZoomRange GetZoomRange(object item)
        {
            ZoomRange range = ZoomRange.Empty;

            if (this.itemType.IsAssignableFrom(item.GetType()) && this.zoomRangeProperty != null)
            {
                range = (ZoomRange)this.zoomRangeProperty.GetValue(item, null);
            }

            return range;
        }
    }
}
