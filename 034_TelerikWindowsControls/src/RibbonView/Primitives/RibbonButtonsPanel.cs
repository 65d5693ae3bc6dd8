/*
 * Places its children left to right in one row, ItemSpacing apart, at the full arranged height.
 * Measuring runs in two passes: non-gallery children first, with unlimited width, then
 * RadRibbonGallery children, whose height comes from the first pass when the panel's own height is
 * unbounded. Children whose desired width or height is zero are left out of the size total and the
 * arrangement, and take no spacing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    public class RibbonButtonsPanel : RibbonPanelBase
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            var totalDesiredSize = new Size(0, 0);
            // Unlimited width lets each non-gallery child report its natural width.
            var layoutSlotSize = new Size(double.PositiveInfinity, availableSize.Height);
            var count = 0;

            foreach (var child in this.Children.OfType<UIElement>().Where(x => !(x is RadRibbonGallery)))
            {
                child.Measure(layoutSlotSize);
                if (child.DesiredSize.Width > 0 && child.DesiredSize.Height > 0)
                {
                    totalDesiredSize.Width = totalDesiredSize.Width + child.DesiredSize.Width;
                    totalDesiredSize.Height = System.Math.Max(totalDesiredSize.Height, child.DesiredSize.Height);

                    count++;
                }
            }

            // For example, with unbounded height and a tallest button 66 high, galleries are
            // measured 66 high.
            var height = double.IsInfinity(availableSize.Height) ? totalDesiredSize.Height : availableSize.Height;

            foreach (var child in this.Children.OfType<RadRibbonGallery>())
            {
                child.Measure(new Size(availableSize.Width, height));
                if (child.DesiredSize.Width > 0 && child.DesiredSize.Height > 0)
                {
                    totalDesiredSize.Width = totalDesiredSize.Width + child.DesiredSize.Width;

                    count++;
                }
            }

            if (count != 0)
            {
                // Spacing only goes between counted items, so three items with spacing 3 add 6.
                totalDesiredSize.Width += (count - 1) * this.ItemSpacing;
            }

            if (totalDesiredSize == Size.Empty)
            {
                totalDesiredSize = availableSize;
            }
            return totalDesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double xposition = 0;
            var count = 0;
            foreach (UIElement child in this.Children)
            {
                if (child.DesiredSize.Width > 0 && child.DesiredSize.Height > 0)
                {
                    child.Arrange(new Rect(xposition, 0, child.DesiredSize.Width, finalSize.Height));
                    xposition += child.DesiredSize.Width + this.ItemSpacing;
                    count++;
                }
            }

            // Drops the spacing that was added after the last placed child.
            double totalWidth = count != 0 ? xposition - this.ItemSpacing : xposition;

            return new Size(totalWidth, finalSize.Height);
        }
    }
}
