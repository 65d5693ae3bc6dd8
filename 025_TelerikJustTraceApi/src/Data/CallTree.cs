using System.Collections.Generic;
using System.Linq;
using Telerik.JustTrace.Api.Data.Performance;

namespace Telerik.JustTrace.Api.Data
{
    /// <summary>
    /// Represents a call tree node.
    /// </summary>
    public class CallTree
    {
        #region Fields

        /// <summary>
        /// Loads children and parents on demand, so a node keeps only a handle.
        /// </summary>
        private readonly ICallTreeLoader callTreeLoader;
        private readonly CallTreeNodeHandleBase handle;
        private IList<CallTree> children;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Accesses the aggregated call tree node.
        /// </summary>
        public CallTreeNode Node
        {
            get { return this.handle.AggregatedNode; }
        }

        /// <summary>
        /// Represents the node's own time (exclusive).
        /// This value is avaiable only when TimeMeasurementMethod is set to Ticks.)
        /// </summary>
        /// <value>Value in Ticks.</value>
        public long Own
        {
            get { return handle.Own; }
        }

        /// <summary>
        /// Represents the node's own time (exclusive). Always in milliseconds.
        /// </summary>
        public long OwnAverage
        {
            get { return handle.OwnAverage; }
        }

        /// <summary>
        /// Gets access to the underlying call tree node handle.
        /// </summary>
        public CallTreeNodeHandleBase Handle
        {
            get { return this.handle; }
        }

        /// <summary>
        /// Accesses the child call tree nodes.
        /// </summary>
        public IList<CallTree> Children
        {
            get
            {
                // Children are loaded once and cached; later changes from the loader are not seen.
                IList<CallTree> childTrees = this.children ?? (this.children = this.callTreeLoader.GetChildren(this.handle));
                return childTrees;
            }
        }

        /// <summary>
        /// Accesses the parent call tree node.
        /// </summary>
        public CallTree Parent
        {
            get
            {
                // Not cached: each access asks the loader again.
                return this.callTreeLoader.GetParent(this.handle);
            }
        }
        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Creates a call tree node.
        /// </summary>
        /// <param name="handle">The call tree node handle.</param>
        /// <param name="callTreeLoader">The call tree loader.</param>
        public CallTree(CallTreeNodeHandleBase handle, ICallTreeLoader callTreeLoader)
        {
            this.handle = handle;
            this.callTreeLoader = callTreeLoader;
        }

        #endregion // Constructors

        /// <summary>
        /// Accesses the thread snapshot this call tree node belongs to.
        /// </summary>
        public ThreadSnapshot ThreadSnapshot
        {
            get { return this.callTreeLoader.ThreadSnapshot; }
        }

        /// <summary>
        /// Provides the CallStack from the root that leads to this call tree node.
        /// </summary>
        /// <returns>The CallStack.</returns>
        public CallStack GetRootCallStack()
        {
            CallTree parent = this.Parent;
            Stack<ulong> functionIdsWithoutProcessId = new Stack<ulong>();
            // Pushing while walking up and reading the stack later reverses the order, so the
            // outermost frame comes first.
            while (parent != null)
            {
                // Function id 0 is the root; it stands for the thread, so a thread entry is pushed
                // in its place and the walk ends.
                if (parent.Node.FunctionId == 0)
                {
                    functionIdsWithoutProcessId.Push(CallStack.AsThreadEntry(this.ThreadSnapshot.ThreadId));
                    break;
                }
                functionIdsWithoutProcessId.Push(parent.Node.FunctionId);
                parent = parent.Parent;
            }

            // Pushed last so it comes out first in ToArray, ahead of the thread entry.
            functionIdsWithoutProcessId.Push(CallStack.AsProcessEntry(this.ThreadSnapshot.ProcessId));
            return new CallStack(functionIdsWithoutProcessId.ToArray());
        }
    }
}
