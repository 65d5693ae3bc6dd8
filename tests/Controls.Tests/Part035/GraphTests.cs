/*
 * Builds small graphs of 40 by 20 nodes and checks the graph algorithms behind the layered layout:
 * component splitting, longest path, Prim's spanning tree and node removal. It also checks how
 * SugiyamaLayout assigns layers, packs components and places the bend points of reversed links.
 * Add and Link register every node and edge through AddNode and AddLink, so both the graph's lists
 * and each node's own link lists are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Diagrams.Core;
using Xunit;

namespace Controls.Tests.Part035
{
    public class GraphTests
    {
        private static Node<SugiyamaData, object> Add(Graph<SugiyamaData, object> graph, double x = 0)
        {
            // Every node has the same size; x only shifts its starting position.
            var node = new Node<SugiyamaData, object> { BoundingRectangle = new Rect(x, 0, 40, 20) };
            graph.AddNode(node);
            return node;
        }

        private static Edge<SugiyamaData, object> Link(Graph<SugiyamaData, object> graph, Node<SugiyamaData, object> a, Node<SugiyamaData, object> b)
        {
            var edge = new Edge<SugiyamaData, object> { Source = a, Sink = b };
            graph.AddLink(edge);
            return edge;
        }

        [Fact]
        public void SplitGivesOneGraphPerConnectedPart()
        {
            var graph = new Graph<SugiyamaData, object>();
            var n = Enumerable.Range(0, 4).Select(i => Add(graph)).ToList();
            Link(graph, n[0], n[1]);
            // This link runs from n[3] to n[2], so component membership must ignore direction.
            Link(graph, n[3], n[2]);

            var components = graph.Split().ToList();

            Assert.Equal(2, components.Count);
            Assert.Equal(new[] { n[0], n[1] }, components[0].Nodes);
            // The second component is sorted here by descending index, so the check does not rely
            // on its internal order.
            Assert.Equal(new[] { n[3], n[2] }, components[1].Nodes.OrderByDescending(x => n.IndexOf(x)));
            Assert.Single(components[1].Links);
        }

        [Fact]
        public void LongestPathTakesTheDetour()
        {
            var graph = new Graph<SugiyamaData, object>();
            var a = Add(graph);
            var b = Add(graph);
            var c = Add(graph);
            // The direct link a→c is added before the detour; the longest path still takes two
            // links through b over one.
            Link(graph, a, c);
            Link(graph, a, b);
            Link(graph, b, c);

            var path = PathFinder<SugiyamaData, object>.FindLongestPath(graph);

            Assert.Equal(new[] { a, b, c }, path.Nodes);
        }

        [Fact]
        public void SpanningTreeDropsTheCycleLink()
        {
            // Undirected, the three links form the cycle a-b-c-a, so any spanning tree keeps only
            // two of them.
            var graph = new Graph<SugiyamaData, object> { IsDirected = false };
            var a = Add(graph);
            var b = Add(graph);
            var c = Add(graph);
            Link(graph, a, b);
            Link(graph, b, c);
            Link(graph, c, a);

            // Grown from a, the tree keeps a-b and a-c and drops b-c; parent and child lists are
            // written onto the nodes themselves.
            var tree = graph.PrimsSpanningTree(a, true);

            Assert.Equal(2, tree.Links.Count);
            Assert.Equal(new[] { b, c }, a.Children.OrderBy(x => graph.Nodes.IndexOf(x)));
            Assert.Empty(b.Children);
            Assert.Equal(new[] { a }, c.Parents);
            // A node outside the graph cannot serve as root and is rejected.
            Assert.Throws<ArgumentException>(() => graph.PrimsSpanningTree(new Node<SugiyamaData, object>(), true));
        }

        [Fact]
        public void LinkListedOnlyInTheGraphKeepsItsComponent()
        {
            // The diagram adapters build edges with an initializer and add them to Links directly.
            var graph = new Graph<SugiyamaData, object>();
            var a = Add(graph);
            var b = Add(graph);
            // The edge goes into Links without AddLink, so Split has to find it through the
            // graph's link list to keep a and b together.
            graph.Links.Add(new Edge<SugiyamaData, object> { Source = a, Sink = b });

            Assert.Single(graph.Split());
        }

        [Fact]
        public void SpanningTreeFromAVirtualRootReachesEveryComponent()
        {
            var graph = new Graph<SugiyamaData, object>();
            var a = Add(graph);
            var b = Add(graph);
            var root = new Node<SugiyamaData, object>(-101, true);
            graph.AddLink(root, a);
            graph.AddLink(root, b);

            var tree = graph.PrimsSpanningTree(root, true);

            Assert.Equal(new[] { a, b }, root.Children);
            // The tree counts the root with a and b, even though the root was only linked and
            // never added with AddNode.
            Assert.Equal(3, tree.Nodes.Count);
        }

        [Fact]
        public void RemoveNodeDropsItsLinks()
        {
            var graph = new Graph<SugiyamaData, object>();
            var a = Add(graph);
            var b = Add(graph);
            var c = Add(graph);
            Link(graph, a, b);
            var kept = Link(graph, a, c);

            // Removing b also drops a→b from the graph's list and from a's outgoing list, leaving
            // only a→c.
            graph.RemoveNode(b);

            Assert.Equal(new[] { kept }, graph.Links);
            Assert.Equal(new[] { kept }, a.Outgoing);
            Assert.Equal(2, graph.Nodes.Count);
        }

        [Fact]
        public void ChainIsLayeredInOrder()
        {
            var graph = new Graph<SugiyamaData, object>();
            var a = Add(graph);
            var b = Add(graph);
            var c = Add(graph);
            Link(graph, a, b);
            Link(graph, b, c);

            // The chain a→b→c gets layers 0, 1 and 2.
            new SugiyamaLayout().Layout(new ContainerGraph<SugiyamaData, object> { Graph = graph }, new SugiyamaSettings());

            Assert.Equal(new[] { 0, 1, 2 }, new[] { a, b, c }.Select(n => n.Data.LayerId));
            // Layer 0 lies at the greatest Y, and each later layer lies above it; a and c line up
            // vertically because each layer holds one node.
            Assert.True(a.BoundingRectangle.Y > b.BoundingRectangle.Y && b.BoundingRectangle.Y > c.BoundingRectangle.Y);
            Assert.Equal(a.BoundingRectangle.X, c.BoundingRectangle.X);
        }

        [Fact]
        public void ComponentsArePlacedSideBySideWithinTheGridWidth()
        {
            var graph = new Graph<SugiyamaData, object>();
            var n = Enumerable.Range(0, 4).Select(i => Add(graph)).ToList();
            Link(graph, n[0], n[1]);
            Link(graph, n[2], n[3]);
            var settings = new SugiyamaSettings();

            // The two separate chains are packed as components at the same height, at least
            // ComponentMargin.Width apart and within ComponentsGridWidth.
            new SugiyamaLayout().Layout(new ContainerGraph<SugiyamaData, object> { Graph = graph }, settings);

            Assert.Equal(n[0].BoundingRectangle.Y, n[2].BoundingRectangle.Y);
            Assert.True(n[0].BoundingRectangle.Right + settings.ComponentMargin.Width <= n[2].BoundingRectangle.X
                || n[2].BoundingRectangle.Right + settings.ComponentMargin.Width <= n[0].BoundingRectangle.X);
            Assert.True(n.Max(x => x.BoundingRectangle.Right) < settings.ComponentsGridWidth);
        }

        [Fact]
        public void ReversedLinkGetsItsBendPointsReversed()
        {
            // Three chained links plus a long link from n[0] to n[3] across three layers force
            // bend points through the middle layers; the flag reverses only the long link.
            Func<bool, IList<Point>> layout = reversed =>
            {
                var graph = new Graph<SugiyamaData, object>();
                var n = Enumerable.Range(0, 4).Select(i => Add(graph)).ToList();
                Link(graph, n[0], n[1]);
                Link(graph, n[1], n[2]);
                Link(graph, n[2], n[3]);
                var longLink = Link(graph, n[0], n[3]);
                longLink.IsReversed = reversed;
                new SugiyamaLayout().Layout(new ContainerGraph<SugiyamaData, object> { Graph = graph }, new SugiyamaSettings());
                return longLink.Points;
            };

            var straight = layout(false);
            var reversedPoints = layout(true);

            Assert.Equal(2, straight.Count);
            Assert.NotEqual(straight[0], straight[1]);
            // Straight, the long link gets two distinct points; reversed, the same two come back
            // in opposite order.
            Assert.Equal(straight.Reverse(), reversedPoints);
        }

        [Fact]
        public void LayoutOfNoGraphIsRejected()
        {
            // The cast selects the ContainerGraph overload, and a null graph is rejected with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new SugiyamaLayout().Layout((ContainerGraph<SugiyamaData, object>)null, new SugiyamaSettings()));
        }
    }
}
