/*
 * Converts a stream of touch points into scroll offsets on an ITouchableElement, then into
 * decaying momentum scrolling. The first RegisterSwipe call records the start point, reads the
 * element's current offsets and calls StartScroll. Every call then scrolls to those offsets plus
 * the distance from the start point and refreshes the velocity estimate. SwipeFinished takes one
 * more velocity reading and either calls FinishScroll or starts a DispatcherTimer; the timer keeps
 * scrolling until the momentum fades or an edge is reached, then calls FinishScroll. Only
 * CancelSwipe clears the start point, so the next RegisterSwipe after it begins a new swipe.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Telerik.Windows.Input.Touch.GestureHandlers
{
    internal class SwipeToScrollHandler : ISwipeGestureHandler
    {
        /// <summary>
        /// Velocities are in distance units per millisecond; a release faster than this on either
        /// axis starts momentum scrolling.
        /// </summary>
        private const double InertiaThreshold = 0.01;
        private const double TouchScrollInterval = 33; //~ 30 fps

        private readonly ITouchableElement touchableElement;
        private DateTime lastInertiaTimeFrame;
        private DispatcherTimer touchScrollInertiaTimer;
        private double horizontalVelocity;
        private double verticalVelocity;
        /// <summary>
        /// Offsets captured when a swipe starts and again on the first inertia tick; every scroll
        /// target is computed relative to them.
        /// </summary>
        private double originalHorizontalOffset;
        private double originalVerticalOffset;
        private bool inertiaStarted;

        private Point? initialSwipePoint = null;
        /// <summary>
        /// Reference point and time for the velocity estimate; both move forward whenever the
        /// estimate is restarted.
        /// </summary>
        private Point initialVelocityTouchPoint;
        private Point lastTouchPoint;
        private DateTime previousVelocityMeasure;

        public SwipeToScrollHandler(ITouchableElement touchableElement)
        {
            this.touchableElement = touchableElement;
        }

        public virtual void RegisterSwipe(Point point)
        {
            if (this.touchableElement.Owner == null)
            {
                return;
            }

            double horizontalDistance = 0;
            double verticalDistance = 0;

            if (this.initialSwipePoint == null)
            {
                this.lastTouchPoint = point;
                this.initialSwipePoint = this.lastTouchPoint;
                this.SwipeStarted();
            }

            // Distance is measured from the start of the swipe, not from the previous point, so
            // scrolling stays tied to the offsets captured at the start.
            Point distance = TouchHandler.SubstractPoints(initialSwipePoint.Value, point);

            // Filter out slight movements.
            if (distance.Y > 2 || distance.Y < -2)
            {
                verticalDistance = distance.Y;
            }

            if (distance.X > 2 || distance.X < -2)
            {
                horizontalDistance = distance.X;
            }

            // An axis whose component stayed within 2 of the start arrives here as 0 and is left
            // unscrolled; for example, a distance of (1.5, -30) moves only the vertical offset.
            this.SwipeDistanceChanged(horizontalDistance, verticalDistance);
            this.CalculateVelocity(point);
        }

        public virtual void CancelSwipe()
        {
            if (this.touchScrollInertiaTimer != null && this.touchScrollInertiaTimer.IsEnabled)
            {
                this.touchScrollInertiaTimer.Stop();
            }

            this.initialSwipePoint = null;
        }

        public virtual void SwipeFinished(Point point)
        {
            this.CalculateVelocity(point);
            this.SwipeFinished(this.horizontalVelocity, this.verticalVelocity);
        }

        private void GetOriginalScrollOffset()
        {
            if (this.touchableElement.CanHorizontallyScroll)
            {
                this.originalHorizontalOffset = this.touchableElement.HorizontalOffset;
            }

            if (this.touchableElement.CanVerticallyScroll)
            {
                this.originalVerticalOffset = this.touchableElement.VerticalOffset;
            }
        }

        private void SwipeStarted()
        {
            this.GetOriginalScrollOffset();
            this.touchableElement.StartScroll();
        }

        protected virtual void SwipeDistanceChanged(double horizontalDistance, double verticalDistance)
        {
            if (this.touchableElement.CanHorizontallyScroll && horizontalDistance != 0)
            {
                this.touchableElement.ScrollToHorizontalOffset(this.originalHorizontalOffset + horizontalDistance);
            }

            if (this.touchableElement.CanVerticallyScroll && verticalDistance != 0)
            {
                this.touchableElement.ScrollToVerticalOffset(this.originalVerticalOffset + verticalDistance);
            }
        }

        private void SwipeFinished(double horizontalVelocity, double verticalVelocity)
        {
            this.horizontalVelocity = horizontalVelocity;
            this.verticalVelocity = verticalVelocity;

            if (Math.Abs(this.horizontalVelocity) > InertiaThreshold || Math.Abs(this.verticalVelocity) > InertiaThreshold)
            {
                this.lastInertiaTimeFrame = DateTime.Now;
                this.inertiaStarted = true;

                // The timer is created once and reused, so the Tick handler is attached only once.
                if (this.touchScrollInertiaTimer == null)
                {
                    this.touchScrollInertiaTimer = new DispatcherTimer();
                    this.touchScrollInertiaTimer.Tick += this.TouchScrollInertiaTimer_Tick;
                    this.touchScrollInertiaTimer.Interval = TimeSpan.FromMilliseconds(TouchScrollInterval);
                }

                if (!this.touchScrollInertiaTimer.IsEnabled)
                {
                    this.lastInertiaTimeFrame = DateTime.Now;
                    this.touchScrollInertiaTimer.Start();
                }
            }
            else
            {
                // A slow release ends the scroll at once, without any momentum ticks.
                this.touchableElement.FinishScroll();
            }
        }

        private void CalculateVelocity(Point point)
        {
            // lastTouchPoint is set only on the first point of a swipe, so this is the movement
            // since the swipe began; it serves only to detect a change of direction.
            Point movementChange = TouchHandler.SubstractPoints(this.lastTouchPoint, point);

            //HACK : Sometimes movementChage is NaN
            if (double.IsNaN(movementChange.X))
            {
                movementChange.X = 0;
            }

            if (double.IsNaN(movementChange.Y))
            {
                movementChange.Y = 0;
            }

            TimeSpan timeChange = DateTime.Now - this.previousVelocityMeasure;

            // Two readings in the same clock tick would divide by zero, so the previous velocities
            // are kept.
            if (timeChange.TotalMilliseconds == 0)
            {
                return;
            }

            TimeSpan notMovingTimeLimit = TimeSpan.FromMilliseconds(100);

            // Velocity is the distance from the reference point over the time since that point was
            // taken: a reference at x = 300, a point at x = 240 and 50 ms give (300 - 240) / 50 =
            // 1.2.
            this.horizontalVelocity = (this.initialVelocityTouchPoint.X - point.X) / timeChange.TotalMilliseconds;
            this.verticalVelocity = (this.initialVelocityTouchPoint.Y - point.Y) / timeChange.TotalMilliseconds;

            // On a handler's first reading the reference time is DateTime.MinValue, so the elapsed
            // time far exceeds 100 ms, the velocity comes out near zero and the reference is reset
            // here.
            if (timeChange > notMovingTimeLimit || (this.horizontalVelocity != 0 && Math.Sign(movementChange.X) != Math.Sign(this.horizontalVelocity)) || (this.verticalVelocity != 0 && Math.Sign(movementChange.Y) != Math.Sign(this.verticalVelocity)))
            {
                //The distance is greater than the threshold or there is sudden change in the swipe direction, so we reset the initial point to this one
                this.initialVelocityTouchPoint = point;
                this.previousVelocityMeasure = DateTime.Now;
            }
        }

        private void TouchScrollInertiaTimer_Tick(object sender, EventArgs e)
        {
            if (this.inertiaStarted)
            {
                //This is the first tick, so all previous changes, if any, have been applied, and we should reasign originalScrollPoint to the last point the control was on
                this.GetOriginalScrollOffset();
                this.inertiaStarted = false;
            }

            // Time since momentum began, not since the last tick, because lastInertiaTimeFrame is
            // not advanced on each tick.
            double frameTime = (DateTime.Now - this.lastInertiaTimeFrame).TotalMilliseconds;
            int acceleration = 600;
            int deceleration = 750;
            double OffsetThreshold = 10;

            // Fraction of the total glide still ahead, exp(-t / 750), which is about 0.37 at 750
            // ms.
            double velocityTimeRatio = Math.Exp(-frameTime / deceleration);

            if (Math.Abs(this.horizontalVelocity) > InertiaThreshold)
            {
                // The glide covers velocity * 600 in total, and the offset moves by the part
                // already covered. With a velocity of 1.5 the total is 900, and at 750 ms about
                // 569 has been covered, leaving about 331.
                double totalChange_X = this.horizontalVelocity * acceleration;
                double scrollChange_X = totalChange_X * velocityTimeRatio;

                double dragChange_X = totalChange_X - scrollChange_X;

                // Once less than 10 remains, the axis stops after this tick's scroll; for a total
                // of 900 that happens after about 750 * ln(90), roughly 3375 ms.
                if (Math.Abs(scrollChange_X) < OffsetThreshold)
                {
                    this.horizontalVelocity = 0;
                }

                if (this.touchableElement.CanHorizontallyScroll)
                {
                    this.touchableElement.ScrollToHorizontalOffset(this.originalHorizontalOffset + dragChange_X);

                    // Momentum also ends when the offset lands exactly on 0 or on the extent
                    // width.
                    if (this.touchableElement.HorizontalOffset == this.touchableElement.ExtentWidth || this.touchableElement.HorizontalOffset == 0)
                    {
                        //We've reached the boundary
                        this.horizontalVelocity = 0;
                    }
                }
            }
            else
            {
                this.horizontalVelocity = 0;
            }

            if (Math.Abs(this.verticalVelocity) > InertiaThreshold)
            {
                double totalChange_Y = this.verticalVelocity * acceleration;
                double scrollChange_Y = totalChange_Y * velocityTimeRatio;
                double dragChange_Y = totalChange_Y - scrollChange_Y;

                if (Math.Abs(scrollChange_Y) < OffsetThreshold)
                {
                    this.verticalVelocity = 0;
                }

                if (this.touchableElement.CanVerticallyScroll)
                {
                    this.touchableElement.ScrollToVerticalOffset(this.originalVerticalOffset + dragChange_Y);

                    if (this.touchableElement.VerticalOffset == this.touchableElement.ExtentHeight || this.touchableElement.VerticalOffset == 0)
                    {
                        //We've reached the boundary
                        this.verticalVelocity = 0;
                    }
                }
            }
            else
            {
                this.verticalVelocity = 0;
            }

            if (this.horizontalVelocity == 0 && this.verticalVelocity == 0)
            {
                this.touchScrollInertiaTimer.Stop();
                this.touchableElement.FinishScroll();
            }
        }
    }
}
