/*
 * Writes the performance profiler's per-thread files by hand and checks how they are read back.
 * WriteCheckpoints writes four node records per checkpoint to nodes.dat, plus a header in
 * headers.dat giving that checkpoint's offset, length, id, time span and elapsed time.
 * CallTreeFileLoader is checked to merge checkpoints by function, skip a truncated header and keep
 * only checkpoints in a time range. An offline ProfiledTarget then reads a whole thread folder
 * with its thread.dat and method-list files, and the last test feeds node handles straight into
 * CallerTreeDataAggregator. Each test instance works in its own temp folder, which Dispose
 * removes.
 */
using System;
using System.IO;
using System.Linq;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Targets;
using Telerik.JustTrace.Api.Data.Performance;
using Xunit;
using Node = Telerik.JustTrace.Api.Data.CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode;

namespace Profiler.Tests.Part025
{
    /// <summary>
    /// A thread's performance data as the profiler writes it: node records per checkpoint in
    /// nodes.dat and one checkpoint header each in headers.dat.
    /// </summary>
    public class CallTreeTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "jt-calltree-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Fixed UTC base time; checkpoint k spans T0 + (k−1) minutes to T0 + k minutes.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2022, 3, 4, 5, 0, 0, DateTimeKind.Utc);

        public CallTreeTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        private static Node MakeNode(uint parent, uint firstChild, uint nextSibling, uint function, uint hits, uint total)
        {
            // Links equal to the node's own id mean "none".
            return new Node { ParentId = parent, FirstChildId = firstChild, NextSiblingId = nextSibling, NextFunctionId = 0, FunctionId = function, HitCount = hits, Total = total, PathHash = function };
        }

        /// <summary>
        /// Checkpoint k: root 0 → Main(10) → { Work(20), Io(30) }, hits scaled by k.
        /// </summary>
        private static void WriteCheckpoints(string dir, int count)
        {
            using (var nodes = new BinaryWriter(File.Create(Path.Combine(dir, "nodes.dat"))))
            using (var headers = new BinaryWriter(File.Create(Path.Combine(dir, "headers.dat"))))
            {
                var nodeWriter = new CompatibleWriter<Node>();
                var headerWriter = new CompatibleWriter<HeaderInfo._HeaderInfo>();
                File.WriteAllBytes(Path.Combine(dir, "methodIndex.dat"), new byte[0]);
                for (uint k = 1; k <= count; k++)
                {
                    // The header records where this checkpoint's nodes start and how many bytes
                    // they take, so the reader can find them in nodes.dat.
                    long offset = nodes.BaseStream.Position;
                    // Node ids are positions within the checkpoint: 0 root, 1 Main (function 10),
                    // 2 Work (20), 3 Io (30). Work's next sibling is Io (3); every other link that
                    // equals its node's own id means none.
                    nodeWriter.WriteObject(nodes, MakeNode(0, 1, 0, 0, 0, 0));
                    // With k = 2: Main 2 hits and total 200, Work 4 hits and 120, Io 6 hits and
                    // 60.
                    nodeWriter.WriteObject(nodes, MakeNode(0, 2, 1, 10, k, 100 * k));
                    nodeWriter.WriteObject(nodes, MakeNode(1, 2, 3, 20, 2 * k, 60 * k));
                    nodeWriter.WriteObject(nodes, MakeNode(1, 3, 3, 30, 3 * k, 30 * k));
                    nodes.Flush();
                    // Checkpoint k gets SnapshotId k, TimeElapsed 1000·k, and start and end times
                    // as UTC file times.
                    headerWriter.WriteObject(headers, new HeaderInfo._HeaderInfo
                    {
                        Offset = offset, Length = nodes.BaseStream.Position - offset, SnapshotId = (int)k,
                        TimeCheckpointStarted = T0.AddMinutes(k - 1).ToFileTimeUtc(), Timestamp = T0.AddMinutes(k).ToFileTimeUtc(),
                        TimeElapsed = 1000 * k
                    });
                }
            }
        }

        [Fact]
        public void CheckpointsMergeIntoOneTreeByFunction()
        {
            WriteCheckpoints(dir, 2);
            using (var loader = CallTreeFileLoader.Create(ProfilerTypes.Tracing, null, null, dir, null, CompatibilitySchema.CurrentSchemaVersion))
            {
                var root = loader.GetRoot();
                var main = root.Children.Single();
                Assert.Equal(10u, main.Node.FunctionId);
                Assert.Equal(3u, ((CallTreeNode.PerformanceCallTreeNode)main.Node).HitCount); // 1 + 2
                var children = main.Children.OrderBy(c => c.Node.FunctionId).ToArray();
                Assert.Equal(new uint[] { 20, 30 }, children.Select(c => c.Node.FunctionId).ToArray());
                // Io's hits over two checkpoints: 3·1 + 3·2 = 9.
                Assert.Equal(9u, ((CallTreeNode.PerformanceCallTreeNode)children[1].Node).HitCount);
                Assert.Equal(10u, children[0].Parent.Node.FunctionId);
                // 2000 is the last checkpoint's TimeElapsed (1000·2), not the sum 3000.
                Assert.Equal(2000L, loader.TimeElapsed);
            }
        }

        [Fact]
        public void AHeaderStillBeingWrittenIsLeftOut()
        {
            WriteCheckpoints(dir, 2);
            // Three stray bytes, less than one header record, as if a header were still being
            // written; both complete checkpoints are still read, giving Main 1 + 2 = 3 hits.
            using (var headers = new FileStream(Path.Combine(dir, "headers.dat"), FileMode.Append))
                headers.Write(new byte[3], 0, 3);
            using (var loader = CallTreeFileLoader.Create(ProfilerTypes.Tracing, null, null, dir, null, CompatibilitySchema.CurrentSchemaVersion))
                Assert.Equal(3u, ((CallTreeNode.PerformanceCallTreeNode)loader.GetRoot().Children.Single().Node).HitCount);
        }

        [Fact]
        public void ATimeRangeKeepsOnlyItsCheckpoints()
        {
            WriteCheckpoints(dir, 3);
            // The second checkpoint runs from T0+1min to T0+2min.
            using (var loader = CallTreeFileLoader.Create(ProfilerTypes.Sampling, T0.AddSeconds(90), T0.AddSeconds(100), dir, null, CompatibilitySchema.CurrentSchemaVersion))
            {
                // Of the three checkpoints only k = 2 overlaps T0+90s to T0+100s, so Main shows
                // its 2 hits and TimeElapsed is that checkpoint's 2000.
                var main = loader.GetRoot().Children.Single();
                Assert.Equal(2u, ((CallTreeNode.PerformanceCallTreeNode)main.Node).HitCount);
                Assert.Equal(2000L, loader.TimeElapsed);
            }
            // The workstation profiler type is rejected by the loader with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => CallTreeFileLoader.Create(ProfilerTypes.Workstation, null, null, dir, null, CompatibilitySchema.CurrentSchemaVersion));
        }

        [Fact]
        public void TracingSnapshotReadsEachThreadFolderInTheRange()
        {
            var config = new SessionConfiguration { WorkingDirectory = dir, ProfilerGuid = ProfilerFactory.TracingProfilerGuid, IsOffline = true };
            // Offline target for process 77 under the working folder; thread folders are created
            // inside its ProcessWorkingDir once it is initialised.
            var target = new ProfiledTarget(config, new OfflineTarget(new OfflineTargetInfo { ProcessId = 77 }), true);
            target.InitializeAfterTargetStart();
            string thread = Path.Combine(target.ProcessWorkingDir, "5");
            Directory.CreateDirectory(thread);
            // A folder whose name is not a thread id sits beside thread 5; the snapshot is
            // expected to hold a single thread, so this folder is skipped.
            Directory.CreateDirectory(Path.Combine(target.ProcessWorkingDir, "not-a-thread"));
            WriteCheckpoints(thread, 2);
            using (var w = new BinaryWriter(File.Create(Path.Combine(thread, "thread.dat"))))
                new ThreadContextState(5, T0.ToFileTimeUtc(), T0.AddMinutes(2).ToFileTimeUtc(), 1, 0, ThreadContextStateFlags.None, "worker").Serialize(w);
            using (var methods = new BinaryWriter(File.Create(Path.Combine(thread, "methods.dat"))))
            using (var headers = new BinaryWriter(File.Create(Path.Combine(thread, "methodHeaders.dat"))))
            {
                var entryWriter = new CompatibleWriter<MethodListEntry._MethodListEntry>();
                var headerWriter = new CompatibleWriter<MethodListHeader>();
                for (int k = 1; k <= 2; k++)
                {
                    long offset = methods.BaseStream.Position;
                    // Method list for checkpoint k: one entry for function 10 with k hits, so the
                    // two lists together hold 1 + 2 = 3 hits.
                    entryWriter.WriteObject(methods, new MethodListEntry._MethodListEntry { FunctionId = 10, OwnTime = 5 * k, HitCount = (uint)k, TotalTime = 50 * k });
                    // Each method-list header gets its offset, an entry count of 1, and times
                    // matching checkpoint k.
                    headerWriter.WriteObject(headers, new MethodListHeader(offset, 1, T0.AddMinutes(k).ToFileTimeUtc(), T0.AddMinutes(k - 1).ToFileTimeUtc()));
                }
            }

            var profiler = (PerformanceProfilerBase)target.DefaultProfiler;
            Assert.False(profiler.HasPendingSnapshots());
            var all = profiler.GetSnapshot().Single().Threads.Single();
            Assert.Equal("worker", all.Name);
            Assert.Equal(3u, ((CallTreeNode.PerformanceCallTreeNode)all.Tree.Children.Single().Node).HitCount);
            Assert.Equal(3u, all.MethodList.Single().HitCount);

            // The range is given in local time; only checkpoint 2 falls inside it, so function 10
            // shows that checkpoint's 2 hits.
            var second = profiler.GetSnapshot(T0.AddSeconds(90).ToLocalTime(), T0.AddSeconds(100).ToLocalTime()).Threads.Single();
            Assert.Equal(2u, second.MethodList.Single().HitCount);
            // A start later than the end is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => profiler.GetSnapshot(T0.AddMinutes(1), T0));
        }

        private static PerformanceCallTreeNodeFileHandle Handle(uint nodeId, uint parentId, uint function, long total)
        {
            // All handles share one header with SnapshotId 1 and differ only in node id, parent,
            // function and total.
            var header = new HeaderInfo(new HeaderInfo._HeaderInfo { SnapshotId = 1 });
            return new PerformanceCallTreeNodeFileHandle { HeaderInfo = header, Node = new CallTreeNode.PerformanceCallTreeNode(function) { NodeId = nodeId, ParentId = parentId, Total = total } };
        }

        [Fact]
        public void CallerTreesCollectOnlyRegisteredFunctionsPerNode()
        {
            // Only functions registered with AddFunction are collected; each group maps a node
            // handle to that node's accumulated own and total time.
            var aggregator = new CallerTreeDataAggregator();
            aggregator.AddFunction(10);
            aggregator.AddCallTree(Handle(4, 1, 99, 50), 5, 50, false); // not registered
            aggregator.AddCallTree(Handle(4, 1, 10, 50), 5, 50, false);
            aggregator.AddCallTree(Handle(4, 1, 10, 50), 7, 60, false); // same node again: own time adds up
            var top = Handle(2, 1, 10, 300);
            var inner = Handle(6, 4, 10, 40);
            inner.Node.RecursiveParent = top;
            aggregator.AddCallTree(inner, 3, 40, true);              // recursion: credited to the outermost call

            var groups = aggregator.FunctionGroups;
            Assert.False(groups.ContainsKey(99));
            // Node 4 collects own time 5 + 7 = 12, but its total is 60, the later call's value,
            // not 50 + 60. Node 2, the recursive parent, gets the inner call's own time 3 and
            // keeps its own total of 300.
            var byNode = groups[10].ToDictionary(p => p.Key.Node.NodeId, p => p.Value);
            Assert.Equal(new uint[] { 2, 4 }, byNode.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(12L, byNode[4].OwnTime);
            Assert.Equal(60L, byNode[4].TotalTime);
            Assert.Equal(3L, byNode[2].OwnTime);
            Assert.Equal(300L, byNode[2].TotalTime);
        }
    }
}
