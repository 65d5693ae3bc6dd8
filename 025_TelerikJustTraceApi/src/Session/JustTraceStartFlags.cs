/*
 * Defines start options for profiling as combinable bit flags in a 64-bit value.
 */
namespace Telerik.JustTrace.Api.Session
{
    using System;

    [Flags]
    public enum JustTraceStartFlags : long
    {
        None = 0,
        DisablePerformanceProfiler = 0x1,
        /// <summary>
        /// Bit 0x2 has no member, so the values skip from 0x1 to 0x4.
        /// </summary>
        IsProfilingChildProcesses = 0x4,
        CollectAllocationCallStack = 0x8,
        IsProfilerAttached = 0x10,
        IgnoreInternalPlatformCode = 0x20,
        UseMemoryMappedFileForProcessReport = 0x40,
        AccurateObjectAge = 0x80,
        SourceLevelProfiling = 0x100,
        IgnoreTransitions = 0x200,
        IsAllowedGarbageCollection = 0x400,
        MixedModeProfiling = 0x800
    }
}
