using System;
using Telerik.JustTrace.CommandServer.Interop;

namespace Telerik.JustTrace.CommandServer
{
    /// <summary>
    /// What the Store-mode start was told about the app to launch, and the launch itself.
    /// </summary>
    internal class ApplicationActivationManager
    {
        public static readonly Guid ApplicationActivationManagerClsid = new Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C");

        private readonly IApplicationActivationManager activator;

        public ApplicationActivationManager(IApplicationActivationManager activator, string appUserModelId, Guid sessionId,
            string controllerSvcEndPoint, Guid profilerGuid, bool shouldWait)
        {
            this.activator = activator;
            this.AppUserModelId = appUserModelId;
            this.SessionId = sessionId;
            this.ControllerSvcEndPointUriString = controllerSvcEndPoint;
            this.ProfilerGuid = profilerGuid;
            this.ShouldWait = shouldWait;
        }

        public string AppUserModelId { get; private set; }

        public Guid SessionId { get; private set; }

        public string ControllerSvcEndPointUriString { get; private set; }

        public Guid ProfilerGuid { get; private set; }

        /// <summary>
        /// Whether the app's profiler reports its process through the run's mapping, to be waited for.
        /// </summary>
        public bool ShouldWait { get; private set; }

        public int LastProcessId { get; private set; }

        public bool Success { get; set; }

        /// <summary>
        /// Starts the app; returns its process id, 0 when activation failed.
        /// </summary>
        public int ActivateApplication()
        {
            int processId;
            int hr = this.activator.ActivateApplication(this.AppUserModelId, null, 0, out processId);
            if (hr < 0)
            {
                DebugConsole.OutputDebugString(string.Format("JTCS: ActivateApplication(\"{0}\") 0x{1:X8}", this.AppUserModelId, hr));
                processId = 0;
            }

            this.LastProcessId = processId;
            return processId;
        }
    }
}
