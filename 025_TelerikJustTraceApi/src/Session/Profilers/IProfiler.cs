/*
 * Describes a profiler of a given type and GUID that can report pending snapshots and return them,
 * either all together or for a time range.
 */
namespace Telerik.JustTrace.Api.Session.Profilers
{
    using System;
    using System.Collections.Generic;

    using Telerik.JustTrace.Api.Data;

    public interface IProfiler : IDisposable
    {
        ProfilerTypes Type { get; }

        Guid ProfilerGuid { get; }

        bool IsAttachable { get; }

        bool HasPendingSnapshots();

        /// <summary>
        /// Returns a sequence, while the time-range overload returns one snapshot.
        /// </summary>
        IEnumerable<ProcessSnapshot> GetSnapshot();

        ProcessSnapshot GetSnapshot(DateTime start, DateTime end);
    }
}
