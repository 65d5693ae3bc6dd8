/*
 * Tests the diagram container generator against a recording host that logs each prepare, clean and
 * data-context call as text. Any Container item counts as its own shape container, and Link stands
 * in as a connection item. The cases show how a recycled container is reused and rebound, and how
 * link items take the connection path instead of the shape path. They also show how a batch of
 * self-containing items passes through with status events, and how a failed preparation leaves the
 * generator in Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Diagrams.Core;
using Xunit;

namespace Controls.Tests.Part035
{
    public class ContainerGeneratorTests
    {
        [Fact]
        public void RecycledContainerIsReusedOnceAndRebound()
        {
            var host = new Host();
            var generator = new GenericContainerGenerator<Container>(host);
            var container = new Container();
            // Marks the container as recycled for this item, so generating that item hands the
            // container back instead of asking the host for one.
            generator.MapItemToRecycledContainer("item", container);

            Assert.Same(container, generator.GenerateContainer("item"));
            Assert.Same(container, generator.GenerateContainer("item"));
            Assert.Same(container, generator.ContainerFromItem("item"));
            Assert.Equal("item", generator.ItemFromContainer(container));
            generator.RemoveItem("item");

            // Once RemoveItem has cleaned and forgotten the mapping, the recycled container is no
            // longer returned, and every shape override of the host returns null.
            Assert.Null(generator.GenerateContainer("item"));
            // Two generations give two data-context updates but only one shape preparation, and
            // removal adds the clean call.
            Assert.Equal(new[] { "update item", "shape item", "update item", "clean item" }, host.Calls);
        }

        [Fact]
        public void LinkIsPreparedAsAConnection()
        {
            var host = new Host();
            var generator = new GenericContainerGenerator<Container>(host);

            // Link implements ILink, so it is prepared as a connection, while the string goes
            // through the shape path, in the order mapped.
            generator.MapItemToContainer(new Link(), new Container());
            generator.MapItemToContainer("node", new Container());

            Assert.Equal(new[] { "connection link", "shape node" }, host.Calls);
        }

        [Fact]
        public void OwnContainersAreGeneratedInPlaceWithStatusChanges()
        {
            var host = new Host();
            var generator = new GenericContainerGenerator<Container>(host);
            var statuses = new List<GeneratorStatus>();
            // The handler reads Status at each event, so the list records the status as it stood
            // when each change was raised.
            generator.StatusChanged += (s, e) => statuses.Add(generator.Status);
            var first = new Container();
            var second = new Container();

            // Items that are their own containers come back as they are, and a null item stays
            // null in its position instead of being dropped.
            var containers = generator.GenerateContainers(new object[] { first, null, second }).ToList();

            Assert.Equal(new[] { first, null, second }, containers);
            Assert.Equal(new List<GeneratorStatus> { GeneratorStatus.GeneratingContainers, GeneratorStatus.ContainersGenerated }, statuses);
            Assert.Same(second, generator.ContainerFromItem(second));
            // The lambda never enumerates the result, so the null check must run eagerly when
            // GenerateContainers is called.
            Assert.Throws<ArgumentNullException>(() => generator.GenerateContainers(null));
        }

        [Fact]
        public void FailedBatchGivesNoContainersAndKeepsTheErrorStatus()
        {
            // Fail makes PrepareShapeContainerForItemOverride throw for every item.
            var generator = new GenericContainerGenerator<Container>(new Host { Fail = true });

            var containers = generator.GenerateContainers(new object[] { new Container() });

            // The preparation exception does not escape; the result is empty and Status stays at
            // Error.
            Assert.Empty(containers);
            Assert.Equal(GeneratorStatus.Error, generator.Status);
        }

        public class Container
        {
        }

        private class Link : ILink
        {
            public object Source { get; set; }

            public object Target { get; set; }

            public override string ToString()
            {
                return "link";
            }
        }

        private class Host : ISupportContainerGenerator<Container>
        {
            public List<string> Calls { get; } = new List<string>();

            public bool Fail { get; set; }

            public IShape GetShapeContainerForItemOverride(object item)
            {
                return null;
            }

            public IShape GetTextShapeContainerForItemOverride(object item)
            {
                return null;
            }

            public IContainerShape GetShapeContainerForItemOverride(IContainerItem item)
            {
                return null;
            }

            public IConnection GetConnectionContainerForItemOverride(object item)
            {
                return null;
            }

            public bool IsItemItsOwnConnectionContainerOverride(object item)
            {
                return false;
            }

            public bool IsItemItsOwnShapeContainerOverride(object item)
            {
                // This test sends Container items down the in-place path and every other item down
                // the created or recycled path.
                return item is Container;
            }

            public void PrepareShapeContainerForItemOverride(Container container, object item)
            {
                if (this.Fail)
                {
                    throw new InvalidOperationException("prepare");
                }

                this.Calls.Add("shape " + item);
            }

            public void PrepareConnectionContainerForItemOverride(Container container, object item)
            {
                this.Calls.Add("connection " + item);
            }

            public void CleanContainerForItemOverride(Container container, object item)
            {
                this.Calls.Add("clean " + item);
            }

            public void UpdateDataContext(Container container, object item)
            {
                this.Calls.Add("update " + item);
            }
        }
    }
}
