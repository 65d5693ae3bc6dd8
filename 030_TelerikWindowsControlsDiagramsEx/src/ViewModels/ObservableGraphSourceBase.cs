using System;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    /// <summary>
    /// Provides a default implementation of the IObservableGraphSource interface.
    /// </summary>
    /// <typeparam name="TNode">The type of the nodes.</typeparam>
    /// <typeparam name="TLink">The type of the links.</typeparam>
    public class ObservableGraphSourceBase<TNode, TLink> : GraphSourceBase<TNode, TLink>, IObservableGraphSource
        where TLink : ILink
    {
        #region IObservableGraphSource Members
        void IObservableGraphSource.AddLink(ILink link)
        {
            // The double cast through object is needed because TLink is only constrained to ILink,
            // so a direct cast from the interface to the type parameter would not compile.
            this.AddLink((TLink)(object)link);
        }

        void IObservableGraphSource.AddNode(object node)
        {
            // A node of any type other than TNode throws InvalidCastException here.
            this.AddNode((TNode)node);
        }

        ILink IObservableGraphSource.CreateLink(object source, object target)
        {
            return this.CreateLink(source, target);
        }

        object IObservableGraphSource.CreateNode(IShape shape)
        {
            return this.CreateNode(shape);
        }

        bool IObservableGraphSource.RemoveLink(Telerik.Windows.Diagrams.Core.ILink link)
        {
            return this.RemoveLink((TLink)(object)link);
        }

        bool IObservableGraphSource.RemoveNode(object node)
        {
            // Removal goes through RemoveItem rather than a RemoveNode overload, so removing a
            // node follows the base class item-removal rules.
            return this.RemoveItem((TNode)node);
        }

        /// <summary>
        /// Creates a link instance using its source and target.
        /// </summary>
        /// <param name="source">A data item representing the link's source.</param>
        /// <param name="target">A data item representing the link's target.</param>
        /// <returns>Returns a link instance.</returns>
        public virtual ILink CreateLink(object source, object target)
        {
            // TLink needs a public parameterless constructor, or Activator throws at run time.
            ILink createdLink = (ILink)Activator.CreateInstance<TLink>();
            createdLink.Source = source;
            createdLink.Target = target;
            return createdLink;
        }

        /// <summary>
        /// Creates a node instance using a shape instance.
        /// </summary>
        /// <param name="shape">The shape to be used for creating a new node.</param>
        /// <returns>Returns a node instance.</returns>
        public virtual object CreateNode(IShape shape)
        {
            // The shape argument is not used, so every node starts from TNode's default
            // constructor state.
            TNode createdNode = Activator.CreateInstance<TNode>();
            return createdNode;
        }

        #endregion
    }
}
