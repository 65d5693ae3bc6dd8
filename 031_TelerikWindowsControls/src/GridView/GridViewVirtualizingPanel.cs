/*
 * Shows the grid's flat row list with pixel scrolling, creating containers only for the rows in
 * view when row virtualization is on. MeasureOverride gets the row count from the grid's
 * FlatContainerGenerator and keeps one height per row in IndexStorage; each row starts at an
 * estimate and takes its measured height once realized. From the vertical offset it picks the rows
 * that fall in the viewport and releases the containers of the other items. It then realizes,
 * prepares and measures the visible rows, recycles the released containers and widens Auto
 * columns. ArrangeOverride places exactly the rows that measure recorded in the shared arranged
 * list, so a measure must run before it. A vertical scroll invalidates measure because the visible
 * set changes, while a horizontal scroll only invalidates arrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The grid's rows panel: realizes containers only for the flat rows in the viewport (through the
    /// grid's <see cref="FlatContainerGenerator"/>), releases and recycles the others, and scrolls by pixels.
    /// </summary>
    public class GridViewVirtualizingPanel : GridViewBaseVirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Used whenever the grid's RowHeight is NaN or not positive, both for the starting row
        /// estimates and for line and wheel scrolling.
        /// </summary>
        private const double DefaultRowHeight = 24;
        /// <summary>
        /// Row index and container of each row realized by the last measure; cleared at the start
        /// of every measure and read by ArrangeOverride and MakeVisible.
        /// </summary>
        private readonly List<KeyValuePair<int, IVirtualizedContainer>> arranged = new List<KeyValuePair<int, IVirtualizedContainer>>();
        /// <summary>
        /// Scroll state shared with the ScrollViewer; the offset is always clamped to between 0 and
        /// extent minus viewport on each axis.
        /// </summary>
        private Size extent;
        private Size viewport;
        private Point offset;
        private FrameworkElement bringIntoViewContainer;
        private GridViewDataControl subscribedGrid;

        /// <summary>
        /// Height of every flat row; null means the next measure builds a new one from the current
        /// row count.
        /// </summary>
        internal IndexStorage IndexStorage { get; private set; }

        private GridViewDataControl Grid
        {
            get { return this.ItemsControl as GridViewDataControl; }
        }

        private FlatContainerGenerator Generator
        {
            // Null when there is no grid or its generator is not a FlatContainerGenerator; measure
            // then returns an empty size and realizes nothing.
            get { return this.Grid != null ? this.Grid.ItemContainerGeneratorInternal as FlatContainerGenerator : null; }
        }

        private double RowHeight
        {
            get
            {
                double height = this.Grid != null ? this.Grid.RowHeight : double.NaN;
                // For example, a RowHeight of NaN or 0 gives 24, while 30 gives 30.
                return double.IsNaN(height) || height <= 0 ? DefaultRowHeight : height;
            }
        }

        internal override void SubscribeToGeneratorEvents()
        {
            // Attaching to a grid drops the old row heights and requests a measure, so the rows
            // are rebuilt for that grid.
            this.subscribedGrid = this.Grid;
            this.InvalidateIndexStorage();
            this.InvalidateMeasure();
        }

        internal override void UnsubscribeFromGeneratorEvents()
        {
            this.subscribedGrid = null;
        }

        /// <summary>
        /// Drops the row heights; the next measure rebuilds them from the row count.
        /// </summary>
        internal void InvalidateIndexStorage()
        {
            // Dropping the storage forces new estimates even when the row count is unchanged; the
            // generator's row caches are cleared so the next count and index lookups are
            // recalculated.
            this.IndexStorage = null;
            var generator = this.Generator;
            if (generator != null)
            {
                generator.Rows.InvalidateGroupToRowCountCache();
                generator.Rows.InvalidateRowToIndexCache();
            }
        }

        internal void OnGroupExpandStateChanged(IGroup group, bool isExpanded)
        {
            // Only the generator's caches are cleared here; the stored heights stay, and the next
            // measure rebuilds them only if the row count has changed.
            var generator = this.Generator;
            if (generator != null)
            {
                generator.Rows.InvalidateGroupToRowCountCache();
                generator.Rows.InvalidateRowToIndexCache();
            }
        }

        internal void ClearBringIntoViewContainer()
        {
            this.bringIntoViewContainer = null;
        }

        /// <summary>
        /// Removes every container; new ones are made on the next measure.
        /// </summary>
        internal void DestroyContainers()
        {
            // The generator is refreshed and Children is emptied, so the next measure has to
            // create and add fresh containers for every visible row.
            var generator = this.Generator;
            if (generator != null)
            {
                ((IContainerGeneratorInternal)generator).Refresh();
            }

            this.Children.Clear();
            this.InvalidateIndexStorage();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Releases every container for reuse by the next measure.
        /// </summary>
        internal void ReuseContainers()
        {
            // Unlike DestroyContainers, Children is left as it is; the released containers stay
            // panel children until measure recycles or reuses them.
            var generator = this.Generator;
            if (generator != null)
            {
                generator.ReleaseAllRealizedContainers();
            }

            this.InvalidateIndexStorage();
            this.InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Cleared first, so that an early return leaves arrange with no rows to place.
            this.arranged.Clear();
            var grid = this.Grid;
            var generator = this.Generator;
            if (grid == null || generator == null)
            {
                return new Size();
            }

            int count = generator.Rows.CalculateRowCount();
            // Heights are kept only while the count matches. A new storage gives every row the
            // RowHeight estimate until that row is measured.
            if (this.IndexStorage == null || this.IndexStorage.Count != count)
            {
                this.IndexStorage = new IndexStorage(count, this.RowHeight);
            }

            // With unbounded height the viewport becomes the full list; 100 rows of 24 give 2400,
            // so every row is realized.
            double viewportHeight = double.IsInfinity(availableSize.Height) ? this.IndexStorage.TotalHeight : availableSize.Height;
            double width = 0;
            var visible = new List<KeyValuePair<int, object>>();
            if (count > 0)
            {
                // With virtualization off, rows start at 0 and the loop runs through every row.
                // For example, if the first row's top is 48, rows are 24 high, the offset is 50
                // and the viewport is 100, rows are added while top is below 150, which gives tops
                // of 48, 72, 96, 120 and 144, five rows in all.
                int first = grid.EnableRowVirtualization ? this.IndexStorage.IndexFromOffset(this.offset.Y) : 0;
                double top = this.IndexStorage.OffsetFromIndex(first);
                for (int i = first; i < count && (!grid.EnableRowVirtualization || top < this.offset.Y + viewportHeight); i++)
                {
                    visible.Add(new KeyValuePair<int, object>(i, generator.Rows[i]));
                    top += this.IndexStorage[i];
                }
            }

            // Matching is by item, so a realized container stays when its item is still visible.
            // The keys are copied first so the dictionary is not being enumerated while releases
            // are made.
            var visibleItems = new HashSet<object>(visible.Select(v => v.Value));
            foreach (var item in generator.RealizedContainers.Keys.ToArray())
            {
                if (!visibleItems.Contains(item))
                {
                    generator.ReleaseRealizedContainer(item);
                }
            }

            // Rows take their cells' full width: the widest row gives the horizontal extent.
            Size childConstraint = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (var pair in visible)
            {
                // Uses the item's existing container if it has one, otherwise creates a new one.
                IVirtualizedContainer container = generator.GetContainerForItem(pair.Value) ?? generator.CreateContainerForItem(pair.Value);
                // Reused containers are already children; only new ones are added.
                if (!this.Children.Contains(container.Container))
                {
                    this.Children.Add(container.Container);
                }

                // The flag is cleared before preparing, so each container is prepared once until
                // something sets the flag again.
                if (container.ShouldPrepare)
                {
                    container.ShouldPrepare = false;
                    PrepareContainer(grid, container.Container, pair.Value);
                }

                // Rows are measured with unlimited space so they report their full content width,
                // and their measured heights replace the estimates. Because of that, the total
                // height and the offsets of later rows can shift after each measure.
                container.Container.Measure(childConstraint);
                this.IndexStorage[pair.Key] = container.Container.DesiredSize.Height;
                width = Math.Max(width, container.Container.DesiredSize.Width);
                this.arranged.Add(new KeyValuePair<int, IVirtualizedContainer>(pair.Key, container));
            }

            // Runs once per measure, after every visible row has its container.
            generator.RecycleAllReleasedContainers();
            this.WidenAutoColumns(grid);

            // The extent is the widest realized row by the total height of all rows; the viewport
            // width is whatever the parent offers, which may be infinite.
            this.UpdateScrollInfo(new Size(width, this.IndexStorage.TotalHeight), new Size(availableSize.Width, viewportHeight));
            // The desired height is capped at the total row height, so a short list does not claim
            // the whole viewport.
            return new Size(double.IsInfinity(availableSize.Width) ? width : availableSize.Width, Math.Min(viewportHeight, this.IndexStorage.TotalHeight));
        }

        /// <summary>
        /// An Auto column takes the width of its widest cell measured so far (its header's too): the cells on screen and
        /// the header row follow at once, other rows when they are prepared.
        /// </summary>
        private void WidenAutoColumns(GridViewDataControl grid)
        {
            // Visible columns in display order; position i must line up with the i-th cell of each
            // row.
            var columns = grid.Columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            // Rows whose cell count differs from the visible column count are left out, because
            // their cells are read by position.
            var rows = this.arranged.Select(p => p.Value.Container).OfType<GridViewRowItem>()
                .Concat(new GridViewRowItem[] { grid.HeaderRow, grid.NewRow, grid.FooterRow })
                .Where(r => r != null && r.Cells.Count == columns.Count).ToList();
            bool widened = false;
            for (int i = 0; i < columns.Count; i++)
            {
                GridViewLength width = columns[i].Width;
                // The widest desired width of column i across these rows, or 0 when no row
                // qualifies.
                double widest = rows.Select(r => r.Cells[i].DesiredSize.Width).DefaultIfEmpty(0).Max();
                // Columns only grow. The negated comparison is also true while DisplayValue is
                // NaN, so the first measure sets it. For example, NaN and a widest cell of 120
                // give 120; a later widest of 90 keeps 120, and 150 raises it to 150.
                if (width.UnitType == GridViewLengthUnitType.Auto && widest > 0 && !(widest <= width.DisplayValue))
                {
                    // GridViewLength is a struct, so the copy is changed and then assigned back to
                    // the column.
                    width.DisplayValue = widest;
                    columns[i].Width = width;
                    foreach (GridViewRowItem row in rows)
                    {
                        // This raises each cell's MinWidth to the new width, so narrower cells
                        // line up with the widest one.
                        columns[i].ApplyWidth(row.Cells[i]);
                    }

                    widened = true;
                }
            }

            if (widened)
            {
                grid.RefreshHeaderAndFooter();
                // Star columns share what the wider Auto columns leave, once this layout pass is done.
                grid.Dispatcher.BeginInvoke(new Action(grid.InternalColumns.InvalidateColumnWidthsCalculation));
            }
        }

        private static void PrepareContainer(GridViewDataControl grid, FrameworkElement container, object item)
        {
            // Group rows and data items are prepared by different grid methods; the row-loaded
            // event is raised in both cases.
            GroupRowItem groupRowItem = item as GroupRowItem;
            if (groupRowItem != null)
            {
                grid.PrepareContainerForGroupItemOverrideInternal(container, groupRowItem);
            }
            else
            {
                grid.PrepareContainerForItemInternal(container, item);
            }

            grid.RaiseRowLoaded(container as GridViewRowItem);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Children that were not realized this pass, such as released containers, get an empty
            // rectangle so they take up no space.
            foreach (UIElement child in this.Children)
            {
                if (!this.arranged.Any(p => p.Value.Container == child))
                {
                    child.Arrange(new Rect());
                }
            }

            if (this.IndexStorage != null)
            {
                foreach (var pair in this.arranged)
                {
                    // A row's top is its offset in the full list minus the vertical scroll offset.
                    double top = this.IndexStorage.OffsetFromIndex(pair.Key) - this.offset.Y;
                    // Rows are at least as wide as the extent, so each row spans the whole
                    // scrollable width.
                    double width = Math.Max(finalSize.Width, this.extent.Width);
                    pair.Value.Container.Arrange(new Rect(-this.offset.X, top, width, this.IndexStorage[pair.Key]));
                }
            }

            return finalSize;
        }

        protected internal override void BringIndexIntoView(int index)
        {
            // Scrolls the least distance needed. For example, a row at 240 that is 24 high, with
            // an offset of 100 and a viewport of 150, ends at 264, past 250, so the offset becomes
            // 114. A row above the offset becomes the top row. Heights may still be estimates for
            // rows that have not been measured.
            if (this.IndexStorage != null && index >= 0 && index < this.IndexStorage.Count)
            {
                double top = this.IndexStorage.OffsetFromIndex(index);
                if (top < this.offset.Y)
                {
                    this.SetVerticalOffset(top);
                }
                else if (top + this.IndexStorage[index] > this.offset.Y + this.viewport.Height)
                {
                    this.SetVerticalOffset(top + this.IndexStorage[index] - this.viewport.Height);
                }
            }
        }

        private void UpdateScrollInfo(Size newExtent, Size newViewport)
        {
            if (newExtent != this.extent || newViewport != this.viewport)
            {
                this.extent = newExtent;
                this.viewport = newViewport;
                // Offsets are clamped again for the new sizes; when the extent is smaller than the
                // viewport, the Min gives a negative value and the Max turns it into 0.
                this.offset.Y = Math.Max(0, Math.Min(this.offset.Y, this.extent.Height - this.viewport.Height));
                this.offset.X = Math.Max(0, Math.Min(this.offset.X, this.extent.Width - this.viewport.Width));
                // The ScrollViewer is told about the change only when a size has actually changed.
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        #region IScrollInfo

        public bool CanVerticallyScroll { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public double ExtentWidth
        {
            get { return this.extent.Width; }
        }

        public double ExtentHeight
        {
            get { return this.extent.Height; }
        }

        public double ViewportWidth
        {
            get { return this.viewport.Width; }
        }

        public double ViewportHeight
        {
            get { return this.viewport.Height; }
        }

        public double HorizontalOffset
        {
            get { return this.offset.X; }
        }

        public double VerticalOffset
        {
            get { return this.offset.Y; }
        }

        public ScrollViewer ScrollOwner { get; set; }

        public void LineUp()
        {
            // Line steps use the configured row height, not the stored heights of the rows around
            // the offset.
            this.SetVerticalOffset(this.offset.Y - this.RowHeight);
        }

        public void LineDown()
        {
            this.SetVerticalOffset(this.offset.Y + this.RowHeight);
        }

        public void LineLeft()
        {
            // Horizontal line steps are a fixed 16 pixels.
            this.SetHorizontalOffset(this.offset.X - 16);
        }

        public void LineRight()
        {
            this.SetHorizontalOffset(this.offset.X + 16);
        }

        public void PageUp()
        {
            this.SetVerticalOffset(this.offset.Y - this.viewport.Height);
        }

        public void PageDown()
        {
            this.SetVerticalOffset(this.offset.Y + this.viewport.Height);
        }

        public void PageLeft()
        {
            this.SetHorizontalOffset(this.offset.X - this.viewport.Width);
        }

        public void PageRight()
        {
            this.SetHorizontalOffset(this.offset.X + this.viewport.Width);
        }

        public void MouseWheelUp()
        {
            // One wheel notch moves three row heights.
            this.SetVerticalOffset(this.offset.Y - 3 * this.RowHeight);
        }

        public void MouseWheelDown()
        {
            this.SetVerticalOffset(this.offset.Y + 3 * this.RowHeight);
        }

        public void MouseWheelLeft()
        {
            this.LineLeft();
        }

        public void MouseWheelRight()
        {
            this.LineRight();
        }

        public void SetHorizontalOffset(double offset)
        {
            // Clamped with the extent of the last measure. An infinite viewport width makes the
            // upper bound negative, so the offset becomes 0.
            offset = Math.Max(0, Math.Min(offset, this.extent.Width - this.viewport.Width));
            if (offset != this.offset.X)
            {
                this.offset.X = offset;
                // Only arrange is needed, because the set of realized rows does not depend on the
                // horizontal offset.
                this.InvalidateArrange();
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        public void SetVerticalOffset(double offset)
        {
            // For example, an extent of 2400 and a viewport of 300 give a maximum of 2100, so a
            // request for 2500 becomes 2100.
            offset = Math.Max(0, Math.Min(offset, this.extent.Height - this.viewport.Height));
            if (offset != this.offset.Y)
            {
                this.offset.Y = offset;
                // Measure is needed because the vertical offset decides which rows get realized.
                this.InvalidateMeasure();
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // The default pair, whose Value is null, means the visual is not a realized row
            // container.
            var pair = this.arranged.FirstOrDefault(p => p.Value.Container == visual);
            if (pair.Value != null)
            {
                this.BringIndexIntoView(pair.Key);
            }
            else if (this.IsAncestorOf(visual))
            {
                // An element in a row (a cell the keys move to) comes into view horizontally.
                Rect bounds = visual.TransformToAncestor(this).TransformBounds(rectangle);
                // For example, with a 400-wide viewport and bounds from 350 to 450, the offset
                // grows by 50. An element that is off to the left, or wider than the viewport, is
                // aligned to its left edge instead. Non-row elements never cause vertical
                // scrolling.
                if (bounds.Left < 0 || bounds.Right > this.viewport.Width)
                {
                    this.SetHorizontalOffset(this.offset.X + (bounds.Left < 0 || bounds.Width > this.viewport.Width ? bounds.Left : bounds.Right - this.viewport.Width));
                }
            }

            // The rectangle is returned unchanged.
            return rectangle;
        }

        #endregion
    }
}
