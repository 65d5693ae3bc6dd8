/*
 * The sampling profiler's command set, exposed to COM as a dual interface and to WCF for the
 * members marked as operations.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Telerik.JustTrace.CommandServer.Interop
{
    [ComVisible(true), Guid("D71D9B9F-95D0-4D2D-BAF2-D6E3974F53EA"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ServiceContract]
    public interface ISamplingCommandServer
    {
        [OperationContract]
        int CloseSamplingCommandServer();

        /// <summary>
        /// Not a WCF operation, so only COM callers reach it; controllerEndPoint is passed by
        /// reference and may be rewritten.
        /// </summary>
        int ConfigWCFSamplingProfilerRelay(ISamplingProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint);

        [OperationContract]
        int EnableSampling();

        [OperationContract]
        int DisableSampling();

        [OperationContract]
        int SendProfiledInformation();

        [OperationContract]
        int InduceGC();

        /// <summary>
        /// COM-only as well; its uint result differs from the int results above.
        /// </summary>
        uint ProfilerLoadingSymbolsChanged(int processId, bool isLoadingSymbols);
    }
}
