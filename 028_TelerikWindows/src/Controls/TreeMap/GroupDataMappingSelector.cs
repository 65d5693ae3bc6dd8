namespace Telerik.Windows.Controls.TreeMap
{
    using Telerik.Windows.Data;

    /// <summary>
    /// Represents the <see cref="GroupDataMappingSelector" />
    /// from the <see cref="RadTreeMap"/>. Implements the logic for finding
    /// mappings that can be used under the specified item container.
    /// </summary>
    public sealed class GroupDataMappingSelector : DataMappingSelector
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
            if (item != null && mapping != null)
            {
                // A marker that is not a GroupMarker is null here, and any of the checks below
                // then throws.
                GroupMarker marker = mapping.Marker as GroupMarker;
                GroupData groupData = item.DataContext as GroupData;
                if (groupData != null)
                {
                    object dataItem = groupData.DataItem;
                    // Group nodes match only a marker whose level is explicitly set and equal to
                    // the node's level. Level 0 with IsGroupLevelSet false does not match.
                    if (dataItem is IGroup)
                    {
                        // Create mapping for data item at specific group level
                        int groupLevel = groupData.GroupLevel;
                        return marker.IsGroupLevelSet && marker.GroupLevel == groupLevel;
                    }
                    else if (dataItem != null && marker.GroupLevel == -1)
                    {
                        // Create non-group data mapping
                        return true;
                    }
                }
                else if (marker.GroupLevel == 0)
                {
                    // Empty root (as group)
                    return true;
                }
            }

            // A GroupData with a null data object falls through to here and never matches.
            return false;
        }
    }
}
