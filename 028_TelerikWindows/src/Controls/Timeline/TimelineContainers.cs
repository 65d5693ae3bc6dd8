/*
 * Provides the timeline's item area and its vertical scroll bar. TimelineItemContainer turns a
 * press, a move and a release into one of two gestures. It either selects the item under the
 * pointer or draws a region in a popup and selects every visible item that region meets.
 * TimelineItemGroupsPanel stacks the item groups and measures their total height. When that height
 * exceeds the available height, it shows a TimelineScrollBar whose 0..1 selection sets the
 * vertical offset, and it keeps the selection's length equal to the visible fraction. The period
 * containers only supply their automation peers.
 */
namespace Telerik.Windows.Controls.Timeline
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Hosts the timeline's item groups; a click selects the item under it, and a drag over the
    /// items selects every item the dragged region touches.
    /// </summary>
    public class TimelineItemContainer : ExpandableHeaderedItemsContainer
    {
        /// <summary>
        /// Movement in pixels on either axis beyond which a gesture is a region drag rather than a
        /// click. For example, a 3 px move is a click and a 5 px move is a drag.
        /// </summary>
        private const double DragThreshold = 4;
        /// <summary>
        /// Press position relative to this container; null when no gesture is in progress.
        /// </summary>
        private Point? tapOrigin;
        /// <summary>
        /// The popup and region are created on the first drag and reused afterward.
        /// </summary>
        private Popup regionPopup;
        private SelectionRegion region;

        public TimelineItemContainer()
        {
            Telerik.Windows.Input.Touch.TouchManager.RegisterTouchableElement(new TimelineTouchableElement(this));
        }

        internal RadTimeline Timeline
        {
            get { return this.ParentOfType<RadTimeline>(); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TimelineItemGroupControl();
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.TimelineItemContainerAutomationPeer(this);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TimelineItemGroupControl;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.OnTapDown(e.GetPosition(this));
            // Capture keeps the moves and the release coming here when the pointer leaves the
            // container.
            this.CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.tapOrigin.HasValue)
            {
                this.OnTapMove(e.GetPosition(this));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Capture is released before the gesture is finished.
            this.ReleaseMouseCapture();
            this.OnTapUp(e.GetPosition(this));
        }

        /// <summary>
        /// The OnTap methods take positions relative to this container, so the mouse handlers and
        /// any other internal caller drive the same gesture.
        /// </summary>
        internal void OnTapDown(Point position)
        {
            this.tapOrigin = position;
        }

        internal void OnTapMove(Point position)
        {
            // Nothing is drawn until the pointer has moved past the threshold from the press.
            if (!this.tapOrigin.HasValue || !this.IsRegionDrag(position))
            {
                return;
            }

            if (this.region == null)
            {
                this.region = new SelectionRegion();
                this.regionPopup = new Popup { Child = this.region, PlacementTarget = this, Placement = PlacementMode.Relative, AllowsTransparency = true };
            }

            this.region.OriginPoint = this.tapOrigin.Value;
            this.region.CurrentPoint = position;
            // A Rect built from two points is normalized, so dragging up or left still gives a
            // positive size, with the popup placed at the top-left corner.
            Rect bounds = new Rect(this.tapOrigin.Value, position);
            this.regionPopup.HorizontalOffset = bounds.X;
            this.regionPopup.VerticalOffset = bounds.Y;
            this.region.Width = bounds.Width;
            this.region.Height = bounds.Height;
            this.regionPopup.IsOpen = true;
        }

        internal void OnTapUp(Point position)
        {
            if (!this.tapOrigin.HasValue)
            {
                return;
            }

            Point origin = this.tapOrigin.Value;
            // The gesture ends here, so later moves are ignored until the next press.
            this.tapOrigin = null;
            // The region popup is closed even when selection is disabled.
            if (this.regionPopup != null)
            {
                this.regionPopup.IsOpen = false;
            }

            RadTimeline timeline = this.Timeline;
            if (timeline == null || !timeline.IsSelectionEnabled)
            {
                return;
            }

            // The release position decides the result: past the threshold from the press it is a
            // region selection, even if no region was drawn; otherwise it is a click.
            if (this.IsRegionDrag(position, origin))
            {
                Rect region = new Rect(origin, position);
                // Each visible item whose bounds, translated into this container's coordinates,
                // meet the region is selected together; an empty list is passed on as well.
                var containers = this.GetChildren<TimelineItemControlBase>().Where(c => c.IsVisible && region.IntersectsWith(new Rect(c.TranslatePoint(new Point(), this), c.RenderSize))).ToList();
                timeline.ChangeExtendedSelection(containers);
            }
            else
            {
                // A click picks the first item control found at the release point; a click on
                // empty space leaves the selection unchanged.
                var container = this.GetElementsInHostCoordinates<TimelineItemControlBase>(position).FirstOrDefault();
                if (container != null)
                {
                    timeline.ChangeSelection(container);
                }
            }
        }

        private bool IsRegionDrag(Point position)
        {
            // Reads tapOrigin.Value, so it is only called after tapOrigin has been checked for a
            // value.
            return this.IsRegionDrag(position, this.tapOrigin.Value);
        }

        private bool IsRegionDrag(Point position, Point origin)
        {
            return Math.Abs(position.X - origin.X) > DragThreshold || Math.Abs(position.Y - origin.Y) > DragThreshold;
        }
    }

    /// <summary>
    /// One group of timeline items (one value of GroupPath), expandable, whose items are laid out
    /// by its <see cref="VirtualizingTimelinePanel"/> from the group's packed rows.
    /// </summary>
    public class TimelineItemGroupControl : ExpandableHeaderedItemsControl
    {
        public static readonly DependencyProperty DataGroupsProperty =
            DependencyProperty.Register("DataGroups", typeof(IEnumerable<object>), typeof(TimelineItemGroupControl), new PropertyMetadata(null, OnDataGroupsChanged));

        public IEnumerable<object> DataGroups
        {
            get { return (IEnumerable<object>)this.GetValue(DataGroupsProperty); }
            set { this.SetValue(DataGroupsProperty, value); }
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.TimelineItemGroupControlAutomationPeer(this);
        }

        /// <summary>
        /// A change of DataGroups remeasures the items panel, if one exists, so the layout follows
        /// the new groups.
        /// </summary>
        private static void OnDataGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = ((TimelineItemGroupControl)d).GetItemsPanel();
            if (panel != null)
            {
                panel.InvalidateMeasure();
            }
        }
    }

    /// <summary>
    /// Stacks the item groups vertically and shows a vertical <see cref="TimelineScrollBar"/> when
    /// they do not fit; resizing of children can be held during group animations. The scroll bar
    /// is the panel's own visual child, after its Children, which an items host hands to its
    /// generator.
    /// </summary>
    public class TimelineItemGroupsPanel : Panel
    {
        /// <summary>
        /// Nesting count. Each SuspendChildrenResize needs a matching ResumeChildrenResize, and the
        /// last resume remeasures.
        /// </summary>
        private int suspendResizeCount;
        /// <summary>
        /// Size of the last arrange, reused while resizing is suspended.
        /// </summary>
        private Size lastArrangeSize;

        public TimelineItemGroupsPanel()
        {
            // A selection of 0..1 on a 0..1 range means the whole extent is visible at first.
            this.VerticalScrollBar = new TimelineScrollBar { Minimum = 0, Maximum = 1, Visibility = Visibility.Collapsed };
            this.VerticalScrollBar.Selection = new SelectionRange<double>(0, 1);
            // Moving the selection scrolls by re-arranging; no remeasure is needed.
            this.VerticalScrollBar.SelectionChanged += (s, e) => this.InvalidateArrange();
            // The scroll bar is a visual child but not in Children; the VisualChildrenCount and
            // GetVisualChild overrides expose it.
            this.AddVisualChild(this.VerticalScrollBar);
        }

        public TimelineScrollBar VerticalScrollBar { get; private set; }

        public void SuspendChildrenResize()
        {
            this.suspendResizeCount++;
        }

        public void ResumeChildrenResize()
        {
            // An unmatched resume is ignored rather than driving the count negative.
            if (this.suspendResizeCount > 0 && --this.suspendResizeCount == 0)
            {
                this.InvalidateMeasure();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double height = 0;
            double width = 0;
            foreach (UIElement child in this.Children)
            {
                // Children get unbounded height, so each one reports its full height for the
                // extent.
                child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                height += child.DesiredSize.Height;
                width = Math.Max(width, child.DesiredSize.Width);
            }

            // The scroll bar shows only when the available height is finite and the stacked height
            // exceeds it.
            bool overflow = !double.IsInfinity(availableSize.Height) && height > availableSize.Height;
            this.VerticalScrollBar.Visibility = overflow ? Visibility.Visible : Visibility.Collapsed;
            this.VerticalScrollBar.Measure(availableSize);
            this.ExtentHeight = height;
            // The width is the widest child only when width is unbounded; the height is capped at
            // the available height.
            return new Size(double.IsInfinity(availableSize.Width) ? width : availableSize.Width, double.IsInfinity(availableSize.Height) ? height : Math.Min(height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // While resizing is suspended, children keep the previous arrange size instead of the
            // new one. The first arrange has no previous size and uses the size it is given.
            if (this.suspendResizeCount > 0 && this.lastArrangeSize != default(Size))
            {
                finalSize = this.lastArrangeSize;
            }

            double scrollWidth = this.VerticalScrollBar.Visibility == Visibility.Visible ? this.VerticalScrollBar.DesiredSize.Width : 0;
            // The offset is the selection start times the extent. For example, a 1000 px extent
            // with the selection starting at 0.25 shifts the children up 250 px.
            double offset = this.ExtentHeight * this.VerticalScrollBar.Selection.Start;
            double top = -offset;
            foreach (UIElement child in this.Children)
            {
                // Children are narrowed by the scroll bar's width when the bar is visible.
                child.Arrange(new Rect(0, top, Math.Max(0, finalSize.Width - scrollWidth), child.DesiredSize.Height));
                top += child.DesiredSize.Height;
            }

            this.VerticalScrollBar.Arrange(new Rect(Math.Max(0, finalSize.Width - scrollWidth), 0, scrollWidth, finalSize.Height));
            if (this.ExtentHeight > 0 && scrollWidth > 0)
            {
                // Visible fraction of the extent. For example, 400 px of a 1000 px extent is 0.4,
                // so the selection is resized to 0.4 long.
                double span = Math.Min(1, finalSize.Height / this.ExtentHeight);
                var selection = this.VerticalScrollBar.Selection;
                if (Math.Abs(selection.End - selection.Start - span) > 1e-9)
                {
                    // The start is pulled back so the selection ends at 1 or earlier. For example,
                    // a start of 0.8 with a span of 0.4 becomes 0.6..1.
                    double start = Math.Min(selection.Start, 1 - span);
                    this.VerticalScrollBar.Selection = new SelectionRange<double>(start, start + span);
                }
            }

            this.lastArrangeSize = finalSize;
            return finalSize;
        }

        private double ExtentHeight { get; set; }

        protected override int VisualChildrenCount
        {
            // One more than Children counts the scroll bar, which comes last in visual order and
            // so is drawn above the children.
            get { return base.VisualChildrenCount + 1; }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return index == base.VisualChildrenCount ? this.VerticalScrollBar : base.GetVisualChild(index);
        }
    }

    /// <summary>
    /// The timeline's vertical scroll bar: a range slider over 0..1 whose selection is the visible
    /// part of the extent.
    /// </summary>
    public class TimelineScrollBar : RadSlider
    {
        public TimelineScrollBar()
        {
        }

        /// <summary>
        /// Gets the length of the selection, the visible fraction of the extent.
        /// </summary>
        public double SelectionRange
        {
            get { return this.Selection.End - this.Selection.Start; }
        }

        /// <summary>
        /// Moves the selection back to the top, keeping its length.
        /// </summary>
        public void ResetScollBarSelection()
        {
            // For example, a 0.4-long selection on 0..1 becomes 0..0.4; the end is capped at
            // Maximum.
            double range = this.SelectionRange;
            this.Selection = new SelectionRange<double>(this.Minimum, Math.Min(this.Maximum, this.Minimum + range));
        }
    }

    /// <summary>
    /// Shows the timeline's item periods (the lower period row).
    /// </summary>
    public class TimelinePeriodContainer : TimelinePeriodContainerBase
    {
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.TimelinePeriodContainerAutomationPeer(this);
        }
    }

    /// <summary>
    /// Shows the timeline's group periods (the upper period row).
    /// </summary>
    public class TimelineGroupPeriodContainer : TimelinePeriodContainerBase
    {
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.TimelineGroupPeriodContainerAutomationPeer(this);
        }
    }
}
