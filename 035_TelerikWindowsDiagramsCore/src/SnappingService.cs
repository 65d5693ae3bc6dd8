/*
 * Corrects item drag positions so that items snap to other shapes, to the grid, or to both.
 * `InitializeSnap` records the dragged main item, the enabled modes, the static shapes to snap
 * against and the starting pointer position. Each following `SnapItems` call turns the raw pointer
 * move into a corrected position and remembers it as the base for the next move. `ClearSnap`
 * resets the state and tells listeners to drop any snapping lines. The geometry of item-to-item
 * snapping is delegated to a replaceable `SnappingEngine`.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class SnappingService : GraphServiceBase, ISnappingService
    {
        private SnappingEngine snappingEngine = new SnappingEngine();
        private IDiagramItem mainItem;
        private bool isSnapToItemsEnabled;
        private bool isSnapToGridEnabled;

        /// <summary>
        /// Holds the shapes that stay put during the drag, with their bounds captured when snapping
        /// is initialised.
        /// </summary>
        private HashSet<SnappingItem> listOfStaticItems = new HashSet<SnappingItem>();
        /// <summary>
        /// Holds the last snapped position, not the last raw pointer position, so corrections do
        /// not accumulate error across moves.
        /// </summary>
        private Point previousMousePosition;

        public SnappingService(IGraphInternal graph)
            : base(graph)
        { }
        
        public event EventHandler<SnappingLinesCalculatedEventArgs> SnappingLinesCalculated;

        private int SnapX
        {
            // With no graph, the grid step is 0 in both directions.
            get { return (this.Graph == null) ? 0 : this.Graph.SnapX; }
        }

        private int SnapY
        {
            get { return (this.Graph == null) ? 0 : this.Graph.SnapY; }
        }

        public virtual void InitializeSnap(IEnumerable<IShape> staticItems, IDiagramItem mainItem, bool isSnapToItemsEnabled, bool isSnapToGridEnabled, Point initialPosition)
        {
            this.mainItem = mainItem;
            this.isSnapToItemsEnabled = isSnapToItemsEnabled;
            this.isSnapToGridEnabled = isSnapToGridEnabled;

            // The static set is rebuilt only when item snapping is on. Otherwise the set kept by
            // the previous session or by `ClearSnap` stays in place.
            if (this.isSnapToItemsEnabled)
            {
                this.listOfStaticItems = CreateStaticItems(staticItems);
            }

            this.previousMousePosition = initialPosition;
        }

        public virtual Point SnapPoint(Point point)
        {
            return point.Snap(this.SnapX, this.SnapY);
        }

        public virtual Point SnapItems(IEnumerable<IDiagramItem> selectedItems, Point newPosition)
        {
            // Example: previous (10,10) and new (17,12) give diff (7,2). If the offset is (3,-2),
            // tempMove is (10,0) and the result is (20,10), which becomes the next previous
            // position.
            Point diff = newPosition.Substract(this.previousMousePosition);
            Point offset = this.CalculateSnappingOffset(selectedItems, diff);

            Point tempMove = diff.Add(offset);
            Point result = this.previousMousePosition.Add(tempMove);

            this.previousMousePosition = result;
            return result;
        }

        public virtual void ClearSnap()
        {
            this.listOfStaticItems = new HashSet<SnappingItem>();
            this.mainItem = null;
            // Passing null sends empty snapping-line lists, which listeners can use to remove
            // drawn guides.
            OnSnappingLinesCalculated(null);
        }

        public virtual void SetSnappingEngine(SnappingEngine snappingEngine)
        {
            // A null engine is rejected here, so `CalculateSnappingOffset` can call the engine
            // without a null check.
            if (snappingEngine == null)
            {
                throw new ArgumentNullException("snappingEngine", "The snapping engine can not be null.");
            }
            
            this.snappingEngine = snappingEngine;
        }

        private static HashSet<SnappingItem> CreateStaticItems(IEnumerable<IShape> shapes)
        {
            HashSet<SnappingItem> items = new HashSet<SnappingItem>();
            foreach (IShape shape in shapes)
            {
                SnappingItem snapItem = new SnappingItem(shape, shape.ActualBounds);
                items.Add(snapItem);
            }

            return items;
        }

        private static HashSet<SnappingItem> CreateItemsToSnap(IEnumerable<IDiagramItem> diagramItems, Point offset)
        {
            HashSet<SnappingItem> items = new HashSet<SnappingItem>();
            foreach (IDiagramItem diagramItem in diagramItems)
            {
                IShape shape = diagramItem as IShape;
                // Plain shapes use their actual bounds. Other diagram items fall back to `Bounds`.
                Rect bounds = shape != null ? shape.ActualBounds : diagramItem.Bounds;
                // The bounds are shifted by the raw pointer delta, so the engine tests where the
                // items would land before any correction.
                Rect newBounds = new Rect(
                    bounds.Left + offset.X,
                    bounds.Top + offset.Y,
                    bounds.Width,
                    bounds.Height);

                SnappingItem snapItem = new SnappingItem(diagramItem, newBounds);
                items.Add(snapItem);
            }

            return items;
        }

        private Point CalculateSnappingOffset(IEnumerable<IDiagramItem> selectedItems, Point offset)
        {
            Point result = new Point(0, 0);
            SnappingEngine.SnappingInfo si = SnappingEngine.SnappingInfo.Empty;

            // Item snapping runs only when there is at least one static shape. Otherwise control
            // falls through to grid-only snapping.
            if (this.isSnapToItemsEnabled && this.listOfStaticItems.Count > 0)
            {
                Point realOffset = new Point(0, 0);
                // When grid snapping is also on, the grid correction for the main item is computed
                // first and passed to the engine as `realOffset`, so the engine can weigh it
                // against item snapping.
                if (this.isSnapToGridEnabled && this.mainItem != null)
                {
                    Point mainPoint = this.mainItem.Position.Add(offset);
                    Point snappedPoint = this.SnapPoint(mainPoint);
                    realOffset = snappedPoint.Substract(mainPoint);
                }

                var toSnap = CreateItemsToSnap(selectedItems, offset);
                si = this.snappingEngine.CalculateItemsToItemsSnapping(toSnap, this.listOfStaticItems, this.SnapX, this.SnapY, realOffset);
                // Snapping lines are only reported in this branch. Grid-only snapping raises no
                // event.
                OnSnappingLinesCalculated(si);

                result = new Point(si.DeltaX, si.DeltaY);
            }
            else if (this.isSnapToGridEnabled && this.mainItem != null)
            {
                // Example: main item at (40,40) moved by (7,2) gives mainPoint (47,42). If
                // `SnapPoint` returns (50,40), the correction is (3,-2).
                Point mainPoint = this.mainItem.Position.Add(offset);
                Point snappedPoint = this.SnapPoint(mainPoint);

                result = snappedPoint.Substract(mainPoint);
            }

            // With neither mode active, or grid snapping without a main item, the correction is
            // (0,0) and the raw move passes through unchanged.
            return result;
        }

        private void OnSnappingLinesCalculated(SnappingEngine.SnappingInfo snapInfo)
        {
            // Null is replaced with `SnappingInfo.Empty`, so handlers always receive non-null line
            // collections.
            snapInfo = snapInfo ?? SnappingEngine.SnappingInfo.Empty;
            var handler = this.SnappingLinesCalculated;
            if (handler != null)
            {
                var args = new SnappingLinesCalculatedEventArgs(snapInfo.VerticalSnappingLines, snapInfo.HorizontalSnappingLines);
                handler(this, args);
            }
        }
    }
}
