namespace Telerik.Windows.Diagrams.Core
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Shows the items inside the viewport and collapses the others.
    /// </summary>
    public interface IVirtualizationService
    {
        /// <summary>
        /// Gets or sets a value indicating whether virtualization is paused, as during an animation.
        /// </summary>
        bool IsBlocked { get; set; }

        bool IsInViewport(IDiagramItem item);

        void Virtualize();

        void Virtualize(IEnumerable<IDiagramItem> items);

        void Realize(Rect area);

        void ForceRealization();

        void NotifyItemsChanged(NotifyCollectionChangedEventArgs e);
    }

    /// <summary>
    /// Shows the items inside the viewport and collapses the others while the graph virtualizes.
    /// </summary>
    public class VirtualizationService : GraphServiceBase, IVirtualizationService
    {
        public VirtualizationService(IGraphInternal graph)
            : base(graph)
        {
        }

        public bool IsBlocked { get; set; }

        /// <summary>
        /// Tells whether the item's bounds meet the viewport.
        /// </summary>
        public bool IsInViewport(IDiagramItem item)
        {
            return item != null && item.Bounds.IntersectsWith(this.Graph.Viewport);
        }

        /// <summary>
        /// Virtualizes all the items.
        /// </summary>
        public void Virtualize()
        {
            this.Virtualize(this.Graph.DiagramItems().ToList());
        }

        /// <summary>
        /// Shows the given items inside the viewport and collapses the others; nothing changes unless the graph
        /// virtualizes and virtualization is not blocked.
        /// </summary>
        public void Virtualize(IEnumerable<IDiagramItem> items)
        {
            if (!this.Graph.IsVirtualizing || this.IsBlocked)
            {
                return;
            }

            foreach (IDiagramItem item in items)
            {
                item.VirtualizationState = this.IsInViewport(item) ? ItemVisibility.Visible : ItemVisibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the items that meet the area.
        /// </summary>
        public void Realize(Rect area)
        {
            foreach (IDiagramItem item in this.Graph.DiagramItems().Where(i => i.Bounds.IntersectsWith(area)).ToList())
            {
                item.VirtualizationState = ItemVisibility.Visible;
            }
        }

        /// <summary>
        /// Shows all the items.
        /// </summary>
        public void ForceRealization()
        {
            foreach (IDiagramItem item in this.Graph.DiagramItems().ToList())
            {
                item.VirtualizationState = ItemVisibility.Visible;
            }
        }

        /// <summary>
        /// Virtualizes the containers of the added items.
        /// </summary>
        public void NotifyItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }

            this.Virtualize(e.NewItems.Cast<object>().Select(i => this.Graph.GetContainerFromItem(i)).Where(c => c != null).ToList());
        }
    }
}
