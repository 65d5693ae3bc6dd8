/*
 * Base for call tree node handles: subclasses supply the aggregated node and own value, and this
 * class derives an average own value per hit.
 */
using System;

namespace Telerik.JustTrace.Api.Data
{
    public abstract class CallTreeNodeHandleBase
    {
        public abstract CallTreeNode AggregatedNode { get; }
        public abstract Int64 Own { get; }

        public Int64 OwnAverage
        {
            get
            {
                var performanceNode = AggregatedNode as CallTreeNode.PerformanceCallTreeNode;

                if (performanceNode == null)
                {
                    return 0;
                }
                else
                {
                    // Example: Own 900 with HitCount 3 gives 300; a HitCount of 0 or less divides
                    // by 1, so the result is Own itself.
                    return this.Own / (performanceNode.HitCount > 0 ? performanceNode.HitCount : 1);
                }
            }
        }
    }
}
