using System.Windows;
using Telerik.Windows.Input.Touch;
using Telerik.Windows.Input.Touch.GestureHandlers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents TilesPanel touch handler.
    /// Custom touch handler that enables Drag and Drop as well as TapUp handling.
    /// </summary>
    internal class TilesTouchHandler : TouchHandler
    {
        /// <summary>
        /// Initializes a new instance of the TilesTouchHandler class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="touchElement">The touchElement.</param>
        public TilesTouchHandler(TouchHandlersController controller, ITouchableElement touchElement)
            : base(controller, touchElement)
        {
            // The tile swipe handler adds vertical swipes and drag-and-drop. Pinch is disabled by
            // nulling its handler, so every pinch helper returns false.
            this.SwipeHandler = new TilesSwipeHandler(touchElement);
            this.PinchHandler = null;
        }


        /// <summary>
        /// Registers the touch up.
        /// </summary>
        /// <param name="args">The <see cref="Telerik.Windows.Controls.Input.Touch.HandlerArgs.TouchHandlerArgs"/> instance containing the event data.</param>
        public override void RegisterTouchUp(Telerik.Windows.Controls.Input.Touch.HandlerArgs.TouchHandlerArgs args)
        {
            base.RegisterTouchUp(args);

            // The element gets TapUp after every touch up, whatever the gesture was, and after the
            // base has reset the state.
            this.TouchableElement.TapUp(args.PrimaryTouchPoint);
        }
    }
}
