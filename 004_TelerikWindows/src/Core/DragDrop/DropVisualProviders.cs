/*
 * Describes how a list box shows a drop position. LinearDropVisualProvider draws a highlight line,
 * two units thick by default, at the top-left corner of the target container, and widens it to the
 * panel. It also pushes the container down by the line's height, through its top margin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls;

namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>
    /// Shows where a dragged item will land in a list box.
    /// </summary>
    public interface IDropVisualProvider
    {
        FrameworkElement CreateDropVisual();

        Point GetLocation(RadListBoxItem container, Panel panel);

        Thickness GetDropCueHighlightMargin(RadListBoxItem container, Panel panel, FrameworkElement dropVisual);

        void VisualizeDropPlaceholderStarted(RadListBoxItem container, Panel panel, object dataItem, FrameworkElement dropVisual);

        void VisualizeDropPlaceholderEnded(RadListBoxItem container, Panel panel, object dataItem, FrameworkElement dropVisual);
    }

    /// <summary>
    /// A line before the target item of a vertical list; the item moves down to make room for it.
    /// </summary>
    public class LinearDropVisualProvider : IDropVisualProvider
    {
        private const double CueThickness = 2;

        /// <summary>
        /// Returns the point just below the last child, where a drop at the end goes. A last child
        /// at (0,120) that is 30 high gives (0,150); a null or empty panel gives (0,0).
        /// </summary>
        public static Point GetLocationForTheLastItem(ItemsControl itemsControl, Panel panel)
        {
            if (panel == null || panel.Children.Count == 0)
            {
                return new Point();
            }

            var last = panel.Children[panel.Children.Count - 1] as FrameworkElement;
            Point origin = last.TranslatePoint(new Point(), panel);
            return new Point(origin.X, origin.Y + last.ActualHeight);
        }

        public virtual FrameworkElement CreateDropVisual()
        {
            return new Rectangle { Height = CueThickness, Fill = SystemColors.HighlightBrush, HorizontalAlignment = HorizontalAlignment.Stretch, IsHitTestVisible = false };
        }

        public virtual Point GetLocation(RadListBoxItem container, Panel panel)
        {
            return container.TranslatePoint(new Point(), panel);
        }

        public virtual Thickness GetDropCueHighlightMargin(RadListBoxItem container, Panel panel, FrameworkElement dropVisual)
        {
            // A visual with no set height has a NaN Height, and the thickness falls back to 2.
            // With a top margin of 4 and the default line, the new top margin is 6.
            double height = dropVisual != null ? dropVisual.Height : CueThickness;
            Thickness margin = container.Margin;
            return new Thickness(margin.Left, margin.Top + (double.IsNaN(height) ? CueThickness : height), margin.Right, margin.Bottom);
        }

        public virtual void VisualizeDropPlaceholderStarted(RadListBoxItem container, Panel panel, object dataItem, FrameworkElement dropVisual)
        {
            if (dropVisual != null && panel != null)
            {
                // Uses the panel's width at this moment; the visual is not resized if the panel
                // changes size later.
                dropVisual.Width = panel.ActualWidth;
            }
        }

        public virtual void VisualizeDropPlaceholderEnded(RadListBoxItem container, Panel panel, object dataItem, FrameworkElement dropVisual)
        {
        }
    }
}
