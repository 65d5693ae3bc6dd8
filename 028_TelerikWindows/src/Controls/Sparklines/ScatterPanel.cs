using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents a panel used to set a fixed item height and position for the <see cref="RadScatterSparkline"/> control.
    /// </summary>
    public class ScatterPanel : Panel
    {
        /// <summary>
        /// Gets or sets the panel offset.
        /// </summary>
        /// <value>The panel offset.</value>
        internal double PanelOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the zoom factor.
        /// </summary>
        /// <value>The zoom factor.</value>
        internal double ZoomFactor
        {
            get;
            set;
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the
        /// <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent elements can give to child elements.</param>
        /// <returns>
        /// The size that this <see cref="T:System.Windows.FrameworkElement"/> determines it needs during layout, based on its calculations of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Every child is measured with the full available size so that its DesiredSize is
            // known before it is centred on its point in ArrangeOverride.
            Size panelDesiredSize = base.MeasureOverride(availableSize);

            foreach (UIElement child in this.Children)
            {
                child.Measure(availableSize);
            }

            return panelDesiredSize;
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size panelFinalSize = base.ArrangeOverride(finalSize);

            // Calculate the zoomed display width
            double actualDisplayedWidth = finalSize.Width * this.ZoomFactor;
            double panelOffset = this.PanelOffset;

            foreach (FrameworkElement element in this.Children)
            {
                // Each child's DataContext is expected to be a ScatterDataPoint; any other
                // DataContext gives null here.
                ScatterDataPoint dataPoint = element.DataContext as ScatterDataPoint;
                // For example, with a zoomed width of 400, XRelativePoint 0.5 and an offset of
                // 0.25, the point lands at x = 100.
                double xPoint = actualDisplayedWidth * (dataPoint.XRelativePoint - panelOffset);
                // Y is inverted because screen coordinates grow downward. For example, a height of
                // 40 with YRelativePoint 0.75 gives y = 10.
                double yPoint = finalSize.Height - (finalSize.Height * dataPoint.YRelativePoint);

                // Half of the desired size is subtracted so that the item is centred on the data
                // point rather than hung from its top-left corner.
                Point point = new Point(xPoint - element.DesiredSize.Width / 2, yPoint - element.DesiredSize.Height / 2);
                element.Arrange(new Rect(point, element.DesiredSize));
            }

            return panelFinalSize;
        }
    }
}
