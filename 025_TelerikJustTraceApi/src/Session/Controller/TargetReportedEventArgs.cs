/*
 * Event data for a reported target, carrying a session ID, a process ID and a profiler GUID, all
 * fixed at construction. DisableSubscriber is the only writable member, so it is the one value a
 * handler can change.
 */
using System;

namespace Telerik.JustTrace.Api.Session.Controller
{
    public class TargetReportedEventArgs : EventArgs
    {
        readonly Guid sessionId;
        readonly int processId;
        readonly Guid profilerGuid;

        public TargetReportedEventArgs(Guid sessionId, int processId, Guid profilerGuid)
        {
            this.sessionId = sessionId;
            this.processId = processId;
            this.profilerGuid = profilerGuid;
        }

        public Guid SessionId
        {
            get { return this.sessionId; }
        }

        public int ProcessId
        {
            get { return this.processId; }
        }

        public Guid ProfilerGuid
        {
            get { return this.profilerGuid; }
        }

        public bool DisableSubscriber { get; set; }
    }
}
