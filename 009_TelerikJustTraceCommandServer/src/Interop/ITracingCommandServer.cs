using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Telerik.JustTrace.CommandServer.Interop
{
    /// <summary>
    /// Called by the tracing profiler through COM (Config, callbacks) and by the controller through
    /// WCF (the operation contracts).
    /// </summary>
    [ComVisible(true), Guid("D71D9B9F-95D0-4D2D-BAF1-D6E3974F53EA"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ServiceContract]
    public interface ITracingCommandServer
    {
        [OperationContract]
        int ClosePerformaceCommandServer();

        int ConfigWCFTracingProfilerRelay(IPerformanceProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint);

        [OperationContract]
        int EnableTrace();

        [OperationContract]
        int DisableTrace();

        [OperationContract]
        int InduceGC();
    }
}
