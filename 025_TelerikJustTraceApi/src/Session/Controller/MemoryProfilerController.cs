/*
 * Sends memory-profiler commands to a command server at a fixed address, opening a new WCF client
 * for each request and disposing it when the call returns. Enable, disable and terminate are not
 * sent to the server. Failures of the remote calls are logged and reported as 1 instead of being
 * thrown.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telerik.JustTrace.Api.WCFCommandService;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Session.Controller
{
    public class MemoryProfilerController : ProfilerController
    {
        #region Ctor

        internal MemoryProfilerController(Uri serverAddress) : base(serverAddress) { }

        #endregion

        #region Overrides
        /// <summary>
        /// Returns 0 without contacting the server.
        /// </summary>
        public override int EnableProfiler()
        {
            return 0;
        }

        public override int DisableProfiler()
        {
            return 0;
        }

        public override int TerminateProcess()
        {
            return -1;
        }

        public override int GetSnapshot(bool isTerminateProfilee)
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();
                // The client is created before the using block but inside try, so a failure in the
                // binding or the client constructor is also caught and logged.
                var memoryCommandServerClient = new MemoryCommandServerClient(binding, ServerAddress);

                using (memoryCommandServerClient)
                {
                    // The server's result is returned as is, and isTerminateProfilee is forwarded
                    // without change.
                    return memoryCommandServerClient.GetMemoryProfilerSnapshot(isTerminateProfilee);
                }
            }
            catch (Exception ex)
            {
                logger.Write(null, ex.ToString(), LogEntryType.Error);
                return 1;
            }
        }

        /// <summary>
        /// Follows the same pattern as GetSnapshot: a fresh binding and client for each call, and 1
        /// on any exception.
        /// </summary>
        public override int InduceGC()
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();
                var memoryCommandServerClient = new MemoryCommandServerClient(binding, ServerAddress);

                using (memoryCommandServerClient)
                {
                    return memoryCommandServerClient.InduceGC();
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
            get { return "MemoryCommandServer"; }
        }

        #endregion

    }
}
