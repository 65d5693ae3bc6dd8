/*
 * Adapts a ScrollViewer for touch input on a tile list. It reports horizontal scrolling only and
 * forwards offsets and extents to the viewer. It turns a tap on a tile into a selection request to
 * RadTileList when the list allows selecting. It also follows one vertically swiped tile:
 * OnSwipeStarted records the tile under the first touch point, OnVerticalSwipe either pulls that
 * tile with resistance or starts a drag-and-drop once the swipe is long enough, and
 * OnSwipeFinished puts the tile back and clears that state.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Input.Touch;
using Telerik.Windows.DragDrop;

namespace Telerik.Windows.Controls
{
    internal class TileListTouchableElement : TouchableElementBase
    {
        /// <summary>
        /// Scale applied to the finger's vertical distance while the tile follows it, so the tile
        /// moves half as far and in the opposite sign.
        /// </summary>
        private readonly double verticalSwipeResistanceFactor = 0.5;
        /// <summary>
        /// Vertical distance beyond which a swipe stops moving the tile and starts a drag instead;
        /// a distance of exactly 150 still only moves it.
        /// </summary>
        private readonly double verticalSwipeDragTreshold = 150;

        public TileListTouchableElement(ScrollViewer owner) : base(new System.WeakReference(owner))
        {
        }

        public override bool HandleTap
        {
            get { return true; }
        }

        public override void ScrollToHorizontalOffset(double offset)
        {
            ScrollViewer scrollViewer = this.Owner as ScrollViewer;

            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHorizontalOffset(offset);
            }
        }

        public override double HorizontalOffset
        {
            get 
            {
                if (((ScrollViewer)this.Owner) != null)
                {
                    return ((ScrollViewer)this.Owner).HorizontalOffset;
                }
                else
                {
                    return 0;
                }
            }
        }

        public override bool HandleTapAndHold
        {
            get { return false; }
        }

        public override bool CanHorizontallyScroll
        {
            get { return true; }
        }

        public override bool CanVerticallyScroll
        {
            get { return false; }
        }

        public override bool CanScale
        {
            get { return false; }
        }

        public override double ExtentHeight
        {
            get 
            {
                if (((ScrollViewer)this.Owner) != null)
                {
                    return ((ScrollViewer)this.Owner).ExtentHeight;
                }
                else
                {
                    return 0;
                }
            }
        }

        public override double ExtentWidth
        {
            get 
            {
                if (((ScrollViewer)this.Owner) != null)
                {
                    return ((ScrollViewer)this.Owner).ExtentWidth;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Selection is requested as soon as the finger goes down; touches outside any tile, or on
        /// a list with selection turned off, are ignored.
        /// </summary>
        public override void TapDown(Point position, int taps)
        {
            Tile tile = this.GetTileAtPoint(position);

            if (tile != null)
            {
                RadTileList tileList = tile.ParentOfType<RadTileList>();

                if (tileList != null && tileList.CanUserSelect)
                {
                    RadTileList.OnTileTap(tile);
                }
            }
        }

        public override void TapMove(Point position)
        {
        }

        /// <summary>
        /// Tells a running drag operation that the finger was lifted over this viewer. Then, if the
        /// panel recorded that the dragged tile left it, clears that flag and puts the tile back.
        /// </summary>
        public override void TapUp(Point position)
        {
            if (DragDropManager.DragOperation != null)
            {
                DragDropManager.DragOperation.DragSourceTapUp(position, this.Owner);
            }

            TileListPanel tileListPanel = Owner.ChildrenOfType<TileListPanel>().First();
            if (tileListPanel != null)
            {
                if (tileListPanel.DragLeft)
                {
                    tileListPanel.DragLeft = false;
                    tileListPanel.RestoreDraggedTile();
                }
            }
        }

        public bool IsVerticallySwiping
        {
            get;
            set;
        }

        /// <summary>
        /// Below the threshold the tile is only shifted: a distance of 100 gives a Y offset of -100
        /// * 0.5 = -50, while a distance of 200 or -200 exceeds 150 and starts the drag.
        /// </summary>
        internal void OnVerticalSwipe(double verticalDistance)
        {
            if (this.CurrentlySwipedTile == null)
            {
                return;
            }

            this.IsVerticallySwiping = true;

            if (System.Math.Abs(verticalDistance) > this.verticalSwipeDragTreshold)
            {
                this.CommenceTileTouchDrag();
            }
            else
            {
                TranslateTransform transform = new TranslateTransform();
                transform.X = 0;
                transform.Y = -verticalDistance * this.verticalSwipeResistanceFactor;
                this.CurrentlySwipedTile.RenderTransform = transform;
            }
        }

        private void CommenceTileTouchDrag()
        {
            RadTileList tileList = Owner.ParentOfType<RadTileList>();
            if (tileList.TileReorderMode == TileReorderMode.None)
            {
                return;
            }

            // Every swipe step past the threshold calls this again, so the in-progress check keeps
            // one swipe from starting a second drag.
            if(!DragDropManager.IsDragInProgress)
            {                
                TileListPanel panel = Owner.ChildrenOfType<TileListPanel>().First();

                panel.DraggedTile = this.CurrentlySwipedTile;

                ImageBrush imageBrush = panel.StartDragForATile();

                var e = new Grid
                {
                    Opacity = 0.6,
                    Background = imageBrush,
                    Height = panel.DraggedTile.ActualHeight,
                    Width = panel.DraggedTile.ActualWidth
                };

                DragDropManager.IsInTouchDrag = true;
                // The last argument is minus half the tile's size, for example (-60, -40) for a
                // 120 by 80 tile.
                DragDropManager.DoDragDrop(this.Owner, string.Empty, DragDropEffects.Move, DragDropKeyStates.None, e, new Point(), new Point(-panel.DraggedTile.ActualWidth / 2, -panel.DraggedTile.ActualHeight / 2));
            }            
        }

        public Tile CurrentlySwipedTile
        {
            get;
            set;
        }

        internal void OnSwipeStarted(Point? initialSwipePoint)
        {
            // Stays null when no tile is under the point, which makes the following vertical
            // swipes do nothing.
            CurrentlySwipedTile = this.GetTileAtPoint(initialSwipePoint.Value);
        }

        private Tile GetTileAtPoint(Point position)
        {
            return this.Owner.GetElementsInHostCoordinates<Tile>(position).FirstOrDefault();
        }

        internal void OnSwipeFinished()
        {
            if (this.CurrentlySwipedTile != null)
            {
                // Removing the transform drops the resistance offset set during the swipe and
                // returns the tile to its laid-out place.
                this.CurrentlySwipedTile.RenderTransform = null;
            }

            this.CurrentlySwipedTile = null;

            this.IsVerticallySwiping = false;
        }      
    }
}
