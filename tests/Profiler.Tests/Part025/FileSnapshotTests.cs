/*
 * Tests saving a memory snapshot to a package file and opening it again. LoadMemorySnapshot writes
 * one snapshot's data files for a fake process, loads them and wraps the loader in a
 * CompositeSnapshot. Save runs the save worker and waits for its Completed event to get the single
 * file name. The tests then read the session info from the package, unzip it and open the folder,
 * or plant bad data first and expect SnapshotLoadingFailedException. Each test instance has its
 * own root folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Utilities;
using Xunit;

namespace Profiler.Tests.Part025
{
    public class FileSnapshotTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "jt-file-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private CompositeSnapshot LoadMemorySnapshot(Guid profilerGuid)
        {
            // Process id 4242 is reused in SessionInfo and ProcessSnapshot, so the saved package
            // gets a per-process folder named 4242, which the refusal test writes into.
            var target = MemoryDataWriter.CreateTarget(Path.Combine(root, "work"), 4242);
            new MemoryDataWriter(target.ProcessWorkingDir, 8).AppendSnapshot(new DateTime(2024, 1, 2, 3, 4, 5));
            // Single asserts that the processor found exactly one set of data files, the set just
            // written.
            var loader = new FileProcessor().ProcessDataFiles(target).Single();
            // Gives the worker a file to use as LiveDataFileName in Save.
            File.WriteAllText(Path.Combine(root, "livedata.dat"), "live");

            var info = new SessionInfo { ProcessId = 4242, ProcessName = "demo", TitleName = "Demo", SessionId = Guid.NewGuid(), ProfilerGuid = profilerGuid, StartTime = new DateTime(2024, 1, 2) };
            // The composite takes the loader's timestamp, which the open test later expects to
            // match the time the snapshot was appended with.
            var composite = new CompositeSnapshot(SnapshotType.Memory, Guid.NewGuid(), info, loader.Timestamp);
            composite.Add(new ProcessSnapshot(4242, loader.Timestamp, new ProcessMetadata(4242), loader, null) { ProcessName = "demo", Title = "Demo" });
            return composite;
        }

        private string Save(CompositeSnapshot composite)
        {
            var worker = FileSnapshotUtility.SaveFileSnapshot(root, composite, null);
            worker.LiveDataFileName = Path.Combine(root, "livedata.dat");
            string[] saved = null;
            using (var done = new ManualResetEvent(false))
            {
                // The saved names come back through the event, possibly on another thread; WaitOne
                // fails the test instead of hanging if saving takes more than a minute.
                worker.Completed += (s, e) => { saved = e.Filenames; done.Set(); };
                worker.Start();
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
            }
            // Single asserts that the worker produced exactly one file.
            return saved.Single();
        }

        [Fact]
        public void SavedMemorySnapshotOpensWithItsData()
        {
            var file = Save(LoadMemorySnapshot(ProfilerFactory.MemoryProfilerGuid));
            Assert.EndsWith(".jtm", file);

            // Session info is read from the package file itself, before anything is unzipped.
            var info = FileSnapshotUtility.GetSnapshotSessionInfo(file);
            Assert.Equal("demo", info.ProcessName);
            Assert.Equal(ProfilerFactory.MemoryProfilerGuid, info.ProfilerGuid);

            string dir = Path.Combine(root, "open");
            // OpenFileSnapshot takes a folder, so the package is unzipped first.
            PackageUtils.UnzipPackage(file, dir);
            var opened = FileSnapshotUtility.OpenFileSnapshot(dir, info);
            var process = (ProcessSnapshot)opened.Snapshots.Single();
            Assert.Equal(4242, process.ProcessId);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), opened.Timestamp);

            // Each value checked below comes from the data MemoryDataWriter appended, so these
            // assertions follow that writer's content.
            var state = process.MemoryState;
            Assert.Equal(150UL, state.TotalSize);
            Assert.Equal("Demo.D", state.ClassMap.GetClassName(state.ObjectGraph.GetVertexType(3)));
            Assert.Equal(0u, state.ObjectGraph.GetVertexDominator(2));
            Assert.Equal(1, state.GcStats[2].GenObjectCounts);
            Assert.Equal("Demo", process.DataLoader.AssemblyMap.Assemblies.Single().Name);
        }

        [Theory]
        [InlineData("process.dat")]
        [InlineData("dataLoader.dat")]
        public void SnapshotPartNamingAnotherTypeIsRefused(string part)
        {
            var file = Save(LoadMemorySnapshot(ProfilerFactory.MemoryProfilerGuid));
            var info = FileSnapshotUtility.GetSnapshotSessionInfo(file);
            string dir = Path.Combine(root, "open");
            PackageUtils.UnzipPackage(file, dir);
            // Replaces one part in the process folder with a BinaryFormatter-serialized FileInfo;
            // opening must refuse the foreign type, wrapping a SerializationException as the base
            // exception.
            using (var stream = File.Create(Path.Combine(dir, "4242", part)))
                new BinaryFormatter().Serialize(stream, new FileInfo(file));
            var e = Assert.Throws<SnapshotLoadingFailedException>(() => FileSnapshotUtility.OpenFileSnapshot(dir, info));
            Assert.IsType<SerializationException>(e.GetBaseException());
        }

        [Fact]
        public void OnlyMemorySnapshotsOpenAndBrokenDataFailsToLoad()
        {
            var info = new SessionInfo { ProfilerGuid = ProfilerFactory.SamplingProfilerGuid };
            // Only memory profiler sessions can be opened; a sampling profiler guid is refused
            // with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => FileSnapshotUtility.OpenFileSnapshot(root, info));

            string dir = Path.Combine(root, "broken");
            // A process folder named 7 whose process.dat holds plain text makes opening fail with
            // the wrapped loading exception.
            Directory.CreateDirectory(Path.Combine(dir, "7"));
            File.WriteAllText(Path.Combine(dir, "7", "process.dat"), "not a snapshot");
            info.ProfilerGuid = ProfilerFactory.MemoryProfilerGuid;
            Assert.Throws<SnapshotLoadingFailedException>(() => FileSnapshotUtility.OpenFileSnapshot(dir, info));

            // A .jtm that is not a zip makes reading its session info fail the same way.
            File.WriteAllText(Path.Combine(root, "corrupt.jtm"), "not a zip");
            Assert.Throws<SnapshotLoadingFailedException>(() => FileSnapshotUtility.GetSnapshotSessionInfo(Path.Combine(root, "corrupt.jtm")));
        }
    }
}
