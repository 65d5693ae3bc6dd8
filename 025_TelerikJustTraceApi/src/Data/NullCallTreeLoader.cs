/*
 * Stands in for a call tree loader with no data. It reports no root or parents, no children or
 * method instances, zero elapsed and suspended time, and no source-level data. Disposing it does
 * nothing.
 */
namespace Telerik.JustTrace.Api.Data
{
    using System.Collections.Generic;

    public class NullCallTreeLoader : ICallTreeLoader, System.IDisposable
    {
        public ThreadSnapshot ThreadSnapshot { get; set; }

        public CallTree GetParent(CallTreeNodeHandleBase callTreeNode)
        {
            return null;
        }

        public IEnumerable<CallStack> GetMethodInstances(ThreadSnapshot threadSnapshot, uint functionId, bool removeDuplicateHashes)
        {
            return EmptyCallStacks;
        }

        public long TimeElapsed
        {
            get
            {
                return 0;
            }
        }

        public long TimeSuspended
        {
            get
            {
                return 0;
            }
        }

        public CallTree GetRoot()
        {
            return null;
        }

        public IList<CallTree> GetChildren(CallTreeNodeHandleBase callTreeNode)
        {
            return EmptyCallTree;
        }

        /// <summary>
        /// Children and method instances come back as these shared empty arrays rather than null,
        /// so callers can enumerate them directly.
        /// </summary>
        private static readonly CallTree[] EmptyCallTree = new CallTree[0];
        private static readonly CallStack[] EmptyCallStacks = new CallStack[0];

        /// <summary>
        /// A single shared instance; its settable ThreadSnapshot is seen by every holder of it.
        /// </summary>
        public static readonly NullCallTreeLoader Instance = new NullCallTreeLoader();

        public void Dispose()
        {
        }

        public bool HasSourceLevelData()
        {
            return false;
        }
    }

}
