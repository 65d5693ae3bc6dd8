/*
 * Wraps one map data item with the UI container that shows it, and places that container inside a
 * MapLayerCell. SetLocation turns the geographic location into cached logical coordinates, either
 * from the map's spatial reference or from a MapShapeData item's own logical point. Arrange and
 * GetZoomLevelLocation then set visibility from the item's zoom range, apply a scale from its base
 * zoom level, and turn the logical coordinates into a cell point. That point is shifted by a
 * hotspot or by the inner element's alignment before SetItemPosition arranges the container. If no
 * valid point comes out yet, InvalidatePosition hooks LayoutUpdated so the placement is retried
 * after the next layout pass. BackupLocation and RestoreLocation keep one saved location, and
 * equality and hashing follow Item.
 */
namespace Telerik.Windows.Controls.Map
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Defines an object that is hosting a map item.
    /// </summary>
    public class MapObjectInfo
    {
        private Location location = Location.Empty;
        private Location backupLocation = Location.Empty;

        /// <summary>
        /// Create a new instance of the MapObjectInfo class.
        /// </summary>
        /// <param name="item">The map data item.</param>
        /// <param name="container">The UI element that hosts the map item.</param>
        /// <param name="index">The index of this item.</param>
        public MapObjectInfo(object item, DependencyObject container = null, int index = -1)
        {
            this.Cluster = null;
            this.Container = container;
            this.Index = index;

            MapShapeData convertedItem = null;
            ContentPresenter contentPresenter = container as ContentPresenter;
            if (contentPresenter != null)
            {
                convertedItem = contentPresenter.Content as MapShapeData;
            }

            // When the container is a ContentPresenter showing a different MapShapeData, that
            // shape becomes Item, while OriginalItem still holds the item passed in.
            if (convertedItem != null && !object.ReferenceEquals(convertedItem, item))
            {
                this.Item = convertedItem;
            }
            else
            {
                this.Item = item;
            }

            this.OriginalItem = item;
            // Starts at the same default point that GetZoomLevelLocation and CalculateItemPosition
            // return when they compute no position.
            this.LogicalCoordinates = new Point(-10000, -10000);
        }

        /// <summary>
        /// Gets or sets the cluster that inlcudes the item.
        /// </summary>
        public Cluster Cluster { get; set; }

        /// <summary>
        /// Gets or sets the UI element that hosts the map item.
        /// </summary>
        public DependencyObject Container { get; set; }

        /// <summary>
        /// Gets or sets the index of the map item.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the map item.
        /// </summary>
        public object Item { get; set; }

        /// <summary>
        /// Gets the <see cref="Location"/> of the map item.
        /// </summary>
        public Location Location
        {
            get
            {
                return this.location;
            }
        }

        /// <summary>
        /// Gets or sets the original item.
        /// </summary>
        public object OriginalItem { get; set; }

        internal Point LogicalCoordinates { get; set; }

        internal MapLayerCell ParentCell { get; set; }

        internal Transform RenderTransform { get; set; }

        internal bool UpdatePositionRequired
        {
            get
            {
                // True while no backup is held: BackupLocation sets one and RestoreLocation clears
                // it; backing up an empty location keeps this true.
                return this.backupLocation.IsEmpty;
            }
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public virtual void Dispose()
        {
            // The LayoutUpdated handler is removed while Container is still set, because
            // DetachLayoutUpdated finds the element through it; Container itself is not cleared.
            this.DetachLayoutUpdated();
            this.Item = null;
            this.ParentCell = null;
        }

        /// <summary>
        /// Indicates whether the specified Object is equal to this instance.
        /// </summary>
        /// <param name="obj">The second object.</param>
        /// <returns>A value indicating whether the specified Object is equal to this instance.</returns>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            MapObjectInfo that = obj as MapObjectInfo;
            if (that == null)
            {
                return false;
            }

            // Any other MapObjectInfo is compared by its Item through the internal overload.
            return this.Equals(that);
        }

        /// <summary>
        /// Returns the hashcode for this instance.
        /// </summary>
        /// <returns>The hashcode for this instance.</returns>
        public override int GetHashCode()
        {
            // Uses the item's hash while Item is set, so infos that are equal by Item also share a
            // hash code.
            return this.Item == null ? base.GetHashCode() : this.Item.GetHashCode();
        }

        /// <summary>
        /// Sets the geographical location.
        /// </summary>
        /// <param name="newLocation">The geolocation.</param>
        /// <param name="layer">The visualization layer.</param>
        /// <param name="forceUpdate">Indicates whether to force location update.</param>
        public void SetLocation(Location newLocation, VisualizationLayer layer, bool forceUpdate)
        {
            var oldLocation = this.location;
            // The location is stored even when empty, but an empty one leaves LogicalCoordinates
            // at their previous value.
            this.location = newLocation;
            if (this.location.IsEmpty)
            {
                return;
            }

            // Logical coordinates are recomputed only when the location changes or forceUpdate is
            // set.
            if (oldLocation != newLocation || forceUpdate)
            {
                var convertedItem = this.Item as MapShapeData;
                if (convertedItem != null)
                {
                    // Clearing first means the second assignment always goes from null to the
                    // map's reference, even if the shape already held it; the shape's
                    // BaseLogicalPoint is read afterwards.
                    convertedItem.SpatialReference = null;
                    convertedItem.SpatialReference = layer.MapControl.SpatialReference;
                    this.LogicalCoordinates = convertedItem.BaseLogicalPoint;
                }
                else
                {
                    this.LogicalCoordinates = layer.MapControl.SpatialReference.GeographicToLogical(this.location);
                }
            }
        }

        internal void Arrange(MapLayerCell parentCell)
        {
            // Without a map control on the cell's layer, the item is left where it is.
            var mapControl = parentCell.Layer.MapControl;
            
            if (mapControl != null)
            {
                Point point = this.GetZoomLevelLocation(parentCell);
                this.SetItemPosition(point);
            }
        }

        internal void BackupLocation()
        {
            this.backupLocation = this.Location;
        }

        internal void ClearScaleTransformOnShape()
        {
            var convertedItem = this.Item as MapShapeData;
            // Resets the shape's scale only when zooming is over and spring animations are on,
            // undoing the transform that SetScaleTransformToShape puts on while zooming.
            if (convertedItem != null && this.ParentCell != null && !this.ParentCell.IsZoomingActive && this.ParentCell.Layer != null
                && this.ParentCell.Layer.MapControl.UseSpringAnimations)
            {
                UIElement element = this.Container as UIElement;
                if (element != null)
                {
                    MatrixTransform matrixTransform = element.RenderTransform as MatrixTransform;
                    // A new identity transform is assigned only when the current one is not
                    // already an identity MatrixTransform.
                    if (matrixTransform == null || !matrixTransform.Matrix.IsIdentity)
                    {
                        element.RenderTransform = new MatrixTransform { Matrix = Matrix.Identity };
                    }
                }
            }
        }

        /// <summary>
        /// Drops a pending position update; the layer calls this before it takes the container away.
        /// </summary>
        internal void DetachLayoutUpdated()
        {
            FrameworkElement element = this.Container as FrameworkElement;
            if (element != null)
            {
                element.LayoutUpdated -= this.ItemLayoutUpdated;
            }
        }

        internal bool Equals(MapObjectInfo that)
        {
            // this will handle the case of ItemsSource being assigned with items with indices
            if (this.Item == DependencyProperty.UnsetValue && that.Item != DependencyProperty.UnsetValue)
            {
                // An UnsetValue item is equal only to another UnsetValue item, never to a real
                // one.
                return false;
            }

            if (that.Item == DependencyProperty.UnsetValue && this.Item != DependencyProperty.UnsetValue)
            {
                return false;
            }

            if (!object.Equals(this.Item, that.Item))
            {
                return false;
            }

            return true;
        }

        internal Point GetZoomLevelLocation(MapLayerCell cell)
        {
            // These values stay in place unless the container ends up visible.
            Point point = new Point(-10000, -10000);
            Visibility visibility = Visibility.Collapsed;
            ZoomRange zoomRange = ZoomRange.Empty;

            if (cell.Layer != null)
            {
                zoomRange = cell.Layer.GetZoomRangeFromItem(this.Item);
            }
            
            // With a zoom range, the map's zoom level sets the container's visibility; without
            // one, the container's current visibility is kept, and a missing container counts as
            // collapsed.
            if (!zoomRange.IsEmpty)
            {
                if (zoomRange.InRange(cell.Layer.MapControl.ZoomLevel))
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }

                UIElement uiElement = this.Container as UIElement;
                if (uiElement != null)
                {
                    uiElement.Visibility = visibility;
                }
            }
            else
            {
                UIElement uiElement = this.Container as UIElement;
                if (uiElement != null)
                {
                    visibility = uiElement.Visibility;
                }
            }

            // Only visible items are scaled and positioned; hidden ones get the default point.
            if (visibility == Visibility.Visible)
            {
                // using Transform here to scale the location's buble (based on Base Zoom Level coordinates origin)
                this.SetScaleTransformFromZoomLevel(cell);
                point = this.CalculateItemPosition(cell);
            }

            return point;
        }

        internal void InvalidatePosition()
        {
            FrameworkElement element = this.Container as FrameworkElement;
            if (element != null)
            {
                // Removing before adding keeps exactly one subscription, however often this is
                // called.
                element.LayoutUpdated -= this.ItemLayoutUpdated;
                element.LayoutUpdated += this.ItemLayoutUpdated;
            }
        }

        internal void RestoreLocation(VisualizationLayer layer)
        {
            if (!this.backupLocation.IsEmpty)
            {
                // Restored without forcing, so logical coordinates are recomputed only if the
                // backup differs from the current location; the backup is then cleared.
                this.SetLocation(this.backupLocation, layer, false);
                this.backupLocation = Location.Empty;
            }
        }

        internal void SetItemPosition(Point point)
        {
            if (!MapMathHelper.IsPositionValid(point))
            {
                return;
            }
            
            // Nothing is arranged until the parent cell has a valid measure.
            if (this.ParentCell != null && this.ParentCell.IsMeasureValid)
            {
                double width = 0, height = 0;
                UIElement element = this.Container as UIElement;

                if (element != null)
                {
                    width = element.DesiredSize.Width;
                    height = element.DesiredSize.Height;

                    // Shape transform starts in Arrange (otherwise it is skipped by tile cache optimization)
                    this.SetScaleTransformToShape();
                }

                if (!double.IsNaN(width) && !double.IsNaN(height) && !double.IsInfinity(width) && !double.IsInfinity(height))
                {
                    // Arranged when either dimension is positive, with sizes rounded up: a desired
                    // 20.3 by 10 becomes 21 by 10.
                    if (width > 0 || height > 0)
                    {
                        element.Arrange(new Rect(point, new Size(Math.Ceiling(width), Math.Ceiling(height))));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the container's desired size, scaled by the cell's shape transform only for
        /// MapShapeData items while zooming with spring animations; e.g. 40 by 20 at scale 1.5
        /// gives 60 by 30.
        /// </summary>
        internal Size SetScaleTransformToShape()
        {
            Size size = new Size();

            var element = this.Container as UIElement;
            if (element != null)
            {
                size.Width = element.DesiredSize.Width;
                size.Height = element.DesiredSize.Height;

                if (this.Item is MapShapeData && (this.ParentCell != null) && (this.ParentCell.IsZoomingActive) &&
                    this.ParentCell.Layer != null && this.ParentCell.Layer.MapControl.UseSpringAnimations && this.ParentCell.ShapeScaleTransform != null)
                {
                    element.RenderTransform = this.ParentCell.ShapeScaleTransform;
                    size.Width *= this.ParentCell.ShapeScaleTransform.ScaleX;
                    size.Height *= this.ParentCell.ShapeScaleTransform.ScaleY;
                }
            }

            return size;
        }

        private Point CalculateItemPosition(MapLayerCell cell)
        {
            Point point = new Point(-10000, -10000);
            HotSpot itemHotSpot = null;

            if (cell.Layer != null)
            {
                itemHotSpot = cell.Layer.GetHotSpotFromItem(this.Item);
            }
            
            UIElement element = this.Container as UIElement;
            if (element != null)
            {
                // A position is computed only when the container has a positive desired width and
                // height; otherwise the default point is returned.
                if (element.DesiredSize.Width > 0)
                {
                    if (element.DesiredSize.Height > 0)
                    {
                        point = this.GetElementPoint(itemHotSpot, cell);
                    }
                }
            }
            
            return point;
        }

        /// <summary>
        /// Without a hotspot, the element is shifted from its logical point according to its
        /// alignment, and the render transform origin follows that shift.
        /// </summary>
        private Point GetElementPoint(HotSpot hotSpot, MapLayerCell cell)
        {
            Point point = new Point();

            var element = this.Container as UIElement;
            if (element != null)
            {
                if (hotSpot != null)
                {
                    point = this.GetHotSpotLocation(element, hotSpot, cell);
                }
                else
                {
                    // regular DataPoint with no shifting
                    point = cell.GetPointFromLogical(this.LogicalCoordinates);
                    if (MapMathHelper.IsPositionValid(point))
                    {
                        // The scale is read from the container before element may be replaced by
                        // the presenter's first visual child.
                        ScaleTransform scale = element.RenderTransform as ScaleTransform;
                        Point origin = new Point(0, 0);

                        var contentPresenter = element as ContentPresenter;
                        if (contentPresenter != null)
                        {
                            if (VisualTreeHelper.GetChildrenCount(contentPresenter) > 0)
                            {
                                element = VisualTreeHelper.GetChild(contentPresenter, 0) as UIElement;
                            }
                        }

                        FrameworkElement inner = element as FrameworkElement;
                        if (inner != null)
                        {
                            double shift = 0;
                            switch (inner.HorizontalAlignment)
                            {
                                case HorizontalAlignment.Center:
                                    // Width precedence is explicit Width, then ActualWidth, then
                                    // DesiredSize; an unset Width is NaN and fails the > 0 test.
                                    if (inner.Width > 0)
                                    {
                                        // Center with Width 30 moves the point 15 left and sets
                                        // origin.X to 0.5.
                                        shift = inner.Width / 2;
                                    }
                                    else if (inner.ActualWidth > 0)
                                    {
                                        shift = inner.ActualWidth / 2;
                                    }
                                    else
                                    {
                                        Size size = inner.DesiredSize;
                                        shift = size.Width / 2;
                                    }

                                    origin.X = .5;
                                    break;

                                // Left shifts by the full width, so the element's right edge sits
                                // on the point; Right and Stretch get no shift.
                                case HorizontalAlignment.Left:
                                    if (inner.Width > 0)
                                    {
                                        shift = inner.Width;
                                    }
                                    else if (inner.ActualWidth > 0)
                                    {
                                        shift = inner.ActualWidth;
                                    }
                                    else
                                    {
                                        Size size = inner.DesiredSize;
                                        shift = size.Width;
                                    }

                                    origin.X = 1;
                                    break;
                            }

                            point.X -= shift;

                            shift = 0;
                            switch (inner.VerticalAlignment)
                            {
                                case VerticalAlignment.Center:
                                    if (inner.Height > 0)
                                    {
                                        shift = inner.Height / 2;
                                    }
                                    else if (inner.ActualHeight > 0)
                                    {
                                        shift = inner.ActualHeight / 2;
                                    }
                                    else
                                    {
                                        Size size = inner.DesiredSize;
                                        shift = size.Height / 2;
                                    }

                                    origin.Y = .5;
                                    break;
                                 // Top shifts by the full height, so the element's bottom edge
                                 // sits on the point; Bottom and Stretch get no shift.
                                 case VerticalAlignment.Top:
                                    if (inner.Height > 0)
                                    {
                                        shift = inner.Height;
                                    }
                                    else if (inner.ActualHeight > 0)
                                    {
                                        shift = inner.ActualHeight;
                                    }
                                    else
                                    {
                                        shift = inner.DesiredSize.Height;
                                    }

                                    origin.Y = 1;
                                    break;
                            }

                            point.Y -= shift;
                        }

                        // The origin goes on the ContentPresenter if there is one, and only when
                        // the container carries a ScaleTransform.
                        var targetElement = contentPresenter != null ? contentPresenter as FrameworkElement : inner;
                        if (targetElement != null && scale != null)
                        {
                            targetElement.RenderTransformOrigin = origin;
                        }
                    }
                }
            }

            return point;
        }

        private Point GetHotSpotLocation(UIElement element, HotSpot hotSpot, MapLayerCell cell)
        {
            Point point = new Point(-10000, -10000);
            FrameworkElement itemElement = element as FrameworkElement;

            // With no ElementName, the item element itself serves as the hotspot element.
            FrameworkElement hotSpotElement = itemElement;
            if (hotSpotElement != null && !string.IsNullOrEmpty(hotSpot.ElementName))
            {
                hotSpotElement = hotSpotElement.FindName(hotSpot.ElementName) as FrameworkElement;
                if (hotSpotElement == null)
                {
                    // If the name is not found in the element's name scope, its children are
                    // searched by name.
                    hotSpotElement = itemElement.GetChildByName(hotSpot.ElementName);
                }
            }

            if (itemElement != null && hotSpotElement != null)
            {
                point = this.GetHotSpotLocation(itemElement, hotSpot, hotSpotElement, cell);

                // An invalid hotspot point falls back to alignment-based placement.
                if (!MapMathHelper.IsPositionValid(point) && element != null)
                {
                    point = this.GetElementPoint(null, cell);
                }
            }
            else
            {
                // A missing element or an unresolved hotspot element also falls back to
                // alignment-based placement.
                point = this.GetElementPoint(null, cell);
            }
            
            return point;
        }

        private Point GetHotSpotLocation(FrameworkElement element, HotSpot hotSpot, FrameworkElement hotSpotElement, MapLayerCell cell)
        {
            Point point = new Point(-10000, -10000);

            if (element != null && hotSpotElement != null)
            {
                // The hotspot element must have a positive desired size before any shift is
                // measured.
                if (hotSpotElement.DesiredSize.Width > 0)
                {
                    if (hotSpotElement.DesiredSize.Height > 0)
                    {
                        point = cell.GetPointFromLogical(this.LogicalCoordinates);
                        if (MapMathHelper.IsPositionValid(point))
                        {
                            // The shift's Decrement is subtracted from the cell point, and its
                            // TransformOrigin is applied only when the element has a
                            // ScaleTransform.
                            var hotspotShift = hotSpot.GetShift(element, hotSpotElement);
                            point = new Point(
                                point.X - hotspotShift.Decrement.X,
                                point.Y - hotspotShift.Decrement.Y);

                            var scale = element.RenderTransform as ScaleTransform;
                            if (scale != null)
                            {
                                element.RenderTransformOrigin = hotspotShift.TransformOrigin;
                            }
                        }
                    }
                }
            }

            return point;
        }

        private void ItemLayoutUpdated(object sender, EventArgs e)
        {
            FrameworkElement element = this.Container as FrameworkElement;
            if (element != null)
            {
                // The handler unhooks itself first, so each layout pass triggers at most one
                // retry.
                element.LayoutUpdated -= this.ItemLayoutUpdated;
            }

            var point = this.GetZoomLevelLocation(this.ParentCell);
            if (!MapMathHelper.IsPositionValid(point))
            {
                // While no valid point can be computed, it hooks itself again for the next layout
                // pass; SetItemPosition also ignores the invalid point.
                if (element != null)
                {
                    element.LayoutUpdated += this.ItemLayoutUpdated;
                }
            }

            this.SetItemPosition(point);
        }

        /// <summary>
        /// Scales the container by 2 to the power of the map zoom minus the item's base zoom, kept
        /// within its MinScale and MaxScale; items with no base zoom level are not scaled.
        /// </summary>
        private void SetScaleTransformFromZoomLevel(MapLayerCell cell)
        {
            double zoomLevel = double.NaN;
            if (cell.Layer != null)
            {
                zoomLevel = cell.Layer.GetDoubleFromItem(this.Item, DataMember.ZoomLevel);
            }
            
            if (!double.IsNaN(zoomLevel))
            {
                double minScale = cell.Layer.GetDoubleFromItem(this.Item, DataMember.MinScale);
                double maxScale = cell.Layer.GetDoubleFromItem(this.Item, DataMember.MaxScale);

                // A missing MinScale defaults to 0.125 and a missing MaxScale to 2.0; negative
                // values become 0.
                minScale = double.IsNaN(minScale) ? 0.125 : Math.Max(0, minScale);
                maxScale = double.IsNaN(maxScale) ? 2.0 : Math.Max(0, maxScale);

                double mapZoomLevel = cell.Layer.MapControl.ZoomLevel;
                const double BaseScale = 2.0;
                // Base zoom 10 at map zoom 12 gives 4, capped to 2; at map zoom 6 it gives 0.0625,
                // raised to 0.125.
                double itemScale = Math.Pow(BaseScale, mapZoomLevel - zoomLevel);
                itemScale = Math.Min(itemScale, maxScale);
                // The minimum is applied last, so when MinScale exceeds MaxScale, MinScale wins.
                itemScale = Math.Max(itemScale, minScale);

                ScaleTransform transform = new ScaleTransform();
                transform.ScaleX = itemScale;
                transform.ScaleY = itemScale;

                UIElement originalItemElement = this.Container as UIElement;
                if (originalItemElement != null)
                {
                    FrameworkElement itemElement = originalItemElement as FrameworkElement;
                    if (itemElement != null)
                    {
                        // The container scales around its centre, and a new ScaleTransform
                        // replaces any existing one on each call.
                        itemElement.RenderTransformOrigin = new Point(0.5, 0.5);
                        itemElement.RenderTransform = transform;
                    }
                }
            }
        }
    }
}
