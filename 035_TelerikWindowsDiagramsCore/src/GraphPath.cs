/*
 * Records a path through a graph as three lists: its nodes, its links, and Elements, which
 * interleaves both in the order they were appended. A path usually starts with AddNode and then
 * grows with Add, which appends a link and then the node it leads to, so Elements alternates node,
 * link, node. The copying constructor lets callers branch a path before extending it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    public class GraphPath<TNode, TLink> where TNode : new() where TLink : new()
    {
        #region Constructors and Destructors

        public GraphPath()
        {
            this.Nodes = new List<TNode>();
            this.Links = new List<TLink>();
            this.Elements = new List<object>();
        }

        /// <summary>
        /// Copies the specified paths' nodes and edges.
        /// </summary>
        public GraphPath(GraphPath<TNode, TLink> path)
        {
            this.Nodes = path.Nodes.Clone();
            this.Links = path.Links.Clone();
            this.Elements = path.Elements.Clone();
        }

        #endregion

        #region Properties

        public IList<TNode> Nodes { get; private set; }

        /// <summary>
        /// Counts links, not nodes: a path built from one AddNode and k calls to Add has k+1 nodes
        /// and length k.
        /// </summary>
        public int PathLength
        {
            get
            {
                return this.Links.Count;
            }
        }

        /// <summary>
        /// Contains all elements of the path in proper order.
        /// </summary>
        public IList<object> Elements { get; set; }

        public IList<TLink> Links { get; set; }

        #endregion

        #region Public Methods

        public void Add(TLink edge, TNode node)
        {
            this.Links.Add(edge);
            this.Elements.Add(edge);
            this.Nodes.Add(node);
            this.Elements.Add(node);
        }

        public void AddLink(TLink link)
        {
            this.Links.Add(link);
            this.Elements.Add(link);
        }

        public void AddNode(TNode node)
        {
            this.Nodes.Add(node);
            this.Elements.Add(node);
        }

        /// <summary>
        /// Reorders Nodes only; Links and Elements keep their appended order.
        /// </summary>
        public void Reverse()
        {
            this.Nodes = this.Nodes.Reverse().ToList();
        }

        #endregion
    }
}
