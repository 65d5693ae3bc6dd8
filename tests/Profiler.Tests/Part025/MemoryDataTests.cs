/*
 * Writes memory-profiler data files with MemoryDataWriter into a temp folder, reads them back with
 * FileProcessor and checks the object graph, sizes, dominators, generation statistics and class
 * references that result. Other tests check that FileProcessor remembers how far it has read, so a
 * later call returns only snapshots appended since. They also check that a cut message leaves the
 * read marked incomplete and that an unknown message type's error names the message read before
 * it. Dispose removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Telerik.JustTrace.Api.Data.Memory;
using Xunit;

namespace Profiler.Tests.Part025
{
    public class MemoryDataTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "jt-memory-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Theory]
        [InlineData(4)]
        [InlineData(8)]
        public void ProcessDataFilesBuildsTheObjectGraph(int pointerSize)
        {
            var target = MemoryDataWriter.CreateTarget(root, 4242);
            var timestamp = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
            new MemoryDataWriter(target.ProcessWorkingDir, pointerSize).AppendSnapshot(timestamp);

            var processor = new FileProcessor();
            // Exactly one snapshot was written, so Single must succeed.
            var loader = processor.ProcessDataFiles(target).Single();
            Assert.True(processor.FileReadComplete);
            Assert.Equal(timestamp, loader.Timestamp);

            var state = loader.ToMemoryState();
            var graph = state.ObjectGraph;
            Assert.Equal(MemoryDataWriter.ClassNames, Enumerable.Range(0, 4).Select(i => state.ClassMap.GetClassName(graph.GetVertexType((uint)i))));
            // The total is the sum of all four object sizes: 10 + 20 + 40 + 80 = 150.
            Assert.Equal(150UL, state.TotalSize);

            // c is reached through b and through d, so a dominates it, not b.
            Assert.Equal(0u, graph.GetVertexDominator(2));
            // The root a dominates every object, so it retains all 150 bytes.
            Assert.Equal(150UL, graph.GetVertexRetainedSize(0));
            // b retains only its own 20 bytes, because c is dominated by a rather than by b.
            Assert.Equal(20UL, graph.GetVertexRetainedSize(1));
            // d retains only its own 80 bytes for the same reason.
            Assert.Equal(80UL, graph.GetVertexRetainedSize(3));
            // c has two incoming references, from b (vertex 1) and d (vertex 3).
            Assert.Equal(new uint[] { 1, 3 }, graph.GetVertexParents(2).OrderBy(p => p).ToArray());

            // Generation 0 holds a, b and c, which lie in the 0x1000 range: 3 objects of 10 + 20 +
            // 40 = 70 bytes.
            Assert.Equal(3, state.GcStats[0].GenObjectCounts);
            Assert.Equal(70UL, state.GcStats[0].GenObjectsSizes);
            // Generation 2 holds only d, which lies at 0x2000.
            Assert.Equal(1, state.GcStats[2].GenObjectCounts);

            // Class 0 (a) refers to classes 1 (b) and 3 (d).
            HashSet(state.GetClassOutgoingRefs(0, out var outgoing), outgoing, 1u, 3u);
            ClassSummary summary;
            Assert.True(state.ClassMap.GetClassSummary(3, out summary));
            Assert.Equal(80UL, summary.TotalSize);
        }

        /// <summary>
        /// Asserts that the lookup succeeded and that the set holds exactly the expected ids, in
        /// any order.
        /// </summary>
        private static void HashSet(bool found, System.Collections.Generic.HashSet<uint> set, params uint[] expected)
        {
            Assert.True(found);
            Assert.Equal(expected, set.OrderBy(x => x).ToArray());
        }

        [Fact]
        public void LaterCallsReadOnlyNewSnapshots()
        {
            var target = MemoryDataWriter.CreateTarget(root, 1);
            var writer = new MemoryDataWriter(target.ProcessWorkingDir, 8);
            writer.AppendSnapshot(DateTime.Now);
            writer.AppendSnapshot(DateTime.Now);
            var processor = new FileProcessor();

            // Both appended snapshots are pending before the first read and none after it.
            Assert.True(processor.HasPendingSnapshots(target));
            Assert.Equal(2, processor.ProcessDataFiles(target).Count);
            Assert.False(processor.HasPendingSnapshots(target));

            // A call with nothing new to read throws an Exception instead of returning an empty
            // list.
            var error = Assert.Throws<Exception>(() => processor.ProcessDataFiles(target));
            Assert.Equal("Snapshot contains no data.", error.Message);

            writer.AppendSnapshot(DateTime.Now);
            // Only the third snapshot, appended after the last read, is returned.
            Assert.Single(processor.ProcessDataFiles(target));
        }

        [Fact]
        public void ACutMessageLeavesTheReadIncomplete()
        {
            var target = MemoryDataWriter.CreateTarget(root, 1);
            // An object-size message that claims more pairs than the file holds: only its count fits.
            new MemoryDataWriter(target.ProcessWorkingDir, 8).AppendSnapshot(DateTime.Now, new byte[] { (byte)MemoryProfilerMessageType.MT_ObjectSize, 1, 0 });
            var processor = new FileProcessor();
            processor.ProcessDataFiles(target);
            // The read stops inside the cut message, so FileReadComplete stays false.
            Assert.False(processor.FileReadComplete);
            Assert.True(processor.HasPendingSnapshots(target)); // the cut snapshot is read again
        }

        [Fact]
        public void AnUnknownMessageNamesTheOneBefore()
        {
            var target = MemoryDataWriter.CreateTarget(root, 1);
            // The object-size message is written in full, and the unknown byte 0xEE takes the
            // place of the GC-finished message.
            new MemoryDataWriter(target.ProcessWorkingDir, 4).AppendSnapshot(DateTime.Now, new byte[] { 0xEE }, afterObjectSize: true);
            var error = Assert.Throws<Exception>(() => new FileProcessor().ProcessDataFiles(target));
            Assert.Contains("(last MT_ObjectSize)", error.Message);
        }
    }
}
