namespace Telerik.JustTrace.Api.Session
{
    using System;
    using System.IO;
    using Telerik.JustTrace.Api.EventTrace;
    using Telerik.JustTrace.Api.Session.Profilers;
    using Telerik.JustTrace.Api.Session.Targets;

    /// <summary>
    /// A target process of a session with the profiler that reads its data. The profiler is
    /// made once the target has started (and reported), from the session's profiler type.
    /// </summary>
    public class ProfiledTarget
    {
        private readonly SessionConfiguration config;

        public ProfiledTarget(SessionConfiguration config, ITarget target, bool reported)
        {
            this.config = config;
            this.Target = target;
            this.Reported = reported;
        }

        public ITarget Target { get; private set; }

        public bool Reported { get; set; }

        public IProfiler DefaultProfiler { get; private set; }

        /// <summary>
        /// Where the profiler writes this process's data: "{pid}_{session id:B}" in the session's
        /// working directory.
        /// </summary>
        public string ProcessWorkingDir
        {
            get { return Path.Combine(this.config.WorkingDirectory, this.Target.ProcessId + "_" + this.config.SessionId.ToString("B")); }
        }

        public void InitializeAfterTargetStart()
        {
            if (this.DefaultProfiler != null)
            {
                return;
            }

            var type = ProfilerType.Types.Find(t => t.ProfilerGuid == this.config.ProfilerGuid);
            switch (type == null ? (ProfilerTypes?)null : type.Type)
            {
                case ProfilerTypes.Memory:
                    this.DefaultProfiler = new MemoryProfiler(this, this.config);
                    break;
                case ProfilerTypes.Tracing:
                    this.DefaultProfiler = new TracingProfiler(this, this.config);
                    break;
                case ProfilerTypes.Sampling:
                    this.DefaultProfiler = new SamplingProfiler(this, this.config);
                    break;
                default:
                    throw new NotSupportedException(string.Format("No profiler reads the data of profiler {0:B}.", this.config.ProfilerGuid));
            }
        }

        /// <summary>
        /// CLR events seen by ETW for Silverlight profilees; the data files carry all this
        /// session reads, so the events of other processes and their payloads are not kept.
        /// </summary>
        internal void OnClrEtwEventArrived(object sender, EventArrivedEventArgs e)
        {
        }
    }
}
