/*
 * Event data for a started Windows Store app, holding the session ID, the process ID and the app
 * user model ID. All three are set once in the constructor and are read-only afterwards, and the
 * string is kept as given with no null or empty check.
 */
using System;

namespace Telerik.JustTrace.Api.Session.Controller
{
    public class WindowsStoreAppStartedEventArgs : EventArgs
    {
        readonly Guid sessionId;
        readonly int processId;
        readonly string appUserModelId;
        
        public WindowsStoreAppStartedEventArgs(Guid sessionId, int processId, string appUserModelId)
        {
            this.sessionId = sessionId;
            this.processId = processId;
            this.appUserModelId = appUserModelId;
        }

        public Guid SessionId
        {
            get { return this.sessionId; }
        }

        public int ProcessId
        {
            get { return this.processId; }
        }

        public string AppUserModelId
        {
            get { return this.appUserModelId; }
        }
    }
}
