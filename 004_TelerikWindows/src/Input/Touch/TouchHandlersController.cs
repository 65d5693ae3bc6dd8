/*
 * Routes WPF touch events from an element's owner to a stack of touch handlers, and keeps the
 * active touch points keyed by device id. On touch down the handlers are offered the gesture in
 * order until one sets Handled. That handler is remembered and alone receives the later move and
 * up events until it stops handling them or the last finger lifts. Alongside this, the controller
 * takes the global TouchManager capture and captures the touch device on the owner. If a move or
 * up arrives with no element holding the global capture, a simulated touch down is sent first. On
 * Windows 8 it also swallows the preview mouse events that follow a handled touch down.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Input.Touch.HandlerArgs;

namespace Telerik.Windows.Input.Touch
{
    internal class TouchHandlersController
    {
        /// <summary>
        /// Current touch points keyed by TouchDevice.Id. The whole dictionary is cleared whenever
        /// device capture is released.
        /// </summary>
        private Dictionary<int, TouchPoint> touchPoints;
        private ITouchableElement touchableElement;
        /// <summary>
        /// The handler that claimed the current gesture, or null when none holds it.
        /// </summary>
        private ITouchHandler captureTouchHandler;
        /// <summary>
        /// Position of the last accepted touch down, used by TouchManager to judge whether a move
        /// counts.
        /// </summary>
        private Point lastTouchPoint;
        /// <summary>
        /// Set from the result of the touch down. While it is true, the Windows 8 preview mouse
        /// handlers mark mouse events as handled.
        /// </summary>
        private bool handleMouseEvents;

        /// <summary>
        /// Private, so instances come only from the factories, which also wire up the owner's
        /// events.
        /// </summary>
        private TouchHandlersController()
        {
            this.Handlers = new TouchHandlersStack();
        }

        /// <summary>
        /// Gets the stack with the available touch handlers.
        /// </summary>
        internal TouchHandlersStack Handlers { get; set; }

        /// <summary>
        /// Create TouchHandlersController without default handlers
        /// </summary>
        /// <param name="touchableElement">The element that will use the TouchHandlersStack.</param>
        public static TouchHandlersController CreateTouchHandlersController(ITouchableElement touchableElement)
        {
            TouchHandlersController controller = new TouchHandlersController();
            controller.InitWpf(touchableElement);
            return controller;
        }

        /// <summary>
        /// Create TouchHandlersController with the default handlers.
        /// </summary>
        public static TouchHandlersController CreateTouchHandlersControllerWithDefaultHandlers(ITouchableElement touchableElement)
        {
            TouchHandlersController controller = TouchHandlersController.CreateTouchHandlersController(touchableElement);
            controller.BuildDefaultHandlers(touchableElement);
            return controller;
        }

        /// <summary>
        /// Removes all events from the touchableElement.
        /// </summary>
        public void UnregisterTouchableElement()
        {     
            this.DetachTouchEvents(this.touchableElement.Owner);
        }

        internal void CaptureTouch(ITouchHandler handler)
        {
            this.captureTouchHandler = handler;
        }

        internal void ReleaseTouchCapture()
        {
            this.captureTouchHandler = null;
        }

        internal void RegisterTouchDown(Point point, TouchPoint[] touchPoints, bool isSimulated, out bool handled)
        {
            TouchHandlerArgs args = new TouchHandlerArgs(isSimulated);
            args.PrimaryTouchPoint = point;
            args.TouchPoints = touchPoints;

            // The handler already holding the gesture is asked first. If it declines, capture is
            // dropped and the same args go to the whole stack, the former holder included.
            if (this.captureTouchHandler != null)
            {
                this.captureTouchHandler.RegisterTouchDown(args);
                handled = args.Handled;

                if (args.Handled)
                {
                    return;
                }
                else
                {
                    this.ReleaseTouchCapture();
                }
            }

            // Handlers are tried in stack order. The first to set Handled takes the capture, and
            // the handlers after it are not called.
            foreach (ITouchHandler handler in this.Handlers)
            {
                handler.RegisterTouchDown(args);

                if (args.Handled)
                {
                    this.CaptureTouch(handler);
                    break;
                }
            }

            handled = args.Handled;
        }

        internal void RegisterTouchMove(Point point, TouchPoint[] touchPoints, out bool handled)
        {
            TouchHandlerArgs args = new TouchHandlerArgs()
            {
                PrimaryTouchPoint = point,
                TouchPoints = touchPoints,
            };

            // Moves go only to the holding handler. With no holder the move is reported as
            // unhandled.
            if (this.captureTouchHandler != null)
            {
                this.captureTouchHandler.RegisterTouchMove(args);

                if (!args.Handled)
                {
                    this.ReleaseTouchCapture();
                }
            }

            handled = args.Handled;
        }

        internal void RegisterTouchUp(Point point, TouchPoint[] touchPoints, out bool handled)
        {
            TouchHandlerArgs args = new TouchHandlerArgs()
            {
                PrimaryTouchPoint = point,
                TouchPoints = touchPoints,
            };

            this.captureTouchHandler?.RegisterTouchUp(args);

            // Capture is cleared after every up, whether or not the handler set Handled, so each
            // gesture starts fresh.
            this.ReleaseTouchCapture();

            handled = args.Handled;
        }

        private void BuildDefaultHandlers(ITouchableElement element)
        {
            this.Handlers.AddLast(new TouchHandler(this, element));
        }

        private void AttachTouchEvents(UIElement owner)
        {
            if (owner == null)
                return;

            owner.TouchDown += this.Owner_TouchDown;
            owner.TouchUp += this.Owner_TouchUp;
            owner.TouchMove += this.Owner_TouchMove;

            // The mouse hooks are added only on Windows 8, and DetachTouchEvents checks the same
            // condition, so attach and detach stay matched.
            if (ApplicationHelper.IsWindows8)
            {
                owner.PreviewMouseDown += Owner_PreviewMouseEvents;
                owner.PreviewMouseMove += Owner_PreviewMouseEvents;
                owner.PreviewMouseUp += Owner_PreviewMouseUpEvents;
            }
        }

        private void DetachTouchEvents(UIElement owner)
        {
            if (owner == null)
                return;

            owner.TouchDown -= this.Owner_TouchDown;
            owner.TouchUp -= this.Owner_TouchUp;
            owner.TouchMove -= this.Owner_TouchMove;

            if (ApplicationHelper.IsWindows8)
            {
                owner.PreviewMouseDown -= this.Owner_PreviewMouseEvents;
                owner.PreviewMouseMove -= this.Owner_PreviewMouseEvents;
                owner.PreviewMouseUp -= this.Owner_PreviewMouseUpEvents;
            }
        }

        private void InitWpf(ITouchableElement touchableElement)
        {
            this.touchableElement = touchableElement;
            this.touchPoints = new Dictionary<int, TouchPoint>();
            this.AttachTouchEvents(touchableElement.Owner);
            // Turns off stylus flicks and press-and-hold on the owner, so the platform does not
            // turn touch input on it into those system gestures.
            Stylus.SetIsFlicksEnabled(touchableElement.Owner, false);
            Stylus.SetIsPressAndHoldEnabled(touchableElement.Owner, false);
        }

        private bool ShouldHandleTouchEvent()
        {
            // Returns true when no element holds the global touch capture or this controller's
            // element holds it.
            return TouchManager.CapturedTouchableElement == null || object.ReferenceEquals(this.touchableElement, TouchManager.CapturedTouchableElement);
        }

        private void CaptureTouch(TouchEventArgs e)
        {
            // Both captures are needed: the global one makes other controllers'
            // ShouldHandleTouchEvent return false, and device capture keeps the owner receiving
            // this device's events.
            TouchManager.CaptureTouch(this.touchableElement);
            e.TouchDevice.Capture(this.touchableElement.Owner);
        }

        private void ReleaseTouchCapture(TouchEventArgs e)
        {
            // Clears all tracked points, not only this device's, and releases both the global and
            // the device capture.
            this.touchPoints.Clear();
            TouchManager.ReleaseTouchCapture();
            this.touchableElement.Owner.ReleaseTouchCapture(e.TouchDevice);
        }

        #region Events

        private void Owner_PreviewMouseEvents(object sender, MouseEventArgs e)
        {
            // Mouse down and move are swallowed while the flag is set.
            if (ApplicationHelper.IsWindows8 && this.handleMouseEvents)
            {
                e.Handled = true;
            }
        }

        private void Owner_PreviewMouseUpEvents(object sender, MouseEventArgs e)
        {
            if (ApplicationHelper.IsWindows8 && this.handleMouseEvents)
            {
                e.Handled = true;

                // The mouse up ends the suppressed mouse sequence, so the flag is cleared here.
                this.handleMouseEvents = false;
            }
        }

        private void Owner_TouchDown(object sender, TouchEventArgs e)
        {
            this.handleMouseEvents = false;

            // A touch that starts inside a popup other than the owner's own popup is ignored, and
            // any capture is released.
            if (!this.IsValidTouchTarget(e.OriginalSource as FrameworkElement))
            {
                this.ReleaseTouchCapture(e);
                return;
            }

            // When TouchManager rejects the source, SuspendTouchUntilTouchUp makes the following
            // moves and ups release capture and return. The next touch down sets the flag again.
            bool shouldHandleTouch = TouchManager.ShouldHandleTouch(e.OriginalSource as UIElement);
            TouchManager.SuspendTouchUntilTouchUp = !shouldHandleTouch;

            if (!shouldHandleTouch)
            {
                this.ReleaseTouchCapture(e);
                return;
            }

            // Stored before dispatch, so later moves are measured from this touch-down position.
            lastTouchPoint = e.GetTouchPoint(this.touchableElement.Owner).Position;

            bool handled = false;

            // Only the first finger starts a gesture. An extra finger is marked handled but is not
            // sent as a down; its points enter the dictionary on its first move.
            if (this.touchPoints.Count == 0)
            {
                this.touchPoints[e.TouchDevice.Id] = e.GetTouchPoint(this.touchableElement.Owner);
                this.RegisterTouchDown(e.GetTouchPoint(this.touchableElement.Owner).Position, this.touchPoints.Values.ToArray(), false, out handled);

                if (handled)
                {

                    this.CaptureTouch(e);
                }
                else
                {
                    this.ReleaseTouchCapture(e);
                }

                e.Handled = handled;
            }
            else
            {
                e.Handled = true;
            }

            // Mouse suppression follows whether this touch down was handled.
            this.handleMouseEvents = e.Handled;
        }

        private void Owner_TouchMove(object sender, TouchEventArgs e)
        {
            if (TouchManager.SuspendTouchUntilTouchUp || !this.IsValidTouchTarget(e.OriginalSource as FrameworkElement))
            {
                this.ReleaseTouchCapture(e);
                return;
            }

            // A move that comes while another element holds the global capture, or that
            // TouchManager rejects against the touch-down point, is ignored without releasing
            // anything.
            if (!this.ShouldHandleTouchEvent() || !TouchManager.IsValidTouchMove(lastTouchPoint, e.GetTouchPoint(this.touchableElement.Owner).Position))
            {
                return;
            }

            TouchPoint pt = e.GetTouchPoint(this.touchableElement.Owner);

            // Each device's latest point replaces its previous one, so the array sent to handlers
            // has one point per finger.
            this.touchPoints[pt.TouchDevice.Id] = pt;

            bool handled;

            // With no global capture (for example, when the original down was not handled), a
            // simulated down is sent first, shifted by 0.001 on each axis. If no handler accepts
            // it, the move is left unhandled.
            if (TouchManager.CapturedTouchableElement == null)
            {
                Point touchDownPoint = pt.Position;
                touchDownPoint.X = touchDownPoint.X - 0.001d;
                touchDownPoint.Y = touchDownPoint.Y - 0.001d;

                this.RegisterTouchDown(touchDownPoint, this.touchPoints.Values.ToArray(), true, out handled);
                if (!handled)
                {
                    e.Handled = false;
                    return;
                }
                else
                {
                    this.CaptureTouch(e);
                }
            }

            // If the holding handler declines the move, capture and the tracked points are
            // released.
            this.RegisterTouchMove(pt.Position, this.touchPoints.Values.ToArray(), out handled);
            if (!handled)
            {
                this.ReleaseTouchCapture(e);
            }

            e.Handled = handled;
        }

        private void Owner_TouchUp(object sender, TouchEventArgs e)
        {
            if (TouchManager.SuspendTouchUntilTouchUp || !this.IsValidTouchTarget(e.OriginalSource as FrameworkElement))
            {
                this.ReleaseTouchCapture(e);
                return;
            }

            // The gesture ends only when the last tracked finger lifts; earlier ups just remove
            // their device.
            this.touchPoints.Remove(e.TouchDevice.Id);

            if (this.touchPoints.Count == 0)
            {
                bool handled;

                // As in TouchMove, a simulated down is sent first when no element holds the global
                // capture. If no handler accepts it, the up is left unhandled.
                if (TouchManager.CapturedTouchableElement == null)
                {
                    TouchPoint pt = e.GetTouchPoint(this.touchableElement.Owner);
                    Point touchDownPoint = pt.Position;
                    touchDownPoint.X = touchDownPoint.X - 0.001d;
                    touchDownPoint.Y = touchDownPoint.Y - 0.001d;

                    this.RegisterTouchDown(touchDownPoint, this.touchPoints.Values.ToArray(), true, out handled);
                    if (!handled)
                    {
                        e.Handled = false;
                        return;
                    }
                }

                // The dictionary is already empty at this point, so handlers receive an empty
                // TouchPoints array with the up.
                this.RegisterTouchUp(e.GetTouchPoint(this.touchableElement.Owner).Position, this.touchPoints.Values.ToArray(), out handled);

                e.Handled = handled;
                this.ReleaseTouchCapture(e);
            }
        }

        private bool IsValidTouchTarget(FrameworkElement originalSource)
        {
            if (originalSource != null)
            {
                // The nearest Popup containing the touched element, or the element itself if it is
                // a Popup.
                Popup popup = originalSource as Popup ?? originalSource.ParentOfType<Popup>();

                Popup touchableElementParentPopup = this.touchableElement.Owner as Popup ?? this.touchableElement.Owner.ParentOfType<Popup>();

                // Valid when the touch is outside any popup or inside the same popup as the owner,
                // compared by reference. A touch in an unrelated dropdown popup is therefore
                // rejected.
                return popup == null || popup == touchableElementParentPopup;
            }

            // A source that is not a FrameworkElement is always accepted.
            return true;
        }

        #endregion
    }
}
