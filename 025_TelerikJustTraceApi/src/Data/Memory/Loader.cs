/*
 * Builds an in-memory model of a managed heap snapshot by reading typed messages from one shared
 * BinaryReader, where T is UInt32 for 32-bit targets and the native integer width for every other
 * case. Assembly, class and layout messages fill the assembly and class maps. Object, root, size
 * and string messages fill the object graph between a GC-started and a GC-finished message.
 * GC-finished then computes dominators, assigns each object to the generation range holding its
 * address, and builds the type graph. Static field messages are matched to System.Object[] array
 * slots through a sorted cache of array start addresses, which lives until the next GC-finished
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Util;
using Telerik.JustTrace.Api.Extensions;

namespace Telerik.JustTrace.Api.Data.Memory
{
    /// <summary>
    /// Loader for one architecture that adds the heap-specific messages to the base loader. Each
    /// Process method reads from the reader's current position, and `length` is the absolute stream
    /// position where the message ends, so bounds are checked as Position plus expected size
    /// against `length`.
    /// </summary>
    [Serializable]
    class DataLoader<T> : ArchitectureSpecificDataLoader<T>, ISerializable where T : struct, IComparable<T>, IEquatable<T>
    {
        /// <summary>
        /// Four lists indexed by GC generation 0 to 3, each holding the address ranges the runtime
        /// reported for that generation.
        /// </summary>
        readonly List<GenerationRange<T>>[] gcGenerationRanges;

        /// <summary>
        /// Root references buffered from the GC-started message to the GC-finished message; null
        /// outside that window.
        /// </summary>
        List<RootReference<T>> tempRootReferences;
        
        /// <summary>
        /// Sorted start addresses of System.Object[] arrays, built lazily by
        /// ProcessStaticFieldsMessage and reset to null when a GC finishes.
        /// </summary>
        long[] tempObjectArrayStarts = null;
        /// <summary>
        /// Maps each array start address in tempObjectArrayStarts to its layout data.
        /// </summary>
        Dictionary<long, ArrayLayoutData> tempObjectArrayData = null;
        
        /// <summary>
        /// Shared by all message handlers, so each handler must consume exactly its own message for
        /// the next one to start in the right place.
        /// </summary>
        readonly BinaryReader reader;

        /// <summary>
        /// Allocates one empty range list per generation; the generation index 0 to 3 is used
        /// directly as the array index.
        /// </summary>
        public DataLoader(BinaryReader reader, bool isCallStackCollected, string typeStatsFileName, long typeStatsDataStartPosition, DataLoader<T> prevDataLoader)
            : base(isCallStackCollected, typeStatsFileName, typeStatsDataStartPosition, prevDataLoader)
        {
            this.reader = reader;
            gcGenerationRanges = new List<GenerationRange<T>>[4];
            for (int i = 0; i < 4; i++)
            {
                gcGenerationRanges[i] = new List<GenerationRange<T>>();
            }
        }

        /// <summary>
        /// Leaves the readonly reader and generation lists unassigned, so an instance restored this
        /// way has no reader or ranges of its own.
        /// </summary>
        protected DataLoader(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #region Internal struct data

        /// <summary>
        /// Eight bytes read as one ulong: bits 0 to 47 hold the unique id, bits 48 to 62 the age
        /// and bit 63 the disposed flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        unsafe struct TrackedObjectData // must be 8 bytes so that it can be mapped on top of 'ulong'
        {
            fixed ulong data[1];

            /// <summary>
            /// Setting the id keeps the age and disposed bits and drops any bits of the value above
            /// bit 47.
            /// </summary>
            public ulong UniqueId
            {
                get
                {
                    fixed (ulong* pdata = data)
                    {
                        return *pdata & 0x0000FFFFFFFFFFFFUL;
                    }
                }
                set
                {
                    fixed (ulong* pdata = data)
                    {
                        *pdata = (value & 0x0000FFFFFFFFFFFFUL) | (~0x0000FFFFFFFFFFFFUL & *pdata);
                    }
                }
            }
            /// <summary>
            /// Age has 15 bits, so the setter silently drops the top bit of the ushort, for example
            /// 0x8001 is stored and read back as 0x0001.
            /// </summary>
            public ushort Age
            {
                get
                {
                    unchecked
                    {
                        fixed (ulong* pdata = data)
                        {
                            return (ushort)((*pdata & 0x7FFF000000000000UL) >> 48);
                        }
                    }
                }
                set
                {
                    unchecked
                    {
                        fixed (ulong* pdata = data)
                        {
                            *pdata = (((ulong)value) << 48 & 0x7FFF000000000000UL) | (~0x7FFF000000000000UL & *pdata);
                        }
                    }
                }
            }
            /// <summary>
            /// The single top bit; the setter converts the bool to 0 or 1 before shifting it into
            /// place.
            /// </summary>
            public bool Disposed
            {
                get
                {
                    unchecked
                    {
                        fixed (ulong* pdata = data)
                        {
                            return (*pdata & 0x8000000000000000UL) >> 63 != 0;
                        }
                    }
                }
                set
                {
                    unchecked
                    {
                        fixed (ulong* pdata = data)
                        {
                            ulong _value = (ulong)(value ? 1 : 0);
                            *pdata = ((_value << 63) & 0x8000000000000000UL) | (~0x8000000000000000UL & *pdata);
                        }
                    }
                }
            }

            /// <summary>
            /// Fills all 64 bits at once from the stream, so the property getters then decode the
            /// three packed fields.
            /// </summary>
            public unsafe void ReadBitStructData(BinaryReader reader)
            {
                fixed (ulong* pdata = data)
                {
                    *pdata = reader.ReadUInt64();
                }
            }
        }
        #endregion // Internal struct data

        /// <summary>
        /// Decides the width of every native pointer or id in the stream: 4 bytes when T is UInt32,
        /// otherwise 8.
        /// </summary>
        bool Is32BitApp()
        {
            return typeof(T) == typeof(UInt32);
        }

        /// <summary>
        /// Reads begin, end and length as native integers followed by a one-byte generation, for 13
        /// bytes on 32-bit and 25 on 64-bit.
        /// </summary>
        GenerationRange<T> ReadGenerationRangeData()
        {
            T begin = readNativeUInt(reader);
            T end = readNativeUInt(reader);
            T length = readNativeUInt(reader);
            byte generation = reader.ReadByte();
            return new GenerationRange<T>(begin, end, length, generation);
        }

        /// <summary>
        /// Reads one object record: address, type id, reference list, a layout section chosen by a
        /// kind byte, and a trailing 8-byte tracked-data word. Returns false when the counts would
        /// run past `length` or the layout kind is unknown, and the caller then abandons the
        /// message.
        /// </summary>
        bool ReadObjectReferences(long length)
        {
            T obj = readNativeUInt(reader);
            T type = readNativeUInt(reader);
            uint typeId = GetMappedClassId(type);

            int refCount = reader.ReadInt32();

            // Budgets only the reference addresses; the header was already checked by
            // ProcessObjectRefsMessage. For example, 3 references on 64-bit need 24 bytes.
            long curOffset = (long)refCount * (Is32BitApp() ? 4 : 8);
            if (refCount < 0 || reader.BaseStream.Position + curOffset > length)
            {
                return false;
            }

            List<T> refsList = new List<T>(refCount);
            for (int i = 0; i < refCount; ++i)
            {
                T refTo = readNativeUInt(reader);
                refsList.Add(refTo);
            }

            // The returned vertex index keys every later per-object store below.
            uint currObjIdx = objectGraph.AddObject(obj, typeId, refsList);

            TypeLayoutKind typeLayoutKind = (TypeLayoutKind)reader.ReadByte();
            switch (typeLayoutKind)
            {
                case TypeLayoutKind.Class:
                case TypeLayoutKind.ValueType:
                    {
                        uint layoutBitSize = reader.ReadUInt32();
                        // Rounds up to whole bytes, for example 10 bits need 2 bytes and 0 bits
                        // need none.
                        int layoutByteSize = (int)((layoutBitSize + 7) / 8);
                        byte[] layoutBytes = reader.ReadBytes(layoutByteSize);
                        if (layoutBitSize <= 32) // Optimization to store inside the array
                        {
                            // A layout of zero bits reads no bytes, so each missing byte is
                            // taken as zero.
                            uint byte0 = layoutBytes.Length > 0 ? (uint)layoutBytes[0] : 0;
                            uint byte1 = layoutBytes.Length > 1 ? (uint)layoutBytes[1] : 0;
                            uint byte2 = layoutBytes.Length > 2 ? (uint)layoutBytes[2] : 0;
                            uint byte3 = layoutBytes.Length > 3 ? (uint)layoutBytes[3] : 0;

                            // Packs the bytes little-endian, for example byte0 0x05 and byte1 0x02
                            // give 0x0205.
                            uint layoutBits = byte0 | (byte1 << 8) | (byte2 << 16) | (byte3 << 24);

                            List<uint> strorage = objectGraph.referenceLayoutBitsSmall;
                            // Pads the list with zeros so the vertex index is a valid slot even
                            // when earlier objects stored nothing here.
                            while (strorage.Count <= currObjIdx)
                            {
                                strorage.Add(0);
                            }
                            strorage[(int)currObjIdx] = layoutBits;
                        }
                        else
                        {
                            // Layouts wider than 32 bits keep their raw bytes in a map keyed by
                            // vertex index.
                            objectGraph.referenceLayoutBitsBig.Add(currObjIdx, layoutBytes);
                        }
                    }
                    break;
                case TypeLayoutKind.Array:
                    {
                        uint arrayDimCount = reader.ReadUInt32();
                        // Each dimension carries a 4-byte base index and a 4-byte size, so both
                        // arrays need 8 bytes per dimension.
                        if (reader.BaseStream.Position + (long)arrayDimCount * (4 + 4) > length)
                        {
                            return false;
                        }

                        uint[] baseIndices = new uint[arrayDimCount];
                        int[] dimSizes = new int[arrayDimCount];

                        for (int i = 0; i < arrayDimCount; ++i)
                        {
                            uint baseIndex = reader.ReadUInt32();
                            baseIndices[i] = baseIndex;
                        }
                        for (int i = 0; i < arrayDimCount; ++i)
                        {
                            int dimSize = reader.ReadInt32();
                            dimSizes[i] = dimSize;
                        }

                        // The element base address has the native pointer width and is widened to
                        // long.
                        long baseAddress = Is32BitApp() ? reader.ReadInt32() : reader.ReadInt64();
                        int arrayElemSize = (int)reader.ReadUInt32();

                        // The element size is read as a bit count and rounded up to bytes, for
                        // example 17 gives 3.
                        int bitsSize = (arrayElemSize + 7) / 8;
                        var layoutBytes = reader.ReadBytes(bitsSize);
                        objectGraph.referenceLayoutBitsBig.Add(currObjIdx, layoutBytes);

                        // The same layout bytes are stored both in the big-layout map and in the
                        // array info, together with the dimensions and base address.
                        objectGraph.arrayInstancesInfo.Add(currObjIdx, new ArrayInstanceInfo(baseIndices, dimSizes, baseAddress, layoutBytes));
                    }
                    break;
                case TypeLayoutKind.NoLayout:
                    // nothing more to read
                    break;
                default:
                    return false;
            }

            // Every layout kind that returns true ends with this 8-byte word.
            TrackedObjectData data = new TrackedObjectData();
            data.ReadBitStructData(reader);
            objectGraph.SetVertexUniqueId(currObjIdx, data.UniqueId);
            objectGraph.SetVertexAge(currObjIdx, data.Age);
            objectGraph.SetVertexDisposed(currObjIdx, data.Disposed);
            return true;
        }

        /// <summary>
        /// The root record is stored column by column: all ids first, then all kind bytes, then all
        /// flag bytes, so each pass reads one column.
        /// </summary>
        List<RootReference<T>> ReadRootReferences(int count)
        {
            List<RootReference<T>> rootRefsList = new List<RootReference<T>>();
            for (int i = 0; i < count; ++i)
            {
                T rootRef = readNativeUInt(reader);
                rootRefsList.Add(new RootReference<T>()
                {
                    RootRefId = rootRef,
                });
            }
            // Assigning through the list indexer works here only because RootReference<T> is a
            // reference type.
            for (int i = 0; i < count; ++i)
            {
                rootRefsList[i].RootKind = (GcRootKind)reader.ReadByte();
            }
            for (int i = 0; i < count; ++i)
            {
                rootRefsList[i].RootFlag = (GcRootFlag)reader.ReadByte();
            }
            return rootRefsList;
        }

        /// <summary>
        /// Replaces all generation ranges with those in the message. The whole message is read into
        /// a temporary list first, so a message that fails the size check leaves the old ranges and
        /// stats untouched.
        /// </summary>
        public override bool ProcessGenerationBounds(long length)
        {
            if (reader.BaseStream.Position + 4 > length)
            {
                return false;
            }

            int genCount = reader.ReadInt32();

            // Each range is 3 native integers plus one generation byte, for example 4 ranges on
            // 64-bit need 4 times 25, or 100 bytes.
            long curOffset = (long)genCount * (3 * (Is32BitApp() ? 4 : 8) + 1);
            if (genCount < 0 || reader.BaseStream.Position + curOffset > length)
            {
                return false;
            }

            List<GenerationRange<T>> tempGenRangesList = new List<GenerationRange<T>>(genCount);
            for (int i = 0; i < genCount; ++i)
            {
                var range = ReadGenerationRangeData();
                tempGenRangesList.Add(range);
            }

            // Per-generation object stats are cleared along with the ranges, since they depend on
            // them.
            for (int i = 0; i < 4; ++i)
            {
                gcGenObjectStats[i].Clear();
                gcGenerationRanges[i].Clear();
            }
            foreach (var curGenRange in tempGenRangesList)
            {
                // A generation above 3 throws after the lists were cleared, so the ranges added
                // before it remain.
                if (curGenRange.Generation < 0 || curGenRange.Generation > 3)
                {
                    throw new ArgumentException("Invalid GC generation");
                }
                gcGenerationRanges[curGenRange.Generation].Add(curGenRange);
            }

            return true;
        }

        /// <summary>
        /// Reads pairs of object address and size and stores each size on the matching vertex.
        /// </summary>
        public override bool ProcessObjectSizeMessage(long length)
        {
            // Parent links are filled before the size check, so they are built even when the
            // message then fails it.
            objectGraph.FillParents();

            bool ret = false;

            int curOffset = 4;
            if (reader.BaseStream.Position + curOffset > length)
            {
                return ret;
            }

            uint objectIdSizePairCount = reader.ReadUInt32();
            for (int i = 0; i < objectIdSizePairCount; ++i)
            {
                T objectId = readNativeUInt(reader);
                T objectSize = readNativeUInt(reader);
                // The size is widened to ulong so that both architectures share one graph
                // representation.
                objectGraph.UpdateObjectSize(objectId, convertNativeToUlong(objectSize));
            }
            ret = true;

            return ret;
        }

        /// <summary>
        /// Reads a count, then that many pairs of object address and string, attaching each string
        /// to its object.
        /// </summary>
        public override bool ProcessStringValuesMessage(long offset)
        {
            uint stringValuesCount = reader.ReadUInt32();
            for (int i = 0; i < stringValuesCount; ++i)
            {
                T objectId = readNativeUInt(reader);
                // BinaryReader.ReadString expects a 7-bit-encoded length prefix, unlike the
                // null-terminated strings used by the other messages.
                string val = reader.ReadString();
                objectGraph.SetStringValue(objectId, val);
            }

            return true;
        }

        /// <summary>
        /// Starts a fresh root buffer. This message must precede any root message, because
        /// ProcessRootRefsMessage appends to this list.
        /// </summary>
        public override bool ProcessGCStartedMessage(long length)
        {
            tempRootReferences = new List<RootReference<T>>();

            return true;
        }

        /// <summary>
        /// Completes one snapshot. It stamps the time, moves buffered roots into the graph, drops
        /// the static-field cache, computes dominators, tallies every object into the generation
        /// whose range holds its address, then builds the type graph and releases the graph's
        /// temporary data.
        /// </summary>
        public override bool ProcessGCFinishedMessage(long length)
        {
            // The stamp is a Windows FILETIME in UTC, converted to local time.
            Timestamp = DateTime.FromFileTimeUtc(reader.ReadInt64()).ToLocalTime(); // Timestamp
            tempRootReferences.ForEach(delegate(RootReference<T> rootRef)
            {
                objectGraph.AddRootReference(rootRef.RootRefId, rootRef.RootKind, rootRef.RootFlag);
            });
            tempRootReferences.Clear();
            tempRootReferences = null;

            // Dropping the array cache makes the next static field message rebuild it from the new
            // snapshot's arrays.
            tempObjectArrayStarts = null;
            tempObjectArrayData = null;

            Util.ForEach(gcGenObjectStats, delegate(GcStats oc) { oc.Clear(); });
            // Dominators must exist before the loop, because the retained sizes it reads come from
            // them.
            objectGraph.FindDominators();

            // Object ids are heap addresses, so each one is tested against every range of every
            // generation, and an object is counted once for each range that contains it.
            foreach (var elem in objectGraph.ObjectIdsMap)
            {
                T id = elem.Key;
                uint sourceObjIdx = elem.Value;

                for (byte g=0; g < gcGenerationRanges.Length; ++g)
                {
                    foreach (var curGenRange in gcGenerationRanges[g])
                    {
                        ulong curGenBeginInt = objectGraph.ConvertToULong(curGenRange.Start);
                        // The end is Start plus Length, and the range is half-open: with Start
                        // 0x1000 and Length 0x200, address 0x11F8 is inside and 0x1200 is not.
                        ulong curGenEndInt = curGenBeginInt + objectGraph.ConvertToULong(curGenRange.Length);
                        ulong idInt = objectGraph.ConvertToULong(id);
                        if (idInt >= curGenBeginInt && idInt < curGenEndInt)
                        {
                            ulong currObjSize = objectGraph.GetVertexSize(sourceObjIdx);
                            uint typeId = objectGraph.GetVertexType(sourceObjIdx);
                            ulong retainedSizeForTypeStats = objectGraph.GetVertexRetainedSizeForTypeStats(sourceObjIdx);

                            this.ClassMap.AddClassInstance(typeId, currObjSize, retainedSizeForTypeStats, curGenRange.Generation);

                            ++gcGenObjectStats[curGenRange.Generation].GenObjectCounts;
                            gcGenObjectStats[curGenRange.Generation].GenObjectsSizes += currObjSize;
                        }
                    }
                }
            }

            // The type graph is derived from the finished object graph, so ReleaseTempData has to
            // follow it.
            typeGraph = objectGraph.CreateTypeGraph();
            objectGraph.ReleaseTempData();

            return true;
        }

        /// <summary>
        /// Registers one class: its mapped type id, the local id of its assembly, its name, flag
        /// byte and metadata token.
        /// </summary>
        public override bool ProcessClassMessage(long length)
        {
            bool ret = false;

            // Only the two native-width ids are bounds-checked; the name has no fixed length.
            int curOffset = 2 * (Is32BitApp() ? 4 : 8);
            if (reader.BaseStream.Position + curOffset > length)
            {
                return ret;
            }

            // Id
            T typeIdNative = readNativeUInt(reader);
            uint typeId = GetMappedClassId(typeIdNative);

            // The assembly id has native width and is mapped to a compact local id, which depends
            // on the assembly message having arrived first.
            ulong assemblyId = Is32BitApp() ? (ulong)reader.ReadUInt32() : reader.ReadUInt64();
            ushort localAssemblyId = assemblyMap.GetLocalAssemblyId(assemblyId);

            string name = reader.ReadNullTerminatedString();
            ClassInfo.Flags typeFlags = (ClassInfo.Flags)reader.ReadByte();
            uint typeToken = reader.ReadUInt32();

            ret = true;

            classMap.AddClass(typeId, localAssemblyId, name, typeFlags, typeToken, false);

            return ret;
        }

        /// <summary>
        /// Attaches a field layout to a class that is already registered. The parent id 0 is turned
        /// into uint.MaxValue, and each field is a null-terminated name followed by a 4-byte offset
        /// and a 4-byte size.
        /// </summary>
        public override bool ProcessClassLayoutMessage(long length)
        {
            // Id
            T typeIdNative = readNativeUInt(reader);
            uint typeId = GetMappedClassId(typeIdNative);

            ClassInfo typeInfo;
            // An unknown class returns false before the rest of the message is read.
            if (!classMap.GetClassInfo(typeId, out typeInfo))
            {
                // Type info for the layout not available
                return false;
            }

            int fieldCount = reader.ReadInt32();

            T parentIdNative = readNativeUInt(reader);
            // Only a nonzero parent is mapped, since 0 would otherwise be mapped like a real class
            // id.
            uint parentId = convertNativeToUlong(parentIdNative) != 0 ? GetMappedClassId(parentIdNative) : uint.MaxValue;

            // The check counts only the 8 fixed bytes per field, because the names have variable
            // length.
            if (fieldCount < 0 || reader.BaseStream.Position + (long)fieldCount * (4 + 4) > length)
            {
                return false;
            }

            List<ClassField> fields = new List<ClassField>(fieldCount);
            for (uint i = 0; i < fieldCount; ++i)
            {
                string fieldName = reader.ReadNullTerminatedString();

                int fieldOffset = reader.ReadInt32();
                uint fieldSize = reader.ReadUInt32();

                ClassField field = new ClassField(fieldName, fieldOffset, fieldSize);

                fields.Add(field);
            }

            typeInfo.Layout = new ClassLayoutInfo(parentId, fields.ToArray());

            return true;
        }
                
        /// <summary>
        /// Checks room for the object address, type id and reference count, then leaves the rest to
        /// ReadObjectReferences.
        /// </summary>
        public override bool ProcessObjectRefsMessage(long length)
        {
            bool ret = false;
            
            // Two native ids plus a 4-byte count, for example 20 bytes on 64-bit.
            int curOffset = 2 * (Is32BitApp() ? 4 : 8) + 4;
            if (reader.BaseStream.Position + curOffset > length)
            {
                return ret;
            }

            if (!ReadObjectReferences(length))
            {
                return ret;
            }

            ret = true;

            return ret;
        }

        /// <summary>
        /// Reads a count and that many roots into the buffer opened by ProcessGCStartedMessage.
        /// </summary>
        public override bool ProcessRootRefsMessage(long length)
        {
            bool ret = false;

            int curOffset = 4;
            if (reader.BaseStream.Position + curOffset > length)
            {
                return ret;
            }

            int refCount = reader.ReadInt32();

            // Each root is budgeted as one native integer plus two bytes, matching what
            // ReadRootReferences reads. The multiply is widened to long.
            long rootsSize = (long)refCount * ((Is32BitApp() ? 4 : 8) + 2);
            if (reader.BaseStream.Position + rootsSize > length)
            {
                return ret;
            }

            // The buffer is null unless a GC-started message came first.
            tempRootReferences.AddRange(ReadRootReferences(refCount));

            ret = true;

            return ret;
        }

        /// <summary>
        /// Records a thread under its logical id, storing its native id and an appdomain of 0.
        /// </summary>
        public override bool ProcessThreadCreatedMessage(long length)
        {
            bool ret = false;

            int curOffset = 4 + (Is32BitApp() ? 4 : 8);
            if (reader.BaseStream.Position + curOffset > length)
            {
                return ret;
            }

            int logicalThreadId = reader.ReadInt32();
            long nativeThreadId = Is32BitApp() ? (long)reader.ReadInt32() : reader.ReadInt64();

            ret = true;

            ThreadInfo currThreadInfo = new ThreadInfo(logicalThreadId, nativeThreadId, 0 /*Appdomain not specified for threads*/);
            threads.Add(currThreadInfo.LogicalThreadId, currThreadInfo);

            return ret;
        }

        /// <summary>
        /// Marks a known thread as destroyed, using the loading machine's current time rather than
        /// a time from the stream.
        /// </summary>
        public override bool ProcessThreadDestroyedMessage(long length)
        {
            bool ret = false;

            int curOffset = 4 + (Is32BitApp() ? 4 : 8);
            if (reader.BaseStream.Position + curOffset > length)
            {
                return ret;
            }

            int logicalThreadId = reader.ReadInt32();
            // The native id is read only to advance the reader past it.
            long nativeThreadId = Is32BitApp() ? (long)reader.ReadInt32() : reader.ReadInt64();

            ret = true;

            threads[logicalThreadId].DestroyedTimestamp = DateTime.Now;

            return ret;
        }

        /// <summary>
        /// Registers an assembly by its native-width id, with a null-terminated name and path.
        /// </summary>
        public override bool ProcessAssemblyInfoMessage(long length)
        {
            bool ret = false;

            int curOffset = Is32BitApp() ? 4 : 8;
            if (reader.BaseStream.Position + curOffset > length)
            {
                return ret;
            }

            ulong assemblyId = Is32BitApp() ? (ulong)reader.ReadUInt32() : reader.ReadUInt64();
            string name = reader.ReadNullTerminatedString();
            string path = reader.ReadNullTerminatedString();
            ret = true;
            assemblyMap.AddAssembly(assemblyId, name, path);

            return ret;
        }

        /// <summary>
        /// Places one static field into a slot of a System.Object[] array by locating the array
        /// whose address range holds the field's address. Fields whose address lies outside every
        /// such array are read and skipped, and the method still returns true.
        /// </summary>
        public override bool ProcessStaticFieldsMessage(long offset)
        {
            int referenceSize = Is32BitApp() ? 4 : 8;
            // Built once per snapshot, so object and class messages have to arrive before the
            // first static field message for their arrays to be found.
            if (tempObjectArrayStarts == null)
            {
                // Keeps only arrays whose vertex type resolves to a class named System.Object[].
                var arrayInfoMap = objectGraph.arrayInstancesInfo.Select(kvp => new { kvp = kvp, arrayObj = kvp.Key })
                    .Select(a => new { a = a, arrayType = objectGraph.GetVertexType(a.arrayObj) })
                    .Select(a => new { a = a, classInfo = classMap.GetClassInfo(a.arrayType) })
                    .Where(a => a.classInfo != null && a.classInfo.FullName == "System.Object[]")
                    .Select(a => new { a = a, arrayInfo = a.a.a.kvp.Value });

                // End is exclusive: BaseAddress plus element count times the reference size, for
                // example 8 elements on 64-bit span 64 bytes.
                var arrayLayoutData = arrayInfoMap.Select(a => new ArrayLayoutData()
                { 
                    Object = a.a.a.a.arrayObj, 
                    Info = a.arrayInfo,
                    Start = a.arrayInfo.BaseAddress,
                    End = a.arrayInfo.BaseAddress + a.arrayInfo.ElementCount * referenceSize
                });
                var arrayLayoutDataList = arrayLayoutData.ToList();

                tempObjectArrayStarts =
                    arrayLayoutDataList.Select(data => data.Start)
                        .OrderBy(a => a)
                        .ToArray();

                // ToDictionary throws if two arrays share a start address.
                tempObjectArrayData =
                    arrayLayoutDataList.ToDictionary(data => data.Start, data => data);
            }

            string fieldName = reader.ReadNullTerminatedString();

            T typeIdNative = readNativeUInt(reader);
            uint typeId = GetMappedClassId(typeIdNative);

            StaticFieldInfo.Kind kind = (StaticFieldInfo.Kind)reader.ReadInt32();

            // The value or address and the cached string are native-width fields stored as raw
            // longs.
            long compoundValueOrAddress = Is32BitApp() ? reader.ReadInt32() : reader.ReadInt64();
            long cachedStringValue = Is32BitApp() ? reader.ReadInt32() : reader.ReadInt64();

            long addressInObject = Is32BitApp() ? reader.ReadInt32() : reader.ReadInt64();

            // An exact hit gives the index directly; otherwise ~result minus 1 is the last start
            // below the address. With starts [0x100, 0x200] and address 0x218, the search returns
            // ~2, giving index 1 and start 0x200. An empty cache gives -1.
            int arrayObjectIndex = Array.BinarySearch(tempObjectArrayStarts, addressInObject);
            if (arrayObjectIndex < 0)
            {
                arrayObjectIndex = ~arrayObjectIndex - 1;
            }
            // -1 means the address lies below every array start.
            if (arrayObjectIndex == -1)
            {
                return true;
            }

            ArrayLayoutData layoutData = tempObjectArrayData[tempObjectArrayStarts[arrayObjectIndex]];
            // The address is beyond the end of the nearest array below it.
            if (addressInObject >= layoutData.End)
            {
                return true;
            }

            // Continuing the example with 8-byte references, (0x218 - 0x200) / 8 gives slot 3.
            int arrayIndex = (int)((addressInObject - layoutData.Start) / referenceSize);
            ArrayInstanceInfo arrayInfo = objectGraph.arrayInstancesInfo[layoutData.Object];

            var field = new StaticFieldInfo(fieldName, typeId, arrayIndex, kind, compoundValueOrAddress, cachedStringValue);

            arrayInfo.GetStaticFields(true)[arrayIndex] = field;

            return true;
        }

        /// <summary>
        /// One cached array: its vertex index, its address span [Start, End) and its array info.
        /// </summary>
        private class ArrayLayoutData
        {
            public UInt32 Object;
            public long Start;
            public long End;
            public ArrayInstanceInfo Info;
        }

        /// <summary>
        /// Reads one allocation record: a mapped class id, then a size that has native width from
        /// binary version 18 on and 4 bytes before that, then an 8-byte offset of the next record.
        /// </summary>
        public override void ReadAllocatedObject(ref AllocatedObjectInfo allocatedObjectInfo, BinaryReader reader)
        {
            allocatedObjectInfo.ClassId = GetMappedClassId(readNativeUInt(reader));
            if (this.BinaryVersion >= 18)
            {
                allocatedObjectInfo.Size = convertNativeToUlong(readNativeUInt(reader));
            }
            else
            {
                allocatedObjectInfo.Size = reader.ReadUInt32();
            }
            allocatedObjectInfo.NextAllocatedObjectOffset = reader.ReadInt64();
        }

        /// <summary>
        /// Writes the record in the layout ReadAllocatedObject reads for version 18 or later, so
        /// `buffer` must hold at least 16 bytes on 32-bit and 24 on 64-bit.
        /// </summary>
        public override unsafe void WriteAllocatedObject(ref AllocatedObjectInfo allocObjInfo, byte[] buffer, Stream allocatedObjects)
        {
            // The class id and size together take 8 bytes on 32-bit and 16 on 64-bit, and the
            // 8-byte offset is added to both.
            int size = (Is32BitApp() ? 4 + 4 : 8 + 8) + sizeof(long);
            fixed(byte* pBuff = buffer)
            {
                byte* pWrite = pBuff;
                if (Is32BitApp())
                {
                    *(int*)pWrite = (int)allocObjInfo.ClassId;
                    pWrite += 4;
                    *(uint*)pWrite = (uint)allocObjInfo.Size;
                    pWrite += 4;
                    *(long*)pWrite = allocObjInfo.NextAllocatedObjectOffset; // In 32-bit data we do not compress the value: 4 + 4 + 8 = 16
                }
                else
                {
                    *(ulong*)pWrite = allocObjInfo.ClassId;
                    pWrite += 8;
                    *(long*)pWrite = (long)allocObjInfo.Size;
                    pWrite += 8;
                    *(long*)pWrite = allocObjInfo.NextAllocatedObjectOffset;
                }

                allocatedObjects.Write(buffer, 0, size);
            }
        }
    }

    /// <summary>
    /// Running object count and total byte size for one GC generation, filled when a GC finishes.
    /// </summary>
    public struct GcStats
    {
        public int GenObjectCounts;
        public ulong GenObjectsSizes;

        public void Clear()
        {
            GenObjectCounts = 0;
            GenObjectsSizes = 0;
        }
    }
}
