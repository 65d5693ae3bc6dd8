/*
 * Turns a diagram's shapes and connections into Node and Edge objects and remembers which diagram
 * items each one stands for. Convert clears all state, builds nodes from shapes, then builds edges
 * from connections. That order matters because connections find their end nodes through the node
 * map and skip ends listed in IgnoredShapes. Unless containers are ignored, each top-level
 * container becomes one virtual node for all shapes nested in it. Connections between the same
 * pair of nodes merge into one edge, and connections inside one node are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public sealed class DiagramToGraphAdapter<TNodeData, TLinkData>
        where TNodeData : new()
        where TLinkData : new()
    {
        /// <summary>
        /// Maps each edge to every connection merged into it; the first entry is the connection the
        /// edge was built from.
        /// </summary>
        private readonly Dictionary<Edge<TNodeData, TLinkData>, List<IConnection>> edgeMap;

        private readonly List<Edge<TNodeData, TLinkData>> edges;

        /// <summary>
        /// Maps each node to the shapes it stands for: one shape for a plain node, or a top-level
        /// container plus every shape nested in it for a virtual node.
        /// </summary>
        private readonly Dictionary<Node<TNodeData, TLinkData>, List<IShape>> nodeMap;

        /// <summary>
        /// Working list filled during conversion and copied into Nodes at the end of Convert; edges
        /// plays the same role for Links.
        /// </summary>
        private readonly List<Node<TNodeData, TLinkData>> nodes;

        public DiagramToGraphAdapter()
        {
            nodeMap = new Dictionary<Node<TNodeData, TLinkData>, List<IShape>>();
            nodes = new List<Node<TNodeData, TLinkData>>();
            edges = new List<Edge<TNodeData, TLinkData>>();
            edgeMap = new Dictionary<Edge<TNodeData, TLinkData>, List<IConnection>>();
            Nodes = new List<Node<TNodeData, TLinkData>>();
            Links = new List<Edge<TNodeData, TLinkData>>();
            IgnoredConnections = new List<IConnection>();
            IgnoredShapes = new List<IShape>();
        }

        /// <summary>
        /// Converts at once; the parameterless constructor leaves every list empty until Convert is
        /// called.
        /// </summary>
        public DiagramToGraphAdapter(IGraph diagramControl, bool ignoreInvisible = true, bool ignoreContainers = false)
            : this()
        {
            Convert(diagramControl, ignoreInvisible, ignoreContainers);
        }

        public IList<IConnection> IgnoredConnections
        {
            get;
            private set;
        }

        /// <summary>
        /// Shapes left out of the graph; RenormalizeConnections also reads this list, so a
        /// connection with either end here gets no edge.
        /// </summary>
        public IList<IShape> IgnoredShapes
        {
            get;
            private set;
        }
        public IList<Edge<TNodeData, TLinkData>> Links
        {
            get;
            private set;
        }

        public IList<Node<TNodeData, TLinkData>> Nodes
        {
            get;
            private set;
        }

        private IGraph DiagramControl
        {
            get;
            set;
        }

        public void Convert(IGraph diagram, bool ignoreInvisible = true, bool ignoreContainers = false)
        {
            if (diagram == null)
            {
                throw new ArgumentNullException("diagram");
            }

            this.DiagramControl = diagram;

            // Resets the maps and lists so that repeated calls on one adapter don't pile up
            // results.
            this.Clear();

            this.RenormalizeShapes(ignoreInvisible, ignoreContainers);
            this.RenormalizeConnections(ignoreInvisible, ignoreContainers);

            this.Nodes.AddRange(nodes);
            this.Links.AddRange(edges);
        }

        /// <summary>
        /// Scans every node's shape list; unlike Map(IShape), it throws instead of returning null
        /// when no node holds the shape, for example a container when containers are ignored.
        /// </summary>
        public Node<TNodeData, TLinkData> GetNode(IShape shape)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }

            foreach (Node<TNodeData, TLinkData> node in this.nodeMap.Keys.Where(n => this.nodeMap[n].Contains(shape)))
            {
                return node;
            }

            throw new InvalidOperationException(
                "The Node was not created. This should not have happened.");
        }

        /// <summary>
        /// Returns the edge whose connection list holds the connection, or null; a merged parallel
        /// connection maps to the shared edge.
        /// </summary>
        public Edge<TNodeData, TLinkData> Map(IConnection connection)
        {
            return edgeMap.Keys.FirstOrDefault(edge => edgeMap[edge].Contains(connection));
        }

        /// <summary>
        /// Returns the node whose shape list holds the shape, or null; when containers are kept, a
        /// nested shape maps to its top-level container's virtual node.
        /// </summary>
        public Node<TNodeData, TLinkData> Map(IShape shape)
        {
            return nodeMap.Keys.FirstOrDefault(edge => nodeMap[edge].Contains(shape));
        }

        /// <summary>
        /// Returns the one link of a whose GetComplementaryNode(a) is b, or null; SingleOrDefault
        /// throws if more than one link matches.
        /// </summary>
        private static Edge<TNodeData, TLinkData> GetEdge(Node<TNodeData, TLinkData> a, Node<TNodeData, TLinkData> b)
        {
            return a.AllLinks.SingleOrDefault(e => e.GetComplementaryNode(a) == b);
        }

        private void Clear()
        {
            this.nodeMap.Clear();
            this.nodes.Clear();
            this.edges.Clear();
            this.edgeMap.Clear();
            
            this.Nodes.Clear();
            this.Links.Clear();
            
            this.IgnoredConnections.Clear();
            this.IgnoredShapes.Clear();
        }

        private void RenormalizeShapes(bool ignoreInvisible = true, bool ignoreContainers = false)
        {
            // Containers are always left out in this mode, even visible ones, because && binds
            // tighter than ||; shapes nested in them get nodes of their own.
            if (ignoreContainers)
            {
                foreach (IShape shape in this.DiagramControl.Shapes)
                {
                    if (ignoreInvisible && !this.IsVisible(shape) || shape is IContainerShape)
                    {
                        this.IgnoredShapes.Add(shape);
                        continue;
                    }

                    Node<TNodeData, TLinkData> node = new Node<TNodeData, TLinkData>(shape, !this.DiagramControl.IgnoreLinkDirection) { IsVirtual = false };
                    this.nodeMap.Add(node, new List<IShape> { shape });
                    nodes.Add(node);
                }
            }
            else
            {
                foreach (IShape shape in this.DiagramControl.Shapes)
                {
                    // With ignoreInvisible set, shapes that are not visible are put on the ignored
                    // list, except hidden ones inside a collapsed container.
                    if (ignoreInvisible && !this.IsVisible(shape) && !(this.IsCollapsed(shape) && shape.ParentContainer != null))
                    {
                        // A nested shape can land here and still sit in its container's shape
                        // list, because VisitContainer doesn't check visibility; its connections
                        // are skipped anyway, since the ignored check runs before Map.
                        this.IgnoredShapes.Add(shape);
                        continue;
                    }

                    if (shape.ParentContainer == null)
                    {
                        var it = shape as IContainerShape;
                        if (it != null)
                        {
                            var node = new Node<TNodeData, TLinkData>(shape, !this.DiagramControl.IgnoreLinkDirection) { IsVirtual = true };
                            nodeMap.Add(node, new List<IShape> { shape });
                            // includeStart is false because the container is already in the list;
                            // nested containers are still added.
                            VisitContainer(it, s => 
                            {
                                nodeMap[node].Add(s);
                            }, false);
                            nodes.Add(node);
                        }
                        else
                        {
                            Node<TNodeData, TLinkData> node = new Node<TNodeData, TLinkData>(shape, !this.DiagramControl.IgnoreLinkDirection) { IsVirtual = false };
                            nodeMap.Add(node, new List<IShape> { shape });
                            nodes.Add(node);
                        }
                    }
                }
            }
        }

        private void RenormalizeConnections(bool ignoreInvisible = true, bool ignoreContainers = false)
        {
            if (!this.DiagramControl.Connections.Any())
            {
                return;
            }

            foreach (IConnection connection in this.DiagramControl.Connections)
            {
                if (ignoreInvisible && !this.IsVisible(connection))
                {
                    this.IgnoredConnections.Add(connection);
                    continue;
                }

                // A connection with a missing end fails the check below and is neither recorded as
                // ignored nor turned into an edge.
                IShape source = connection.Source;
                IShape target = connection.Target;

                if (source != null && target != null && !this.IgnoredShapes.Contains(source) &&
                    !this.IgnoredShapes.Contains(target))
                {
                    Node<TNodeData, TLinkData> nsource = this.Map(source);
                    Node<TNodeData, TLinkData> ntarget = this.Map(target);

                    if (ignoreContainers)
                    {
                        if (nsource.IsVirtual || ntarget.IsVirtual)
                        {
                            this.IgnoredConnections.Add(connection);
                        }
                        else
                        {
                            // Unlike the other branch, this edge isn't registered on its nodes
                            // through AddOutgoingEdge or AddIncomingEdge, and parallel connections
                            // each get an edge of their own.
                            Edge<TNodeData, TLinkData> edge = new Edge<TNodeData, TLinkData>(connection) { Source = nsource, Sink = ntarget };
                            this.edgeMap.Add(edge, new List<IConnection> { connection });
                            this.edges.Add(edge);
                        }
                    }
                    else
                    {
                        if (ntarget == nsource)
                        {
                            this.IgnoredConnections.Add(connection);
                            continue;
                        }

                        // Example: with A and B in container C and a top-level D, a connection
                        // from A to D builds an edge from C's node to D's node, and B to D then
                        // finds that edge and is appended to its connection list.
                        var edgeex = GetEdge(nsource, ntarget);
                        if (edgeex == null)
                        {
                            // The edge carries the connection only when both ends are plain nodes;
                            // an edge touching a virtual node gets null.
                            IConnection linkdata = nsource.IsVirtual || ntarget.IsVirtual ? null : connection;
                            var edge = new Edge<TNodeData, TLinkData>(linkdata) { Source = nsource, Sink = ntarget };
                            this.edgeMap.Add(edge, new List<IConnection> { connection });
                            this.edges.Add(edge);

                            nsource.AddOutgoingEdge(edge);
                            ntarget.AddIncomingEdge(edge);
                        }
                        else
                        {
                            this.edgeMap[edgeex].Add(connection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A shape counts as visible only when it and every container above it are Visible; the
        /// parent chain is walked recursively.
        /// </summary>
        private bool IsVisible(IDiagramItem shape)
        {
            if (shape.Visibility != Visibility.Visible)
            {
                return false;
            }

            if (shape.ParentContainer != null)
            {
                return this.IsVisible(shape.ParentContainer);
            }

            return shape.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// True when the item itself or any container above it is a collapsed container.
        /// </summary>
        private bool IsCollapsed(IDiagramItem shape)
        {
            var container = shape as IContainerShape;
            if (container != null && container.IsCollapsed)
            {
                return true;
            }

            if (shape.ParentContainer != null)
            {
                return this.IsCollapsed(shape.ParentContainer);
            }

            return false;
        }

        /// <summary>
        /// Walks depth first: the recursive call keeps includeStart true, so nested containers are
        /// passed to action before their children; children that aren't IShape are skipped.
        /// </summary>
        private void VisitContainer(IContainerShape container, Action<IShape> action, bool includeStart = true)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (includeStart)
            {
                action(container);
            }

            if (!container.Children.Any())
            {
                return;
            }

            foreach (var shape in container.Children.OfType<IShape>())
            {
                var it = shape as IContainerShape;
                if (it != null)
                {
                    this.VisitContainer(it, action);
                }
                else
                {
                    action(shape);
                }
            }
        }
    }
}
