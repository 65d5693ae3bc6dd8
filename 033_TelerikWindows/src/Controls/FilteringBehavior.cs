/*
 * Finds the items whose text, read through textSearchPath, matches the search text under the given
 * TextSearchMode, leaving out any item in escapedItems.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Telerik.Windows.Controls.Primitives;

    /// <summary>
    /// Represents a default behavior for matching items in a filtering operation.
    /// </summary>
    public class FilteringBehavior : IFilteringBehavior
    {
        /// <summary>
        /// The result is a deferred LINQ query. Matching and the escapedItems check run only when
        /// the caller enumerates it, and escapedItems.Contains is called once per found item.
        /// </summary>
        public virtual IEnumerable<object> FindMatchingItems(string searchText, IList items, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
        {
            Predicate<object> textMatches = CreateTextMatchFunc(searchText, textSearchMode);
            ValueRetriever valueRetriever = new ValueRetriever(textSearchPath);
            ItemSearchControl searchControl = new ItemSearchControl(items);

            var matchingResults = 
                searchControl
                .FindItems(textMatches, valueRetriever)
                .Where(x => !escapedItems.Contains(x.Item));

            IEnumerable<object> result = matchingResults.Select(x => x.Item);
            return result;
        }

        /// <summary>
        /// Contains uses an ordinal case-sensitive test, or IndexOf with OrdinalIgnoreCase;
        /// StartsWith uses Ordinal or OrdinalIgnoreCase. With "ap" and case ignored, StartsWith
        /// matches "Apple", while Contains also matches "Grape".
        /// </summary>
        private static Func<string, bool> CreatePartialMatchFunc(string text, TextSearchMode mode)
        {
            if (mode.IsContains())
            {
                if (mode.IsCaseSensitive())
                {
                    return itemText => itemText.Contains(text);
                }

                return itemText => itemText.IndexOf(text, StringComparison.OrdinalIgnoreCase) > -1;
            }
            else if (mode.IsStartsWith())
            {
                var stringComparison = mode.IsCaseSensitive() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                return itemText => itemText.StartsWith(text, stringComparison);
            }
            return null;
        }

        private static Predicate<object> CreateTextMatchFunc(string text, TextSearchMode textSearchMode)
        {
            bool isTextNullOrEmpty = string.IsNullOrEmpty(text);
            if (isTextNullOrEmpty)
            {
                // Empty or null search text matches no item.
                return itemText => false;
            }
            var matches = CreatePartialMatchFunc(text, textSearchMode);
            // Each value is converted to plain text before the comparison.
            return value => matches(TextSearch.ConvertToPlainText(value));
        }
    }
}
