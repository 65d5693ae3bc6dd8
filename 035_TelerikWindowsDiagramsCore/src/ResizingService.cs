/*
 * Scales a selection of diagram shapes and connections while the user drags a corner handle of an
 * adorner that may be rotated. InitializeResize must run first. It records the start bounds and
 * angle, picks the corner that stays fixed, and stores each item's position and size as fractions
 * of the start bounds in the unrotated frame, along with size limits taken from shape and
 * container minimums and maximums. StartResize raises a cancelable event. Each Resize turns the
 * mouse point into a size change, clamps it, rebuilds the adorner bounds and repositions every
 * item from its stored fractions. CompleteResize clears that state and reports the final bounds.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Represents an API for configuring and performing resize of shapes and connections.
    /// </summary>
	public class ResizingService : GraphServiceBase, IResizingService
    {
        /// <summary>
        /// Added to the adorner angle when UpdateAdornerBounds asks the corner helpers for the
        /// anchor of the new bounds.
        /// </summary>
        internal const int InverseAngle = 180;
        /// <summary>
        /// Per shape, the center and size stored as fractions of startAdornerBounds in the
        /// unrotated frame; filled by CalculateRelativePositions and read by ResizeShape, whose
        /// indexer throws for a shape missing here.
        /// </summary>
        private readonly Dictionary<IShape, Rect> shapeToBoundsMap;
        /// <summary>
        /// Per connection, the start and end points stored as fractions of startAdornerBounds in
        /// the unrotated frame.
        /// </summary>
        private readonly Dictionary<IConnection, Tuple<Point, Point>> connectionToPositionMap;
        /// <summary>
        /// Corner of the start adorner, in rotated coordinates, that the new bounds are anchored
        /// to; chosen per resize direction in InitializeResize.
        /// </summary>
        private Point pinnedPoint;
        private ResizeDirection resizeDirection;
        /// <summary>
        /// Last delta applied; Resize skips all work when the new delta equals it.
        /// </summary>
        private Point oldDelta;
        private Rect startAdornerBounds;
        private double adornerAngle;
        private IEnumerable<IDiagramItem> selectedItems;
        /// <summary>
        /// Smallest adorner size allowed, derived from shape minimums with
        /// DiagramConstants.MinimumAdornerSize as a floor.
        /// </summary>
        private Size minAdornerSize;
        /// <summary>
        /// Union of the MinBounds of the selected container shapes, or Rect.Empty when there are
        /// none; resized bounds are grown to cover it.
        /// </summary>
        private Rect minAdornerBounds;
        /// <summary>
        /// Largest adorner size allowed by shape maximums; infinite in both directions when no
        /// shapes are selected.
        /// </summary>
        private Size maxAdornerSize;
        /// <summary>
        /// Mouse start point rotated back into the adorner's unrotated frame; every delta is
        /// measured from it.
        /// </summary>
        private Point reversedStartPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResizingService"/> class.
        /// </summary>
        /// <param name="graph">The graph.</param>
		public ResizingService(IGraphInternal graph)
            : base(graph)
        {
            this.shapeToBoundsMap = new Dictionary<IShape, Rect>();
            this.connectionToPositionMap = new Dictionary<IConnection, Tuple<Point, Point>>();
        }

        /// <summary>
        /// Occurs when a resizing is being started.
        /// </summary>
        public event EventHandler<CancelingManipulationEventArgs> StartResizing;

        /// <summary>
        /// Occurs when a resizing is in progress.
        /// </summary>
        public event EventHandler<ResizingEventArgs> Resizing;

        /// <summary>
        /// Occurs when a resizing is completed.
        /// </summary>
        public event EventHandler<ResizingEventArgs> CompleteResizing;

        /// <summary>
        /// Gets a value indicating whether the resizing operation is in progress.
        /// </summary>
        public bool IsResizing { get; private set; }

        /// <summary>
        /// Initializes the resizing.
        /// </summary>
        /// <param name="newSelectedItems">The new selected items</param>
        /// <param name="adornerAngle">The adorner angle</param>
        /// <param name="adornerBounds">The adorner bounds</param>
        /// <param name="resizingDirection">The resizing direction</param>
        /// <param name="startPoint">The start point</param>
        public virtual void InitializeResize(IEnumerable<IDiagramItem> newSelectedItems, double adornerAngle, Rect adornerBounds, ResizeDirection resizingDirection, Point startPoint)
        {
            this.adornerAngle = adornerAngle;
            this.startAdornerBounds = adornerBounds;
            // Un-rotating around the start center lets later deltas be plain width and height
            // changes even when the adorner is rotated.
            this.reversedStartPoint = Reverse(this.startAdornerBounds.Center(), startPoint, this.adornerAngle);
            this.selectedItems = newSelectedItems;
            // Depends on adornerAngle, startAdornerBounds and selectedItems being set above, since
            // every item is measured against them.
            this.CalculateRelativePositions();
            this.resizeDirection = resizingDirection;
            // Resetting to zero means the first Resize with a nonzero delta always applies.
            this.oldDelta = new Point();

            // For SouthEastNorthWest the pinned corner is the top-left, the point a Rect is laid
            // out from. Direction values not listed leave pinnedPoint as it was.
            switch (this.resizeDirection)
            {
                case ResizeDirection.NorthEastSouthWest:
                    this.pinnedPoint = this.startAdornerBounds.BottomLeft(this.adornerAngle);
                    break;
                case ResizeDirection.SouthWestNorthEast:
                    this.pinnedPoint = this.startAdornerBounds.TopRight(this.adornerAngle);
                    break;
                case ResizeDirection.NorthWestSouthEast:
                    this.pinnedPoint = this.startAdornerBounds.BottomRight(this.adornerAngle);
                    break;
                case ResizeDirection.SouthEastNorthWest:
                    this.pinnedPoint = this.startAdornerBounds.TopLeft(this.adornerAngle);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts resizing.
        /// </summary>
        /// <param name="currentPoint">The current mouse position</param>
        /// <returns>True value if resizing was successfully started, false otherwise</returns>
        public virtual bool StartResize(Point currentPoint)
        {
            // Returns false when a StartResizing handler cancels.
            return this.OnStartResizing(currentPoint);
        }

        /// <summary>
        /// Completes the resize.
        /// </summary>
        /// <param name="finalBounds">The final bounds</param>
        /// <param name="mousePosition">The mouse position</param>
        public virtual void CompleteResize(Rect finalBounds, Point mousePosition)
        {
            // The maps are cleared before the event, but selectedItems is kept until after it so
            // handlers receive the items; InitializeResize must run again before the next Resize.
            this.IsResizing = false;
            this.shapeToBoundsMap.Clear();
            this.connectionToPositionMap.Clear();
            this.OnCompleteResizing(finalBounds, mousePosition);
            this.selectedItems = null;
        }

        /// <summary>
        /// Starts resize by calculating new bounds and notifies for the change.
        /// </summary>
        /// <param name="newPoint">The new point</param>
        public virtual void Resize(Point newPoint)
        {
            Point delta = this.CalculateNewDelta(newPoint);

            // Exact comparison: with snap to grid on, many mouse moves yield the same delta, so
            // items move and Resizing is raised only when the size really changes.
            if (this.oldDelta.X != delta.X || this.oldDelta.Y != delta.Y)
            {
                Rect newBounds = this.InternalResize(delta);
                this.oldDelta = delta;
                this.OnResizing(newBounds, newPoint);
            }
        }

        /// <summary>
        /// Calculates the new delta from the new point.
        /// </summary>
        /// <param name="newPoint">The new mouse position.</param>
        /// <returns>The new delta</returns>
        protected virtual Point CalculateNewDelta(Point newPoint)
        {
            Point realMousePosition = Reverse(this.startAdornerBounds.Center(), newPoint, this.adornerAngle);
            // Delta in the unrotated frame, e.g. start (100,100) and current (130,90) at angle 0
            // give (30,-10).
            Point delta = new Point(realMousePosition.X - this.reversedStartPoint.X, realMousePosition.Y - this.reversedStartPoint.Y);
            delta = this.Graph.IsSnapToGridEnabled ? delta.Snap(this.Graph.SnapX, this.Graph.SnapY) : delta;
            // Sign flips make a positive delta mean growth for every handle: dragging the
            // NorthWestSouthEast handle by (-10,-5) becomes (10,5), so width grows by 10 and
            // height by 5. SouthEastNorthWest needs no flip.
            switch (this.resizeDirection)
            {
                case ResizeDirection.NorthWestSouthEast:
                    delta = new Point(-delta.X, -delta.Y);
                    break;
                case ResizeDirection.SouthWestNorthEast:
                    delta = new Point(-delta.X, delta.Y);
                    break;
                case ResizeDirection.NorthEastSouthWest:
                    delta = new Point(delta.X, -delta.Y);
                    break;
                default:
                    break;
            }

            return delta;
        }

        /// <summary>
        /// Inverse of CalculateRelativePosition: maps a fraction pair back into selectionBounds,
        /// e.g. (0.25,0.3) in (100,50,200,100) gives (150,80).
        /// </summary>
        private static Point CalculateRelativePoint(Point relativeOffset, Rect selectionBounds)
        {
            return new Point
            {
                X = selectionBounds.X + (selectionBounds.Width * relativeOffset.X),
                Y = selectionBounds.Y + (selectionBounds.Height * relativeOffset.Y)
            };
        }

        /// <summary>
        /// Expresses point as fractions of rect's width and height, rounded to two decimals, so
        /// (150,80) in (100,50,200,100) becomes (0.25,0.3); the rounding can shift an item by up to
        /// half a hundredth of the bounds.
        /// </summary>
        private static Point CalculateRelativePosition(Point point, Rect rect)
        {
            double relX = Math.Round((point.X - rect.X) / rect.Width, 2);
            double relY = Math.Round((point.Y - rect.Y) / rect.Height, 2);

            return new Point(relX, relY);
        }

        /// <summary>
        /// Undoes a rotation by angle around rotationCenter, taking a screen point into the
        /// adorner's unrotated frame.
        /// </summary>
        private static Point Reverse(Point rotationCenter, Point point, double angle)
        {
            RotateTransform transform = new RotateTransform
            {
                Angle = angle,
                CenterX = rotationCenter.X,
                CenterY = rotationCenter.Y
            };

            return transform.Inverse.Transform(point);
        }

        private void CalculateRelativePositions()
        {
            // Cleared first so a repeated call starts from empty maps and Add below does not meet
            // keys from the previous selection.
            this.shapeToBoundsMap.Clear();
            this.connectionToPositionMap.Clear();
            if (this.selectedItems == null)
            {
                return;
            }

            // Each diff starts infinite and is lowered by every shape, so the most restrictive
            // shape wins; with no shapes the limits fall back to MinimumAdornerSize and an
            // unbounded maximum.
            double minAdornerHeightDiff = double.PositiveInfinity;
            double minAdornerWidthDiff = double.PositiveInfinity;
            double maxAdornerHeightDiff = double.PositiveInfinity;
            double maxAdornerWidthDiff = double.PositiveInfinity;

            // Start inverted so the first container's MinBounds replace them; if no container is
            // seen they stay infinite and minAdornerBounds becomes Rect.Empty.
            Point minAdornerSizeTopLeft = new Point(double.PositiveInfinity, double.PositiveInfinity);
            Point minAdornerSizeBottomRight = new Point(double.NegativeInfinity, double.NegativeInfinity);

            foreach (var diagramItem in this.selectedItems)
            {
                var containerShape = diagramItem as IContainerShape;
                if (containerShape != null)
                {
                    minAdornerSizeTopLeft = new Point(
                        Math.Min(minAdornerSizeTopLeft.X, containerShape.MinBounds.X),
                        Math.Min(minAdornerSizeTopLeft.Y, containerShape.MinBounds.Y));

                    minAdornerSizeBottomRight = new Point(
                        Math.Max(minAdornerSizeBottomRight.X, containerShape.MinBounds.Right),
                        Math.Max(minAdornerSizeBottomRight.Y, containerShape.MinBounds.Bottom));
                }

                var shape = diagramItem as IShape;
                if (shape != null)
                {
                    // Rotating the shape center by the negative adorner angle puts it in the same
                    // unrotated frame as startAdornerBounds; the center, not the corner, is
                    // stored, and ResizeShape later subtracts half the new size.
                    Point snappedPoint = shape.Bounds.Center().Rotate(this.startAdornerBounds.Center(), -this.adornerAngle);

                    var relPosition = CalculateRelativePosition(snappedPoint, this.startAdornerBounds);

                    Size relSuze = new Size();

                    // NOTE: Inverse angle logic holds when all shapes are on right angle rotation
                    if (this.IsInverse(Math.Abs(shape.RotationAngle - this.adornerAngle)))
                    {
                        // A shape turned about 90 degrees relative to the adorner lays its width
                        // along the adorner's height, so its size fractions are taken crosswise.
                        relSuze = new Size(shape.Bounds.Width / this.startAdornerBounds.Height, shape.Bounds.Height / this.startAdornerBounds.Width);

                        // How far the adorner may shrink before this shape hits its minimum: width
                        // 100, MinWidth 20 and adorner height 200 give 0.8 * 200 = 160 of shrink.
                        minAdornerHeightDiff = Math.Min(minAdornerHeightDiff, ((shape.Bounds.Width - shape.MinWidth) / shape.Bounds.Width) * this.startAdornerBounds.Height);
                        minAdornerWidthDiff = Math.Min(minAdornerWidthDiff, ((shape.Bounds.Height - shape.MinHeight) / shape.Bounds.Height) * this.startAdornerBounds.Width);

                        // Same measure for growth until the shape reaches its maximum.
                        maxAdornerHeightDiff = Math.Min(maxAdornerHeightDiff, ((shape.MaxWidth - shape.Bounds.Width) / shape.Bounds.Width) * this.startAdornerBounds.Height);
                        maxAdornerWidthDiff = Math.Min(maxAdornerWidthDiff, ((shape.MaxHeight - shape.Bounds.Height) / shape.Bounds.Height) * this.startAdornerBounds.Width);
                    }
                    else
                    {
                        relSuze = new Size(shape.Bounds.Width / this.startAdornerBounds.Width, shape.Bounds.Height / this.startAdornerBounds.Height);

                        // E.g. height 50, MinHeight 10 and adorner height 100 give (40/50) * 100 =
                        // 80, so the adorner cannot go below 20 high, where this shape scales to
                        // 10.
                        minAdornerHeightDiff = Math.Min(minAdornerHeightDiff, ((shape.Bounds.Height - shape.MinHeight) / shape.Bounds.Height) * this.startAdornerBounds.Height);
                        minAdornerWidthDiff = Math.Min(minAdornerWidthDiff, ((shape.Bounds.Width - shape.MinWidth) / shape.Bounds.Width) * this.startAdornerBounds.Width);

                        maxAdornerHeightDiff = Math.Min(maxAdornerHeightDiff, ((shape.MaxHeight - shape.Bounds.Height) / shape.Bounds.Height) * this.startAdornerBounds.Height);
                        maxAdornerWidthDiff = Math.Min(maxAdornerWidthDiff, ((shape.MaxWidth - shape.Bounds.Width) / shape.Bounds.Width) * this.startAdornerBounds.Width);
                    }

                    this.shapeToBoundsMap.Add(shape, new Rect(relPosition, relSuze));
                }
                else
                {
                    var connection = diagramItem as IConnection;
                    if (connection != null)
                    {
                        // Both ends are stored, though ResizeConnection later moves only ends not
                        // attached to a shape.
                        var relativeStartPoint = CalculateRelativePosition(connection.StartPoint.Rotate(this.startAdornerBounds.Center(), -this.adornerAngle), this.startAdornerBounds);
                        var relativeEndPoint = CalculateRelativePosition(connection.EndPoint.Rotate(this.startAdornerBounds.Center(), -this.adornerAngle), this.startAdornerBounds);

                        this.connectionToPositionMap.Add(connection, new Tuple<Point, Point>(relativeStartPoint, relativeEndPoint));
                    }
                }
            }

            if (!Utils.IsNanOrInfinity(minAdornerSizeTopLeft) && !Utils.IsNanOrInfinity(minAdornerSizeBottomRight))
            {
                this.minAdornerBounds = new Rect(minAdornerSizeTopLeft, minAdornerSizeBottomRight);
            }
            else
            {
                this.minAdornerBounds = Rect.Empty;
            }
            // Shrinking by the smallest diff keeps every shape at or above its minimum.
            this.minAdornerSize = new Size(Math.Max(DiagramConstants.MinimumAdornerSize, this.startAdornerBounds.Width - minAdornerWidthDiff), Math.Max(DiagramConstants.MinimumAdornerSize, this.startAdornerBounds.Height - minAdornerHeightDiff));
            // Infinite diffs leave the maximum unbounded.
            this.maxAdornerSize = new Size(this.startAdornerBounds.Width + maxAdornerWidthDiff, this.startAdornerBounds.Height + maxAdornerHeightDiff);
        }

        private Rect InternalResize(Point sizeDelta)
        {
            // Clamped to the minimum first and then to the maximum, so the maximum wins if the two
            // conflict.
            Size newSize = new Size(
                Math.Max(this.minAdornerSize.Width, this.startAdornerBounds.Width + sizeDelta.X),
                Math.Max(this.minAdornerSize.Height, this.startAdornerBounds.Height + sizeDelta.Y));

            newSize = new Size(
                Math.Min(this.maxAdornerSize.Width, newSize.Width), 
                Math.Min(this.maxAdornerSize.Height, newSize.Height));

            Rect adornerBounds = this.UpdateAdornerBounds(newSize);
            // Grows the bounds to cover the containers' minimum bounds, so the result can exceed
            // the clamped size.
            if (this.minAdornerBounds != Rect.Empty && !adornerBounds.Contains(this.minAdornerBounds))
            {
                adornerBounds.Union(this.minAdornerBounds);
            }
            Point newCenter = adornerBounds.Center();

            // Shapes go first so that connection.Update in ResizeConnection runs after the shapes
            // have their new bounds.
            foreach (var diagramItem in this.selectedItems.OrderBy(m => m is IShape ? 0 : 1))
            {
                var shape = diagramItem as IShape;
                if (shape != null)
                {
                    this.ResizeShape(shape, adornerBounds, newCenter);
                }
                else
                {
                    this.ResizeConnection(diagramItem as IConnection, adornerBounds, newCenter);
                }
            }

            // Runs once per Resize step, after every selected item has moved.
            ContainerService.OnChildrenBoundsChange(this.selectedItems);

            return adornerBounds;
        }

        private bool IsInverse(double combinedAngle)
        {
            // A single item never counts as inverse, so it is always scaled along its own axes;
            // Count enumerates the selection on every call.
            if (this.selectedItems.Count() > 1)
            {
                // Ranges around 90 and 270 degrees: a shape at 90 with the adorner at 0 gives 90,
                // true, while 30 or 180 gives false.
                if ((combinedAngle > 45 && combinedAngle < 135) || (combinedAngle > 225 && combinedAngle < 315))
                {
                    return true;
                }
            }

            return false;
        }

        private void ResizeShape(IShape shape, Rect newAdornerBounds, Point newAdornerCenter)
        {
            // Throws if the shape was not in the selection passed to InitializeResize.
            Rect relativeBounds = this.shapeToBoundsMap[shape];

            Size newSize = new Size();

            // NOTE: Inverse angle logic holds when all shapes are on right angle rotation
            if (this.IsInverse(Math.Abs(shape.RotationAngle - this.adornerAngle)))
            {
                newSize = new Size(newAdornerBounds.Height * relativeBounds.Width, newAdornerBounds.Width * relativeBounds.Height);
            }
            else
            {
                newSize = new Size(newAdornerBounds.Width * relativeBounds.Width, newAdornerBounds.Height * relativeBounds.Height);
            }

            // Floor of DiagramConstants.MinimumShapeSize on each side, applied after scaling.
            newSize = new Size(Math.Max(newSize.Width, DiagramConstants.MinimumShapeSize), Math.Max(newSize.Height, DiagramConstants.MinimumShapeSize));

            // The stored relative center placed in the new unrotated bounds.
            var start = new Point(newAdornerBounds.X + (newAdornerBounds.Width * relativeBounds.X), newAdornerBounds.Y + (newAdornerBounds.Height * relativeBounds.Y));

            // Rotating back by the adorner angle around the new center gives the screen position
            // of the shape center.
            Point rotatedTopLeft = start.Rotate(newAdornerCenter, this.adornerAngle);

            // Position is the top-left, so half the new size is subtracted from the center.
            shape.Position = new Point(rotatedTopLeft.X - (newSize.Width / 2), rotatedTopLeft.Y - (newSize.Height / 2));
            shape.Width = newSize.Width;
            shape.Height = newSize.Height;
        }

        private void ResizeConnection(IConnection connection, Rect selectionBounds, Point rotationCenter)
        {
            // Null also covers items that are neither shapes nor connections, cast by
            // InternalResize.
            if (connection == null || !this.connectionToPositionMap.ContainsKey(connection))
            {
                return;
            }

            // Only ends with no source or target are moved here.
            if (connection.Source == null)
            {
                var startPoint = CalculateRelativePoint(this.connectionToPositionMap[connection].Item1, selectionBounds);
                connection.StartPoint = startPoint.Rotate(rotationCenter, this.adornerAngle);
            }

            if (connection.Target == null)
            {
                var endPoint = CalculateRelativePoint(this.connectionToPositionMap[connection].Item2, selectionBounds);
                connection.EndPoint = endPoint.Rotate(rotationCenter, this.adornerAngle);
            }

            // Called whether or not an end was moved.
            connection.Update(false);
        }

        private Rect UpdateAdornerBounds(Size newSize)
        {
            // Laying out from the pinned point keeps it fixed as-is only when it is the top-left,
            // the SouthEastNorthWest case.
            Rect newBounds = new Rect(this.pinnedPoint, newSize);
            Point newPinnedPoint = this.pinnedPoint;
            // Negative half size, passed as an offset to the corner and center helpers below.
            Point halfSize = new Point(-newSize.Width / 2, -newSize.Height / 2);

            // For the other listed handles, the corner helpers with the angle turned by
            // InverseAngle give the anchor for the new size.
            switch (this.resizeDirection)
            {
                case ResizeDirection.NorthWestSouthEast:
                    newPinnedPoint = newBounds.BottomRight(this.adornerAngle + InverseAngle, halfSize);
                    break;
                case ResizeDirection.NorthEastSouthWest:
                    newPinnedPoint = newBounds.BottomLeft(this.adornerAngle + InverseAngle, halfSize);
                    break;
                case ResizeDirection.SouthWestNorthEast:
                    newPinnedPoint = newBounds.TopRight(this.adornerAngle + InverseAngle, halfSize);
                    break;
                default:
                    break;
            }

            newBounds = new Rect(newPinnedPoint, newSize);
            // Rotating the anchor back by the adorner angle around the rotated center yields the
            // top-left of the returned rect in the adorner's unrotated frame.
            newPinnedPoint = newPinnedPoint.Rotate(newBounds.Center(this.adornerAngle, halfSize), -this.adornerAngle);

            return new Rect(newPinnedPoint, newSize);
        }

        private void OnResizing(Rect newBounds, Point mousePosition)
        {
            if (this.Resizing != null)
            {
                this.Resizing(this, new ResizingEventArgs(this.selectedItems, newBounds, mousePosition));
            }
        }

        private bool OnStartResizing(Point currentPoint)
        {
            // Set before the handlers run so they see the resize as active; a cancel turns it back
            // off, and with no handlers it stays true.
            this.IsResizing = true;
            if (this.StartResizing != null)
            {
                var args = new CancelingManipulationEventArgs(currentPoint);
                this.StartResizing(this, args);
                this.IsResizing = !args.Cancel;
            }

            return this.IsResizing;
        }

        private void OnCompleteResizing(Rect finalBounds, Point mousePosition)
        {
            if (this.CompleteResizing != null)
            {
                this.CompleteResizing(this, new ResizingEventArgs(this.selectedItems, finalBounds, mousePosition));
            }
        }
    }
}
