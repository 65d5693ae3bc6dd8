/*
 * Turns a primary touch sequence into a tap-and-move drag through a TapGestureHandler. A touch
 * down inside the element starts in the Unknown state and may show the tap indicator. Moves switch
 * to Drag once the tap handler reports tap-and-move, and touch up finishes the gesture and resets
 * the state. Events are marked handled only at the steps this handler takes over. Each tap step is
 * gated by the element's HandleTap and HandleTapAndHold flags: with HandleTap off the state never
 * reaches Drag, and with both off the indicator is never shown.
 */
using System.Windows;
using Telerik.Windows.Input.Touch.GestureHandlers;

namespace Telerik.Windows.Input.Touch
{
    internal class TouchDragHandler : TouchHandlerBase
    {
        /// <summary>
        /// Single tap tracker built over the same touchable element; every tap step goes through
        /// it.
        /// </summary>
        private readonly TapGestureHandler tapHandler;
        
        /// <summary>
        /// Primary point of the last down or processed move, used to drop moves that report an
        /// unchanged position.
        /// </summary>
        private Point lastTouchPoint;
        
        /// <summary>
        /// Unknown until tap-and-move is recognized, then Drag; set back to Unknown on each
        /// accepted touch down and on every touch up.
        /// </summary>
        private TouchHandlingStates touchState;

        internal enum TouchHandlingStates
        {
            Unknown,

            Drag
        }

        public TouchDragHandler(TouchHandlersController controller, ITouchableElement touchElement)
            : base(controller, touchElement)
        {
            this.tapHandler = new TapGestureHandler(this.TouchableElement);
        }

        public override string Name
        {
            get
            {
                return DefaultTouchHandlers.TouchDragHandler;
            }
        }

        public override void RegisterTouchDown(Controls.Input.Touch.HandlerArgs.TouchHandlerArgs args)
        {
            // Touches outside the element leave the state as it was and the event unhandled.
            if (!this.IsTouchInsideHandler(args.PrimaryTouchPoint))
            {
                return;
            }

            // Starts recognition afresh for this touch. The down event is marked handled whether
            // or not the tap indicator was shown.
            this.touchState = TouchHandlingStates.Unknown;
            this.lastTouchPoint = args.PrimaryTouchPoint;
            this.RegisterTapDown(args.PrimaryTouchPoint);

            args.Handled = true;
        }

        public override void RegisterTouchMove(Controls.Input.Touch.HandlerArgs.TouchHandlerArgs args)
        {
            // A move to exactly the same point is swallowed without running the state machine.
            if (this.lastTouchPoint == args.PrimaryTouchPoint)
            {
                args.Handled = true;
                return;
            }

            this.lastTouchPoint = args.PrimaryTouchPoint;
            switch (this.touchState)
            {
                case TouchHandlingStates.Unknown:
                    // Enters Drag only when HandleTap is on and the tap handler reports
                    // tap-and-move; otherwise the state stays Unknown and the event stays
                    // unhandled.
                    if (this.IsTapAndMove())
                    {
                        this.touchState = TouchHandlingStates.Drag;
                        args.Handled = true;                       
                    }

                    // Runs for every move processed in Unknown, including the one that enters
                    // Drag, so the indicator disappears once the finger moves.
                    this.HideIndicator();
                    break;

                case TouchHandlingStates.Drag:
                    if (this.TouchableElement.HandleTap)
                    {
                        // With HandleTap on, RegisterTapMove forwards the point and returns true,
                        // so the move is marked handled.
                        args.Handled = this.RegisterTapMove(args.PrimaryTouchPoint);
                    }
                    break;
            }
        }

        public override void RegisterTouchUp(Controls.Input.Touch.HandlerArgs.TouchHandlerArgs args)
        {
            switch (this.touchState)
            {
                case TouchHandlingStates.Unknown:
                    this.HideIndicator();
                    break;

                case TouchHandlingStates.Drag:
                    if (this.TouchableElement.HandleTap)
                    {
                        // Tap up is forwarded only for an ended drag; in Unknown the touch just
                        // hides the indicator.
                        this.RegisterTapUp(args.PrimaryTouchPoint);
                        args.Handled = true;
                    }

                    break;
            }

            // Reset in every case, so the next touch sequence starts in Unknown.
            this.touchState = TouchHandlingStates.Unknown;
        }

        /// <summary>
        /// Component-wise difference, for example (5, 8) minus (2, 3) gives (3, 5).
        /// </summary>
        internal static Point SubstractPoints(Point point1, Point point2)
        {
            return new Point { X = point1.X - point2.X, Y = point1.Y - point2.Y };
        }

        /// <summary>
        /// Hit test applied on touch down; virtual so a derived handler can change the active area.
        /// </summary>
        protected virtual bool IsTouchInsideHandler(Point touchPoint)
        {
            return this.TouchableElement.IsTouchInside(touchPoint);
        }

        private bool IsTapAndMove()
        {
            if (!this.TouchableElement.HandleTap)
            {
                return false;
            }

            return this.tapHandler.IsTapAndMove();
        }

        private bool RegisterTapDown(Point point)
        {
            // Skipped when the element handles neither tap nor tap-and-hold; otherwise the
            // indicator is shown before the tap handler records the down point.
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
            if (!this.TouchableElement.HandleTap)
            {
                return false;
            }

            this.tapHandler.TapMove(point);
            return true;
        }

        private bool RegisterTapUp(Point point)
        {
            // Needs only one of the two flags, unlike tap move, which needs HandleTap.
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
    }
}
