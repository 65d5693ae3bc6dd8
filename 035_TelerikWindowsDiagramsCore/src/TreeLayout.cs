/*
 * Arranges diagram shapes as trees. Each connected component gets a root, is reduced to a spanning
 * tree and is laid out by TreeLayoutProcessor; the components are then packed into a grid, unless
 * all of them are merged under one radial root. When containers are respected and their children
 * are laid out, the diagram is first turned into a hypertree, and its containers are laid out
 * bottom-up through IterateContainerLayout before the top level. Both paths collect node positions
 * into a final DiagramLayoutState and finish with EndLayout, after BeginLayout has captured the
 * starting state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Diagrams.Core.Properties;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Implements common tree layouts. A tree graph is converted to a different one by keeping only tree edges.
    /// For packed tree the Reingold-Tilfold algorithm is used.
    /// </summary>
    public sealed class TreeLayout : LayoutBase<TreeLayoutData, object>
    {
        public override void Layout(IGraph diagramControl, object settings)
        {
            TreeLayoutSettings parametrization = settings as TreeLayoutSettings;

            // A null settings object means defaults, but any type other than TreeLayoutSettings is
            // rejected.
            if (settings != null && parametrization == null)
            {
                throw new ArgumentException(ExceptionResources.NotTreeSettings, "settings");
            }

            parametrization = parametrization ?? new TreeLayoutSettings();
            DiagramLayoutState beginState = this.BeginLayout(diagramControl);

            // Only these three flags drive graph analysis; the other settings are used by the
            // layout steps.
            var analysisSettings = new GraphAnalysisSettings
                                       {
                                          IgnoreContainers = parametrization.IgnoreContainers,
                                          IgnoreInvisible = parametrization.IgnoreInvisible,
                                          LayoutContainerChildren = parametrization.LayoutContainerChildren
                                       };

            IGraphInternal diagramInternal = diagramControl as IGraphInternal;

            IList<Node<TreeLayoutData, object>> nodes;
            // Containers are laid out separately only when they are not ignored and their children
            // are to be arranged. Every other combination takes the flat path below.
            if (!parametrization.IgnoreContainers && parametrization.LayoutContainerChildren)
            {
                // (Step 1) turn diagram's AssociatedTrees (that is stripped off everything but the cards and links) 
                // into hypertree with each node being a container with children in it
                var treeAdapter = new DiagramToHyperTreeAdapter<TreeLayoutData, object>();
                treeAdapter.Convert(diagramControl, analysisSettings);
                HyperTree<TreeLayoutData, object> tree = treeAdapter.HyperTree;

                // (Step 2) layout containers (children are all generic nodes)
                List<Node<ContainerGraph<TreeLayoutData, object>, object>> rootNodes = tree.Root.Children.ToList();
                var layoutNodes = new List<Node<TreeLayoutData, object>>();
                foreach (var node in rootNodes)
                {
                    // Each top-level container subtree is laid out bottom-up, and its nodes are
                    // appended to layoutNodes.
                    this.IterateContainerLayout(node, parametrization, ref layoutNodes);
                }

                // (Step 3) layout cards
                this.Layout(tree.Root.Data, parametrization);

                // Top-level positions are written to the shapes directly, as
                // IterateContainerLayout does for container contents. These nodes are added after
                // all the container nodes.
                List<Node<TreeLayoutData, object>> layoutedNodes = tree.Root.Data.Graph.Nodes.ToList();
                layoutedNodes.ForEach(n => n.AssociatedShape.Position = n.BoundingRectangle.Position());
                layoutNodes.AddRange(tree.Root.Data.Graph.Nodes);
                
                nodes = layoutNodes;

                DiagramLayoutState finalState = new DiagramLayoutState();
                // Nodes without a shape are skipped. Dictionary.Add throws if the same shape is
                // reached through two nodes.
                foreach (Node<TreeLayoutData, object> node in nodes)
                {
                    if (node.AssociatedShape != null)
                    {
                        finalState.ShapeStates.Add(node.AssociatedShape, new ShapeLayoutState { Position = node.BoundingRectangle.Position() });
                    }
                }

                // commit is false in this branch, while the flat branch keeps the default of true.
                TreeLayout.EndLayout(diagramInternal, LayoutType.Tree, settings, beginState, finalState, commit: false, animate: parametrization.AnimateTransitions);
            }
            else
            {
                // (Step 1) fetch associated trees (that is diagram stripped off everything but the cards and links)
                var graph = new Graph<TreeLayoutData, object>(diagramControl, true, analysisSettings);
                // The same node collection is read again after layout to build the final state
                // from the updated rectangles.
                nodes = graph.Nodes;

                // (Step 2) layout diagram (with nodes as cards)
                if (parametrization.TreeLayoutType == TreeLayoutType.RadialTree && parametrization.KeepComponentsInOneRadialLayout)
                {
                    // Merging applies only to radial trees with KeepComponentsInOneRadialLayout
                    // set. Every other case is laid out per component and then placed on the grid.
                    this.LayoutMergedRadially(graph, parametrization);
                }
                else
                {
                    this.LayoutComponents(graph, parametrization);
                }

                DiagramLayoutState finalState = new DiagramLayoutState();
                foreach (Node<TreeLayoutData, object> node in nodes)
                {
                    if (node.AssociatedShape != null)
                    {
                        finalState.ShapeStates.Add(node.AssociatedShape, new ShapeLayoutState { Position = node.BoundingRectangle.Position() });
                    }
                }

                TreeLayout.EndLayout(diagramInternal, LayoutType.Tree, settings, beginState, finalState, animate: parametrization.AnimateTransitions);
            }
        }

        /// <summary>
        /// Lays out a container's inner graph. Unlike the diagram overload, settings of another
        /// type silently fall back to defaults instead of throwing.
        /// </summary>
        public override void Layout(ContainerGraph<TreeLayoutData, object> containerGraph, object settings)
        {
            if (containerGraph == null)
            {
                throw new ArgumentNullException("containerGraph");
            }

            TreeLayoutSettings parametrization = (settings as TreeLayoutSettings) ?? new TreeLayoutSettings();
            Graph<TreeLayoutData, object> graph = containerGraph.Graph;

            this.LayoutComponents(graph, parametrization);
        }

        /// <summary>
        /// Makes the component undirected, and that change stays on it, so the spanning tree from
        /// root can follow links in both directions. Returns null when no tree or an empty tree is
        /// found; otherwise it returns a new directed graph built from the tree.
        /// </summary>
        private Graph<TreeLayoutData, object> GetTree(Graph<TreeLayoutData, object> component, Node<TreeLayoutData, object> root)
        {
            component.IsDirected = false;
            var tree = component.PrimsSpanningTree(root, true);
            if (tree == null || !tree.Nodes.Any())
            {
                return null;
            }

            return new Graph<TreeLayoutData, object>(tree) { IsDirected = true };
        }

        /// <summary>
        /// Picks the first node, in component order, whose shape is in Roots. If there is none, it
        /// uses FindTreeRoot, and if that also yields no node it throws InvalidOperationException.
        /// </summary>
        private Graph<TreeLayoutData, object> GetTree(Graph<TreeLayoutData, object> component, TreeLayoutSettings parametrization, out Node<TreeLayoutData, object> root)
        {
            root = null;
            if (parametrization.Roots.Any() && component.Nodes.Any(n => parametrization.Roots.Contains(n.AssociatedShape)))
            {
                root = component.Nodes.First(n => parametrization.Roots.Contains(n.AssociatedShape));
            }

            if (root == null)
            {
                root = component.FindTreeRoot();
                if (root == null)
                {
                    throw new InvalidOperationException(ExceptionResources.NoRootFound);
                }
            }

            return this.GetTree(component, root);
        }

        /// <summary>
        /// Returns early on an empty graph or when there are no components, so no grid placement
        /// happens in those cases.
        /// </summary>
        private void LayoutComponents(Graph<TreeLayoutData, object> graph, TreeLayoutSettings parametrization)
        {
            if (graph.Nodes.Count == 0)
            {
                return;
            }

            var components = graph.Split().ToList();
            if (!components.Any())
            {
                return;
            }

            // One processor is reused for every component. Each component's tree is laid out from
            // its own root before the grid step moves the components apart.
            var layout = new TreeLayoutProcessor(null);
            foreach (var component in components)
            {
                Node<TreeLayoutData, object> root;
                Graph<TreeLayoutData, object> tree = this.GetTree(component, parametrization, out root);

                layout.Layout(tree, root, parametrization);
            }

            // Grid placement runs after every component is laid out, because it sorts the
            // components by their measured widths.
            this.GridLayoutComponents(components, parametrization.ComponentsGridWidth, parametrization.TotalMargin, parametrization.ComponentMargin);
        }
        
        /// <summary>
        /// Joins all components under one new node linked to each component's root, so that a
        /// single radial layout covers them all. This path skips grid placement. A single component
        /// falls back to LayoutComponents.
        /// </summary>
        private void LayoutMergedRadially(Graph<TreeLayoutData, object> graph, TreeLayoutSettings parametrization)
        {
            var components = graph.Split();

            if (components.Count() == 1)
            {
                this.LayoutComponents(graph, parametrization);
                return;
            }

            // create artificial root
            var layout = new TreeLayoutProcessor(null);
            Node<TreeLayoutData, object> virtualRoot = new Node<TreeLayoutData, object>(-101, graph.IsDirected);

            foreach (var component in components)
            {
                Node<TreeLayoutData, object> root = null;
                // Root selection matches GetTree: the first node whose shape is in Roots,
                // otherwise FindTreeRoot, otherwise an exception.
                if (parametrization.Roots.Any() && component.Nodes.Any(n => parametrization.Roots.Contains(n.AssociatedShape)))
                {
                    root = component.Nodes.First(n => parametrization.Roots.Contains(n.AssociatedShape));
                }

                if (root == null)
                {
                    root = component.FindTreeRoot();
                    if (root == null)
                    {
                        throw new InvalidOperationException(ExceptionResources.NoRootFound);
                    }
                }

                graph.AddLink(virtualRoot, root);
            }

            // The spanning tree is taken from the virtual root over the whole graph, and this also
            // leaves the graph undirected.
            Graph<TreeLayoutData, object> tree = this.GetTree(graph, virtualRoot);

            layout.Layout(tree, virtualRoot, parametrization);
        }
    }
}
