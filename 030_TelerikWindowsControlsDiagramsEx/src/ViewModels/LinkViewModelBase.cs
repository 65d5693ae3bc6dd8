using System;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    /// <summary>
    /// A link between two nodes of a graph source.
    /// </summary>
    /// <typeparam name="T">The type of the nodes it joins.</typeparam>
    public class LinkViewModelBase<T> : ViewModelBase, ILink, IDisposable
    {
        private T source;
        private T target;

        public LinkViewModelBase()
        {
        }

        public LinkViewModelBase(T source, T target)
        {
            this.source = source;
            this.target = target;
        }

        public T Source
        {
            get { return this.source; }
            set
            {
                this.source = value;
                this.OnPropertyChanged("Source");
            }
        }

        public T Target
        {
            get { return this.target; }
            set
            {
                this.target = value;
                this.OnPropertyChanged("Target");
            }
        }

        object ILink.Source
        {
            get { return this.Source; }
            set { this.Source = (T)value; }
        }

        object ILink.Target
        {
            get { return this.Target; }
            set { this.Target = (T)value; }
        }

        /// <summary>
        /// Holds no outside resources: the link keeps its ends, since it stays in its graph source after its using block.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
