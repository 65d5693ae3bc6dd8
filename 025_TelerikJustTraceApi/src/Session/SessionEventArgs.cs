namespace Telerik.JustTrace.Api.Session
{
    using System;
    using Telerik.JustTrace.Api.Data;

    /// <summary>
    /// Options of ISession.GetSnapshot: ask the profilee to end after the snapshot, or only
    /// collect the data of snapshots the profilee already made.
    /// </summary>
    [Flags]
    public enum GetSnapshotOptions
    {
        None = 0,
        Terminate = 1,
        AlreadyCreated = 2
    }

    /// <summary>
    /// Identifies one snapshot of a session; the second form carries the finished snapshot
    /// (null when it failed).
    /// </summary>
    public class SnapshotDescriptor
    {
        public SnapshotDescriptor(ISession session, Guid snapshotId, DateTime startTime)
        {
            this.Session = session;
            this.SnapshotId = snapshotId;
            this.StartTime = startTime;
        }

        public SnapshotDescriptor(SnapshotDescriptor descriptor, ISnapshot snapshot)
            : this(descriptor.Session, descriptor.SnapshotId, descriptor.StartTime)
        {
            this.Snapshot = snapshot;
        }

        public ISession Session { get; private set; }

        public Guid SnapshotId { get; private set; }

        public DateTime StartTime { get; private set; }

        public ISnapshot Snapshot { get; private set; }
    }

    public class SnapshotStartedEventArgs : EventArgs
    {
        public SnapshotStartedEventArgs(SnapshotDescriptor descriptor)
        {
            this.Descriptor = descriptor;
        }

        public SnapshotDescriptor Descriptor { get; private set; }
    }

    public class SnapshotCreatedEventArgs : EventArgs
    {
        public SnapshotCreatedEventArgs(SnapshotDescriptor descriptor, Exception error, int processId)
        {
            this.Descriptor = descriptor;
            this.Error = error;
            this.ProcessId = processId;
        }

        public SnapshotDescriptor Descriptor { get; private set; }

        /// <summary>
        /// Why the snapshot could not be made; null on success.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// The process asked for, or -1 for all.
        /// </summary>
        public int ProcessId { get; private set; }
    }

    public class ProfiledTargetReportedEventArgs : EventArgs
    {
        public ProfiledTargetReportedEventArgs(Guid sessionId, ProfiledTarget target)
        {
            this.SessionId = sessionId;
            this.Target = target;
        }

        public Guid SessionId { get; private set; }

        public ProfiledTarget Target { get; private set; }
    }

    public class ProfiledTargetCrashedEventArgs : ProfiledTargetReportedEventArgs
    {
        public ProfiledTargetCrashedEventArgs(Guid sessionId, ProfiledTarget target, string crashDumpPath)
            : base(sessionId, target)
        {
            this.CrashDumpPath = crashDumpPath;
        }

        public string CrashDumpPath { get; private set; }
    }

    public class SessionOpenedEventArgs : EventArgs
    {
        public SessionOpenedEventArgs(Guid sessionId)
        {
            this.SessionId = sessionId;
        }

        public Guid SessionId { get; private set; }
    }

    public class SessionClosingEventArgs : EventArgs
    {
        /// <summary>
        /// Set by a handler to keep the session open.
        /// </summary>
        public bool PreventClosing { get; set; }
    }

    public class SessionClosedEventArgs : EventArgs
    {
        public SessionClosedEventArgs(ISession session)
        {
            this.Session = session;
        }

        public ISession Session { get; private set; }
    }

    public static class WinApi
    {
        public const int S_OK = 0;
    }
}

namespace Telerik.JustTrace.Api.Session.Targets
{
    using System;

    public class TargetEventArgs : EventArgs
    {
        public TargetEventArgs(ITarget target)
        {
            this.Target = target;
        }

        public ITarget Target { get; private set; }
    }
}
