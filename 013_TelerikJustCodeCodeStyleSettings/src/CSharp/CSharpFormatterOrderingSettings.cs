/*
 * Holds the C# member ordering options shown in the Ordering group and upgrades older stored data
 * after it is deserialized. The ordered lists start from defaults supplied by ItemGroupFactory and
 * the sequence types, and stored values take their place on load. When the stored data has no
 * version, the deserialization callback sets the version to 1. It then inserts the overloaded
 * operators group into the type element order after the last Methods group, unless a group with
 * that name is already there.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Collections;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Common;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    [DataContract(Namespace = "")]
    public class CSharpFormatterOrderingSettings : IStandardDiffMergeStrategy
    {
        public const string OrderingGroupName = "Ordering";

        /// <summary>
        /// Has no DataMember attribute, so it serves only as a UI label and is never persisted.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", OrderingGroupName, "Code ordering is executed from Code Cleaner", AllowEmptyPreview = true)]
        public StaticLabel CodeCleanerLabel;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public int? version = 1;

        #region Ordering Group

        /// <summary>
        /// Is neither persisted nor given UI metadata, so it stays false unless code sets it.
        /// </summary>
        public BoolSettingsOption ReorderCodeElements = false;

        [DataMember(EmitDefaultValue = false, Order = 2)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", OrderingGroupName, "Sort alphabetically similar elements", AllowEmptyPreview = true)]
        public BoolSettingsOption SortElementsAlphabetically = false;

        /// <summary>
        /// Unlike the option above, EmitDefaultValue keeps its default of true here, so these lists
        /// are written even when null.
        /// </summary>
        [DataMember(Order = 3)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", OrderingGroupName, "Order file / namespace elements sequence:", AllowEmptyPreview = true)]
        public ItemGroupList NamespaceElementOrder = new ItemGroupList(ItemGroupFactory.GetDefaultNamespaceItemGroups());

        [DataMember(Order = 4)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", OrderingGroupName, "Order type elements sequence:", AllowEmptyPreview = true)]
        public ItemGroupList TypeElementOrder = new ItemGroupList(ItemGroupFactory.GetDefaultTypeItemGroups());

        [DataMember(Order = 5)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", OrderingGroupName, "Order access sequence:", AllowEmptyPreview = true)]
        public StringList AccessSequenceOrder = new StringList(AccessSequence.Default.Items.ToList());

        [DataMember(Order = 6)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", OrderingGroupName, "Order static sequence:", AllowEmptyPreview = true)]
        public StringList StaticSequenceOrder = new StringList(StaticSequence.Default.Items.ToList());

        [DataMember(Order = 7)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", OrderingGroupName, "Order constant sequence:", AllowEmptyPreview = true)]
        public StringList ConstancySequenceOrder = new StringList(ConstancySequence.Default.Items.ToList());


        #endregion

        /// <summary>
        /// Runs after the serializer fills this object. A null version means the stored data had no
        /// version value. Setting it to 1 means the data carries a version once it is saved again,
        /// so the migration does not repeat. Any exception is logged and not rethrown, so loading
        /// still completes.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            try
            {
                if (this.version == null)
                {
                    this.version = 1;

                    // The null check covers stored data without TypeElementOrder, and the Exists
                    // check keeps the group from being added twice.
                    if (this.TypeElementOrder != null && !IsOverloadedOperatorsGroupAdded())
                    {
                        AddOverloadedOperatorsGroupAfterLastMethodGroup();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private bool IsOverloadedOperatorsGroupAdded()
        {
            // Ordinal comparison matches group names exactly and case-sensitively.
            const StringComparison StringComparison = StringComparison.Ordinal;
            return this.TypeElementOrder.Exists(x => string.Equals(x.Name, ItemGroupFactory.OverloadedOperatorsGroupName, StringComparison));
        }

        private void AddOverloadedOperatorsGroupAfterLastMethodGroup()
        {
            const StringComparison StringComparison = StringComparison.Ordinal;
            // If several groups are named Methods, the last one sets the insertion point.
            int lastMethodGroupIndex = this.TypeElementOrder.FindLastIndex(x => string.Equals(x.Name, ItemGroupFactory.MethodsGroupName, StringComparison));
            // Example: "Methods" at index 3 puts the new group at index 4. Without a "Methods"
            // group (-1) the new group is appended at the end.
            if (lastMethodGroupIndex >= 0)
            {
                this.TypeElementOrder.Insert(lastMethodGroupIndex + 1, ItemGroupFactory.CreateOverloadedOperatorsGroup());
            }
            else
            {
                this.TypeElementOrder.Add(ItemGroupFactory.CreateOverloadedOperatorsGroup());
            }
        }
    }
}
