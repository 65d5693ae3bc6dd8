/*
 * Lets XAML attach a touch behavior to an element. Setting Behavior registers a wrapper of the
 * element with TouchManager and keeps the returned controller in a private attached property, so a
 * later change can unregister it. The wrapper claims only taps, and only the tap-up reaches the
 * behavior's OnTap; CheckBoxTouchInputBehavior turns that tap into the check box's next state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Touch.Behaviors;

namespace Telerik.Windows.Input.Touch
{
    /// <summary>
    /// Attaches a touch input behavior to an element: the element's taps go to the behavior.
    /// </summary>
    public static class TouchInteraction
    {
        /// <summary>
        /// Typed as object, so any value can be set, but only a TouchInputBehavior gets a
        /// controller; any other value, null included, just removes the old one.
        /// </summary>
        public static readonly DependencyProperty BehaviorProperty =
            DependencyProperty.RegisterAttached("Behavior", typeof(object), typeof(TouchInteraction), new PropertyMetadata(null, OnBehaviorChanged));

        /// <summary>
        /// Private store of the controller returned at registration; it is needed to undo the
        /// registration when the behavior changes.
        /// </summary>
        private static readonly DependencyProperty ControllerProperty =
            DependencyProperty.RegisterAttached("Controller", typeof(TouchHandlersController), typeof(TouchInteraction), new PropertyMetadata(null));

        public static object GetBehavior(UIElement element)
        {
            return element.GetValue(BehaviorProperty);
        }

        public static void SetBehavior(UIElement element, object behavior)
        {
            element.SetValue(BehaviorProperty, behavior);
        }

        private static void OnBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
            {
                return;
            }

            // The old registration goes first, so changing the behavior does not leave the old
            // controller registered beside the new one.
            var controller = (TouchHandlersController)element.GetValue(ControllerProperty);
            if (controller != null)
            {
                controller.UnregisterTouchableElement();
                element.ClearValue(ControllerProperty);
            }

            var behavior = e.NewValue as TouchInputBehavior;
            if (behavior != null)
            {
                element.SetValue(ControllerProperty, TouchManager.RegisterTouchableElement(new BehaviorTouchElement(element, behavior)));
            }
        }

        /// <summary>
        /// Hands an element's taps to its behavior.
        /// </summary>
        private sealed class BehaviorTouchElement : TouchableElementBase
        {
            private readonly TouchInputBehavior behavior;

            /// <summary>
            /// The owner reaches the base as a WeakReference; TapUp reads Owner again and skips the
            /// behavior when it is null.
            /// </summary>
            public BehaviorTouchElement(UIElement owner, TouchInputBehavior behavior)
                : base(new WeakReference(owner))
            {
                this.behavior = behavior;
            }

            public override bool HandleTap { get { return true; } }

            public override bool HandleTapAndHold { get { return false; } }

            public override bool CanHorizontallyScroll { get { return false; } }

            public override bool CanVerticallyScroll { get { return false; } }

            public override bool CanScale { get { return false; } }

            /// <summary>
            /// Down and move do nothing; with HandleTap true and hold, scrolling and scaling all
            /// false, the tap-up is where the behavior acts.
            /// </summary>
            public override void TapDown(Point position, int taps)
            {
            }

            public override void TapMove(Point position)
            {
            }

            public override void TapUp(Point position)
            {
                UIElement owner = this.Owner;
                if (owner != null)
                {
                    this.behavior.OnTap(owner);
                }
            }
        }
    }
}

namespace Telerik.Windows.Touch.Behaviors
{
    /// <summary>
    /// Base of the behaviors that <see cref="Telerik.Windows.Input.Touch.TouchInteraction"/> attaches.
    /// </summary>
    public abstract class TouchInputBehavior
    {
        internal abstract void OnTap(UIElement element);
    }

    /// <summary>
    /// A tap toggles the check box, as a click does.
    /// </summary>
    public class CheckBoxTouchInputBehavior : TouchInputBehavior
    {
        internal override void OnTap(UIElement element)
        {
            var checkBox = element as CheckBox;
            if (checkBox == null || !checkBox.IsEnabled)
            {
                return;
            }

            // true goes to null when IsThreeState, else to false; null goes to false; false goes
            // to true. A three-state box thus runs true, null, false, true.
            if (checkBox.IsChecked == true)
            {
                checkBox.IsChecked = checkBox.IsThreeState ? (bool?)null : false;
            }
            else
            {
                checkBox.IsChecked = checkBox.IsChecked == null ? false : true;
            }
        }
    }
}
