/*
 * Writes one 64-bit snapshot by hand, with field layouts, an array layout, a string value, a
 * static field and a thread-creation message. It then checks through MemoryState that references
 * resolve to field names and static fields, and that the string value can be read. The same loader
 * is packaged into a file snapshot with FileSnapshotUtility, unzipped and opened again, and the
 * same checks must pass after that round trip. Each test instance uses its own temp folder,
 * removed in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Utilities;
using Xunit;

namespace Profiler.Tests.Part025
{
    /// <summary>
    /// A 64-bit heap with field layouts, an object array holding a static field, a string value
    /// and a thread: holder (Demo.Holder: fields next, name) → text, table; table (object[2],
    /// the statics of Demo.Holder) → text at element 1, which is the static Holder.Shared.
    /// </summary>
    public class RichHeapTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "jt-rich-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Object addresses; TableElements is where the array's elements begin, so element 1 is at
        /// TableElements + 8.
        /// </summary>
        private const ulong Holder = 0x1000, Table = 0x1100, Text = 0x1200, TableElements = 0x1110;

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// UTF-16 text ending in a NUL character.
        /// </summary>
        private static void Text0(BinaryWriter w, string s)
        {
            w.Write(Encoding.Unicode.GetBytes(s + "\0"));
        }

        private static void Write(string dir)
        {
            Directory.CreateDirectory(dir);
            using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "typestat.dat"))))
            {
                // 3 objects, 3 edges (2 + 1 + 0) and 3 classes.
                w.Write(3u); w.Write(3u); w.Write(3);
                // Each row is a class id, a size and an outgoing reference count: holder 24 with
                // 2, table 40 with 1, text 30 with 0.
                foreach (var row in new[] { new ulong[] { 0x501, 24, 2 }, new ulong[] { 0x502, 40, 1 }, new ulong[] { 0x503, 30, 0 } })
                {
                    // The class id is written as a ulong to match the 8-byte pointer size in
                    // data.dat.
                    w.Write(row[0]); w.Write(row[1]); w.Write(1u); w.Write((uint)row[2]); w.Write((byte)0);
                }
            }
            using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "offset.dat"))))
            {
                // The only snapshot starts at offset 0 in both files.
                w.Write(0L); w.Write(0L);
            }
            using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "data.dat")), Encoding.Unicode))
            {
                w.Write((byte)8); w.Write((byte)0);
                w.Write((byte)MemoryProfilerMessageType.MT_GCStarted);
                // The thread message carries an int and a long; the loader exposes them as
                // Threads[1].NativeThreadId == 4321.
                w.Write((byte)MemoryProfilerMessageType.MT_ThreadCreated); w.Write(1); w.Write(4321L);
                // The class ids follow the loop: 0x501 is Demo.Holder, 0x502 is object[] and 0x503
                // is String.
                string[] names = { "|Demo.Holder|", "|System.Object|[]", "|System.String|" };
                for (int i = 0; i < 3; i++)
                {
                    w.Write((byte)MemoryProfilerMessageType.MT_ClassInfo);
                    w.Write(0x501UL + (ulong)i); w.Write(0x77UL); Text0(w, names[i]); w.Write((byte)0); w.Write(0u);
                }
                w.Write((byte)MemoryProfilerMessageType.MT_ClassLayout);
                // Demo.Holder's layout has two fields, each written as a name, an int offset and a
                // uint: next at 8 and name at 16.
                w.Write(0x501UL); w.Write(2); w.Write(0UL);
                Text0(w, "next"); w.Write(8); w.Write(8u);
                Text0(w, "name"); w.Write(16); w.Write(8u);

                w.Write((byte)MemoryProfilerMessageType.MT_ObjectRefs);        // holder: both fields are references
                // Holder's references are written in the order text, table.
                w.Write(Holder); w.Write(0x501UL); w.Write(2); w.Write(Text); w.Write(Table);
                w.Write((byte)TypeLayoutKind.Class); w.Write(2u); w.Write((byte)0x3); w.Write(1UL);

                w.Write((byte)MemoryProfilerMessageType.MT_ObjectRefs);        // table: element 1 refers to text
                w.Write(Table); w.Write(0x502UL); w.Write(1); w.Write(Text);
                // The array layout records TableElements as the element address that offsets are
                // measured from.
                w.Write((byte)TypeLayoutKind.Array); w.Write(1u); w.Write(0u); w.Write(2); w.Write((long)TableElements); w.Write(2u); w.Write((byte)0x2); w.Write(2UL);

                w.Write((byte)MemoryProfilerMessageType.MT_ObjectRefs);        // text
                w.Write(Text); w.Write(0x503UL); w.Write(0); w.Write((byte)TypeLayoutKind.NoLayout); w.Write(3UL);

                w.Write((byte)MemoryProfilerMessageType.MT_RootRefs);
                // Holder is the single stack root.
                w.Write(1); w.Write(Holder); w.Write((byte)GcRootKind.Stack); w.Write((byte)GcRootFlag.None);
                w.Write((byte)MemoryProfilerMessageType.MT_ObjectSize);
                // Sizes for the three objects: 24, 40 and 30.
                w.Write(3u); w.Write(Holder); w.Write(24UL); w.Write(Table); w.Write(40UL); w.Write(Text); w.Write(30UL);
                w.Write((byte)MemoryProfilerMessageType.MT_StringValues);
                // The writer uses UTF-16, so "hello" is stored as a length prefix followed by
                // UTF-16 bytes.
                w.Write(1u); w.Write(Text); w.Write("hello");
                w.Write((byte)MemoryProfilerMessageType.MT_StaticField);
                // Static field Shared of class 0x501 points to TableElements + 8, element 1 of the
                // table, so the table-to-text edge is reported as that static.
                Text0(w, "Shared"); w.Write(0x501UL); w.Write(0); w.Write(0L); w.Write(0L); w.Write((long)TableElements + 8);
                w.Write((byte)MemoryProfilerMessageType.MT_GCFinished); w.Write(DateTime.UtcNow.ToFileTimeUtc());
            }
        }

        /// <summary>
        /// Vertices are numbered in ObjectRefs order: 0 holder, 1 table, 2 text.
        /// </summary>
        private static void AssertReferenceNames(MemoryState state)
        {
            string className;
            ReferenceKind kind;
            // Holder's reference to the table (vertex 1) resolves to field name, and its reference
            // to text (vertex 2) to field next.
            Assert.Equal("name", state.GetReferenceFieldName(0, 1, out className, out kind));
            Assert.Equal(ReferenceKind.InstanceField, kind);
            Assert.Equal("next", state.GetReferenceFieldName(0, 2, out className, out kind));
            // The table-to-text edge is reported as the static Shared field of Demo.Holder, not as
            // an array element.
            Assert.Equal("Shared", state.GetReferenceFieldName(1, 2, out className, out kind));
            Assert.Equal(ReferenceKind.StaticField, kind);
            Assert.Equal("Demo.Holder", className);
            Assert.Equal("hello", state.ObjectGraph.GetVertexStringValue(2));
            // Text has no reference to holder, so no name is found.
            Assert.Null(state.GetReferenceFieldName(2, 0, out className, out kind));
        }

        [Fact]
        public void FieldNamesStaticsAndStringsSurviveASaveAndLoad()
        {
            var target = MemoryDataWriter.CreateTarget(Path.Combine(root, "work"), 99);
            Write(target.ProcessWorkingDir);
            var loader = new FileProcessor().ProcessDataFiles(target).Single();
            AssertReferenceNames(loader.ToMemoryState());
            Assert.Equal(4321L, loader.Threads[1].NativeThreadId);
            // Offset 1 in the table converts to the single index 1.
            Assert.Equal(new[] { 1 }, ((ArrayInstanceInfo)loader.ToMemoryState().ObjectGraph.GetArrayInfo(1)).ConvertOffsetToIndices(1));

            var info = new SessionInfo { ProcessId = 99, ProcessName = "rich", SessionId = Guid.NewGuid(), ProfilerGuid = ProfilerFactory.MemoryProfilerGuid };
            var composite = new CompositeSnapshot(SnapshotType.Memory, Guid.NewGuid(), info, loader.Timestamp);
            composite.Add(new ProcessSnapshot(99, loader.Timestamp, new ProcessMetadata(99), loader, null) { ProcessName = "rich", Title = "rich" });
            // An empty live-data file, which the save worker is given below.
            File.WriteAllText(Path.Combine(root, "live.dat"), "");
            // The save runs on a worker; Completed hands over the written package name, and the
            // event lets the test wait up to a minute for it.
            var worker = FileSnapshotUtility.SaveFileSnapshot(root, composite, null);
            worker.LiveDataFileName = Path.Combine(root, "live.dat");
            string file = null;
            using (var done = new System.Threading.ManualResetEvent(false))
            {
                worker.Completed += (s, e) => { file = e.Filenames.Single(); done.Set(); };
                worker.Start();
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
            }
            // The package is a zip, which is unpacked before it is opened.
            PackageUtils.UnzipPackage(file, Path.Combine(root, "open"));
            // The session info is read from the package file and used to open the unpacked folder.
            var opened = FileSnapshotUtility.OpenFileSnapshot(Path.Combine(root, "open"), FileSnapshotUtility.GetSnapshotSessionInfo(file));
            var reloaded = ((ProcessSnapshot)opened.Snapshots.Single()).DataLoader;
            AssertReferenceNames(reloaded.ToMemoryState());
            // The thread table also survives the round trip.
            Assert.Equal(4321L, reloaded.Threads[1].NativeThreadId);
        }
    }
}
