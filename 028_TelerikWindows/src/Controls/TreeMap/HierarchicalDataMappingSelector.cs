namespace Telerik.Windows.Controls.TreeMap
{
    /// <summary>
    /// Represents the <see cref="Telerik.Windows.Controls.TreeMap.HierarchicalDataMappingSelector" />
    /// from the <see cref="RadTreeMap"/>. Implements the logic for finding
    /// mappings that can be used under the specified item container.
    /// </summary>
    public sealed class HierarchicalDataMappingSelector : DataMappingSelector
    {
        /// <summary>
        /// Validates if the given mapping can map properties of the data source to the given item's properties.
        /// </summary>
        /// <param name="mapping">The mapping that validation is applied to.</param>
        /// <param name="item">The item which mapping validation is applied if possible.</param>
        /// <returns>
        /// If the given mapping can map data source's properties to the given item's properties returns true.
        /// </returns>
        public override bool IsDataMappingEligible(MappingBase mapping, RadTreeMapItem item)
        {
            // Missing input never matches.
            if (item == null || mapping == null)
            {
                return false;
            }

            TreeMapData data = item.DataContext as TreeMapData;
            // A mapping whose marker is not a NodeMarker yields null here and throws on the next
            // line.
            NodeMarker nodeMarker = mapping.Marker as NodeMarker;

            // An item with no data or no data object counts as the empty type name, so it matches
            // only markers whose TypeName is empty.
            string dataItemTypeName = data != null && data.DataItem != null ? data.DataItem.GetType().Name : string.Empty;
            // The match uses the short type name, the same key the template selector uses.
            return nodeMarker.TypeName == dataItemTypeName;
        }
    }
}
