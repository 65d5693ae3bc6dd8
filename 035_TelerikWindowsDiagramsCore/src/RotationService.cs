/*
 * Rotates a selection of diagram items by following the mouse around a pivot, and raises start,
 * progress and completion events along the way. The caller runs InitializeRotate first to capture
 * the items, the adorner bounds and the starting angle. StartRotate then fires the cancelable
 * StartRotating event, and Rotate is called repeatedly as the mouse moves. CompleteRotate fires
 * CompleteRotating with the whole sweep from the start angle to the last applied angle, then drops
 * the item reference. The private fields are shared state, valid only between InitializeRotate and
 * CompleteRotate.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Class providing the default rotating behavior.
    /// </summary>
    public class RotationService : GraphServiceBase, IRotationService
    {
        /// <summary>
        /// Pivot captured at initialization; every mouse angle is measured from this point, so it
        /// stays fixed for the whole drag.
        /// </summary>
        private Point centerPointAtStart;

        /// <summary>
        /// Angle at initialization, reported as the old angle when rotation completes.
        /// </summary>
        private double startAngle;

        private IEnumerable<IDiagramItem> selectedItems;

        /// <summary>
        /// Last angle actually applied to the items; Rotate applies only the difference between
        /// this and the new angle.
        /// </summary>
        private double currentAngle;

        private Rect adornerBounds;

        public RotationService(IGraphInternal graph)
            : base(graph)
        {
        }

        /// <summary>
        /// Occurs when the manipulation start event is about to occur..
        /// </summary>
        public event EventHandler<CancelingManipulationEventArgs> StartRotating;

        /// <summary>
        /// Occurs when the diagram item is rotating.
        /// </summary>
        public event EventHandler<RotatingEventArgs> Rotating;

        /// <summary>
        /// Occurs before the diagram item is rotated.
        /// </summary>
        public event EventHandler<RotatingEventArgs> CompleteRotating;
        
        /// <summary>
        /// Gets value indicates the <see cref="IRotationService" /> is currently manipulated.
        /// </summary>
        /// <value><c>true</c> if this instance is rotating; otherwise, <c>false</c>.</value>
        public bool IsRotating { get; private set; }

        /// <summary>
        /// Initializes the manipulation from the specified items, angle and bounds.
        /// </summary>
        /// <param name="newSelectedItems">The new selected items.</param>
        /// <param name="adornerAngle">The adorner angle.</param>
        /// <param name="bounds">The bounds.</param>
        public virtual void InitializeRotate(IEnumerable<IDiagramItem> newSelectedItems, double adornerAngle, Rect bounds)
        {
            this.selectedItems = newSelectedItems;
            this.adornerBounds = bounds;
            // The centre is computed using the new adorner angle, which is also assigned on the
            // next line.
            this.centerPointAtStart = this.adornerBounds.Center(adornerAngle);
            // Both angles start equal, so the first Rotate call measures its step from the
            // adorner's own angle.
            this.startAngle = this.currentAngle = adornerAngle;
        }

        /// <summary>
        /// Starts the rotate.
        /// </summary>
        /// <param name="currentPoint">The current point.</param>
        /// <returns>True if manipulation succeeds, false - otherwise</returns>
        public virtual bool StartRotate(Point currentPoint)
        {
            return this.OnStartRotating(currentPoint);
        }

        /// <summary>
        /// Completes the manipulation.
        /// </summary>
        /// <param name="mousePoint">The mouse point.</param>
        public virtual void CompleteRotate(Point mousePoint)
        {
            // Items are cleared only after the completion event, so its handlers still receive the
            // selection.
            this.IsRotating = false;
            this.OnCompleteRotating(mousePoint);
            this.selectedItems = null;
        }

        /// <summary>
        /// Manipulates the specified items to the currentPoint.
        /// </summary>
        /// <param name="mousePosition">The mouse position.</param>
        public virtual void Rotate(Point mousePosition)
        {
            // Flooring keeps angles whole, so the one-degree test below only lets through a change
            // of a full degree. For example, 47.8 becomes 47.
            var newAngle = Math.Floor(this.CalculateRotationAngle(mousePosition));
            if (this.Graph.IsSnapToGridEnabled)
            {
                // Rounds down to a multiple of the snap step; with a step of 5, an angle of 47
                // becomes 45.
                newAngle = Math.Floor(newAngle / DiagramConstants.RotationAngleSnap) * DiagramConstants.RotationAngleSnap;
            }

            // Skips the step when the angle has not changed. This includes the NaN fallback, which
            // returns the current angle unchanged.
            if (Math.Abs(this.currentAngle - newAngle) < Utils.Epsilon ||
                Math.Abs(newAngle - this.currentAngle) < 1)
            {
                return;
            }

            // The pivot uses the angle already applied, so it matches where the items currently
            // are.
            var selectionBoundsCenter = this.adornerBounds.Center(this.currentAngle);

            if (this.selectedItems != null)
            {
                // Places every shape before any connection is updated.
                foreach (IDiagramItem item in this.selectedItems.OrderBy(m => m is IShape ? 0 : 1))
                {
                    var shape = item as IShape;
                    if (shape != null)
                    {
                        RotateShape(shape, newAngle, selectionBoundsCenter, this.currentAngle, this.selectedItems.Count() > 1);
                    }
                    else
                    {
                        RotateConnection(item as IConnection, newAngle, selectionBoundsCenter, this.currentAngle);
                    }
                }
            }

            // Runs once per applied step, after all items have moved.
            ContainerService.OnChildrenBoundsChange(this.selectedItems);

            // Reports the previous angle; this call must come before the assignment below, or old
            // and new would be equal.
            this.OnRotating(this.selectedItems, this.currentAngle, newAngle, mousePosition);

            this.currentAngle = newAngle;
        }

        protected virtual double CalculateRotationAngle(Point newPoint)
        {
            var newAngle = Utils.FindAngle(this.centerPointAtStart, newPoint);

            // Recomputes the centre from the stored bounds and start angle, and compares it to the
            // captured pivot at two decimals.
            var correctPoint = this.adornerBounds.Center(this.startAngle);

            if (Math.Abs(Math.Round(this.centerPointAtStart.X, 2) - Math.Round(correctPoint.X, 2)) > Utils.Epsilon ||
                Math.Abs(Math.Round(this.centerPointAtStart.Y, 2) - Math.Round(correctPoint.Y, 2)) > Utils.Epsilon)
            {
                // Shifts the angle by one degree when the two centres differ.
                newAngle += 1;
            }

            if (double.IsNaN(newAngle))
            {
                return this.currentAngle;
            }

            return newAngle;
        }

        private static void RotateShape(IShape shape, double newAngle, Point selectionBoundsCenter, double oldAngle, bool isMultiselection)
        {
            if (isMultiselection)
            {
                // Takes the bounds before the angle changes; their width and height are used to
                // place the shape.
                Rect bounds = shape.Bounds;

                // Each item in a group turns by the same step rather than taking one absolute
                // angle.
                shape.RotationAngle += (newAngle - oldAngle) % 360;

                // Moves the shape's centre around the group pivot. For example, a 20 by 10 shape
                // centred at (10,5) gets its centre rotated, and its position is then set to that
                // centre minus (10,5).
                var newShapeCenter = bounds.Center().Rotate(selectionBoundsCenter, newAngle - oldAngle);

                shape.Position = new Point(newShapeCenter.X - (bounds.Width / 2), newShapeCenter.Y - (bounds.Height / 2));
            }
            else
            {
                // A lone shape turns in place, so it takes the absolute angle.
                shape.RotationAngle = newAngle;
            }
        }

        private static void RotateConnection(IConnection connection, double newAngle, Point selectionBoundsCenter, double oldAngle)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.ConnectionType == ConnectionType.Bezier)
            {
                // A Bezier connection is only refreshed, not rotated point by point.
                connection.Update(false);
            }
            else
            {
                // Works on a copy of all points, endpoints included, turned by the same step
                // around the group pivot.
                IList<Point> state = connection.AllPoints().Clone().ToList();
                double angle = newAngle - oldAngle;
                for (int i = 0; i < state.Count; i++)
                {
                    state[i] = state[i].Rotate(selectionBoundsCenter, angle);
                }

                UpdateConnection(connection, state);
            }
        }

        private static void UpdateConnection(IConnection connection, IList<Point> state)
        {
            var endpoints = new Tuple<Point, Point>(state.First(), state.Last());
            connection.SetConnectionEndPoints(endpoints);
            // The first and last points are the endpoints; only points between them are stored as
            // intermediate connection points.
            if (state.Count > 2)
            {
                IList<Point> cps = state.Clone();
                cps.RemoveAt(0);
                cps.RemoveLast();
                ConnectionUtilities.SetConnectionPoints(connection, cps);
            }

            connection.Update(false);
        }

        private bool OnStartRotating(Point currentPoint)
        {
            // Rotation counts as started unless a StartRotating handler sets Cancel.
            this.IsRotating = true;
            if (this.StartRotating != null)
            {
                var args = new CancelingManipulationEventArgs(currentPoint);
                this.StartRotating(this, args);
                this.IsRotating = !args.Cancel;
            }

            return this.IsRotating;
        }

        private void OnCompleteRotating(Point mousePoint)
        {
            if (this.CompleteRotating != null)
            {
                this.CompleteRotating(this, new RotatingEventArgs(this.selectedItems, this.startAngle, this.currentAngle, mousePoint));
            }
        }

        private void OnRotating(IEnumerable<IDiagramItem> items, double oldAngle, double newAngle, Point mousePosition)
        {
            if (this.Rotating != null)
            {
                this.Rotating(this, new RotatingEventArgs(items, oldAngle, newAngle, mousePosition));
            }
        }
    }
}
