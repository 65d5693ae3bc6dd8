/*
 * Forwards every command-server interface to one object kept elsewhere, holding no state of its
 * own. Each member reads whatever is stored in the AppDomain under
 * WCFCommandServer.WCFCommandsKey, casts it to the interface that declares the member, and passes
 * the call on with the same arguments. The lookup runs on every call, so an object stored after
 * the host opened is found at once. A missing object, or one lacking that interface, gives -1
 * rather than an exception.
 */
using System;
using Telerik.JustTrace.CommandServer.Interop;

namespace Telerik.JustTrace.CommandServer
{
    /// <summary>
    /// The type the command server's ServiceHost creates for incoming calls. Each call goes to the
    /// WCFCommandServer that published itself in the AppDomain under WCFCommandsKey; -1 while none
    /// is there.
    /// </summary>
    public class WCFCommandService : ITracingCommandServer, ISamplingCommandServer, IMemoryCommandServer, IWorkstationProfilerCommandServer
    {
        /// <summary>
        /// Used for members returning int; overload resolution picks it by the lambda's return
        /// type, since int does not convert implicitly to uint.
        /// </summary>
        private static int Call<T>(Func<T, int> call) where T : class
        {
            // The as cast turns both a missing entry and an object of another type into null.
            var server = AppDomain.CurrentDomain.GetData(WCFCommandServer.WCFCommandsKey) as T;
            // The call runs only when the lookup found a server, so a failed lookup never throws
            // here.
            return server != null ? call(server) : -1;
        }

        /// <summary>
        /// Overload for members returning uint; a uint-returning lambda does not fit the int
        /// overload.
        /// </summary>
        private static uint Call<T>(Func<T, uint> call) where T : class
        {
            var server = AppDomain.CurrentDomain.GetData(WCFCommandServer.WCFCommandsKey) as T;
            // The same -1 as an unsigned value, 0xFFFFFFFF (4294967295); unchecked is required
            // because converting the negative constant would otherwise fail to compile.
            return server != null ? call(server) : unchecked((uint)-1);
        }

        #region ITracingCommandServer Members

        public int ClosePerformaceCommandServer()
        {
            return Call<ITracingCommandServer>(s => s.ClosePerformaceCommandServer());
        }

        /// <summary>
        /// A lambda cannot capture a ref parameter, so the value goes through a local that the
        /// lambda can pass by ref.
        /// </summary>
        public int ConfigWCFTracingProfilerRelay(IPerformanceProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint)
        {
            var endPoint = controllerEndPoint;
            var ret = Call<ITracingCommandServer>(s => s.ConfigWCFTracingProfilerRelay(profiler, processId, sessionId, controllerSvcEndPoint, ref endPoint));
            // Copied back in every case; when no server is found the local is unchanged, so the
            // caller gets its own value again.
            controllerEndPoint = endPoint;
            return ret;
        }

        public int EnableTrace()
        {
            return Call<ITracingCommandServer>(s => s.EnableTrace());
        }

        public int DisableTrace()
        {
            return Call<ITracingCommandServer>(s => s.DisableTrace());
        }

        /// <summary>
        /// Three interfaces declare the same InduceGC, so each gets an explicit implementation that
        /// calls the matching interface on the server.
        /// </summary>
        int ITracingCommandServer.InduceGC()
        {
            return Call<ITracingCommandServer>(s => s.InduceGC());
        }

        #endregion

        #region ISamplingCommandServer Members

        public int CloseSamplingCommandServer()
        {
            return Call<ISamplingCommandServer>(s => s.CloseSamplingCommandServer());
        }

        /// <summary>
        /// Same ref round trip as the tracing variant, via a local the lambda can capture.
        /// </summary>
        public int ConfigWCFSamplingProfilerRelay(ISamplingProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint)
        {
            var endPoint = controllerEndPoint;
            var ret = Call<ISamplingCommandServer>(s => s.ConfigWCFSamplingProfilerRelay(profiler, processId, sessionId, controllerSvcEndPoint, ref endPoint));
            controllerEndPoint = endPoint;
            return ret;
        }

        public int EnableSampling()
        {
            return Call<ISamplingCommandServer>(s => s.EnableSampling());
        }

        public int DisableSampling()
        {
            return Call<ISamplingCommandServer>(s => s.DisableSampling());
        }

        public int SendProfiledInformation()
        {
            return Call<ISamplingCommandServer>(s => s.SendProfiledInformation());
        }

        /// <summary>
        /// Explicit so a sampling caller reaches the server's ISamplingCommandServer.InduceGC, not
        /// another interface's.
        /// </summary>
        int ISamplingCommandServer.InduceGC()
        {
            return Call<ISamplingCommandServer>(s => s.InduceGC());
        }

        /// <summary>
        /// Uses the uint overload, so a missing server yields 0xFFFFFFFF.
        /// </summary>
        public uint ProfilerLoadingSymbolsChanged(int processId, bool isLoadingSymbols)
        {
            return Call<ISamplingCommandServer>(s => s.ProfilerLoadingSymbolsChanged(processId, isLoadingSymbols));
        }

        #endregion

        #region IMemoryCommandServer Members

        public int CloseMemoryCommandServer()
        {
            return Call<IMemoryCommandServer>(s => s.CloseMemoryCommandServer());
        }

        /// <summary>
        /// The endpoint is copied into a local and back, as lambdas cannot use ref parameters.
        /// </summary>
        public int ConfigWCFMemoryProfilerRelay(IMemoryProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint)
        {
            var endPoint = controllerEndPoint;
            var ret = Call<IMemoryCommandServer>(s => s.ConfigWCFMemoryProfilerRelay(profiler, processId, sessionId, controllerSvcEndPoint, ref endPoint));
            controllerEndPoint = endPoint;
            return ret;
        }

        public int GetMemoryProfilerSnapshot(bool isTerminateProfilee)
        {
            return Call<IMemoryCommandServer>(s => s.GetMemoryProfilerSnapshot(isTerminateProfilee));
        }

        /// <summary>
        /// Explicit for the same reason as the other InduceGC members: one signature, three
        /// interfaces.
        /// </summary>
        int IMemoryCommandServer.InduceGC()
        {
            return Call<IMemoryCommandServer>(s => s.InduceGC());
        }

        /// <summary>
        /// Returns the unsigned -1 when no memory command server is stored.
        /// </summary>
        public uint MemorySnapshotCreated(int processId)
        {
            return Call<IMemoryCommandServer>(s => s.MemorySnapshotCreated(processId));
        }

        #endregion

        #region IWorkstationProfilerCommandServer Members

        public int CloseWorkstationProfilerCommandServer()
        {
            return Call<IWorkstationProfilerCommandServer>(s => s.CloseWorkstationProfilerCommandServer());
        }

        /// <summary>
        /// Same ref copy-in, copy-out through a local as the other Config members.
        /// </summary>
        public int ConfigWCFWorkstationProfilerRelay(IWorkstationProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint)
        {
            var endPoint = controllerEndPoint;
            var ret = Call<IWorkstationProfilerCommandServer>(s => s.ConfigWCFWorkstationProfilerRelay(profiler, processId, sessionId, controllerSvcEndPoint, ref endPoint));
            controllerEndPoint = endPoint;
            return ret;
        }

        public int EnableWorkstationProfiler()
        {
            return Call<IWorkstationProfilerCommandServer>(s => s.EnableWorkstationProfiler());
        }

        public int DisableWorkstationProfiler()
        {
            return Call<IWorkstationProfilerCommandServer>(s => s.DisableWorkstationProfiler());
        }

        /// <summary>
        /// This member has its own name, so it needs no explicit implementation.
        /// </summary>
        public int InduceGCWorkstationProfiler()
        {
            return Call<IWorkstationProfilerCommandServer>(s => s.InduceGCWorkstationProfiler());
        }

        #endregion
    }
}
