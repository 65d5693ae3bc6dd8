using System.Runtime.InteropServices;

namespace Telerik.JustTrace.CommandServer.Interop
{
    // The profilers' class ids. The relay sends them with Subscribe, where the controller matches
    // them against the session's profiler GUID.

    [Guid("29A031AE-DB5C-11DA-A840-951CD5F94E30")]
    public static class PerformanceProfilerClass
    {
    }

    [Guid("264A6B58-DB53-11DA-9F2F-0050BF59FCCA")]
    public static class SamplingProfilerClass
    {
    }

    [Guid("984AAA83-D02C-43B1-AB91-7BB8396A5B8A")]
    public static class MemoryProfilerClass
    {
    }

    [Guid("1E97C09A-7EAA-45C5-B7DA-75634CCAFAA4")]
    public static class WorkstationProfilerClass
    {
    }
}
