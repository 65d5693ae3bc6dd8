using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.Settings.Collections
{
    /// <summary>A dictionary of sub options that can list its entries differing from another one.</summary>
    public class CustomDiffMergeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// For each key of this dictionary whose value differs from the other's, or that the other
        /// lacks, gives the pair (this value, other value or default).
        /// </summary>
        public Dictionary<TKey, KeyValuePair<TValue, TValue>> GetDifferingValues(CustomDiffMergeDictionary<TKey, TValue> other)
        {
            var result = new Dictionary<TKey, KeyValuePair<TValue, TValue>>();
            foreach (var entry in this)
            {
                TValue otherValue;
                if (other == null || !other.TryGetValue(entry.Key, out otherValue))
                {
                    result.Add(entry.Key, new KeyValuePair<TValue, TValue>(entry.Value, default(TValue)));
                }
                else if (!object.Equals(entry.Value, otherValue))
                {
                    result.Add(entry.Key, new KeyValuePair<TValue, TValue>(entry.Value, otherValue));
                }
            }

            return result;
        }
    }

    /// <summary>One modified option for the settings UI: its current and other value and its page.</summary>
    public class OptionUIInfo
    {
        public OptionUIInfo(object currentValue, object otherValue, string pageKey)
        {
            this.CurrentValue = currentValue;
            this.OtherValue = otherValue;
            this.PageKey = pageKey;
        }

        public object CurrentValue { get; private set; }

        public object OtherValue { get; private set; }

        public string PageKey { get; private set; }
    }

    [CollectionDataContract(Namespace = "", ItemName = "Item")]
    public class StringList : List<string>
    {
        public StringList()
        {
        }

        public StringList(IEnumerable<string> items)
            : base(items)
        {
        }
    }

    /// <summary>The order of access levels.</summary>
    public class AccessSequence : Sequence
    {
        private static readonly AccessSequence @default = new AccessSequence(new[] { "Public", "Internal", "Protected Internal", "Protected", "Private" });

        private AccessSequence(IEnumerable<string> items)
            : base(items)
        {
        }

        public static AccessSequence Default
        {
            get { return @default; }
        }
    }

    /// <summary>The order of constant, read-only and other members.</summary>
    public class ConstancySequence : Sequence
    {
        private static readonly ConstancySequence @default = new ConstancySequence(new[] { "Constant", "Read-Only", "Non-Constant" });

        private ConstancySequence(IEnumerable<string> items)
            : base(items)
        {
        }

        public static ConstancySequence Default
        {
            get { return @default; }
        }
    }

    /// <summary>A settings entry that only shows a text in the UI and holds no value.</summary>
    public class StaticLabel
    {
    }
}

namespace Telerik.JustCode.Settings.UI
{
    /// <summary>Names the page and the label of a settings option in the options UI.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class OptionUIMetadataAttribute : Attribute
    {
        public OptionUIMetadataAttribute(string page, string label)
        {
            this.Page = page;
            this.Label = label;
        }

        public string Page { get; private set; }

        public string Label { get; private set; }
    }
}

namespace Telerik.JustCode.Settings.Utils
{
    public interface IDeepCloneable
    {
        object DeepClone();
    }
}

namespace Telerik.JustCode.BaseClassLibraryExtensions
{
    /// <summary>A file path relative to its project, with the project path relative to the solution.</summary>
    public sealed class RelativeFilePath : IEquatable<RelativeFilePath>
    {
        public RelativeFilePath(string fileRelativePath, string projectRelativePath)
        {
            this.FileRelativePath = fileRelativePath;
            this.ProjectRelativePath = projectRelativePath;
        }

        public string FileRelativePath { get; private set; }

        public string ProjectRelativePath { get; private set; }

        public bool Equals(RelativeFilePath other)
        {
            return other != null
                && string.Equals(this.FileRelativePath, other.FileRelativePath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.ProjectRelativePath, other.ProjectRelativePath, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RelativeFilePath);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.FileRelativePath ?? string.Empty) * 31
                + StringComparer.OrdinalIgnoreCase.GetHashCode(this.ProjectRelativePath ?? string.Empty);
        }
    }
}
