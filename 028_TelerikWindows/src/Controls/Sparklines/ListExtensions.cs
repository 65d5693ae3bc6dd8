/*
 * Adds an item only when Contains finds no equal item already in the list.
 */
using System.Collections.Generic;

namespace Telerik.Windows.Controls.Sparklines
{
    internal static class ListExtensions
    {
        public static void AddIfNotContained<T>(this IList<T> collection, T item)
        {
			if (!collection.Contains(item))
			{
				collection.Add(item);
			}
        }
    }
}
