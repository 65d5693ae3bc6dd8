/*
 * Lets an element raise the button Click routed event from touch when the attached
 * EnableClickOnTouch flag is true. Changing the flag rewires the element's TouchDown and TouchUp
 * handlers. Touch down captures the touch device, so the matching touch up still reaches the
 * element. Touch up raises Click only if the release point lies inside the element, then releases
 * capture. Both handlers mark their events handled.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.Controls.Buttons
{
    /// <summary>
    /// Provides attached behaviors for buttons.
    /// </summary>
    public static class ButtonBehaviors
    {
        /// <summary>
        /// Handle Touch attached property.
        /// </summary>
        public static readonly DependencyProperty EnableClickOnTouchProperty =
            DependencyProperty.RegisterAttached("EnableClickOnTouch", typeof(Boolean), typeof(ButtonBehaviors), new PropertyMetadata(false, OnHandleTouchChanged));

        /// <summary>
        /// Gets the HandleTouch value.
        /// </summary>
        public static Boolean GetEnableClickOnTouch(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(ButtonBehaviors.EnableClickOnTouchProperty);
        }

        /// <summary>
        /// Sets the HandleTouch value.
        /// </summary>
        public static void SetEnableClickOnTouch(DependencyObject obj, Boolean value)
        {
            obj.SetValue(ButtonBehaviors.EnableClickOnTouchProperty, value);
        }

        private static void OnHandleTouchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;


            // On an object that is not a FrameworkElement the value is stored but no handlers are
            // attached.
            if (element == null)
            {
                return;
            }

            // Detaching first keeps the handlers from being attached twice when true is set again;
            // removing a handler that is not attached does nothing.
            element.TouchDown -= OnTouchDown;
            element.TouchUp -= OnTouchUp;
            if ((Boolean)e.NewValue)
            {
                element.TouchDown += OnTouchDown;
                element.TouchUp += OnTouchUp;
            }
        }

        private static void OnTouchDown(object sender, TouchEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }
           
            element.CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }

        private static void OnTouchUp(object sender, TouchEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            var point = e.GetTouchPoint(element);
            // Bounds are in element coordinates, so a 100x30 element released at (120, 10) raises
            // no Click.
            var rect = new Rect(new Point(0, 0), element.RenderSize);
            if (rect.Contains(point.Position))
            {
                element.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }   
                    
            // Capture is released whether or not Click was raised.
            element.ReleaseTouchCapture(e.TouchDevice);
            e.Handled = true;
        }
    }
}
