using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public sealed class DiagramToHyperTreeAdapter<TNodeData, TLinkData> where TNodeData : new() where TLinkData : new()
    {
        #region Fields

        /// <summary>
        /// A map between edges and Connections
        /// </summary>
        private readonly Dictionary<Edge<TNodeData, TLinkData>, List<IConnection>> edgeMap;

        /// <summary>
        /// A collection of the edges generated when acting on the shape's connections.
        /// </summary>
        private readonly List<Edge<TNodeData, TLinkData>> edges;

        /// <summary>
        /// A map between Nodes and Shapes.
        /// </summary>
        private readonly Dictionary<Node<TNodeData, TLinkData>, List<IShape>> nodeMap;

        /// <summary>
        /// A collection to which the generated Nodes are temporarily added when acting on the
        /// graph's shapes.
        /// </summary>
        private readonly List<Node<TNodeData, TLinkData>> nodes;

        /// <summary>
        /// A map between shapes and one of their parent containers.
        /// </summary>
        private readonly Dictionary<IShape, IContainerShape> shapeMap;

        /// <summary>
        /// private data member for the HyperGraph associated with every Container on a Diagram.
        /// </summary>
        private Dictionary<Node<TNodeData, TLinkData>, ContainerGraph<TNodeData, TLinkData>> hyperMap;

        /// <summary>
        /// Private data member for a HyperTree that represents the Containers on the Diagram
        /// as a Tree and the Nodes and Edges that descend from them as Graphs.
        /// </summary>
        private HyperTree<TNodeData, TLinkData> hyperTree;

        /// <summary>
        /// Private utility data member for tracking the settings used in transforming the diagram
        /// into a graph.
        /// </summary>
        private GraphAnalysisSettings settings;

        /// <summary>
        /// The node created for a top-level container; when no HyperTree is built, the shapes
        /// of the container are mapped to this node.
        /// </summary>
        private Node<TNodeData, TLinkData> topLevelNode;

        #endregion Fields

        #region Constructors

        public DiagramToHyperTreeAdapter()
        {
            this.nodeMap = new Dictionary<Node<TNodeData, TLinkData>, List<IShape>>();
            this.shapeMap = new Dictionary<IShape, IContainerShape>();
            this.nodes = new List<Node<TNodeData, TLinkData>>();
            this.edges = new List<Edge<TNodeData, TLinkData>>();
            this.edgeMap = new Dictionary<Edge<TNodeData, TLinkData>, List<IConnection>>();
            this.Nodes = new List<Node<TNodeData, TLinkData>>();
            this.Links = new List<Edge<TNodeData, TLinkData>>();
            this.IgnoredConnections = new List<IConnection>();
            this.IgnoredShapes = new List<IShape>();
            this.settings = new GraphAnalysisSettings();
        }

        public DiagramToHyperTreeAdapter(IGraph diagramControl, GraphAnalysisSettings settings = null)
            : this()
        {
            if (settings != null)
                this.settings = settings;

            this.Convert(diagramControl);
        }

        #endregion Constructors

        #region Public Properties

        public HyperTree<TNodeData, TLinkData> HyperTree
        {
            get { return this.hyperTree; }
        }

        public IList<IConnection> IgnoredConnections { get; private set; }

        public IList<IShape> IgnoredShapes { get; private set; }

        /// <summary>
        /// The Links of the generated graph.
        /// </summary>
        public IList<Edge<TNodeData, TLinkData>> Links { get; private set; }

        /// <summary>
        /// The Nodes of the generated graph.
        /// </summary>
        public IList<Node<TNodeData, TLinkData>> Nodes { get; private set; }

        public Dictionary<IShape, IContainerShape> ShapeMap
        {
            get { return this.shapeMap; }
        }

        private IGraph DiagramControl { get; set; }

        #endregion Public Properties

        /// <summary>
        /// The main method to convert an input RadDiagram source to a graph that obeys
        /// the internal rules specified by <see cref="GraphAnalysisSettings"/>
        /// </summary>
        /// <param name="diagram">An optional source diagram. If different to the source diagram, this supersedes it.</param>
        /// <param name="newSettings">Optional settings to be applied.</param>
        public void Convert(IGraph diagram = null, GraphAnalysisSettings newSettings = null)
        {
            if (this.DiagramControl == null)
            {
                if (diagram == null)
                    throw new InvalidOperationException("The diagram on which this adapter is based has not been set.");

                this.DiagramControl = diagram;
            }
            else if (diagram != null)
                this.DiagramControl = diagram;

            if (newSettings != null)
                settings = newSettings;

            if (settings == null)
                settings = new GraphAnalysisSettings();

            // All collections are reset first, so repeated calls rebuild the graph instead of
            // adding to it.
            this.Clear();
            // Shapes must be processed before connections, because connections are resolved
            // through nodeMap, shapeMap and IgnoredShapes.
            this.RenormalizeShapes();
            this.RenormalizeConnections();

            // The public lists receive the working lists only once conversion completes, so a
            // failure partway leaves them empty.
            this.Nodes.AddRange(this.nodes);
            this.Links.AddRange(this.edges);
        }

        public Node<TNodeData, TLinkData> GetNode(IShape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            // This is a linear scan over all nodes; a shape with no node throws instead of
            // returning null as Map does.
            foreach (var node in this.nodeMap.Keys.Where(n => nodeMap[n].Contains(shape)))
                return node;

            throw new InvalidOperationException("The Node was not created. This should not have happened.");
        }

        public Edge<TNodeData, TLinkData> Map(IConnection connection)
        {
            return this.edgeMap.Keys.FirstOrDefault(edge => edgeMap[edge].Contains(connection));
        }

        public Node<TNodeData, TLinkData> Map(IShape shape)
        {
            return this.nodeMap.Keys.FirstOrDefault(edge => this.nodeMap[edge].Contains(shape));
        }

        /// <summary>
        /// Determine the edge between two nodes.
        /// </summary>
        private static Edge<TNodeData, TLinkData> GetEdge(Node<TNodeData, TLinkData> a, Node<TNodeData, TLinkData> b)
        {
            return a.AllLinks.SingleOrDefault(e => e.GetComplementaryNode(a) == b);
        }

        /// <summary>
        /// Answers whether an item is at the root level of a diagram
        /// </summary>
        private static bool IsTop(IDiagramItem item)
        {
            return item.ParentContainer == null;
        }

        private static List<IContainerShape> ListToRoot(ContainerGraph<TNodeData, TLinkData> x)
        {
            var list = new List<IContainerShape>();
            var current = x.Container;

            if (current == null)
                return list;

            list.Add(current);

            while (current.ParentContainer != null)
            {
                current = current.ParentContainer;
                list.Add(current);
            }

            list.Reverse();

            return list;
        }

        private void Clear()
        {
            // A HyperTree and its map exist only when containers are kept and their children are
            // laid out; otherwise both are null and must not be used.
            this.hyperTree = !this.settings.IgnoreContainers && this.settings.LayoutContainerChildren ? new HyperTree<TNodeData, TLinkData>() : null;
            this.hyperMap = !this.settings.IgnoreContainers && this.settings.LayoutContainerChildren ? new Dictionary<Node<TNodeData, TLinkData>, ContainerGraph<TNodeData, TLinkData>>() : null;
            
            this.nodeMap.Clear();
            this.shapeMap.Clear();
            this.nodes.Clear();
            this.edges.Clear();
            this.edgeMap.Clear();
            this.Nodes.Clear();
            this.Links.Clear();
            this.IgnoredConnections.Clear();
            this.IgnoredShapes.Clear();
        }

        /// <summary>
        /// Determine the first container that is not ignorable when traversing this shape
        /// and its parent hierarchy.
        /// </summary>
        private IContainerShape FirstNonIgnorableContainer(IShape shape)
        {
            // Recursion stops at the first ancestor container that is kept; a non-container start
            // shape always moves to its parent.
            if (shape is IContainerShape && !this.IsIgnorableItem(shape))
                return (IContainerShape) shape;

            if (shape.ParentContainer != (IContainerShape) null)
                return this.FirstNonIgnorableContainer(shape.ParentContainer);

            else return (IContainerShape) null;
        }

        /// <summary>
        /// Determine whether the two endpoints of a connection are part of a parent child specification.
        /// </summary>
        private bool IsContainerConnection(IShape a, IShape b)
        {
            if (a is IContainerShape && IsDescendantOf(a as IContainerShape, b))
                return true;

            if (b is IContainerShape && IsDescendantOf(b as IContainerShape, a))
                return true;

            return false;
        }

        private bool IsDescendantOf(IContainerShape scope, IShape a)
        {
            if (scope == a)
                return false;

            if (scope.Children.Contains(a))
                return true;

            var containers = scope.Children.OfType<IContainerShape>().ToList();

            return containers.Any() && containers.Any(container => this.IsDescendantOf(container, a));
        }

        private bool IsIgnorableItem(IDiagramItem shape)
        {
            // add visibility checking going up the chain
            if (settings.IgnoreInvisible)
            {
                // With IgnoreInvisible set, visibility alone decides, for collapsed and expanded
                // items alike; both branches return false exactly when the item and all its
                // parents are visible.
                if (shape.IsCollapsed && IsVisible(shape))
                    return false;

                if (!shape.IsCollapsed && IsVisible(shape))
                    return false;

                return true;
            }

            // Without IgnoreInvisible, only collapsed items below the root are ignored; a
            // collapsed top-level item still becomes a node.
            return shape.IsCollapsed && !IsTop(shape);
        }

        private bool IsShapeMapped(IShape shape)
        {
            // Such a shape is both aliased here and ignored by IsIgnorableItem, so it gets no node
            // of its own and its connections land on the alias.
            return shape.IsCollapsed && !IsVisible(shape) && !IsTop(shape);
        }

        /// <summary>
        /// Answers whether a shape is visible or if any of its parents on the
        /// hierarchical tree are not visible.
        /// </summary>
        private bool IsVisible(IDiagramItem shape)
        {
            if (shape.Visibility != Visibility.Visible)
                return false;

            if (shape.ParentContainer != null)
                return IsVisible(shape.ParentContainer);

            return shape.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Returns the first shared predecessor between any two ContainerGraphs.
        /// </summary>
        private ContainerGraph<TNodeData, TLinkData> LeastCommonAncestor(ContainerGraph<TNodeData, TLinkData> a, ContainerGraph<TNodeData, TLinkData> b)
        {
            if (a == null)
                throw new ArgumentNullException("a");

            if (b == null)
                throw new ArgumentNullException("b");

            if (this.hyperTree == null)
                throw new InvalidOperationException("No hypertree available.");

            // get the lists of containers to the root for each; note that the root is included in the list
            var aList = ListToRoot(a);
            var bList = ListToRoot(b);

            IContainerShape found = null;

            // Either side being the root makes the root the only possible shared ancestor.
            if (!aList.Any() || !bList.Any())
                return this.hyperTree.Root.Data;

            var aIter = aList[0];
            var bIter = bList[0];
            var i = 0;

            // as long as the items in the list match...
            while (aIter == bIter)
            {
                // ...store the last non-null found entity then proceed to the next item in each list
                found = aList[i];

                i++;

                // ...and continue until we hit either the end of one list to prevent iterating out of range
                if (i >= aList.Count || i >= bList.Count)
                    break;

                aIter = aList[i];
                bIter = bList[i];
            }

            // return the last-matched found item so long as it is not null; otherwise, the root will be shared by all
            if (found != null)
                return this.hyperTree.Nodes.Single(n => n.Data.Container == found).Data;

            return this.hyperTree.Root.Data;
        }

        /// <exception cref="InvalidOperationException">Thrown if (a) a connection cannot be mapped to a shape, or (b) if a connection endpoint is null, or (c) if a shape is mapped to a node but the node is not part of the generated graph.</exception>
        private void RenormalizeConnections()
        {
            if (DiagramControl.Connections.Any() == false) return;      // skip if there are no connections

            foreach (var connection in DiagramControl.Connections)
            {
                if (IsIgnorableItem(connection))
                {
                    this.IgnoredConnections.Add(connection);
                    continue;
                }

                var a = connection.Source;
                var b = connection.Target;

                if (a == null || b == null)
                    continue;

                // An ignored shape with no alias has no node, so its connections are dropped
                // silently rather than treated as unmapped.
                if (this.IgnoredShapes.Contains(a) && !this.shapeMap.ContainsKey(a))
                    continue;

                if (this.IgnoredShapes.Contains(b) && !this.shapeMap.ContainsKey(b))
                    continue;

                // Shapes hidden inside a collapsed container are redirected to that container, so
                // their connections attach to the container's node.
                if (this.shapeMap.ContainsKey(a))
                    a = this.shapeMap[a];

                if (this.shapeMap.ContainsKey(b))
                    b = this.shapeMap[b];

                var edgeA = this.Map(a);
                var edgeB = this.Map(b);

                // Both endpoints resolving to one node, including two shapes aliased to the same
                // collapsed container, would give a loop, so the connection is ignored.
                if (edgeA == edgeB)
                {
                    // self connection
                    this.IgnoredConnections.Add(connection);
                    continue;
                }

                // Reached only when exactly one endpoint is unmapped, since both being null is
                // caught by the equality test above.
                if (edgeA == null || edgeB == null)
                    throw new InvalidOperationException("A shape was not mapped to a node.");

                // if there's no difference in handling containers for this connection...
                if (this.settings.IgnoreContainers)
                {
                    // ...check that neither is a virtual container, which cannot be included...
                    if (edgeA.IsVirtual || edgeB.IsVirtual)
                    {
                        this.IgnoredConnections.Add(connection);

                        continue;
                    }

                    // ...if not, add it and proceed to the next
                    var edge = new Edge<TNodeData, TLinkData>(connection) { Source = edgeA, Sink = edgeB };
                    this.edgeMap.Add(edge, new List<IConnection>() { connection });
                    this.edges.Add(edge);
                    continue;
                }

                // ...if not, check to see whether we plan to allow incidental connections between
                // containers, even if there is no parent/child relationship defined.
                // If not, then skip this connection...
                if (!this.settings.LayoutContainerChildren && edgeB == edgeA)
                {
                    this.IgnoredConnections.Add(connection);
                    continue;
                }

                // ...and if there's no prior connection...
                var edgeOld = DiagramToHyperTreeAdapter<TNodeData, TLinkData>.GetEdge(edgeA, edgeB);

                if (edgeOld == null)
                {
                    if (this.settings.LayoutContainerChildren)
                    {
                        // A connection between a container and one of its own descendants
                        // describes nesting, not a peer link, so it is left out of the layout.
                        if (this.IsContainerConnection(a, b))
                        {
                            this.IgnoredConnections.Add(connection);
                            continue;
                        }

                        // Every node created while a HyperTree is built is registered in hyperMap;
                        // a miss means a node came from a path that skipped registration.
                        if (!this.hyperMap.ContainsKey(edgeA) || !this.hyperMap.ContainsKey(edgeB))
                            throw new InvalidOperationException("The ContainerGraph HyperNode could not be found for the specified nodes.");

                        var hyperA = this.hyperMap[edgeA];
                        var hyperB = this.hyperMap[edgeB];

                        if (hyperB == hyperA)
                        {
                            // ...if not, and these are the same graph...
                            var c = edgeA.IsVirtual || edgeB.IsVirtual ? (IConnection) null : connection;
                            var d = new Edge<TNodeData, TLinkData>(c) { Source = edgeA, Sink = edgeB };
                            this.edgeMap.Add(d, new List<IConnection>() { connection });
                            this.edges.Add(d);
                            hyperA.Graph.AddLink(d);
                        }
                        else
                        {
                            // if the two are different, but in the same HyperTree...
                            // ...let's find the least common ancestor as a graph...
                            var commonAncestor = this.LeastCommonAncestor(hyperA, hyperB);

                            // get the highest level containers of each which are immediate children of the
                            // least common ancestor, since this is how they will be linked
                            var containerA = a;

                            while (!Equals(containerA.ParentContainer, commonAncestor.Container))
                                containerA = containerA.ParentContainer;

                            var containerB = b;

                            while (!Equals(containerB.ParentContainer, commonAncestor.Container))
                                containerB = containerB.ParentContainer;

                            var nodeA = this.Map(containerA);
                            var nodeB = this.Map(containerB);

                            if (nodeA == null || nodeB == null)
                                throw new InvalidOperationException("A shape was not mapped to a node.");

                            if (
                                !commonAncestor.Graph.Nodes.Contains(nodeA) 
                                || !commonAncestor.Graph.Nodes.Contains(nodeB)
                            ) throw new InvalidOperationException(
                                "The aliasing leads to nodes not being part of the same graph and hypernode."
                            );

                            // if there's no connection between the two highest-level nodes yet, let's make
                            // an edge in the graph of the least common ancestor
                            if (DiagramToHyperTreeAdapter<TNodeData, TLinkData>.GetEdge(nodeA, nodeB) == null)
                            {
                                // The original connection is attached only when both aliased nodes
                                // are the endpoints themselves; otherwise the edge stands for a
                                // nested connection and carries null, though the map still records
                                // it.
                                var c = Equals(nodeA, edgeA) && Equals(nodeB, edgeB) ? connection : (IConnection) null;
                                var d = new Edge<TNodeData, TLinkData>(c) { Source = nodeA, Sink = nodeB };
                                this.edgeMap.Add(d, new List<IConnection>() { connection });
                                this.edges.Add(d);
                                commonAncestor.Graph.AddLink(d);
                            }
                        }
                    }
                    else
                    {
                        // ...if containers don't matter, just add an edge between the two nodes...
                        var c = edgeA.IsVirtual || edgeB.IsVirtual ? (IConnection)null : connection;
                        var d = new Edge<TNodeData, TLinkData>(c) { Source = edgeA, Sink = edgeB };
                        this.edgeMap.Add(d, new List<IConnection>() { connection });
                        this.edges.Add(d);
                        // Without a HyperTree the edge is attached to the nodes directly instead
                        // of through a container graph's AddLink.
                        edgeA.AddOutgoingEdge(d);
                        edgeB.AddIncomingEdge(d);
                    }
                }
                else
                {
                    this.edgeMap[edgeOld].Add(connection);
                }
            }
        }

        private void RenormalizeShapes()
        {
            if (this.settings.IgnoreContainers)
            {
                foreach (var shape in DiagramControl.Shapes)
                {
                    // In this mode containers never become nodes, so connections to them are
                    // ignored later on.
                    if (this.settings.IgnoreInvisible && !IsVisible(shape) || shape is IContainerShape)
                    {
                        this.IgnoredShapes.Add(shape);
                        continue;
                    }

                    var node = new Node<TNodeData, TLinkData>(shape, !DiagramControl.IgnoreLinkDirection) { IsVirtual = false };
                    this.nodeMap.Add(node, new List<IShape>() { shape });
                    this.nodes.Add(node);
                }
            }
            else
            {
                // The root ContainerGraph has a null container and holds the top-level nodes,
                // which are the non-container shapes and the top-level containers.
                ContainerGraph<TNodeData, TLinkData> hyperValue = null;
                Node<ContainerGraph<TNodeData, TLinkData>, object> hyperNode = null;
                
                if (!this.settings.IgnoreContainers && this.settings.LayoutContainerChildren)
                {
                    hyperValue = new ContainerGraph<TNodeData, TLinkData>(DiagramControl)
                                 {
                                     Container = null
                                 };

                    hyperNode = new Node<ContainerGraph<TNodeData, TLinkData>, object>
                                {
                                    Data = hyperValue
                                };

                    this.hyperTree.AddNode(hyperNode);
                }

                // Only top-level shapes are handled directly; nested shapes are reached through
                // VisitContainer.
                foreach (var shape in DiagramControl.Shapes)
                {
                    if (this.IsShapeMapped(shape))
                    {
                        // Map each element hidden because its parent container is collapsed to one of its parent containers
                        var sshape = FirstNonIgnorableContainer(shape);

                        if (sshape == null)
                            throw new InvalidOperationException("A shape could not be mapped to one in the parent hierarchy.");

                        this.shapeMap.Add(shape, sshape);
                    }

                    if (this.IsIgnorableItem(shape))
                    {
                        this.IgnoredShapes.Add(shape);

                        continue;
                    }

                    if (shape.ParentContainer == null)
                    {
                        // if we don't create a hypertree (i.e. we don't use
                        // the LayoutContainerChildren directive), we use a single node for all here
                        if (shape is IContainerShape)
                        {
                            // When there is no HyperTree, this node is virtual and stands for the
                            // container's whole content. With several top-level containers, only
                            // the last one stays in topLevelNode.
                            this.topLevelNode = new Node<TNodeData, TLinkData>(shape, !DiagramControl.IgnoreLinkDirection)
                                                {IsVirtual = !this.settings.LayoutContainerChildren};

                            this.nodeMap.Add(this.topLevelNode, new List<IShape>() { shape });
                            this.nodes.Add(this.topLevelNode);

                            Node<ContainerGraph<TNodeData, TLinkData>, object> value = null;

                            if (this.settings.LayoutContainerChildren)
                            {
                                var x = new ContainerGraph<TNodeData, TLinkData>(DiagramControl)
                                        {
                                            Container = (IContainerShape) shape,
                                            ContainerNode = topLevelNode
                                        };

                                value = new Node<ContainerGraph<TNodeData, TLinkData>, object>()
                                        {
                                            Data = x
                                        };

                                this.hyperTree.AddNode(value);

                                var edge = new Edge<ContainerGraph<TNodeData, TLinkData>, object>()
                                {
                                    Source = hyperNode, 
                                    Sink = value
                                };

                                this.hyperTree.AddLink(edge);

                                hyperValue.Graph.AddNode(this.topLevelNode);
                                this.hyperMap.Add(this.topLevelNode, hyperValue);
                            }

                            if (!this.IsIgnorableItem(shape))
                            {
                                // if the shape is ignorable, there are no children to visit; otherwise...if not ignoring, visit them all...
                                this.VisitContainer((IContainerShape)shape, value, VisitingContainer, false);
                            }
                        }
                        else
                        {
                            // ...just a single node without a container
                            var node = new Node<TNodeData, TLinkData>(shape, !DiagramControl.IgnoreLinkDirection) {IsVirtual = false};
                            this.nodeMap.Add(node, new List<IShape>() { shape });
                            this.nodes.Add(node);

                            if (this.settings.LayoutContainerChildren)
                            {
                                hyperValue.Graph.AddNode(node);
                                this.hyperMap.Add(node, hyperValue);
                            }
                        }
                    }
                }
            }
        }

        private void VisitingContainer(IShape s, Node<ContainerGraph<TNodeData, TLinkData>, object> h)
        {
            if (!this.settings.IgnoreContainers && this.settings.LayoutContainerChildren)
            {
                if (!this.IsIgnorableItem(s))
                {
                    var n = new Node<TNodeData, TLinkData>(s, !DiagramControl.IgnoreLinkDirection) {IsVirtual = false};
                    this.nodeMap.Add(n, new List<IShape>() { s });
                    this.nodes.Add(n);
                    h.Data.Graph.AddNode(n);
                    this.hyperMap.Add(n, h.Data);
                }
            }
            else
            {
                // if we don't have a HyperTree and we do have Containers, all mapped shapes
                // are associated with the single top-level node
                this.nodeMap[topLevelNode].Add(s);
            }
        }

        /// <summary>
        /// Collect all the graph items under a container.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if a container is not mapped.</exception>
        private void VisitContainer(IContainerShape container, Node<ContainerGraph<TNodeData, TLinkData>, object> hyperNode, Action<IShape, Node<ContainerGraph<TNodeData, TLinkData>, object>> action, bool includeStart = true)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            if (action == null)
                throw new ArgumentNullException("action");

            if (includeStart)
                action(container, hyperNode);

            if (container.Children.Any() == false) return;

            // The action runs on every child before the child is checked, so an ignorable
            // container is still passed to the action, but its own children are not visited.
            foreach (var shape in container.Children.OfType<IShape>())
            {
                action(shape, hyperNode);

                var cshape = shape as IContainerShape;

                if (cshape != null && !this.IsIgnorableItem(shape))
                {
                    Node<ContainerGraph<TNodeData, TLinkData>, object> z = null;

                    if (this.settings.LayoutContainerChildren)
                    {
                        // The child container's node must already exist, which the action call
                        // just above ensures.
                        var c = this.Map(shape);

                        if (c == null)
                            throw new InvalidOperationException("A container has not been mapped.");

                        var c2 = new ContainerGraph<TNodeData, TLinkData>(DiagramControl) {Container = cshape, ContainerNode = c};

                        z = new Node<ContainerGraph<TNodeData, TLinkData>, object>
                        {
                            Data = c2
                        };

                        this.hyperTree.AddNode(z);

                        var edge = new Edge<ContainerGraph<TNodeData, TLinkData>, object>
                        {
                            Source = hyperNode,
                            Sink = z
                        };

                        this.hyperTree.AddLink(edge);
                    }

                    // Without a HyperTree, z stays null and the action ignores the hyper node.
                    VisitContainer(cshape, z, action, false);
                }
            }
        }
    }
}
