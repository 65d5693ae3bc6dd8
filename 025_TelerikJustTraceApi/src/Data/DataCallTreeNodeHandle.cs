/*
 * Wraps an optional, already aggregated call tree node as a handle whose Own value is always zero.
 */
using Telerik.JustTrace.Api.Data.Memory;

namespace Telerik.JustTrace.Api.Data
{
    public class DataCallTreeNodeHandle : CallTreeNodeHandleBase
    {
        private readonly CallTreeNode aggregatedNode;

        /// <summary>
        /// The node may be null, in which case AggregatedNode returns null.
        /// </summary>
        public DataCallTreeNodeHandle(CallTreeNode node = null)
        {
            this.aggregatedNode = node;
        }

        public override CallTreeNode AggregatedNode
        {
            get { return this.aggregatedNode; }
        }

        public override long Own
        {
            get { return 0; }
        }
    }
}
