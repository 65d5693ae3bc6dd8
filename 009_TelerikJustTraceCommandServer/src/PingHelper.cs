using System;
using System.ServiceModel;
using System.Threading;
using Telerik.JustTrace.Api.Session.Controller;

namespace Telerik.JustTrace.CommandServer
{
    /// <summary>
    /// Subscribes the command server's endpoint with the controller service: once at start, then
    /// every few seconds until the controller has answered (whatever the answer).
    /// </summary>
    internal class PingHelper
    {
        private const int PingPeriodMilliseconds = 5000;

        private readonly Guid sessionId;
        private readonly int processId;
        private readonly string controllerEndPoint;
        private readonly string controllerSvcEndPoint;
        private readonly Guid profilerGuid;
        private Timer timer;
        private volatile bool answered;

        public PingHelper(Guid sessionId, int processId, string controllerEndPoint, string controllerSvcEndPoint, Guid profilerGuid)
        {
            this.sessionId = sessionId;
            this.processId = processId;
            this.controllerEndPoint = controllerEndPoint;
            this.controllerSvcEndPoint = controllerSvcEndPoint;
            this.profilerGuid = profilerGuid;
        }

        /// <summary>
        /// One Subscribe call. Returns the controller's answer, or 1 when it cannot be reached.
        /// </summary>
        public int Ping(bool first)
        {
            try
            {
                int ret = this.Subscribe();
                this.answered = true;
                return ret;
            }
            catch (Exception ex)
            {
                if (first)
                {
                    DebugConsole.OutputDebugString("JTCS: PingHelper: " + ex.ToString());
                }
                return 1;
            }
        }

        private int Subscribe()
        {
            var binding = BindingFactory.CreateBinding();
            var factory = new ChannelFactory<IProfilerNotification>(binding, new EndpointAddress(this.controllerSvcEndPoint));
            try
            {
                var ret = factory.CreateChannel().Subscribe(this.controllerEndPoint, this.processId, this.sessionId, this.profilerGuid);
                factory.Close();
                return ret;
            }
            catch
            {
                factory.Abort();
                throw;
            }
        }

        /// <summary>
        /// Pings on a timer unless the controller has answered already.
        /// </summary>
        public void Start()
        {
            if (!this.answered)
            {
                this.timer = new Timer(this.OnTimer, null, PingPeriodMilliseconds, PingPeriodMilliseconds);
            }
        }

        /// <summary>
        /// An unreachable controller is tried again on the next tick.
        /// </summary>
        private void OnTimer(object state)
        {
            this.Ping(false);
            if (this.answered)
            {
                this.timer.Dispose();
            }
        }
    }
}
