/*
 * Maps a session configuration to the profiler controller for its profiler kind, through one
 * shared instance that cannot be constructed from outside. The profiler GUID in the configuration
 * selects a ProfilerTypes value. Each recognised value gets a new controller bound to the given
 * server address.
 */
using System;
using System.Linq;
using Telerik.JustTrace.Api.Session.Profilers;

namespace Telerik.JustTrace.Api.Session.Controller
{
    /// <summary>
    /// Default profiler controller factory
    /// </summary>
    public class DefaultProfilerControllerFactory : IProfilerControllerFactory
    {
        #region Members

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static readonly IProfilerControllerFactory Instance = new DefaultProfilerControllerFactory();

        #endregion

        #region Constructors

        /// <summary>
        /// Private constructor
        /// </summary>
        private DefaultProfilerControllerFactory()
        {
        }

        #endregion

        #region IProfilerControllerFactory Members

        /// <summary>
        /// Creates default profiler controller class
        /// </summary>
        /// <param name="config">Session configuration</param>
        /// <param name="serverAddress">Server address</param>
        /// <returns>Profiler controller</returns>
        public IController CreateController(SessionConfiguration config, Uri serverAddress)
        {
            // First throws InvalidOperationException if no registered profiler type has the
            // configuration's GUID.
            ProfilerTypes type =
                ProfilerType.Types.First(t => t.ProfilerGuid == config.ProfilerGuid).Type;

            // Each case builds a new controller, so repeated calls never share one.
            switch (type)
            {
                case ProfilerTypes.Memory:
                    return new MemoryProfilerController(serverAddress);
                case ProfilerTypes.Tracing:
                    return new TracingProfilerController(serverAddress);
                case ProfilerTypes.Sampling:
                    return new SamplingProfilerController(serverAddress);
                case ProfilerTypes.Workstation:
                    return new WorkstationProfilerController(serverAddress);
            }

            // Reached for any ProfilerTypes value without a case above, and the message includes
            // that value.
            throw new ArgumentException(string.Format("cannot create profiler controller for value ({0})", type));
        }

        #endregion
    }
}
