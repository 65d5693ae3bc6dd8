/*
 * Holds a generic graph of nodes and edges. It can start empty, take an existing graph's node and
 * link collections, or be built from a diagram through an adapter. The diagram constructors chain
 * to the parameterless one, so the collections and IsDirected start at their defaults before being
 * replaced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class Graph<TNodeData, TLinkData> : GraphBase<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>
        where TNodeData : new()
        where TLinkData : new()
    {
        private Node<TNodeData, TLinkData> root;

        /// <summary>
        /// When full is false, only the diagram is recorded, and Nodes and Links stay as the empty
        /// lists.
        /// </summary>
        public Graph(IGraph diagramControl, bool full = true, GraphAnalysisSettings settings = null)
            : this()
        {
            if (diagramControl == null)
            {
                throw new ArgumentNullException("diagramControl");
            }

            if (settings == null)
            {
                settings = new GraphAnalysisSettings();
            }

            if (full)
            {
                this.DiagramControl = diagramControl;
                // Direction follows the diagram: a diagram that ignores link direction gives an
                // undirected graph.
                this.IsDirected = !diagramControl.IgnoreLinkDirection;
                var analyzer = new DiagramToHyperTreeAdapter<TNodeData, TLinkData>(diagramControl, settings);

                this.Nodes = analyzer.Nodes;
                this.Links = analyzer.Links;
                this.IgnoredConnections = analyzer.IgnoredConnections;

                // Identifiers are assigned only after the adapter's nodes and links are in place.
                this.AssignIdentifiers();
            }
            else
            {
                this.DiagramControl = diagramControl;
            }
        }

        public IGraph DiagramControl { get; private set; }

        public Graph()
        {
            IsDirected = true;
            this.Nodes = new List<Node<TNodeData, TLinkData>>();
            this.Links = new List<Edge<TNodeData, TLinkData>>();
        }

        public Graph(GraphBase<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>> graphBase)
            : this()
        {
            this.IsDirected = graphBase.IsDirected;
            this.Nodes = graphBase.Nodes;
            this.Links = graphBase.Links;
        }

        public IEnumerable<IConnection> IgnoredConnections { get; set; }

        public Node<TNodeData, TLinkData> Root
        {
            get
            {
                // A root that was set explicitly wins. Otherwise this returns the first node with
                // no incoming edges, or null when Nodes is empty or every node has one, as in a
                // cycle.
                return this.root ?? this.Nodes.FirstOrDefault(node => node.Incoming.Count == 0);
            }
            set
            {
                this.root = value;
            }
        }
    }
}
