namespace Telerik.JustTrace.Api.Data.Memory
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using Telerik.JustTrace.Api.Utilities;

    /// <summary>
    /// Shape and place of an array instance, its element reference bits, and the static fields
    /// that live in it (static field storage is an object array), by element index.
    /// Serialize writes the durable members in FieldKeys order.
    /// </summary>
    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ArrayInstanceInfo
    {
        [FieldKeys]
        private enum FieldKeys
        {
            BaseIndices,
            DimSizes,
            BaseAddress,
            LayoutBits,
            StaticFields
        }

        public ArrayInstanceInfo(uint[] baseIndices, int[] dimSizes, long baseAddress, byte[] layoutBits)
        {
            this.BaseIndices = baseIndices;
            this.DimSizes = dimSizes;
            this.BaseAddress = baseAddress;
            this.LayoutBits = layoutBits;
        }

        [DurableMember]
        public uint[] BaseIndices { get; private set; }

        [DurableMember]
        public int[] DimSizes { get; private set; }

        [DurableMember]
        public long BaseAddress { get; private set; }

        [DurableMember]
        public byte[] LayoutBits { get; private set; }

        [DurableCollectionMember(NullIfEmpty = true)]
        private Dictionary<int, StaticFieldInfo> StaticFields { get; set; }

        public long ElementCount
        {
            get { return this.DimSizes.Aggregate(1L, (count, size) => count * size); }
        }

        public Dictionary<int, StaticFieldInfo> GetStaticFields(bool create)
        {
            if (this.StaticFields == null && create)
            {
                this.StaticFields = new Dictionary<int, StaticFieldInfo>();
            }
            return this.StaticFields;
        }

        /// <summary>
        /// Turns a flat element offset into one index per dimension (row-major, last dimension
        /// fastest), each shifted by the dimension's base index.
        /// </summary>
        public int[] ConvertOffsetToIndices(int offset)
        {
            var indices = new int[this.DimSizes.Length];
            for (int i = this.DimSizes.Length - 1; i >= 0; i--)
            {
                int size = this.DimSizes[i];
                indices[i] = (size > 0 ? offset % size : offset) + (int)this.BaseIndices[i];
                offset = size > 0 ? offset / size : 0;
            }
            return indices;
        }

        public void Serialize(BufferedWriter writer)
        {
            writer.Write(this.BaseIndices.Length);
            foreach (var index in this.BaseIndices)
                writer.Write(index);
            writer.Write(this.DimSizes.Length);
            foreach (var size in this.DimSizes)
                writer.Write(size);
            writer.Write(this.BaseAddress);
            writer.Write(this.LayoutBits.Length);
            writer.Write(this.LayoutBits, 0, this.LayoutBits.Length);
            int count = this.StaticFields == null ? 0 : this.StaticFields.Count;
            writer.Write(count);
            if (count > 0)
            {
                foreach (var pair in this.StaticFields)
                {
                    writer.Write(pair.Key);
                    pair.Value.Serialize(writer);
                }
            }
        }
    }

    /// <summary>
    /// Older snapshot formats stored these maps as arrays of tuples.
    /// </summary>
    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public struct _BigLayoutBitsTuple
    {
        [DurableMember(0)]
        public uint ObjectId;
        [DurableMember(1)]
        public byte[] Bits;
    }

    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public struct _ArrayInstanceInfoTuple
    {
        [DurableMember(0)]
        public uint ObjectId;
        [DurableMember(1)]
        public ArrayInstanceInfo Info;
    }

    /// <summary>
    /// Root record as RootReference writes it: the id at native width, kind and flag bytes.
    /// </summary>
    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public struct _RootReferenceUInt
    {
        [DurableMember(0)]
        public uint readUInt;
        [DurableMember(1)]
        public byte rootKind;
        [DurableMember(2)]
        public byte rootFlag;
    }

    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public struct _RootReferenceULong
    {
        [DurableMember(0)]
        public ulong readULong;
        [DurableMember(1)]
        public byte rootKind;
        [DurableMember(2)]
        public byte rootFlag;
    }
}
