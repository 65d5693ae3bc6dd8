using System.Collections.Generic;
using System.Linq;
using Telerik.JustTrace.Api.Data.Performance;

namespace Telerik.JustTrace.Api.Data
{
	/// <summary>
	/// Call stack of a function call.
	/// </summary>
	public class CallStack : IEnumerable<ulong>
	{
		/// <summary>
		/// -1 means no origin thread has been assigned.
		/// </summary>
		public int OriginThreadId { get; set; }

		/// <summary>
		/// The top bit marks a process entry and the next bit a thread entry. The low 32 bits hold
		/// the id or the function id.
		/// </summary>
		const ulong ProcessEntry = 0x8000000000000000;
		const ulong ThreadEntry = 0x4000000000000000;

		private readonly ulong[] callStackData;

		/// <summary>
		/// Creates new <see cref="CallStack"/> instance.
		/// </summary>
		/// <param name="callStack">Call Stack that contains FunctionID and thread/process info.</param>
		public CallStack(params ulong[] callStack)
		{
			this.callStackData = callStack;
			this.OriginThreadId = -1;
		}

		/// <summary>
		/// Gets callstack as is.
		/// </summary>
		public ulong[] Data
		{
			get { return this.callStackData; }
		}

		/// <summary>
		/// Gets the call stack depth.
		/// </summary>
		public int Length
		{
			get { return this.callStackData.Length; }
		}

		/// <summary>
		/// Tests if the call stack starts (beginning on 0 position) with another call stack.
		/// </summary>
		/// <param name="callStack">Call stack to find.</param>
		/// <returns></returns>
		public bool StartsWith(CallStack callStack)
		{
			if (this.callStackData.Length < callStack.callStackData.Length)
				return false;

			for (int i = 0; i < callStack.callStackData.Length; i++)
			{
				if (this.callStackData[i] != callStack.callStackData[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Enumerates the call stack data.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<ulong> GetEnumerator()
		{
			return ((IEnumerable<ulong>)this.callStackData).GetEnumerator();
		}

		/// <summary>
		/// Enumerates the call stack data.
		/// </summary>
		/// <returns></returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.callStackData.GetEnumerator();
		}

		/// <summary>
		/// Extracts function id from 64-bit word
		/// </summary>
		/// <param name="step"></param>
		/// <returns>The function id</returns>
		public static uint Fid(ulong step)
		{
			// Example: 0x4000000000000007 gives 7. The marker bits are dropped.
			return (uint)(step & 0xffffffff);
		}

		/// <summary>
		/// Generates 64-bit word that marks thead entry
		/// </summary>
		/// <param name="threadId">The thread id</param>
		/// <returns>64-bit word that marks thead entry</returns>
		public static ulong AsThreadEntry(int threadId)
		{
			return ((ulong)threadId) | ThreadEntry;
		}

		/// <summary>
		/// Generates 64-bit word that marks process entry
		/// </summary>
		/// <param name="processId">The process id</param>
		/// <returns>64-bit word that marks process entry</returns>
		public static ulong AsProcessEntry(int processId)
		{
			return ((ulong)processId) | ProcessEntry;
		}

		/// <summary>
		/// Checks if the 64-bit word marks thread entry
		/// </summary>
		/// <param name="step">The 64-bit word</param>
		/// <returns>True if the argument marks thread entry</returns>
		public static bool IsThreadEntry(ulong step)
		{
			return ((step & ThreadEntry) != 0);
		}

		/// <summary>
		/// Checks if the 64-bit word marks process entry
		/// </summary>
		/// <param name="step">The 64-bit word</param>
		/// <returns>True if the argument marks process entry</returns>
		public static bool IsProcessEntry(ulong step)
		{
			return ((step & ProcessEntry) != 0);
		}

        /// <summary>
        /// Trie node. A null childrenIndexes marks the end of a stack, and no longer stack may
        /// continue past it.
        /// </summary>
        class CallstackTrieNode
        {
            public ulong NodeId;
            public Dictionary<ulong, int> childrenIndexes;
        }

        /// <summary>
        /// Removes prefixed callstacks and generates only unique callstacks (suffix callstacks)
        /// </summary>
        /// <param name="callStacks">Source callstacks</param>
        /// <returns>Unique callstacks</returns>
        public static IEnumerable<CallStack> RemovePrefixedCallstacks(IEnumerable<CallStack> callStacks)
        {
            List<CallstackTrieNode> callstackTrieNodes = new List<CallstackTrieNode>() 
            { 
                new CallstackTrieNode() { childrenIndexes = new Dictionary<ulong,int>(), NodeId = 0, }
            };

            foreach (var callstack in callStacks)
            {
                int curIdx = 0;
                for (int i = 0; i < callstack.Data.Length; i++)
                {
                    ulong nodeId = callstack.Data[i];
                    var curNode = callstackTrieNodes[curIdx];
                    // A terminal node was reached, so the rest of this stack is dropped and that
                    // shorter stack is kept.
                    if (curNode.childrenIndexes == null)
                        break;

                    if (curNode.childrenIndexes.ContainsKey(nodeId))
                    {
                        curIdx = curNode.childrenIndexes[nodeId];
                        if (i + 1 == callstack.Data.Length)
                            callstackTrieNodes[curIdx].childrenIndexes = null;
                    }
                    else
                    {
                        int newIdx = callstackTrieNodes.Count;
                        curNode.childrenIndexes.Add(nodeId, newIdx);

                        callstackTrieNodes.Add(new CallstackTrieNode() { NodeId = nodeId });

                        // Only nodes in the middle of a stack get a children map. The last node
                        // stays null, which makes it a leaf.
                        if (i + 1 < callstack.Data.Length)
                            callstackTrieNodes[newIdx].childrenIndexes = new Dictionary<ulong, int>();

                        curIdx = newIdx;
                    }
                }
            }

            return GenerateUniqueCallstacksFromTrie(callstackTrieNodes, 0, new List<ulong>());
        }

        /// <summary>
        /// Depth-first walk. curCallStack is shared and restored after each child, so every yielded
        /// stack is copied with ToArray. A trie holding only its root yields one empty stack.
        /// </summary>
        private static IEnumerable<CallStack> GenerateUniqueCallstacksFromTrie(List<CallstackTrieNode> callstackTrieNodes, int curNodeIdx, List<ulong> curCallStack)
        {
            if (callstackTrieNodes[curNodeIdx].childrenIndexes == null)
            {
                yield return new CallStack(curCallStack.ToArray()); //End of sequence
                yield break;
            }

            foreach (int childIdx in callstackTrieNodes[curNodeIdx].childrenIndexes.Values)
            {
                curCallStack.Add(callstackTrieNodes[childIdx].NodeId);
                foreach (var childUnique in GenerateUniqueCallstacksFromTrie(callstackTrieNodes, childIdx, curCallStack))
                    yield return childUnique;
                curCallStack.RemoveAt(curCallStack.Count - 1);
            }
        }
    }

    public struct MethodIndexData
    {
        public readonly HeaderInfo Header;
        public readonly CallTreeNode Node;
        public readonly CallStack CallStack;

        public MethodIndexData(HeaderInfo header, CallTreeNode node, CallStack callStack)
        {
            Header = header;
            Node = node;
            CallStack = callStack;
        }
    }
}
