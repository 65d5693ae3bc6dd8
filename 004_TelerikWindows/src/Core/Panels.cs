/*
 * Provides two layout panels, each measuring and then arranging its children. RadWrapPanel fills a
 * line along its orientation and starts a new one when the next child would pass the available
 * length, in both passes. RadUniformGrid works out its grid size in MeasureOverride and stores it
 * in fields. ArrangeOverride then reads those fields, so it depends on a measure pass having run
 * first. Collapsed children take no cell in the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Lays its children out left to right (or top to bottom), wrapping to a new line when one is full.
    /// </summary>
    public class RadWrapPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(RadWrapPanel), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = this.Orientation == Orientation.Horizontal;
            // An infinite available length means a line never wraps.
            double limit = horizontal ? availableSize.Width : availableSize.Height;
            double line = 0, lineThickness = 0, extent = 0, thickness = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                // Each child gets the whole available size, not what is left on the line.
                child.Measure(availableSize);
                double length = horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                double across = horizontal ? child.DesiredSize.Height : child.DesiredSize.Width;
                // Wraps only when the line already holds something, so a child longer than the
                // limit still gets a line of its own; e.g. limit 100 with widths 40, 50, 30 gives
                // lines of 90 and 30.
                if (line > 0 && line + length > limit)
                {
                    extent = Math.Max(extent, line);
                    thickness += lineThickness;
                    line = 0;
                    lineThickness = 0;
                }

                line += length;
                lineThickness = Math.Max(lineThickness, across);
            }

            // Folds in the last line, which the loop never closes; extent is the longest line and
            // thickness the sum of line thicknesses.
            extent = Math.Max(extent, line);
            thickness += lineThickness;
            return horizontal ? new Size(extent, thickness) : new Size(thickness, extent);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = this.Orientation == Orientation.Horizontal;
            // Wrapping here uses the final size, which can differ from the size seen during
            // measure, so lines may break differently than measured.
            double limit = horizontal ? finalSize.Width : finalSize.Height;
            double line = 0, lineThickness = 0, offset = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                double length = horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                double across = horizontal ? child.DesiredSize.Height : child.DesiredSize.Width;
                if (line > 0 && line + length > limit)
                {
                    offset += lineThickness;
                    line = 0;
                    lineThickness = 0;
                }

                Rect rect = horizontal ? new Rect(line, offset, length, across) : new Rect(offset, line, across, length);
                // Goes through the virtual hook so a subclass can adjust or replace each slot.
                this.ArrangeElement(child, rect, finalSize);
                line += length;
                lineThickness = Math.Max(lineThickness, across);
            }

            return finalSize;
        }

        /// <summary>
        /// Arranges one child in its slot; a subclass may change the slot.
        /// </summary>
        protected virtual void ArrangeElement(UIElement element, Rect finalRect, Size finalSize)
        {
            element.Arrange(finalRect);
        }
    }
}

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>
    /// Lays its children out in equal cells, filling rows first (<see cref="ChildrenFlow"/>
    /// Horizontal) or columns first (Vertical).
    /// </summary>
    public class RadUniformGrid : Panel
    {
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(RadUniformGrid), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof(int), typeof(RadUniformGrid), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ChildrenFlowProperty =
            DependencyProperty.Register("ChildrenFlow", typeof(Orientation), typeof(RadUniformGrid), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Effective grid size computed by UpdateGrid from Columns, Rows and the visible child
        /// count; ArrangeOverride reads these without recomputing.
        /// </summary>
        private int rows;
        private int columns;

        public int Columns
        {
            get { return (int)this.GetValue(ColumnsProperty); }
            set { this.SetValue(ColumnsProperty, value); }
        }

        public int Rows
        {
            get { return (int)this.GetValue(RowsProperty); }
            set { this.SetValue(RowsProperty, value); }
        }

        public Orientation ChildrenFlow
        {
            get { return (Orientation)this.GetValue(ChildrenFlowProperty); }
            set { this.SetValue(ChildrenFlowProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            this.UpdateGrid();
            // UpdateGrid keeps both counts at least 1 when one or both are unset, so the division
            // is by a positive count; an infinite size gives infinite cells.
            var cell = new Size(availableSize.Width / this.columns, availableSize.Height / this.rows);
            double width = 0, height = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                child.Measure(cell);
                width = Math.Max(width, child.DesiredSize.Width);
                height = Math.Max(height, child.DesiredSize.Height);
            }

            // Every cell is as large as the biggest child, e.g. children 30×10 and 20×25 in 3
            // columns and 2 rows ask for 90×50.
            return new Size(width * this.columns, height * this.rows);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var cellWidth = finalSize.Width / this.columns;
            var cellHeight = finalSize.Height / this.rows;
            int index = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                // Collapsed children get an empty rect and no index, matching UpdateGrid, which
                // leaves them out of the count.
                if (child.Visibility == Visibility.Collapsed)
                {
                    child.Arrange(new Rect());
                    continue;
                }

                // Horizontal flow fills rows first; vertical flow fills columns. E.g. index 4 with
                // 2 rows and vertical flow goes to row 0, column 2.
                int row = this.ChildrenFlow == Orientation.Horizontal ? index / this.columns : index % this.rows;
                int column = this.ChildrenFlow == Orientation.Horizontal ? index % this.columns : index / this.rows;
                child.Arrange(new Rect(column * cellWidth, row * cellHeight, cellWidth, cellHeight));
                index++;
            }

            return finalSize;
        }

        private void UpdateGrid()
        {
            int count = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                if (child.Visibility != Visibility.Collapsed)
                {
                    count++;
                }
            }

            this.columns = this.Columns;
            this.rows = this.Rows;
            // With neither count set the grid is about square, e.g. 5 visible children give 3
            // columns, then 2 rows below.
            if (this.columns <= 0 && this.rows <= 0)
            {
                this.columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count)));
            }

            if (this.columns <= 0)
            {
                // With only Rows set, enough columns are added to hold every visible child, e.g. 5
                // children in 2 rows give 3 columns.
                this.columns = Math.Max(1, (int)Math.Ceiling(count / (double)this.rows));
            }

            if (this.rows <= 0)
            {
                // Runs last, so rows derive from Columns or from the computed column count; an
                // empty panel still gets 1 row.
                this.rows = Math.Max(1, (int)Math.Ceiling(count / (double)this.columns));
            }
        }
    }
}
