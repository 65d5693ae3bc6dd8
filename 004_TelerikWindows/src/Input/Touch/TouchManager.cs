/*
 * Holds process-wide touch settings and state. These are the move threshold, the set of type names
 * treated as not touch hit-test visible, the currently captured touchable element, and an attached
 * property that overrides the type rule for one element. ShouldHandleTouch applies the attached
 * property and the type set to the element under the touch and to each of its ancestors, to decide
 * whether touch input is processed.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Input.Touch
{
    public static class TouchManager
    {
        /// <summary>
        /// Distance that a move must strictly exceed to count as movement.
        /// </summary>
        private const double DefaultTouchMoveThreshold = 10;

        /// <summary>
        /// At most one captured element at a time; CaptureTouch replaces it and ReleaseTouchCapture
        /// clears it.
        /// </summary>
        private static ITouchableElement capturedTouchableElement;

        private static readonly TouchHitTestInvisibleTypesCollection touchHitTestInvisibleTypes;

        static TouchManager()
        {
            touchHitTestInvisibleTypes = new TouchHitTestInvisibleTypesCollection();
            TouchMoveThreshold = DefaultTouchMoveThreshold;
        }

        /// <summary>
        /// Null means no override, so the type set decides; true or false overrides it for that one
        /// element.
        /// </summary>
        public static readonly DependencyProperty IsTouchHitTestVisibleProperty =
            DependencyProperty.RegisterAttached(
                "IsTouchHitTestVisible",
                typeof(bool?),
                typeof(TouchManager),
                new PropertyMetadata(null));

        public static bool? GetIsTouchHitTestVisible(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsTouchHitTestVisibleProperty);
        }

        /// <summary>
        /// Takes a bool, so this setter can set an override but cannot restore null.
        /// </summary>
        public static void SetIsTouchHitTestVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsTouchHitTestVisibleProperty, value);
        }

        public static TouchHitTestInvisibleTypesCollection TouchHitTestInvisibleTypes
        {
            get
            {
                return touchHitTestInvisibleTypes;
            }
        }

        public static double TouchMoveThreshold { get; set; }

        internal static bool SuspendTouchUntilTouchUp { get; set; }

        internal static ITouchableElement CapturedTouchableElement
        {
            get
            {
                return capturedTouchableElement;
            }
        }

        internal static double GetDistance(Point point1, Point point2)
        {
            // Euclidean distance, for example (0, 0) to (6, 8) gives 10.
            return Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2));
        }

        internal static void CaptureTouch(ITouchableElement touchableElement)
        {
            capturedTouchableElement = touchableElement;
        }

        internal static bool IsValidTouchMove(Point initialPoint, Point currentPoint)
        {
            // Strict comparison: with the default threshold of 10, a move from (0, 0) to (6, 8) is
            // exactly 10 and does not count, while one to (6, 9) does.
            return TouchMoveThreshold < GetDistance(initialPoint, currentPoint);
        }

        internal static bool ShouldHandleTouch(UIElement directlyOver)
        {
            if (directlyOver == null)
            {
                // With no element under the touch, nothing can block it.
                return true;
            }

            var directlyOverIsTouchHitTestVisible = GetIsTouchHitTestVisible(directlyOver);
            // An explicit false always blocks. An explicit true exempts this element even if its
            // type is registered, but ancestors are still checked.
            if (directlyOverIsTouchHitTestVisible == false || (directlyOverIsTouchHitTestVisible == null && touchHitTestInvisibleTypes.Contains(directlyOver.GetType())))
            {
                return false;
            }

            // Each ancestor is tested by the same rule. An explicit true on the element does not
            // help once any ancestor is set to false, or is a registered type with no override.
            foreach (var parent in directlyOver.GetParents())
            {
                directlyOverIsTouchHitTestVisible = GetIsTouchHitTestVisible(parent);
                if (directlyOverIsTouchHitTestVisible == false || (directlyOverIsTouchHitTestVisible == null && touchHitTestInvisibleTypes.Contains(parent.GetType())))
                {
                    return false;
                }
            }

            return true;
        }

        internal static void ReleaseTouchCapture()
        {
            capturedTouchableElement = null;
        }

        internal static TouchHandlersController RegisterTouchableElement(ITouchableElement element)
        {
            return TouchHandlersController.CreateTouchHandlersControllerWithDefaultHandlers(element);
        }
    }
}
