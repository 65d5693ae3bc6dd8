using System;
using System.Windows;
using System.Windows.Threading;

namespace Telerik.Windows.Input.Touch.GestureHandlers
{
    /// <summary>
    /// Tells a tap, a tap-and-move and a tap-and-hold apart by how long the finger stays down,
    /// passes the taps on to the element and shows the <see cref="TouchIndicator"/> while it waits.
    /// </summary>
    internal class TapGestureHandler
    {
        /// <summary>
        /// A finger that stays down this long before it moves drags (tap-and-move); the
        /// indicator starts its inner arc at the same time.
        /// </summary>
        internal static readonly TimeSpan TapAndMoveTime = TimeSpan.FromMilliseconds(TouchIndicator.PlayAnimationDelay);

        /// <summary>
        /// A finger that stays down this long without moving is a tap-and-hold: the indicator's
        /// outer arc has closed by then.
        /// </summary>
        internal static readonly TimeSpan TapAndHoldTime = TimeSpan.FromMilliseconds(400 + TouchIndicator.OuterAnimationDuration);

        private readonly ITouchableElement touchableElement;
        private TouchIndicator indicator;
        private DispatcherTimer holdTimer;
        private bool showIndicator;
        private bool isDown;
        private bool isHeld;
        private DateTime downTime;
        private Point downPoint;

        public TapGestureHandler(ITouchableElement touchableElement)
        {
            this.touchableElement = touchableElement;
        }

        public bool IsTapAndMove()
        {
            return this.isDown && !this.isHeld && DateTime.Now - this.downTime >= TapAndMoveTime;
        }

        public bool IsTapAndHold()
        {
            return this.isDown && (this.isHeld || DateTime.Now - this.downTime >= TapAndHoldTime);
        }

        /// <summary>
        /// Asks for the indicator at the next tap-down.
        /// </summary>
        public void ShowIndicator()
        {
            this.showIndicator = true;
        }

        public void HideIndicator()
        {
            this.showIndicator = false;
            if (this.indicator != null)
            {
                this.indicator.HidePopup();
            }
        }

        public void TapDown(Point point)
        {
            this.isDown = true;
            this.isHeld = false;
            this.downTime = DateTime.Now;
            this.downPoint = point;
            this.touchableElement.TapDown(point);

            if (this.touchableElement.HandleTapAndHold)
            {
                this.StartHoldTimer();
            }

            UIElement owner = this.touchableElement.Owner;
            if (this.showIndicator && owner != null)
            {
                if (this.indicator == null)
                {
                    this.indicator = new TouchIndicator();
                }

                this.indicator.ShowPopup(owner, point);
                this.indicator.ShowIndicator(this.touchableElement.HandleTapAndMove, this.touchableElement.HandleTapAndHold);
            }
        }

        public void TapMove(Point point)
        {
            this.StopHoldTimer();
            this.touchableElement.TapMove(point);
        }

        public void TapUp(Point point)
        {
            this.StopHoldTimer();
            this.HideIndicator();
            this.isDown = false;
            this.touchableElement.TapUp(point);
        }

        private void StartHoldTimer()
        {
            this.StopHoldTimer();
            this.holdTimer = new DispatcherTimer { Interval = TapAndHoldTime };
            this.holdTimer.Tick += this.OnHoldTimerTick;
            this.holdTimer.Start();
        }

        private void StopHoldTimer()
        {
            if (this.holdTimer != null)
            {
                this.holdTimer.Stop();
                this.holdTimer.Tick -= this.OnHoldTimerTick;
                this.holdTimer = null;
            }
        }

        private void OnHoldTimerTick(object sender, EventArgs e)
        {
            this.StopHoldTimer();
            if (this.isDown)
            {
                this.isHeld = true;
                this.touchableElement.TapAndHold(this.downPoint);
            }
        }
    }
}
