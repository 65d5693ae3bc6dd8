namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Class providing functionality to create and maintain an adorner of Selected Shapes.
    /// </summary>
    public class AdornerService : GraphServiceBase, IAdornerService
    {
        /// <summary>
        /// Margin in pixels used to enlarge the frame. The enlarged frame is only used when more
        /// than one item is selected.
        /// </summary>
        private const int InflateValue = 7;
        private IEnumerable<IDiagramItem> selectedItems;
        private Rect inflatedAdornerBounds = Rect.Empty;
        private Rect adornerBounds = Rect.Empty;

        public AdornerService(IGraphInternal graph)
            : base(graph)
        {
        }

        /// <summary>
        /// Gets angle of adorner (only valid when there is one selected node).
        /// </summary>
        public double AdornerAngle { get; private set; }

        /// <summary>
        /// Gets the whole Adorner's bounds.
        /// </summary>
        public Rect AdornerBounds
        {
            get
            {
                return this.adornerBounds;
            }

            private set
            {
                if (this.adornerBounds != value)
                {
                    this.adornerBounds = value;
                    // The enlarged copy is recomputed only when the bounds actually change, and
                    // the event is published only in that case too.
                    this.inflatedAdornerBounds = RectExtensions.InflateRect(value, InflateValue);

                    this.Graph.PublishDiagramEvent(DiagramEvent.SelectionBoundsChanged);
                }
            }
        }

        public Rect InflatedAdornerBounds
        {
            get
            {
                // With zero or one selected item the frame hugs the bounds and no margin is added.
                // Count() enumerates the selection on every read.
                if (this.selectedItems == null || this.selectedItems.Count() <= 1)
                {
                    return this.AdornerBounds;
                }

                return this.inflatedAdornerBounds;
            }
        }

        /// <summary>
        /// Gets the resize adorner part activation radius.
        /// </summary>
        public double ResizeActivationRadius
        {
            get
            {
                var resolver = this.Graph.GetAdornerPartResolver();

                if (resolver == null)
                {
                    // Without a part resolver no resize handles exist, so the activation radius is
                    // 0.
                    return 0;
                }

                return resolver.GetResizeActivationRadius();
            }
        }

        /// <summary>
        /// Gets position of adorner rotation point.
        /// </summary>
        /// <returns>Adorner's rotation point position.</returns>
        public Point RotationPoint()
        {
            var resolver = this.Graph.GetAdornerPartResolver();

            if (resolver != null)
            {
                // Passing false to the resolver leaves its meaning to the resolver itself. The
                // returned offset moves the handle away from the rotated frame's top centre.
                var bindings = resolver.GetRotationElementOffset(false);
                return this.InflatedAdornerBounds.CenterTop(this.AdornerAngle, new Point(), bindings);
            }

            // NaN means "no handle position" when there is no resolver. Callers have to check with
            // double.IsNaN, because NaN never compares equal to anything, including itself.
            return new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// Gets adorner top left corner position.
        /// </summary>
        /// <returns>Adorner top left corner position..</returns>
        public Point TopLeft()
        {
            var resolver = this.Graph.GetAdornerPartResolver();
            if (resolver != null)
            {
                var bindings = resolver.GetTopLeftResizeHandleOffset(false);
                return this.InflatedAdornerBounds.TopLeft(this.AdornerAngle, new Point(), bindings);
            }

            return new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// Gets adorner top right corner position.
        /// </summary>
        /// <returns>Adorner top right corner position.</returns>
        public Point TopRight()
        {
            IAdornerPartResolver resolver = this.Graph.GetAdornerPartResolver();
            if (resolver != null)
            {
                var bindings = resolver.GetTopRightResizeHandleOffset(false);
                return this.InflatedAdornerBounds.TopRight(this.AdornerAngle, new Point(), bindings);
            }

            return new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// Gets adorner bottom left corner position.
        /// </summary>
        /// <returns>Adorner bottom left corner position.</returns>
        public Point BottomLeft()
        {
            var resolver = this.Graph.GetAdornerPartResolver();
            if (resolver != null)
            {
                var bindings = resolver.GetBottomLeftResizeHandleOffset(false);
                return this.InflatedAdornerBounds.BottomLeft(this.AdornerAngle, new Point(), bindings);
            }

            return new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// Gets adorner bottom right corner position.
        /// </summary>
        /// <returns>Adorner bottom right corner position.</returns>
        public Point BottomRight()
        {
            var resolver = this.Graph.GetAdornerPartResolver();
            if (resolver != null)
            {
                var bindings = resolver.GetBottomRightResizeHandleOffset(false);
                return this.InflatedAdornerBounds.BottomRight(this.AdornerAngle, new Point(), bindings);
            }

            return new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// Gets position of adorner center.
        /// </summary>
        /// <returns>Adorner center position.</returns>
        public Point Center()
        {
            // Unlike the handle positions, this needs no resolver and is always a real point.
            return this.InflatedAdornerBounds.Center(this.AdornerAngle, new Point());
        }

        /// <summary>
        /// The collection is stored without copying, so later changes to it affect the inflation
        /// rule and the angle.
        /// </summary>
        public void UpdateSelectedItems(IEnumerable<IDiagramItem> newItems)
        {
            this.selectedItems = newItems;
        }

        /// <summary>
        /// Updates the position and size of the AdornerBounds with the specified value.
        /// </summary>
        /// <param name="newBounds">The new Bounds.</param>
        public virtual void UpdateAdornerBounds(Rect newBounds)
        {
            this.AdornerBounds = newBounds;
        }

        /// <summary>
        /// Updates the bounds position and size by moving or resizing the whole adorner.
        /// </summary>
        /// <param name="deltaPosition">The delta position.</param>
        /// <param name="deltaWidth">Delta Width.</param>
        /// <param name="deltaHeight">Delta Height.</param>
        public virtual void UpdateAdornerBounds(Point deltaPosition, double deltaWidth = 0, double deltaHeight = 0)
        {
            // Width and height are clamped to MinimumAdornerSize, but X and Y are not adjusted.
            // Shrinking from a left or top handle past the minimum therefore still moves the
            // frame.
            Rect adornerBounds =
                    new Rect(
                    this.AdornerBounds.X + deltaPosition.X,
                    this.AdornerBounds.Y + deltaPosition.Y,
                    Math.Max(DiagramConstants.MinimumAdornerSize, this.AdornerBounds.Width + deltaWidth),
                    Math.Max(DiagramConstants.MinimumAdornerSize, this.AdornerBounds.Height + deltaHeight));
            this.AdornerBounds = adornerBounds;
        }

        /// <summary>
        /// Updates the new angle of the adorner.
        /// </summary>
        /// <param name="newAngle">The new angle.</param>
        public virtual void UpdateAdornerAngle(double newAngle = double.NaN)
        {
            // With no selection ever set, even an explicit angle is ignored.
            if (this.selectedItems == null)
            {
                return;
            }

            if (!double.IsNaN(newAngle))
            {
                this.AdornerAngle = newAngle;
                return;
            }

            // Only a single selected shape carries its own rotation. Several items, or a single
            // item that is not a shape, give 0.
            if (this.selectedItems.Count() == 1 && this.selectedItems.ElementAt(0) is IShape)
            {
                this.AdornerAngle = (this.selectedItems.ElementAt(0) as IShape).RotationAngle;
            }
            else
            {
                this.AdornerAngle = 0;
            }
        }
    }
}
