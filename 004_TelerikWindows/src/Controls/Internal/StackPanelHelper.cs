/*
 * Computes page-up and page-down target indexes, scroll offsets that bring an item into view, and
 * offsets for touch scrolling, all for a stack-like panel. Children and sizes come from
 * IPanelHelper, and offsets and viewport come from IScrollingInfo. When canContentScroll is true
 * the offsets and viewport are counted in items, so every child counts as one unit. Otherwise they
 * are in pixels and the children's desired sizes are summed. Whether an index is in the viewport
 * drives both paging, which uses the first or last fully visible container, and GetOffsets, which
 * leaves the offsets unchanged for an item already in view.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.Internal
{
    internal class StackPanelHelper : IPanelKeyboardHelper
    {
        private IScrollingInfo scrollingInfo;
        /// <summary>
        /// True means the scroll offsets and viewport are item counts. False means they are pixels.
        /// </summary>
        private bool canContentScroll;
        private Orientation orientation;

        /// <summary>
        /// Initializes a new instance of the <see cref="StackPanelHelper" /> class.
        /// </summary>
        internal StackPanelHelper(IPanelHelper panelHelper, IScrollingInfo scrollingInfo, bool canContentScroll, Orientation orientation)
        {
            this.canContentScroll = canContentScroll;
            this.scrollingInfo = scrollingInfo;
            this.PanelHelper = panelHelper;
            this.orientation = orientation;
        }

        /// <summary>
        /// Gets or sets PanelHelper.
        /// </summary>
        /// <value>The PanelHelper.</value>
        public IPanelHelper PanelHelper { get; set; }

        #region IPanelInfo Members

        /// <summary>
        /// Gets the index for page up.
        /// </summary>
        int IPanelKeyboardHelper.GetPageUpIndex(int fromIndex)
        {
            // The index of the first child that IsInTheViewport reports as visible.
            int firstVisibleItemIndex = this.PanelHelper.Children.IndexOf(this.GetFirstContainerInViewport() as FrameworkElement);

            // If fromIndex is visible but is not the first visible item, page up stops at the top
            // of the current page. A new page is computed only when fromIndex is already first or
            // is out of view.
            bool shouldFindNewValue = firstVisibleItemIndex == fromIndex || !this.IsInTheViewport(fromIndex);

            return this.CalculatePageUpIndex(fromIndex, shouldFindNewValue);
        }

        /// <summary>
        /// Gets the index for page down.
        /// </summary>
        int IPanelKeyboardHelper.GetPageDownIndex(int fromIndex)
        {
            int lastPresentedIndex = this.PanelHelper.Children.IndexOf(this.GetLastContainerInViewport() as FrameworkElement);
            bool shouldFindNewValue = lastPresentedIndex == fromIndex || !this.IsInTheViewport(fromIndex);

            return this.CalculatePageDownIndex(fromIndex, shouldFindNewValue);
        }

        /// <summary>
        /// Gets the offsets.
        /// </summary>
        Point IPanelKeyboardHelper.GetOffsets(int index)
        {
            // For an out-of-range index, and for an item already fully in view, the current
            // offsets are returned unchanged, so MakeVisible does not move.
            if (index < 0 || index >= this.PanelHelper.Children.Count)
            {
                return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
            }

            if (this.IsInTheViewport(index))
            {
                return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
            }

            // Only the stacking axis is computed; the offset on the other axis is kept as it is.
            if (this.orientation == Orientation.Vertical)
            {
                return this.GetVerticalOffSet(index);
            }
            else
            {
                return this.GetHorizontalOffSet(index);
            }
        }

        /// <summary>
        /// Gets the vertical offset for touch.
        /// </summary>
        double IPanelKeyboardHelper.GetVerticalOffsetForTouch()
        {
            if (this.canContentScroll)
            {
                // Item-based offsets are turned into pixels by dropping the fraction and
                // multiplying by the first child's height, which is used as the size of every
                // item. For example, an offset of 3.6 with a 20-pixel first child gives 60.
                return (int)(this.scrollingInfo.VerticalOffset) * this.PanelHelper.DesiredSizeAt(0).Height;
            }

            return this.scrollingInfo.VerticalOffset;
        }

        /// <summary>
        /// Gets the horizontal offset for touch.
        /// </summary>
        double IPanelKeyboardHelper.GetHorizontalOffsetForTouch()
        {
            if (this.canContentScroll)
            {
                return (int)(this.scrollingInfo.HorizontalOffset) * this.PanelHelper.DesiredSizeAt(0).Width;
            }

            return this.scrollingInfo.HorizontalOffset;
        }

        #endregion

        private Point GetHorizontalOffSet(int index)
        {
            double offsetForItems = 0;

            if (this.canContentScroll)
            {
                // In item mode the leading offset is simply the number of FrameworkElement
                // children before the index.
                offsetForItems = this.PanelHelper.Children.OfType<FrameworkElement>().Take(index).Count();
            }
            else
            {
                // In pixel mode the leading offset is the sum of the desired widths of the
                // children before the index.
                offsetForItems = this.PanelHelper.Children.OfType<FrameworkElement>().Take(index).Sum(child => this.PanelHelper.DesiredSizeAt(this.PanelHelper.Children.IndexOf(child)).Width);
            }

            // the current item (specified with the index)
            double itemSize = this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(index).Width;

            // The item's far edge is past the viewport's end, so the offset is chosen to line the
            // item's end up with the viewport's end. Otherwise the item's start is lined up with
            // the viewport's start.
            if (offsetForItems + itemSize > this.scrollingInfo.HorizontalOffset + this.scrollingInfo.ViewportWidth)
            {
                return new Point(offsetForItems - this.scrollingInfo.ViewportWidth + itemSize, this.scrollingInfo.VerticalOffset);
            }

            return new Point(offsetForItems, this.scrollingInfo.VerticalOffset);
        }

        private Point GetVerticalOffSet(int index)
        {
            double offsetForItems = 0;

            if (this.canContentScroll)
            {
                offsetForItems = this.PanelHelper.Children.OfType<FrameworkElement>().Take(index).Count();
            }
            else
            {
                offsetForItems = this.PanelHelper.Children.OfType<FrameworkElement>().Take(index).Sum(child => this.PanelHelper.DesiredSizeAt(this.PanelHelper.Children.IndexOf(child)).Height);
            }

            // the current item (specified with the index)
            double itemSize = this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(index).Height;

            // Example in pixel mode: items are 30 high, the index is 5 and the viewport is 100
            // high with offset 0. The leading sum is 150, and 150+30 > 100, so the new offset is
            // 150-100+30 = 80. With an offset of 200 the test fails and the result is 150.
            if (offsetForItems + itemSize > this.scrollingInfo.VerticalOffset + this.scrollingInfo.ViewportHeight)
            {
                return new Point(this.scrollingInfo.HorizontalOffset, offsetForItems - this.scrollingInfo.ViewportHeight + itemSize);
            }

            return new Point(this.scrollingInfo.HorizontalOffset, offsetForItems);
        }

        private int CalculatePageDownIndex(int fromIndex, bool changeViewPort)
        {
            if (!changeViewPort)
            {
                var item = this.GetLastContainerInViewport() as FrameworkElement;
                return this.PanelHelper.Children.IndexOf(item);
            }

            if (this.orientation == Orientation.Vertical)
            {
                // The sum starts with the size of the item at fromIndex itself, so the page
                // includes the starting item.
                double childSizeSum = this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(fromIndex).Height;

                // The item that makes the running size exceed the viewport is returned. Example:
                // items are 30 pixels, the viewport is 100 and fromIndex is 2. The sum goes 30,
                // 60, 90, then 120 at i=5, so the result is 5. The loop stops before the last
                // child.
                for (int i = fromIndex + 1; i < this.PanelHelper.Children.Count - 1; i++)
                {
                    childSizeSum += this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(i).Height;

                    if (childSizeSum > this.scrollingInfo.ViewportHeight)
                    {
                        return i;
                    }
                }
            }
            else
            {
                double childSizeSum = this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(fromIndex).Width;

                for (int i = fromIndex + 1; i < this.PanelHelper.Children.Count - 1; i++)
                {
                    childSizeSum += this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(i).Width;

                    if (childSizeSum > this.scrollingInfo.ViewportWidth)
                    {
                        return i;
                    }
                }
            }

            // When no item before the last overflows the viewport, the page ends on the last
            // child.
            return this.PanelHelper.Children.Count - 1;
        }

        private int CalculatePageUpIndex(int fromIndex, bool changeViewPort)
        {
            if (!changeViewPort)
            {
                var item = this.GetFirstContainerInViewport() as FrameworkElement;
                return this.PanelHelper.Children.IndexOf(item);
            }

            if (this.orientation == Orientation.Vertical)
            {
                // Mirrors page down but walks backwards. Example: items are 30 pixels, the
                // viewport is 100 and fromIndex is 10. The sum goes 30, 60, 90, then 120 at i=7,
                // so the result is 7.
                double childSizeSum = this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(fromIndex).Height;

                // Index 0 is never tested inside the loop, because the fallback below already
                // returns it.
                for (int i = fromIndex - 1; i > 0; i--)
                {
                    childSizeSum += this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(i).Height;

                    if (childSizeSum > this.scrollingInfo.ViewportHeight)
                    {
                        return i;
                    }
                }
            }
            else
            {
                double childSizeSum = this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(fromIndex).Width;

                for (int i = fromIndex - 1; i > 0; i--)
                {
                    childSizeSum += this.canContentScroll ? 1 : this.PanelHelper.DesiredSizeAt(i).Width;

                    if (childSizeSum > this.scrollingInfo.ViewportWidth)
                    {
                        return i;
                    }
                }
            }

            // When the viewport's worth of items reaches the start, page up lands on the first
            // child.
            return 0;
        }

        private DependencyObject GetFirstContainerInViewport()
        {
            // Returns null when no child is in view.
            return this.PanelHelper.Children.Cast<FrameworkElement>().FirstOrDefault((item) =>
                {
                    return this.IsInTheViewport(this.PanelHelper.Children.IndexOf(item));
                });
        }

        private DependencyObject GetLastContainerInViewport()
        {
            return this.PanelHelper.Children.Cast<FrameworkElement>().LastOrDefault((item) =>
            {
                return this.IsInTheViewport(this.PanelHelper.Children.IndexOf(item));
            });
        }

        public bool IsInTheViewport(int index)
        {
            // An empty panel is treated as fully visible, so the paging and offset code takes its
            // no-scroll paths.
            if (this.PanelHelper.Children.Count == 0)
            {
                return true;
            }
            
            var container = this.PanelHelper.Children[index] as FrameworkElement;

            // In pixel mode an item counts as visible only when its whole layout slot lies within
            // the viewport on both axes. A partly visible item counts as not visible.
            if (!this.canContentScroll)
            {
                var layoutRect = this.PanelHelper.GetLayoutSlot(container);
                return layoutRect.Y >= this.scrollingInfo.VerticalOffset && layoutRect.Y + layoutRect.Height <= this.scrollingInfo.VerticalOffset + this.scrollingInfo.ViewportHeight
                    && layoutRect.X >= this.scrollingInfo.HorizontalOffset && layoutRect.X + layoutRect.Width <= this.scrollingInfo.HorizontalOffset + this.scrollingInfo.ViewportWidth;
            }

            // In item mode only the stacking axis is checked, with the index compared against item
            // offsets. For example, VerticalOffset 4 with ViewportHeight 5 makes indexes 4 to 8
            // visible.
            if (this.orientation == Orientation.Vertical)
            {
                return index >= this.scrollingInfo.VerticalOffset && index < this.scrollingInfo.VerticalOffset + this.scrollingInfo.ViewportHeight;
            }
            else
            {
                return index >= this.scrollingInfo.HorizontalOffset && index < this.scrollingInfo.HorizontalOffset + this.scrollingInfo.ViewportWidth;
            }
        }

        #region Testing Method

        /// <summary>
        /// Wraps a helper so the explicit interface members and the private page calculations can
        /// be called directly.
        /// </summary>
        internal class TestHooker
        {
            private StackPanelHelper helper;

            public TestHooker(IPanelHelper panelHelper, IScrollingInfo scrollingInfo, bool canContentScroll, Orientation orientation = Orientation.Vertical)
            {
                this.helper = new StackPanelHelper(panelHelper, scrollingInfo, canContentScroll, orientation);
            }

            public int GetPageUpIndex(int fromIndex)
            {
                return (this.helper as IPanelKeyboardHelper).GetPageUpIndex(fromIndex);
            }

            public int GetPageDownIndex(int fromIndex)
            {
                return (this.helper as IPanelKeyboardHelper).GetPageDownIndex(fromIndex);
            }

            public Point GetOffSets(int index)
            {
                return (this.helper as IPanelKeyboardHelper).GetOffsets(index);
            }

            public int CalculatePageDownIndex(int fromIndex, bool changeViewPort)
            {
                return this.helper.CalculatePageDownIndex(fromIndex, changeViewPort);
            }

            public int CalculatePageUpIndex(int fromIndex, bool changeViewPort)
            {
                return this.helper.CalculatePageUpIndex(fromIndex, changeViewPort);
            }
        }

        #endregion
    }
}
