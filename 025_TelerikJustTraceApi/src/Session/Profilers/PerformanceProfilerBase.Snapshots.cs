namespace Telerik.JustTrace.Api.Session.Profilers
{
    using System;
    using System.Collections.Generic;
    using Telerik.JustTrace.Api.Data;

    public abstract partial class PerformanceProfilerBase
    {
        /// <summary>
        /// Performance data is written as it is collected; there is nothing to wait for.
        /// </summary>
        public bool HasPendingSnapshots()
        {
            return false;
        }

        /// <summary>
        /// Everything collected so far.
        /// </summary>
        public IEnumerable<ProcessSnapshot> GetSnapshot()
        {
            return new[] { this.GetSnapshot(DateTime.MinValue, DateTime.Now) };
        }
    }
}
