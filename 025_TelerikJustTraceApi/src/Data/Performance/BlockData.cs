/*
 * Accumulates timing and hit counts for one block at a given offset. Other blocks, raw or already
 * aggregated, are summed into it. CallTime can leave out time spent in recursive calls.
 */
namespace Telerik.JustTrace.Api.Data.Performance
{
    using System;
    using System.Diagnostics;
    using Telerik.JustTrace.Api.Utilities;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using System.Reflection;

    [DebuggerDisplay("{AggregatedHitCount}, {CallTime} ms, {Hitcount} rawHitcount")]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [CompatibleType]
    public class BlockData
    {
        private readonly bool removeRecursive;

        public BlockData(uint offset = 0, bool removeRecursive = false)
        {
            this.Offset = offset;
            this.removeRecursive = removeRecursive;
        }

        /// <summary>
        /// Offset is not a durable member, so it comes only from the constructor.
        /// </summary>
        public uint Offset { get; private set; }

        [DurableMember]
        private uint TotalTime { get; set; }

        [DurableMember]
        private uint RecursiveTotalTime { get; set; }

        [DurableMember]
        public uint Hitcount { get; private set; }

        public TimeSpan CallTime
        {
            get
            {
                var adjustedTotalTime = removeRecursive ? TotalTime - RecursiveTotalTime : TotalTime; // ticks
                // The tick count is shifted left by 10, which multiplies it by 1024, before
                // conversion; 5 ticks become 5120.
                return CallTreeNode.ToTimeSpan((long)adjustedTotalTime << 10); // nanoseconds
            }
        }

        public ulong AggregatedHitCount { get; private set; }

        /// <summary>
        /// Both times always add up. For hits, a raw block contributes its Hitcount and an
        /// aggregated one its AggregatedHitCount, so partial totals can be merged again.
        /// </summary>
        public void AggregateData(BlockData block, bool isRaw)
        {
            this.RecursiveTotalTime += block.RecursiveTotalTime;
            this.TotalTime += block.TotalTime;
            this.AggregatedHitCount += isRaw ? block.Hitcount : block.AggregatedHitCount;
        }

        [FieldKeys]
        private enum FieldKeys
        {
            Hitcount,
            TotalTime,
            RecursiveTotalTime
        }
    }
}
