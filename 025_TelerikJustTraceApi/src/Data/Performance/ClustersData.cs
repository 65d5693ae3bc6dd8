/*
 * Durable holder for a list of cluster values, with the list as its single keyed field for the
 * compatible reader.
 */
namespace Telerik.JustTrace.Api.Data.Performance
{
    using System.Collections.Generic;
    using System.Reflection;
    using Telerik.JustTrace.Api.Utilities;
    using Telerik.JustTrace.Api.Data.FileSnapshot;

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [CompatibleType]
    public class ClustersData
    {

        [DurableCollectionMember]
        public List<uint> Clusters { get; private set; }

        [FieldKeys]
        private enum FieldKeys
        {
            Clusters
        }
    }
}
