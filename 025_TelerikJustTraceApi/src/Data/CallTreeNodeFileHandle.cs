/*
 * Wraps a list of node descriptors read from a file. At construction the loader folds them into
 * one aggregated call tree node and an own value, which the base class's average relies on.
 */
using System.Collections.Generic;

using Telerik.JustTrace.Api.Data;

namespace Telerik.JustTrace.Api.Data
{
    public class CallTreeNodeFileHandle : CallTreeNodeHandleBase
    {
        public readonly IList<NodeDescriptor> NodeDescriptors;

        private readonly CallTreeNode aggregatedNode;
        private readonly long own;

        public override CallTreeNode AggregatedNode
        {
            get { return aggregatedNode; }
        }

        public override long Own
        {
            get { return own; }
        }

        public CallTreeNodeFileHandle(CallTreeFileLoader loader, IList<NodeDescriptor> nodeDescriptors)
        {
            this.NodeDescriptors = nodeDescriptors;
            // Both readonly fields are filled by reference here, so they are set once and only
            // read afterwards.
            loader.AggregateNodeDescriptors(ref aggregatedNode, ref own, nodeDescriptors);
        }
    }
}
