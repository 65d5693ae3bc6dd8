namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Class providing functionality for Graph segmentation, which allows Graph to find Shapes based on their location.
    /// </summary>
    public class SegmentationService : GraphServiceBase, ISegmentationService
    {
        /// <summary>
        /// Sparse grid: a cell is created the first time a query or mapping touches it, and it is
        /// never removed, even when it is empty.
        /// </summary>
        private readonly Dictionary<DiagramSegmentPosition, DiagramShapeSegment> segments = new Dictionary<DiagramSegmentPosition, DiagramShapeSegment>();
        /// <summary>
        /// Reverse index from shape to its cells, so that unmapping or remapping a shape does not
        /// need to scan the whole grid.
        /// </summary>
        private readonly Dictionary<IShape, List<DiagramShapeSegment>> shapeToSegments = new Dictionary<IShape, List<DiagramShapeSegment>>();
        private int segmentStep = DiagramConstants.SegmentStep;

        public SegmentationService(IGraphInternal graph)
            : base(graph)
        {
        }

        /// <summary>
        /// Gets or sets Segmentation Step.
        /// </summary>
        public int SegmentStep
        {
            get
            {
                return this.segmentStep;
            }

            set
            {
                // Changing the step changes the index of every cell, so both maps are rebuilt from
                // the graph's current shapes.
                if (this.segmentStep != value)
                {
                    this.segmentStep = value;
                    this.segments.Clear();
                    this.shapeToSegments.Clear();
                    this.MapShapes(this.Graph.Shapes);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the segmentation service is enabled.
        /// </summary>
        public virtual bool IsSegmentationEnabled
        {
            get
            {
                return this.segmentStep > 0;
            }
        }

        /// <summary>
        /// Puts Shapes in <see cref="Graph"/> to appropriate Segments.
        /// </summary>
        /// <param name="shapes">Shapes to be mapped.</param>
        public virtual void MapShapes(IEnumerable<IShape> shapes)
        {
            foreach (IShape shape in shapes)
            {
                this.MapShape(shape);
            }
        }

        /// <summary>
        /// Puts Shape in <see cref="Graph"/> to appropriate Segments.
        /// </summary>
        /// <param name="shape">Shape to be mapped.</param>
        public virtual void MapShape(IShape shape)
        {
            this.MapShape(shape, shape.ActualBounds);
        }

        /// <summary>
        /// Puts Shape in <see cref="Graph "/>to appropriate Segments.
        /// </summary>
        /// <param name="shape">Shape to be mapped.</param>
        /// <param name="bounds">Bounds to search.</param>
        public virtual void MapShape(IShape shape, Rect bounds)
        {
            // A shape with zero size is never mapped, and any cells it already occupies are left
            // as they are.
            if (bounds.Width == 0 && bounds.Height == 0)
            {
                return;
            }

            // no segmentation if SegmentStep <= 0
            if (this.SegmentStep <= 0)
            {
                return;
            }

            IEnumerable<DiagramShapeSegment> allContainingSegments = this.GetShapeSegments(bounds);
            // Cells the shape no longer overlaps are dropped first. Cells it still overlaps stay
            // listed and only new ones are appended below.
            this.UnmapSegments(shape, allContainingSegments);
            // Only cells where AddItem returns true are recorded, which keeps cells the shape was
            // already in from being listed twice.
            foreach (DiagramShapeSegment segment in allContainingSegments.Where(segment => segment.AddItem(shape)))
            {
                this.MapSegments(shape, segment);
            }
        }

        /// <summary>
        /// Removes Shape from Segments it belongs to.
        /// </summary>
        /// <param name="shape">Shape to be unmapped.</param>
        public virtual void UnmapShape(IShape shape)
        {
            // A shape that was never mapped is ignored, so calling this twice is harmless.
            if (this.shapeToSegments.ContainsKey(shape))
            {
                foreach (var segment in this.shapeToSegments[shape])
                {
                    segment.RemoveItem(shape);
                }

                this.shapeToSegments.Remove(shape);
            }
        }

        /// <summary>
        /// Gets Shapes contained in the rectangle around a <see cref="Point"/>.
        /// </summary>
        /// <param name="point"><see cref="Point"/> around which the search is performed.</param>
        /// <param name="delta">Distance from the <see cref="Point"/> to the search bounds.</param>
        /// <returns>Enumeration of Shapes.</returns>
        public virtual IEnumerable<IShape> GetShapes(Point point, double delta)
        {
            // Square search area with the point at its centre, e.g. point (50,50) and delta 5 give
            // the rect (45,45,10,10).
            return this.GetShapes(new Rect(point.X - delta, point.Y - delta, 2 * delta, 2 * delta));
        }

        /// <summary>
        /// Gets Shapes contained in the <see cref="Rect"/>.
        /// </summary>
        /// <param name="rect"><see cref="Rect"/> to search in.</param>
        /// <returns>Enumeration of Shapes.</returns>
        public virtual IEnumerable<IShape> GetShapes(Rect rect)
        {
            // A shape that spans several found cells is returned only once.
            List<IShape> shapes = new List<IShape>();
            IEnumerable<DiagramShapeSegment> foundSegments = this.GetShapeSegments(rect);

            foreach (DiagramShapeSegment segment in foundSegments)
            {
                shapes.AddRange(segment.Items);
            }

            return shapes.Distinct().ToList();
        }

        /// <summary>
        /// Creates any cell it visits, so read-only queries also grow the grid.
        /// </summary>
        private IEnumerable<DiagramShapeSegment> GetShapeSegments(Rect bounds)
        {
            var topLeft = bounds.TopLeft;
            var bottomRight = bounds.BottomRight;

            // The int cast truncates toward zero, e.g. with step 25, X = 30 gives cell 1 and X =
            // -8 gives cell 0. The correction below handles the second case.
            int minXSegmentIndex = (int)topLeft.X / this.SegmentStep;
            int minYSegmentIndex = (int)topLeft.Y / this.SegmentStep;

            // The maximum indexes get no negative correction, so a bottom-right corner in the
            // range (-step, 0) still resolves to cell 0.
            int maxXSegmentIndex = (int)bottomRight.X / this.SegmentStep;
            int maxYSegmentIndex = (int)bottomRight.Y / this.SegmentStep;

            // For shape with Topleft Point(-8,0) the index should be -1 in order there to be mapping.
            // We do this due to the negative distortion that happens in: (int)-8/25. Here the estimated value for the index is 0. It should be -1.
            // This wouldn't be needed if Point(-8,0) had Topleft Point(-25,0), which is already round. But we cannot have such behavior because the effect might be unexpected.
            if (minXSegmentIndex == 0 && topLeft.X < 0 && this.SegmentStep > -topLeft.X)
            {
                minXSegmentIndex = -1;
            }

            if (minYSegmentIndex == 0 && topLeft.Y < 0 && this.SegmentStep > -topLeft.Y)
            {
                minYSegmentIndex = -1;
            }

            DiagramSegmentPosition upperLeftCorner = new DiagramSegmentPosition(minXSegmentIndex, minYSegmentIndex);
            DiagramSegmentPosition lowerRightCorner = new DiagramSegmentPosition(maxXSegmentIndex, maxYSegmentIndex);

            var containingSegments = new List<DiagramShapeSegment>();
            for (int y = upperLeftCorner.Y; y <= lowerRightCorner.Y; y++)
            {
                for (int x = upperLeftCorner.X; x <= lowerRightCorner.X; x++)
                {
                    DiagramSegmentPosition position = new DiagramSegmentPosition(x, y);
                    DiagramShapeSegment segment;

                    if (!this.segments.TryGetValue(position, out segment))
                    {
                        segment = new DiagramShapeSegment(position);
                        this.segments.Add(position, segment);
                    }

                    containingSegments.Add(segment);
                }
            }

            return containingSegments;
        }

        private void UnmapSegments(IShape shape, IEnumerable<DiagramShapeSegment> except)
        {
            if (!this.shapeToSegments.ContainsKey(shape))
            {
                this.shapeToSegments.Add(shape, new List<DiagramShapeSegment>());
            }

            List<DiagramShapeSegment> currentSegments = this.shapeToSegments[shape];

            // unmap incorrect segments
            for (int i = 0; i < currentSegments.Count; i++)
            {
                // Contains runs a linear search over the list of cells for every current segment.
                if (!except.Contains(currentSegments[i]))
                {
                    currentSegments[i].RemoveItem(shape);
                    currentSegments.RemoveAt(i);
                    i--;
                }
            }
        }

        private void MapSegments(IShape shape, DiagramShapeSegment segment)
        {
            this.shapeToSegments[shape].Add(segment);
        }
    }
}
