/*
 * Holds three read-only names of touch handlers: a default handler, a tap handler and a touch-drag
 * handler.
 */
using Telerik.Windows;

namespace Telerik.Windows.Input.Touch
{
    internal static class DefaultTouchHandlers
    {
        public static readonly string DefaultTouchHandler = "DefaultTouchHandler";
        public static readonly string TapTouchHandler = "TapTouchHandler";
        public static readonly string TouchDragHandler = "TouchDragHandler";
    }
}
