/*
 * Collects call-tree node handles per function id, with own time and total time for each node.
 * AddFunction registers a function. AddCallTree then records nodes of that function only, and
 * nodes of functions never registered are dropped without error. With findRecursionTopParent set,
 * a node inside a recursion is recorded under its recursive parent instead. The stored keys are
 * clones of the handles, so the caller's handle objects are not kept.
 */
using System;
using System.Collections.Generic;

namespace Telerik.JustTrace.Api.Data.Performance
{
    public class CallerTreeDataAggregator
    {
        /// <summary>
        /// Function id mapped to the handles recorded for it and their NodeData.
        /// </summary>
        public Dictionary<uint, Dictionary<IPerformanceCallTreeNodeHandle, NodeData>> FunctionGroups
        {
            get;
            private set;
        }

        public CallerTreeDataAggregator()
        {
            this.FunctionGroups = new Dictionary<uint, Dictionary<IPerformanceCallTreeNodeHandle, NodeData>>();
        }

        /// <summary>
        /// Calling this again for the same id keeps the existing group and its data.
        /// </summary>
        public void AddFunction(uint functionId)
        {
            if (!this.FunctionGroups.ContainsKey(functionId))
            {
                this.FunctionGroups.Add(functionId, new Dictionary<IPerformanceCallTreeNodeHandle, NodeData>());
            }
        }

        /// <summary>
        /// The redirect passes false, so it goes up one level only. The parent's own Total becomes
        /// the total time, while own time still comes from this branch.
        /// </summary>
        public void AddCallTree(IPerformanceCallTreeNodeHandle nodeHandle, long ownTimeFromThisBranch, long totalTime, bool findRecursionTopParent)
        {
            Dictionary<IPerformanceCallTreeNodeHandle, NodeData> callTreesForFunction;

            if (!this.FunctionGroups.TryGetValue(nodeHandle.Node.FunctionId, out callTreesForFunction))
            {
                return;
            }

            if (findRecursionTopParent && nodeHandle.Node.RecursiveParent != null)
            {
                this.AddCallTree(nodeHandle.Node.RecursiveParent, ownTimeFromThisBranch, nodeHandle.Node.RecursiveParent.Node.Total, false);
                return;
            }

            NodeData callTreeDescriptor;

            if (callTreesForFunction.TryGetValue(nodeHandle, out callTreeDescriptor))
            {
                // A repeat handle adds own time and replaces the total, e.g. stored own 10 plus 5
                // gives 15. Nodes with ParentId 0 keep their first entry.
                if (nodeHandle.Node.ParentId != 0)
                {
                    var newDescriptor = new NodeData(ownTimeFromThisBranch + callTreeDescriptor.OwnTime, totalTime);
                    callTreesForFunction[nodeHandle] = newDescriptor;
                }
            }
            else
            {
                // The handle must implement ICloneable, or this cast throws InvalidCastException.
                var newClone = (IPerformanceCallTreeNodeHandle)((ICloneable)nodeHandle).Clone();
                callTreesForFunction.Add(newClone, new NodeData(ownTimeFromThisBranch, totalTime));
            }
        }
    }
}
