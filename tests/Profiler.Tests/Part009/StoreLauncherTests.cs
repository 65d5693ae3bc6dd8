/*
 * Runs the Store-mode launcher window on a message loop with a test activator and checks what
 * reaches the controller endpoint. Launch builds an ApplicationActivationManager from a fixed app
 * user model id and the config's session id, controller endpoint and profiler GUID. It then blocks
 * in Application.Run until LaunchingForm closes, so every assertion reads the manager's state
 * after launching has finished. The three tests cover a successful activation reported to a real
 * ProfilerControllerService, nine failed activations with no report, and a hosted controller that
 * refuses the first report.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Controller;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.CommandServer;
using Win8ActivationStandIn;
using Xunit;

namespace Profiler.Tests.Part009
{
    /// <summary>
    /// The Store-mode start's launcher window (needs an X display: xvfb-run), with the activation
    /// stand-in in place of Windows' Store-app activation.
    /// </summary>
    public class StoreLauncherTests
    {
        /// <summary>
        /// One configuration per test instance; its endpoint is where the controller service or the
        /// refusing host listens and where the launcher reports.
        /// </summary>
        private readonly SessionConfiguration config = new SessionConfiguration
        {
            ProfilerGuid = ProfilerFactory.MemoryProfilerGuid,
            SessionId = Guid.NewGuid(),
            ControllerSvcEndPoint = NetworkHelper.GetAvailableEndPoint(),
        };

        private ApplicationActivationManager Launch(ApplicationActivator activator)
        {
            // The app user model id passed here is the one the success test expects the controller
            // to receive unchanged.
            var appMan = new ApplicationActivationManager(activator, "Contoso.App_1.0!App", config.SessionId, config.ControllerSvcEndPoint, config.ProfilerGuid, true);
            // Blocks until the form closes, so the returned manager has finished all its
            // activations and reports.
            Application.Run(new LaunchingForm(appMan));
            return appMan;
        }

        [Fact]
        public void Launcher_ActivatesTheAppAndReportsIt_ThenCloses()
        {
            TestThread.LeaveSyncContext();
            using (var controller = new ProfilerControllerService(config, new Uri(config.ControllerSvcEndPoint), DefaultProfilerControllerFactory.Instance))
            {
                WindowsStoreAppStartedEventArgs started = null;
                // Filled in by the controller's event; the assertions below read it only after
                // Launch has returned.
                controller.WindowsStoreAppStarted += (s, e) => started = e;
                var activator = new ApplicationActivator();

                var appMan = Launch(activator);

                Assert.True(appMan.Success);
                // Exactly one activation, and the process id the manager recorded is the same one
                // the controller was told about.
                Assert.Equal(1, activator.Activations);
                Assert.NotEqual(0, appMan.LastProcessId);
                Assert.Equal(appMan.LastProcessId, started.ProcessId);
                Assert.Equal(config.SessionId, started.SessionId);
                Assert.Equal("Contoso.App_1.0!App", started.AppUserModelId);
            }
        }

        [Fact]
        public void Launcher_GivesUpAfterNineFailedActivations()
        {
            TestThread.LeaveSyncContext();
            using (var controller = new ProfilerControllerService(config, new Uri(config.ControllerSvcEndPoint), DefaultProfilerControllerFactory.Instance))
            {
                // Fail makes every activation fail; the launcher is expected to stop after nine
                // tries, with LastProcessId still 0.
                var activator = new ApplicationActivator { Fail = true };

                var appMan = Launch(activator);

                Assert.False(appMan.Success);
                Assert.Equal(9, activator.Activations);
                Assert.Equal(0, appMan.LastProcessId);
            }
        }

        /// <summary>
        /// A single instance serves every call, so the counters accumulate across all of the
        /// launcher's calls; Multiple lets WCF run those calls concurrently.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class RefusingOnceController : IProfilerNotification
        {
            public int Launchers, Reports;
            public int Subscribe(string subscriberEndPointAddress, int processId, Guid sessionId, Guid profilerGuid) { return 0; }
            public int Unsubscribe(string subscriberEndPointAddress, int processId, Guid sessionId) { return 0; }
            public uint ProfilerLoadingSymbolsChanged(int processId, bool isLoadingSymbols) { return 0; }
            public uint MemorySnapshotCreated(int processId) { return 0; }
            public int SubscribeLauncher(int processId) { Launchers++; return 0; }
            /// <summary>
            /// The first report is refused with -1 and every later one accepted: Reports 1 gives
            /// -1, Reports 2 gives 0.
            /// </summary>
            public int ReportWindowsStoreAppStarted(int windowsStoreAppProcessId, Guid sessionId, string appUserModelId) { return ++Reports == 1 ? -1 : 0; }
        }

        [Fact]
        public void Launcher_RetriesARefusedReport_WithoutActivatingAgain()
        {
            TestThread.LeaveSyncContext();
            var controller = new RefusingOnceController();
            // Hosted at the config's endpoint in place of a ProfilerControllerService; the empty
            // relative address makes the endpoint the base URI itself.
            var host = new ServiceHost(controller, new Uri(config.ControllerSvcEndPoint));
            host.AddServiceEndpoint(typeof(IProfilerNotification), BindingFactory.CreateBinding(), string.Empty);
            host.Open();
            try
            {
                var activator = new ApplicationActivator();

                var appMan = Launch(activator);

                Assert.True(appMan.Success);
                Assert.Equal(1, activator.Activations);
                // Two reports but one activation and one launcher subscription: after the refusal
                // the launcher reported again without activating again.
                Assert.Equal(2, controller.Reports);
                Assert.Equal(1, controller.Launchers);
            }
            finally
            {
                // Closed in finally so the endpoint is released even when an assertion fails.
                host.Close();
            }
        }
    }
}
