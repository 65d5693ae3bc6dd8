namespace Telerik.JustTrace.Api.Session.Profilers
{
    using System;
    using Telerik.JustTrace.Api.Data;

    public partial class MemoryProfiler
    {
        /// <summary>
        /// Memory snapshots are taken at one moment; they have no time range.
        /// </summary>
        public ProcessSnapshot GetSnapshot(DateTime start, DateTime end)
        {
            throw new NotSupportedException("Memory snapshots have no time range.");
        }
    }
}
