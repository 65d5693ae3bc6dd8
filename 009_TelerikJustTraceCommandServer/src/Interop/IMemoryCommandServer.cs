/*
 * The memory profiler's command set, exposed to COM as a dual interface and to WCF for the members
 * marked as operations.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Telerik.JustTrace.CommandServer.Interop
{
    [ComVisible(true), Guid("D71D9B9F-95D0-4D2D-BAF3-D6E3974F53EA"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ServiceContract]
    public interface IMemoryCommandServer
    {
        [OperationContract]
        int CloseMemoryCommandServer();

        /// <summary>
        /// Without OperationContract this stays out of the WCF contract and is reachable through
        /// COM only; the ref endpoint may come back changed.
        /// </summary>
        int ConfigWCFMemoryProfilerRelay(IMemoryProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint);

        [OperationContract]
        int GetMemoryProfilerSnapshot(bool isTerminateProfilee);

        [OperationContract]
        int InduceGC();

        /// <summary>
        /// Also COM-only, and the one member answering with uint.
        /// </summary>
        uint MemorySnapshotCreated(int processId);
    }
}
