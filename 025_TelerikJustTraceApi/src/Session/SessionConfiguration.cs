namespace Telerik.JustTrace.Api.Session
{
    using System;
    using Telerik.JustTrace.Api.Session.Controller;

    /// <summary>
    /// Settings of one profiling session: which profiler, where its data goes, where the
    /// controller service listens, and the start flags passed to the profiler.
    /// </summary>
    public class SessionConfiguration
    {
        /// <summary>
        /// Names of the environment variables the profiler keeps in the profilee: the profilee's
        /// own process id, the profiler guid and the session id ("B" format).
        /// </summary>
        public const string JustTraceProcessIdKey = "JUSTTRACE_PROCESS_ID";
        public const string JustTraceProfilerKey = "JUSTTRACE_PROFILER";
        public const string ProfilingSessionIdKey = "JUSTTRACE_SESSION_ID";

        public SessionConfiguration()
        {
            this.SessionId = Guid.NewGuid();
            this.ProfilerControllerFactory = DefaultProfilerControllerFactory.Instance;
        }

        public Guid ProfilerGuid { get; set; }

        public Guid SessionId { get; set; }

        public string WorkingDirectory { get; set; }

        public string ControllerSvcEndPoint { get; set; }

        public JustTraceStartFlags Flags { get; set; }

        public bool IsProfilerAttached
        {
            get { return this.Flags.HasFlag(JustTraceStartFlags.IsProfilerAttached); }
        }

        public bool DisablePerformanceProfiler
        {
            get { return this.Flags.HasFlag(JustTraceStartFlags.DisablePerformanceProfiler); }
        }

        /// <summary>
        /// An offline session only shows saved data: no controller service, no target start.
        /// </summary>
        public bool IsOffline { get; set; }

        public bool IsSilverlight { get; set; }

        public Guid ChainProfilerGuid { get; set; }

        public bool Use3rdPartyIntegration { get; set; }

        public IProfilerControllerFactory ProfilerControllerFactory { get; set; }

        public string DebuggingToolsForWindowsFolder { get; set; }

        public bool UseDebuggingToolsForWindowsWhenAttach { get; set; }
    }
}
