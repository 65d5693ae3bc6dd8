/*
 * Stand-in for the native profiler library Telerik.JustTrace.CoreProfilers.dll (its three exports
 * that the in-app profiler API, Telerik.JustTrace.Profiler.Api, calls). No CLR profiler runs here:
 * the library keeps the performance profiler's enabled flag and counts the memory snapshots it is
 * asked for, and writes one line to stderr per call. StandInSnapshotCount() is the stand-in's own
 * export, for tests. Built by gcc into libTelerik.JustTrace.CoreProfilers.so (profiler-dll.targets),
 * which Mono loads for "Telerik.JustTrace.CoreProfilers.dll".
 */
#include <stdio.h>

static int performance_profiler_enabled = 0;
static int memory_snapshot_count = 0;

void SetPerformanceProfilerEnabled(int enabled)
{
    performance_profiler_enabled = enabled != 0;
    fprintf(stderr, "[core-profilers] SetPerformanceProfilerEnabled(%d)\n", performance_profiler_enabled);
}

int IsPerformanceProfilerEnabled(void)
{
    fprintf(stderr, "[core-profilers] IsPerformanceProfilerEnabled() = %d\n", performance_profiler_enabled);
    return performance_profiler_enabled;
}

void GetMemoryProfilerSnapshot(void)
{
    memory_snapshot_count++;
    fprintf(stderr, "[core-profilers] GetMemoryProfilerSnapshot() #%d\n", memory_snapshot_count);
}

int StandInSnapshotCount(void)
{
    return memory_snapshot_count;
}
