namespace Telerik.Windows.Controls.Map
{
    using System;
    
    /// <summary>
    /// Default generator of map items clusters.
    /// </summary>
    public class DefaultClusterGenerator : IClusterGenerator
    {
        private WeakReference visualizationLayer;
        /// <summary>
        /// Index is zoom level minus one; each level roughly halves the distance, matching the
        /// doubling of map scale per level.
        /// </summary>
        private double[] closeDistance = new double[]
        {
            20,    // zoom level 1 is clusted if items are 20 degrees close 
            10,
            5,
            2.5,
            1.25,
            0.6,   // zoom level 6  is cluster if items are 0.6 degrees close
            0.3,
            0.15,
            0.075,
            0.037,
            0.018,
            0.009, // zoom level 12 is cluster if items are 0.009 degrees close
            0.0045,
            0.0022,
            0.0011,
            0.00055,
            0.00027,
            0.000135, // 18
            0.000067, // 19
            0.000033,
            0.000016,
            0.000008,
            0.000004,
            0.000002,
            0.000001 // 25
        };

        /// <summary>
        /// Create a new instance of the DefaultClusterGenerator class.
        /// </summary>
        public DefaultClusterGenerator()
        {
            this.AutoExpandWhenSingle = true;
            this.DeleteWhenEmpty = true;
            this.ExpandRadius = 70.0;
            this.HideExpanded = true;
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether to auto expand when containing only one element.
        /// </summary>
        public bool AutoExpandWhenSingle { get; set; }

        /// <summary>
        /// Gets or sets an array indicating the minimum geographical distance between two items to be clustered at corresponding zoom level.
        /// </summary>
        public double[] CloseDistance
        {
            get
            {
                return this.closeDistance;
            }

            set
            {
                this.closeDistance = value;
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
        /// Gets or sets the visualization layer.
        /// </summary>
        public VisualizationLayer Layer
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

        /// <summary>
        /// Creates clusters.
        /// </summary>
        /// <param name="center">The cluster center.</param>
        /// <param name="item">The item.</param>
        /// <returns>A new <see cref="ClusterData"/>.</returns>
        public virtual ClusterData CreateCluster(Location center, object item)
        {
            // Each cluster copies the current generator settings; later changes to the generator
            // do not affect existing clusters.
            return new ClusterData
            {
                AutoExpandWhenSingle = this.AutoExpandWhenSingle,
                DeleteWhenEmpty = this.DeleteWhenEmpty,
                ExpandRadius = this.ExpandRadius,
                HideExpanded = this.HideExpanded,
                Layer = this.Layer,
                Location = center
            };
        }

        /// <summary>
        /// Determines whether a map item is in the cluster distance distance.
        /// </summary>
        /// <param name="cluster">The cluster.</param>
        /// <param name="info">The item info.</param>
        /// <param name="zoomLevel">The zoom level.</param>
        /// <returns>True if the item is in the cluster distance.</returns>
        public virtual bool IsItemInClusterRegion(ClusterData cluster, MapObjectInfo info, int zoomLevel)
        {
            var location = this.Layer.GetLocationFromInfo(info);

            bool closeEnough = false;
            // Zoom level 0 or below never clusters; levels above the array length throw
            // IndexOutOfRangeException.
            if (zoomLevel > 0)
            {
                var distanceLon = Math.Abs(cluster.Location.Longitude - location.Longitude);
                var distanceLat = Math.Abs(cluster.Location.Latitude - location.Latitude);
                // Compares latitude and longitude separately, so the region is a square in
                // degrees, e.g. at level 6 both differences must be under 0.6.
                closeEnough = distanceLon < this.closeDistance[zoomLevel - 1] && distanceLat < this.closeDistance[zoomLevel - 1];
            }

            return closeEnough;
        }

        /// <summary>
        /// Inidicates whther the cluster needs to be regenerated.
        /// </summary>
        /// <param name="cluster">The cluster.</param>
        /// <param name="zoomLevel">The zoom level.</param>
        /// <returns>True if the cluster needs to be regenerated.</returns>
        public virtual bool RegenerationNeeded(ClusterData cluster, int zoomLevel)
        {
            // The default generator always asks for regeneration; subclasses can skip it.
            return true;
        }
    }
}
