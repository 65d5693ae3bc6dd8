/*
 * Builds the three files a memory snapshot is read from, appending to each. typestat.dat gets
 * per-class counts. data.dat gets a message stream: GC start, generation bounds, assembly and
 * class info, object references, roots, object sizes and GC finished. offset.dat gets the length
 * each of the other two files had before the append, which marks where the new snapshot starts.
 * The pointer size written in data.dat's header sets whether addresses and class ids take 4 or 8
 * bytes. CreateTarget makes an offline ProfiledTarget whose working folder the writer is then
 * pointed at.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Session.Targets;

namespace Profiler.Tests.Part025
{
    /// <summary>
    /// Writes memory snapshots in the layout the memory profiler leaves in a process's working
    /// folder (data.dat, typestat.dat, offset.dat). The heap: root a → b, a → d, b → c, d → c;
    /// one object per class; a, b, c in generation 0 and d in generation 2.
    /// </summary>
    internal class MemoryDataWriter
    {
        /// <summary>
        /// The array index is both the object number and the class number: object i has class i,
        /// size Sizes[i] and address Addresses[i].
        /// </summary>
        public static readonly string[] ClassNames = { "Demo.A", "Demo.B", "Demo.C", "Demo.D" };
        public static readonly ulong[] Sizes = { 10, 20, 40, 80 };
        /// <summary>
        /// a, b and c fall in the generation-0 range that starts at 0x1000; d falls in the
        /// generation-2 range at 0x2000.
        /// </summary>
        private static readonly ulong[] Addresses = { 0x1000, 0x1010, 0x1020, 0x2000 };
        /// <summary>
        /// References[i] lists the indexes of the objects that object i points to, four edges in
        /// all.
        /// </summary>
        private static readonly int[][] References = { new[] { 1, 3 }, new[] { 2 }, new int[0], new[] { 2 } };

        private readonly int pointerSize;

        public MemoryDataWriter(string folder, int pointerSize)
        {
            this.Folder = folder;
            this.pointerSize = pointerSize;
            Directory.CreateDirectory(folder);
        }

        public string Folder { get; private set; }

        public static ProfiledTarget CreateTarget(string workingDirectory, int processId)
        {
            // An offline memory-profiler configuration, so the target needs no running process.
            var config = new SessionConfiguration { WorkingDirectory = workingDirectory, ProfilerGuid = ProfilerFactory.MemoryProfilerGuid, IsOffline = true };
            var target = new ProfiledTarget(config, new OfflineTarget(new OfflineTargetInfo { ProcessId = processId }), true);
            // The writer must be given target.ProcessWorkingDir, because that is the folder
            // FileProcessor reads.
            Directory.CreateDirectory(target.ProcessWorkingDir);
            return target;
        }

        private string Path(string name)
        {
            return System.IO.Path.Combine(this.Folder, name);
        }

        private void Native(BinaryWriter w, ulong value)
        {
            // With 4-byte pointers the value is cut to a uint; every value written here fits.
            if (this.pointerSize == 4) w.Write((uint)value); else w.Write(value);
        }

        private static void Text(BinaryWriter w, string s)
        {
            // UTF-16 text ending in a NUL character, which takes two zero bytes.
            w.Write(Encoding.Unicode.GetBytes(s + "\0"));
        }

        /// <summary>
        /// Appends one snapshot. Given <paramref name="tail"/>, those bytes stand in place of the
        /// closing messages: of the object-size and GC-finished messages, or (afterObjectSize) of
        /// the GC-finished message only.
        /// </summary>
        public void AppendSnapshot(DateTime timestamp, byte[] tail = null, bool afterObjectSize = false)
        {
            // The current file lengths are where the new snapshot starts; a missing file gives 0.
            long dataStart = File.Exists(Path("data.dat")) ? new FileInfo(Path("data.dat")).Length : 0;
            long typeStart = File.Exists(Path("typestat.dat")) ? new FileInfo(Path("typestat.dat")).Length : 0;

            using (var w = new BinaryWriter(new FileStream(Path("typestat.dat"), FileMode.Append)))
            {
                // The typestat header holds the object count, the edge count (2 + 1 + 0 + 1 = 4)
                // and the class count, the last written as an int.
                w.Write((uint)4);                             // objects
                w.Write((uint)References.Sum(r => r.Length)); // edges
                w.Write(4);                                   // classes
                for (int i = 0; i < 4; i++)
                {
                    // For each class: its id at native width, its size, an object count of 1, its
                    // outgoing reference count and a zero byte.
                    Native(w, 0x500 + (ulong)i);
                    w.Write(Sizes[i]);
                    w.Write(1u);
                    w.Write((uint)References[i].Length);
                    w.Write((byte)0);
                }
            }

            using (var w = new BinaryWriter(new FileStream(Path("data.dat"), FileMode.Append), Encoding.Unicode))
            {
                // The pointer-size header is written only at the start of a new data.dat, so later
                // snapshots append messages alone.
                if (dataStart == 0)
                {
                    w.Write((byte)this.pointerSize);
                    w.Write((byte)0);
                }
                w.Write((byte)MemoryProfilerMessageType.MT_GCStarted);

                w.Write((byte)MemoryProfilerMessageType.MT_GenerationBounds);
                // Two generation ranges, each made of three native values and a generation byte: 0
                // for the range at 0x1000 and 2 for the range at 0x2000.
                w.Write(2);
                Native(w, 0x1000); Native(w, 0x100); Native(w, 0x100); w.Write((byte)0);
                Native(w, 0x2000); Native(w, 0x100); Native(w, 0x100); w.Write((byte)2);

                w.Write((byte)MemoryProfilerMessageType.MT_AssemblyInfo);
                // The assembly id 0x77 is the one each class-info message points back to.
                Native(w, 0x77);
                Text(w, "Demo");
                Text(w, "/demo/Demo.dll");

                for (int i = 0; i < 4; i++)
                {
                    w.Write((byte)MemoryProfilerMessageType.MT_ClassInfo);
                    // The class ids match the ones written to typestat.dat.
                    Native(w, 0x500 + (ulong)i);
                    Native(w, 0x77);
                    Text(w, "|" + ClassNames[i] + "|"); // the profiler's native type-name form
                    w.Write((byte)0);
                    w.Write((uint)(0x02000001 + i));
                }

                // One ObjectRefs message per object: its address, its class id, the number and
                // addresses of the objects it references, a layout kind and an 8-byte id.
                for (int i = 0; i < 4; i++)
                {
                    w.Write((byte)MemoryProfilerMessageType.MT_ObjectRefs);
                    Native(w, Addresses[i]);
                    Native(w, 0x500 + (ulong)i);
                    w.Write(References[i].Length);
                    foreach (var r in References[i]) Native(w, Addresses[r]);
                    w.Write((byte)TypeLayoutKind.NoLayout);
                    w.Write((ulong)(100 + i));                 // unique id, age 0
                }

                w.Write((byte)MemoryProfilerMessageType.MT_RootRefs);
                // A single stack root, object a, so every object is reachable from it.
                w.Write(1);
                Native(w, Addresses[0]);
                w.Write((byte)GcRootKind.Stack);
                w.Write((byte)GcRootFlag.None);

                // The object-size message is left out only when a tail replaces it.
                if (tail == null || afterObjectSize)
                {
                    w.Write((byte)MemoryProfilerMessageType.MT_ObjectSize);
                    w.Write(4u);
                    for (int i = 0; i < 4; i++) { Native(w, Addresses[i]); Native(w, Sizes[i]); }
                }
                if (tail != null)
                {
                    // The tail takes the place of the GC-finished message, so the snapshot is not
                    // properly closed.
                    w.Write(tail);
                }
                else
                {
                    w.Write((byte)MemoryProfilerMessageType.MT_GCFinished);
                    // The timestamp is stored as a UTC file time and read back as the loader's
                    // Timestamp.
                    w.Write(timestamp.ToFileTimeUtc());
                }
            }

            using (var w = new BinaryWriter(new FileStream(Path("offset.dat"), FileMode.Append)))
            {
                // Both start positions are written as 8-byte longs, one pair per snapshot.
                w.Write(dataStart);
                w.Write(typeStart);
            }
        }
    }
}
