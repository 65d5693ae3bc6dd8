namespace Telerik.Windows.Controls.Map
{
    using System.Windows;

    /// <summary>
    /// Represents a cluster item.
    /// </summary>
    public class Cluster : MapObjectInfo
    {
        /// <summary>
        /// Create a new instance of the Cluster class.
        /// </summary>
        /// <param name="item">The ClusterData item.</param>
        /// <param name="container">The UI element that hosts the Cluster.</param>
        public Cluster(ClusterData item, DependencyObject container)
            : base(item, container)
        {
        }
        
        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public override void Dispose()
        {
            // Disposing the data first clears the Cluster reference of every hosted item before
            // this info is released.
            var convertedItem = this.Item as ClusterData;
            if (convertedItem != null)
            {
                convertedItem.Dispose();
            }

            base.Dispose();
        }
    }
}
