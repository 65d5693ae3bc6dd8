/*
 * Pairs a function id with the offsets of its blocks, loaded from versioned binary data.
 */
namespace Telerik.JustTrace.Api.Data.Performance
{
    using System.Collections.Generic;
    using Telerik.JustTrace.Api.Utilities;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using System.Reflection;

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [CompatibleType]
    public class FunctionBlockOffsetsInfo
    {
        [DurableMember]
        public uint Id { get; private set; }

        [DurableCollectionMember]
        public List<uint> BlockOffsets { get; private set; }

        /// <summary>
        /// Reads through the compatible reader, which fills Id and BlockOffsets by the keys
        /// declared below.
        /// </summary>
        internal static FunctionBlockOffsetsInfo DeserializeHelper(VersionedBinaryReader reader)
        {
            return CompatibleReader<FunctionBlockOffsetsInfo>.Read(reader);
        }

        [FieldKeys]
        private enum FieldKeys
        {
            Id,
            BlockOffsets
        }
    }
}
