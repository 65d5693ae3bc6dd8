/*
 * Bundles three settable references: a container shape, a node and a graph; the constructors set
 * only the graph, built from the given diagram or created empty, so Container and ContainerNode
 * stay null until assigned.
 */
namespace Telerik.Windows.Diagrams.Core
{
    public class ContainerGraph<TNodeData, TLinkData>
        where TNodeData : new()
        where TLinkData : new()
    {
        public ContainerGraph(IGraph diagram)
        {
            Graph = new Graph<TNodeData, TLinkData>(diagram, false, null);
        }

        public ContainerGraph()
        {
            Graph = new Graph<TNodeData, TLinkData>();
        }

        public IContainerShape Container
        {
            get;
            set;
        }

        public Node<TNodeData, TLinkData> ContainerNode
        {
            get;
            set;
        }

        public Graph<TNodeData, TLinkData> Graph
        {
            get;
            set;
        }
    }
}
