/*
 * Positions the column containers of a RadColumnSparkline, each bound through its DataContext to a
 * ColumnDataPoint whose relative X, top and height fractions are scaled into the panel. The owning
 * sparkline sets DataPointsCount, ZoomFactor, PanelOffset and IsVirtualizationEnabled, and both
 * layout passes read ColumnWidthPercent from the nearest RadColumnSparkline ancestor. Each data
 * point gets an equal slot of the zoomed width, and its column fills ColumnWidthPercent of that
 * slot. Children with another DataContext or a collapsed point are neither measured nor arranged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.Sparklines
{
	/// <summary>
	/// ColumnsPanel responsible for arranging columns of <see cref="RadColumnSparkline"/> instance.
	/// </summary>
    public class ColumnsPanel : Panel
    {
        /// <summary>
        /// Identifies the <see cref="ColumnLayoutMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnLayoutModeProperty =
            DependencyProperty.Register("ColumnLayoutMode", typeof(ColumnLayoutMode), typeof(ColumnsPanel), new PropertyMetadata());

		/// <summary>
		/// Gets or sets the ColumnLayoutMode
		/// </summary>
        [Description("Gets or sets the ColumnLayoutMode")]
        public ColumnLayoutMode ColumnLayoutMode
        {
            get
            {
                return (ColumnLayoutMode)GetValue(ColumnLayoutModeProperty);
            }
            set
            {
                SetValue(ColumnLayoutModeProperty, value);
            }
        }

        /// <summary>
        /// These are plain properties, so assigning them does not invalidate layout by itself.
        /// </summary>
        internal bool IsVirtualizationEnabled { get; set; }

        internal double PanelOffset { get; set; }

        internal double ZoomFactor { get; set; }

        internal int DataPointsCount { get; set; } 

        protected override Size MeasureOverride(Size availableSize)
        {
            Size measureResult = base.MeasureOverride(availableSize);

            var sparklines = this.GetVisualParent<RadColumnSparkline>();
            // Without a RadColumnSparkline ancestor or any data points, children are left
            // unmeasured and the base result is returned.
            if (sparklines == null || this.DataPointsCount == 0)
            {
                return measureResult;
            }


            double actualLayoutWidth = availableSize.Width * this.ZoomFactor;
            int pointsRange = this.DataPointsCount;
            // As in the arrange pass, the early return on a zero count keeps the division from
            // yielding infinity or NaN widths.
            double dataPointWidth = actualLayoutWidth / pointsRange;

            double columnDesiredWidth = dataPointWidth * sparklines.ColumnWidthPercent;

            ColumnDataPoint dataPoint;

            foreach (FrameworkElement container in this.Children)
            {
                dataPoint = container.DataContext as ColumnDataPoint;
                if (dataPoint != null && dataPoint.Visibility != Visibility.Collapsed)
                {
                    // Each column is offered its share of the slot width and its relative height
                    // times the available height.
                    container.Measure(new Size(columnDesiredWidth, dataPoint.YRelativeHeight * availableSize.Height));
                }
            }

            return measureResult;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size arrangeResult = base.ArrangeOverride(finalSize);

            var sparklines = this.GetVisualParent<RadColumnSparkline>();
            if (sparklines == null || this.Children.Count == 0 || this.DataPointsCount == 0)
            {
                return arrangeResult;
            }

            bool isVirtualizationEnabled = this.IsVirtualizationEnabled;

            double zoomFactor = this.ZoomFactor;
            double actualLayoutWidth = finalSize.Width * zoomFactor;
            int pointsRange = this.DataPointsCount;
            double xOffset = this.PanelOffset;
            double dataPointWidth = actualLayoutWidth / pointsRange;
            // With width 100, zoom 1, four points and ColumnWidthPercent 0.9, each slot is 25
            // wide, the margin is 2.5 and the column is 22.5.
            double columnCapacityMargin = dataPointWidth - (dataPointWidth * sparklines.ColumnWidthPercent);
            double columnWidth = dataPointWidth - columnCapacityMargin;
            Point columnPosition;
            Size columnSize;
            double y;
            double x;
            ColumnDataPoint dataPoint;
            foreach (FrameworkElement container in this.Children)
            {
                dataPoint = container.DataContext as ColumnDataPoint;
                if (dataPoint != null && dataPoint.Visibility != Visibility.Collapsed)
                {
                    // YTopPoint is a fraction measured from the bottom, so it is flipped into a
                    // top-down offset: height 50 and YTopPoint 0.8 give y 10.
                    y = finalSize.Height - (finalSize.Height * dataPoint.YTopPoint);
                    if (this.ColumnLayoutMode == ColumnLayoutMode.Normal)
                    {
                        // Normal mode centres the column on its point: in the example, relative X
                        // 1 gives x 88.75, so the last column extends past the panel edge.
                        x = (dataPoint.XRelativePoint - xOffset) * actualLayoutWidth - columnWidth / 2;
                    }
                    else if (!isVirtualizationEnabled)
                    {
                        // This mode compresses positions so every column stays inside its slot:
                        // relative X 1 maps to 0.75, giving x 76.25, and relative X 0 gives x
                        // 1.25.
                        x = (MapToExtendedRange(dataPoint.XRelativePoint, pointsRange) - xOffset) * actualLayoutWidth + columnCapacityMargin / 2;
                    }
                    else
                    {
                        x = (dataPoint.XRelativePoint - xOffset) * actualLayoutWidth + columnCapacityMargin / 2;
                    }

                    columnPosition = new Point(x, y);
                    columnSize = new Size(columnWidth, dataPoint.YRelativeHeight * finalSize.Height);
                    container.Arrange(new Rect(columnPosition, columnSize));
                }
            }

            return arrangeResult;
        }

        /// <summary>
        /// Scales a 0..1 position by (range - 1) / range, so 1 lands at the start of the last slot;
        /// a zero range returns 0.
        /// </summary>
        private static double MapToExtendedRange(double relativePosition, double range)
        {
            if (range == 0)
            {
                return range;
            }

            return relativePosition * (range - 1) / range;
        }
    }
}
