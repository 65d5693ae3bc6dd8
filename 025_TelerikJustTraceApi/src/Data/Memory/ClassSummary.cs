/*
 * Holds the per-class instance totals of a snapshot, the class-level reference edges, and the
 * allocation record. A ClassSummary grows only through AddClassInstance, which adds one instance,
 * its size, its retained size and one to its generation's slot. The serialize and deserialize
 * helpers round-trip these values in the same order. TypeGraph keeps its child and parent maps
 * apart, so recording a child edge adds no parent edge; each map holds sets, so a repeated edge is
 * stored once.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System.Collections.Generic;
    using System.IO;
    using Telerik.JustTrace.Api.Utilities;

    /// <summary>
    /// Instance totals of one class in a snapshot, overall and per GC generation.
    /// </summary>
    public class ClassSummary
    {
        /// <summary>
        /// There is one slot for each GC generation 0 to 3; a generation outside that range throws
        /// IndexOutOfRangeException here and in GetGenerationCount.
        /// </summary>
        private readonly uint[] generationCounts = new uint[4];

        public uint InstancesCount { get; private set; }

        public ulong TotalSize { get; private set; }

        public ulong RetainedSize { get; private set; }

        public uint GetGenerationCount(int generation)
        {
            return this.generationCounts[generation];
        }

        internal void AddClassInstance(ulong instanceSize, ulong uniqueRetainedSize, byte generation)
        {
            this.InstancesCount++;
            this.TotalSize += instanceSize;
            // The retained sizes of all instances are summed, as are their shallow sizes in
            // TotalSize.
            this.RetainedSize += uniqueRetainedSize;
            this.generationCounts[generation]++;
        }

        internal void SerializeHelper(BufferedWriter writer)
        {
            writer.Write(this.InstancesCount);
            writer.Write(this.TotalSize);
            writer.Write(this.RetainedSize);
            // The four generation counts follow the three totals in index order 0 to 3, which is
            // the order DeserializeHelper reads them back.
            foreach (var count in this.generationCounts)
            {
                writer.Write(count);
            }
        }

        internal static ClassSummary DeserializeHelper(BinaryReader reader)
        {
            // The object initializer runs its assignments left to right, so the three totals are
            // read in written order, and the private setters are reachable because this code is
            // inside the class.
            var summary = new ClassSummary { InstancesCount = reader.ReadUInt32(), TotalSize = reader.ReadUInt64(), RetainedSize = reader.ReadUInt64() };
            for (int i = 0; i < summary.generationCounts.Length; i++)
            {
                summary.generationCounts[i] = reader.ReadUInt32();
            }
            return summary;
        }
    }

    /// <summary>
    /// Class-level references: which classes the instances of a class refer to and are
    /// referred from.
    /// </summary>
    public class TypeGraph
    {
        private readonly Dictionary<uint, HashSet<uint>> children = new Dictionary<uint, HashSet<uint>>();
        private readonly Dictionary<uint, HashSet<uint>> parents = new Dictionary<uint, HashSet<uint>>();

        public void AddTypeChild(uint classId, uint childClassId)
        {
            Add(this.children, classId, childClassId);
        }

        public void AddTypeParent(uint classId, uint parentClassId)
        {
            Add(this.parents, classId, parentClassId);
        }

        /// <summary>
        /// When the class has no recorded edges this returns false and leaves result null, so
        /// callers must test the return value first.
        /// </summary>
        public bool GetTypeChildren(uint classId, out HashSet<uint> result)
        {
            return this.children.TryGetValue(classId, out result);
        }

        public bool GetTypeParents(uint classId, out HashSet<uint> result)
        {
            return this.parents.TryGetValue(classId, out result);
        }

        private static void Add(Dictionary<uint, HashSet<uint>> map, uint key, uint value)
        {
            HashSet<uint> set;
            if (!map.TryGetValue(key, out set))
            {
                set = new HashSet<uint>();
                map.Add(key, set);
            }
            // HashSet.Add ignores a value already present, so each class pair appears at most once
            // in each direction.
            set.Add(value);
        }
    }

    /// <summary>
    /// One allocation record of the allocated-objects file.
    /// </summary>
    public struct AllocatedObjectInfo
    {
        public uint ClassId;
        public ulong Size;
        public long NextAllocatedObjectOffset;
    }
}
