/*
 * Event data holding one process ID, set in the constructor and read-only to handlers.
 */
using System;

namespace Telerik.JustTrace.Api.Session.Controller
{
    public class TargetMemorySnapshotCreatedEventArgs : EventArgs
    {
        public TargetMemorySnapshotCreatedEventArgs(int processId)
        {
            this.ProcessId = processId;
        }
        
        public int ProcessId { get; private set; }
    }
}
