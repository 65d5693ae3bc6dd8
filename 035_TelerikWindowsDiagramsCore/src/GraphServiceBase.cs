namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Base class for services working on a graph.
    /// </summary>
    public abstract class GraphServiceBase
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every derived service works on the
        /// same graph for its whole life.
        /// </summary>
        private readonly IGraphInternal graph;

        internal GraphServiceBase(IGraphInternal graph)
        {
            this.graph = graph;
        }

        /// <summary>
        /// Gets the graph the service works on.
        /// </summary>
        protected IGraphInternal Graph
        {
            get
            {
                return this.graph;
            }
        }
    }
}
