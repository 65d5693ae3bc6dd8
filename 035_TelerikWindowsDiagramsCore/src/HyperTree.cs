/*
 * A graph whose nodes hold container graphs; it adds no members of its own.
 */
namespace Telerik.Windows.Diagrams.Core
{
    public class HyperTree<TNodeData, TLinkData> : Graph<ContainerGraph<TNodeData, TLinkData>, object>
        where TNodeData : new()
        where TLinkData : new()
    {
        public HyperTree() { }
    }
}
