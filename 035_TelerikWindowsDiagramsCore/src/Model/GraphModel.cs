namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Represents a node of a graph with its links.
    /// </summary>
    public interface INode<TNode, TLink>
    {
        int Id { get; set; }

        Rect BoundingRectangle { get; set; }

        IList<TLink> Incoming { get; }

        IList<TLink> Outgoing { get; }

        void AddIncomingEdge(TLink edge);

        void AddOutgoingEdge(TLink edge);
    }

    /// <summary>
    /// Represents a link of a graph between a source and a sink node.
    /// </summary>
    public interface IEdge<TNode, TLink>
    {
        TNode Source { get; set; }

        TNode Sink { get; set; }

        IList<Point> Points { get; set; }
    }

    /// <summary>
    /// Represents an object that carries a priority.
    /// </summary>
    public interface IPriorityObject
    {
        int Priority { get; set; }
    }

    /// <summary>
    /// A node of a graph, optionally standing for a shape of the diagram.
    /// </summary>
    public class Node<TNodeData, TLinkData> : INode<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>
        where TNodeData : new()
        where TLinkData : new()
    {
        private readonly List<Edge<TNodeData, TLinkData>> incoming = new List<Edge<TNodeData, TLinkData>>();
        private readonly List<Edge<TNodeData, TLinkData>> outgoing = new List<Edge<TNodeData, TLinkData>>();

        public Node()
            : this(null, true)
        {
        }

        public Node(IShape shape)
            : this(shape, true)
        {
        }

        /// <summary>
        /// Initializes a node of a shape. An undirected node lists each of its links as both incoming and outgoing.
        /// </summary>
        public Node(IShape shape, bool directed)
        {
            this.Data = new TNodeData();
            this.IsDirected = directed;
            this.AssociatedShape = shape;
            this.GetBoundsFromAssociatedShape();
        }

        public Node(int id, bool directed)
            : this(null, directed)
        {
            this.Id = id;
        }

        public TNodeData Data { get; set; }

        public int Id { get; set; }

        public bool IsDirected { get; private set; }

        public bool IsVirtual { get; set; }

        public bool IsRoot { get; set; }

        public IShape AssociatedShape { get; private set; }

        public Rect BoundingRectangle { get; set; }

        public IList<Edge<TNodeData, TLinkData>> Incoming
        {
            get { return this.incoming; }
        }

        public IList<Edge<TNodeData, TLinkData>> Outgoing
        {
            get { return this.outgoing; }
        }

        public IEnumerable<Edge<TNodeData, TLinkData>> AllLinks
        {
            get { return this.incoming.Union(this.outgoing); }
        }

        /// <summary>
        /// Gets the nodes at the far end of the outgoing links.
        /// </summary>
        public IEnumerable<Node<TNodeData, TLinkData>> Children
        {
            get { return this.outgoing.Select(e => e.GetOppositeNode(this)); }
        }

        /// <summary>
        /// Gets the nodes at the far end of the incoming links.
        /// </summary>
        public IEnumerable<Node<TNodeData, TLinkData>> Parents
        {
            get { return this.incoming.Select(e => e.GetOppositeNode(this)); }
        }

        public int Degree
        {
            get { return this.AllLinks.Count(); }
        }

        public void AddIncomingEdge(Edge<TNodeData, TLinkData> edge)
        {
            AddOnce(this.incoming, edge);
            if (!this.IsDirected)
            {
                AddOnce(this.outgoing, edge);
            }
        }

        public void AddOutgoingEdge(Edge<TNodeData, TLinkData> edge)
        {
            AddOnce(this.outgoing, edge);
            if (!this.IsDirected)
            {
                AddOnce(this.incoming, edge);
            }
        }

        /// <summary>
        /// Takes the bounds of the associated shape; a node without a shape keeps its bounds.
        /// </summary>
        public void GetBoundsFromAssociatedShape()
        {
            if (this.AssociatedShape != null)
            {
                this.BoundingRectangle = this.AssociatedShape.Bounds;
            }
        }

        public override string ToString()
        {
            return "Node " + this.Id;
        }

        private static void AddOnce(List<Edge<TNodeData, TLinkData>> list, Edge<TNodeData, TLinkData> edge)
        {
            if (!list.Contains(edge))
            {
                list.Add(edge);
            }
        }
    }

    /// <summary>
    /// A link of a graph, optionally standing for a connection of the diagram.
    /// </summary>
    public class Edge<TNodeData, TLinkData> : IEdge<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>
        where TNodeData : new()
        where TLinkData : new()
    {
        private Node<TNodeData, TLinkData> source;
        private Node<TNodeData, TLinkData> sink;

        public Edge()
        {
            this.Data = new TLinkData();
        }

        public Edge(IConnection connection)
            : this()
        {
            this.AssociatedConnection = connection;
        }

        public TLinkData Data { get; set; }

        public IConnection AssociatedConnection { get; private set; }

        /// <summary>
        /// Gets or sets the source node. The link leaves its old source and is listed by the new one.
        /// </summary>
        public Node<TNodeData, TLinkData> Source
        {
            get
            {
                return this.source;
            }

            set
            {
                if (this.source != null)
                {
                    this.source.Outgoing.Remove(this);
                }

                if (value != null)
                {
                    value.AddOutgoingEdge(this);
                }

                this.source = value;
            }
        }

        /// <summary>
        /// Gets or sets the sink node. The link leaves its old sink and is listed by the new one.
        /// </summary>
        public Node<TNodeData, TLinkData> Sink
        {
            get
            {
                return this.sink;
            }

            set
            {
                if (this.sink != null)
                {
                    this.sink.Incoming.Remove(this);
                }

                if (value != null)
                {
                    value.AddIncomingEdge(this);
                }

                this.sink = value;
            }
        }

        public IList<Point> Points { get; set; }

        public bool IsReversed { get; set; }

        public int NumberOfVirtualNodes { get; set; }

        public bool OutgoingLink { get; set; }

        public void SetPoints(IList<Point> points)
        {
            this.Points = points;
        }

        public Node<TNodeData, TLinkData> GetOppositeNode(Node<TNodeData, TLinkData> node)
        {
            return node == this.source ? this.sink : this.source;
        }

        public Node<TNodeData, TLinkData> GetComplementaryNode(Node<TNodeData, TLinkData> node)
        {
            return this.GetOppositeNode(node);
        }
    }

    /// <summary>
    /// A graph of nodes and links.
    /// </summary>
    public class GraphBase<TNode, TLink>
        where TNode : class, INode<TNode, TLink>
        where TLink : class, IEdge<TNode, TLink>, new()
    {
        public GraphBase()
        {
            this.IsDirected = true;
            this.Nodes = new List<TNode>();
            this.Links = new List<TLink>();
        }

        public IList<TNode> Nodes { get; set; }

        public IList<TLink> Links { get; set; }

        public bool IsDirected { get; set; }

        public void AddNode(TNode node)
        {
            this.Nodes.Add(node);
        }

        /// <summary>
        /// Adds a link and lists it with its source and sink.
        /// </summary>
        public void AddLink(TLink link)
        {
            this.Links.Add(link);
            if (link.Source != null)
            {
                link.Source.AddOutgoingEdge(link);
            }

            if (link.Sink != null)
            {
                link.Sink.AddIncomingEdge(link);
            }
        }

        /// <summary>
        /// Adds a link between two nodes, adding either node the graph lacks.
        /// </summary>
        public TLink AddLink(TNode source, TNode sink)
        {
            if (!this.Nodes.Contains(source))
            {
                this.AddNode(source);
            }

            if (!this.Nodes.Contains(sink))
            {
                this.AddNode(sink);
            }

            var link = new TLink { Source = source, Sink = sink };
            this.AddLink(link);
            return link;
        }

        /// <summary>
        /// Removes a node with all its links.
        /// </summary>
        public void RemoveNode(TNode node)
        {
            foreach (TLink link in node.Incoming.Union(node.Outgoing).ToList())
            {
                this.Links.Remove(link);
                if (link.Source != null)
                {
                    link.Source.Outgoing.Remove(link);
                    link.Source.Incoming.Remove(link);
                }

                if (link.Sink != null)
                {
                    link.Sink.Incoming.Remove(link);
                    link.Sink.Outgoing.Remove(link);
                }
            }

            this.Nodes.Remove(node);
        }

        /// <summary>
        /// Numbers the nodes by their index.
        /// </summary>
        public void AssignIdentifiers()
        {
            for (int i = 0; i < this.Nodes.Count; i++)
            {
                this.Nodes[i].Id = i;
            }
        }

        /// <summary>
        /// Gets the first node without incoming links, or null.
        /// </summary>
        public TNode FindTreeRoot()
        {
            return this.Nodes.FirstOrDefault(n => n.Incoming.Count == 0);
        }

        /// <summary>
        /// Visits the start node and then, depth first, the nodes reached over outgoing links; each node once.
        /// </summary>
        public void DepthFirstTraversal(Action<TNode> action, TNode start)
        {
            var visited = new HashSet<TNode>();
            var stack = new Stack<TNode>();
            stack.Push(start);
            while (stack.Count > 0)
            {
                TNode node = stack.Pop();
                if (!visited.Add(node))
                {
                    continue;
                }

                action(node);
                foreach (TLink link in node.Outgoing.Reverse())
                {
                    TNode next = link.Source == node ? link.Sink : link.Source;
                    if (next != null && !visited.Contains(next))
                    {
                        stack.Push(next);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the union of the node bounds and, when asked, of the link points.
        /// </summary>
        public Rect GetBoundingRectangle(bool includeLinks)
        {
            var points = this.Nodes.Select(n => n.BoundingRectangle).Where(r => !r.IsEmpty).SelectMany(r => new[] { r.TopLeft, r.BottomRight });
            if (includeLinks)
            {
                points = points.Concat(this.Links.Where(l => l.Points != null).SelectMany(l => l.Points));
            }

            var list = points.ToList();
            if (list.Count == 0)
            {
                return Rect.Empty;
            }

            return new Rect(new Point(list.Min(p => p.X), list.Min(p => p.Y)), new Point(list.Max(p => p.X), list.Max(p => p.Y)));
        }

        /// <summary>
        /// Moves the nodes and the link points by the given amounts.
        /// </summary>
        public void MoveGraph(double deltaX, double deltaY)
        {
            foreach (TNode node in this.Nodes)
            {
                Rect bounds = node.BoundingRectangle;
                bounds.Offset(deltaX, deltaY);
                node.BoundingRectangle = bounds;
            }

            foreach (TLink link in this.Links.Where(l => l.Points != null))
            {
                link.Points = link.Points.Select(p => new Point(p.X + deltaX, p.Y + deltaY)).ToList();
            }
        }
    }

    /// <summary>
    /// Graph analysis giving graphs of the same kind: connected components, spanning trees and tree levels.
    /// </summary>
    public static class GraphExtensions
    {
        /// <summary>
        /// Splits the graph into its connected components, link direction aside. The components share the nodes and links.
        /// </summary>
        public static IEnumerable<Graph<TNodeData, TLinkData>> Split<TNodeData, TLinkData>(this Graph<TNodeData, TLinkData> graph)
            where TNodeData : new()
            where TLinkData : new()
        {
            var result = new List<Graph<TNodeData, TLinkData>>();
            var seen = new HashSet<Node<TNodeData, TLinkData>>();
            foreach (var start in graph.Nodes)
            {
                if (seen.Contains(start))
                {
                    continue;
                }

                var component = new Graph<TNodeData, TLinkData> { IsDirected = graph.IsDirected };
                var queue = new Queue<Node<TNodeData, TLinkData>>();
                queue.Enqueue(start);
                seen.Add(start);
                while (queue.Count > 0)
                {
                    var node = queue.Dequeue();
                    component.Nodes.Add(node);
                    foreach (var link in node.AllLinks)
                    {
                        if (!component.Links.Contains(link) && graph.Links.Contains(link))
                        {
                            component.Links.Add(link);
                        }

                        var next = link.GetOppositeNode(node);
                        if (next != null && seen.Add(next))
                        {
                            queue.Enqueue(next);
                        }
                    }
                }

                result.Add(component);
            }

            return result;
        }

        /// <summary>
        /// Builds a spanning tree from the root, growing it one link at a time from the nodes already in it
        /// (over outgoing links only in a directed graph). Its links point away from the root. When reassignLinks
        /// is set, each node of the tree keeps only the tree links, so its children and parents are the tree's.
        /// </summary>
        public static Graph<TNodeData, TLinkData> PrimsSpanningTree<TNodeData, TLinkData>(this Graph<TNodeData, TLinkData> graph, Node<TNodeData, TLinkData> root, bool reassignLinks)
            where TNodeData : new()
            where TLinkData : new()
        {
            if (root == null || !graph.Nodes.Contains(root))
            {
                throw new ArgumentException(Properties.ExceptionResources.RootNotInGraph, "root");
            }

            var tree = new Graph<TNodeData, TLinkData> { IsDirected = true };
            var parents = new Dictionary<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>();
            var queue = new Queue<Node<TNodeData, TLinkData>>();
            queue.Enqueue(root);
            tree.Nodes.Add(root);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                var links = graph.IsDirected ? node.Outgoing.Where(l => l.Source == node) : node.AllLinks;
                foreach (var link in links.Where(graph.Links.Contains).ToList())
                {
                    var next = link.GetOppositeNode(node);
                    if (next == null || tree.Nodes.Contains(next))
                    {
                        continue;
                    }

                    tree.Nodes.Add(next);
                    var treeLink = new Edge<TNodeData, TLinkData>(link.AssociatedConnection) { Data = link.Data };
                    treeLink.Source = node;
                    treeLink.Sink = next;
                    parents[next] = treeLink;
                    tree.Links.Add(treeLink);
                    queue.Enqueue(next);
                }
            }

            if (reassignLinks)
            {
                foreach (var node in tree.Nodes)
                {
                    node.Incoming.Clear();
                    node.Outgoing.Clear();
                }

                foreach (var link in tree.Links)
                {
                    link.Source.Outgoing.Add(link);
                    link.Sink.Incoming.Add(link);
                }
            }

            return tree;
        }

        /// <summary>
        /// Sets the tree level of a node and, one deeper each step, of its children other than the given parent.
        /// </summary>
        public static void AssignLevel<TLinkData>(this Graph<TreeLayoutData, TLinkData> graph, Node<TreeLayoutData, TLinkData> node, Node<TreeLayoutData, TLinkData> parent, int level)
            where TLinkData : new()
        {
            node.Data.Level = level;
            foreach (var child in node.Children.Where(c => c != parent && c != node))
            {
                graph.AssignLevel(child, node, level + 1);
            }
        }
    }

    /// <summary>
    /// The layer data of a node in the layered layout.
    /// </summary>
    public class SugiyamaData
    {
        public SugiyamaData()
        {
            this.LayerId = -1;
        }

        public int LayerId { get; set; }

        public double Position { get; set; }

        public bool IsVirtual { get; set; }

        public int HistoryCount { get; set; }

        public double HistoryPosition { get; set; }

        public int FutureCount { get; set; }

        public double FuturePosition { get; set; }
    }

    /// <summary>
    /// A dictionary keyed by object identity or equality, used as a set of nodes.
    /// </summary>
    public class HashtableDictionary : Dictionary<object, object>
    {
    }
}
