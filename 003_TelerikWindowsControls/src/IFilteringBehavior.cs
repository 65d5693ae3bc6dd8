using System.Collections;
using System.Collections.Generic;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Finds the items that match a search text.
    /// </summary>
    public interface IFilteringBehavior
    {
        /// <summary>
        /// Items listed in escapedItems are passed separately from items.
        /// </summary>
        IEnumerable<object> FindMatchingItems(string searchText, IList items, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode);
    }
}
