/*
 * Per-class totals of allocated objects: how many instances with one class id were counted and
 * their summed size.
 */
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Data.Performance;

namespace Telerik.JustTrace.Api.Data
{
    public class FunctionNodeAllocatedObjectStatistics
    {
        public uint ClassId { get; set; }

        public ulong TotalSize { get; set; }

        public long Count { get; set; }
    }
}
