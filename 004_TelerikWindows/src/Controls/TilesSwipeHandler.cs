using System;
using System.Windows;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Input.Touch;
using Telerik.Windows.Input.Touch.GestureHandlers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a Swipe handler for TilesPanel elements.
    /// The TilesPanel class represents a panel defining tiles in horizontal lines of two tiles height.
    /// If there are not enough tiles to fill two rows, empty tiles will be added. This handler provides
    /// support to horizontal scroll over the tiles' elements and tile's elements drag-and-drop over the
    /// elements tiled in TilesPanel.
    /// </summary>
    internal class TilesSwipeHandler : SwipeToScrollHandler
    {
        /// <summary>
        /// Every member casts this to TileListTouchableElement, so the element passed in must be
        /// one, or each cast throws InvalidCastException.
        /// </summary>
        private readonly ITouchableElement touchableElement;
        private Point lastTouchPoint;
        private Point? initialSwipePoint;

        /// <summary>
        /// Initializes new instance of the TilesSwipeHandler class.
        /// </summary>
        /// <param name="element">The touchable element.</param>
        public TilesSwipeHandler(ITouchableElement element) : base(element)
        {
            this.touchableElement = element;
        }

        /// <summary>
        /// Notifies the handler for the changes in the distance of the swipe.
        /// </summary>
        /// <param name="horizontalDistance">The horizontal distance of the swipe</param>
        /// <param name="verticalDistance">The vertical distance of the swipe</param>
        protected override void SwipeDistanceChanged(double horizontalDistance, double verticalDistance)
        {
            // Flick is handled as vertical swipe because TilesPanel only scrolls horizontaly
            if (Math.Abs(verticalDistance) > Math.Abs(horizontalDistance))
            {
                ((TileListTouchableElement)this.touchableElement).OnVerticalSwipe(verticalDistance);
                // A vertical-dominant movement goes only to the element; the base scroller never
                // sees it.
                return;
            }

            // While the element reports a vertical swipe, horizontal movement is not forwarded, so
            // the panel does not scroll sideways during it.
            if(!((TileListTouchableElement)this.touchableElement).IsVerticallySwiping)
            {
                base.SwipeDistanceChanged(horizontalDistance, verticalDistance);
            }
        }

        /// <summary>
        /// Defines the finish of the swipe.
        /// </summary>
        /// <param name="point">The touch point.</param>
        public override void SwipeFinished(Point point)
        {
            // The base finish runs only for a horizontal swipe, but the element is told the swipe
            // finished in every case.
            if(!((TileListTouchableElement)this.touchableElement).IsVerticallySwiping)
            {
                base.SwipeFinished(point);
            }

            ((TileListTouchableElement)this.touchableElement).OnSwipeFinished();
        }

        /// <summary>
        /// Registers swipe.
        /// </summary>
        /// <param name="point">The swipe point.</param>
        public override void RegisterSwipe(Point point)
        {
            // Register TIleListSwipeStarted only on first hit
            if (this.initialSwipePoint == null && !DragDropManager.IsDragInProgress)
            {
                // Only CancelSwipe clears initialSwipePoint, so OnSwipeStarted is raised once per
                // gesture; if a drag is in progress, the start is not recorded yet.
                this.lastTouchPoint = point;
                this.initialSwipePoint = this.lastTouchPoint;

                ((TileListTouchableElement)this.touchableElement).OnSwipeStarted(this.initialSwipePoint);
            }

            // While a drag operation exists, each point is passed on as the drag position together
            // with the tile being swiped, and the base swipe still runs afterwards.
            if (ApplicationHelper.RootVisual != null && DragDropManager.DragOperation != null)
            {
                DragDropManager.DragOperation.DragSourceTapMove(point, ((TileListTouchableElement)this.touchableElement).CurrentlySwipedTile);
            }

            base.RegisterSwipe(point);
        }

        /// <summary>
        /// Cancels swipe.
        /// </summary>
        public override void CancelSwipe()
        {
            // Clearing the start lets the next RegisterSwipe raise OnSwipeStarted again;
            // TouchHandler calls this on every touch down.
            this.initialSwipePoint = null;
            base.CancelSwipe();
        }
    }
}
