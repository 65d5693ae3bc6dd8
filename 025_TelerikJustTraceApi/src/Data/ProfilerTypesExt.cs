/*
 * Maps a profiler type to the snapshot type it produces. Tracing and Workstation both yield
 * Tracing snapshots. Any other value throws an Exception naming the type.
 */
using System;
using Telerik.JustTrace.Api.Session.Profilers;

namespace Telerik.JustTrace.Api.Data
{
    public static class ProfilerTypesExt
    {
        public static SnapshotType ConvertToSnapshotType(this ProfilerTypes profilerType)
        {
            switch(profilerType)
            {
                case ProfilerTypes.Sampling:
                    return SnapshotType.Sampling;

                case ProfilerTypes.Tracing:
                case ProfilerTypes.Workstation:
                    return SnapshotType.Tracing;

                case ProfilerTypes.Memory:
                    return SnapshotType.Memory;
                default:
                    throw new Exception(string.Format("Unsupported profiler type '{0}'", profilerType));
            }
        }
    }
}
