/*
 * Adapts a RadListBox to the touch framework of TouchableElementBase, keeping only a weak
 * reference to the list box. A tap selects the item under the finger and raises
 * SelectionChangedWithClickEvent from it, and a move after that tap starts that item's drag
 * initializer. The tap position set by TapDown is the shared state: TapUp clears it, and TapMove
 * only acts while it is set. Scroll requests arrive in pixels and are turned into item counts
 * whenever the panel scrolls by item, using the first item's desired size as the size of every
 * item.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Automation;
using Telerik.Windows.Controls.Primitives;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Input.Touch;

namespace Telerik.Windows.Controls.Internal
{
    internal class TouchableListBox : TouchableElementBase
    {
        /// <summary>
        /// Holds the last TapDown point; the default (0,0) means no tap is active, so a tap at
        /// exactly (0,0) also reads as no tap.
        /// </summary>
        private Point tapPosition;
        /// <summary>
        /// Set anew by InitializeScrollingParameters before each scroll request, so a changed panel
        /// or CanContentScroll setting is picked up on the next request.
        /// </summary>
        private bool shouldScrollByItem;
        /// <summary>
        /// Desired size of the first item, used as the size of every item when converting pixel
        /// offsets to item counts.
        /// </summary>
        private double itemsHeight;
        private double itemsWidth;

        private RadListBox ListBox
        {
            get
            {
                return (RadListBox)this.Owner;
            }
        }

        private Panel ListBoxPanel
        {
            get
            {
                return this.ListBox.GetItemsPanel();
            }
        }

        private IScrollingInfo ScrollingInfo
        {
            get
            {
                return this.ListBox as IScrollingInfo;
            }
        }

        private IScrollingServiceCore ScrollingService
        {
            get
            {
                return this.ListBox as IScrollingServiceCore;
            }
        }

        /// <summary>
        /// The owner is held through a WeakReference, and the properties below cast it to
        /// RadListBox on each access, so the owner must be a RadListBox.
        /// </summary>
        public TouchableListBox(object owner)
            : base(new WeakReference(owner))
        {
        }
        public override void TapAndHold(Point position)
        {
        }

        public override void TapDown(Point position, int taps)
        {
            this.tapPosition = position;

            // Takes the first RadListBoxItem hit at the tap point; a tap on empty space changes
            // neither the selection nor the tap position's role as an active tap.
            var item = this.ListBox.GetElementsInHostCoordinates<RadListBoxItem>(position).FirstOrDefault();
            if (item != null)
            {
                // Selection is updated as if the left mouse button had been pressed, so touch
                // follows the same selection rules as a click.
                item.SelectionHelper.UpdateSelectionOnUserInteraction(item, SelectionMouseState.Left);
                item.RaiseEvent(new RadRoutedEventArgs(RadListBox.SelectionChangedWithClickEvent));
            }
        }

        public override void TapUp()
        {
            this.tapPosition = new Point();
        }

        public override void TapMove(Point position)
        {
            // Drag is only started while a tap from TapDown is active; after TapUp the position is
            // back to (0,0) and moves are ignored.
            if (this.tapPosition != new Point())
            {
                var item = this.ListBox.GetElementsInHostCoordinates<RadListBoxItem>(position).FirstOrDefault();
                if (item != null)
                {
                    var initializer = DragDropManager.GetDragInitializer(item);
                    if (initializer != null)
                    {
                        initializer.StartDrag();
                    }
                }
            }
        }

        /// <summary>
        /// Picks the axis of the larger movement; ties go to vertical. For example (0,0) to (10,4)
        /// gives Horizontal, and (0,0) to (5,5) gives Vertical.
        /// </summary>
        private static System.Windows.Controls.Orientation CalculateScrollingOrientation(Point startPoint, Point endPoint)
        {
            double deltaY = Math.Abs(startPoint.Y - endPoint.Y);
            double deltaX = Math.Abs(startPoint.X - endPoint.X);

            if (deltaY < deltaX)
            {
                return System.Windows.Controls.Orientation.Horizontal;
            }
            return System.Windows.Controls.Orientation.Vertical;
        }

        /// <summary>
        /// Comes from the list box's panel helper, which for a VirtualizingStackPanelHelper turns
        /// the item offset back into pixels, matching the pixel offsets that
        /// ScrollToHorizontalOffset receives.
        /// </summary>
        public override double HorizontalOffset
        {
            get
            {
                return this.ListBox.PanelHelper.GetHorizontalOffsetForTouch();
            }
        }

        public override double VerticalOffset
        {
            get
            {
                return this.ListBox.PanelHelper.GetVerticalOffsetForTouch();
            }
        }

        public override void ScrollToHorizontalOffset(double offset)
        {
            this.InitializeScrollingParameters();
            double newOffset;
            // When scrolling by item, the pixel offset becomes an item count: with items 40 wide,
            // 130 becomes Math.Round(3.25) = 3, while any offset up to 40 becomes 0.
            if (this.shouldScrollByItem)
            {
                newOffset = offset > this.itemsWidth ? Math.Round((offset / this.itemsWidth)) : 0;
            }
            else
            {
                newOffset = offset;
            }

            // In pixel mode a negative offset is dropped rather than passed on to the scrolling
            // service.
            if (newOffset >= 0)
            {
                this.ScrollingService.ScrollHorizontal(newOffset);
            }
        }

        public override void ScrollToVerticalOffset(double offset)
        {
            this.InitializeScrollingParameters();
            double newOffset;
            if (this.shouldScrollByItem)
            {
                // Same conversion as the horizontal case, using item height: with items 20 high,
                // 95 becomes Math.Round(4.75) = 5.
                newOffset = offset > this.itemsHeight ? Math.Round((offset / this.itemsHeight)) : 0;
            }
            else
            {
                newOffset = offset;
            }

            if (newOffset >= 0)
            {
                this.ScrollingService.ScrollVertical(newOffset);
            }
        }

        private void InitializeScrollingParameters()
        {
            // A VirtualizingStackPanel always scrolls by item; otherwise only a StackPanel whose
            // ScrollViewer has CanContentScroll set does, and every other panel scrolls by pixel.
            if (this.ListBoxPanel is VirtualizingStackPanel)
            {
                this.shouldScrollByItem = true;
                this.GetItemsSize();

                return;
            }

            this.shouldScrollByItem = false;

            if (this.ListBox.ScrollViewer != null
                && this.ListBox.ScrollViewer.CanContentScroll
                && this.ListBoxPanel is StackPanel)
            {
                this.shouldScrollByItem = true;
                this.GetItemsSize();
            }
        }

        /// <summary>
        /// Reads the first child's desired size through the panel helper as the uniform item size,
        /// so lists with uneven item sizes scroll by approximate item counts.
        /// </summary>
        private void GetItemsSize()
        {
            if (this.ListBoxPanel is VirtualizingStackPanel)
            {
                this.itemsHeight = ((IPanelHelper)this.ListBox.PanelHelper).DesiredSizeAt(0).Height;
                this.itemsWidth = ((IPanelHelper)this.ListBox.PanelHelper).DesiredSizeAt(0).Width;
            }

            if (this.ListBox.ScrollViewer.CanContentScroll)
            {
                this.itemsHeight = ((IPanelHelper)this.ListBox.PanelHelper).DesiredSizeAt(0).Height;
                this.itemsWidth = ((IPanelHelper)this.ListBox.PanelHelper).DesiredSizeAt(0).Width;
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
                // Tap-and-hold and tap-and-move are only claimed when the list box has a drag-drop
                // behavior, leaving them to other handlers otherwise.
                return this.ListBox.DragDropBehavior != null;
            }
        }

        public override bool CanScale
        {
            get
            {
                return false;
            }
        }
        public override bool HandleTapAndMove
        {
            get
            {
                return this.ListBox.DragDropBehavior != null;
            }
        }

        public override bool CanHorizontallyScroll
        {
            get
            {
                // Horizontal touch scrolling is refused when the list box's attached scroll bar
                // visibility is Disabled, or once the offset has reached the extent width.
                bool isAlwaysDisabled = ScrollViewer.GetHorizontalScrollBarVisibility(this.ListBox) == ScrollBarVisibility.Disabled;
                return !isAlwaysDisabled && this.ScrollingInfo.HorizontalOffset < this.ScrollingInfo.ExtentWidth;
            }
        }

        public override bool CanVerticallyScroll
        {
            get
            {
                bool isAlwaysDisabled = ScrollViewer.GetVerticalScrollBarVisibility(this.ListBox) == ScrollBarVisibility.Disabled;
                return !isAlwaysDisabled && this.ScrollingInfo.VerticalOffset < this.ScrollingInfo.ExtentHeight;
            }
        }

        public override double ExtentHeight
        {
            get
            {
                return this.ScrollingInfo.ExtentHeight;
            }
        }

        public override double ExtentWidth
        {
            get
            {
                return this.ScrollingInfo.ExtentWidth;
            }
        }
    }
}
