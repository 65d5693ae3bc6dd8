/*
 * Holds one memory snapshot and saves or restores it through ISerializable, spreading the data
 * over the streams of a MemorySnapshotStreamingContext. SerializationInfo carries only the
 * timestamp, the call-stack flag and the per-generation counts and sizes. Assemblies, classes with
 * their summaries, and threads each go to their own stream, and the typed subclass adds the object
 * graph after the base part. The deserializing constructors read everything back in the same
 * order. ArchitectureSpecificDataLoader<T> fixes the native width, loads class descriptors from a
 * type-statistics file into its object graph, and maps raw class ids through that graph.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using Telerik.JustTrace.Api.Utilities;

    /// <summary>
    /// One memory snapshot as read from the profiler's messages: classes, assemblies, threads,
    /// per-generation counts and the object graph. Saved through a MemorySnapshotStreamingContext:
    /// the maps go to their own streams, the object graph is written by the typed subclass.
    /// </summary>
    [Serializable]
    public abstract class DataLoaderBase : ISerializable
    {
        protected ClassMap classMap = new ClassMap();
        protected AssemblyMap assemblyMap = new AssemblyMap();
        /// <summary>
        /// In the code here only the deserializing constructor of ArchitectureSpecificDataLoader
        /// sets this, so ToMemoryState may pass null for it.
        /// </summary>
        protected TypeGraph typeGraph;
        /// <summary>
        /// There is one entry per generation; both serialization loops run over this length, so the
        /// keys GenObjectCounts0 through GenObjectsSizes3 depend on it staying 4.
        /// </summary>
        protected GcStats[] gcGenObjectStats = new GcStats[4];
        protected Dictionary<int, ThreadInfo> threads = new Dictionary<int, ThreadInfo>();

        protected DataLoaderBase(bool isCallStackCollected)
        {
            this.IsCallStackCollected = isCallStackCollected;
            // A new loader is stamped with the current schema version, while a loaded one takes
            // the version its streaming context reports.
            this.BinaryVersion = CompatibilitySchema.CurrentSchemaVersion;
        }

        protected DataLoaderBase(SerializationInfo info, StreamingContext context)
        {
            var streamingContext = GetStreamingContext(context);
            this.BinaryVersion = streamingContext.BinaryVersion;
            // The timestamp is stored as a UTC file time and comes back as local time.
            this.Timestamp = DateTime.FromFileTimeUtc(info.GetInt64("Timestamp")).ToLocalTime();
            this.IsCallStackCollected = info.GetBoolean("IsCallStackCollected");
            for (int i = 0; i < gcGenObjectStats.Length; i++)
            {
                // These key names must match the ones GetObjectData builds, or GetInt32 and
                // GetUInt64 throw.
                gcGenObjectStats[i].GenObjectCounts = info.GetInt32("GenObjectCounts" + i);
                gcGenObjectStats[i].GenObjectsSizes = info.GetUInt64("GenObjectsSizes" + i);
            }

            // The streams are read in this order: assemblies, classes, summaries, threads.
            this.assemblyMap = AssemblyMap.DeserializeHelper(streamingContext.AssemblyMapReader);

            var classReader = streamingContext.ClassMapReader;
            int classCount = classReader.ReadInt32();
            for (int i = 0; i < classCount; i++)
            {
                // ClassInfo.DeserializeHelper is given the whole streaming context, and the
                // summary count is then read from classReader, so the class records must end
                // exactly where the summaries begin.
                this.classMap.AddClass(ClassInfo.DeserializeHelper(streamingContext));
            }
            int summaryCount = classReader.ReadInt32();
            for (int i = 0; i < summaryCount; i++)
            {
                uint classId = classReader.ReadUInt32();
                this.classMap.AddClassSummary(classId, ClassSummary.DeserializeHelper(classReader));
            }

            var threadReader = streamingContext.ThreadReader;
            int threadCount = threadReader.ReadInt32();
            for (int i = 0; i < threadCount; i++)
            {
                var thread = ThreadInfo.DeserializeHelper(threadReader);
                // Threads are keyed by logical id, so a duplicate id keeps the last record read.
                this.threads[thread.LogicalThreadId] = thread;
            }
        }

        internal static MemorySnapshotStreamingContext GetStreamingContext(StreamingContext context)
        {
            // The context object must be a MutableTuple whose Item is a
            // MemorySnapshotStreamingContext; any other object makes the casts throw
            // InvalidCastException.
            return (MemorySnapshotStreamingContext)((MutableTuple)context.Context).Item;
        }

        public DateTime Timestamp { get; protected set; }

        public bool IsCallStackCollected { get; private set; }

        /// <summary>
        /// Format version of the data this loader was read from.
        /// </summary>
        public int BinaryVersion { get; private set; }

        public ClassMap ClassMap
        {
            get { return this.classMap; }
        }

        public AssemblyMap AssemblyMap
        {
            get { return this.assemblyMap; }
        }

        public IDictionary<int, ThreadInfo> Threads
        {
            get { return this.threads; }
        }

        public virtual IObjectGraph ObjectGraph
        {
            // The base class has no graph; the typed subclass overrides this to return its
            // ObjectGraph<T>.
            get { return null; }
        }

        public MemoryState ToMemoryState()
        {
            return new MemoryState(this.assemblyMap, this.classMap, this.typeGraph, this.ObjectGraph, this.gcGenObjectStats);
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var streamingContext = GetStreamingContext(context);
            info.AddValue("Timestamp", this.Timestamp.ToFileTimeUtc());
            info.AddValue("IsCallStackCollected", this.IsCallStackCollected);
            for (int i = 0; i < gcGenObjectStats.Length; i++)
            {
                info.AddValue("GenObjectCounts" + i, gcGenObjectStats[i].GenObjectCounts);
                info.AddValue("GenObjectsSizes" + i, gcGenObjectStats[i].GenObjectsSizes);
            }

            this.assemblyMap.SerializeHelper(streamingContext.AssemblyMapWriter);
            // The assembly writer belongs to the context and is not disposed here, so it is
            // flushed to push its bytes to the stream now.
            streamingContext.AssemblyMapWriter.Flush();

            using (var bw = new BufferedWriter(streamingContext.ClassMapStream))
            {
                bw.Write(this.classMap.ClassesCount);
                foreach (var classInfo in this.classMap.ClassInfos)
                {
                    ClassInfo.SerializeHelper(classInfo, bw);
                }
                // Only classes that have a summary are written, and they are gathered first
                // because their count must be written before the pairs.
                var summaries = new List<KeyValuePair<uint, ClassSummary>>();
                foreach (var classId in this.classMap.ClassIds)
                {
                    ClassSummary summary;
                    if (this.classMap.GetClassSummary(classId, out summary))
                    {
                        summaries.Add(new KeyValuePair<uint, ClassSummary>(classId, summary));
                    }
                }
                bw.Write(summaries.Count);
                foreach (var pair in summaries)
                {
                    bw.Write(pair.Key);
                    pair.Value.SerializeHelper(bw);
                }
                bw.Flush();
            }

            var threadWriter = streamingContext.ThreadWriter;
            // Threads use the same shape as the other maps: an Int32 count, then one record each,
            // which the constructor reads in the same order.
            threadWriter.Write(this.threads.Count);
            foreach (var thread in this.threads.Values)
            {
                thread.SerializeHelper(threadWriter);
            }
            threadWriter.Flush();
        }

        public abstract void ReadAllocatedObject(ref AllocatedObjectInfo allocatedObjectInfo, BinaryReader reader);

        public abstract void WriteAllocatedObject(ref AllocatedObjectInfo allocObjInfo, byte[] buffer, Stream allocatedObjects);

        public abstract bool ProcessGCStartedMessage(long length);

        public abstract bool ProcessGCFinishedMessage(long length);

        public abstract bool ProcessClassMessage(long length);

        public abstract bool ProcessClassLayoutMessage(long length);

        public abstract bool ProcessThreadCreatedMessage(long length);

        public abstract bool ProcessThreadDestroyedMessage(long length);

        public abstract bool ProcessAssemblyInfoMessage(long length);

        public abstract bool ProcessObjectSizeMessage(long length);

        public abstract bool ProcessStringValuesMessage(long length);

        public abstract bool ProcessStaticFieldsMessage(long length);

        /// <summary>
        /// These base versions read nothing and return true; loaders that handle these record kinds
        /// override them.
        /// </summary>
        public virtual bool ProcessGenerationBounds(long length)
        {
            return true;
        }

        public virtual bool ProcessObjectRefsMessage(long length)
        {
            return true;
        }

        public virtual bool ProcessRootRefsMessage(long length)
        {
            return true;
        }
    }

    /// <summary>
    /// The part of a loader that depends on the profilee's pointer size (T is uint or ulong):
    /// native-width reads, class id mapping and the typed object graph, built from the type
    /// statistics the profiler writes to typestat.dat for each snapshot.
    /// </summary>
    [Serializable]
    public abstract class ArchitectureSpecificDataLoader<T> : DataLoaderBase where T : struct, IComparable<T>, IEquatable<T>
    {
        protected ObjectGraph<T> objectGraph;

        protected ArchitectureSpecificDataLoader(bool isCallStackCollected, string typeStatsFileName, long typeStatsDataStartPosition, ArchitectureSpecificDataLoader<T> prevDataLoader)
            : base(isCallStackCollected)
        {
            // Without a type-statistics file no object graph is created, and the ObjectGraph
            // property returns null.
            if (typeStatsFileName != null)
            {
                // The previous loader's type stats go to the new TypeStats only when that loader
                // and its graph both exist; otherwise null is passed.
                var prevTypeStats = prevDataLoader != null && prevDataLoader.objectGraph != null ? prevDataLoader.objectGraph.TypeStats : null;
                this.objectGraph = new ObjectGraph<T>(ReadTypeStats(typeStatsFileName, typeStatsDataStartPosition, prevTypeStats));
            }
        }

        protected ArchitectureSpecificDataLoader(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var streamingContext = GetStreamingContext(context);
            this.objectGraph = ObjectGraph<T>.DeserializeHelper(streamingContext);
            // The type graph is not stored but rebuilt from the restored object graph.
            this.typeGraph = this.objectGraph.CreateTypeGraph();
        }

        public override IObjectGraph ObjectGraph
        {
            get { return this.objectGraph; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base part is written first, so its streams are complete before the object graph
            // stream is written.
            base.GetObjectData(info, context);
            var streamingContext = GetStreamingContext(context);
            using (var bw = new BufferedWriter(streamingContext.ObjectGraphStream))
            {
                ObjectGraph<T>.SerializeHelper(this.objectGraph, bw);
                bw.Flush();
            }
        }

        private TypeStats<T> ReadTypeStats(string typeStatsFileName, long position, TypeStats<T> prevTypeStats)
        {
            // FileShare.ReadWrite lets this file be opened even while another handle is writing to
            // it.
            using (var stream = new FileStream(typeStatsFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(stream))
            {
                // The data at this position is UInt32 nodes, UInt32 edges and Int32 class count,
                // then per class a native id, a UInt64 size, two UInt32 counts and a flags byte,
                // which is 21 bytes per class for uint and 25 for ulong.
                stream.Seek(position, SeekOrigin.Begin);
                uint nodeCount = reader.ReadUInt32();
                uint edgeCount = reader.ReadUInt32();
                int classCount = reader.ReadInt32();
                var typeStats = new TypeStats<T>(nodeCount, edgeCount, classCount, prevTypeStats);
                for (int i = 0; i < classCount; i++)
                {
                    T rawClassId = readNativeUInt(reader);
                    ulong size = reader.ReadUInt64();
                    uint objectsCount = reader.ReadUInt32();
                    uint childrenCount = reader.ReadUInt32();
                    byte flags = reader.ReadByte();
                    typeStats.AddClassDescriptor(rawClassId, size, objectsCount, childrenCount, flags);
                }
                // This runs once, after every descriptor has been added.
                typeStats.OnAllClassDescriptorsLoaded();
                return typeStats;
            }
        }

        protected static T readNativeUInt(BinaryReader reader)
        {
            // Any T other than uint takes the 64-bit branch, and the unboxing cast then succeeds
            // only when T is ulong.
            if (typeof(T) == typeof(uint))
            {
                return (T)(object)reader.ReadUInt32();
            }
            return (T)(object)reader.ReadUInt64();
        }

        protected static ulong convertNativeToUlong(T value)
        {
            // Convert.ToUInt64 goes through IConvertible, which both uint and ulong implement.
            return Convert.ToUInt64(value);
        }

        protected uint GetMappedClassId(T rawClassId)
        {
            // This needs objectGraph to exist, so it applies only to loaders built from a
            // type-statistics file or deserialized.
            return this.objectGraph.GetNewClassId(rawClassId);
        }
    }
}
