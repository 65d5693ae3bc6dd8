/*
 * Answers keyboard paging and bring-into-view questions for a stack panel whose scroll offsets
 * count items rather than pixels, as the comparisons of item indexes against the offsets show.
 * Page up and page down compare the focused index with the first and last visible items: an index
 * inside the page jumps to that edge, while an index already at the edge, or outside the viewport,
 * moves a whole page. Each answer rests on GetVisibleItemsCount, which sums the children's desired
 * sizes along the stacking orientation and checks them against the panel's length. The touch
 * offsets multiply the item offset by the first child's size to give pixels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Internal
{
    internal class VirtualizingStackPanelHelper : IPanelKeyboardHelper
    {
        private IScrollingInfo scrollingInfo;
        private Orientation orientation;

        /// <summary>
        /// Orientation defaults to Vertical and picks which offset, extent and size axis the
        /// viewport checks, GetOffsets and GetVisibleItemsCount use; page up and page down read the
        /// vertical offset in either orientation.
        /// </summary>
        public VirtualizingStackPanelHelper(IPanelHelper panelHelper, IScrollingInfo scrollingInfo, Orientation orientation = Orientation.Vertical)
        {
            this.scrollingInfo = scrollingInfo;
            this.PanelHelper = panelHelper;
            this.orientation = orientation;
        }

        public IPanelHelper PanelHelper { get; set; }

        /// <summary>
        /// With offset 10 and 5 visible items, from 12 gives 10, the top visible item, while from
        /// 10, already at the top, gives 10 - 5 = 5.
        /// </summary>
        int IPanelKeyboardHelper.GetPageUpIndex(int fromIndex)
        {
            int oldHorizontalOffset = (int)this.scrollingInfo.VerticalOffset;

            bool changeViewPort = oldHorizontalOffset == fromIndex || !this.IsInTheViewport(fromIndex);

            return this.CalculatePageUpIndex(fromIndex, changeViewPort);
        }

        int IPanelKeyboardHelper.GetPageDownIndex(int fromIndex)
        {
            // Index of the last visible item: offset 10 with 5 visible gives 14. From 12 the
            // result is 14; from 14 a page is moved, giving 19, clamped to ExtentHeight - 1.
            int oldHorizontalOffset = (int)(this.scrollingInfo.VerticalOffset + this.GetVisibleItemsCount()) - 1;

            bool changeViewPort = oldHorizontalOffset == fromIndex || !this.IsInTheViewport(fromIndex);

            return this.CalculatePageDownIndex(fromIndex, changeViewPort);
        }

        double IPanelKeyboardHelper.GetVerticalOffsetForTouch()
        {
            int oldHorizontalOffset = (int)this.scrollingInfo.VerticalOffset;

            // The item offset is truncated, then scaled by the first child's height: an offset of
            // 3.6 with children 20 high gives 3 * 20 = 60 pixels.
            return oldHorizontalOffset * this.PanelHelper.DesiredSizeAt(0).Height;
        }

        double IPanelKeyboardHelper.GetHorizontalOffsetForTouch()
        {
            int oldHorizontalOffset = (int)this.scrollingInfo.HorizontalOffset;

            return oldHorizontalOffset * this.PanelHelper.DesiredSizeAt(0).Width;
        }

        /// <summary>
        /// Returns the horizontal and vertical offsets that bring the index into view, leaving them
        /// unchanged when it is already visible. An item before the viewport becomes the first
        /// visible item; one after it becomes the last, so with 5 visible items index 20 gives an
        /// offset of 20 - 5 + 1 = 16.
        /// </summary>
        Point IPanelKeyboardHelper.GetOffsets(int index)
        {
            if (this.orientation == System.Windows.Controls.Orientation.Vertical)
            {
                if (index >= 0 || index < this.scrollingInfo.ExtentHeight)
                {
                    if (!this.IsInTheViewport(index))
                    {
                        if (this.scrollingInfo.VerticalOffset > index)
                        {
                            return new Point(this.scrollingInfo.HorizontalOffset, index);
                        }

                        return new Point(this.scrollingInfo.HorizontalOffset, index - this.GetVisibleItemsCount() + 1);
                    }
                }
            }
            else
            {
                if (index >= 0 || index < this.scrollingInfo.ExtentWidth)
                {
                    if (!this.IsInTheViewport(index))
                    {
                        if (this.scrollingInfo.HorizontalOffset > index)
                        {
                            return new Point(index, this.scrollingInfo.VerticalOffset);
                        }

                        return new Point(index - this.GetVisibleItemsCount() + 1, this.scrollingInfo.VerticalOffset);
                    }
                }
            }

            return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
        }

        private int CalculatePageDownIndex(int fromIndex, bool changeViewPort)
        {
            if (!changeViewPort)
            {
                return (int)(this.scrollingInfo.VerticalOffset + this.GetVisibleItemsCount()) - 1;
            }

            int index = fromIndex + this.GetVisibleItemsCount();

            // Clamped so the result never passes the last item, taken as ExtentHeight - 1 because
            // the extent counts items.
            if (index >= this.scrollingInfo.ExtentHeight)
            {
                index = (int)this.scrollingInfo.ExtentHeight - 1;
            }

            return index;
        }

        private int CalculatePageUpIndex(int fromIndex, bool changeViewPort)
        {
            if (!changeViewPort)
            {
                return (int)this.scrollingInfo.VerticalOffset;
            }

            int index = fromIndex - this.GetVisibleItemsCount();

            // Clamped to 0 so paging up near the top lands on the first item.
            if (index < 0)
            {
                index = 0;
            }

            return index;
        }

        public bool IsInTheViewport(int index)
        {
            // The offset along the stacking orientation is compared, using the item-based offsets.
            double offset = this.orientation == Orientation.Vertical ? this.scrollingInfo.VerticalOffset : this.scrollingInfo.HorizontalOffset;
            return index >= offset && index <= offset + this.GetVisibleItemsCount() - 1;
        }

        private int GetVisibleItemsCount()
        {
            if (orientation == Orientation.Vertical)
            {
                // Counts the children that fit whole, in order: children 20 high in a panel 70
                // high reach 60 after three, and the fourth would make 80, so 3 is returned.
                double height = 0;
                for (int i = 0; i < this.PanelHelper.Children.Count; i++)
                {
                    if ((height + this.PanelHelper.DesiredSizeAt(i).Height) > this.PanelHelper.Height)
                    {
                        return i;
                    }

                    height += this.PanelHelper.DesiredSizeAt(i).Height;
                }

                // Reached only when every child fits; it then divides the panel length by the
                // children's average size, so a panel that is larger than its content usually gives
                // more than the number of children.
                if (height <= 0)
                {
                    return this.PanelHelper.Children.Count;
                }

                // For example two children 20 high in a panel 100 high give 100 / (40 / 2) = 5.
                return (int)(this.PanelHelper.Height / (height / this.PanelHelper.Children.Count));
            }
            else
            {
                double width = 0;

                for (int i = 0; i < this.PanelHelper.Children.Count; i++)
                {
                    if ((width + this.PanelHelper.DesiredSizeAt(i).Width) > this.PanelHelper.Width)
                    {
                        return i;
                    }

                    width += this.PanelHelper.DesiredSizeAt(i).Width;
                }

                // With no children, or children whose desired widths are all zero, the child count
                // is returned and the division below is not reached.
                if (width <= 0)
                {
                    return this.PanelHelper.Children.Count;
                }

                return (int)(this.PanelHelper.Width / (width / this.PanelHelper.Children.Count));
            }
        }

        /// <summary>
        /// Wraps a new helper with the default vertical orientation and forwards to its explicit
        /// interface members and its private page calculations.
        /// </summary>
        internal class TestHooker
        {
            private VirtualizingStackPanelHelper helper;

            public TestHooker(IPanelHelper panelHelper, IScrollingInfo scrollingInfo)
            {
                this.helper = new VirtualizingStackPanelHelper(panelHelper, scrollingInfo);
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
