/*
 * Answers keyboard paging and bring-into-view questions for a wrapping panel whose scroll offsets
 * are in pixels. Visibility is decided per child from its layout slot, which must lie fully inside
 * the viewport on both axes. Page up and page down first find the first or last fully visible
 * child: an index strictly inside the page jumps there, and otherwise the calculation walks
 * children one by one, laying them into rows by their desired widths against the panel width and
 * stopping once the summed row heights exceed the viewport height. Touch offsets are the scrolling
 * offsets passed through unchanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Internal
{
    internal class WrapPanelHelper : IPanelKeyboardHelper
    {
        private IScrollingInfo scrollingInfo;

        internal WrapPanelHelper(IPanelHelper panelHelper, IScrollingInfo scrollingInfo)
        {
            this.scrollingInfo = scrollingInfo;
            this.PanelHelper = panelHelper;
        }

        public IPanelHelper PanelHelper { get; set; }

        int IPanelKeyboardHelper.GetPageUpIndex(int fromIndex)
        {
            // Index of the first child fully in view; when it equals fromIndex or fromIndex is out
            // of view, a whole page is moved instead of jumping to it.
            int oldHorizontalOffset = this.PanelHelper.Children.IndexOf(this.GetFirstContainerInViewport() as FrameworkElement);

            var changeViewPort = oldHorizontalOffset == fromIndex || !this.IsInTheViewport(fromIndex);

            return this.CalculatePageUpIndex(fromIndex, changeViewPort);
        }

        int IPanelKeyboardHelper.GetPageDownIndex(int fromIndex)
        {
            // Index of the last child fully in view, playing the same role for page down.
            int oldHorizontalOffset = this.PanelHelper.Children.IndexOf(this.GetLastContainerInViewport() as FrameworkElement);

            bool changeViewPort = oldHorizontalOffset == fromIndex || !this.IsInTheViewport(fromIndex);

            return this.CalculatePageDownIndex(fromIndex, changeViewPort);
        }

        Point IPanelKeyboardHelper.GetOffsets(int index)
        {
            // An index outside the children, or one already fully visible, leaves both offsets as
            // they are.
            if (index < 0 || index >= this.PanelHelper.Children.Count)
            {
                return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
            }

            if (this.IsInTheViewport(index))
            {
                return new Point(this.scrollingInfo.HorizontalOffset, this.scrollingInfo.VerticalOffset);
            }

            Rect rect = LayoutInformation.GetLayoutSlot(this.PanelHelper.Children[index] as FrameworkElement);

            // When the item reaches past the viewport's right or bottom edge, both offsets move so
            // its bottom-right corner meets the viewport's bottom-right corner: a slot at left
            // 300, width 100, in a viewport 250 wide gives 300 - 250 + 100 = 150, and top 400,
            // height 50, viewport 200 high gives 250.
            if (rect.Left + this.PanelHelper.DesiredSizeAt(index).Width > this.scrollingInfo.HorizontalOffset + this.scrollingInfo.ViewportWidth
                || rect.Top + this.PanelHelper.DesiredSizeAt(index).Height > this.scrollingInfo.VerticalOffset + this.scrollingInfo.ViewportHeight)
            {
                return new Point(rect.Left - this.scrollingInfo.ViewportWidth + this.PanelHelper.DesiredSizeAt(index).Width, rect.Top - this.scrollingInfo.ViewportHeight + this.PanelHelper.DesiredSizeAt(index).Height);
            }
            else
            {
                // Otherwise the item lies before the viewport, and its top-left corner becomes the
                // new scroll position.
                return new Point(rect.Left, rect.Top);
            }
        }

        double IPanelKeyboardHelper.GetVerticalOffsetForTouch()
        {
            return this.scrollingInfo.VerticalOffset;
        }

        double IPanelKeyboardHelper.GetHorizontalOffsetForTouch()
        {
            return this.scrollingInfo.HorizontalOffset;
        }

        private int CalculatePageDownIndex(int fromIndex, bool changeViewPort)
        {
            FrameworkElement lastContainer;
            // When the focused index lies inside the page, the last fully visible child's index is
            // returned without walking the rows.
            if (!changeViewPort)
            {
                lastContainer = this.GetLastContainerInViewport() as FrameworkElement;
                return this.PanelHelper.Children.IndexOf(lastContainer);
            }

            double width = 0;

            // The walk starts after the focused item, except on the last child, and counts the
            // starting item's height as the first row.
            fromIndex = fromIndex == this.PanelHelper.Children.Count - 1 ? fromIndex : fromIndex + 1;

            double height = this.PanelHelper.DesiredSizeAt(fromIndex).Height;

            for (int i = fromIndex; i < this.PanelHelper.Children.Count; i++)
            {
                // An item that overflows the panel width opens a new row whose height is taken
                // from that item alone. With items 100 by 50, a panel 300 wide and a viewport 120
                // high, starting from 0 rows are 1 to 3, 4 to 6, then 7 opens a third row at
                // height 150, so 6 is returned.
                if ((width + this.PanelHelper.DesiredSizeAt(i).Width) > this.PanelHelper.Width)
                {
                    width = this.PanelHelper.DesiredSizeAt(i).Width;
                    height += this.PanelHelper.DesiredSizeAt(i).Height;
                }
                else
                {
                    width += this.PanelHelper.DesiredSizeAt(i).Width;
                }

                if (height > this.scrollingInfo.ViewportHeight)
                {
                    return i - 1;
                }
            }

            // When the remaining rows fit in the viewport, the last child is the target.
            return this.PanelHelper.Children.Count - 1;
        }

        private int CalculatePageUpIndex(int fromIndex, bool changeViewPort)
        {
            FrameworkElement firstContainer;

            if (!changeViewPort)
            {
                firstContainer = this.GetFirstContainerInViewport() as FrameworkElement;
                return this.PanelHelper.Children.IndexOf(firstContainer);
            }

            double width = 0;

            // Mirrors page down, walking backwards from the item before the focused one, with rows
            // formed by the same width check.
            fromIndex = fromIndex == 0 ? fromIndex : fromIndex - 1;

            double height = this.PanelHelper.DesiredSizeAt(fromIndex).Height;

            // The loop stops before index 0, so the first child never adds a row and 0 is returned
            // when no earlier stop is found.
            for (int i = fromIndex; i > 0; i--)
            {
                if ((width + this.PanelHelper.DesiredSizeAt(i).Width) > this.PanelHelper.Width)
                {
                    width = this.PanelHelper.DesiredSizeAt(i).Width;
                    height += this.PanelHelper.DesiredSizeAt(i).Height;
                }
                else
                {
                    width += this.PanelHelper.DesiredSizeAt(i).Width;
                }

                if (height > this.scrollingInfo.ViewportHeight)
                {
                    return i + 1;
                }
            }

            return 0;
        }

        private DependencyObject GetFirstContainerInViewport()
        {
            // Each candidate's index is looked up in the children again, so one call checks
            // children in order until the first one fully inside the viewport.
            return this.PanelHelper.Children.Cast<FrameworkElement>().FirstOrDefault(
                item => this.IsInTheViewport(this.PanelHelper.Children.IndexOf(item)));
        }

        private DependencyObject GetLastContainerInViewport()
        {
            return this.PanelHelper.Children.Cast<FrameworkElement>().LastOrDefault(
                item => this.IsInTheViewport(this.PanelHelper.Children.IndexOf(item)));
        }

        public bool IsInTheViewport(int index)
        {
            // Only a child whose layout slot lies fully inside the viewport on both axes counts as
            // visible; an out-of-range index, or any index when there are no children, is reported
            // as visible.
            if (index >= 0 && index < this.PanelHelper.Children.Count && this.PanelHelper.Children.Count > 0)
            {
                FrameworkElement container = this.PanelHelper.Children[index] as FrameworkElement;
                var rectangle = this.PanelHelper.GetLayoutSlot(container);
                return rectangle.Y >= this.scrollingInfo.VerticalOffset && rectangle.Height + rectangle.Y <= this.scrollingInfo.VerticalOffset + this.scrollingInfo.ViewportHeight &&
                    rectangle.X >= this.scrollingInfo.HorizontalOffset && rectangle.Width + rectangle.X <= this.scrollingInfo.HorizontalOffset + this.scrollingInfo.ViewportWidth;
            }
            return true;
        }

        /// <summary>
        /// Wraps a new helper and forwards to its explicit interface members and its private page
        /// calculations.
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
