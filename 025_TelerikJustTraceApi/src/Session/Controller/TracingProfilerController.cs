/*
 * Controls the tracing profiler through PerformaceCommandServerClient, creating and disposing one
 * client for each remote call to ServerAddress. Enabling, disabling and inducing garbage
 * collection go to the server and pass its result back, or return 1 after logging an exception.
 * GetSnapshot returns 0 and TerminateProcess returns -1, and neither touches the server.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telerik.JustTrace.Api.WCFCommandService;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Session.Controller
{
    public class TracingProfilerController : ProfilerController
    {
        #region Constructors

        internal TracingProfilerController(Uri serverAddress) : base(serverAddress) { }

        #endregion

        #region ProfilerController Overrides

        public override int EnableProfiler()
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();
                // The binding is built inside try, so a binding or connection failure is logged
                // and returned as 1, the same as a failed call.
                using (PerformaceCommandServerClient client = new PerformaceCommandServerClient(binding, ServerAddress))
                {
                    return client.EnableTrace();
                }
            }
            catch (Exception ex)
            {
                logger.Write(null, ex.ToString(), LogEntryType.Error);
                return 1;
            }
        }

        public override int DisableProfiler()
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();

                using (PerformaceCommandServerClient client = new PerformaceCommandServerClient(binding, ServerAddress))
                {
                    // Mirrors EnableProfiler but calls DisableTrace. No local state is checked
                    // first, so the server decides how to answer a disable when tracing is already
                    // off.
                    return client.DisableTrace();
                }
            }
            catch (Exception ex)
            {
                logger.Write(null, ex.ToString(), LogEntryType.Error);
                return 1;
            }
        }

        /// <summary>
        /// Tracing data is written as it is collected; the server has no snapshot call.
        /// </summary>
        public override int GetSnapshot(bool isTerminateProfilee)
        {
            // isTerminateProfilee is ignored, so asking for a snapshot with termination does not
            // end the profiled process here.
            return 0;
        }

        public override int InduceGC()
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();

                using (PerformaceCommandServerClient client = new PerformaceCommandServerClient(binding, ServerAddress))
                {
                    return client.InduceGC();
                }
            }
            catch (Exception ex)
            {
                logger.Write(null, ex.ToString(), LogEntryType.Error);
                return 1;
            }
        }

        #endregion

        #region Overrodes

        protected override string ProfilerEventPrefix
        {
            get { return "TracingCommandServer"; }
        }

        /// <summary>
        /// Returns -1 locally, and no terminate command is sent.
        /// </summary>
        public override int TerminateProcess()
        {
            return -1;
        }

        #endregion

    }
}
