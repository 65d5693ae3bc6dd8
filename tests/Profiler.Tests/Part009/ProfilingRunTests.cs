/*
 * Drives whole profiling runs against a profilee process started under mono and checks what
 * reaches both sides: session events, snapshots, command results and the profiler.log under the
 * session's working folder. Some tests open a full session (a memory session, or the local
 * PerformanceSession for sampling and tracing) and wait for the target report through
 * OpenAndWaitForReport. Others host a ProfilerControllerService directly and start the target
 * themselves. Every reported process id goes into profilees so Dispose can kill leftover mono
 * processes before it removes the per-instance work and saved folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Data.SavedSession;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Controller;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Session.Targets;
using Telerik.JustTrace.Api.WCFCommandService;
using Xunit;
using Xunit.Abstractions;

namespace Profiler.Tests.Part009
{
    /// <summary>
    /// Profiling runs here: the session starts the profilee stand-in (stubs/profiler), whose
    /// command server relays the session's commands to its profiler.
    /// </summary>
    public class ProfilingRunTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every event and process wait; a timed-out WaitOne returns false and
        /// fails the surrounding assertion instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Per-instance session working folder with a fresh GUID in its name, so separate runs do
        /// not share profiler logs.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "jt-009-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Destination for SaveSession in the sampling test; only that test creates it.
        /// </summary>
        private readonly string saved = Path.Combine(Path.GetTempPath(), "jt-009-saved-" + Guid.NewGuid().ToString("N"));
        private readonly ITestOutputHelper output;

        public ProfilingRunTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>
        /// Process ids reported during a test, for Dispose to clean up; a test that fails before
        /// its report adds nothing.
        /// </summary>
        private readonly System.Collections.Generic.List<int> profilees = new System.Collections.Generic.List<int>();

        public void Dispose()
        {
            foreach (var pid in profilees)
            {
                // A process is killed only if its id still names a mono process, so an id now used
                // by another program is left alone; lookups of ids that no longer exist throw and
                // are ignored.
                try { var p = Process.GetProcessById(pid); if (p.ProcessName.StartsWith("mono")) p.Kill(); } catch (Exception) { }
            }

            foreach (var dir in new[] { work, saved })
            {
                // Either folder may never have been created, so a missing directory is not treated
                // as an error.
                try { Directory.Delete(dir, true); } catch (DirectoryNotFoundException) { }
            }
        }

        /// <summary>
        /// A caller's session for the performance profilers: Enable and Disable go to them.
        /// </summary>
        private class PerformanceSession : ProfilerSessionBase
        {
            public PerformanceSession(TargetInfoBase target, SessionConfiguration config) : base(target, config)
            {
                this.TargetFactory = new TargetFactory(this);
            }

            protected override SnapshotType DefaultSnapshotType
            {
                // The sampling GUID gives Sampling snapshots; any other GUID, tracing or
                // workstation, gives Tracing.
                get { return this.Config.ProfilerGuid == ProfilerFactory.SamplingProfilerGuid ? SnapshotType.Sampling : SnapshotType.Tracing; }
            }

            /// <summary>
            /// Enable and Disable return the controller service's result unchanged; the tests
            /// expect 0.
            /// </summary>
            public override int Enable() { return this.ProfilerControllerService.EnableProfiler(); }
            /// <summary>
            /// The process id is ignored, so enabling one process behaves exactly like Enable().
            /// </summary>
            public override int Enable(int processId) { return this.Enable(); }
            public override int Disable() { return this.ProfilerControllerService.DisableProfiler(); }
            protected override void CleanupProfiler() { }
        }

        /// <summary>
        /// Each call gets a new session id and a free controller endpoint, but every configuration
        /// in one test instance shares the same work folder.
        /// </summary>
        private SessionConfiguration Config(Guid profilerGuid)
        {
            return new SessionConfiguration
            {
                ProfilerGuid = profilerGuid,
                SessionId = Guid.NewGuid(),
                ControllerSvcEndPoint = NetworkHelper.GetAvailableEndPoint(),
                WorkingDirectory = work,
            };
        }

        /// <summary>
        /// Runs the profilee executable under mono with options appended to its command line, e.g.
        /// "--objects 40" in the memory run.
        /// </summary>
        private static NewTargetInfo Profilee(string options)
        {
            return new NewTargetInfo
            {
                Filename = "mono",
                Arguments = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProfileeStandIn.exe") + " " + options,
                Machine = MachineInfo.LocalMachine,
            };
        }

        private static string ProfilerLog(SessionConfiguration config, int pid)
        {
            // The log sits in a per-process folder named from the pid and the session GUID in "B"
            // format (braces), e.g. pid 1234 gives "1234_{...}/profiler.log".
            var file = Path.Combine(config.WorkingDirectory, pid + "_" + config.SessionId.ToString("B"), "profiler.log");
            // A missing log yields an empty string, so Contains checks fail as assertions rather
            // than with an I/O exception.
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        private void Print(ISnapshot snapshot)
        {
            // The casts expect a CompositeSnapshot made of ProcessSnapshots; any other shape
            // throws InvalidCastException.
            foreach (ProcessSnapshot process in ((CompositeSnapshot)snapshot).Snapshots)
            {
                var memory = process.MemoryState;
                output.WriteLine("Memory snapshot of process {0} at {1}: {2} bytes", process.ProcessId, process.Timestamp, memory.TotalSize);
                // Writes each class's instance count, total size and retained size to the test
                // output for diagnosis only; nothing here is asserted.
                foreach (var classId in memory.ClassMap.ClassIds)
                {
                    ClassSummary summary;
                    memory.ClassMap.GetClassSummary(classId, out summary);
                    output.WriteLine("  {0,-30} {1,6} objects {2,8} bytes {3,8} retained", memory.ClassMap.GetClassName(classId),
                        summary.InstancesCount, summary.TotalSize, summary.RetainedSize);
                }
            }
        }

        private static ClassSummary Summary(ISnapshot snapshot, string className)
        {
            // Single() requires exactly one process in the snapshot and exactly one class with the
            // given name, otherwise InvalidOperationException fails the test.
            var memory = ((ProcessSnapshot)((CompositeSnapshot)snapshot).Snapshots.Single()).MemoryState;
            ClassSummary summary;
            memory.ClassMap.GetClassSummary(memory.ClassMap.ClassIds.Single(id => memory.ClassMap.GetClassName(id) == className), out summary);
            return summary;
        }

        /// <summary>
        /// Opens the session and waits for its profilee's report; returns the profilee's id.
        /// </summary>
        private int OpenAndWaitForReport(ProfilerSessionBase session)
        {
            using (var reported = new ManualResetEvent(false))
            {
                // Subscribed before Open, so a report raised while Open is still running is not
                // missed.
                session.TargetReported += (s, e) => reported.Set();
                Assert.True(session.Open());
                Assert.True(reported.WaitOne(Wait));
            }

            // Single() throws unless the session holds exactly one target process.
            int pid = session.TargetProcesses.Single().Target.ProcessId;
            // Recorded at once so Dispose can kill the profilee even if a later assertion fails.
            profilees.Add(pid);
            return pid;
        }

        [Fact]
        public void MemoryRun_ReportsEnablesDisablesAndSnapshotsTheProfilee()
        {
            TestThread.LeaveSyncContext();
            var config = Config(ProfilerFactory.MemoryProfilerGuid);
            using (var session = new MemoryProfilerSession(Profilee("--objects 40"), config))
            {
                int pid = OpenAndWaitForReport(session);
                // The enable and disable results are only printed; this test asserts on the
                // snapshot and the log.
                output.WriteLine("Profiling process {0}; enable: {1}, disable: {2}", pid, session.Enable(), session.Disable());

                var snapshot = session.GetSnapshot(GetSnapshotOptions.None, -1);

                Print(snapshot);
                var items = Summary(snapshot, "ProfileeStandIn.Item");
                // With --objects 40, forty Item instances at 32 bytes each give 40 × 32 = 1280
                // bytes in total.
                Assert.Equal(40u, items.InstancesCount);
                Assert.Equal(40u * 32, items.TotalSize);
                // The profiler's own log must show the object count it saw for GetSnapshot(False).
                Assert.Contains("GetSnapshot(False): 121 objects", ProfilerLog(config, pid));
                session.Close();
            }
        }

        [Fact]
        public void ProfileeMadeSnapshot_ReachesTheSession_AndTerminateEndsTheRun()
        {
            TestThread.LeaveSyncContext();
            var config = Config(ProfilerFactory.MemoryProfilerGuid);
            using (var session = new MemoryProfilerSession(Profilee("--objects 7 --self-snapshot 1000"), config))
            using (var created = new ManualResetEvent(false))
            using (var closed = new ManualResetEvent(false))
            {
                SnapshotCreatedEventArgs first = null;
                // Only the first SnapshotCreated is kept and signalled; later ones are ignored.
                session.SnapshotCreated += (s, e) => { if (first == null) { first = e; created.Set(); } };
                session.Closed += (s, e) => closed.Set();
                Assert.True(session.Open());

                Assert.True(created.WaitOne(Wait));
                // The snapshot event carries the process id, so it is recorded here in place of
                // OpenAndWaitForReport.
                profilees.Add(first.ProcessId);
                Assert.Null(first.Error);

                // Terminate takes a last snapshot and ends the run; the Closed event awaited below
                // confirms the end.
                var last = session.GetSnapshot(GetSnapshotOptions.Terminate, -1);
                Assert.Equal(7u, Summary(last, "ProfileeStandIn.Item").InstancesCount);
                Assert.True(closed.WaitOne(Wait));
            }
        }

        [Theory]
        [InlineData("sampling", "EnableSampling", "DisableSampling")]
        [InlineData("tracing", "EnableTrace", "DisableTrace")]
        [InlineData("workstation", "Enable", "Disable")]
        public void ProfilerRelays_CarryTheControllersCommandsToTheProfilee(string kind, string enable, string disable)
        {
            TestThread.LeaveSyncContext();
            // Maps the theory's kind to a profiler GUID; anything other than sampling or tracing
            // selects the workstation profiler.
            var guid = kind == "sampling" ? ProfilerFactory.SamplingProfilerGuid
                : kind == "tracing" ? ProfilerFactory.TracingProfilerGuid : ProfilerFactory.WorkstationProfilerGuid;
            var config = Config(guid);
            // Created here because no session exists in this test to prepare the folder the
            // profilee's log goes under.
            Directory.CreateDirectory(work);
            using (var controller = new ProfilerControllerService(config, new Uri(config.ControllerSvcEndPoint), DefaultProfilerControllerFactory.Instance))
            using (var reported = new ManualResetEvent(false))
            {
                int pid = 0;
                // The id is copied out before Set, so it can be read once the wait returns.
                controller.TargetReported += (s, e) => { pid = e.ProcessId; reported.Set(); };
                var target = new LocalNewApplicationTarget(null, Profilee(string.Empty), config);
                Assert.True(target.Start());
                Assert.True(reported.WaitOne(Wait));
                profilees.Add(pid);

                // Each command travels through the profilee's command server to its profiler; the
                // log lines checked below show which profiler-specific call each kind received.
                Assert.Equal(0, controller.EnableProfiler());
                Assert.Equal(0, controller.DisableProfiler());
                int errors, successes;
                // Only the sampling run asks for a snapshot, and one success means its single
                // profilee answered. The log must then show SendProfiledInformation, which must be
                // absent for the other kinds.
                if (kind == "sampling")
                {
                    controller.GetSnapshot(false, out errors, out successes);
                    Assert.Equal(1, successes);
                }

                Assert.Equal(0, controller.InduceGC());

                var log = ProfilerLog(config, pid);
                output.WriteLine(log);
                Assert.Contains(enable + " #1 -> 0 (profiling on)", log);
                Assert.Contains(disable + " #1 -> 0 (profiling off)", log);
                Assert.Contains("InduceGC #1", log);
                Assert.Equal(kind == "sampling", log.Contains("SendProfiledInformation #1"));
                // Stops the profilee before the controller is disposed; if an assertion fails
                // first, Dispose still kills it.
                target.Stop();
            }
        }

        /// <summary>
        /// The default factory, keeping the command server address each subscriber gave.
        /// </summary>
        private class RecordingFactory : IProfilerControllerFactory
        {
            /// <summary>
            /// Overwritten on each CreateController call, so it holds the last address; with one
            /// profilee that is its command server.
            /// </summary>
            public Uri Address;

            public IController CreateController(SessionConfiguration config, Uri serverAddress)
            {
                Address = serverAddress;
                // Delegates to the default factory, so the controller behaves as it does in the
                // other tests.
                return DefaultProfilerControllerFactory.Instance.CreateController(config, serverAddress);
            }
        }

        [Fact]
        public void Close_OverWcf_EndsTheProfilee()
        {
            TestThread.LeaveSyncContext();
            var config = Config(ProfilerFactory.MemoryProfilerGuid);
            Directory.CreateDirectory(work);
            var factory = new RecordingFactory();
            using (var controller = new ProfilerControllerService(config, new Uri(config.ControllerSvcEndPoint), factory))
            using (var reported = new ManualResetEvent(false))
            {
                int pid = 0;
                controller.TargetReported += (s, e) => { pid = e.ProcessId; reported.Set(); };
                Assert.True(new LocalNewApplicationTarget(null, Profilee(string.Empty), config).Start());
                Assert.True(reported.WaitOne(Wait));
                profilees.Add(pid);

                // Reaches the profilee's memory command server directly over WCF at the recorded
                // address, bypassing any session.
                using (var client = new MemoryCommandServerClient(BindingFactory.CreateBinding(), new EndpointAddress(factory.Address)))
                {
                    Assert.Equal(0, client.CloseMemoryCommandServer());
                }

                // The profilee must exit on its own within Wait; the subscriber count and the log
                // line then confirm it unsubscribed and logged why it exited.
                Assert.True(Process.GetProcessById(pid).WaitForExit((int)Wait.TotalMilliseconds));
                Assert.Equal(0, CommandServerTests.Subscribers(controller));
                Assert.Contains("command server closed, exiting", ProfilerLog(config, pid));
            }
        }

        [Fact]
        public void Close_ReportsTheProfileesEndBeforeReturning()
        {
            TestThread.LeaveSyncContext();
            using (var session = new MemoryProfilerSession(Profilee(string.Empty), Config(ProfilerFactory.MemoryProfilerGuid)))
            {
                OpenAndWaitForReport(session);
                var target = session.TargetProcesses.Single().Target;
                bool stopped = false;
                // Close is expected to raise Stopped synchronously, before it returns.
                target.Stopped += (s, e) => stopped = true;
                // Reported later, the end would reach a session whose folder Dispose has removed. The
                // process's own exit callback locks it, so holding it leaves the report to Close alone.
                lock (target.Process)
                {
                    session.Close();
                    Assert.True(stopped);
                }
            }
        }

        [Fact]
        public void AttachedTracingRun_IsEnabledOnReport_AndStaysDisabled()
        {
            TestThread.LeaveSyncContext();
            var config = Config(ProfilerFactory.TracingProfilerGuid);
            // Marks the profiler as attached; Enable is never called, so the EnableTrace line in
            // the log can only come from the report itself.
            config.Flags = JustTraceStartFlags.IsProfilerAttached;
            using (var session = new PerformanceSession(Profilee(string.Empty), config))
            {
                int pid = OpenAndWaitForReport(session);
                Assert.Equal(0, session.Disable());
                Thread.Sleep(6000); // longer than the command server's ping period

                var log = ProfilerLog(config, pid);
                output.WriteLine(log);
                // Exactly these two Trace lines, in this order: another enable after the ping
                // period would add a line and fail the comparison.
                Assert.Equal(new[] { "EnableTrace #1 -> 0 (profiling on)", "DisableTrace #1 -> 0 (profiling off)" },
                    log.Split('\n').Select(l => l.Trim()).Where(l => l.Contains("Trace #")));
                session.Close();
            }
        }

        [Fact]
        public void SamplingRun_ReportsEnablesDisables_IsSavedAndLoadsBack()
        {
            TestThread.LeaveSyncContext();
            var config = Config(ProfilerFactory.SamplingProfilerGuid);
            // Declared outside the using blocks because the saved file names are needed after the
            // session is closed.
            SessionSavedEventArgs result = null;
            using (var session = new PerformanceSession(Profilee(string.Empty), config))
            using (var completed = new ManualResetEvent(false))
            {
                OpenAndWaitForReport(session);
                Assert.Equal(0, session.Enable());
                Assert.Equal(0, session.Disable());

                Directory.CreateDirectory(saved);
                // SaveSession returns a worker; Completed is subscribed before Start so a quick
                // completion is not lost.
                var worker = SavedSessionUtility.SaveSession(saved, session);
                worker.Completed += (s, e) => { result = e; completed.Set(); };
                worker.Start();
                Assert.True(completed.WaitOne(Wait));
                // A null Exception means the save succeeded, and Filenames then names the file to
                // load back.
                Assert.Null(result.Exception);
                session.Close();
            }

            // The reloading session is offline and carries only the profiler GUID; its id,
            // profiler and log are checked to come from the saved file.
            var loaded = new PerformanceSession(new OfflineTargetInfo { Machine = MachineInfo.LocalMachine },
                new SessionConfiguration { ProfilerGuid = ProfilerFactory.SamplingProfilerGuid, IsOffline = true });
            // Unpacks into a "loaded" folder under saved; Single() requires the save to have
            // produced exactly one file.
            SavedSessionUtility.LoadSession(loaded, Path.Combine(saved, "loaded"), result.Filenames.Single());
            var target = loaded.TargetProcesses.Single();
            Assert.Equal(config.SessionId, loaded.Id);
            Assert.IsType<SamplingProfiler>(target.DefaultProfiler);
            // The profiler log is saved with the session, so the enable and disable lines are
            // found in the reloaded process folder.
            var log = File.ReadAllText(Path.Combine(target.ProcessWorkingDir, "profiler.log"));
            Assert.Contains("EnableSampling #1 -> 0 (profiling on)", log);
            Assert.Contains("DisableSampling #1 -> 0 (profiling off)", log);
        }
    }
}
