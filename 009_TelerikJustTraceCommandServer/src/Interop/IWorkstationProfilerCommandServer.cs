/*
 * The workstation profiler's command set, exposed to COM as a dual interface and to WCF for the
 * members marked as operations.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Telerik.JustTrace.CommandServer.Interop
{
    [ComVisible(true), Guid("D71D9B9F-95D0-4D2D-BAF4-D6E3974F53EA"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ServiceContract]
    public interface IWorkstationProfilerCommandServer
    {
        [OperationContract]
        int CloseWorkstationProfilerCommandServer();

        /// <summary>
        /// Missing OperationContract keeps it off WCF, so only COM callers reach it; the ref
        /// endpoint may be rewritten.
        /// </summary>
        int ConfigWCFWorkstationProfilerRelay(IWorkstationProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint);

        [OperationContract]
        int EnableWorkstationProfiler();

        [OperationContract]
        int DisableWorkstationProfiler();

        [OperationContract]
        int InduceGCWorkstationProfiler();
    }
}
