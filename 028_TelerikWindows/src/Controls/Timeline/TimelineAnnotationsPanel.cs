namespace Telerik.Windows.Controls.Timeline
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using Telerik.Windows.Controls.TimeBar;

    /// <summary>
    /// Represents a <see cref="TimeBarPanel"/> that works with panels containing only <see cref="TimelineAnnotation"/>.
    /// This panel is used in the scrollable header and footer and should not be mixed with other types of panels.
    /// </summary>
    public class TimelineAnnotationsPanel : TimeBarPanel
    {
        /// <summary>
        /// Positions the child elements and determines the final size of the panel.
        /// </summary>
        /// <returns>
        /// The actual size used by the panel.
        /// </returns>
        /// <param name="finalSize">The final area within the parent that the panel should use to arrange itself and its children.</param>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (FrameworkElement item in this.Children)
            {
                if (!(item is TimelineAnnotation))
                {
                    item.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                }
            }

            if (this.Slider == null)
            {
                return base.ArrangeOverride(finalSize);
            }

            var expectedSize = base.ArrangeOverride(finalSize);

            this.UpdateScroll(expectedSize);

            foreach (FrameworkElement child in this.Children)
            {
                if (child is TimelineAnnotation)
                {
                    TimelineAnnotation timelineAnnotation = child as TimelineAnnotation;
                    // The x offset comes from the start date. An annotation with a positive
                    // Duration gets a width spanning that time. Otherwise it keeps its desired
                    // width.
                    var offset = this.CalculateOffset(timelineAnnotation.StartDate);
                    double width = child.DesiredSize.Width;
                    if (timelineAnnotation.Duration > TimeSpan.Zero)
                    {
                        width = this.CalculateItemSize(timelineAnnotation.Duration.Ticks);
                    }

                    child.Arrange(new Rect(offset, 0, width, expectedSize.Height));
                }
            }

            return expectedSize;
        }

        /// <summary>
        /// Measures the element.
        /// </summary>
        /// <param name="availableSize">Size of the available.</param>
        /// <returns>The desired size of the panel.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            var panelSize = TimeBarPanelBase.CalculateAvailableSize(availableSize);
            foreach (FrameworkElement child in this.Children)
            {
                if (!(child is TimelineAnnotation))
                {
                    child.Measure(availableSize);
                    panelSize.Height = Math.Max(panelSize.Height, child.DesiredSize.Height);
                }
            }

            if (this.Slider != null)
            {
                // With zero width there is no timeline to map dates onto, so the panel reports an
                // empty size.
                if (panelSize.Width == 0)
                {
                    return Size.Empty;
                }

                this.UpdateScroll(panelSize);
                
                double minMargin = 0;
                foreach (FrameworkElement child in this.Children)
                {
                    if (child is TimelineAnnotation)
                    {
                        TimelineAnnotation timelineAnnotation = child as TimelineAnnotation;
                        double width = panelSize.Width;
                        if (timelineAnnotation.Duration > TimeSpan.Zero)
                        {
                            // A local Width is cleared so the duration-derived size decides the
                            // measure instead of a stale value.
                            timelineAnnotation.ClearValue(FrameworkElement.WidthProperty);
                            width = this.CalculateItemSize(timelineAnnotation.Duration.Ticks);  
                        }

                        // minMargin starts at 0, so only negative top margins lower it. The clip
                        // then extends upward to keep annotations drawn above the panel visible.
                        minMargin = Math.Min(minMargin, timelineAnnotation.Margin.Top);
                        child.Measure(new Size(width, panelSize.Height));
                    }
                }

                this.UpdateClip(panelSize, minMargin);
            }

            return panelSize;
        }

        /// <summary>
        /// Suppresses the base processing of size changes for this panel.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.Windows.SizeChangedEventArgs"/> that contains event data.</param>
        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void UpdateClip(Size panelSize, double topMargin)
        {
            RectangleGeometry newClipRect = new RectangleGeometry();
            // Example: topMargin -5 and height 40 give a clip from y -5 with height 45.
            newClipRect.Rect = new Rect(new Point(0, topMargin), new Size(panelSize.Width, panelSize.Height - topMargin));
            this.Clip = newClipRect;
        }
    }
}
