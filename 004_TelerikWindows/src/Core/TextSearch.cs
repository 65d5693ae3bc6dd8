using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// How typed text matches an item's text.
    /// </summary>
    public enum TextSearchMode
    {
        StartsWith,
        Contains,
        StartsWithCaseSensitive,
        ContainsCaseSensitive
    }

    /// <summary>
    /// Reads the parts of a <see cref="TextSearchMode"/>.
    /// </summary>
    public static class TextSearchModeExtensions
    {
        public static bool IsCaseSensitive(this TextSearchMode mode)
        {
            return mode == TextSearchMode.StartsWithCaseSensitive || mode == TextSearchMode.ContainsCaseSensitive;
        }

        public static bool IsContains(this TextSearchMode mode)
        {
            return mode == TextSearchMode.Contains || mode == TextSearchMode.ContainsCaseSensitive;
        }

        public static bool IsStartsWith(this TextSearchMode mode)
        {
            return mode == TextSearchMode.StartsWith || mode == TextSearchMode.StartsWithCaseSensitive;
        }
    }

    /// <summary>
    /// The text of items as text search sees it.
    /// </summary>
    public static class TextSearch
    {
        /// <summary>
        /// Gets a value's text: "" for null, else its ToString().
        /// </summary>
        public static string ConvertToPlainText(object value)
        {
            return value == null ? string.Empty : value.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gets the text of the item's value at the property path (the item itself for an empty path).
        /// </summary>
        public static string GetPrimaryText(object item, string textPath)
        {
            return ConvertToPlainText(new Primitives.ValueRetriever(textPath).GetValue(item));
        }
    }
}

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>
    /// Reads a value from an item.
    /// </summary>
    public interface IValueRetriever
    {
        object GetValue(object item);
    }

    /// <summary>
    /// Reads the value at a dotted property path ("Address.City") by reflection; an empty path
    /// gives the item itself; a null or a missing member on the way gives null.
    /// </summary>
    public class ValueRetriever : IValueRetriever
    {
        private readonly string[] parts;

        public ValueRetriever(string path)
        {
            this.Path = path;
            this.parts = string.IsNullOrEmpty(path) ? new string[0] : path.Split('.');
        }

        public string Path { get; private set; }

        public object GetValue(object item)
        {
            object current = item;
            foreach (string part in this.parts)
            {
                if (current == null)
                {
                    return null;
                }

                Type type = current.GetType();
                PropertyInfo property = type.GetProperty(part, BindingFlags.Instance | BindingFlags.Public);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    current = property.GetValue(current, null);
                    continue;
                }

                FieldInfo field = type.GetField(part, BindingFlags.Instance | BindingFlags.Public);
                if (field == null)
                {
                    // As a failed binding: a missing member reads as no value.
                    return null;
                }

                current = field.GetValue(current);
            }

            return current;
        }
    }

    /// <summary>
    /// An item found by an <see cref="ItemSearchControl"/>, with its index in the list.
    /// </summary>
    public class ItemSearchResult
    {
        public ItemSearchResult(object item, int index)
        {
            this.Item = item;
            this.Index = index;
        }

        public object Item { get; private set; }

        public int Index { get; private set; }
    }

    /// <summary>
    /// Finds the items of a list whose value matches a predicate.
    /// </summary>
    public class ItemSearchControl
    {
        private readonly IList items;

        public ItemSearchControl(IList items)
        {
            this.items = items;
        }

        /// <summary>
        /// Gets, in list order, the items whose value (read by <paramref name="valueRetriever"/>) matches.
        /// </summary>
        public IEnumerable<ItemSearchResult> FindItems(Predicate<object> predicate, IValueRetriever valueRetriever)
        {
            if (this.items == null)
            {
                yield break;
            }

            for (int i = 0; i < this.items.Count; i++)
            {
                object item = this.items[i];
                if (predicate(valueRetriever.GetValue(item)))
                {
                    yield return new ItemSearchResult(item, i);
                }
            }
        }
    }
}
