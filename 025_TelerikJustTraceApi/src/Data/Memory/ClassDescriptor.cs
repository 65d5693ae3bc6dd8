namespace Telerik.JustTrace.Api.Data.Memory
{
    using System.Reflection;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using Telerik.JustTrace.Api.Utilities;

    /// <summary>
    /// Per-class counts of the object graph and the start of the class's range in the object and
    /// edge arrays. The parent counters are only used while the graph is built.
    /// </summary>
    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public struct ClassDescriptor
    {
        [FieldKeys]
        private enum FieldKeys
        {
            Size,
            ObjectsCount,
            ChildrenCount,
            Flags,
            ObjectsStartIndex,
            ChildrenStartIndex
        }

        public ClassDescriptor(ulong size, uint objectsCount, uint childrenCount, byte flags)
        {
            this.Size = size;
            this.ObjectsCount = objectsCount;
            this.ChildrenCount = childrenCount;
            this.Flags = flags;
            this.ObjectsStartIndex = 0;
            this.ChildrenStartIndex = 0;
            this.ParentsCount = 0;
            this.ParentsCurrentIndex = 0;
        }

        [DurableMember]
        public ulong Size;
        [DurableMember]
        public uint ObjectsCount;
        [DurableMember]
        public uint ChildrenCount;
        [DurableMember]
        public byte Flags;
        [DurableMember]
        public uint ObjectsStartIndex;
        [DurableMember]
        public uint ChildrenStartIndex;

        public uint ParentsCount;
        public uint ParentsCurrentIndex;

        internal void SerializeHelper(BufferedWriter bw)
        {
            bw.Write(this.Size);
            bw.Write(this.ObjectsCount);
            bw.Write(this.ChildrenCount);
            bw.Write(this.Flags);
            bw.Write(this.ObjectsStartIndex);
            bw.Write(this.ChildrenStartIndex);
        }
    }

    /// <summary>
    /// Memento of TypeStats: the counts and the descriptors in the order TypeStats writes them.
    /// </summary>
    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public struct _TypeStats
    {
        [FieldKeys]
        private enum FieldKeys
        {
            GraphNodeCount,
            GraphEdgeCount,
            ClassDescriptors
        }

        [DurableMember]
        public uint GraphNodeCount;
        [DurableMember]
        public uint GraphEdgeCount;
        [DurableMember]
        public ClassDescriptor[] ClassDescriptors;
    }
}
