/*
 * Loads, merges and saves memory-profiling call tree nodes, which carry subtree allocated size,
 * instance counts and offsets into the allocated-objects stream. Nodes are read either through a
 * schema-driven compatible reader or by viewing raw bytes as the fixed node layout. Merging does
 * not walk object lists; it only collects their heads into MergedObjectLists.
 * WriteAllocatedObjects later follows those lists through a second reader on the allocated-objects
 * file and re-links each record into the output stream. SaveTree writes nodes breadth-first as
 * fixed-size records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telerik.JustTrace.Api.Data.FileSnapshot;

namespace Telerik.JustTrace.Api.Data.Memory
{
    [RedirectCompatibleType(typeof(CallTreeNode.MemoryCallTreeNode._MemoryCallTreeNode))]
    public sealed class MemoryCallTreeFileLoader : CallTreeFileLoader
    {
        /// <summary>
        /// Stays null unless the allocated-objects loader has a file name, which only the live-data
        /// loader sets. WriteAllocatedObjects reads through this reader.
        /// </summary>
        private readonly BinaryReader allocatedObjectsReader;
        private readonly AllocatedObjectsFileLoader allocatedObjectsLoader;
        /// <summary>
        /// This scratch buffer and the info struct are shared by every WriteAllocatedObject call
        /// made by this instance.
        /// </summary>
        private readonly byte[] buffer = new byte[128];
        private AllocatedObjectInfo allocObjInfo = new AllocatedObjectInfo();

        public MemoryCallTreeFileLoader(DateTime? startTime, DateTime? endTime, AllocatedObjectsFileLoader allocatedObjectsFileLoader, int version)
            : base(startTime, endTime)
        {
            allocatedObjectsLoader = allocatedObjectsFileLoader;

            if (!string.IsNullOrEmpty(allocatedObjectsFileLoader.AllocatedObjectsFileName))
            {
                var fs = new FileStream(allocatedObjectsFileLoader.AllocatedObjectsFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                this.allocatedObjectsReader = new VersionedBinaryReader(fs, version);
            }
        }

        public override void Dispose()
        {
            if (this.allocatedObjectsReader != null)
                this.allocatedObjectsReader.Close();

            base.Dispose();
        }

        protected unsafe override CallTreeNode ReadNode(VersionedBinaryReader reader, uint nodeId)
        {
            // The node is created with function id 0 and then filled by CopyData from the decoded
            // record, together with nodeId.
            var rawNode = CompatibleReader<CallTreeNode.MemoryCallTreeNode._MemoryCallTreeNode>.Read(reader);
            var node = new CallTreeNode.MemoryCallTreeNode(0);
            rawNode.CopyData(node, nodeId);
            return node;
        }

        protected unsafe override CallTreeNode ReadNode(byte[] rawData, uint nodeId)
        {
            CallTreeNode.MemoryCallTreeNode node;

            fixed (byte* pData = rawData)
            {
                var rawNodePtr = (CallTreeNode.MemoryCallTreeNode._MemoryCallTreeNode*)pData;
                node = new CallTreeNode.MemoryCallTreeNode(rawNodePtr->FunctionId);
                rawNodePtr->CopyData(node, nodeId);
                // NextFunctionId and PathHash are cleared after copying, so the values stored in
                // the raw record are not kept on the node.
                node.NextFunctionId = 0;
                node.PathHash = 0;
            }
            return node;
        }

        /// <summary>
        /// Both nodes must be memory nodes, because the casts are not checked. A node with no
        /// merged list but a positive LastAllocatedObjectOffset first gets a one-element list
        /// holding that offset. The source list is then appended after the destination list: dest
        /// [a] and src [b, c] give dest [a, b, c]. If dest has no list, it takes src's array itself
        /// rather than a copy.
        /// </summary>
        protected override void MergeNodes(CallTreeNode dest, CallTreeNode src, Stream allocatedObjects)
        {
            var destMem = dest as CallTreeNode.MemoryCallTreeNode;
            var srcMem = src as CallTreeNode.MemoryCallTreeNode;

            destMem.TotalSubtreeAllocatedSize += srcMem.TotalSubtreeAllocatedSize;
            destMem.TotalSubtreeAllocatedInstances += srcMem.TotalSubtreeAllocatedInstances;

            if (destMem.MergedObjectLists == null && (destMem.LastAllocatedObjectOffset > 0))
            {
                destMem.MergedObjectLists = new long[] { destMem.LastAllocatedObjectOffset };
            }

            if (srcMem.MergedObjectLists == null && (srcMem.LastAllocatedObjectOffset > 0))
            {
                srcMem.MergedObjectLists = new long[] { srcMem.LastAllocatedObjectOffset };
            }

            var len1 = srcMem.MergedObjectLists == null ? 0 : srcMem.MergedObjectLists.Length;
            if (len1 > 0)
            {
                var len0 = destMem.MergedObjectLists == null ? 0 : destMem.MergedObjectLists.Length;

                if (len0 > 0)
                {
                    var tmp = new long[len0 + len1];
                    Array.Copy(destMem.MergedObjectLists, tmp, len0);
                    Array.Copy(srcMem.MergedObjectLists, 0, tmp, len0, len1);
                    destMem.MergedObjectLists = tmp;
                }
                else
                    destMem.MergedObjectLists = srcMem.MergedObjectLists;
            }
        }

        /// <summary>
        /// Does nothing unless node is not a memory node, for example null. In that case it builds
        /// a new node from the first descriptor's function id, stores one list head per descriptor
        /// and sums sizes and instance counts. Three descriptors give a MergedObjectLists of length
        /// 3, even if some heads are 0. With no descriptors, node becomes null. Own is never
        /// changed.
        /// </summary>
        public override void AggregateNodeDescriptors(ref CallTreeNode node, ref long Own, IList<NodeDescriptor> nodeDescriptors)
        {
            CallTreeNode.MemoryCallTreeNode c = node as CallTreeNode.MemoryCallTreeNode;
            if (c == null)
            {
                for (int i = 0; i < nodeDescriptors.Count; i++)
                {
                    CallTreeNode.MemoryCallTreeNode mem = nodeDescriptors[i].Node as CallTreeNode.MemoryCallTreeNode;
                    if (i == 0)
                    {
                        c = new CallTreeNode.MemoryCallTreeNode(mem.FunctionId);
                        c.MergedObjectLists = new long[nodeDescriptors.Count];
                    }
                    c.MergedObjectLists[i] = mem.LastAllocatedObjectOffset;
                    c.TotalSubtreeAllocatedSize += mem.TotalSubtreeAllocatedSize;
                    c.TotalSubtreeAllocatedInstances += mem.TotalSubtreeAllocatedInstances;
                }
            }
            node = c;
        }

        /// <summary>
        /// Size of one stored node for the current Version, computed from its registered
        /// compatibility schema. SaveTree sizes its record buffer with this value.
        /// </summary>
        protected override int NodeSize
        {
            get
            {
                return CompatibilitySchemaRepository.Instance.FindRegisteredSchema(typeof(CallTreeNode.MemoryCallTreeNode._MemoryCallTreeNode), Version).CalculateSize();
            }
        }

        /// <summary>
        /// Walks the in-memory tree breadth-first from the root and writes one NodeSize record per
        /// node, reusing one pinned buffer. It returns the number of records written, so a root
        /// with two children returns 3.
        /// </summary>
        protected unsafe override uint SaveTree(CallTreeFileLoader.InMemTree tree, Stream stream)
        {
            uint nodeIdCounter = 0;

            byte[] buffer = new byte[this.NodeSize];
            Queue<CallTreeFileLoader.InMemTree> nodesQueue = new Queue<CallTreeFileLoader.InMemTree>();
            nodesQueue.Enqueue(tree);
            fixed (byte* pData = buffer)
            {
                var ptr = (CallTreeNode.MemoryCallTreeNode._MemoryCallTreeNode*)pData;

                while (nodesQueue.Count > 0)
                {
                    CallTreeFileLoader.InMemTree nm = nodesQueue.Dequeue();
                    foreach (CallTreeFileLoader.InMemTree catn in nm.Children)
                    {
                        nodesQueue.Enqueue(catn);
                    }

                    CallTreeNode.MemoryCallTreeNode._MemoryCallTreeNode.CopyData(ptr, nm.Node as CallTreeNode.MemoryCallTreeNode);

                    stream.Write(buffer, 0, buffer.Length);
                    nodeIdCounter++;
                }
            }
            return nodeIdCounter;
        }

        protected override CallTreeNode CreateRootNode()
        {
            return new CallTreeNode.MemoryCallTreeNode(0);
        }

        /// <summary>
        /// Copies every object in the node's merged lists from the source file into
        /// allocatedObjects and chains them into a single new list. Each record is written at the
        /// current output position, with its next pointer set to the record written just before it.
        /// The last record written therefore becomes the head, and the order is reversed: source
        /// A→B becomes B→A in the output.
        /// </summary>
        protected override void WriteAllocatedObjects(CallTreeNode callTreeNode, Stream allocatedObjects)
        {
            CallTreeNode.MemoryCallTreeNode mem = callTreeNode as CallTreeNode.MemoryCallTreeNode;
            mem.LastAllocatedObjectOffset = 0;
            if (mem.MergedObjectLists != null && mem.MergedObjectLists.Length > 0)
            {
                for (int i = 0; i < mem.MergedObjectLists.Length; i++)
                {
                    long objectOffset = mem.MergedObjectLists[i];
                    while (objectOffset != 0)
                    {
                        this.allocatedObjectsReader.BaseStream.Seek(objectOffset, SeekOrigin.Begin);
                        this.allocatedObjectsLoader.ReadAllocatedObject(ref allocObjInfo, this.allocatedObjectsReader);
                        objectOffset = allocObjInfo.NextAllocatedObjectOffset;
                        //данните презаписват началото на списъка
                        allocObjInfo.NextAllocatedObjectOffset = mem.LastAllocatedObjectOffset;
                        mem.LastAllocatedObjectOffset = allocatedObjects.Position;

                        this.allocatedObjectsLoader.WriteAllocatedObject(ref this.allocObjInfo, this.buffer, allocatedObjects);
                    }
                }
            }
        }

        /// <summary>
        /// Seeds the merge list with the node's own list head, so later merges append after it. A
        /// node with no objects keeps a null list.
        /// </summary>
        protected override void CreateInitialMergeList(CallTreeNode callTreeNode)
        {
            CallTreeNode.MemoryCallTreeNode mem = callTreeNode as CallTreeNode.MemoryCallTreeNode;
            if (mem.LastAllocatedObjectOffset > 0)
                mem.MergedObjectLists = new long[] { mem.LastAllocatedObjectOffset };
        }

        public override bool HasSourceLevelData()
        {
            return false;
        }
    }
}
