/*
 * Collects anchor and control points while a shape is drawn and reports each change through the
 * Drawing event. A caller sets the target shape and tool with InitializeDraw, opens a session with
 * StartDraw, feeds points through DrawPoints, and ends with CompleteDraw, which raises a final
 * complete event and then resets the points and the shape. SetState and the RemoveLast methods
 * change the same two point lists outside that sequence. CreateDrawCommand turns point snapshots
 * into path geometries through CreateShapeGeometry and wraps them in redo and undo actions that
 * can also push those points back into the service through SetState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Diagrams.Core
{
    public class DrawingService : GraphServiceBase, IDrawingService
    {
        /// <summary>
        /// Points accumulate in call order; StartDraw, CompleteDraw and ClearPoints empty them, and
        /// SetState replaces their contents while keeping the same list instances.
        /// </summary>
        private readonly IList<Point> anchorPoints = new List<Point>();
        private readonly IList<Point> controlPoints = new List<Point>();

        public IGeometryShape ActiveShape { get; private set; }

        /// <summary>
        /// Returns the backing list itself, so a caller holding it sees later additions, removals
        /// and clears.
        /// </summary>
        public IEnumerable<Point> AnchorPoints
        {
            get
            {
                return this.anchorPoints;
            }
        }

        public IEnumerable<Point> ControlPoints
        {
            get
            {
                return this.controlPoints;
            }
        }

        public bool IsDrawing { get; private set; }

        public DrawingService(IGraphInternal graph)
            : base(graph)
        {
        }

        public event System.EventHandler<DrawingEventArgs> Drawing;

        /// <summary>
        /// Set by InitializeDraw and passed in every Drawing event; CompleteDraw clears ActiveShape
        /// but leaves this value in place.
        /// </summary>
        private string currentTool;

        /// <summary>
        /// Sets no drawing flag and clears no points, so StartDraw must follow before DrawPoints
        /// accepts input.
        /// </summary>
        public virtual void InitializeDraw(IGeometryShape activeShape, string toolName)
        {
            this.currentTool = toolName;
            this.ActiveShape = activeShape;
        }
        public virtual void StartDraw()
        {
            this.IsDrawing = true;
            // Clearing here keeps a new session from inheriting points left by SetState or an
            // earlier session.
            this.ClearPoints();
        }

        /// <summary>
        /// Either point may be null; each non-null one is appended and a single non-complete event
        /// is raised for the call. Returns false when no session is open or both are null, so
        /// DrawPoints(null, null) adds nothing and raises nothing. The event is also skipped when
        /// ActiveShape is null, yet the points are still stored and true is returned.
        /// </summary>
        public virtual bool DrawPoints(Point? anchorPoint, Point? controlPoint, bool isUndoable = false)
        {
            var canDraw = false;

            if (this.IsDrawing)
            {
                if (anchorPoint != null)
                {
                    this.anchorPoints.Add(anchorPoint.Value);
                    canDraw = true;
                }

                if (controlPoint != null)
                {
                    this.controlPoints.Add(controlPoint.Value);
                    canDraw = true;
                }

                if (canDraw)
                {
                    this.OnDrawing(false, isUndoable);
                }
            }

            return canDraw;
        }

        /// <summary>
        /// The event is raised before the reset because OnDrawing needs a non-null ActiveShape and
        /// handlers need the final points; nulling the shape first would silence the completion
        /// event.
        /// </summary>
        public virtual void CompleteDraw()
        {
            if (this.IsDrawing)
            {
                this.OnDrawing(isComplete: true);
                this.IsDrawing = false;
                this.ClearPoints();
                this.ActiveShape = null;
            }
        }

        /// <summary>
        /// Sets the provided shape and points to the drawing service and raises the drawing event.
        /// The drawing is reported as complete when the service is not drawing.
        /// </summary>
        public void SetState(IGeometryShape shape, IEnumerable<Point> anchorPoints, IEnumerable<Point> controlPoints)
        {
            this.ActiveShape = shape;
            this.anchorPoints.Clear();
            this.controlPoints.Clear();
            this.anchorPoints.AddRange(anchorPoints);
            this.controlPoints.AddRange(controlPoints);

            // The event is complete when no session is open, so an undo after CompleteDraw reports
            // a finished shape while one during drawing reports progress.
            bool isComplete = !this.IsDrawing;
            this.OnDrawing(isComplete);
        }

        /// <summary>
        /// Removes without raising Drawing; an empty list is left as is.
        /// </summary>
        public void RemoveLastControlPoint()
        {
            if (this.controlPoints.Count > 0)
            {
                this.controlPoints.RemoveLast();
            }
        }

        public void RemoveLastAnchorPoint()
        {
            if (this.anchorPoints.Count > 0)
            {
                this.anchorPoints.RemoveLast();
            }
        }

        /// <summary>
        /// Builds an open path with one straight segment from startPoint to endPoint.
        /// </summary>
        public Geometry CreateHandlesGeometry(Point startPoint, Point endPoint, FillRule fillRule)
        {
            var geometry = new PathGeometry() { FillRule = fillRule };

            var figure = new PathFigure() { StartPoint = startPoint };
            var segment = new LineSegment() { Point = endPoint };
            figure.Segments.Add(segment);

            geometry.Figures.Add(figure);

            return geometry;
        }

        /// <summary>
        /// Returns null for no segments. Only complete segments become path segments; when none are
        /// complete the result is a unit ellipse at the origin instead of a path holding only a
        /// start point.
        /// </summary>
        public Geometry CreateShapeGeometry(IEnumerable<DrawingToolSegment> segments, DrawingShapeInfo shapeInfo)
        {
            if (segments.Count() == 0)
            {
                return null;
            }

            var geometry = new PathGeometry() { FillRule = shapeInfo.FillRule };

            var figure = new PathFigure() { IsFilled = shapeInfo.IsShapeFilled, IsClosed = shapeInfo.IsShapeClosed };
            geometry.Figures.Add(figure);

            // Every coordinate is shifted by this point so the geometry is local;
            // CreateDrawCommand puts the same point into shape.Position to place it back.
            var normalizationPoint = DrawingToolSegment.GetNormalizationPoint(segments);
            figure.StartPoint = segments.First().AnchorPoint1.Substract(normalizationPoint);
            figure.Segments.AddRange(segments.Where(s => s.IsComplete).Select(s => s.GetPathSegment(normalizationPoint)));

            if (figure.Segments.Count == 0)
            {
                return new EllipseGeometry { Center = new Point(0, 0), RadiusX = 1, RadiusY = 1 };
            }
            return geometry;
        }

        /// <summary>
        /// Creates a command that applies the <paramref name="newState"/> to the provided shape and restores the <paramref name="oldState"/> on undo.
        /// When <paramref name="isUndoable"/> is set to true and the drawing is not complete, redo also restores the drawing state.
        /// </summary>
        public DrawCommand CreateDrawCommand(IGeometryShape shape, DrawingState oldState, DrawingState newState, bool isComplete, bool isUndoable, DrawingShapeInfo shapeInfo)
        {
            // Both geometries are built once when the command is created, so repeated redo and
            // undo reuse them rather than rebuilding from points.
            var newSegments = DrawingToolSegment.GetSegments(newState.AnchorPoints, newState.ControlPoints);
            var newNormPoint = DrawingToolSegment.GetNormalizationPoint(newSegments);
            var newGeometry = this.CreateShapeGeometry(newSegments, shapeInfo);
            Action<object> redo = (p) =>
            {
                shape.Geometry = newGeometry;
                shape.Position = newNormPoint;

                // Only an undoable, unfinished draw resyncs the service points on redo; a finished
                // draw changes only the shape.
                if (isUndoable && !isComplete)
                {
                    this.SetState(shape, newState.AnchorPoints, newState.ControlPoints);
                }
            };

            var oldSegments = DrawingToolSegment.GetSegments(oldState.AnchorPoints, oldState.ControlPoints);
            var oldNormPoint = DrawingToolSegment.GetNormalizationPoint(oldSegments);
            var oldGeometry = this.CreateShapeGeometry(oldSegments, shapeInfo);
            Action<object> undo = (p) =>
            {
                shape.Geometry = oldGeometry;
                shape.Position = oldNormPoint;
                // Undo always restores the service points, and SetState decides completeness from
                // the current IsDrawing rather than from the command.
                this.SetState(shape, oldState.AnchorPoints, oldState.ControlPoints);
            };

            return new DrawCommand("DrawShape", shape, isComplete, oldState, newState, redo, undo);
        }

        public void ClearPoints()
        {
            this.anchorPoints.Clear();
            this.controlPoints.Clear();
        }
        /// <summary>
        /// Nothing is raised when there are no subscribers or no active shape.
        /// </summary>
        private void OnDrawing(bool isComplete = false, bool isUndoable = false)
        {
            if (this.Drawing != null && this.ActiveShape != null)
            {
                this.Drawing(this, new DrawingEventArgs(this.ActiveShape,
                                                                this.AnchorPoints,
                                                                this.ControlPoints,
                                                                isComplete,
                                                                isUndoable,
                                                                this.currentTool));
            }
        }
    }
}
