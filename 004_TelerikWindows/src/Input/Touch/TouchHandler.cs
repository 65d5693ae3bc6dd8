/*
 * Routes raw touch down, move and up events for one touchable element to tap, swipe and pinch
 * gesture handlers through a small state machine kept in touchState. Touch down resets the state
 * to Unknown and starts a tap. The first distinct move then picks Tap, Swipe, Pinch or TapAndHold
 * from the element's capability flags and the tap handler's checks, and later moves are routed by
 * that state. Pinch can take over from tap or swipe and can fall back to tap. Touch up finishes
 * whichever gesture is active and always returns the state to Unknown. Each Register helper
 * returns false when its handler is missing or the element lacks the matching capability, and that
 * result becomes args.Handled.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls.Input.Touch.HandlerArgs;
using Telerik.Windows.Input.Touch.GestureHandlers;

namespace Telerik.Windows.Input.Touch
{
    /// <summary>
    /// Represents touch handler.
    /// </summary>
    internal class TouchHandler : TouchHandlerBase
    {
        /// <summary>
        /// Always created in the constructor. Unlike the pinch and swipe handlers it cannot be
        /// replaced, so tap, tap-and-move and tap-and-hold detection always go through it.
        /// </summary>
        private readonly TapGestureHandler tapHandler;

        /// <summary>
        /// The last primary point seen. Moves that repeat it are dropped early, and it is reset on
        /// touch down.
        /// </summary>
        private Point lastTouchPoint;

        /// <summary>
        /// The gesture chosen for the current contact. It starts as Unknown on each touch down and
        /// returns to Unknown on each touch up.
        /// </summary>
        private TouchHandlingStates touchState;

        /// <summary>
        /// Initializes a new instance of the <see cref="TouchHandler"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="touchElement">The touchElement.</param>
        public TouchHandler(TouchHandlersController controller, ITouchableElement touchElement)
            :base(controller, touchElement)
        {
            // Both handlers are public and settable, and a subclass may set either to null. Every
            // use therefore checks for null first.
            this.PinchHandler = new PinchToZoomHandler(TouchableElement);
            this.SwipeHandler = new SwipeToScrollHandler(TouchableElement);
            this.tapHandler = new TapGestureHandler(TouchableElement);
        }
        /// <summary>
        /// Gets or sets the pinch handler.
        /// </summary>
        /// <value>The pinch handler.</value>
        public IPinchGestureHandler PinchHandler { get; set; }

        /// <summary>
        /// Gets or sets the swipe handler.
        /// </summary>
        /// <value>The swipe handler.</value>
        public ISwipeGestureHandler SwipeHandler { get; set; }

        /// <summary>
        /// Gets a value indicating whether this handler has swipe gesture handler.
        /// </summary>
        /// <value><c>true</c> if this handler has swipe gesture handler; otherwise, <c>false</c>.</value>
        public bool CanScroll
        {
            get
            {
                // Reflects only the element's scroll flags. Whether a swipe handler exists is
                // checked separately in RegisterSwipe, RegisterSwipeFinish and CancelSwipe.
                return this.TouchableElement.CanHorizontallyScroll || this.TouchableElement.CanVerticallyScroll;
            }
        }

        /// <summary>
        /// Gets the name of the handler.
        /// </summary>
        public override string Name
        {
            get
            {
                return DefaultTouchHandlers.DefaultTouchHandler;
            }
        }

        /// <summary>
        /// Registers the touch down.
        /// </summary>
        /// <param name="args">The <see cref="Telerik.Windows.Controls.Input.Touch.HandlerArgs.TouchHandlerArgs"/> instance containing the event data.</param>
        public override void RegisterTouchDown(TouchHandlerArgs args)
        {
            // A touch that starts outside the element is not claimed, and touchState is left
            // unchanged.
            if (!this.IsTouchInsideHandler(args.PrimaryTouchPoint))
            {
                return;
            }

            this.touchState = TouchHandlingStates.Unknown;
            
            this.lastTouchPoint = args.PrimaryTouchPoint;

            // Any swipe left from an earlier contact is cancelled before the new tap begins, so
            // the swipe handler starts fresh.
            this.CancelSwipe();
            this.RegisterTapDown(args.PrimaryTouchPoint);

            args.Handled = true;
        }

        /// <summary>
        /// Registers the touch move.
        /// </summary>
        /// <param name="args">The <see cref="Telerik.Windows.Controls.Input.Touch.HandlerArgs.TouchHandlerArgs"/> instance containing the event data.</param>
        public override void RegisterTouchMove(TouchHandlerArgs args)
        {
            // We ignore equal touch moves (we get these scenarios from the SL ITouchService: Move - 1000, 1000; Move - 1000, 1000; etc.)
            if (this.lastTouchPoint == args.PrimaryTouchPoint)
            {
                args.Handled = true;
                return;
            }

            this.lastTouchPoint = args.PrimaryTouchPoint;

            // Routes each new point according to the gesture already chosen. Only the Unknown
            // state decides which gesture the contact becomes.
            switch (this.touchState)
            {
                case TouchHandlingStates.Pinch:
                    if (!this.IsPinchGesture(args.TouchPoints))
                    {
                        // when the second touch is removed from the handler the first finger becomes a tap
                        // but the down event was fired for the second touch and there is no down for the first
                        this.lastTouchPoint = args.PrimaryTouchPoint;

                        this.RegisterPinchFinish();
                        this.CancelSwipe();

                        // The remaining finger restarts as a tap, and the state goes back to
                        // Unknown so the next move can classify the gesture again.
                        args.Handled = this.RegisterTapDown(args.PrimaryTouchPoint);

                        this.touchState = TouchHandlingStates.Unknown;
                    }
                    else
                    {
                        args.Handled = this.RegisterPinchDistanceChanged(args.TouchPoints);
                    }
                    break;

                case TouchHandlingStates.Tap:
                    if (!this.IsPinchGesture(args.TouchPoints))
                    {
                        args.Handled = this.RegisterTapMove(args.PrimaryTouchPoint);
                    }
                    else
                    {
                        // A second finger during a tap ends the tap before the pinch begins.
                        this.RegisterTapUp(args.PrimaryTouchPoint);
                        args.Handled = this.RegisterPinchStart(args.TouchPoints);
                        this.touchState = TouchHandlingStates.Pinch;
                    }
                    break;

                case TouchHandlingStates.Unknown:
                    if (this.IsPinchGesture(args.TouchPoints))
                    {
                        args.Handled = this.RegisterPinchStart(args.TouchPoints);
                        this.touchState = TouchHandlingStates.Pinch;
                    }
                    else if ((!this.CanScroll && this.TouchableElement.HandleTapAndMove) || this.IsTapAndMove())
                    {
                        args.Handled = true;
                        this.touchState = TouchHandlingStates.Tap;
                    }
                    else if (this.CanScroll)
                    {
                        this.touchState = TouchHandlingStates.Swipe;
                        args.Handled = this.RegisterSwipe(args.PrimaryTouchPoint);
                    }
                    else if (IsTapAndHold())
                    {
                        this.touchState = TouchHandlingStates.TapAndHold;
                        args.Handled = true;
                    }
                    // The tap indicator shown on touch down is hidden once the first move has been
                    // classified, whatever gesture was chosen.
                    this.HideIndicator();
                    break;

                case TouchHandlingStates.Swipe:
                    if (this.IsPinchGesture(args.TouchPoints))
                    {
                        args.Handled = this.RegisterPinchStart(args.TouchPoints);
                        this.touchState = TouchHandlingStates.Pinch;
                        break;
                    }

                    if (this.CanScroll)
                    {
                        args.Handled = this.RegisterSwipe(args.PrimaryTouchPoint);
                    }
                    break;
                case TouchHandlingStates.TapAndHold:
                    // After a tap-and-hold, moves are ignored until touch up.
                    break;
            }
        }

        /// <summary>
        /// Registers the touch up.
        /// </summary>
        /// <param name="args">The <see cref="Telerik.Windows.Controls.Input.Touch.HandlerArgs.TouchHandlerArgs"/> instance containing the event data.</param>
        public override void RegisterTouchUp(TouchHandlerArgs args)
        {
            // handle touch up and touch down with no move
            switch (this.touchState)
            {
                // Unknown is included because a touch down followed by touch up without any move
                // is a plain tap.
                case TouchHandlingStates.Tap:
                case TouchHandlingStates.TapAndHold:
                case TouchHandlingStates.Unknown:
                    if (this.TouchableElement.HandleTap || this.TouchableElement.HandleTapAndHold)
                    {
                        this.RegisterTapUp(args.PrimaryTouchPoint);
                        args.Handled = true;
                    }
                    break;
                case TouchHandlingStates.Swipe:
                    if (this.CanScroll)
                    {
                        this.RegisterSwipeFinish(args.PrimaryTouchPoint);
                        args.Handled = true;
                    }
                    break;
                case TouchHandlingStates.Pinch:
                    if (this.TouchableElement.CanScale)
                    {
                        this.RegisterPinchFinish();
                        args.Handled = true;
                    }
                    break;
            }
            // Reset in every case, including a touch up that arrives without a preceding down.
            this.touchState = TouchHandlingStates.Unknown;
        }

        /// <summary>
        /// Component-wise difference point1 - point2. For example, (5,7) - (2,3) gives (3,4).
        /// </summary>
        internal static Point SubstractPoints(Point point1, Point point2)
        {
            var newPoint = new Point();
            newPoint.X = point1.X - point2.X;
            newPoint.Y = point1.Y - point2.Y;
            return newPoint;
        }

        /// <summary>
        /// Virtual so subclasses can use their own hit area. By default it defers to the element's
        /// IsTouchInside.
        /// </summary>
        protected virtual bool IsTouchInsideHandler(Point touchPoint)
        {
            return this.TouchableElement.IsTouchInside(touchPoint);
        }

        private bool IsPinchGesture(TouchPoint[] points)
        {
            if (!this.TouchableElement.CanScale)
            {
                return false;
            }
            // True for two or more touch points, and only when the element can scale.
            return points.Length > 1.5;
        }

        private bool RegisterPinchDistanceChanged(TouchPoint[] points)
        {
            if (this.PinchHandler == null || points.Length < 2 || !this.TouchableElement.CanScale)
            {
                return false;
            }
            this.PinchHandler.PinchDistanceChanged(points);
            return true;
        }

        private bool RegisterPinchFinish()
        {
            if (this.PinchHandler == null || !this.TouchableElement.CanScale)
            {
                return false;
            }
            this.PinchHandler.PinchFinished();
            return true;
        }

        private bool IsTapAndMove()
        {
            if (!this.TouchableElement.HandleTapAndMove)
            {
                return false;
            }

            return this.tapHandler.IsTapAndMove();
        }

        private bool IsTapAndHold()
        {
            if (!this.TouchableElement.HandleTapAndHold)
            {
                return false;
            }

            return this.tapHandler.IsTapAndHold();
        }

        /// <summary>
        /// Shows the tap indicator as well as recording the tap down. The indicator stays until
        /// HideIndicator runs on the first classified move.
        /// </summary>
        private bool RegisterTapDown(Point point)
        {
            if (!this.TouchableElement.HandleTap && !this.TouchableElement.HandleTapAndHold)
            {
                return false;
            }

            this.tapHandler.ShowIndicator();
            this.tapHandler.TapDown(point);
            return true;
        }

        private bool RegisterTapMove(Point point)
        {
            // Tap moves need HandleTap. A tap-and-hold-only element does not track movement.
            if (!this.TouchableElement.HandleTap)
            {
                return false;
            }

            this.tapHandler.TapMove(point);
            return true;
        }

        private bool RegisterTapUp(Point point)
        {
            if (!this.TouchableElement.HandleTap && !this.TouchableElement.HandleTapAndHold)
            {
                return false;
            }

            this.tapHandler.TapUp(point);
            return true;
        }

        private void HideIndicator()
        {
            if (!this.TouchableElement.HandleTap && !this.TouchableElement.HandleTapAndHold)
            {
                return;
            }

            this.tapHandler.HideIndicator();
        }

        /// <summary>
        /// The return value becomes args.Handled, so an element that cannot scroll leaves the move
        /// unhandled.
        /// </summary>
        private bool RegisterSwipe(Point point)
        {
            if (this.SwipeHandler == null || !this.CanScroll)
            {
                return false;
            }
            this.SwipeHandler.RegisterSwipe(point);
            return true;
        }

        private bool RegisterSwipeFinish(Point point)
        {
            if (this.SwipeHandler == null || !this.CanScroll)
            {
                return false;
            }
            this.SwipeHandler.SwipeFinished(point);
            return true;
        }

        private void CancelSwipe()
        {
            if (this.SwipeHandler == null || !this.CanScroll)
            {
                return;
            }
            this.SwipeHandler.CancelSwipe();
        }

        private bool RegisterPinchStart(TouchPoint[] points)
        {
            // A pinch needs at least two points, a pinch handler and an element that can scale.
            // Otherwise the move is reported as unhandled.
            if (this.PinchHandler == null || points.Length < 2 || !this.TouchableElement.CanScale)
            {
                return false;
            }
            this.PinchHandler.PinchStarted(points);
            return true;
        }

        /// <summary>
        /// The possible values of touchState. Unknown is the state after touch down and after touch
        /// up, before the first move is classified.
        /// </summary>
        internal enum TouchHandlingStates
        {
            Unknown,
            Tap,
            TapAndHold,
            Swipe,
            Pinch
        }
    }
}
