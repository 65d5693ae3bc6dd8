/*
 * Defines the object forms of performance and memory call tree nodes and the packed, fixed-layout
 * record forms they are copied to and from. A node object keeps its tree links (parent, first
 * child, next sibling, next function) as plain uint fields. The nested _PerformanceCallTreeNode
 * and _MemoryCallTreeNode structs squeeze those four links and the function ID into four uints,
 * and keep the other values as separate durable fields. Static CopyData fills a record through a
 * pointer from a node, and instance CopyData rebuilds a node from a record, taking the node ID
 * from the caller because the record holds none. HeaderInfo is a read-only view of a checkpoint
 * header: it is read through CompatibleReader and copies its values from a _HeaderInfo record.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Data.Performance;

namespace Telerik.JustTrace.Api.Data
{
    /// <summary>
    /// Base for both node kinds. Tree links are held as uint node IDs rather than object
    /// references, and each packed record keeps every link in 27 bits.
    /// </summary>
    [Serializable]
    public abstract class CallTreeNode
    {
        /// <summary>
        /// Largest ID that fits the 27-bit link fields of the packed records: 0x8000000 - 1 =
        /// 0x7FFFFFF = 134217727. It also serves as the mask for the low 27 bits of data[0] in the
        /// ParentId accessors.
        /// </summary>
        public const uint MAX_NODE_ID = 0x8000000 - 1;
        
        /// <summary>
        /// Not stored in the packed records. Instance CopyData takes it as a parameter, so the
        /// caller decides a node's ID when the node is rebuilt.
        /// </summary>
        public uint NodeId;
        public uint ParentId;

        /// <summary>
        /// These internal links are written to the packed form at 27 bits each, so IDs above
        /// MAX_NODE_ID lose their high bits there.
        /// </summary>
        internal uint FirstChildId;
        internal uint NextSiblingId;

        internal uint NextFunctionId;
        /// <summary>
        /// Packed into only 20 bits (the top of data[3]), so function IDs of 1048576 or more do not
        /// survive a round trip through the packed records.
        /// </summary>
        public uint FunctionId;
        /// <summary>
        /// Stored unpacked, as its own 32-bit durable field in both record forms.
        /// </summary>
        public uint PathHash;

        protected CallTreeNode(uint functionId)
        {
            this.FunctionId = functionId;
        }

        /// <summary>
        /// Converts the specified number of ticks into an equivalent TimeSpan
        /// </summary>
        /// <param name="timeSpan">The ticks.</param>
        public static TimeSpan ToTimeSpan(long timeSpan)
        {
            return TimeSpan.FromTicks(timeSpan);
        }

        /// <summary>
        /// Converts the specified number of ticks into an equivalent number of milliseconds
        /// </summary>
        /// <param name="timeSpan">The ticks from a timestamp method call.</param>
        public static double ToMilliseconds(long timeSpan)
        {
            // A TimeSpan tick is 100 ns, so 10000 ticks make one millisecond; for example, 25000
            // ticks gives 2.5. Dividing by a double keeps the fraction that integer division would
            // drop.
            return timeSpan / 10000.0;
        }
        

        /// <summary>
        /// Node of a performance call tree, nested in CallTreeNode and deriving from it. HitCount
        /// and Total feed TotalAverage and are kept in the packed record.
        /// </summary>
        public class PerformanceCallTreeNode : CallTreeNode
        {
            public uint HitCount;
            /// <summary>
            /// Time in ticks. The packed record keeps only Total &gt;&gt; 10 in a uint, so a round
            /// trip rounds it down to a multiple of 1024 ticks; for example, 5000 is stored as 4
            /// and comes back as 4096.
            /// </summary>
            public long Total;
            /// <summary>
            /// Not part of the packed record; neither CopyData reads or writes it.
            /// </summary>
            public long AnalysisOwnTime;

            /// <summary>
            /// Also outside the packed record, so it is left untouched when a node is rebuilt from
            /// _PerformanceCallTreeNode.
            /// </summary>
            public IPerformanceCallTreeNodeHandle RecursiveParent;

            public PerformanceCallTreeNode(uint functionId)
                : base(functionId)
            {
            }

            public long TotalAverage
            {
                get
                {
                    // A HitCount of zero is treated as one so the division cannot fail, and the
                    // result is then Total itself. With Total 1000 and HitCount 4, integer
                    // division gives 250.
                    long hc = (HitCount > 0) ? HitCount : 1;
                    return (Total / hc);
                }
            }


            /// <summary>
            /// Packed record form of a performance node. Pack = 1 removes padding, so data is
            /// followed directly by PathHash, HitCount and Total. The four tree links and
            /// FunctionId share data.
            /// </summary>
            [CompatibleType()]
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            [System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
            public struct _PerformanceCallTreeNode
            {
                /// <summary>
                /// Keys naming the fields of a stored record. FixedV1 tags the packed data buffer,
                /// and OldFormatFixed is the key GetCoercionRules looks for to recognise older
                /// records.
                /// </summary>
                [FileSnapshot.FieldKeys]
                private enum FieldKeys
                {
                    OldFormatFixed = 0,

                    PathHash = 4,

                    HitCount = 5,

                    Total = 6,
                    
                    FixedV1 = 7,
                }

                /// <summary>
                /// The 128 bits hold five fields. ParentId uses bits 0-26 of data[0]. NextSiblingId
                /// uses bits 27-31 of data[0] and bits 0-21 of data[1]. FirstChildId uses bits
                /// 22-31 of data[1] and bits 0-16 of data[2]. NextFunctionId uses bits 17-31 of
                /// data[2] and bits 0-11 of data[3]. FunctionId uses bits 12-31 of data[3]. Four
                /// 27-bit links and one 20-bit ID fill the 128 bits exactly.
                /// </summary>
                [EditorBrowsable(EditorBrowsableState.Never)]
                [DurableMember(FieldKeys.FixedV1, Order=0)]
                public unsafe fixed uint data[4];

                [DurableMember]
                public uint PathHash;

                [DurableMember]
                public uint HitCount;
                
                /// <summary>
                /// Holds the node's Total &gt;&gt; 10, not raw ticks; CopyData does the scaling in
                /// both directions.
                /// </summary>
                [DurableMember]
                public uint Total;


                /// <summary>
                /// Registers how older records map onto this struct. When the stored record has the
                /// OldFormatFixed field, this override sets the data buffer from the record's
                /// values at indexes 0 to 3, each read as uint.
                /// </summary>
                [CoercionRuleProvider]
                static unsafe void GetCoercionRules(CoercionContext<_PerformanceCallTreeNode> coercion)
                {
                    if (coercion.HasField(FieldKeys.OldFormatFixed))
                    {
                        coercion.Override("data", (ctx) =>
                        {
                            // The buffer has to be pinned with fixed before it can be written
                            // through a pointer.
                            fixed (uint* self = ctx.Object.data)
                            {
                                for (int i = 0; i < 4; i++)
                                    self[i] = ctx.Values.GetValue<uint>(i);
                            }
                        });
                    }
                }

                /// <summary>
                /// A 16-byte value type, the same size as data. Only its first uint is declared;
                /// the Size attribute pads the rest.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                [UnsafeValueType]
                public unsafe struct Fixed
                {
                    public uint FixedElementField;
                }

                /// <summary>
                /// Low 27 bits of data[0]. The setter masks value to 27 bits and keeps the top five
                /// bits (mask 0xF8000000), which belong to NextSiblingId.
                /// </summary>
                public unsafe uint ParentId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            return fixedPart[0] & CallTreeNode.MAX_NODE_ID;
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            fixedPart[0] = (value & CallTreeNode.MAX_NODE_ID) | (4160749568u & fixedPart[0]);
                        }
                    }
                }

                /// <summary>
                /// Split across two words: the low 5 bits of the ID sit in bits 27-31 of data[0],
                /// and the next 22 bits sit in bits 0-21 of data[1].
                /// </summary>
                public unsafe uint NextSiblingId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            // For example, if the top of data[0] holds 4 and the low bits of
                            // data[1] hold 3, the result is 4 | (3 << 5) = 100.
                            return ((fixedPart[0] & 4160749568u) >> 27) | ((fixedPart[1] & 4194303u) << 5);
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            // Shifting left by 27 keeps only the low 5 bits of value, and the
                            // ParentId bits of data[0] are kept as they were.
                            fixedPart[0] = ((value << 27) & 4160749568u) | (CallTreeNode.MAX_NODE_ID & fixedPart[0]);
                            // Bits 5-26 of value go into data[1], whose top 10 bits belong to
                            // FirstChildId and are kept. Any bits of value above bit 26 are
                            // dropped.
                            fixedPart[1] = ((value >> 5) & 4194303u) | (4290772992u & fixedPart[1]);
                        }
                    }
                }

                /// <summary>
                /// The low 10 bits sit in bits 22-31 of data[1], and the upper 17 bits sit in bits
                /// 0-16 of data[2].
                /// </summary>
                public unsafe uint FirstChildId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            // For example, for ID 2000, 2000 & 1023 = 976 sits in the top of
                            // data[1] and 2000 >> 10 = 1 sits in the low bits of data[2]; the
                            // getter rebuilds 976 | (1 << 10) = 2000.
                            return ((fixedPart[1] & 4290772992u) >> 22) | ((fixedPart[2] & 131071u) << 10);
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            // Each write keeps the neighbouring fields' bits: the low 22 bits of
                            // data[1] (NextSiblingId) and the top 15 bits of data[2]
                            // (NextFunctionId).
                            fixedPart[1] = ((value << 22) & 4290772992u) | (4194303u & fixedPart[1]);
                            fixedPart[2] = ((value >> 10) & 131071u) | (4294836224u & fixedPart[2]);
                        }
                    }
                }

                /// <summary>
                /// The low 15 bits sit in bits 17-31 of data[2], and the upper 12 bits sit in bits
                /// 0-11 of data[3]. Both setter writes keep the FirstChildId and FunctionId bits
                /// around them.
                /// </summary>
                public unsafe uint NextFunctionId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            return ((fixedPart[2] & 4294836224u) >> 17) | ((fixedPart[3] & 4095u) << 15);
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            fixedPart[2] = ((value << 17) & 4294836224u) | (131071u & fixedPart[2]);
                            fixedPart[3] = ((value >> 15) & 4095u) | (4294963200u & fixedPart[3]);
                        }
                    }
                }

                /// <summary>
                /// Top 20 bits of data[3]. The setter shifts value left by 12, so anything above
                /// bit 19 of value is lost, and the low 12 bits of the word (NextFunctionId) are
                /// kept.
                /// </summary>
                public unsafe uint FunctionId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            return (fixedPart[3] & 4294963200u) >> 12;
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            fixedPart[3] = ((value << 12) & 4294963200u) | (4095u & fixedPart[3]);
                        }
                    }
                }

                /// <summary>
                /// Fills an existing record in place through a pointer. Each link goes through the
                /// property setters above, which cut it to its bit width. NodeId is not written
                /// because the record has no place for it.
                /// </summary>
                internal static unsafe void CopyData(_PerformanceCallTreeNode* destination, PerformanceCallTreeNode source)
                {
                    destination->ParentId = source.ParentId;
                    destination->FirstChildId = source.FirstChildId;
                    destination->NextSiblingId = source.NextSiblingId;
                    destination->NextFunctionId = source.NextFunctionId;
                    destination->FunctionId = source.FunctionId;
                    destination->HitCount = source.HitCount;
                    destination->PathHash = source.PathHash;
                    // Stores Total in units of 1024 ticks. The cast to uint also drops anything
                    // above bit 41 of Total, so totals of 2^42 ticks (roughly five days) or more
                    // wrap.
                    destination->Total = (uint)(source.Total >> 10);
                }

                /// <summary>
                /// Rebuilds a node object from this record, using nodeId for the ID the record does
                /// not hold. AnalysisOwnTime and RecursiveParent on destination are left as they
                /// were.
                /// </summary>
                internal void CopyData(PerformanceCallTreeNode destination, uint nodeId)
                {
                    destination.NodeId = nodeId;
                    destination.ParentId = ParentId;
                    destination.FirstChildId = FirstChildId;
                    destination.NextSiblingId = NextSiblingId;
                    destination.NextFunctionId = NextFunctionId;
                    destination.FunctionId = FunctionId;
                    destination.HitCount = HitCount;
                    destination.PathHash = PathHash;
                    // Widens to long before shifting back, so the restored Total is a multiple of
                    // 1024 ticks and cannot overflow.
                    destination.Total = (long)Total << 10;
                }
            }
        }

        /// <summary>
        /// Node of a memory call tree. Its packed record keeps the three allocation values at full
        /// width; MergedObjectLists is not copied by either CopyData.
        /// </summary>
        public class MemoryCallTreeNode : CallTreeNode
        {
            public long LastAllocatedObjectOffset;
            public long[] MergedObjectLists;
            public long TotalSubtreeAllocatedSize;
            public uint TotalSubtreeAllocatedInstances;

            /// <summary>
            /// Internal, so these nodes can only be created inside this assembly.
            /// </summary>
            internal MemoryCallTreeNode(uint functionId)
                : base(functionId)
            {
            }

            /// <summary>
            /// Memory counterpart of _PerformanceCallTreeNode. It uses the same packed data layout
            /// and link accessors, followed by PathHash and the three allocation fields.
            /// </summary>
            [CompatibleType()]
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            [System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
            public struct _MemoryCallTreeNode
            {
                [FileSnapshot.FieldKeys]
                private enum FieldKeys
                {
                    OldFormatFixed = 0,

                    PathHash = 4,

                    LastAllocatedObjectOffset = 5,

                    TotalSubtreeAllocatedSize = 6,

                    TotalSubtreeAllocatedInstances = 7,
                    
                    FixedV1 = 8,
                }

                [EditorBrowsable(EditorBrowsableState.Never)]
                [DurableMember(FieldKeys.FixedV1, Order = 0)]
                public unsafe fixed uint data[4];

                [DurableMember]
                public uint PathHash;

                [DurableMember]
                public long LastAllocatedObjectOffset;

                [DurableMember]
                public long TotalSubtreeAllocatedSize;

                [DurableMember]
                public uint TotalSubtreeAllocatedInstances;


                /// <summary>
                /// Same rule as the performance record: an older record carrying OldFormatFixed has
                /// data filled from its values at indexes 0 to 3.
                /// </summary>
                [CoercionRuleProvider]
                static unsafe void GetCoercionRules(CoercionContext<_MemoryCallTreeNode> coercion)
                {
                    if (coercion.HasField(FieldKeys.OldFormatFixed))
                    {
                        coercion.Override("data", (ctx) =>
                        {
                            fixed (uint* self = ctx.Object.data)
                            {
                                for (int i = 0; i < 4; i++)
                                    self[i] = ctx.Values.GetValue<uint>(i);
                            }
                        });
                    }
                }

                [StructLayout(LayoutKind.Sequential, Size = 16)]
                [UnsafeValueType]
                public unsafe struct Fixed
                {
                    public uint FixedElementField;
                }


                /// <summary>
                /// These accessors repeat the bit layout and masks of _PerformanceCallTreeNode
                /// exactly, so the two record kinds pack links identically.
                /// </summary>
                public unsafe uint ParentId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            return fixedPart[0] & CallTreeNode.MAX_NODE_ID;
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            fixedPart[0] = (value & CallTreeNode.MAX_NODE_ID) | (4160749568u & fixedPart[0]);
                        }
                    }
                }

                public unsafe uint NextSiblingId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            return ((fixedPart[0] & 4160749568u) >> 27) | ((fixedPart[1] & 4194303u) << 5);
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            fixedPart[0] = ((value << 27) & 4160749568u) | (CallTreeNode.MAX_NODE_ID & fixedPart[0]);
                            fixedPart[1] = ((value >> 5) & 4194303u) | (4290772992u & fixedPart[1]);
                        }
                    }
                }

                public unsafe uint FirstChildId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            return ((fixedPart[1] & 4290772992u) >> 22) | ((fixedPart[2] & 131071u) << 10);
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            fixedPart[1] = ((value << 22) & 4290772992u) | (4194303u & fixedPart[1]);
                            fixedPart[2] = ((value >> 10) & 131071u) | (4294836224u & fixedPart[2]);
                        }
                    }
                }

                public unsafe uint NextFunctionId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            return ((fixedPart[2] & 4294836224u) >> 17) | ((fixedPart[3] & 4095u) << 15);
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            fixedPart[2] = ((value << 17) & 4294836224u) | (131071u & fixedPart[2]);
                            fixedPart[3] = ((value >> 15) & 4095u) | (4294963200u & fixedPart[3]);
                        }
                    }
                }

                public unsafe uint FunctionId
                {
                    get
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            return (fixedPart[3] & 4294963200u) >> 12;
                        }
                    }
                    set
                    {
                        fixed (uint* fixedPart = this.data)
                        {
                            fixedPart[3] = ((value << 12) & 4294963200u) | (4095u & fixedPart[3]);
                        }
                    }
                }

                /// <summary>
                /// Unlike the performance version, every non-link value is copied at full width, so
                /// only the 27-bit links and the 20-bit FunctionId can lose bits.
                /// </summary>
                internal static unsafe void CopyData(_MemoryCallTreeNode* destination, MemoryCallTreeNode source)
                {
                    destination->ParentId = source.ParentId;
                    destination->FirstChildId = source.FirstChildId;
                    destination->NextSiblingId = source.NextSiblingId;
                    destination->NextFunctionId = source.NextFunctionId;
                    destination->FunctionId = source.FunctionId;
                    destination->PathHash = source.PathHash;
                    destination->LastAllocatedObjectOffset = source.LastAllocatedObjectOffset;
                    destination->TotalSubtreeAllocatedSize = source.TotalSubtreeAllocatedSize;
                    destination->TotalSubtreeAllocatedInstances = source.TotalSubtreeAllocatedInstances;
                }

                /// <summary>
                /// Rebuilds a memory node from this record; MergedObjectLists on destination is
                /// left untouched.
                /// </summary>
                internal void CopyData(MemoryCallTreeNode destination, uint nodeId)
                {
                    destination.NodeId = nodeId;
                    destination.ParentId = ParentId;
                    destination.FirstChildId = FirstChildId;
                    destination.NextSiblingId = NextSiblingId;
                    destination.NextFunctionId = NextFunctionId;
                    destination.FunctionId = FunctionId;
                    destination.PathHash = PathHash;
                    destination.LastAllocatedObjectOffset = LastAllocatedObjectOffset;
                    destination.TotalSubtreeAllocatedSize = TotalSubtreeAllocatedSize;
                    destination.TotalSubtreeAllocatedInstances = TotalSubtreeAllocatedInstances;
                }
            }
        }
    }
    



    /// <summary>
    /// Read-only view of one checkpoint header. The attribute ties it to _HeaderInfo, the record
    /// whose fields the constructor copies one by one.
    /// </summary>
    [CompatibleTypeMemento(typeof(HeaderInfo._HeaderInfo))]
    public class HeaderInfo : ICheckpointHeader
    {
        readonly long offset;
        readonly long length;
        readonly long methodIndexOffset;
        readonly long methodIndexLength;
        readonly long timeSuspended;
        readonly long timestamp;
        readonly long timeElapsed;

        readonly int snapshotId;

        readonly long timeCheckpointStarted;

        readonly long sourceLevelOffset;
        readonly long sourceLevelLength;

        readonly long sourceLevelOffsetsOffset;
        readonly long sourceLevelClustersOffset;
        readonly long sourceLevelOffsetsLength;


        /// <summary>
        /// Copies every field of the record. Timestamps stay as raw file-time values until they are
        /// read through the DateTime properties.
        /// </summary>
        public HeaderInfo(_HeaderInfo info)
        {
            this.offset = info.Offset;
            this.length = info.Length;
            this.methodIndexOffset = info.MethodIndexOffset;
            this.methodIndexLength = info.MethodIndexLength;
            this.timestamp = info.Timestamp;
            this.timeElapsed = info.TimeElapsed;
            this.timeSuspended = info.TimeSuspended;
            this.snapshotId = info.SnapshotId;

            this.timeCheckpointStarted = info.TimeCheckpointStarted;

            this.sourceLevelOffset = info.SourceLevelOffset;
            this.sourceLevelLength = info.SourceLevelLength;

            this.sourceLevelOffsetsOffset = info.SourceLevelOffsetsOffset;
            this.sourceLevelClustersOffset = info.SourceLevelClustersOffset;
            this.sourceLevelOffsetsLength = info.SourceLevelOffsetsLength;
        }


        public long Offset
        {
            get { return this.offset; }
        }

        public long Length
        {
            get { return this.length; }
        }

        public long MethodIndexOffset
        {
            get { return this.methodIndexOffset; }
        }

        public long MethodIndexLength
        {
            get { return this.methodIndexLength; }
        }

        public DateTime Timestamp
        {
            // The stored value is read as a UTC Windows file time, and FromFileTimeUtc throws
            // ArgumentOutOfRangeException if it is negative.
            get { return DateTime.FromFileTimeUtc(this.timestamp); }
        }

        public long TimeElapsed
        {
            get { return this.timeElapsed; }
        }

        public long TimeSuspended
        {
            get { return this.timeSuspended; }
        }

        public int SnapshotId
        {
            get { return this.snapshotId; }
        }

        /// <summary>
        /// Uses the same file-time conversion as Timestamp.
        /// </summary>
        public DateTime TimeCheckpointStarted
        {
            get { return DateTime.FromFileTimeUtc(this.timeCheckpointStarted); }
        }

        public long SourceLevelOffset
        {
            get { return this.sourceLevelOffset; }
        }

        public long SourceLevelLength
        {
            get { return this.sourceLevelLength; }
        }

        public long SourceLevelOffsetsOffset
        {
            get { return this.sourceLevelOffsetsOffset; }
        }

        public long SourceLevelClustersOffset
        {
            get { return this.sourceLevelClustersOffset; }
        }

        public long SourceLevelOffsetsLength
        {
            get { return this.sourceLevelOffsetsLength; }
        }

        /// <summary>
        /// Reads the header at a zero-based position. The seek treats headers as stored back to
        /// back from the start of the stream, each reader.GetSize&lt;HeaderInfo&gt;() bytes long;
        /// for example, index 2 with size S seeks to 2 * S.
        /// </summary>
        public static HeaderInfo ReadHeaderInfo(VersionedBinaryReader reader, long index)
        {
            reader.BaseStream.Seek(index * reader.GetSize<HeaderInfo>(), SeekOrigin.Begin);

            return ReadHeaderInfo(reader);
        }

        /// <summary>
        /// Reads from the current stream position, which is why the overload above seeks first.
        /// </summary>
        public static HeaderInfo ReadHeaderInfo(VersionedBinaryReader reader)
        {
            return CompatibleReader<HeaderInfo>.Read(reader);
        }

        /// <summary>
        /// Stored form of a header. Pack = 1 leaves no gap after the int SnapshotId, so the record
        /// is 13 longs and one int, 108 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        [System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
        [MementoOf(typeof(HeaderInfo))]
        public struct _HeaderInfo
        {
            [DurableMember]
            public long Offset;
            [DurableMember]
            public long Length;

            [DurableMember]
            public long MethodIndexOffset;
            [DurableMember]
            public long MethodIndexLength;

            [DurableMember]
            public long Timestamp;
            [DurableMember]
            public long TimeElapsed;
            [DurableMember]
            public long TimeSuspended;

            [DurableMember]
            public int SnapshotId;

            [DurableMember]
            public long TimeCheckpointStarted;

            [DurableMember]
            public long SourceLevelOffset;
            [DurableMember]
            public long SourceLevelLength;

            [DurableMember]
            public long SourceLevelOffsetsOffset;
            [DurableMember]
            public long SourceLevelClustersOffset;
            [DurableMember]
            public long SourceLevelOffsetsLength;

            /// <summary>
            /// One key per field, numbered 0 to 13 in declaration order.
            /// </summary>
            [FileSnapshot.FieldKeys]
            private enum FieldKeys
            {
                Offset = 0,
                Length = 1,
                MethodIndexOffset = 2,
                MethodIndexLength = 3,
                Timestamp = 4,
                TimeElapsed = 5,
                TimeSuspended = 6,
                SnapshotId = 7,
                TimeCheckpointStarted = 8,
                SourceLevelOffset = 9,
                SourceLevelLength = 10,
                SourceLevelOffsetsOffset = 11,
                SourceLevelClustersOffset = 12,
                SourceLevelOffsetsLength = 13,
            }
        }

    }
}
