/*
 * Declares a WCF service contract through which an endpoint address subscribes to or unsubscribes
 * from a process and session. The same contract carries profiler reports: changes in symbol
 * loading, creation of a memory snapshot, a launcher subscription and the start of a Windows Store
 * app.
 */
namespace Telerik.JustTrace.Api.Session.Controller
{
    using System;
    using System.ServiceModel;

    [ServiceContract]
    public interface IProfilerNotification
    {
        [OperationContract]
        int Subscribe(string subscriberEndPointAddress, int processId, Guid sessionId, Guid profilerGuid);

        /// <summary>
        /// Takes the same arguments as Subscribe except the profiler GUID.
        /// </summary>
        [OperationContract]
        int Unsubscribe(string subscriberEndPointAddress, int processId, Guid sessionId);

        [OperationContract]
        uint ProfilerLoadingSymbolsChanged(int processId, bool isLoadingSymbols);

        [OperationContract]
        uint MemorySnapshotCreated(int processId);

        [OperationContract]
        int SubscribeLauncher(int processId);

        [OperationContract]
        int ReportWindowsStoreAppStarted(int windowsStoreAppProcessId, Guid sessionId, string appUserModelId);
    }
}
