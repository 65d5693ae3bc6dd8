/*
 * Reads per-thread call trees from the nodes.dat, methodIndex.dat and headers.dat files of a
 * thread data directory, and can merge several snapshots into one tree and write it back out.
 * Create opens the readers and picks a concrete subclass by profiler type; subclasses supply the
 * node size, node decoding and the merging of per-node data. On reading, node 0 of each selected
 * snapshot becomes one root handle, and GetChildren and GetParent follow fixed-size node records
 * by id, grouping matches from different snapshots by FunctionId. Serialization rebuilds each
 * snapshot in memory, merges them by function id, renumbers breadth-first and writes nodes, a
 * method index and a single header.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Data
{
    public abstract class CallTreeFileLoader : ICallTreeLoader, IDisposable
    {
        /// <summary>
        /// Method index record pairing a function id with the id of the first tree node that calls
        /// it; ReadMethodIndex reads these through CompatibleReader.
        /// </summary>
        [CompatibleType]
        [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
        public struct _FunctionNode
        {
            [DurableMember]
            public uint FoundFunctionId; 
            [DurableMember]
            public uint NodeId;

            [FieldKeys]
            private enum FieldKeys : int
            {
                FoundFunctionId = 0,
                NodeId = 1,
            }
        }

        /// <summary>
        /// Mutable tree node with an explicit child list, used only while snapshots are merged and
        /// renumbered before saving.
        /// </summary>
        protected class InMemTree
        {
            public CallTreeNode Node;

            private readonly List<InMemTree> children;

            internal InMemTree(CallTreeNode data)
            {
                // Rejecting null here means a freshly built tree always has a node to merge into,
                // though the public Node field can still be reassigned later.
                if (data == null)
                {
                    throw new ArgumentNullException("data");
                }

                this.children = new List<InMemTree>();
                this.Node = data;
            }

            public IList<InMemTree> Children
            {
                get { return this.children; }
            }
        }

        /// <summary>
        /// Small buffer for the read streams, since node reads seek to scattered positions rather
        /// than streaming through the file.
        /// </summary>
        private const int IoBufferSize = 512;

        /// <summary>
        /// One reader per managed thread id, so threads calling GetChildren or GetParent at the
        /// same time never move each other's stream position; readers are opened on a thread's
        /// first access and closed in Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<int, VersionedBinaryReader> nodesReadersMap =
            new ConcurrentDictionary<int, VersionedBinaryReader>();

        private VersionedBinaryReader methodIndexReader;
        private string threadDataDirectory;
        private string nodeFilePath;
        /// <summary>
        /// Format version handed to every reader opened later; Create copies it from the first node
        /// reader, not from its own version argument.
        /// </summary>
        private int version;
        /// <summary>
        /// Stays null until EligibleSnapshots loads it lazily, or until
        /// DeserializeEligibleSnapshots fills it with a single header.
        /// </summary>
        private IList<HeaderInfo> eligibleSnapshots;

        private readonly object syncObject = new object();

        /// <summary>
        /// Both bounds are stored in UTC; a missing bound stays null.
        /// </summary>
        public CallTreeFileLoader(DateTime? startTime, DateTime? endTime)
        {
            this.StartTime = startTime.HasValue ? startTime.Value.ToUniversalTime() : (DateTime?)null;
            this.EndTime = endTime.HasValue ? endTime.Value.ToUniversalTime() : (DateTime?)null;
        }

        /// <summary>
        /// The first access on a new thread opens another stream on nodeFilePath with the stored
        /// version, so both must already be set, as Create does, before any other thread reads.
        /// </summary>
        protected VersionedBinaryReader nodesReader
        {
            get
            {
                var reader = nodesReadersMap.GetOrAdd(Thread.CurrentThread.ManagedThreadId,
                    (key) => new VersionedBinaryReader(OpenFile(nodeFilePath), version));
                return reader;
            }
        }

        protected int Version
        {
            get { return version; }
        }

        /// <summary>
        /// ReadWrite sharing lets the file be read while another handle writes to it; OpenOrCreate
        /// makes a missing file appear empty instead of throwing.
        /// </summary>
        protected static Stream OpenFile(string path)
        {
            return new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite, IoBufferSize);
        }

        /// <summary>
        /// Opens nodes.dat and methodIndex.dat in the directory and, unlike the other overload,
        /// stores the directory, which GetEligibleSnapshots needs to find headers.dat.
        /// </summary>
        public static CallTreeFileLoader Create(ProfilerTypes profilerType, DateTime? startTime, DateTime? endTime, string threadDataDir, object additionalArgs, int version)
        {
            var nodeFile = Path.Combine(threadDataDir, "nodes.dat");
            var nodeReader = new VersionedBinaryReader(OpenFile(nodeFile), version);
            var methodIndexReader = new VersionedBinaryReader(OpenFile(Path.Combine(threadDataDir, "methodIndex.dat")), version);
            var callTreeFileLoader = Create(profilerType, startTime, endTime, nodeReader, nodeFile, methodIndexReader, additionalArgs, threadDataDir);
            callTreeFileLoader.threadDataDirectory = threadDataDir;
            return callTreeFileLoader;
        }

        /// <summary>
        /// The memory loader casts additionalArgs to AllocatedObjectsFileLoader, so any other type
        /// throws here; tracing and sampling share the performance loader. The supplied node reader
        /// is registered as the calling thread's reader, so that thread reuses it and Dispose
        /// closes it.
        /// </summary>
        public static CallTreeFileLoader Create(ProfilerTypes profilerType, DateTime? startTime, DateTime? endTime, VersionedBinaryReader nodeReader, string nodeFilePath, VersionedBinaryReader methodIndexReader, object additionalArgs, string threadDataDir)
        {
            CallTreeFileLoader loader;
            switch (profilerType)
            {
                case ProfilerTypes.Memory:
                    loader = new Data.Memory.MemoryCallTreeFileLoader(startTime, endTime, (Data.Memory.AllocatedObjectsFileLoader)additionalArgs, nodeReader.Version);
                    break;
                case ProfilerTypes.Tracing:
                case ProfilerTypes.Sampling:
                    loader = new Data.Performance.PerformanceCallTreeFileLoader(startTime, endTime, threadDataDir, nodeReader.Version);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("profilerType", string.Format("Unsupported profiler type ({0})", profilerType));
            }
            loader.version = nodeReader.Version;
            loader.nodeFilePath = nodeFilePath;
            loader.nodesReadersMap[Thread.CurrentThread.ManagedThreadId] = nodeReader;
            loader.methodIndexReader = methodIndexReader;
            return loader;
        }

        public ThreadSnapshot ThreadSnapshot { get; set; }

        /// <summary>
        /// Taken from the last selected snapshot, or 0 when none are selected; reading it triggers
        /// the lazy header load.
        /// </summary>
        public long TimeElapsed
        {
            get
            {
                if (this.EligibleSnapshots.Count <= 0)
                {
                    return 0;
                }

                return this.EligibleSnapshots.Last().TimeElapsed;
            }
        }

        public long TimeSuspended
        {
            get
            {
                if (this.EligibleSnapshots.Count <= 0)
                {
                    return 0;
                }

                return this.EligibleSnapshots.Last().TimeSuspended;
            }
        }

        public abstract void AggregateNodeDescriptors(ref CallTreeNode node, ref long Own, IList<NodeDescriptor> nodeDescriptors);

        public abstract bool HasSourceLevelData();

        protected abstract CallTreeNode CreateRootNode();

        protected abstract int NodeSize { get; }

        protected abstract CallTreeNode ReadNode(VersionedBinaryReader reader, uint nodeId);

        protected abstract CallTreeNode ReadNode(byte[] rawData, uint nodeId);

        protected abstract void CreateInitialMergeList(CallTreeNode callTreeNode);

        protected abstract void MergeNodes(CallTreeNode dest, CallTreeNode src, Stream allocatedObjects);

        protected abstract uint SaveTree(InMemTree tree, Stream stream);

        protected abstract void WriteAllocatedObjects(CallTreeNode callTreeNode, Stream allocatedObjects);

        /// <summary>
        /// Nodes are fixed-size records indexed by id within a snapshot's region, e.g. offset 1000,
        /// NodeSize 32 and id 3 give position 1096.
        /// </summary>
        private CallTreeNode ReadNode(long offset, uint nodeId, VersionedBinaryReader reader)
        {
            long nodeOffset = offset + nodeId * this.NodeSize;
            reader.BaseStream.Seek(nodeOffset, SeekOrigin.Begin);
            return ReadNode(reader, nodeId);
        }

        protected DateTime? StartTime { get; private set; }

        protected DateTime? EndTime { get; private set; }

        /// <summary>
        /// The lock makes concurrent first accesses load the headers only once and share the same
        /// list.
        /// </summary>
        internal IList<HeaderInfo> EligibleSnapshots
        {
            get
            {
                lock (syncObject)
                {
                    return eligibleSnapshots ?? (eligibleSnapshots = GetEligibleSnapshots());
                }
            }
        }

        /// <summary>
        /// Replaces the selection with the one header read from headerReader, matching the single
        /// header SaveHeader writes, and skips the headers.dat lookup.
        /// </summary>
        internal void DeserializeEligibleSnapshots(VersionedBinaryReader headerReader)
        {
            this.eligibleSnapshots = new List<HeaderInfo>();
            var headerInfo = HeaderInfo.ReadHeaderInfo(headerReader);
            this.eligibleSnapshots.Add(headerInfo);
        }

        /// <summary>
        /// Every per-thread node reader is closed, and the method index reader is cleared so a
        /// second call skips it.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var reader in nodesReadersMap.Values)
            {
                reader.Close();
            }

            if (methodIndexReader != null)
            {
                methodIndexReader.Close();
                methodIndexReader = null;
            }
        }

        public CallTree GetRoot()
        {
            return this.LoadTreeRoot();
        }

        /// <summary>
        /// Each descriptor in the handle stands for the same call path in one snapshot; children
        /// from all snapshots are grouped by FunctionId, so a function called under this path in
        /// three snapshots becomes one child CallTree with three descriptors.
        /// </summary>
        public IList<CallTree> GetChildren(CallTreeNodeHandleBase ihandle)
        {
            CallTreeNodeFileHandle handle = (CallTreeNodeFileHandle)ihandle;
            var childrenTreeList = new List<CallTree>();
            var childNodeDescriptors = new Dictionary<uint, IList<NodeDescriptor>>();

            var reader = nodesReader;
            foreach (var nodeDescriptor in handle.NodeDescriptors)
            {
                // A node whose FirstChildId equals its own id has no children.
                if (nodeDescriptor.Node.NodeId != nodeDescriptor.Node.FirstChildId)
                {
                    uint curNodeId = nodeDescriptor.Node.NodeId;
                    uint nextNodeId = nodeDescriptor.Node.FirstChildId;
                    // The sibling chain ends at a node whose NextSiblingId points to itself.
                    while (curNodeId != nextNodeId)
                    {
                        CallTreeNode child = ReadNode(nodeDescriptor.SnapshotHeader.Offset, nextNodeId, reader);
                        IList<NodeDescriptor> childCollection = null;
                        if (!childNodeDescriptors.TryGetValue(child.FunctionId, out childCollection))
                        {
                            childCollection = new List<NodeDescriptor>();
                            childNodeDescriptors.Add(child.FunctionId, childCollection);
                        }
                        childCollection.Add(new NodeDescriptor(nodeDescriptor.SnapshotHeader, child));
                        curNodeId = child.NodeId;
                        nextNodeId = child.NextSiblingId;
                    }
                }
            }

            foreach (var childFuncGroup in childNodeDescriptors)
            {
                CallTreeNodeHandleBase childHandle = new CallTreeNodeFileHandle(this, childFuncGroup.Value);
                var childTree = new CallTree(childHandle, this);
                childrenTreeList.Add(childTree);
            }

            return childrenTreeList;
        }

        /// <summary>
        /// A node whose ParentId equals its own id is a root; when every descriptor is a root, no
        /// parent handle is built and null is returned.
        /// </summary>
        public CallTree GetParent(CallTreeNodeHandleBase ihandle)
        {
            var reader = nodesReader;
            CallTreeNodeFileHandle handle = (CallTreeNodeFileHandle)ihandle;

            var parents = new List<NodeDescriptor>();
            foreach (var nodeDescriptor in handle.NodeDescriptors)
            {
                if (nodeDescriptor.Node.NodeId != nodeDescriptor.Node.ParentId)
                {
                    uint parentId = nodeDescriptor.Node.ParentId;
                    CallTreeNode parent = ReadNode(nodeDescriptor.SnapshotHeader.Offset, parentId, reader);
                    parents.Add(new NodeDescriptor(nodeDescriptor.SnapshotHeader, parent));
                }
            }

            if (parents.Count == 0)
                return null;

            CallTreeNodeHandleBase parentHandle = new CallTreeNodeFileHandle(this, parents);
            return new CallTree(parentHandle, this);
        }

        /// <summary>
        /// Climbs parent links from nodeId; the first node read is returned through FuncNode.
        /// Function ids are pushed while climbing and popped afterwards so frames run from the
        /// outermost call down. For node 7 with parent 3 whose parent is 0, nodes 7 and 3 are read
        /// and the frames are process, thread, function of 3, function of 7.
        /// </summary>
        private CallStack GetFunctionCallstack(ThreadSnapshot thread, long offset, uint nodeId, out CallTreeNode FuncNode)
        {
            var callstacksFrames = new List<ulong>();
            callstacksFrames.Add(CallStack.AsProcessEntry(thread.ProcessId));
            callstacksFrames.Add(CallStack.AsThreadEntry(thread.ThreadId));

            CallTreeNode node = null;
            Stack<ulong> revertedEntries = new Stack<ulong>();
            var reader = nodesReader;
            FuncNode = null;
            do
            {
                // Same position arithmetic as the private ReadNode overload.
                reader.BaseStream.Seek(offset + (nodeId * this.NodeSize), SeekOrigin.Begin);
                node = ReadNode(reader, nodeId);
                if( FuncNode == null )
                {
                    FuncNode = node;
                }
                // The loop stops after a node whose parent is 0, so root node 0 is only included
                // when the walk starts at it.
                revertedEntries.Push(node.FunctionId);
                nodeId = node.ParentId;
            }
            while (node.ParentId != 0);

            while (revertedEntries.Count != 0)
            {
                callstacksFrames.Add(revertedEntries.Pop());
            }

            return new CallStack(callstacksFrames.ToArray());
        }

        /// <summary>
        /// Each snapshot's root is node 0 of its region; any exception is logged and null returned,
        /// and null is also returned when no snapshot is selected.
        /// </summary>
        private CallTree LoadTreeRoot()
        {
            CallTree ret = null;
            var logger = LoggerFactory.Get();

            try
            {
                var reader = nodesReader;
                var eligibleSnapshots = EligibleSnapshots;
                if( eligibleSnapshots.Count > 0 )
                {
                    var nodeDescriptors = new List<NodeDescriptor>();
                    foreach (var eligibleSnapshot in eligibleSnapshots)
                    {
                        var nodeDesc = new NodeDescriptor(eligibleSnapshot, ReadNode(eligibleSnapshot.Offset, 0, reader));
                        nodeDescriptors.Add(nodeDesc);
                    }

                    CallTreeNodeHandleBase handle = new CallTreeNodeFileHandle(this, nodeDescriptors);
                    ret = new CallTree(handle, this);
                }
            }
            catch (Exception ex)
            {
                logger.Write(null, ex.ToString(), LogEntryType.Error, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Uses threadDataDirectory, which only the directory-based Create sets, and passes the UTC
        /// start and end bounds to CheckpointHeaderHelper.
        /// </summary>
        private IList<HeaderInfo> GetEligibleSnapshots()
        {
            string headersFile = Path.Combine(this.threadDataDirectory, "headers.dat");
            var headerHelper = new CheckpointHeaderHelper<HeaderInfo>(StartTime, EndTime, headersFile, version, HeaderInfo.ReadHeaderInfo);
            return headerHelper.GetEligibleSnapshots();
        }

        /// <summary>
        /// Lazy: nothing is read until the result is enumerated.
        /// </summary>
        public IEnumerable<CallStack> GetMethodInstances(ThreadSnapshot threadSnapshot, uint functionId, bool removeDuplicateHashes)
        {
            return ReadMethodIndex(threadSnapshot, functionId, removeDuplicateHashes).Select(mi => mi.CallStack);
        }

        /// <summary>
        /// For each selected snapshot, scans its method index section linearly for functionId,
        /// whose record holds the first node of that function, then follows the NextFunctionId
        /// chain until a node points to itself. The PathHash set is shared across snapshots, so
        /// with removeDuplicateHashes a path already returned from an earlier snapshot is skipped.
        /// </summary>
        protected IEnumerable<MethodIndexData> ReadMethodIndex(ThreadSnapshot threadSnapshot, uint functionId, bool removeDuplicateHashes)
        {
            var headers = EligibleSnapshots;
            var pathHashes = new HashSet<uint>();
            foreach (var header in headers)
            {
                methodIndexReader.BaseStream.Seek(header.MethodIndexOffset, SeekOrigin.Begin);
                // nodeId is only used when a matching record sets found.
                uint nodeId = 0;
                bool found = false;
                for (int i = 0; i < header.MethodIndexLength; ++i)
                {
                    var fun = CompatibleReader<_FunctionNode>.Read(methodIndexReader);
                    uint curFunctionId = fun.FoundFunctionId;
                    nodeId = fun.NodeId;
                    if (curFunctionId == functionId)
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    CallTreeNode funcNode;
                    do
                    {
                        CallStack callstack = GetFunctionCallstack(threadSnapshot, header.Offset, nodeId, out funcNode);
                        if (!removeDuplicateHashes || !pathHashes.Contains(funcNode.PathHash))
                        {
                            if (removeDuplicateHashes)
                            {
                                pathHashes.Add(funcNode.PathHash);
                            }
                            yield return new MethodIndexData(header, funcNode, callstack);
                        }
                        // Moves to the next node of the same function in this snapshot.
                        nodeId = funcNode.NextFunctionId;
                    }
                    while (funcNode.NextFunctionId != funcNode.NodeId);
                }
            }
        }

        /// <summary>
        /// Writes a 20-byte zero block to allocatedObjects, then numbers nodes breadth-first from 0
        /// while writing each node's allocated objects in that same order. Links default to the
        /// node's own id, meaning none, and are then pointed at real ids; for a root with children
        /// A and B, and C under A, the ids are 0,1,2,3, the root's FirstChildId is 1, A's
        /// NextSiblingId is 2 and A's FirstChildId is 3. PathHash becomes the node id, so every
        /// node gets a distinct value.
        /// </summary>
        private uint PrepareTreeIdsAndBuildIndex(InMemTree tree, out InMemIndex inMemIndex, Stream allocatedObjects)
        {
            byte[] buffer = new byte[20];
            allocatedObjects.Write(buffer, 0, buffer.Length);
            
            inMemIndex = new InMemIndex();

            uint nodeId = 0;
            Dictionary<uint, InMemTree> nodeLookup = new Dictionary<uint, InMemTree>();
            Queue<InMemTree> trees = new Queue<InMemTree>();
            tree.Node.NodeId = nodeId++;
            // The root links to itself in every field, which GetParent and GetChildren read as no
            // parent, no sibling and no child.
            tree.Node.PathHash = tree.Node.NextFunctionId = tree.Node.ParentId = tree.Node.FirstChildId = tree.Node.NextSiblingId = tree.Node.NodeId;
            trees.Enqueue(tree);
            while (trees.Count > 0)
            {
                var cur = trees.Dequeue();
                this.WriteAllocatedObjects(cur.Node, allocatedObjects);
                InMemTree prevChild = null;
                foreach (var child in cur.Children)
                {
                    child.Node.NodeId = nodeId++;
                    child.Node.ParentId = cur.Node.NodeId;
                    child.Node.FirstChildId = child.Node.NextSiblingId = child.Node.NodeId;
                    child.Node.NextFunctionId = child.Node.NodeId;
                    child.Node.PathHash = child.Node.NodeId;
                    if (prevChild == null)
                    {
                        cur.Node.FirstChildId = child.Node.NodeId;
                    }
                    else
                    {
                        prevChild.Node.NextSiblingId = child.Node.NodeId;
                    }
                    // The index keeps the first node of each function, while nodeLookup holds the
                    // last one seen, so each new occurrence is chained from the previous; a
                    // function at nodes 2 and 7 gives FirstNodeId 2, node 2's NextFunctionId 7,
                    // and node 7 pointing to itself.
                    InMemIndex.IndexEntry entry;
                    if (inMemIndex.Entries.TryGetValue(child.Node.FunctionId, out entry))
                    {
                        CallTreeNode prevNode = nodeLookup[entry.FunctionId].Node;
                        prevNode.NextFunctionId = child.Node.NodeId;
                    }
                    else
                    {
                        entry = new InMemIndex.IndexEntry();
                        entry.FunctionId = child.Node.FunctionId;
                        entry.FirstNodeId = child.Node.NodeId;
                        inMemIndex.Entries[child.Node.FunctionId] = entry;
                    }
                    nodeLookup[child.Node.FunctionId] = child;                    
                    trees.Enqueue(child);
                    prevChild = child;
                }
            }

            return nodeId;
        }

        /// <summary>
        /// Reads the eligibleSnapshots field rather than the lazy property, so the headers must
        /// already be loaded; disposing the 64 KB buffer flushes the node output and also closes
        /// nodeStream.
        /// </summary>
        internal void SerializeHelper(Stream nodeStream, Stream headerStream, Stream methodIndexStream, Stream allocatedObjects)
        {
            using (var writingStream = new BufferedStream(nodeStream, 65536))
            {
                SerializeHelperInternal(this.eligibleSnapshots, writingStream, headerStream, methodIndexStream, allocatedObjects);
            }
        }

        /// <summary>
        /// Reads each snapshot's raw node records in file order through a separate stream, rebuilds
        /// that snapshot as an InMemTree and merges it into one accumulated tree. Children are
        /// attached by looking up ParentId, so a parent must appear before its children within a
        /// snapshot.
        /// </summary>
        private void SerializeHelperInternal(IList<HeaderInfo> snapshotHeaders, Stream nodeStream, Stream headerStream, Stream methodIndexStream, Stream allocatedObjects)
        {
            var curMergingTree = new InMemTree(CreateRootNode());
            InMemTree srcMergeTree = null;
            Dictionary<uint, InMemTree> nodeLookup = new Dictionary<uint, InMemTree>();
            byte[] data = new byte[NodeSize];

            using (var nodeStreamReader = new FileStream(this.nodeFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite, CallTreeFileLoader.IoBufferSize))
            {
                foreach (var snapshotHeader in snapshotHeaders)
                {
                    nodeStreamReader.Seek(snapshotHeader.Offset, SeekOrigin.Begin);
                    for (uint i = 0; i < snapshotHeader.Length; ++i)
                    {
                        var bytesRead = nodeStreamReader.Read(data, 0, data.Length);
                        // A short read means a truncated record, which stops the whole
                        // serialization.
                        if (bytesRead != data.Length)
                        {
                            throw new Exception("invalid data length");
                        }

                        var node = ReadNode(data, i);
                        if (node.FirstChildId == 134217727u) //invalid node
                        {
                            continue;
                        }

                        // Node 0 starts a new snapshot tree, so the previous one is merged first;
                        // on the first snapshot srcMergeTree is still null and the merge does
                        // nothing.
                        if (node.NodeId == 0)
                        {
                            this.MergeInMemTrees(curMergingTree, srcMergeTree, allocatedObjects);
                            nodeLookup.Clear();
                            srcMergeTree = new InMemTree(node);
                            nodeLookup.Add(node.NodeId, srcMergeTree);
                            continue;
                        }
                        var curSrcTree = new InMemTree(node);
                        nodeLookup[node.ParentId].Children.Add(curSrcTree);
                        nodeLookup.Add(node.NodeId, curSrcTree);
                    }
                }
            }

            // The last snapshot has no following node 0, so it is merged here.
            this.MergeInMemTrees(curMergingTree, srcMergeTree, allocatedObjects);

            //Save data
            InMemIndex inMemIndex;
            // Ids must be reassigned before saving, since merged subtrees still carry the ids of
            // the snapshot they came from.
            this.PrepareTreeIdsAndBuildIndex(curMergingTree, out inMemIndex, allocatedObjects);
            if (allocatedObjects != null)
            {
                allocatedObjects.Flush();
            }
            // The node count SaveTree returns becomes the header's Length.
            uint inMemTreeNodeCount = this.SaveTree(curMergingTree, nodeStream);
            uint methodIndicesCount = SaveMethodIndex(inMemIndex, methodIndexStream);

            SaveHeader(snapshotHeaders, inMemTreeNodeCount, methodIndicesCount, headerStream);

            curMergingTree = null;
        }

        /// <summary>
        /// Copies each entry into a pinned buffer through a pointer and writes the raw bytes, in
        /// dictionary order; the returned count becomes MethodIndexLength, which ReadMethodIndex
        /// uses to bound its scan.
        /// </summary>
        private unsafe static uint SaveMethodIndex(InMemIndex inMemIndex, Stream methodIndexStream)
        {
            int entrySize = Marshal.SizeOf(typeof(InMemIndex.IndexEntry));
            byte[] buffer = new byte[entrySize];
            fixed (byte* fixedBuffer = buffer)
            {
                InMemIndex.IndexEntry* idx = (InMemIndex.IndexEntry*)fixedBuffer;
                foreach (var entry in inMemIndex.Entries.Values)
                {
                    idx->FunctionId = entry.FunctionId;
                    idx->FirstNodeId = entry.FirstNodeId;
                    methodIndexStream.Write(buffer, 0, buffer.Length);
                }
            }

            return (uint)inMemIndex.Entries.Count;
        }

        /// <summary>
        /// Merges the root data, then walks matching pairs with an explicit stack; a source child
        /// matches the first destination child with the same FunctionId. An unmatched source
        /// subtree is moved into the destination as is, re-parented and prepared with
        /// CreateInitialMergeList. A null source is a no-op.
        /// </summary>
        private void MergeInMemTrees(InMemTree dest, InMemTree src, Stream allocatedObjects)
        {
            if (src == null)
            {
                return;
            }
            this.MergeNodes(dest.Node, src.Node, allocatedObjects);
            Stack<InMemTreeTuple> mergingTrees = new Stack<InMemTreeTuple>();
            mergingTrees.Push(new InMemTreeTuple(src, dest));
            while (mergingTrees.Count > 0)
            {
                var cur = mergingTrees.Pop();

                foreach (var srcChild in cur.src.Children)
                {
                    bool found = false;
                    foreach (var destChild in cur.dest.Children)
                    {
                        if (destChild.Node.FunctionId == srcChild.Node.FunctionId)
                        {
                            found = true;
                            this.MergeNodes(destChild.Node, srcChild.Node, allocatedObjects);
                            mergingTrees.Push(new InMemTreeTuple(srcChild, destChild));
                            break;
                        }
                    }

                    if (!found)
                    {
                        cur.dest.Children.Add(srcChild);
                        srcChild.Node.ParentId = cur.dest.Node.NodeId;
                        this.CreateInitialMergeList(srcChild);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a source subtree with the destination subtree it is being merged into.
        /// </summary>
        private struct InMemTreeTuple
        {
            internal readonly InMemTree src;
            internal readonly InMemTree dest;

            internal InMemTreeTuple(InMemTree src, InMemTree dest)
            {
                this.src = src;
                this.dest = dest;
            }
        }

        /// <summary>
        /// Runs the subclass's per-node CreateInitialMergeList on every node of the subtree,
        /// iteratively so deep trees need no recursion.
        /// </summary>
        private void CreateInitialMergeList(InMemTree tree)
        {
            Stack<InMemTree> trees = new Stack<InMemTree>();
            trees.Push(tree);
            while (trees.Count > 0)
            {
                InMemTree t = trees.Pop();
                this.CreateInitialMergeList(t.Node);
                foreach (var child in t.Children)
                {
                    trees.Push(child);
                }
            }
        }

        /// <summary>
        /// Writes one header describing the merged data: both offsets are 0 because the merged
        /// nodes and method index start their own streams, and the times come from the last input
        /// snapshot. An empty header list makes Last() throw InvalidOperationException.
        /// </summary>
        private unsafe static void SaveHeader(IList<HeaderInfo> snapshotHeaders, uint inMemTreeNodeCount, uint methodIndicesCount, Stream stream)
        {
            byte[] data = new byte[Marshal.SizeOf(typeof(HeaderInfo._HeaderInfo))];
            var lastSnapshotHeader = snapshotHeaders.Last();

            fixed (byte* headerData = data)
            {
                HeaderInfo._HeaderInfo* header = (HeaderInfo._HeaderInfo*)headerData;
                header->Length = inMemTreeNodeCount;
                header->TimeCheckpointStarted = lastSnapshotHeader.TimeCheckpointStarted.Ticks;
                header->Offset = 0;
                header->SnapshotId = 1;
                header->TimeElapsed = lastSnapshotHeader.TimeElapsed;
                header->TimeSuspended = lastSnapshotHeader.TimeSuspended;
                header->Timestamp = lastSnapshotHeader.Timestamp.ToFileTimeUtc();
                header->MethodIndexOffset = 0;
                header->MethodIndexLength = methodIndicesCount;

                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Reads node 0 at offset 0, the layout serialization produces, and pairs it with the first
        /// selected header, as set by DeserializeEligibleSnapshots.
        /// </summary>
        internal CallTree DeserializeCallTreeRoot()
        {
            long offset = 0;
            uint nodeId = 0;
            var reader = nodesReader;
            CallTreeNode node = ReadNode(offset, nodeId, reader);
            var node1 = new List<NodeDescriptor> { new NodeDescriptor(this.EligibleSnapshots[0], node) };
            CallTreeNodeHandleBase handle = new CallTreeNodeFileHandle(this, node1);
            var tree = new CallTree(handle, this);
            return tree;
        }

        /// <summary>
        /// Maps each function id to the id of its first node in the renumbered tree;
        /// SaveMethodIndex writes these entries out.
        /// </summary>
        private class InMemIndex
        {
            internal InMemIndex()
            {
                this.Entries = new Dictionary<uint, IndexEntry>();
            }

            public Dictionary<uint, IndexEntry> Entries { get; private set; }

            internal struct IndexEntry
            {
                public uint FunctionId;
                public uint FirstNodeId;
            }
        }
    }
}
