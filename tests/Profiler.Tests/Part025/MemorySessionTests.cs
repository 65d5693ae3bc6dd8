using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Controller;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Session.Targets;
using Xunit;

namespace Profiler.Tests.Part025
{
    /// <summary>
    /// A memory profiling session run here: the profilee is a plain process started by the
    /// session; the profiler's part (report, snapshot files) is played by the test through the
    /// session's controller service.
    /// </summary>
    public class MemorySessionTests : IDisposable
    {
        private readonly string work = Path.Combine(Path.GetTempPath(), "jt-run-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(work)) Directory.Delete(work, true);
        }

        /// <summary>
        /// The session deletes its working folder on a thread of its own.
        /// </summary>
        private static void DisposeAndWait(MemoryProfilerSession session)
        {
            session.Dispose();
            if (session.CleanupThread != null) session.CleanupThread.Join(TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Controllers for "net.pipe://localhost/profilee/{pid}": a snapshot request appends a
        /// snapshot to the process's data files; with terminate the process is killed after it.
        /// </summary>
        private class ProfilerPlayingFactory : IProfilerControllerFactory
        {
            public IController CreateController(SessionConfiguration config, Uri serverAddress)
            {
                int pid = int.Parse(serverAddress.Segments.Last());
                return new Playing(Path.Combine(config.WorkingDirectory, pid + "_" + config.SessionId.ToString("B")), pid);
            }
        }

        private class Playing : IController
        {
            private readonly string dir;
            private readonly int pid;
            public Playing(string dir, int pid) { this.dir = dir; this.pid = pid; }
            public int EnableProfiler() { return 0; }
            public int DisableProfiler() { return 0; }
            public int InduceGC() { return 0; }
            public int TerminateProcess() { return -1; }

            public int GetSnapshot(bool isTerminateProfilee)
            {
                new MemoryDataWriter(dir, 8).AppendSnapshot(DateTime.Now);
                if (isTerminateProfilee) Process.GetProcessById(pid).Kill();
                return 0;
            }
        }

        private MemoryProfilerSession NewSession()
        {
            var config = new SessionConfiguration
            {
                ProfilerGuid = ProfilerFactory.MemoryProfilerGuid,
                ControllerSvcEndPoint = NetworkHelper.GetAvailableEndPoint(),
                WorkingDirectory = work,
                ProfilerControllerFactory = new ProfilerPlayingFactory()
            };
            var target = new NewTargetInfo { Filename = "sleep", Arguments = "60", Caption = "sleeper", Machine = MachineInfo.LocalMachine };
            return new MemoryProfilerSession(target, config);
        }

        /// <summary>
        /// What the profiler does when it loads: creates its data files and subscribes.
        /// </summary>
        private static void Report(MemoryProfilerSession session, int pid)
        {
            var dir = Path.Combine(session.Config.WorkingDirectory, pid + "_" + session.Id.ToString("B"));
            Directory.CreateDirectory(dir);
            foreach (var name in new[] { "data.dat", "typestat.dat", "offset.dat" }) File.WriteAllBytes(Path.Combine(dir, name), new byte[0]);
            Assert.Equal(0, session.ProfilerControllerService.Subscribe("net.pipe://localhost/profilee/" + pid, pid, session.Id, session.Config.ProfilerGuid));
        }

        [Fact]
        public void AProfilingRunFromOpenToClose()
        {
            var session = NewSession();
            try
            {
                var created = new List<SnapshotCreatedEventArgs>();
                var started = new List<Guid>();
                session.SnapshotStarted += (s, e) => started.Add(e.Descriptor.SnapshotId);
                session.SnapshotCreated += (s, e) => created.Add(e);
                bool vetoed = false, closed = false;
                session.Closing += (s, e) => { vetoed = true; e.PreventClosing = true; };
                session.Closed += (s, e) => closed = true;

                Assert.True(session.Open());
                var profilee = ((LocalTargetBase)session.StartupTarget).Process;
                Assert.Equal("sleeper", session.StartupTarget.TitleName);
                Assert.Equal(session.Id.ToString("B"), EnvironmentOf(profilee.Id, SessionConfiguration.ProfilingSessionIdKey));

                // Asked before the profiler reported: no snapshot, the error travels in the event.
                Assert.Null(session.GetSnapshot(GetSnapshotOptions.None, -1));
                Assert.NotNull(created.Last().Error);

                Report(session, profilee.Id);
                Assert.True(session.IsTargetReported);
                var snapshot = (CompositeSnapshot)session.GetSnapshot(GetSnapshotOptions.None, -1);
                var process = (ProcessSnapshot)snapshot.Snapshots.Single();
                Assert.Equal("sleep", process.Title); // the reported process, found by its id
                Assert.Equal(150UL, process.MemoryState.TotalSize);
                Assert.Equal(started.Last(), created.Last().Descriptor.SnapshotId);
                Assert.Same(snapshot, created.Last().Descriptor.Snapshot);

                // A snapshot the profilee made itself is collected when it says so.
                new MemoryDataWriter(session.TargetProcesses.Single().ProcessWorkingDir, 8).AppendSnapshot(DateTime.Now);
                Assert.Equal(0u, session.ProfilerControllerService.MemorySnapshotCreated(profilee.Id));
                Assert.Equal(profilee.Id, created.Last().ProcessId);
                Assert.NotNull(created.Last().Descriptor.Snapshot);

                // Terminate: the profilee ends, the session asks whether to close; the veto holds.
                Assert.NotNull(session.GetSnapshot(GetSnapshotOptions.Terminate, -1));
                Assert.True(SpinWait.SpinUntil(() => vetoed, TimeSpan.FromSeconds(20)));
                Assert.False(closed);
                Assert.Null(session.EndTime);

                session.Close();
                Assert.True(closed);
                Assert.NotNull(session.EndTime);
            }
            finally
            {
                DisposeAndWait(session);
            }
        }

        [Fact]
        public void DisposeDeletesTheWorkingFolder()
        {
            var session = NewSession();
            Assert.True(Directory.Exists(work));
            session.Close();
            DisposeAndWait(session);
            Assert.False(Directory.Exists(work));
        }

        private static string EnvironmentOf(int pid, string name)
        {
            // Right after the start the child may not have run the program yet.
            SpinWait.SpinUntil(() => File.ReadAllText("/proc/" + pid + "/cmdline").StartsWith("sleep"), TimeSpan.FromSeconds(10));
            var entries = File.ReadAllText("/proc/" + pid + "/environ").Split('\0');
            return entries.Where(e => e.StartsWith(name + "=")).Select(e => e.Substring(name.Length + 1)).SingleOrDefault();
        }
    }
}
