/*
 * Reads performance call trees that are stored as fixed-size binary node records, plus optional
 * source-level block data. Each snapshot's records start at HeaderInfo.Offset, and node n sits at
 * Offset + n * NodeSize. Parent, first child and next sibling are therefore read by seeking the
 * shared nodesReader to their ids, and a link that points back to the node itself means there is
 * none. EnumerateAllCallTreeNodes walks each eligible snapshot depth-first and sets own time and
 * recursive parents on the way. GetBlockData uses the cluster table and offset table in
 * sourceLevelOffsets.dat to find each node's block records in sourceLevel.dat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Platform;

namespace Telerik.JustTrace.Api.Data.Performance
{
    [RedirectCompatibleType(typeof(CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode))]
    public sealed class PerformanceCallTreeFileLoader : CallTreeFileLoader, IPerformanceCallTreeLoader
    {
        /// <summary>
        /// Both readers stay null when sourceLevel.dat is absent; HasSourceLevelData reports
        /// exactly that.
        /// </summary>
        private VersionedBinaryReader sourceLevelReader;
        private VersionedBinaryReader sourceLevelOffsetsReader;

        public PerformanceCallTreeFileLoader(DateTime? startTime, DateTime? endTime, string threadDataDir, int version)
            : base(startTime, endTime)
        {
            string sourceLevelPath = Path.Combine(threadDataDir, "sourceLevel.dat");
            string sourceLevelOffsetsPath = Path.Combine(threadDataDir, "sourceLevelOffsets.dat");
            // Only the data file's existence is checked; the offsets file is opened whenever the
            // data file exists.
            if (File.Exists(sourceLevelPath))
            {
                this.sourceLevelReader = new VersionedBinaryReader(OpenFile(sourceLevelPath), version);
                this.sourceLevelOffsetsReader = new VersionedBinaryReader(OpenFile(sourceLevelOffsetsPath), version);
            }
        }

        /// <summary>
        /// An explicit stack gives the depth-first order, and analysisParentStack holds the chain
        /// of ancestors of the node being handled. Each yielded node has AnalysisOwnTime set, and
        /// RecursiveParent set when an ancestor has the same function.
        /// </summary>
        public IEnumerable<IPerformanceCallTreeNodeHandle> EnumerateAllCallTreeNodes()
        {
            var reader = this.nodesReader;

            foreach (var snapshot in this.EligibleSnapshots)
            {
                // The root record is read from the snapshot's first position and given id 0.
                var copyRootNode = new CallTreeNode.PerformanceCallTreeNode(0);
                var rootHandle = new PerformanceCallTreeNodeFileHandle
                {
                    Node = copyRootNode,
                    HeaderInfo = snapshot
                };

                reader.BaseStream.Seek(snapshot.Offset, SeekOrigin.Begin);
                this.FillNode(reader, copyRootNode, 0);

                var analysisParentStack = new Stack<IPerformanceCallTreeNodeHandle>();
                var boundStack = new Stack<IPerformanceCallTreeNodeHandle>();

                boundStack.Push(rootHandle);

                while (boundStack.Count > 0)
                {
                    var poppedHandle = boundStack.Pop();
                    // Entries are popped until the top is the popped node's parent, so the stack
                    // again holds exactly that node's ancestors from the root down.
                    if (analysisParentStack.Count != 0)
                    {
                        var analysisPeek = analysisParentStack.Peek();
                        while (analysisPeek.Node.NodeId != poppedHandle.Node.ParentId)
                        {
                            analysisParentStack.Pop();
                            if (analysisParentStack.Count <= 0)
                            {
                                break;
                            }

                            analysisPeek = analysisParentStack.Peek();
                        }
                    }

                    // Own time is the total minus the children's totals, e.g. Total 100 with
                    // children of 30 and 50 gives 20.
                    long analysisOwnTime = poppedHandle.Node.Total;

                    var child = this.GetFirstChild(poppedHandle);
                    while (child != null)
                    {
                        child.CachedParent = poppedHandle;
                        analysisOwnTime -= child.Node.Total;
                        boundStack.Push(child);
                        child = this.GetNextSibling(child);
                    }

                    // Stack enumeration goes from the top (nearest ancestor) to the bottom, and
                    // each match overwrites the last. RecursiveParent ends as the same-function
                    // ancestor closest to the root.
                    foreach (var parentInStack in analysisParentStack)
                    {
                        if (parentInStack.Node.FunctionId == poppedHandle.Node.FunctionId)
                        {
                            poppedHandle.Node.RecursiveParent = parentInStack;
                        }
                    }

                    poppedHandle.Node.AnalysisOwnTime = analysisOwnTime;
                    // CachedParent, set while this node waited on boundStack, can be read by the
                    // consumer only during this yield; it is cleared right after.
                    yield return poppedHandle;

                    //push for child analysis
                    poppedHandle.CachedParent = null;
                    analysisParentStack.Push(poppedHandle);
                }
            }
        }

        /// <summary>
        /// The record is found by id, e.g. Offset 1000, id 3 and NodeSize 40 give position 1120.
        /// The new handle shares the source handle's HeaderInfo, so it stays in the same snapshot.
        /// </summary>
        private void GetRelatedNode(IPerformanceCallTreeNodeHandle relatedCallTreeNode, uint wantedCallTreeId, out IPerformanceCallTreeNodeHandle filledHandle)
        {
            var fileHandle = (PerformanceCallTreeNodeFileHandle)relatedCallTreeNode;

            long offset = fileHandle.HeaderInfo.Offset + wantedCallTreeId * this.NodeSize;
            this.nodesReader.BaseStream.Seek(offset, SeekOrigin.Begin);
            PerformanceCallTreeNodeFileHandle result = new PerformanceCallTreeNodeFileHandle { Node = new CallTreeNode.PerformanceCallTreeNode(0), HeaderInfo = fileHandle.HeaderInfo };
            this.FillNode(this.nodesReader, result.Node, wantedCallTreeId);

            filledHandle = result;
        }

        /// <summary>
        /// Each method index entry from the base class is wrapped in a file handle that keeps its
        /// node and snapshot header.
        /// </summary>
        public IEnumerable<IPerformanceCallTreeNodeHandle> EnumerateCallsToFunction(ThreadSnapshot threadSnapshot, uint functionId, bool removeDuplicateHashes)
        {
            return this.ReadMethodIndex(threadSnapshot, functionId, removeDuplicateHashes).Select<MethodIndexData, PerformanceCallTreeNodeFileHandle>(mi =>
                new PerformanceCallTreeNodeFileHandle { Node = (CallTreeNode.PerformanceCallTreeNode)mi.Node, HeaderInfo = mi.Header });
        }

        /// <summary>
        /// Reads one record in the layout for the file's version. The id is given by the caller,
        /// since the record's position decides it.
        /// </summary>
        private void FillNode(VersionedBinaryReader reader, CallTreeNode.PerformanceCallTreeNode nodeToFill, uint nodeId)
        {
            CompatibleReader<CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode>.Read(reader).CopyData(nodeToFill, nodeId);
        }

        protected override CallTreeNode ReadNode(VersionedBinaryReader reader, uint nodeId)
        {
            var result = new CallTreeNode.PerformanceCallTreeNode(0);
            FillNode(reader, result, nodeId);
            return result;
        }

        /// <summary>
        /// The byte array is read in place as the raw node struct. NextFunctionId and PathHash are
        /// then set to 0, whatever the copy set them to.
        /// </summary>
        unsafe protected override CallTreeNode ReadNode(byte[] rawData, uint nodeId)
        {
            CallTreeNode.PerformanceCallTreeNode node;
            fixed (byte* buffer = rawData)
            {
                CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode* rawNode
                    = (CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode*)buffer;

                node = new CallTreeNode.PerformanceCallTreeNode(rawNode->FunctionId);
                rawNode->CopyData(node, nodeId);
                node.NextFunctionId = 0;
                node.PathHash = 0;
            }
            return node;
        }

        /// <summary>
        /// Merging adds the source's Total and HitCount to the destination; other fields of dest
        /// are left as they were.
        /// </summary>
        protected override void MergeNodes(CallTreeNode dest, CallTreeNode src, Stream allocatedObjects)
        {
            var destn = dest as CallTreeNode.PerformanceCallTreeNode;
            var srcn = src as CallTreeNode.PerformanceCallTreeNode;

            destn.Total += srcn.Total;
            destn.HitCount += srcn.HitCount;
        }

        /// <summary>
        /// A null node is created from the first descriptor's function id. PathHash takes the last
        /// descriptor's value, while HitCount and Total add up. Own time is added per descriptor
        /// through CalcOwnTime, which reads that node's children from the file.
        /// </summary>
        public override void AggregateNodeDescriptors(ref CallTreeNode node, ref long own, IList<NodeDescriptor> nodeDescriptors)
        {
            var destn = node as CallTreeNode.PerformanceCallTreeNode;

            foreach (var item in nodeDescriptors)
            {
                var srcNode = item.Node as CallTreeNode.PerformanceCallTreeNode;

                if (destn == null)
                {
                    destn = new CallTreeNode.PerformanceCallTreeNode(srcNode.FunctionId);
                }

                destn.HitCount += srcNode.HitCount;
                destn.PathHash = srcNode.PathHash;
                var handle = new PerformanceCallTreeNodeFileHandle { Node = srcNode, HeaderInfo = item.SnapshotHeader };

                own += this.CalcOwnTime(handle);
                destn.Total += srcNode.Total;
            }

            node = destn;
        }

        /// <summary>
        /// Looked up in the schema registry for this version on every access, so its size follows
        /// the version the files were written with.
        /// </summary>
        protected override int NodeSize
        {
            get
            {
                return CompatibilitySchemaRepository.Instance.FindRegisteredSchema(
                           typeof(CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode), this.Version).CalculateSize();
            }
        }

        /// <summary>
        /// Writes the tree breadth-first, one NodeSize record per node, reusing the one buffer. The
        /// return value is the number of records written.
        /// </summary>
        unsafe protected override uint SaveTree(InMemTree tree, Stream stream)
        {
            uint result = 0;
            byte[] buffer = new byte[this.NodeSize];
            Queue<InMemTree> queue = new Queue<InMemTree>();
            queue.Enqueue(tree);
            fixed (byte* bufferPointer = buffer)
            {
                CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode* destNode
                    = (CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode*)bufferPointer;
                while (queue.Count > 0)
                {
                    InMemTree top = queue.Dequeue();
                    foreach (var child in top.Children)
                    {
                        queue.Enqueue(child);
                    }
                    CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode.CopyData(destNode, top.Node as CallTreeNode.PerformanceCallTreeNode);
                    stream.Write(buffer, 0, buffer.Length);

                    ++result;
                }
            }
            return result;
        }

        protected override CallTreeNode CreateRootNode()
        {
            return new CallTreeNode.PerformanceCallTreeNode(0);
        }

        protected override void WriteAllocatedObjects(CallTreeNode callTreeNode, Stream allocatedObjects)
        {
        }

        protected override void CreateInitialMergeList(CallTreeNode callTreeNode)
        {
        }

        /// <summary>
        /// A node whose ParentId equals its own id has no parent; the root, with id 0 and ParentId
        /// 0, returns null.
        /// </summary>
        public IPerformanceCallTreeNodeHandle GetParent(IPerformanceCallTreeNodeHandle node)
        {
            if (node.Node.ParentId == node.Node.NodeId)
                return null;

            IPerformanceCallTreeNodeHandle handle;
            this.GetRelatedNode(node, node.Node.ParentId, out handle);

            return handle;
        }

        public IPerformanceCallTreeNodeHandle GetFirstChild(IPerformanceCallTreeNodeHandle node)
        {
            if (node.Node.FirstChildId == node.Node.NodeId)
                return null;

            IPerformanceCallTreeNodeHandle handle;
            this.GetRelatedNode(node, node.Node.FirstChildId, out handle);

            return handle;
        }

        public IPerformanceCallTreeNodeHandle GetNextSibling(IPerformanceCallTreeNodeHandle node)
        {
            if (node.Node.NextSiblingId == node.Node.NodeId)
                return null;

            IPerformanceCallTreeNodeHandle handle;
            this.GetRelatedNode(node, node.Node.NextSiblingId, out handle);

            return handle;
        }

        /// <summary>
        /// Same rule as in the enumeration: the node's Total minus every direct child's Total, read
        /// through the sibling chain.
        /// </summary>
        public long CalcOwnTime(IPerformanceCallTreeNodeHandle callTree)
        {
            var ownTime = callTree.Node.Total;

            for (var child = this.GetFirstChild(callTree); child != null; child = this.GetNextSibling(child))
            {
                ownTime -= child.Node.Total;
            }

            return ownTime;
        }

        /// <summary>
        /// Needs the source-level readers, so callers should check HasSourceLevelData first. Each
        /// handle adds blocksCount BlockData records into the result, position by position. ownTime
        /// sums CalcOwnTime only over handles with at least one nonzero Hitcount.
        /// </summary>
        public IEnumerable<BlockData> GetBlockData(IEnumerable<IPerformanceCallTreeNodeHandle> handles, int blocksCount, out long ownTime)
        {
            var result = new BlockData[blocksCount];

            ownTime = 0;
            for (int i = 0; i < blocksCount; ++i)
            {
                result[i] = new BlockData(0, false);
            }

            foreach (var item in handles)
            {
                sourceLevelOffsetsReader.BaseStream.Position = (long)item.HeaderInfo.SourceLevelClustersOffset;
                var clusters = CompatibleReader<ClustersData>.Read(sourceLevelOffsetsReader).Clusters;

                var offsetIndex = GetBlockDataOffsetIndex(clusters, item.Node);

                sourceLevelOffsetsReader.BaseStream.Position = (long)item.HeaderInfo.SourceLevelOffsetsOffset +
                                                        offsetIndex * this.sourceLevelOffsetsReader.GetSize<OffsetData>();

                var offset = CompatibleReader<OffsetData>.Read(sourceLevelOffsetsReader).Offset;
                this.sourceLevelReader.BaseStream.Position = (long)item.HeaderInfo.SourceLevelOffset + offset;

                // noZeroData stays true only if every block read for this handle has Hitcount 0;
                // such a handle adds no own time.
                bool noZeroData = true;

                for (int i = 0; i < blocksCount; ++i)
                {
                    var aggregated = CompatibleReader<BlockData>.Read(this.sourceLevelReader);
                    if (aggregated.Hitcount != 0)
                    {
                        noZeroData = false;
                    }

                    result[i].AggregateData(aggregated, true);
                }

                if (!noZeroData)
                {
                    ownTime += this.CalcOwnTime(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Cluster lengths alternate between a run of node ids without source data and a run with
        /// it, starting with the run without. For clusters {2, 3, 1, 4}, node 6 falls in the last
        /// run: 3 earlier data nodes plus offset 0 gives index 3. Node 1 falls in the first run and
        /// reaches the throw.
        /// </summary>
        private uint GetBlockDataOffsetIndex(List<uint> clusters, CallTreeNode node)
        {
            uint hit = 0;
            uint offsetIndex = 0;
            bool count = false;
            for (int i = 0; i < clusters.Count; i++)
            {
                if (count)
                {
                    var diff = node.NodeId - hit;
                    if (diff < clusters[i])
                        return offsetIndex + diff;

                    offsetIndex += clusters[i];
                }

                hit += clusters[i];
                if (hit > node.NodeId)
                {
                    break;
                }

                count = !count;
            }

            // Thrown when the node lies in a run without data or past the last cluster.
            throw new Exception("No source level data for this node");
        }

        public override bool HasSourceLevelData()
        {
            return this.sourceLevelReader != null;
        }
    }
}
