/*
 * Keeps the set of map items grouped into one cluster and, when AutoCalculateBounds is on, a
 * bounding box around their locations. Items are keyed by reference and stored with their
 * MapObjectInfo. Outside a batch, Add only grows the box, while Remove rebuilds it from every
 * remaining item. Between StartGroupProcessing and EndGroupProcessing, bounds work and Count
 * notifications are held back, then done once at the end. Setting ClusterState forwards to the
 * layer's Expand or Collapse, and the layer also supplies item locations. Dispose clears each
 * hosted info's Cluster back-reference.
 */
namespace Telerik.Windows.Controls.Map
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Represents the content of a cluster.
    /// </summary>
    public class ClusterData : INotifyPropertyChanged
    {
        private Location location = Location.Empty;
        private ClusterState clusterState;

        /// <summary>
        /// Keys are compared by reference, so two distinct items that are equal by Equals are kept
        /// as separate entries.
        /// </summary>
        private Dictionary<object, MapObjectInfo> hostedItems =
            new Dictionary<object, MapObjectInfo>(new ReferenceEqualityComparer());

        /// <summary>
        /// Held weakly so the cluster does not keep the layer from being collected; Layer then
        /// reads as null.
        /// </summary>
        private System.WeakReference visualizationLayer;
        private bool groupProcess;

        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Gets or sets a value indicating whether to auto expand when containing only one element.
        /// </summary>
        public bool AutoExpandWhenSingle { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether to auto calculate the bounds.
        /// </summary>
        public bool AutoCalculateBounds { get; set; }

        /// <summary>
        /// Gets or sets the bounds.
        /// </summary>
        public LocationRect Bounds { get; set; }

        /// <summary>
        /// Gets the child items.
        /// </summary>
        public IEnumerable<object> Children
        {
            get
            {
                // Returns a lazy projection over the live key collection, so it reflects later
                // adds and removes, and enumerating it while the dictionary changes throws.
                return this.hostedItems.Keys.Select(item => item);
            }
        }

        /// <summary>
        /// Gets or sets the cluster state.
        /// </summary>
        public ClusterState ClusterState
        {
            get
            {
                return this.clusterState;
            }

            set
            {
                // The new state is stored before the layer is called, so Expand or Collapse sees
                // it; listeners are notified only after the layer has finished.
                this.clusterState = value;
                this.OnClusterStateChanged();
                this.OnPropertyChanged("ClusterState");
            }
        }

        /// <summary>
        /// Gets the count of items.
        /// </summary>
        public int Count
        {
            get
            {
                return this.hostedItems.Count;
            } 
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether to delete the cluster when there are not containing items.
        /// </summary>
        public bool DeleteWhenEmpty { get; set; }

        /// <summary>
        /// Gets or sets the expand radius.
        /// The area around the cluster in which the items will be expanded.
        /// </summary>
        public double ExpandRadius { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether to hide the expanded items.
        /// </summary>
        public bool HideExpanded { get; set; }

        /// <summary>
        /// Gets or sets the cluster <see cref="Location"/>.
        /// </summary>
        public Location Location
        {
            get
            {
                return this.location;
            }

            set
            {
                this.location = value;
                this.OnPropertyChanged("Location");
            }
        }

        internal Dictionary<object, MapObjectInfo> Items
        {
            get
            {
                return this.hostedItems;
            }
        }

        internal VisualizationLayer Layer
        {
            get
            {
                return this.visualizationLayer != null && this.visualizationLayer.IsAlive ? this.visualizationLayer.Target as VisualizationLayer : null;
            }

            set
            {
                this.visualizationLayer = value != null ? new System.WeakReference(value) : null;
            }
        }

        internal void Add(MapObjectInfo info)
        {
            // Inside a batch, bounds are not grown item by item; EndGroupProcessing recomputes
            // them from all items instead.
            if (this.AutoCalculateBounds && this.Layer != null && !this.groupProcess)
            {
                Location location = this.Layer.GetLocationFromInfo(info);
                if (!location.IsEmpty)
                {
                    if (this.Bounds.IsEmpty)
                    {
                        // A single point would give a zero-size rectangle, so it is padded:
                        // location (10, 20) gives north-west (10.0000001, 19.9999999) and
                        // south-east (9.9999999, 20.0000001).
                        var delta = .0000001;
                        this.Bounds = new LocationRect(
                            new Location(location.Latitude + delta, location.Longitude - delta),
                            new Location(location.Latitude - delta, location.Longitude + delta));
                    }
                    else
                    {
                        // Grows the box only as far as needed: bounds N 12, W 18, S 10, E 20 plus
                        // item (15, 19) become N 15, W 18, S 10, E 20.
                        if (!this.Bounds.Contains(location))
                        {
                            var north = System.Math.Max(this.Bounds.North, location.Latitude);
                            var west = System.Math.Min(this.Bounds.West, location.Longitude);
                            var south = System.Math.Min(this.Bounds.South, location.Latitude);
                            var east = System.Math.Max(this.Bounds.East, location.Longitude);
                            this.Bounds = new LocationRect(new Location(north, west), new Location(south, east));
                        }
                    }
                }
            }

            // Dictionary.Add throws if the same item reference is already hosted.
            this.hostedItems.Add(info.Item, info);
            if (!this.groupProcess)
            {
                this.OnPropertyChanged("Count");
            }
        }

        internal void Dispose()
        {
            // Unlinks every hosted info from its cluster before the collection is emptied and the
            // layer reference dropped.
            foreach (MapObjectInfo item in this.hostedItems.Values)
            {
                item.Cluster = null;
            }

            this.hostedItems.Clear();
            this.Layer = null;
        }
        
        internal void EndGroupProcessing()
        {
            this.groupProcess = false;
            if (this.AutoCalculateBounds)
            {
                this.CalculateBounds();
            }

            this.OnPropertyChanged("Count");
        }

        internal void Remove(MapObjectInfo info)
        {
            // Removing an item that is not hosted does nothing and raises no notification.
            if (this.hostedItems.Keys.Contains(info.Item))
            {
                this.hostedItems.Remove(info.Item);

                if (!this.groupProcess)
                {
                    if (this.AutoCalculateBounds)
                    {
                        this.CalculateBounds();
                    }

                    this.OnPropertyChanged("Count");
                }
            }
        }

        internal void StartGroupProcessing()
        {
            this.groupProcess = true;
        }

        private void CalculateBounds()
        {
            // North accumulates the highest latitude with the lowest longitude (north-west
            // corner); south accumulates the lowest latitude with the highest longitude
            // (south-east corner).
            Location north = Location.Empty;
            Location south = Location.Empty;

            foreach (var info in this.hostedItems.Values)
            {
                var location = this.Layer.GetLocationFromInfo(info);
                if (north.IsEmpty)
                {
                    north = location;
                }
                else
                {
                    north = new Location(
                        System.Math.Max(north.Latitude, location.Latitude),
                        System.Math.Min(north.Longitude, location.Longitude));
                }

                if (south.IsEmpty)
                {
                    south = location;
                }
                else
                {
                    south = new Location(
                        System.Math.Min(south.Latitude, location.Latitude),
                        System.Math.Max(south.Longitude, location.Longitude));
                }
            }

            // No hosted items leaves both corners empty, giving an empty rectangle.
            if (north.IsEmpty && south.IsEmpty)
            {
                this.Bounds = new LocationRect();
            }
            else
            {
                // Corners coincide when all items share one location, e.g. a single item, so the
                // same padding as in Add is used.
                if (north == south)
                {
                    //// special case to avoid 0 rect size and Empty LocationRect
                    var delta = .0000001;
                    this.Bounds = new LocationRect(
                        new Location(north.Latitude + delta, north.Longitude - delta),
                        new Location(north.Latitude - delta, north.Longitude + delta));
                }
                else
                {
                    this.Bounds = new LocationRect(north, south);
                }
            }
        }

        private void OnClusterStateChanged()
        {
            // Expanded and ExpandedToPolygon both call Expand, passing true only for the polygon
            // state; any other state does nothing.
            switch (this.ClusterState)
            {
                case ClusterState.Collapsed:
                    this.Layer.Collapse(this);
                    break;
                case ClusterState.Expanded:
                case ClusterState.ExpandedToPolygon:
                    this.Layer.Expand(this, this.ClusterState == ClusterState.ExpandedToPolygon);
                    break;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
