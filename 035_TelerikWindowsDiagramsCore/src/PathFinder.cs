/*
 * Searches a graph for a longest simple path by growing paths one edge at a time. Every node
 * starts as a one-node path, and each round extends every live path by one edge to each neighbour
 * it has not yet visited. Paths that cannot grow are dropped. Each node's PathCoupling records
 * which live paths pass through it, so the visit test is a dictionary lookup rather than a scan of
 * the path. When a round extends nothing, the surviving paths all share the maximal length and the
 * first one is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    internal static class PathFinder<TNodeData, TLinkData> where TNodeData : new()
                                                           where TLinkData : new()
    {
        #region Public Methods

        public static GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>> FindLongestPath(Graph<TNodeData, TLinkData> graph)
        {
            var start = DateTime.Now;

            List<GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>> paths = new List<GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>>();

            // Keyed by node; GraphPath does not override equality, so the inner dictionaries match
            // paths by reference.
            var couplings = new Dictionary<Node<TNodeData, TLinkData>, PathCoupling>();
            foreach (var node in graph.Nodes)
            {
                var path = new GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>();
                path.AddNode(node);

                var coupling = new PathCoupling();
                coupling.Current.Add(path, path);

                couplings.Add(node, coupling);

                paths.Add(path);
            }

            bool editedPaths;
            do
            {
                editedPaths = false;

                var pathsNew = new List<GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>>();

                foreach (var path in paths)
                {
                    var node = path.Nodes[path.Nodes.Count - 1];

                    foreach (var edge in node.Outgoing)
                    {
                        var otherNode = graph.IsDirected ? edge.Sink : edge.GetOppositeNode(node);

                        var otherNodeCoupling = couplings[otherNode];

                        // Current holds this round's paths that already contain otherNode, so this
                        // rejects revisits; an edge leading back into the path is skipped.
                        if (!otherNodeCoupling.Current.ContainsKey(path))
                        {
                            var newPath = new GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>(path);
                            newPath.Add(edge, otherNode);

                            var forLoop = newPath.Nodes;

                            // Registers the extended path in New at every node it contains, so the
                            // next round's test sees it without disturbing this round's lookups.
                            foreach (var coupling in forLoop.Select(node1 => couplings[node1]))
                            {
                                coupling.New.Add(newPath, newPath);
                            }

                            editedPaths = true;
                            pathsNew.Add(newPath);
                        }
                    }
                }

                if (editedPaths)
                {
                    paths = pathsNew;
                    // Swaps Current and New and clears the old dictionary for reuse, so Current
                    // holds only the paths that survived into the new round.
                    foreach (var node in graph.Nodes)
                    {
                        var coupling = couplings[node];
                        var current = coupling.Current;
                        coupling.Current = coupling.New;
                        coupling.New = current;
                        coupling.New.Clear();
                    }
                }

                // Stops after about five seconds even if paths could still grow; paths then holds
                // the longest ones found so far.
                if ((DateTime.Now - start).TotalSeconds > 5)
                {
                    break;
                }
            } 
            while (editedPaths);

            // Example: for A→B→C the rounds give [A],[B],[C], then [A,B],[B,C], then [A,B,C]; the
            // next round extends nothing, so [A,B,C] is returned. A graph with no nodes yields
            // null.
            if (paths.Count != 0)
            {
                return paths[0];
            }

            return null;
        }

        #endregion

        #region Nested Classes

        private class PathCoupling
        {
            #region Constructors and Destructors

            public PathCoupling()
            {
                this.Current = new Dictionary<GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>, GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>>();
                this.New = new Dictionary<GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>, GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>>();
            }

            #endregion

            #region Properties

            public Dictionary<GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>, GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>> Current { get; set; }

            public Dictionary<GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>, GraphPath<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>> New { get; set; }

            #endregion
        }

        #endregion
    }
}
