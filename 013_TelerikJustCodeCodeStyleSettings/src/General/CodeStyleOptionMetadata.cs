/*
 * Declares what the options page works with for each code style option: a key wrapper, a metadata
 * record with read-only names and previews, numeric variants that add a range and a step, the
 * attribute that declares options on settings members, and three behavior enums. The attribute and
 * the metadata share page, group, subgroup and name. The metadata also carries the key, both
 * preview texts and the value type, none of which the attribute holds.
 */
using System;

namespace Telerik.JustCode.CodeStyleSettings.General
{
    /// <summary>The dotted path of an option from its settings root, for example "SpacesSettings.AfterComma".</summary>
    public class CodeStyleOptionKey
    {
        /// <summary>
        /// The key is stored as given, and null is not rejected. The class does not override Equals
        /// or GetHashCode, so two keys with the same text compare by reference, not by text.
        /// </summary>
        public CodeStyleOptionKey(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }

        public override string ToString()
        {
            return this.Key;
        }
    }

    /// <summary>What the options page shows of one option: its key, names, previews and value type.</summary>
    public class CodeStyleOptionUIMetadata
    {
        public CodeStyleOptionUIMetadata(CodeStyleOptionKey key, string name, string groupName, string subGroupName, string selectedPreview, string deselectedPreview, Type type)
        {
            this.Key = key;
            this.Name = name;
            this.GroupName = groupName;
            this.SubGroupName = subGroupName;
            this.SelectedPreview = selectedPreview;
            this.DeselectedPreview = deselectedPreview;
            this.Type = type;
        }

        public CodeStyleOptionKey Key { get; private set; }

        public string Name { get; private set; }

        public string GroupName { get; private set; }

        public string SubGroupName { get; private set; }

        public string SelectedPreview { get; private set; }

        public string DeselectedPreview { get; private set; }

        public Type Type { get; private set; }

        /// <summary>
        /// UserData and PageKey are the only settable members of this class; everything else is
        /// fixed at construction.
        /// </summary>
        public object UserData { get; set; }

        public string PageKey { get; set; }
    }

    public class NumericCodeStyleOptionUIMetadata : CodeStyleOptionUIMetadata
    {
        public NumericCodeStyleOptionUIMetadata(CodeStyleOptionKey key, string name, string groupName, string subGroupName, string selectedPreview, string deselectedPreview, Type type)
            : base(key, name, groupName, subGroupName, selectedPreview, deselectedPreview, type)
        {
        }

        /// <summary>
        /// Range and step are plain settable values that default to 0. Nothing here checks that
        /// MinValue is at most MaxValue or that ChangeStep is positive.
        /// </summary>
        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public int ChangeStep { get; set; }
    }

    /// <summary>Makes a settings member a code style option on the page <see cref="PageKey"/>.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class CodeStyleOptionUIMetadataAttribute : Attribute
    {
        /// <summary>
        /// This three-name form passes null as the subgroup, so SubGroupName is null.
        /// </summary>
        public CodeStyleOptionUIMetadataAttribute(string pageKey, string groupName, string name)
            : this(pageKey, groupName, null, name)
        {
        }

        public CodeStyleOptionUIMetadataAttribute(string pageKey, string groupName, string subGroupName, string name)
        {
            this.PageKey = pageKey;
            this.GroupName = groupName;
            this.SubGroupName = subGroupName;
            this.Name = name;
        }

        /// <summary>
        /// AllowMultiple on this attribute lets one member carry several instances, each with its
        /// own page key, group and name.
        /// </summary>
        public string PageKey { get; set; }

        public string GroupName { get; set; }

        public string SubGroupName { get; set; }

        public string Name { get; set; }

        public bool AllowEmptyPreview { get; set; }

        public object UserData { get; set; }
    }

    public class NumericCodeStyleOptionUIMetadataAttribute : CodeStyleOptionUIMetadataAttribute
    {
        public NumericCodeStyleOptionUIMetadataAttribute(string pageKey, string groupName, string name)
            : base(pageKey, groupName, name)
        {
        }

        public NumericCodeStyleOptionUIMetadataAttribute(string pageKey, string groupName, string subGroupName, string name)
            : base(pageKey, groupName, subGroupName, name)
        {
        }

        /// <summary>
        /// When an attribute usage does not set them, MinValue, MaxValue and ChangeStep all stay at
        /// 0.
        /// </summary>
        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public int ChangeStep { get; set; }
    }

    public enum ArrangeThisQualifierBehavior
    {
        Always,
        AddAllThis,
        RemoveAllThis
    }

    public enum UseImplicitlyTypedVariableBehavior
    {
        Always,
        OnlyIfObvious
    }

    public enum BlockUsageBehavior
    {
        Always,
        Never,
        Ignore
    }
}
