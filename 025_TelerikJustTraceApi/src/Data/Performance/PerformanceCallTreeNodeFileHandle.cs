/*
 * A handle that ties a performance call-tree node to the snapshot header it was read from.
 * Identity is UniqueId, built from the snapshot id and node id, so two handle objects for the same
 * node of the same snapshot are equal and hash alike. This lets them serve as dictionary keys.
 * Clone makes a new node with the copied fields but shares the HeaderInfo, CachedParent and
 * RecursiveParent references.
 */
using System;

namespace Telerik.JustTrace.Api.Data.Performance
{
    public class PerformanceCallTreeNodeFileHandle : IPerformanceCallTreeNodeHandle, ICloneable, IEquatable<IPerformanceCallTreeNodeHandle>, IEquatable<PerformanceCallTreeNodeFileHandle>
    {
        #region IPerformanceCallTreeNodeHandle Members

        public CallTreeNode.PerformanceCallTreeNode Node
        {
            get;
            set;
        }

        public HeaderInfo HeaderInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Snapshot id fills the upper 32 bits and node id the lower, e.g. snapshot 2 with node 5
        /// gives 0x0000000200000005.
        /// </summary>
        public long UniqueId
        {
            get
            {
                return (((long)this.HeaderInfo.SnapshotId) << 32) | this.Node.NodeId;
            }
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            var clone = new PerformanceCallTreeNodeFileHandle
            {
                HeaderInfo = this.HeaderInfo,
                CachedParent = this.CachedParent,
                Node = new CallTreeNode.PerformanceCallTreeNode(this.Node.FunctionId)
                {
                    PathHash = this.Node.PathHash,
                    HitCount = this.Node.HitCount,
                    Total = this.Node.Total,
                    NodeId = this.Node.NodeId,
                    ParentId = this.Node.ParentId,
                    FirstChildId = this.Node.FirstChildId,
                    NextSiblingId = this.Node.NextSiblingId,
                    NextFunctionId = this.Node.NextFunctionId,
                    RecursiveParent = this.Node.RecursiveParent,
                    AnalysisOwnTime = this.Node.AnalysisOwnTime,
                }
            };

            return clone;
        }

        #endregion

        #region IEquatable<IPerformanceCallTreeNodeHandle> Members

        public bool Equals(PerformanceCallTreeNodeFileHandle value)
        {
            if (object.ReferenceEquals(null, value))
            {
                return false;
            }

            if (object.ReferenceEquals(this, value))
            {
                return true;
            }

            // The two longs are boxed and compared by value, so only the snapshot and node ids
            // count.
            return object.Equals(this.UniqueId, value.UniqueId);
        }

        public override bool Equals(object obj)
        {
            // Only this concrete type can compare equal; any other handle type gives false.
            var target = obj as PerformanceCallTreeNodeFileHandle;
            if (target == null)
            {
                return false;
            }
            return this.Equals(target);
        }

        /// <summary>
        /// The interface form goes through the object overload, so it has the same type check and
        /// UniqueId rule.
        /// </summary>
        bool IEquatable<IPerformanceCallTreeNodeHandle>.Equals(IPerformanceCallTreeNodeHandle other)
        {
            return this.Equals(other as Object);
        }

        public override int GetHashCode()
        {
            return this.UniqueId.GetHashCode();
        }

        #endregion

        #region IPerformanceCallTreeNodeHandle Members


        /// <summary>
        /// The loader fills this while a node waits to be enumerated and clears it after the node
        /// is yielded.
        /// </summary>
        public IPerformanceCallTreeNodeHandle CachedParent
        {
            get;
            set;
        }

        #endregion
    }
}
