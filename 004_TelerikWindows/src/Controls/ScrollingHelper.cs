/*
 * Scrolls a viewport automatically while something is dragged near its edges. UpdateDropEvents
 * attaches drag-over, drag-leave and drop handlers to a target when the settings enable scrolling.
 * Each drag-over maps the pointer into viewport coordinates, finds the edge band it falls in and
 * starts a DispatcherTimer. Every tick moves the offset by ScrollStep in the latest direction
 * through the scrolling service, clamped at zero or at the extent, and drop or drag-leave stops
 * the timer. The bands are rebuilt from the padding settings and viewport size on every lookup, so
 * they follow resizes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Scrolling helper base. It contains the scrolling timer and may be extended with layout specific functionalities.
    /// </summary>
    internal class ScrollingHelper
    {
        /// <summary>
        /// Created once in the constructor; its interval is taken from the settings each time
        /// OnDragOver starts it.
        /// </summary>
        private DispatcherTimer timer;
        private IScrollingSettingsCore scrollingSettings;
        private IScrollingInfo scrollingInfo;
        private IScrollingServiceCore scrollingService;
        private FrameworkElement dropTarget;
        /// <summary>
        /// Last direction found by OnDragOver; the tick reads this field, so moving between bands
        /// changes the scroll direction without restarting the timer.
        /// </summary>
        private ScrollingDirection scrollDirection;

        /// <summary>
        /// Initializes a new instance of the ScrollingHelper class.
        /// </summary>
        /// <param name="scrollingService"></param>
        /// <param name="scrollingInfo"></param>
        /// <param name="settings"></param>
        public ScrollingHelper(IScrollingServiceCore scrollingService, IScrollingInfo scrollingInfo,
                              IScrollingSettingsCore settings)
        {
            // All three dependencies are required because the helper uses them later without any
            // further null checks.
            if (scrollingService == null)
            {
                throw new ArgumentNullException("scrollingService");
            }

            if (scrollingInfo == null)
            {
                throw new ArgumentNullException("scrollingInfo");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            this.scrollingService = scrollingService;
            this.scrollingInfo = scrollingInfo;
            this.scrollingSettings = settings;
            this.timer = new DispatcherTimer();
            // The lambda reads the field when each tick fires, not when it is subscribed, so it
            // always scrolls toward the current direction.
            timer.Tick += (s, t) =>
                {
                    this.UpdateViewPort(this.scrollDirection);
                };
        }

        internal ScrollingDirection ScrollDirection
        {
            get { return this.scrollDirection; }
        }

        /// <summary>
        /// Each access builds a new dictionary, so the bands reflect the viewport size at that
        /// moment.
        /// </summary>
        private Dictionary<ScrollingDirection, Rect> ScrollAreas
        {
            get
            {
                return this.GetScrollAreas();
            }
        }

        /// <summary>
        /// Calculate scrolling direction for a given mouse drag position.
        /// </summary>
        /// <param name="mouseDragPosition"></param>
        /// <returns></returns>
        internal ScrollingDirection GetScrollingDirection(Point mouseDragPosition)
        {
            // A zero-size rect at the pointer intersects a band when the point lies inside it or
            // on its border.
            var rect = new Rect(mouseDragPosition.X, mouseDragPosition.Y, 0, 0);
            // The first matching band is returned. Left and Right bands exclude the top and bottom
            // padding strips, so a corner belongs to Up or Down.
            foreach (var item in this.ScrollAreas)
            {
                if (item.Value.IntersectsWith(rect))
                {
                    return item.Key;
                }
            }

            return ScrollingDirection.None;
        }

        /// <summary>
        /// Handlers are always removed from the old target before switching. Calling this again
        /// therefore never stacks handlers, and with scrolling disabled the new target gets no
        /// handlers at all.
        /// </summary>
        internal void UpdateDropEvents(FrameworkElement target)
        {
            this.UnhookDropEvents();
            this.dropTarget = target;
            if (this.scrollingSettings.IsEnabled)
            {
                this.UnhookDropEvents();
                this.HookDropEvents();
            }
            else
            {
                this.UnhookDropEvents();
            }
        }

        private void HookDropEvents()
        {
            // Passing true makes the handlers run even when other handlers have already marked
            // these drag events as handled.
            DragDropManager.AddDropHandler(this.dropTarget, this.OnDrop, true);
            DragDropManager.AddDragOverHandler(this.dropTarget, this.OnDragOver, true);
            DragDropManager.AddDragLeaveHandler(this.dropTarget, this.OnDragLeave, true);
        }

        private void UnhookDropEvents()
        {
            // With no target yet there is nothing to detach.
            if (this.dropTarget != null)
            {
                DragDropManager.RemoveDropHandler(this.dropTarget, this.OnDrop);
                DragDropManager.RemoveDragLeaveHandler(this.dropTarget, this.OnDragLeave);
                DragDropManager.RemoveDragOverHandler(this.dropTarget, this.OnDragOver);
            }
        }

        /// <summary>
        /// Gets a Rect containing the coordinates for a scrolling area in the given direction.
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        internal Rect GetScrollCoordinatesForArea(ScrollingDirection direction)
        {
            switch (direction)
            {
                case ScrollingDirection.Left:
                    // Example: with a 400x300 viewport and 20 padding on every side, Left is
                    // (0,20,20,260), Up is (0,0,400,20), Right is (380,20,20,260) and Down is
                    // (0,280,400,20). Math.Abs keeps heights and offsets non-negative when the
                    // padding exceeds the viewport, since Rect rejects a negative size.
                    return new Rect(0, this.scrollingSettings.ScrollAreaPadding.Top,
                                    this.scrollingSettings.ScrollAreaPadding.Left,
                                    Math.Abs(this.scrollingInfo.ViewportHeight -
                                             this.scrollingSettings.ScrollAreaPadding.Top -
                                             this.scrollingSettings.ScrollAreaPadding.Bottom));

                case ScrollingDirection.Up:
                    return new Rect(0, 0, this.scrollingInfo.ViewportWidth,
                                    this.scrollingSettings.ScrollAreaPadding.Top);

                case ScrollingDirection.Right:
                    return new Rect(Math.Abs(this.scrollingInfo.ViewportWidth -
                                             this.scrollingSettings.ScrollAreaPadding.Right),
                                    this.scrollingSettings.ScrollAreaPadding.Top,
                                    this.scrollingSettings.ScrollAreaPadding.Right,
                                    Math.Abs(this.scrollingInfo.ViewportHeight -
                                             this.scrollingSettings.ScrollAreaPadding.Top -
                                             this.scrollingSettings.ScrollAreaPadding.Bottom));

                case ScrollingDirection.Down:
                    return new Rect(0,
                                    Math.Abs(this.scrollingInfo.ViewportHeight -
                                             this.scrollingSettings.ScrollAreaPadding.Bottom),
                                    this.scrollingInfo.ViewportWidth,
                                    this.scrollingSettings.ScrollAreaPadding.Bottom);

                default:
                    // Rect.Empty intersects nothing, so None never matches a pointer position.
                    return Rect.Empty;
            }
        }

        /// <summary>
        /// Gets scrolling areas. Scrolling can be triggered only if drop mouse position (*Drag) is inside
        /// one of the given scrolling areas. Scrolling areas are chosen based on Settings and ViewPort size.
        /// </summary>
        private Dictionary<ScrollingDirection, Rect> GetScrollAreas()
        {
            return new Dictionary<ScrollingDirection, Rect>()
                       {
                           { ScrollingDirection.Left, this.GetScrollCoordinatesForArea(ScrollingDirection.Left) },
                           { ScrollingDirection.Up, this.GetScrollCoordinatesForArea(ScrollingDirection.Up) },
                           { ScrollingDirection.Right, this.GetScrollCoordinatesForArea(ScrollingDirection.Right) },
                           { ScrollingDirection.Down, this.GetScrollCoordinatesForArea(ScrollingDirection.Down) }
                       };
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (this.timer != null)
            {
                this.timer.Stop();
            }
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            if (this.timer != null)
            {
                this.timer.Stop();
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // The position relative to the drop target is converted into viewport coordinates, the
            // space the bands are expressed in.
            var mouseDragPosition = this.scrollingInfo.TransformFromDropTargetToViewPort(e.GetPosition(this.dropTarget));
            this.scrollDirection = this.GetScrollingDirection(mouseDragPosition);
            // Only a stopped timer is started here. Once it runs, it keeps ticking while the
            // pointer is outside every band, but ticks do nothing for None.
            if (!this.timer.IsEnabled && this.scrollDirection != ScrollingDirection.None)
            {
                this.timer.Interval = this.scrollingSettings.ScrollStepTime;
                this.timer.Start();
            }
        }

        private void UpdateViewPort(ScrollingDirection direction)
        {
            switch (direction)
            {
                case ScrollingDirection.Left:
                    // Example: HorizontalOffset 5 with ScrollStep 10 scrolls to 0, not -5. Right
                    // and Down clamp to the full extent rather than to the extent minus the
                    // viewport.
                    this.scrollingService.ScrollHorizontal(Math.Max(0, this.scrollingInfo.HorizontalOffset - this.scrollingSettings.ScrollStep));
                    break;

                case ScrollingDirection.Up:
                    this.scrollingService.ScrollVertical(Math.Max(0, this.scrollingInfo.VerticalOffset - this.scrollingSettings.ScrollStep));
                    break;

                case ScrollingDirection.Right:
                    this.scrollingService.ScrollHorizontal(Math.Min(this.scrollingInfo.ExtentWidth,this.scrollingInfo.HorizontalOffset + this.scrollingSettings.ScrollStep));
                    break;

                case ScrollingDirection.Down:
                    this.scrollingService.ScrollVertical(Math.Min(this.scrollingInfo.ExtentHeight, this.scrollingInfo.VerticalOffset + this.scrollingSettings.ScrollStep));
                    break;
            }
        }
    }
}
