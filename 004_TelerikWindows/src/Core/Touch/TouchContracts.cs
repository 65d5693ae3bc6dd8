using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls.Input.Touch.HandlerArgs;
using Telerik.Windows.Documents.Utils;

namespace Telerik.Windows.Documents.Utils
{
    /// <summary>
    /// An element of a <see cref="StackCollection{T}"/>, found by its name.
    /// </summary>
    internal interface IStackCollectionElement
    {
        string Name { get; }
    }

    /// <summary>
    /// An ordered collection in which <see cref="Add"/> puts an element on top (first enumerated)
    /// and <see cref="AddLast"/> at the bottom.
    /// </summary>
    internal class StackCollection<T> : IEnumerable<T> where T : IStackCollectionElement
    {
        private readonly List<T> items = new List<T>();

        public void Add(T element)
        {
            this.items.Insert(0, element);
        }

        public void AddLast(T element)
        {
            this.items.Add(element);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public T GetElementByName(string name)
        {
            return this.items.FirstOrDefault(e => e.Name == name);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // A copy, so a handler may change the collection while it is walked.
            return this.items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}

namespace Telerik.Windows.Controls.Input.Touch.HandlerArgs
{
    /// <summary>
    /// Base of the touch handler arguments.
    /// </summary>
    internal abstract class TouchHandlerArgsBase
    {
        protected TouchHandlerArgsBase()
        {
        }

        protected TouchHandlerArgsBase(bool isSimulated)
        {
            this.IsSimulated = isSimulated;
        }

        /// <summary>
        /// Gets or sets whether a handler took the touch.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets whether the touch was made up from a move or up that had no down of its own.
        /// </summary>
        public bool IsSimulated { get; private set; }
    }
}

namespace Telerik.Windows.Input.Touch
{
    /// <summary>
    /// What the touch framework needs from a touch target.
    /// </summary>
    internal interface ITouchableElement
    {
        UIElement Owner { get; }

        bool HandleTap { get; }

        bool HandleTapAndHold { get; }

        bool HandleTapAndMove { get; }

        bool CanHorizontallyScroll { get; }

        bool CanVerticallyScroll { get; }

        bool CanScale { get; }

        double ExtentHeight { get; }

        double ExtentWidth { get; }

        double HorizontalOffset { get; }

        double VerticalOffset { get; }

        Size ScaleFactor { get; set; }

        bool IsTouchInside(Point position);

        void TapDown(Point position);

        void TapMove(Point position);

        void TapUp(Point position);

        void TapAndHold(Point position);

        void StartScroll();

        void FinishScroll();

        void ScrollToHorizontalOffset(double offset);

        void ScrollToVerticalOffset(double offset);
    }

    /// <summary>
    /// A handler in a <see cref="TouchHandlersController"/>'s stack.
    /// </summary>
    internal interface ITouchHandler : IStackCollectionElement
    {
        void RegisterTouchDown(TouchHandlerArgs args);

        void RegisterTouchMove(TouchHandlerArgs args);

        void RegisterTouchUp(TouchHandlerArgs args);
    }

    /// <summary>
    /// Base of the touch handlers: the controller and the element they serve.
    /// </summary>
    internal abstract class TouchHandlerBase : ITouchHandler
    {
        protected TouchHandlerBase(TouchHandlersController controller, ITouchableElement touchableElement)
        {
            this.Controller = controller;
            this.TouchableElement = touchableElement;
        }

        public TouchHandlersController Controller { get; private set; }

        public ITouchableElement TouchableElement { get; private set; }

        public abstract string Name { get; }

        public abstract void RegisterTouchDown(TouchHandlerArgs args);

        public abstract void RegisterTouchMove(TouchHandlerArgs args);

        public abstract void RegisterTouchUp(TouchHandlerArgs args);
    }

    /// <summary>
    /// Handles a two-finger pinch.
    /// </summary>
    internal interface IPinchGestureHandler
    {
        void PinchStarted(TouchPoint[] points);

        void PinchDistanceChanged(TouchPoint[] points);

        void PinchFinished();
    }

    /// <summary>
    /// Handles a swipe that scrolls.
    /// </summary>
    internal interface ISwipeGestureHandler
    {
        void RegisterSwipe(Point point);

        void CancelSwipe();

        void SwipeFinished(Point point);
    }
}

namespace Telerik.Windows.Input.Touch.GestureHandlers
{
    /// <summary>
    /// Scales the element by the ratio of the current to the starting distance of the first two fingers.
    /// </summary>
    internal class PinchToZoomHandler : IPinchGestureHandler
    {
        private readonly ITouchableElement touchableElement;
        private double initialDistance;
        private Size initialScale;

        public PinchToZoomHandler(ITouchableElement touchableElement)
        {
            this.touchableElement = touchableElement;
        }

        public void PinchStarted(TouchPoint[] points)
        {
            this.initialDistance = Distance(points);
            this.initialScale = this.touchableElement.ScaleFactor;
        }

        public void PinchDistanceChanged(TouchPoint[] points)
        {
            if (this.initialDistance <= 0)
            {
                this.PinchStarted(points);
                return;
            }

            double ratio = Distance(points) / this.initialDistance;
            this.touchableElement.ScaleFactor = new Size(this.initialScale.Width * ratio, this.initialScale.Height * ratio);
        }

        public void PinchFinished()
        {
            this.initialDistance = 0;
        }

        private static double Distance(TouchPoint[] points)
        {
            return TouchManager.GetDistance(points[0].Position, points[1].Position);
        }
    }
}
