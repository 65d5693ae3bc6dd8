namespace Telerik.JustTrace.Api.Session.Profilers
{
    /// <summary>
    /// Reads the sampling profiler's data: the call trees and method lists of the per-thread
    /// folders, as PerformanceProfilerBase does for tracing.
    /// </summary>
    public class SamplingProfiler : PerformanceProfilerBase
    {
        public SamplingProfiler(ProfiledTarget target, SessionConfiguration config)
            : base(target, ProfilerTypes.Sampling, config)
        {
        }

        /// <summary>
        /// Sampling needs no enter/leave hooks, which a profiler attached to a running process
        /// cannot set.
        /// </summary>
        public override bool IsAttachable
        {
            get { return true; }
        }

        public override ProfilerTypes ProfilerType
        {
            get { return ProfilerTypes.Sampling; }
        }
    }
}
