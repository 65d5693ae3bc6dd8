/*
 * Drives the sampling profiler through a command server client. Each remote operation creates a
 * binding and a SamplingCommandServerClient for ServerAddress, makes one call and disposes the
 * client. Enable, disable, garbage collection and flushing reach the server, while
 * TerminateProcess answers -1 locally. Any exception is logged as an error and turned into a
 * return value of 1, so callers get a code rather than an exception.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telerik.JustTrace.Api.WCFCommandService;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Session.Controller
{
    public class SamplingProfilerController : ProfilerController
    {
        #region Constructors

        internal SamplingProfilerController(Uri serverAddress) : base(serverAddress) { }

        #endregion

        #region ProfilerController Overrides

        public override int EnableProfiler()
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();

                // The using block disposes the client whether the call returns or throws, and a
                // throw is then caught below.
                using (SamplingCommandServerClient client = new SamplingCommandServerClient(binding, ServerAddress))
                {
                    return client.EnableSampling();
                }
            }
            catch (Exception ex)
            {
                logger.Write(null, ex.ToString(), LogEntryType.Error);
                // The same 1 is returned for a failure to create the binding or client and for an
                // exception during the call, since both land in this handler.
                return 1;
            }
        }

        public override int DisableProfiler()
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();

                using (SamplingCommandServerClient client = new SamplingCommandServerClient(binding, ServerAddress))
                {
                    return client.DisableSampling();
                }
            }
            catch (Exception ex)
            {
                logger.Write(null, ex.ToString(), LogEntryType.Error);
                return 1;
            }
        }

        /// <summary>
        /// Sampling data is flushed to the data files on request, so a snapshot is a flush.
        /// </summary>
        public override int GetSnapshot(bool isTerminateProfilee)
        {
            // isTerminateProfilee is not used here, and the result and error handling are those of
            // SendProfiledInformation.
            return SendProfiledInformation();
        }

        public override int InduceGC()
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();

                using (SamplingCommandServerClient client = new SamplingCommandServerClient(binding, ServerAddress))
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

        public override int TerminateProcess()
        {
            return -1;
        }

        #endregion

        #region Overrodes

        protected override string ProfilerEventPrefix
        {
            get { return "SamplingCommandServer"; }
        }

        #endregion

        /// <summary>
        /// Being public, this can be called directly as well as through GetSnapshot. It follows the
        /// same pattern of one client per call, with 1 returned after a logged exception.
        /// </summary>
        public int SendProfiledInformation()
        {
            var logger = LoggerFactory.Get();

            try
            {
                var binding = BindingFactory.CreateBinding();

                using (SamplingCommandServerClient client = new SamplingCommandServerClient(binding, ServerAddress))
                {
                    return client.SendProfiledInformation();
                }
            }
            catch (Exception ex)
            {
                logger.Write(null, ex.ToString(), LogEntryType.Error);
                return 1;
            }
        }
    }
}
