namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents the <see cref="Panel"/> that is used to arrange the visual representations of the <see cref="RadDiagramConnector"/>.
    /// </summary>
    public class ConnectorsPanel : Panel
    {
        private ConnectorsControl itemsOwner;

        /// <summary>
        /// Measures the connector children and returns the available size, treating infinite dimensions as zero.
        /// </summary>
        /// <param name="availableSize">The available measuring area for the panel.</param> 
        /// <returns>The size of the interested child.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            this.EnsureItemsOwner();

            // Only RadDiagramConnector children are measured and arranged. Any other children of
            // the panel are ignored.
            foreach (RadDiagramConnector child in this.Children.OfType<RadDiagramConnector>())
            {
                child.Measure(availableSize);
            }

            // A panel must not report an infinite desired size, so an unbounded dimension is
            // reported as 0.
            double width = availableSize.Width;
            if (double.IsInfinity(width))
            {
                width = 0;
            }

            double height = availableSize.Height;
            if (double.IsInfinity(height))
            {
                height = 0;
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Arranges each connector child at its position within the panel.
        /// </summary>
        /// <param name="finalSize">The area allocated for the parent. This area includes the <see cref="P:System.Windows.Controls.Panel.Margin" /> values for the child.  The parent must honor the margins for the child.</param>
        /// <returns>The <see cref="T:System.Windows.Size" /> of the panel after child arrangement.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (RadDiagramConnector child in this.Children.OfType<RadDiagramConnector>())
            {
                // Each connector computes its own position from the panel's final size, so the
                // connectors follow the item when it is resized.
                Point position = child.GetPosition(finalSize);
                child.Arrange(new Rect(position, child.DesiredSize));
            }

            return finalSize;
        }

        private void EnsureItemsOwner()
        {
            // The owner is looked up and its MeasureRequest handler attached only once. After
            // that, the owner can force a new measure pass.
            if (this.itemsOwner == null)
            {
                this.itemsOwner = ItemsControl.GetItemsOwner(this) as ConnectorsControl;
                if (this.itemsOwner != null)
                {
                    this.itemsOwner.MeasureRequest += (_, __) => this.InvalidateMeasure();
                }
            }
        }
    }
}
