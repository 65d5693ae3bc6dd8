/*
 * Base for layouts that place graph nodes by rewriting their bounding rectangles and then hand the
 * result to the diagram as a batch transformation. A layout run calls BeginLayout to capture the
 * diagram's starting state and reset the running offsets. It then arranges nodes through the
 * abstract Layout overloads and the move helpers, and finishes with EndLayout, which commits the
 * begin and final states and raises the layout event. IterateContainerLayout lays out nested
 * containers bottom-up, and GridLayoutComponents packs separate components into rows. The two
 * offset fields are shared by BeginLayout and both move helpers, and each move advances the
 * horizontal one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// LayoutBase class is the abstract base for the different
    /// layout implementations.
    /// </summary>
    public abstract class LayoutBase<TNodeData, TLinkData>
        where TNodeData : new()
        where TLinkData : new()
    {
        /// <summary>
        /// Running placement point. BeginLayout resets it to the margin, and each move helper adds
        /// the moved graph's width plus the margin to the horizontal part only.
        /// </summary>
        private double currentHorizontalOffset;
        private double currentVerticalOffset;

        protected LayoutBase()
        {
            this.Margin = new Size(0, 0);
        }
        
        /// <summary>
        /// This is private and set only in the constructor, to zero size. So in this class the
        /// offsets start at 0 and advance by graph widths alone.
        /// </summary>
        private Size Margin { get; set; }

        /// <summary>
        /// Allows for arbitrary layout algorithms to be plugged in and
        /// applied to a diagram
        /// </summary>
        /// <param name="diagramControl">The diagram control.</param>
        /// <param name="settings">The settings.</param>
        public abstract void Layout(IGraph diagramControl, object settings);

        /// <summary>
        /// Allows for arbitrary layout algorithms to be plugged in and
        /// applied to a diagram container.
        /// </summary>
        /// <param name="containerGraph">The container graph.</param>
        /// <param name="settings">The settings.</param>
        public abstract void Layout(ContainerGraph<TNodeData, TLinkData> containerGraph, object settings);

        /// <summary>
        /// Must run before EndLayout, because the returned state is the begin snapshot that
        /// EndLayout commits against and reports in the layout event.
        /// </summary>
        internal DiagramLayoutState BeginLayout(IGraph diagramControl)
        {
            DiagramLayoutState beginState = diagramControl.BeginBatchTransformation();

            this.currentHorizontalOffset = this.Margin.Width;
            this.currentVerticalOffset = this.Margin.Height;

            return beginState;
        }

        /// <summary>
        /// Packs components left to right in rows, widest first, and starts a new row once the
        /// running x reaches maxWidth. That check runs before placing, so the last component in a
        /// row may extend beyond maxWidth. Example with margin (10,10), gap (20,20), maxWidth 100,
        /// widths 80, 50, 30 and heights 40, 60, 10: the first goes to (10,10) and x becomes 110;
        /// the second wraps to (10,70); the third goes to (90,70) and ends at 120.
        /// </summary>
        protected void GridLayoutComponents(IEnumerable<Graph<TNodeData, TLinkData>> components, double maxWidth, Size margin, Size componentsMargin)
        {
            if (components == null)
            {
                throw new ArgumentNullException("components");
            }

            // order by width
            var subGraphs = components.ToList().OrderByDescending(c => c.GetBoundingRectangle(false).Width).ToList();

            double startX = margin.Width;
            double y = margin.Height;
            double localMaxHeight = 0;

            while (subGraphs.Count > 0)
            {
                // turn to next line when we have exceeded maxWidth
                if (startX >= maxWidth)
                {
                    startX = margin.Width;
                    y += localMaxHeight + componentsMargin.Height;
                    localMaxHeight = 0;
                }

                // Taking from the head of the width-sorted list keeps the widest-first order.
                // OrderByDescending is stable, so components of equal width keep their input
                // order.
                Graph<TNodeData, TLinkData> subGraph = subGraphs[0];
                subGraphs.RemoveAt(0);

                // MoveToOffset also advances currentHorizontalOffset as a side effect; this method
                // does not read that field.
                this.MoveToOffset(subGraph, new Size(startX, y), false);

                Rect bounds = subGraph.GetBoundingRectangle(false);
                double height = bounds.Height;
                // NaN or non-positive sizes count as zero, so a degenerate component cannot move
                // startX backwards or turn it into NaN.
                if (height <= 0 || double.IsNaN(height))
                {
                    height = 0.0;
                }

                double width = bounds.Width;
                if (width <= 0 || double.IsNaN(width))
                {
                    width = 0.0;
                }

                // The row height is the tallest component placed since the last wrap, and it sets
                // how far y drops at the next wrap.
                if (height >= localMaxHeight)
                {
                    localMaxHeight = height;
                }

                startX += width + componentsMargin.Width;
            }
        }

        /// <summary>
        /// Lays out a container subtree bottom-up. Each child container is laid out and fitted
        /// first, so when this container's graph is laid out its container nodes already carry
        /// their final sizes. Every laid-out node is appended to result, with children's nodes
        /// before the parent's.
        /// </summary>
        protected void IterateContainerLayout(Node<ContainerGraph<TNodeData, TLinkData>, object> containerGraphNode, object settings, ref List<Node<TNodeData, TLinkData>> result)
        {
            if (containerGraphNode == null)
            {
                throw new ArgumentNullException("containerGraphNode");
            }

            // The hypertree root has no container, so callers must start from the root's children.
            if (containerGraphNode.Data.Container == null)
            {
                throw new InvalidOperationException("This method should not be used for the root/global layout.");
            }

            List<Node<ContainerGraph<TNodeData, TLinkData>, object>> subGraphNodes = containerGraphNode.Children.ToList();

            if (subGraphNodes.Any())
            {
                foreach (Node<ContainerGraph<TNodeData, TLinkData>, object> subGraphNode in subGraphNodes)
                {
                    // 1. Layout the container's children.
                    this.IterateContainerLayout(subGraphNode, settings, ref result);
                }
            }

            // This runs only after every child container has been laid out and fitted by the
            // recursion above.
            this.Layout(containerGraphNode.Data, settings);
                
            List<Node<TNodeData, TLinkData>> layoutedNodes = containerGraphNode.Data.Graph.Nodes.ToList();
            // Order matters here. The shapes first get their new positions, then the container is
            // fitted around them, and then the container's node rereads its bounds from the shape
            // so that the parent's layout sees the fitted size.
            layoutedNodes.ForEach(n => n.AssociatedShape.Position = n.BoundingRectangle.Position());
            containerGraphNode.Data.Container.FitToChildren();
            containerGraphNode.Data.ContainerNode.GetBoundsFromAssociatedShape();
            result.AddRange(containerGraphNode.Data.Graph.Nodes);
        }

        /// <summary>
        /// Shifts the graph so the top-left of its bounding rectangle lands on the running offsets,
        /// and returns that shift. extra is added only in the per-node branch, and the returned
        /// point does not include it. Example: offsets (0,0) and bounds at (50,30) with width 200
        /// give a shift of (-50,-30), and afterwards the horizontal offset is 200. The vertical
        /// offset is never changed here.
        /// </summary>
        protected Point MoveToCurrentOffset(
            GraphBase<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>>
                layoutGraph,
            Point extra, 
            bool moveLinks = false)
        {
            Rect bounds = layoutGraph.GetBoundingRectangle(false);
            double moveHorizontal = this.currentHorizontalOffset - bounds.X;
            double moveVertical = this.currentVerticalOffset - bounds.Y;

            // With moveLinks the whole graph is shifted through MoveGraph; otherwise only the node
            // rectangles change.
            if (moveLinks)
            {
                layoutGraph.MoveGraph(moveHorizontal, moveVertical);
            }
            else
            {
                foreach (var node in layoutGraph.Nodes)
                {
                    var nodeBounds = node.BoundingRectangle;
                    nodeBounds.X += moveHorizontal + extra.X;
                    nodeBounds.Y += moveVertical + extra.Y;

                    // Rect is a struct, so the modified copy must be assigned back or the node
                    // keeps its old bounds.
                    node.BoundingRectangle = nodeBounds;
                }
            }

            this.currentHorizontalOffset += bounds.Width + this.Margin.Width;

            return new Point(moveHorizontal, moveVertical);
        }

        /// <summary>
        /// Works like MoveToCurrentOffset but targets an explicit offset, with Width used as x and
        /// Height as y, and has no extra shift.
        /// </summary>
        protected Point MoveToOffset(GraphBase<Node<TNodeData, TLinkData>, Edge<TNodeData, TLinkData>> layoutGraph, Size offset, bool moveLinks = false)
        {
            Rect bounds = layoutGraph.GetBoundingRectangle(false);
            double moveHorizontal = offset.Width - bounds.X;
            double moveVertical = offset.Height - bounds.Y;

            if (moveLinks)
            {
                layoutGraph.MoveGraph(moveHorizontal, moveVertical);
            }
            else
            {
                foreach (var node in layoutGraph.Nodes)
                {
                    var nodeBounds = node.BoundingRectangle;

                    // Setting X or Y on Rect.Empty throws in WPF, so an empty node rectangle is
                    // replaced by a zero-size one at the origin. Such a node ends up at the
                    // computed shift, not necessarily at the offset.
                    if (nodeBounds == Rect.Empty)
                    {
                        nodeBounds = new Rect(0, 0, 0, 0);
                    }
                
                    nodeBounds.X += moveHorizontal;
                    nodeBounds.Y += moveVertical;
                    node.BoundingRectangle = nodeBounds;
                }
            }

            // This advances the shared horizontal offset even though the target here comes from
            // the offset argument.
            this.currentHorizontalOffset += bounds.Width + this.Margin.Width;

            return new Point(moveHorizontal, moveVertical);
        }

        /// <summary>
        /// Adds a node for the container, links it from parent, then recurses depth-first into the
        /// child shapes that are containers. Other children are not added to the graph.
        /// </summary>
        private static void VisitContainer(IContainerShape container, Node<TNodeData, TLinkData> parent, Graph<TNodeData, TLinkData> graph)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            var node = new Node<TNodeData, TLinkData>(container) { IsVirtual = false };
            graph.AddNode(node);

            var link = new Edge<TNodeData, TLinkData>() { Source = parent, Sink = node };
            graph.AddLink(link);

            var childrenContainers = container.Children.OfType<IContainerShape>().ToList();
            if (!childrenContainers.Any())
            {
                return;
            }

            foreach (IContainerShape child in childrenContainers)
            {
                VisitContainer(child, node, graph);
            }
        }
        
        /// <summary>
        /// Builds a tree with cards as root and subtrees of all the containers;
        /// the nodes of the graphs that are created are the same objects that contain the data,
        /// so after modifying the data in the nodes it should be enough to synchronize back to the diagram.
        /// </summary>
        /// <param name="diagramControl">The diagram control to use as a source of data.</param>
        /// <returns>A tree (graph) with root a node representing the first level containers; subtrees of all other containers with one root each.</returns>
        public static Graph<TNodeData, TLinkData> BuildContainerHierarchy(IGraph diagramControl)
        {
            // Returns null rather than an empty graph when the diagram has no containers, so
            // callers must check for null.
            List<IContainerShape> containers = diagramControl.Shapes.OfType<IContainerShape>().ToList();
            if (!containers.Any())
            {
                return null;
            }

            var result = new Graph<TNodeData, TLinkData>(diagramControl, false, null);

            // The virtual root has no shape, and the cast picks the shape-taking constructor. Each
            // top-level container becomes a child of this root, which gives one subtree per
            // top-level container.
            var root = new Node<TNodeData, TLinkData>((IShape)null) { IsVirtual = true };
            result.AddNode(root);
            result.Root = root;

            // A container counts as top-level when it has no parent container. Nested containers
            // are reached only through the recursion in VisitContainer.
            var firstLevelContainers = containers.Where(c => c.ParentContainer == null).ToList();
            foreach (var container in firstLevelContainers)
            {
                LayoutBase<TNodeData, TLinkData>.VisitContainer(container, root, result);
            }

            return result;
        }

        /// <summary>
        /// Commits the batch from beginState to finalState, passing the animate and commit flags
        /// through. It then publishes the Layout event carrying both states and the original
        /// settings.
        /// </summary>
        internal static void EndLayout(IGraphInternal diagramControl, LayoutType type, object settings, DiagramLayoutState beginState, DiagramLayoutState finalState, bool commit = true, bool animate = false)
        {
            diagramControl.CommitBatchTransformation(beginState, finalState, animate, commit);
            diagramControl.PublishDiagramEvent(DiagramEvent.Layout, new DiagramLayoutEventArgs(type, settings, beginState, finalState));
        }
    }
}
