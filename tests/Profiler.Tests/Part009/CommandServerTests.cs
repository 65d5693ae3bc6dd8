/*
 * Runs the profiler's WCF command server inside the test process against a real
 * ProfilerControllerService on a free endpoint. A TestProfiler records which commands reach it,
 * and the controller's events record the callbacks. Each test first leaves xunit's synchronization
 * context, builds a WCFCommandServer and configures a memory or sampling relay with a session id,
 * pid and controller endpoint. It then drives calls from the controller side or the server side.
 * The constructor clears WCFCommandServer's static profiler fields and two AppDomain data slots,
 * because these persist across tests in the domain; the close and watchdog tests put an
 * AutoResetEvent in one slot to see the server shut down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Controller;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.WCFCommandService;
using Telerik.JustTrace.CommandServer;
using Telerik.JustTrace.CommandServer.Interop;
using Xunit;
using IMemoryCommandServer = Telerik.JustTrace.CommandServer.Interop.IMemoryCommandServer;
using ISamplingCommandServer = Telerik.JustTrace.CommandServer.Interop.ISamplingCommandServer;
using ITracingCommandServer = Telerik.JustTrace.CommandServer.Interop.ITracingCommandServer;

namespace Profiler.Tests.Part009
{
    internal static class TestThread
    {
        /// <summary>
        /// A WCF host opened under xunit's context runs its calls on that context's few threads,
        /// which the test's own blocking calls may all hold (a hang on two cores): open them without.
        /// </summary>
        public static void LeaveSyncContext()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            // The command servers that earlier tests left keep timers that call dead endpoints;
            // enough pool threads keep the listeners' handshakes from waiting behind them.
            ThreadPool.SetMinThreads(64, 64);
        }
    }

    /// <summary>
    /// The command server in the test process, the way the profiler uses it: Config with a
    /// profiler of the test's, then the session's controllers send their commands over WCF.
    /// </summary>
    public class CommandServerTests : IDisposable
    {
        /// <summary>
        /// AppDomain data key for an AutoResetEvent that the close and watchdog tests expect the
        /// server to set on shutdown; with the slot empty, the tracing close answers 1.
        /// </summary>
        private const string AutoResetEventKey = "Telerik.JustTrace.CommandServer.AutoResetEventKey";

        /// <summary>
        /// Each instance gets an endpoint from GetAvailableEndPoint and a new session id;
        /// SamplingRelay changes ProfilerGuid before starting its controller.
        /// </summary>
        private readonly SessionConfiguration config = new SessionConfiguration
        {
            ProfilerGuid = ProfilerFactory.MemoryProfilerGuid,
            SessionId = Guid.NewGuid(),
            ControllerSvcEndPoint = NetworkHelper.GetAvailableEndPoint(),
        };

        /// <summary>
        /// The test's own pid is passed as the profiled process, so it stays alive for the whole
        /// test.
        /// </summary>
        private readonly int pid = Process.GetCurrentProcess().Id;

        public CommandServerTests()
        {
            // Static fields outlive a test instance; clearing them lets Relays_AnswerMinusOne see
            // no configured profiler.
            WCFCommandServer.performanceProfiler = null;
            WCFCommandServer.samplingProfiler = null;
            WCFCommandServer.memoryProfiler = null;
            WCFCommandServer.workstationProfiler = null;
            // Also empties the WCFCommandsKey slot so no earlier server's value is seen.
            AppDomain.CurrentDomain.SetData(WCFCommandServer.WCFCommandsKey, null);
            AppDomain.CurrentDomain.SetData(AutoResetEventKey, null);
        }

        public void Dispose()
        {
            // Empties the event slot so a server from a later test does not find this test's
            // event.
            AppDomain.CurrentDomain.SetData(AutoResetEventKey, null);
        }

        internal class TestProfiler : IMemoryProfiler, ISamplingProfiler
        {
            /// <summary>
            /// Calls in arrival order, compared as a whole sequence by the relay tests.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// Every method returns 0 as its result code.
            /// </summary>
            public int GetSnapshot(bool isTerminateProfilee) { Calls.Add("GetSnapshot(" + isTerminateProfilee + ")"); return 0; }
            public int InduceGC() { Calls.Add("InduceGC"); return 0; }
            public int EnableSampling() { Calls.Add("EnableSampling"); return 0; }
            public int DisableSampling() { Calls.Add("DisableSampling"); return 0; }
            public int SendProfiledInformation() { Calls.Add("SendProfiledInformation"); return 0; }
        }

        private ProfilerControllerService StartController()
        {
            // Built from the same config, so its endpoint and session id match what the relays are
            // given.
            return new ProfilerControllerService(config, new Uri(config.ControllerSvcEndPoint), DefaultProfilerControllerFactory.Instance);
        }

        /// <summary>
        /// The memory profilers subscribed to the controller, each asked for a snapshot.
        /// </summary>
        internal static int Subscribers(ProfilerControllerService controller)
        {
            int errors, successes;
            // Each subscribed profiler counts once, as an error or a success, so the sum is the
            // subscriber count. For a TestProfiler this also adds GetSnapshot(False) to its calls.
            controller.GetSnapshot(false, out errors, out successes);
            return errors + successes;
        }

        [Fact]
        public void MemoryRelay_SubscribesAndCarriesTheSessionsSnapshotRequestToTheProfiler()
        {
            TestThread.LeaveSyncContext();
            var profiler = new TestProfiler();
            using (var controller = StartController())
            {
                TargetReportedEventArgs reported = null;
                controller.TargetReported += (s, e) => reported = e;
                var server = new WCFCommandServer();
                string endPoint = null;

                // Returns 0 and fills endPoint with the relay's net.pipe address; TargetReported
                // fires during this call, since reported is read right after it.
                Assert.Equal(0, ((IMemoryCommandServer)server).ConfigWCFMemoryProfilerRelay(profiler, pid, config.SessionId, config.ControllerSvcEndPoint, ref endPoint));

                Assert.StartsWith("net.pipe://localhost/JustTrace/", endPoint);
                Assert.Equal(config.SessionId, reported.SessionId);
                Assert.Equal(pid, reported.ProcessId);
                Assert.Equal(ProfilerFactory.MemoryProfilerGuid, reported.ProfilerGuid);
                int errors, successes;
                // true here reaches the profiler as GetSnapshot(True).
                controller.GetSnapshot(true, out errors, out successes);
                Assert.Equal(1, successes);
                Assert.Equal(0, controller.InduceGC());
                Assert.Equal(new[] { "GetSnapshot(True)", "InduceGC" }, profiler.Calls);
            }
        }

        [Fact]
        public void SamplingRelay_CarriesEnableDisableAndFlush()
        {
            TestThread.LeaveSyncContext();
            // Set before StartController, so the controller is built for the sampling profiler.
            config.ProfilerGuid = ProfilerFactory.SamplingProfilerGuid;
            var profiler = new TestProfiler();
            using (var controller = StartController())
            {
                var server = new WCFCommandServer();
                string endPoint = null;
                Assert.Equal(0, ((ISamplingCommandServer)server).ConfigWCFSamplingProfilerRelay(profiler, pid, config.SessionId, config.ControllerSvcEndPoint, ref endPoint));

                Assert.Equal(0, controller.EnableProfiler());
                Assert.Equal(0, controller.DisableProfiler());
                int errors, successes;
                // For the sampling relay, a snapshot request reaches the profiler as
                // SendProfiledInformation.
                controller.GetSnapshot(false, out errors, out successes);

                Assert.Equal(new[] { "EnableSampling", "DisableSampling", "SendProfiledInformation" }, profiler.Calls);
            }
        }

        [Fact]
        public void Relays_AnswerMinusOne_WhileNoProfilerIsConfigured()
        {
            TestThread.LeaveSyncContext();
            var service = new WCFCommandService();
            Assert.Equal(-1, service.GetMemoryProfilerSnapshot(false));

            // Constructing a server configures no profiler, so the answers stay -1.
            var server = new WCFCommandServer();
            Assert.Equal(-1, service.GetMemoryProfilerSnapshot(false));
            Assert.Equal(-1, service.EnableTrace());
            Assert.Equal(-1, ((ISamplingCommandServer)service).InduceGC());
            Assert.Equal(-1, service.EnableWorkstationProfiler());
        }

        [Fact]
        public void Config_WithAnEndedProcess_Throws()
        {
            TestThread.LeaveSyncContext();
            // The true command exits at once, so after WaitForExit its id names a process that has
            // ended.
            var process = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            process.WaitForExit();
            var server = new WCFCommandServer();
            string endPoint = null;

            Assert.Throws<ArgumentException>(() => ((IMemoryCommandServer)server).ConfigWCFMemoryProfilerRelay(new TestProfiler(), process.Id, config.SessionId, config.ControllerSvcEndPoint, ref endPoint));
            // The pid was recorded before the throw: let the watchdog's one-second tick find it gone,
            // so that it closes now and not during another test.
            Thread.Sleep(1500);
        }

        [Fact]
        public void WithoutAController_ConfigAndCallbacksAnswerOne()
        {
            TestThread.LeaveSyncContext();
            var server = new WCFCommandServer();
            string endPoint = null;

            // No controller is listening at the endpoint here, so configuration and both callbacks
            // answer 1 instead of 0.
            Assert.Equal(1, ((IMemoryCommandServer)server).ConfigWCFMemoryProfilerRelay(new TestProfiler(), pid, config.SessionId, config.ControllerSvcEndPoint, ref endPoint));
            Assert.Equal(1u, ((IMemoryCommandServer)server).MemorySnapshotCreated(pid));
            Assert.Equal(1u, ((ISamplingCommandServer)server).ProfilerLoadingSymbolsChanged(pid, true));
        }

        [Fact]
        public void Callbacks_ReachTheController()
        {
            TestThread.LeaveSyncContext();
            using (var controller = StartController())
            {
                int snapshotPid = 0;
                bool? loadingSymbols = null;
                // The handlers store what the server's callbacks carry, for the asserts after the
                // loop.
                controller.TargetMemorySnapshotCreated += (s, e) => snapshotPid = e.ProcessId;
                controller.TargetProfilerLoadingSymbolsChanged += (s, e) => loadingSymbols = e.IsLoadingSymbols;
                var server = new WCFCommandServer();
                string endPoint = null;
                ((IMemoryCommandServer)server).ConfigWCFMemoryProfilerRelay(new TestProfiler(), pid, config.SessionId, config.ControllerSvcEndPoint, ref endPoint);

                // More callbacks than a service keeps sessions open at once (ten on Mono): each
                // call's channel must be let go, or the next waits for one to time out.
                var watch = Stopwatch.StartNew();
                for (int i = 0; i < 11; i++)
                {
                    Assert.Equal(0u, ((IMemoryCommandServer)server).MemorySnapshotCreated(pid));
                }

                Assert.Equal(0u, ((ISamplingCommandServer)server).ProfilerLoadingSymbolsChanged(pid, true));

                // The elapsed time is put in the failure message.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
                Assert.Equal(pid, snapshotPid);
                Assert.True(loadingSymbols);
            }
        }

        [Fact]
        public void Close_OverWcf_UnsubscribesAndSetsTheEvent_AndAnswersOneWithoutTheEvent()
        {
            TestThread.LeaveSyncContext();
            using (var controller = StartController())
            {
                var closed = new AutoResetEvent(false);
                AppDomain.CurrentDomain.SetData(AutoResetEventKey, closed);
                var server = new WCFCommandServer();
                string endPoint = null;
                ((IMemoryCommandServer)server).ConfigWCFMemoryProfilerRelay(new TestProfiler(), pid, config.SessionId, config.ControllerSvcEndPoint, ref endPoint);
                // The count of 1 shows the relay subscribed; the snapshot request it sends goes to
                // the TestProfiler.
                Assert.Equal(1, Subscribers(controller));

                // Calls the relay from outside, over the endpoint it reported, using the shared
                // binding.
                using (var client = new MemoryCommandServerClient(BindingFactory.CreateBinding(), new EndpointAddress(endPoint)))
                {
                    Assert.Equal(0, client.CloseMemoryCommandServer());
                }

                // WaitOne(0) waits no time at all, so the event must already be set when
                // CloseMemoryCommandServer returns.
                Assert.True(closed.WaitOne(0));
                Assert.Equal(0, Subscribers(controller));
                // With the slot emptied, the tracing close has no event to set and answers 1.
                AppDomain.CurrentDomain.SetData(AutoResetEventKey, null);
                Assert.Equal(1, ((ITracingCommandServer)server).ClosePerformaceCommandServer());
            }
        }

        [Fact]
        public void Watchdog_WhenTheProfileeExits_UnsubscribesAndSetsTheEvent()
        {
            TestThread.LeaveSyncContext();
            using (var controller = StartController())
            using (var profilee = Process.Start(new ProcessStartInfo("sleep", "5") { UseShellExecute = false }))
            {
                var closed = new AutoResetEvent(false);
                AppDomain.CurrentDomain.SetData(AutoResetEventKey, closed);
                var server = new WCFCommandServer();
                string endPoint = null;
                ((IMemoryCommandServer)server).ConfigWCFMemoryProfilerRelay(new TestProfiler(), profilee.Id, config.SessionId, config.ControllerSvcEndPoint, ref endPoint);
                Assert.Equal(1, Subscribers(controller));

                // sleep 5 exits after about five seconds; twenty seconds leaves room for the
                // watchdog to notice the exit and close the server.
                Assert.True(closed.WaitOne(TimeSpan.FromSeconds(20)));
                Assert.Equal(0, Subscribers(controller));
            }
        }

        [Fact]
        public void Ping_AnswersWhatSubscribeSays_AndOneWhenUnreachable()
        {
            TestThread.LeaveSyncContext();
            using (var controller = StartController())
            {
                bool refuse = false;
                // Lets each test step decide whether the controller disables the reporting
                // subscriber.
                controller.TargetReported += (s, e) => e.DisableSubscriber = refuse;
                // The ping gets its own fresh endpoint, separate from the controller's.
                var ping = new PingHelper(config.SessionId, pid, NetworkHelper.GetAvailableEndPoint(), config.ControllerSvcEndPoint, config.ProfilerGuid);

                refuse = true;
                // A refused subscription answers 1 and an accepted one answers 0.
                Assert.Equal(1, ping.Ping(true));
                refuse = false;
                Assert.Equal(0, ping.Ping(false));
            }

            // Built after the controller is disposed, so nothing answers and Ping gives 1.
            Assert.Equal(1, new PingHelper(config.SessionId, pid, "net.pipe://localhost/JustTrace/x", config.ControllerSvcEndPoint, config.ProfilerGuid).Ping(true));
        }
    }
}
