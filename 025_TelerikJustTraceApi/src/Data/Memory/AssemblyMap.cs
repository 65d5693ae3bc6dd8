/*
 * Keeps a snapshot's assemblies under small local ids and maps the profiler's 64-bit native
 * assembly ids onto those ids. It also holds the thread record with its own binary form. The
 * overload of AddAssembly that takes a native id gives each new native id the next local id and
 * reuses that id when the native id comes back, so a repeat replaces the stored info instead of
 * adding a second entry. SerializeHelper writes only the assemblies and not the native-to-local
 * table, so a map built by DeserializeHelper returns ushort.MaxValue from GetLocalAssemblyId for
 * every native id.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// An assembly of a memory snapshot: a small local id, its name and file path.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(ushort id, string name, string path)
        {
            this.AssemblyId = id;
            this.Name = name;
            this.Path = path;
        }

        public ushort AssemblyId { get; private set; }

        public string Name { get; private set; }

        public string Path { get; private set; }
    }

    /// <summary>
    /// Assemblies by local id; the profiler's native assembly ids are mapped to local ids in
    /// the order they are first seen. An unknown native id maps to ushort.MaxValue.
    /// </summary>
    public class AssemblyMap
    {
        private readonly Dictionary<ushort, AssemblyInfo> assemblies = new Dictionary<ushort, AssemblyInfo>();
        private readonly Dictionary<ulong, ushort> nativeToLocalId = new Dictionary<ulong, ushort>();

        public IEnumerable<AssemblyInfo> Assemblies
        {
            get { return this.assemblies.Values; }
        }

        public void AddAssembly(AssemblyInfo assembly)
        {
            // The indexer assignment means a second assembly with the same local id replaces the
            // first instead of throwing.
            this.assemblies[assembly.AssemblyId] = assembly;
        }

        public void AddAssembly(ulong nativeAssemblyId, string name, string path)
        {
            ushort localId;
            if (!this.nativeToLocalId.TryGetValue(nativeAssemblyId, out localId))
            {
                // Local ids are handed out densely from 0 in first-seen order; for example native
                // ids 500, 900, 500 get local ids 0, 1, 0.
                localId = (ushort)this.nativeToLocalId.Count;
                this.nativeToLocalId.Add(nativeAssemblyId, localId);
            }
            AddAssembly(new AssemblyInfo(localId, name, path));
        }

        public ushort GetLocalAssemblyId(ulong nativeAssemblyId)
        {
            ushort localId;
            // ushort.MaxValue is the not-found answer; callers must check for it before using the
            // id as a key.
            return this.nativeToLocalId.TryGetValue(nativeAssemblyId, out localId) ? localId : ushort.MaxValue;
        }

        internal void SerializeHelper(BinaryWriter writer)
        {
            writer.Write(this.assemblies.Count);
            foreach (var assembly in this.assemblies.Values)
            {
                writer.Write(assembly.AssemblyId);
                // BinaryWriter.Write(string) throws on null, so a missing name or path is stored
                // as an empty string and reads back empty rather than null.
                writer.Write(assembly.Name ?? string.Empty);
                writer.Write(assembly.Path ?? string.Empty);
            }
        }

        internal static AssemblyMap DeserializeHelper(BinaryReader reader)
        {
            var map = new AssemblyMap();
            // The layout is an Int32 count, then for each assembly a UInt16 id and two
            // length-prefixed strings, the same order SerializeHelper writes.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so id, name and path are read in the order
                // they were written.
                map.AddAssembly(new AssemblyInfo(reader.ReadUInt16(), reader.ReadString(), reader.ReadString()));
            }
            return map;
        }
    }

    /// <summary>
    /// A profilee thread seen by the memory profiler.
    /// </summary>
    public class ThreadInfo
    {
        public ThreadInfo(int logicalThreadId, long nativeThreadId, int appDomainId)
        {
            this.LogicalThreadId = logicalThreadId;
            this.NativeThreadId = nativeThreadId;
            this.AppDomainId = appDomainId;
        }

        public int LogicalThreadId { get; private set; }

        public long NativeThreadId { get; private set; }

        public int AppDomainId { get; private set; }

        public DateTime? DestroyedTimestamp { get; set; }

        internal void SerializeHelper(BinaryWriter writer)
        {
            writer.Write(this.LogicalThreadId);
            writer.Write(this.NativeThreadId);
            writer.Write(this.AppDomainId);
            // A zero file time marks a thread that is still alive; ToFileTimeUtc turns the stored
            // time into UTC for writing.
            writer.Write(this.DestroyedTimestamp.HasValue ? this.DestroyedTimestamp.Value.ToFileTimeUtc() : 0L);
        }

        internal static ThreadInfo DeserializeHelper(BinaryReader reader)
        {
            var thread = new ThreadInfo(reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt32());
            long destroyed = reader.ReadInt64();
            if (destroyed != 0)
            {
                // A zero leaves DestroyedTimestamp null, and any other value comes back as local
                // time.
                thread.DestroyedTimestamp = DateTime.FromFileTimeUtc(destroyed).ToLocalTime();
            }
            return thread;
        }
    }
}
