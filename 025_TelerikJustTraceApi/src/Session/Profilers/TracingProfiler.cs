/*
 * A performance profiler fixed to ProfilerTypes.Tracing. It passes that type to the base
 * constructor, reports it again from ProfilerType, and always answers false from IsAttachable.
 */
using Telerik.JustTrace.Api.Extensions;

namespace Telerik.JustTrace.Api.Session.Profilers
{
    public class TracingProfiler : PerformanceProfilerBase
    {
        #region Ctors

        public TracingProfiler(ProfiledTarget target, SessionConfiguration config)
            : base(target, ProfilerTypes.Tracing, config)
        {
        }

        #endregion

        #region Properties

        public override bool IsAttachable
        {
            get { return false; }
        }

        public override ProfilerTypes ProfilerType
        {
            get { return ProfilerTypes.Tracing; }
        }

        #endregion Properties
    }
}
