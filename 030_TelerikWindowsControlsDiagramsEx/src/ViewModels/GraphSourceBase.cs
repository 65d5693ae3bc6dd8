using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    /// <summary>
    /// Holds the nodes and links a diagram is bound to, in observable collections the diagram follows.
    /// </summary>
    /// <typeparam name="TNode">The type of the nodes.</typeparam>
    /// <typeparam name="TLink">The type of the links.</typeparam>
    public class GraphSourceBase<TNode, TLink> : IGraphSource, IDisposable
        where TLink : ILink
    {
        private readonly ObservableCollection<TNode> items = new ObservableCollection<TNode>();
        private readonly ObservableCollection<TLink> links = new ObservableCollection<TLink>();

        public ObservableCollection<TNode> Items
        {
            get { return this.items; }
        }

        public ObservableCollection<TLink> Links
        {
            get { return this.links; }
        }

        IEnumerable IGraphSource.Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// The collection itself when TLink is a reference type, so the diagram can follow its changes.
        /// </summary>
        IEnumerable<ILink> IGraphSource.Links
        {
            get { return this.links as IEnumerable<ILink> ?? this.links.Cast<ILink>(); }
        }

        public virtual void AddNode(TNode node)
        {
            this.items.Add(node);
        }

        public virtual void AddLink(TLink link)
        {
            this.links.Add(link);
        }

        public virtual bool RemoveItem(TNode node)
        {
            return this.items.Remove(node);
        }

        public virtual bool RemoveLink(TLink link)
        {
            return this.links.Remove(link);
        }

        /// <summary>
        /// Holds no outside resources. The nodes and links stay, since a source is handed on after its using block.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
