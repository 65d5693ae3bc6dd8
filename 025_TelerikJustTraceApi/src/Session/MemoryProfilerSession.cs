/*
 * Runs a memory-profiling session that turns the controller's snapshot-created notifications into
 * snapshot retrieval. Online sessions subscribe to TargetMemorySnapshotCreated in the constructor,
 * and OnSessionClosed removes the handler. Both that handler and RaiseTargetReported funnel into
 * CollectPendingSnapshots, which fetches snapshots through the base GetSnapshot when the target's
 * default profiler reports pending ones, under the shared sync lock.
 */
using System.Linq;

using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Session.Controller;
using Telerik.JustTrace.Api.Session.Targets;

namespace Telerik.JustTrace.Api.Session
{
    public class MemoryProfilerSession : ProfilerSessionBase
    {        
        public MemoryProfilerSession(TargetInfoBase targetInfo, SessionConfiguration config, ITargetFactory factory = null)
            : base(targetInfo, config)
        {
            if (!config.IsOffline)
            {
                this.profilerControllerService.TargetMemorySnapshotCreated += this.OnTargetMemorySnapshotCreated;
            }
            
            // A caller-supplied factory replaces the default TargetFactory, which is bound to this
            // session.
            this.TargetFactory = factory ?? new TargetFactory(this);
        }     

        protected override SnapshotType DefaultSnapshotType
        {
            get
            {
                return SnapshotType.Memory;
            }
        }

        protected override void CleanupProfiler()
        {
        }

        /// <summary>
        /// Enable, Enable(int) and Disable report success and do nothing else in this class.
        /// </summary>
        public override int Enable()
        {
            return WinApi.S_OK;
        }

        public override int Enable(int processId)
        {
            return WinApi.S_OK;
        }

        public override int Disable()
        {
            return WinApi.S_OK;
        }

        protected override void OnTargetStarted(object sender, TargetEventArgs e)
        {
            // When attaching to an existing process with the debugging tools, the target is
            // reported here, before the base start handling, with the session id, process id and
            // profiler guid.
            if (this.TargetInfo is ExistingTargetInfo && this.Config.UseDebuggingToolsForWindowsWhenAttach)
            {
                this.OnTargetReported(this, new TargetReportedEventArgs(this.Config.SessionId, this.TargetInfo.ProcessId, this.Config.ProfilerGuid));
            }

            base.OnTargetStarted(sender, e);
        }

        protected override void OnSessionClosed()
        {
            this.profilerControllerService.TargetMemorySnapshotCreated -= this.OnTargetMemorySnapshotCreated;

            base.OnSessionClosed();
        }

        protected override void RaiseTargetReported(ProfiledTarget target)
        {
            // Pending snapshots are checked only after the base has reported the target.
            base.RaiseTargetReported(target);

            this.CollectPendingSnapshots(target);
        }

        private void OnTargetMemorySnapshotCreated(object sender, TargetMemorySnapshotCreatedEventArgs e)
        {
            lock (this.sync)
            {
                // A notification for a process not yet in TargetProcesses is dropped here;
                // RaiseTargetReported checks that target once it is reported.
                var target = this.TargetProcesses.FirstOrDefault(t => t.Target.ProcessId == e.ProcessId);

                if (target != null)
                {
                    this.CollectPendingSnapshots(target);
                }
            }
        }

        private void CollectPendingSnapshots(ProfiledTarget target)
        {
            // Monitor locks are reentrant, so taking sync again when called from
            // OnTargetMemorySnapshotCreated does not block.
            lock (this.sync)
            {
                if (target.DefaultProfiler.HasPendingSnapshots())
                {
                    this.GetSnapshot(GetSnapshotOptions.AlreadyCreated, target.Target.ProcessId);
                }
            }
        }
    }
}
