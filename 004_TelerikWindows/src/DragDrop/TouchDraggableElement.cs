/*
 * Lets touch input start and drive a drag-and-drop operation on an element. RegisterTouch wraps
 * the element in a touch controller whose only handler is a TouchDragHandler. Tap down, move and
 * up then reach the element's DragInitializer while dragging is allowed, and move and up also
 * reach the running drag operation. The initializer is held weakly, and it is rebuilt and
 * re-registered on demand once it has been collected or has lost its element.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;

namespace Telerik.Windows.DragDrop
{
    internal class TouchDraggableElement : TouchableElementBase
    {
        /// <summary>
        /// A weak reference, so this wrapper does not keep the initializer alive on its own.
        /// </summary>
        WeakReference initalizerRef;
        DragInitializer Initializer
        {
            get
            {
                // The stored initializer is reused only while it is alive and still attached to an
                // element.
                if (this.initalizerRef != null && initalizerRef.IsAlive && (this.initalizerRef.Target as DragInitializer).Element != null)
                    return this.initalizerRef.Target as DragInitializer;

                // The replacement is attached to the owner, initialized for it and registered for
                // touch again, which creates another TouchDraggableElement for the same owner.
                DragInitializer initializer = new DragInitializer();
                DragDropManager.SetDragInitializer(this.Owner, initializer);
                initializer.Initialize(this.Owner);

                this.initalizerRef.Target = initializer;
                TouchDraggableElement.RegisterTouch(this.Owner, initializer);
                return this.initalizerRef.Target as DragInitializer;
            }
            set
            {
                if (this.initalizerRef == null)
                    this.initalizerRef = new WeakReference(value);
                else
                    this.initalizerRef.Target = value;
            }
        }

        public static void RegisterTouch(UIElement owner, DragInitializer initializer)
        {
            // The object initializer goes through the Initializer setter, which creates the weak
            // reference on first use.
            TouchDraggableElement element = new TouchDraggableElement(owner) {Initializer = initializer };
            TouchHandlersController controller = TouchHandlersController.CreateTouchHandlersControllerWithDefaultHandlers(element);
            // The default handlers are removed so that only drag handling receives this element's
            // touch input.
            controller.Handlers.Clear();
            controller.Handlers.Add(new TouchDragHandler(controller, element));
        }

        public TouchDraggableElement(UIElement owner)
            : base(new WeakReference(owner))
        {
        }

        /// <summary>
        /// Tap handling is on so that the base class forwards taps here, while scrolling and
        /// scaling are off because this element only drags.
        /// </summary>
        public override bool HandleTap
        {
            get { return true; }
        }

        public override bool HandleTapAndHold
        {
            get { return false; }
        }

        public override bool CanHorizontallyScroll
        {
            get { return false; }
        }

        public override bool CanVerticallyScroll
        {
            get { return false; }
        }

        public override bool CanScale
        {
            get { return false; }
        }

        #region IManipulatableElement Members

        public override void TapDown(Point position, int taps)
        {
            // A touch drag proceeds when either AllowDrag or AllowCapturedDrag is set on the
            // initializer's element.
            if (this.Initializer != null && (DragDropManager.GetAllowDrag(Initializer.Element) || DragDropManager.GetAllowCapturedDrag(Initializer.Element)))
            {
                this.Initializer.DragSourceTapDown(position, this.Owner);
            }
        }

        public override void TapMove(Point position)
        {
            // The initializer only sees moves before a drag starts, and IsInTouchDrag marks the
            // drag as touch-driven.
            if (!DragDropManager.IsDragInProgress && this.Initializer != null && (DragDropManager.GetAllowDrag(this.Initializer.Element) || DragDropManager.GetAllowCapturedDrag(this.Initializer.Element)))
            {
                DragDropManager.IsInTouchDrag = true;
                this.Initializer.DragSourceOnTapMove(position, this.Owner);
            }

            // Once a drag operation exists, moves go to it whenever a root visual is present and
            // dragging is allowed.
            if (ApplicationHelper.RootVisual != null)
            {
                if (DragDropManager.GetAllowDrag(this.Initializer.Element) || DragDropManager.GetAllowCapturedDrag(this.Initializer.Element))
                {
                    if (DragDropManager.DragOperation != null)
                    {
                        DragDropManager.DragOperation.DragSourceTapMove(position, this.Owner);
                    }
                }
            }
        }

        public override void TapUp(Point position)
        {
            if (this.Initializer != null && (DragDropManager.GetAllowDrag(Initializer.Element) || DragDropManager.GetAllowCapturedDrag(Initializer.Element)))
            {
                this.Initializer.DragSourceTapUp(this.Owner);
            }

            // The release reaches a running drag operation without checking the allow flags, so
            // the drag ends on release even if they changed mid-drag.
            if (DragDropManager.DragOperation != null)
            {
                DragDropManager.DragOperation.DragSourceTapUp(position, this.Owner);
            }
        }
        #endregion
    }
}
