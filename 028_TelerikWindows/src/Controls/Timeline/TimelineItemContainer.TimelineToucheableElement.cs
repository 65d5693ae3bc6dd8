/*
 * Adapts touch gestures on a timeline item container to the shared time bar touch handling. The
 * container is reached through Presenter, which TapDown, TapMove and TapUp check for null before
 * forwarding tap positions to it. Vertical scrolling is mapped onto the vertical scroll bar of the
 * container's TimelineItemGroupsPanel. The scroll bar's selection start is treated as a fraction
 * of the panel's actual height, and offsets are converted to and from that fraction.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Gestures.Touch;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// This element is used for handling touch interactions with the timelineItemContainer.
    /// </summary>
    internal class TimelineTouchableElement : TimeBarBaseTouchableElement
    {
        /// <summary>
        /// Only a weak reference to the container is given to the base class, so the members below
        /// guard against Presenter being null.
        /// </summary>
        public TimelineTouchableElement(TimelineItemContainer timelineItemContainer)
            : base(new WeakReference(timelineItemContainer))
        {
        }

        public TimelineItemContainer Presenter
        {
            get
            {
                return (TimelineItemContainer)this.Owner;
            }
        }

        public override TimeBarBase TimeBarBase
        {
            get
            {
                if (this.Presenter == null)
                {
                    return null;
                }

                return this.Presenter.Timeline;
            }
        }

        public override bool HandleTap
        {
            get
            {
                return true;
            }
        }

        public override bool HandleTapAndHold
        {
            get
            {
                return false;
            }
        }

        public override bool CanVerticallyScroll
        {
            get
            {
                // Scrolling is allowed only when the owner is a RadTimeline whose vertical scroll
                // bar visibility is Auto or Visible; any other owner or visibility gives false.
                RadTimeline timeline = this.TimeBarBase as RadTimeline;
                if (timeline == null)
                {
                    return false;
                }

                ScrollBarVisibility visibility = timeline.VerticalScrollBarVisibility;
                return visibility == ScrollBarVisibility.Auto || visibility == ScrollBarVisibility.Visible ;
            }
        }

        public override double VerticalOffset
        {
            get
            {
                TimelineScrollBar scrollBar = this.VerticalSlider;
                if (scrollBar == null)
                {
                    return 0;
                }

                // Example: an extent of 400 and a selection start of 0.25 give an offset of 100.
                return this.ExtentHeight * this.VerticalSlider.Selection.Start;
            }
        }

        public override double ExtentHeight
        {
            get
            {
                TimelineItemGroupsPanel itemsPanel = this.TimelineItemGroupsPanel;
                if (itemsPanel == null)
                {
                    return 0;
                }

                return this.TimelineItemGroupsPanel.ActualHeight;
            }
        }

        TimelineItemGroupsPanel TimelineItemGroupsPanel
        {
            get
            {
                TimelineItemContainer presenter = this.Presenter;
                if (presenter == null)
                {
                    return null;
                }

                return presenter.GetItemsPanel() as TimelineItemGroupsPanel;
            }
        }

        TimelineScrollBar VerticalSlider
        {
            get 
            {
                TimelineItemGroupsPanel itemsPanel = this.TimelineItemGroupsPanel;
                if (itemsPanel == null)
                {
                    return null;
                }

                return itemsPanel.VerticalScrollBar;
            }
        }

        public override void ScrollToVerticalOffset(double offset)
        {
            TimelineScrollBar scrollBar = this.VerticalSlider;
            if (scrollBar == null)
            {
                return;
            }

            // The window keeps its SelectionRange width and stays within Minimum..Maximum.
            // Example: minimum 0, maximum 1, range 0.3, extent 400 and offset 360 give start 0.9,
            // then end min(1.2, 1) = 1, then start max(0.7, 0) = 0.7, so the selection becomes
            // 0.7..1.
            var start = Math.Max(offset / this.ExtentHeight, scrollBar.Minimum);
            var end = Math.Min(start + scrollBar.SelectionRange, scrollBar.Maximum);
            start = Math.Max(end - scrollBar.SelectionRange, scrollBar.Minimum);
            scrollBar.Selection = new SelectionRange<double>(start, end);
        }

        public override void TapDown(Point position, int taps)
        {
            if (this.Presenter == null)
            {
                return;
            }

            this.Presenter.OnTapDown(position);
            // Stored because TapUp gets no position and reports the last down or move point to the
            // container.
            this.lastTapPosition = position;
        }

        public override void TapMove(Point position)
        {
            if (this.Presenter == null)
            {
                return;
            }

            this.Presenter.OnTapMove(position);
            this.lastTapPosition = position;
        }

        public override void TapUp()
        {
            if (this.Presenter == null)
            {
                return;
            }

            this.Presenter.OnTapUp(this.lastTapPosition);
        }

        public override bool IsTouchInside(Point position)
        {
            // A touch counts as inside only if the base check passes and no RadToggleButton lies
            // under that point in the container, so touches on toggle buttons are not handled
            // here.
            return base.IsTouchInside(position) && 
                   !this.Presenter.GetElementsInHostCoordinates<RadToggleButton>(position).Any();
        }

        private Point lastTapPosition;
    }
}
