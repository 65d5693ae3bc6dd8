/*
 * Computes keyboard paging targets and scroll offsets for a stacking panel whose scroll offsets
 * count items, not pixels, so an offset of 10 means item 10 is the first in view. The explicit
 * IPanelKeyboardHelper members are the entry points. Page up and page down first use
 * IsInTheViewport and the current offset to decide whether the focus moves within the current view
 * or the view moves a whole page, then pass that choice to the Calculate methods.
 * GetVisibleItemsCount feeds every calculation by summing the children's desired sizes against the
 * panel's size along the orientation. TestHooker exposes these members to tests.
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
        /// <summary>
        /// Supplies the item-based offsets, extents and viewport; they are read on every call
        /// rather than stored.
        /// </summary>
        private IScrollingInfo scrollingInfo;
        /// <summary>
        /// Picks the axis that GetOffsets, IsInTheViewport and GetVisibleItemsCount measure; page
        /// up and page down read the vertical offset and extent in either orientation.
        /// </summary>
        private Orientation orientation;

        public VirtualizingStackPanelHelper(IPanelHelper panelHelper, IScrollingInfo scrollingInfo, Orientation orientation = Orientation.Vertical)
        {
            this.scrollingInfo = scrollingInfo;
            this.PanelHelper = panelHelper;
            this.orientation = orientation;
        }

        public IPanelHelper PanelHelper { get; set; }

        int IPanelKeyboardHelper.GetPageUpIndex(int fromIndex)
        {
            // The cast drops any fraction, so an offset of 10.6 is compared as item 10.
            int offset = (int)this.scrollingInfo.VerticalOffset;
            // If the focus is on the first visible item or outside the view, page up jumps a whole
            // page; otherwise it only moves the focus to the top of the current view.
            bool changeViewPort = offset == fromIndex || !this.IsInTheViewport(fromIndex);
            return this.CalculatePageUpIndex(fromIndex, changeViewPort);
        }
        
        int IPanelKeyboardHelper.GetPageDownIndex(int fromIndex)
        {
            // Index of the last visible item: with offset 10 and 5 visible items this is 14.
            int offset = (int)(this.scrollingInfo.VerticalOffset + this.GetVisibleItemsCount()) - 1;
            bool changeViewPort = offset == fromIndex || !this.IsInTheViewport(fromIndex);
            return this.CalculatePageDownIndex(fromIndex, changeViewPort);
        }

        double IPanelKeyboardHelper.GetVerticalOffsetForTouch()
        {
            int offset = (int)this.scrollingInfo.VerticalOffset;
            // Converts the item offset to pixels, using child 0's desired height for every item:
            // offset 3 with a 40-pixel child gives 120.
            return offset * this.PanelHelper.DesiredSizeAt(0).Height;
        }

        double IPanelKeyboardHelper.GetHorizontalOffsetForTouch()
        {
            int offset = (int)this.scrollingInfo.HorizontalOffset;
            return offset * this.PanelHelper.DesiredSizeAt(0).Width;
        }

        Point IPanelKeyboardHelper.GetOffsets(int index)
        {
            // Returns the offsets that bring the item at index into view, and keeps the current
            // offsets when it is already visible.
            if (orientation == Orientation.Vertical)
            {
                if ((index < 0 && index >= this.scrollingInfo.ExtentHeight) || this.IsInTheViewport(index))
                {
                    return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
                }

                if (this.scrollingInfo.VerticalOffset > index)
                {
                    // The item is before the view, so scroll until it is the first visible item.
                    return new Point(this.scrollingInfo.HorizontalOffset, (double)index);
                }
                else
                {
                    // The item is after the view, so scroll until it is the last visible item:
                    // with 5 visible items, index 20 gives offset 16, which shows items 16 to 20.
                    return new Point(this.scrollingInfo.HorizontalOffset, (double)index - this.GetVisibleItemsCount() + 1);
                }
            }
            else if (index >= 0 || index < this.scrollingInfo.ExtentWidth)
            {
                if (this.IsInTheViewport(index))
                {
                    return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
                }

                if (this.scrollingInfo.HorizontalOffset > index)
                {
                    return new Point((double)index, this.scrollingInfo.VerticalOffset);
                }
                else
                {
                    return new Point((double)index - this.GetVisibleItemsCount() + 1, this.scrollingInfo.VerticalOffset);
                }
            }

            return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
        }

        private int CalculatePageDownIndex(int fromIndex, bool changeViewPort)
        {
            if (!changeViewPort)
            {
                // The focus stays within the view and lands on its last visible item.
                return (int)(this.scrollingInfo.VerticalOffset + this.GetVisibleItemsCount()) - 1;
            }
            else
            {
                // Moves a whole page from the current item, for example 14 + 5 = 19, then clamps
                // to the last index of the extent, so an extent of 17 gives 16.
                int index = fromIndex + this.GetVisibleItemsCount();
                if (index >= this.scrollingInfo.ExtentHeight)
                {
                    index = (int)this.scrollingInfo.ExtentHeight - 1;
                }
                return index;
            }
        }

        private int CalculatePageUpIndex(int fromIndex, bool changeViewPort)
        {
            if (!changeViewPort)
            {
                // The focus stays within the view and lands on its first visible item.
                return (int)this.scrollingInfo.VerticalOffset;
            }
            else
            {
                // Moves a whole page back, for example 10 - 5 = 5, and never goes below 0.
                int index = fromIndex - this.GetVisibleItemsCount();
                if (index < 0)
                {
                    index = 0;
                }

                return index;
            }
        }

        /// <summary>
        /// Inclusive range check: with offset 10 and 5 visible items, indexes 10 to 14 are in view.
        /// A fractional offset shifts both bounds, so offset 9.5 admits only 10 to 13.
        /// </summary>
        public bool IsInTheViewport(int index)
        {
            // The offset along the stacking orientation is compared, using the same item-based offsets.
            double offset = this.orientation == Orientation.Vertical ? this.scrollingInfo.VerticalOffset : this.scrollingInfo.HorizontalOffset;
            return index >= offset && index <= offset + GetVisibleItemsCount() - 1d;
        }

        /// <summary>
        /// Counts how many children, starting at the first child in Children, fit whole along the
        /// orientation. Heights of 40, 40 and 40 in a 100-pixel panel give two, because the third
        /// would bring the total to 120. The count does not depend on the scroll offset.
        /// </summary>
        private int GetVisibleItemsCount()
        {
            if (orientation == Orientation.Vertical)
            {
                double sum = 0;
                int i;
                for (i = 0; i < this.PanelHelper.Children.Count; i++)
                {
                    // A child that would cross the panel's edge is not counted, even if part of it
                    // would show.
                    if (sum + this.PanelHelper.DesiredSizeAt(i).Height > this.PanelHelper.Height)
                    {
                        return i;
                    }

                    sum += this.PanelHelper.DesiredSizeAt(i).Height;
                }

                // Reached only when all children fit, so every child is counted.
                return i;
            }
            else
            {
                double sum = 0;
                int i;
                for (i = 0; i < this.PanelHelper.Children.Count; i++)
                {
                    if (sum + this.PanelHelper.DesiredSizeAt(i).Width > this.PanelHelper.Width)
                    {
                        return i;
                    }

                    sum += this.PanelHelper.DesiredSizeAt(i).Width;
                }

                return i;
            }
        }

        /// <summary>
        /// Lets tests call the private page calculations and the explicit interface members; the
        /// helper it builds always uses the default vertical orientation.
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
