/*
 * Computes keyboard paging targets and scroll offsets for a wrapping panel whose scroll offsets
 * are in pixels. An item counts as visible only when its whole layout slot lies inside the
 * viewport rectangle, and the first and last children found this way anchor page up and page down.
 * When the focused item already sits on that edge, or is out of view, the Calculate methods
 * instead simulate row wrapping from the children's desired sizes to find the item about one
 * viewport height away. GetOffsets turns an index into the scroll position that reveals its layout
 * slot. TestHooker exposes these members to tests.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Internal
{
    internal class WrapPanelHelper : IPanelKeyboardHelper
    {
        /// <summary>
        /// Supplies the pixel offsets and viewport size, read on every call.
        /// </summary>
        private IScrollingInfo scrollingInfo;

        internal WrapPanelHelper(IPanelHelper panelHelper, IScrollingInfo scrollingInfo)
        {
            this.scrollingInfo = scrollingInfo;
            this.PanelHelper = panelHelper;
        }
        public IPanelHelper PanelHelper { get; set; }
        
        int IPanelKeyboardHelper.GetPageUpIndex(int fromIndex)
        {
            // Index of the first fully visible child; if the focus is already on it, or is off
            // screen, page up moves a whole page.
            int firstContainerIndex = this.PanelHelper.Children.IndexOf(this.GetFirstContainerInViewport() as FrameworkElement);
            bool changeViewPort = firstContainerIndex == fromIndex || !this.IsInTheViewport(fromIndex);
            return this.CalculatePageUpIndex(fromIndex, changeViewPort);
        }

        int IPanelKeyboardHelper.GetPageDownIndex(int fromIndex)
        {
            // Makes the same choice as page up, measured against the last fully visible child.
            int firstContainerIndex = this.PanelHelper.Children.IndexOf(this.GetLastContainerInViewport() as FrameworkElement);
            bool changeViewPort = firstContainerIndex == fromIndex || !this.IsInTheViewport(fromIndex);
            return this.CalculatePageDownIndex(fromIndex, changeViewPort);
        }

        Point IPanelKeyboardHelper.GetOffsets(int index)
        {
            if (index < 0 && index >= this.PanelHelper.Children.Count)
            {
                return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
            }

            // A visible item keeps the current offsets, so nothing scrolls.
            if (this.IsInTheViewport(index))
            {
                return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
            }

            // The item's arranged rectangle, used to place the viewport.
            Rect layoutSlot = LayoutInformation.GetLayoutSlot(this.PanelHelper.Children[index] as FrameworkElement);

            // True when the item's right or bottom edge lies beyond the viewport, meaning the item
            // is after the view.
            if (layoutSlot.Left + this.PanelHelper.DesiredSizeAt(index).Width > this.scrollingInfo.HorizontalOffset + this.scrollingInfo.ViewportWidth ||
                layoutSlot.Top + this.PanelHelper.DesiredSizeAt(index).Height > this.scrollingInfo.VerticalOffset + this.scrollingInfo.ViewportHeight)
            {
                // Lines up the item's right and bottom edges with the viewport's: a slot at left
                // 500 with width 100 in a 400-wide viewport gives 200. Both axes move together
                // even when only one edge overflows.
                return new Point(layoutSlot.Left - this.scrollingInfo.ViewportWidth + this.PanelHelper.DesiredSizeAt(index).Width, layoutSlot.Top - this.scrollingInfo.ViewportHeight + this.PanelHelper.DesiredSizeAt(index).Height);
            }

            // The item is before the view, so its top-left corner becomes the viewport's origin.
            return new Point(layoutSlot.Left, layoutSlot.Top);
        }

        double IPanelKeyboardHelper.GetVerticalOffsetForTouch()
        {
            // The offsets are already in pixels, so they are returned unchanged.
            return this.scrollingInfo.VerticalOffset;
        }

        double IPanelKeyboardHelper.GetHorizontalOffsetForTouch()
        {
            return this.scrollingInfo.HorizontalOffset;
        }

        private int CalculatePageDownIndex(int fromIndex, bool changeViewPort)
        {
            if (!changeViewPort)
            {
                // The focus stays within the view, so the target is the last fully visible child.
                var lastItemInViewport = this.GetLastContainerInViewport() as FrameworkElement;
                return this.PanelHelper.Children.IndexOf(lastItemInViewport);
            }
            else
            {
                // sumCurrent holds the width used in the current simulated row and sum the total
                // height of rows so far; a row wraps at the panel's width.
                double sumCurrent = 0;
                // Starts from the next item, or stays on the last one.
                fromIndex = fromIndex == this.PanelHelper.Children.Count - 1 ? fromIndex : fromIndex + 1;
                // The starting item's height counts as the first row.
                double sum = this.PanelHelper.DesiredSizeAt(fromIndex).Height;
                for (int i = fromIndex; i < this.PanelHelper.Children.Count; i++)
                {
                    // An item that overflows the row starts a new row, whose height is taken from
                    // that item.
                    if (sumCurrent + this.PanelHelper.DesiredSizeAt(i).Width > this.PanelHelper.Width)
                    {
                        sumCurrent = this.PanelHelper.DesiredSizeAt(i).Width;
                        sum += this.PanelHelper.DesiredSizeAt(i).Height;
                    }
                    else
                    {
                        sumCurrent += this.PanelHelper.DesiredSizeAt(i).Width;
                    }

                    if (sum > this.scrollingInfo.ViewportHeight)
                    {
                        // Returns the item just before the one whose row no longer fits. For
                        // example, with 100×100 items, panel width 300, viewport height 250 and
                        // fromIndex 0: items 1 to 3 fill the first row and 4 to 6 the second, then
                        // item 7 starts a third row that brings the height to 300, so 6 is
                        // returned.
                        return i - 1;
                    }
                }

                // All remaining rows fit within one viewport height, so paging stops at the last
                // item.
                return this.PanelHelper.Children.Count - 1;
            }
        }

        private int CalculatePageUpIndex(int fromIndex, bool changeViewPort)
        {
            if (!changeViewPort)
            {
                // The focus stays within the view, so the target is the first fully visible child.
                var firstItem = this.GetFirstContainerInViewport() as FrameworkElement;
                return this.PanelHelper.Children.IndexOf(firstItem);
            }
            else
            {
                double sumCurrent = 0;
                // Starts from the previous item, or stays on item 0.
                fromIndex = fromIndex == 0 ? fromIndex : fromIndex - 1;
                double sum = this.PanelHelper.DesiredSizeAt(fromIndex).Height;
                // Walks backwards and wraps rows in the same way as page down.
                for (int i = fromIndex; i > 0; i--)
                {
                    if (sumCurrent + this.PanelHelper.DesiredSizeAt(i).Width > this.PanelHelper.Width)
                    {
                        sumCurrent = this.PanelHelper.DesiredSizeAt(i).Width;
                        sum += this.PanelHelper.DesiredSizeAt(i).Height;
                    }
                    else
                    {
                        sumCurrent += this.PanelHelper.DesiredSizeAt(i).Width;
                    }

                    if (sum > this.scrollingInfo.ViewportHeight)
                    {
                        // Returns the item just after the one whose row no longer fits.
                        return i + 1;
                    }
                }

                // Reached when the walk runs out before a viewport height is filled.
                return 0;
            }
        }

        private DependencyObject GetFirstContainerInViewport()
        {
            // Scans the children in order and returns the first fully visible one, or null when
            // none is.
            return this.PanelHelper.Children.Cast<FrameworkElement>().FirstOrDefault(item => this.IsInTheViewport(PanelHelper.Children.IndexOf(item)));
        }

        private DependencyObject GetLastContainerInViewport()
        {
            // Returns the last fully visible child, or null when none is.
            return this.PanelHelper.Children.Cast<FrameworkElement>().LastOrDefault(item => this.IsInTheViewport(PanelHelper.Children.IndexOf(item)));
        }

        public bool IsInTheViewport(int index)
        {
            // The index must name an existing child.
            if (index >= 0 && index < this.PanelHelper.Children.Count && 0 < this.PanelHelper.Children.Count)
            {
                FrameworkElement currentItem = this.PanelHelper.Children[index] as FrameworkElement;
                Rect layoutSlot = this.PanelHelper.GetLayoutSlot(currentItem);
                // The whole slot must lie inside the viewport on both axes; a partly visible item
                // counts as out of view.
                return layoutSlot.Y >= this.scrollingInfo.VerticalOffset &&
                    (layoutSlot.Height + layoutSlot.Y) <= this.scrollingInfo.VerticalOffset + this.scrollingInfo.ViewportHeight &&
                    layoutSlot.X >= this.scrollingInfo.HorizontalOffset &&
                        (layoutSlot.Width + layoutSlot.X) <= this.scrollingInfo.HorizontalOffset + this.scrollingInfo.ViewportWidth;
            }

            // An out-of-range index counts as visible, so GetOffsets keeps the current scroll
            // position for it.
            return true;
        }

        /// <summary>
        /// Lets tests call the private page calculations and the explicit interface members.
        /// </summary>
        internal class TestHooker
        {
            private WrapPanelHelper helper;
            public TestHooker(IPanelHelper panelHelper, IScrollingInfo scrollingInfo)
            {
                this.helper = new WrapPanelHelper(panelHelper, scrollingInfo);
            }

            public int GetPageUpIndex(int fromIndex)
            {
                return ((IPanelKeyboardHelper)this.helper).GetPageUpIndex(fromIndex);
            }

            public int GetPageDownIndex(int fromIndex)
            {
                return ((IPanelKeyboardHelper)this.helper).GetPageDownIndex(fromIndex);
            }

            public Point GetOffSets(int index)
            {
                return ((IPanelKeyboardHelper)this.helper).GetOffsets(index);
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
    }
}
