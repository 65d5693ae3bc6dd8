using System;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Define a service that is responsible for performing graph layout.
    /// </summary>
    public class LayoutService : GraphServiceBase, ILayoutService
    {
        #region Constructors and Destructors

        public LayoutService(IGraphInternal graph)
            : base(graph)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this instance is layouting.
        /// </summary>
        public bool IsLayouting { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Performs graph layout for the graph of this service using the specified parameters.
        /// </summary>
        /// <param name="type">Type of the layout.</param>
        /// <param name="settings"></param>
        public void Layout(LayoutType type = LayoutType.Sugiyama, object settings = null)
        {
            // The flag is only cleared when the layout returns normally; an exception leaves it
            // set.
            this.IsLayouting = true;
            switch (type)
            {
                case LayoutType.Sugiyama:
                    new SugiyamaLayout().Layout(this.Graph, settings);
                    break;
                case LayoutType.Tree:
                    new TreeLayout().Layout(this.Graph, settings);
                    break;
                default:
                    // Only the two layout types above are supported; any other value throws.
                    throw new ArgumentOutOfRangeException("type", Properties.ExceptionResources.UnsupportedLayoutType);
            }

            this.IsLayouting = false;
        }

        #endregion
    }
}
