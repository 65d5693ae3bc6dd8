/*
 * Finds suggestion items whose text matches the search text, leaving out items already in
 * escapedItems. A predicate built from the search text and mode is applied to each item's text,
 * read along textSearchPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Controls {
    /// <summary>
    /// Default filtering behavior for AutoComplete suggestions.
    /// </summary>
    public class FilteringBehavior : IFilteringBehavior {
        public virtual IEnumerable<object> FindMatchingItems(
            string searchText,
            IList items,
            IEnumerable<object> escapedItems,
            string textSearchPath,
            TextSearchMode textSearchMode) {
            var predicate = CreateTextMatchFunc(searchText, textSearchMode);
            var textRetriever = new Primitives.ValueRetriever(textSearchPath);
            var itemsControl = new Primitives.ItemSearchControl(items);
            return itemsControl.FindItems(predicate, textRetriever)
                .Where(x => !escapedItems.Contains(x.Item))
                .Select(x => x.Item);
        }

        /// <summary>
        /// Contains modes test for the text anywhere and StartsWith modes only at the start;
        /// case-insensitive variants use ordinal ignore-case comparison. Any other mode returns
        /// null.
        /// </summary>
        private static Func<string, bool> CreatePartialMatchFunc(string text, TextSearchMode mode) {
            if (mode.IsContains()) {
                if (mode.IsCaseSensitive()) {
                    return (itemText) => itemText.Contains(text);
                }
                return (itemText) => itemText.IndexOf(
                    text, StringComparison.OrdinalIgnoreCase) > -1;
            } else if (mode.IsStartsWith()) {
                StringComparison stringComparison = mode.IsCaseSensitive() ?
                    StringComparison.Ordinal :
                    StringComparison.OrdinalIgnoreCase;
                return (itemText) => itemText.StartsWith(text, stringComparison);
            }
            return null;
        }

        private static Predicate<object> CreateTextMatchFunc(string text, TextSearchMode textSearchMode) {
            // A null or empty search text matches nothing, so clearing the input yields no
            // suggestions.
            bool isEmpty = string.IsNullOrEmpty(text);
            if (isEmpty) {
                return (itemText) => false;
            }
            Func<string, bool> matches = CreatePartialMatchFunc(text, textSearchMode);
            // Each value is converted to plain text before it is matched.
            return (value) => matches(TextSearch.ConvertToPlainText(value));
        }
    }
}
