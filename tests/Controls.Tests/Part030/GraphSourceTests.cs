/*
 * Exercises the graph source base classes through their interfaces. Observable is driven through
 * IObservableGraphSource, the way a diagram adds and removes items. Serializable writes nodes and
 * links to SerializationInfo and joins them back through node ids, keeping the nodes it loads in a
 * cache. Info builds a SerializationInfo from alternating keys and values.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;
using Xunit;

namespace Controls.Tests.Part030
{
    // The MVVM graph sources a bound diagram adds to, removes from, saves and loads (WPF-free).
    public class GraphSourceTests
    {
        public class Node
        {
            public string Id { get; set; }
        }

        public class Link : ILink
        {
            public object Source { get; set; }

            public object Target { get; set; }
        }

        public class Observable : ObservableGraphSourceBase<Node, Link>
        {
        }

        public class Serializable : SerializableGraphSourceBase<Node, Link>
        {
            /// <summary>
            /// This id is the key written for a node and the key the load cache looks nodes up by.
            /// </summary>
            public override string GetNodeUniqueId(Node node)
            {
                return node.Id;
            }

            /// <summary>
            /// Exposes the size of the protected cache, so tests can see which loaded nodes it
            /// keeps.
            /// </summary>
            public int CachedCount
            {
                get { return this.CachedNodes.Count; }
            }
        }

        private static SerializationInfo Info(params string[] keysAndValues)
        {
            var info = new SerializationInfo("Item");
            // Arguments are read as key, value pairs: Info("a", "1", "b", "2") sets a to "1" and b
            // to "2".
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                info[keysAndValues[i]] = keysAndValues[i + 1];
            }

            return info;
        }

        [Fact]
        public void DiagramAddsAndRemovesItemsThroughTheInterface()
        {
            var source = new Observable();
            IObservableGraphSource graph = source;
            var a = new Node();
            var b = new Node();
            var linksChanged = 0;
            ((INotifyCollectionChanged)graph.Links).CollectionChanged += (s, e) => linksChanged++;

            graph.AddNode(a);
            graph.AddNode(b);
            ILink link = graph.CreateLink(a, b);
            graph.AddLink(link);

            Assert.Equal(new[] { a, b }, graph.Items.Cast<Node>());
            Assert.Same(link, graph.Links.Single());
            Assert.Equal(1, linksChanged);
            Assert.Same(a, link.Source);
            Assert.Same(b, link.Target);
            // Passing null to CreateNode still yields a new Node.
            Assert.IsType<Node>(graph.CreateNode(null));

            Assert.True(graph.RemoveNode(a));
            // A node that is not in the source gives false rather than an error.
            Assert.False(graph.RemoveNode(new Node()));
            Assert.True(graph.RemoveLink(link));
            Assert.Equal(new[] { b }, source.Items);
            Assert.Empty(source.Links);
        }

        [Fact]
        public void NodeOfAnotherTypeIsRefused()
        {
            IObservableGraphSource graph = new Observable();

            // AddNode casts its argument to Node, so a string throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => graph.AddNode("not a node"));
        }

        [Fact]
        public void SavedLinkIsJoinedAgainThroughTheNodeIds()
        {
            var saved = new Serializable();
            var a = new Node { Id = "a" };
            var b = new Node { Id = "b" };
            var nodeInfo = Info();
            var linkInfo = Info();
            ((ISerializableGraphSource)saved).SerializeNode(a, nodeInfo);
            ((ISerializableGraphSource)saved).SerializeLink(new Link { Source = a, Target = b }, linkInfo);
            // A node is written under NodeUniqueIdKey, and a link writes the ids of its two ends.
            Assert.Equal("a", nodeInfo["NodeUniqueIdKey"]);
            Assert.Equal("a", linkInfo["SourceUniqueId"]);
            Assert.Equal("b", linkInfo["TargetUniqueId"]);

            // A fresh source resolves the link through the nodes it loaded itself, not through the
            // original a and b.
            ISerializableGraphSource loaded = new Serializable();
            var readA = loaded.DeserializeNode(null, nodeInfo);
            var readB = loaded.DeserializeNode(null, Info("NodeUniqueIdKey", "b"));
            ILink readLink = loaded.DeserializeLink(null, linkInfo);

            Assert.Same(readA, readLink.Source);
            Assert.Same(readB, readLink.Target);
        }

        [Fact]
        public void DuplicateIdKeepsTheFirstNodeAndUnknownIdsStayUnset()
        {
            var source = new Serializable();
            ISerializableGraphSource graph = source;
            var first = graph.DeserializeNode(null, Info("NodeUniqueIdKey", "x"));
            // A second node with the same id is a new object, but the cache keeps only the first,
            // so CachedCount stays 1.
            var second = graph.DeserializeNode(null, Info("NodeUniqueIdKey", "x"));

            // An id that was never loaded leaves that end of the link null.
            ILink link = graph.DeserializeLink(null, Info("SourceUniqueId", "x", "TargetUniqueId", "missing"));

            Assert.NotSame(first, second);
            Assert.Same(first, link.Source);
            Assert.Null(link.Target);
            Assert.Equal(1, source.CachedCount);

            // After ClearCache, "x" no longer resolves, so the link's Source stays null.
            source.ClearCache();
            Assert.Null(graph.DeserializeLink(null, Info("SourceUniqueId", "x")).Source);
        }
    }
}
