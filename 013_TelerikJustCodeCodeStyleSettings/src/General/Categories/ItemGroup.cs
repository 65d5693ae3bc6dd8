/*
 * Declares the data-contract types for member-ordering groups. Each ItemGroup carries a name and
 * three split flags, and ItemGroupList serializes as a plain list of those groups.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telerik.JustCode.CodeStyleSettings.General.Categories
{
    /// <summary>A group of members ordered together, and how it may be split further.</summary>
    [DataContract(Namespace = "")]
    public class ItemGroup
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool CanSplitByAccess { get; set; }

        [DataMember]
        public bool CanSplitByConstancy { get; set; }

        [DataMember]
        public bool CanSplitByStatic { get; set; }
    }
}

namespace Telerik.JustCode.CodeStyleSettings.General
{
    using Telerik.JustCode.CodeStyleSettings.General.Categories;

    /// <summary>
    /// ItemName makes each entry serialize as an &lt;ItemGroup&gt; element, and the empty namespace
    /// leaves the element names without a namespace.
    /// </summary>
    [CollectionDataContract(Namespace = "", ItemName = "ItemGroup")]
    public class ItemGroupList : List<ItemGroup>
    {
        public ItemGroupList()
        {
        }

        public ItemGroupList(IEnumerable<ItemGroup> items)
            : base(items)
        {
        }
    }
}
