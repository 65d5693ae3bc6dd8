/*
 * Holds the object-graph node and edge counts together with one ClassDescriptor per class, indexed
 * by a dense class id remapped from the raw class key. AddClassDescriptor assigns these ids in
 * first-seen order and fills the slot for each class. Once all descriptors are added,
 * OnAllClassDescriptorsLoaded computes each class's object and child start indices as running
 * totals. A TypeStats built from a previous one copies that one's mapping, so earlier classes keep
 * their ids and new classes are numbered after them.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System;
    using System.Collections.Generic;
    using Telerik.JustTrace.Api.Utilities;
    using Telerik.JustTrace.Api.Data.FileSnapshot;

    public sealed class TypeStats<T>
    {
        private readonly uint graphNodeCount;
        private readonly uint graphEdgeCount;
        private ClassDescriptor[] classDescriptors;
        // This is required for matching the updated ClassObjectsData to the ClassDescriptors                
        private readonly Dictionary<T, uint> raw2NewClassId;
        private uint nextClassId;

        /// <summary>
        /// Sizes the descriptor array to the given mapping and continues numbering after its
        /// existing ids, so a table holding 5 keys makes the next new class id 5.
        /// </summary>
        public TypeStats(uint graphNodeCount, uint graphEdgeCount, Dictionary<T, uint> raw2NewClassId = null)
        {
            this.graphNodeCount = graphNodeCount;
            this.graphEdgeCount = graphEdgeCount;
            this.raw2NewClassId = raw2NewClassId;
            this.classDescriptors = new ClassDescriptor[raw2NewClassId.Count];
            nextClassId = (uint)raw2NewClassId.Count;
        }

        /// <summary>
        /// With a previous TypeStats, its mapping is copied into a new dictionary rather than
        /// shared, and the array gets room for the old classes plus classDescriptorCount more.
        /// Without one, numbering starts at zero.
        /// </summary>
        public TypeStats(uint graphNodeCount, uint graphEdgeCount, int classDescriptorCount, TypeStats<T> prevTypeStats)
        {
            this.graphNodeCount = graphNodeCount;
            this.graphEdgeCount = graphEdgeCount;

            if (prevTypeStats == null)
            {
                this.raw2NewClassId = new Dictionary<T, uint>(classDescriptorCount);
                this.classDescriptors = new ClassDescriptor[classDescriptorCount];
            }
            else
            {
                this.raw2NewClassId = new Dictionary<T, uint>(prevTypeStats.raw2NewClassId);
                nextClassId = (uint)raw2NewClassId.Count;
                this.classDescriptors = new ClassDescriptor[classDescriptorCount + prevTypeStats.raw2NewClassId.Count];
            }
        }

        /// <summary>
        /// Rebuilds from stored data: the array sized by the chained constructor is replaced with
        /// the stored descriptors, and the id mapping starts empty.
        /// </summary>
        internal TypeStats(_TypeStats memento)
            : this(memento.GraphNodeCount, memento.GraphEdgeCount, memento.ClassDescriptors.Length, null)
        {
            this.classDescriptors = memento.ClassDescriptors;
        }

        /// <summary>
        /// Writes node count, edge count and descriptor count, then each descriptor in class id
        /// order.
        /// </summary>
        public void SerializeHelper(BufferedWriter bw)
        {
            bw.Write(this.graphNodeCount);
            bw.Write(this.graphEdgeCount);
            bw.Write(this.classDescriptors.Length);
            foreach (var rClass in this.classDescriptors)
            {
                rClass.SerializeHelper(bw);
            }
        }

        public static TypeStats<T> DeserializeHelper(VersionedBinaryReader reader)
        {
            var memento = CompatibleReader<_TypeStats>.Read(reader);
            return new TypeStats<T>(memento);
        }

        public void AddClassDescriptor(T rawClassId, ulong size, uint objectsCount, uint childrenCount, byte flags)
        {
            uint classId = 0;
            if (!this.raw2NewClassId.TryGetValue(rawClassId, out classId))
            {
                classId = this.nextClassId++;
                this.raw2NewClassId.Add(rawClassId, classId);
            }
            // The class id doubles as the array index, so it must stay below the array length set
            // by the constructor.
            this.classDescriptors[classId] = new ClassDescriptor(size, objectsCount, childrenCount, flags);
        }

        /// <summary>
        /// Running totals: with object counts 3, 0 and 2, the object start indices become 0, 3 and
        /// 3.
        /// </summary>
        public void OnAllClassDescriptorsLoaded()
        {
            uint objStart = 0;
            uint childStart = 0;
            for (int i = 0; i < this.classDescriptors.Length; i++)
            {
                uint numObjects = this.classDescriptors[i].ObjectsCount;
                uint numChildren = this.classDescriptors[i].ChildrenCount;

                this.classDescriptors[i].ObjectsStartIndex = objStart;
                this.classDescriptors[i].ChildrenStartIndex = childStart;
                childStart += numChildren;
                objStart += numObjects;
            }
        }

        public ulong GraphNodeCount
        {
            get
            {
                return this.graphNodeCount;
            }
        }

        public ulong GraphEdgeCount
        {
            get
            {
                return this.graphEdgeCount;
            }
        }

        public ClassDescriptor[] ClassDescriptors
        {
            get
            {
                return this.classDescriptors;
            }
        }

        public uint GetNewClassId(T rawClassId)
        {
            uint classId = 0;
            if (!this.raw2NewClassId.TryGetValue(rawClassId, out classId))
            {
                classId = this.nextClassId++;
                this.raw2NewClassId[rawClassId] = classId;
            }
            return this.raw2NewClassId[rawClassId];
        }

        /// <summary>
        /// Shifts every start index up one slot and zeroes the first, so each class takes the value
        /// the class before it held. For example, object starts 3, 3, 5 become 0, 3, 3.
        /// </summary>
        internal void FixClassObjectOffsetsAfterPopulation()
        {
            for (int i = this.classDescriptors.Length - 2; i >= 0; i--)
            {
                this.classDescriptors[i + 1].ObjectsStartIndex = this.classDescriptors[i].ObjectsStartIndex;
                this.classDescriptors[i + 1].ChildrenStartIndex = this.classDescriptors[i].ChildrenStartIndex;
            }
            if (this.classDescriptors.Length > 0)
            {
                this.classDescriptors[0].ObjectsStartIndex = 0;
                this.classDescriptors[0].ChildrenStartIndex = 0;
            }
        }
    }
}
