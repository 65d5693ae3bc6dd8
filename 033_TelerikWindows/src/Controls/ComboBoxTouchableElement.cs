/*
 * Adapts touch input for a RadComboBox drop-down whose owner is its ItemsPresenter. Scrolling is
 * vertical only and goes to the ScrollViewer found above that presenter. A tap is handled by
 * hit-testing for the RadComboBoxItem under the touch point and passing it to the combo box as an
 * item mouse-up.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Input.Touch;

namespace Telerik.Windows.Controls
{
    internal class ComboBoxTouchableElement : TouchableElementBase
    {
        /// <summary>
        /// Last scroll target, after clamping to the extent height.
        /// </summary>
        private double newOffset;

        /// <summary>
        /// The owner is wrapped in a WeakReference, so this element does not keep the presenter
        /// alive for garbage collection.
        /// </summary>
        public ComboBoxTouchableElement(object owner)
            : base(new WeakReference(owner))
        {
        }

        /// <summary>
        /// Reads the found ScrollViewer directly, so it assumes one exists; CanVerticallyScroll
        /// reports whether it does.
        /// </summary>
        public override double VerticalOffset
        {
            get
            {
                return this.ScrollViewer.VerticalOffset;
            }
        }

        public override bool CanScale
        {
            get
            {
                return false;
            }
        }

        public override bool HandleTap
        {
            get
            {
                return true;
            }
        }

        public override bool HandleTapAndHold
        {
            get
            {
                return false;
            }
        }

        public override bool CanHorizontallyScroll
        {
            get
            {
                return false;
            }
        }

        public override bool CanVerticallyScroll
        {
            get
            {
                return ScrollViewer != null;
            }
        }

        public override double ExtentHeight
        {
            get
            {
                return this.ScrollViewer.ExtentHeight;
            }
        }

        /// <summary>
        /// Null unless the owner is an ItemsPresenter with a ScrollViewer ancestor.
        /// </summary>
        protected ScrollViewer ScrollViewer
        {
            get
            {
                var itemsPresenter = this.Owner as ItemsPresenter;
                if (itemsPresenter != null)
                {
                    return itemsPresenter.GetParent<ScrollViewer>();
                }

                return null;
            }
        }

        protected RadComboBox ComboBox
        {
            get
            {
                return this.Owner.GetParent<RadComboBox>();
            }
        }

        public override void ScrollToVerticalOffset(double offset)
        {
            // The offset is the target itself: the swipe handler already adds the offset it read
            // when the swipe started.
            this.newOffset = offset;
            // Caps the target at the extent height, e.g. offset 500 with ExtentHeight 400 scrolls
            // to 400.
            this.newOffset = this.newOffset > this.ScrollViewer.ExtentHeight ? this.ScrollViewer.ExtentHeight : this.newOffset;

            this.ScrollViewer.ScrollToVerticalOffset(this.newOffset);
        }

        public override void TapDown(Point position, int taps)
        {
            var ownerUI = this.Owner;
            // Takes the first RadComboBoxItem hit at the point; if none is hit, the tap does
            // nothing.
            var item = ownerUI.GetElementsInHostCoordinates<RadComboBoxItem>(position).FirstOrDefault();
            if (item != null)
            {
                // Routes the tap into the same path as a mouse release on that item.
                this.ComboBox.NotifyComboBoxItemMouseUp(item);
            }
        }

        public override void TapMove(Point position)
        {
        }

        public override void TapUp()
        {
        }
    }
}
