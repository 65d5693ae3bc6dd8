/*
 * Saves graph nodes and links to SerializationInfo as string ids taken from GetNodeUniqueId, and
 * rebuilds them on load. Each deserialized node is created fresh and cached under its stored id.
 * Deserializing a link then looks up its source and target ids in that cache, so nodes must be
 * read before the links that point to them. The cache lasts across calls until ClearCache empties
 * it.
 */
using System;
using System.Collections.Generic;
using Telerik.Windows.Diagrams.Core;
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    public abstract class SerializableGraphSourceBase<TNode, TLink> : ObservableGraphSourceBase<TNode, TLink>, ISerializableGraphSource
        where TLink : ILink
    {
        /// <summary>
        /// Maps each stored id to the node created for it during deserialization, so that links can
        /// later resolve their endpoints; entries stay until ClearCache.
        /// </summary>
        private readonly Dictionary<string, TNode> cachedNodes = new Dictionary<string, TNode>();
        public abstract string GetNodeUniqueId(TNode node);

        protected Dictionary<string, TNode> CachedNodes
        {
            get { return this.cachedNodes; }
        }

        /// <summary>
        /// These keys name the entries written to and read from SerializationInfo, so an override
        /// must stay the same between saving and loading.
        /// </summary>
        protected virtual string SourceUniqueIdKey
        {
            get { return "SourceUniqueId"; }
        }

        protected virtual string TargetUniqueIdKey
        {
            get { return "TargetUniqueId"; }
        }

        protected virtual string NodeUniqueIdKey
        {
            get { return "NodeUniqueIdKey"; }
        }

        public virtual TLink DeserializeLink(IConnection connection, SerializationInfo info)
        {
            // Returns a bare link; the explicit interface method below then sets its Source and
            // Target from the cache.
            TLink createdLinkt = (TLink)Activator.CreateInstance<TLink>();
            return createdLinkt;
        }

        public virtual TNode DeserializeNode(IShape shape, SerializationInfo info)
        {
            TNode createdNode = Activator.CreateInstance<TNode>();
            string nodeId = info[this.NodeUniqueIdKey].ToString();
            // With a duplicate id the first node stays cached, so links that reference that id
            // resolve to it and not to later nodes.
            if (!this.cachedNodes.ContainsKey(nodeId))
            {
                this.cachedNodes.Add(nodeId, createdNode);
            }

            return createdNode;
        }

        public virtual void SerializeNode(TNode node, SerializationInfo info)
        {
            info[this.NodeUniqueIdKey] = this.GetNodeUniqueId(node);
        }

        public virtual void SerializeLink(TLink link, SerializationInfo info)
        {
            // A blank key skips writing that endpoint; the casts require Source and Target to be
            // TNode instances.
            if (!string.IsNullOrWhiteSpace(this.SourceUniqueIdKey))
            {
                info[this.SourceUniqueIdKey] = this.GetNodeUniqueId((TNode)link.Source);
            }

            if (!string.IsNullOrWhiteSpace(this.TargetUniqueIdKey))
            {
                info[this.TargetUniqueIdKey] = this.GetNodeUniqueId((TNode)link.Target);
            }
        }

        public void ClearCache()
        {
            this.cachedNodes.Clear();
        }

        #region ISerializableGraphSource Members

        ILink ISerializableGraphSource.DeserializeLink(IConnection connection, SerializationInfo info)
        {
            TLink link = this.DeserializeLink(connection, info);
            // An endpoint whose id is absent or not yet cached keeps whatever value
            // DeserializeLink gave it.
            if (info[this.SourceUniqueIdKey] != null)
            {
                string sourceNodeId = info[this.SourceUniqueIdKey].ToString();
                if (this.cachedNodes.ContainsKey(sourceNodeId))
                {
                    link.Source = this.cachedNodes[sourceNodeId];
                }
            }

            if (info[this.TargetUniqueIdKey] != null)
            {
                string targetNodeId = info[this.TargetUniqueIdKey].ToString();
                if (this.cachedNodes.ContainsKey(targetNodeId))
                {
                    link.Target = this.cachedNodes[targetNodeId];
                }
            }

            return link;
        }

        object ISerializableGraphSource.DeserializeNode(IShape shape, SerializationInfo info)
        {
            return this.DeserializeNode(shape, info);
        }

        void ISerializableGraphSource.SerializeLink(ILink link, SerializationInfo info)
        {
            this.SerializeLink((TLink)link, info);
        }

        void ISerializableGraphSource.SerializeNode(object model, SerializationInfo info)
        {
            this.SerializeNode((TNode)model, info);
        }

        #endregion
    }
}
