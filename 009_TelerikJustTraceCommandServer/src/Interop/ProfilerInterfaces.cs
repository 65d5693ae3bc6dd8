/*
 * Declares the COM commands of the four profilers, each returning an int status. They derive from
 * IUnknown only, so they have no IDispatch side. WindowsStoreAppProfilerWrapper implements all
 * four at once and turns each call into a numbered command.
 */
using System.Runtime.InteropServices;

namespace Telerik.JustTrace.CommandServer.Interop
{
    /// <summary>
    /// Implemented by the tracing profiler inside the profilee; handed to ConfigWCFTracingProfilerRelay.
    /// </summary>
    [ComVisible(true), Guid("96936161-0EF5-48A7-9AD5-B92979CB57ED"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPerformanceProfiler
    {
        int EnableTrace();

        int DisableTrace();

        int InduceGC();
    }

    /// <summary>
    /// Sampling commands; the wrapper maps each method to its own command number.
    /// </summary>
    [ComVisible(true), Guid("12A098C7-1F5E-47C0-98E1-AA382DA3AAB0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISamplingProfiler
    {
        int EnableSampling();

        int DisableSampling();

        int SendProfiledInformation();

        int InduceGC();
    }

    /// <summary>
    /// Memory commands; a snapshot may also end the profilee.
    /// </summary>
    [ComVisible(true), Guid("8D2387D3-B9A3-4A8F-BDE7-B36527F2058C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMemoryProfiler
    {
        /// <summary>
        /// When true, the wrapper sends GetSnapshotAndTerminate instead of GetSnapshot.
        /// </summary>
        int GetSnapshot(bool isTerminateProfilee);

        int InduceGC();
    }

    /// <summary>
    /// Its Enable and Disable are implemented explicitly by the wrapper, since their names are
    /// generic.
    /// </summary>
    [ComVisible(true), Guid("361E7169-9E53-4E29-9183-50F1FFEDCB4B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWorkstationProfiler
    {
        int Enable();

        int Disable();

        int InduceGC();
    }
}
