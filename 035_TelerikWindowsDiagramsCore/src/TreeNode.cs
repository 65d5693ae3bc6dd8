/*
 * Adds no members to Node; both type arguments must be classes with parameterless constructors.
 */
namespace Telerik.Windows.Diagrams.Core
{
    public class TreeNode<TNode, TLink> : Node<TNode, TLink>
        where TNode : class, INode<TNode, TLink>, new()
        where TLink : class, IEdge<TNode, TLink>, new()
    {
    }
}
