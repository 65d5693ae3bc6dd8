/*
 * Moves a set of diagram items by pointer deltas and reports drag progress, hover-target changes,
 * drops and completion through events. The calls run in order: InitializeDrag records the press
 * point, and CanDrag holds off until the pointer leaves a threshold square. StartDrag lets
 * StartDragging handlers cancel the drag and takes a copy of the items, Drag applies each delta,
 * and CompleteDrag raises Drop and CompleteDragging before clearing the items and the hover
 * target. The fields currentDragPoint, draggingModels and lastDragOverShape carry state between
 * these calls. CreateAsyncDragCommand stands apart: it wraps shapes and connections in an undoable
 * composite command, seeded with their current positions and points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
namespace Telerik.Windows.Diagrams.Core
{
	public class DraggingService : GraphServiceBase, IDraggingService
	{
		private IEnumerable<IDiagramItem> draggingModels;
		private Point currentDragPoint;
		/// <summary>
		/// Top hit-tested shape from the previous Drag. It decides whether DragEnter or DragLeave
		/// fires and whether Drop fires at all; OnDragLeave and CompleteDrag reset it.
		/// </summary>
		private IDragDropAware lastDragOverShape;
		private Point startDragPoint;
		public event EventHandler<DragItemsEventArgs> DragEnter;
		public event EventHandler<DragItemsEventArgs> DragLeave;
		public event EventHandler<DragItemsEventArgs> Drop;
		public event EventHandler<CancelingPositionChangedEventArgs> StartDragging;
		public event EventHandler<PositionChangedEventArgs> CompleteDragging;
		public event EventHandler<PositionChangedEventArgs> Dragging;
		public bool IsDragging
		{
			get;
			private set;
		}
		public IEnumerable<IDiagramItem> DraggingModels
		{
			get
			{
				return this.draggingModels;
			}
		}
		public IDragDropAware DragOverShape
		{
			get
			{
				return this.lastDragOverShape;
			}
		}
		public DraggingService(IGraphInternal graph) : base(graph)
		{
		}
		public virtual void InitializeDrag(Point point)
		{
			// Both points start equal, so the first Drag delta is measured from the press point,
			// and CanDrag measures total travel from that same point.
			this.startDragPoint = (this.currentDragPoint = point);
		}
		/// <summary>
		/// If a handler cancels, draggingModels is not set (it stays null after a CompleteDrag), so
		/// Drag does nothing. ToList copies the sequence, so later changes to the caller's
		/// collection do not change which items move.
		/// </summary>
		public virtual bool StartDrag(IEnumerable<IDiagramItem> models, Point currentPoint)
		{
			bool isStarted = this.OnStartDragging(currentPoint);
			if (isStarted)
			{
				this.draggingModels = models.ToList<IDiagramItem>();
				this.Graph.IsMouseCaptured = true;
			}
			return isStarted;
		}
		/// <summary>
		/// Once IsDragging is true this always passes. Before that, each axis is tested separately
		/// against the threshold, so a diagonal move that stays within the delta on both axes does
		/// not start a drag, even when its straight-line length exceeds it.
		/// </summary>
		public virtual bool CanDrag(Point newPoint)
		{
			if (this.IsDragging)
			{
				return true;
			}
			double deltaX = System.Math.Abs(this.startDragPoint.X - newPoint.X);
			double deltaY = System.Math.Abs(this.startDragPoint.Y - newPoint.Y);
			return deltaX > DiagramConstants.StartDragDelta || deltaY > DiagramConstants.StartDragDelta;
		}
		public virtual void Drag(Point newPoint)
		{
			bool anyItemMoved = false;
			// Skips repeated points and calls made before a successful StartDrag or after
			// CompleteDrag.
			if (!(newPoint == this.currentDragPoint) && this.draggingModels != null)
			{
				Vector vector = new Vector(newPoint.X - this.currentDragPoint.X, newPoint.Y - this.currentDragPoint.Y);
				// Shapes are moved before connections. OrderBy is stable, so items keep their
				// relative order within each group.
				foreach (IDiagramItem item in from m in this.draggingModels
				orderby (m is IShape) ? 0 : 1
				select m)
				{
					IConnection connection = item as IConnection;
					if (connection != null)
					{
						// A connection counts as moved only when one of its unattached ends moved.
						anyItemMoved |= this.DragConnection(connection, vector);
					}
					else
					{
						item.Position = new Point(item.Position.X + vector.X, item.Position.Y + vector.Y);
						anyItemMoved = true;
					}
				}
				// The tracked point advances only when something moved, so skipped deltas
				// accumulate. Example: current (0,0); a connection with both ends attached is
				// dragged alone to (5,0), nothing moves and current stays (0,0); the next call at
				// (8,0) gives a vector of (8,0).
				Point point = anyItemMoved ? new Point(this.currentDragPoint.X + vector.X, this.currentDragPoint.Y + vector.Y) : this.currentDragPoint;
				Point oldPoint = this.currentDragPoint;
				this.currentDragPoint = point;
				// The hit test runs after currentDragPoint is updated, so it uses the new
				// position. Dragging fires even when nothing moved, with equal old and new points.
				this.OnDragging(oldPoint, point, this.draggingModels, this.GetTopShapeUnderCurrentPoint());
			}
		}
		/// <summary>
		/// IsDragging is cleared first, so handlers see the drag as ended. OnDrop and
		/// OnCompleteDragging read lastDragOverShape and draggingModels, so clearing those must
		/// come last.
		/// </summary>
		public virtual void CompleteDrag()
		{
			this.IsDragging = false;
			this.OnDrop();
			this.OnCompleteDragging();
			this.lastDragOverShape = null;
			this.draggingModels = null;
		}
		/// <summary>
		/// Executes the composite through the undo service with one state per item, in the same
		/// order the commands were added: shapes first, then connections. Undo and redo both
		/// restore the stored state.
		/// </summary>
		public CompositeAsyncStateCommand CreateAsyncDragCommand(IUndoRedoService undoRedoService, IEnumerable<IDiagramItem> items)
		{
			if (undoRedoService == null)
			{
				throw new System.ArgumentNullException("undoRedoService");
			}
			CompositeAsyncStateCommand compositeCommand = new CompositeAsyncStateCommand("Move Items", null, null, null);
			// Materialising once avoids enumerating the caller's sequence more than once. The lazy
			// queries below re-run over this array.
			IDiagramItem[] itemArray = items as IDiagramItem[] ?? items.ToArray<IDiagramItem>();
			IEnumerable<IShape> shapes = from o in itemArray
			where o is IShape
			select o as IShape;
			// Both delegates set Position from a ShapeInfo state; any state of another type is
			// ignored.
			IEnumerable<AsyncStateCommand> shapeCommands = from shape in shapes
			select new AsyncStateCommand("Move Item", delegate(object state)
			{
				ShapeInfo shapeInfo = state as ShapeInfo;
				if (shapeInfo == null)
				{
					return;
				}
				shape.Position = shapeInfo.Position;
			}, delegate(object state)
			{
				ShapeInfo shapeInfo = state as ShapeInfo;
				if (shapeInfo == null)
				{
					return;
				}
				shape.Position = shapeInfo.Position;
			}, null);
			shapeCommands.ForEach(delegate(AsyncStateCommand a)
			{
				compositeCommand.AddCommand(a);
			});
			IEnumerable<IConnection> connections = from o in itemArray
			where o is IConnection
			select o as IConnection;
			IEnumerable<AsyncStateCommand> connectionCommands = from connection in connections
			select new AsyncStateCommand("Move Item", delegate(object state)
			{
				DraggingService.UpdateConnection(connection, state);
			}, delegate(object state)
			{
				DraggingService.UpdateConnection(connection, state);
			}, null);
			connectionCommands.ForEach(delegate(AsyncStateCommand a)
			{
				compositeCommand.AddCommand(a);
			});
			// These states are read when the union is enumerated during ExecuteCommand, so they
			// capture positions as they are at that call.
			IEnumerable<object> shapeStates = from s in shapes
			select new ShapeInfo(s.Position, s.Bounds.ToSize(), s.RotationAngle);
			IEnumerable<IList<Point>> connectionStates = from c in connections
			select c.AllPoints();
			undoRedoService.ExecuteCommand(compositeCommand, shapeStates.Union(connectionStates));
			return compositeCommand;
		}
		/// <summary>
		/// Bezier connections are skipped, and only a List&lt;Point&gt; state is applied. The first
		/// and last points become the endpoints; the points between replace the connection points
		/// only when there are more than two. Example: [A,B,C,D] gives endpoints A and D and
		/// intermediates B and C. With exactly two points, the existing connection points are left
		/// alone.
		/// </summary>
		private static void UpdateConnection(IConnection connection, object state)
		{
			if (connection.ConnectionType == ConnectionType.Bezier)
			{
				return;
			}
			List<Point> allPoints = state as List<Point>;
			if (allPoints != null)
			{
				Tuple<Point, Point> points = new Tuple<Point, Point>(allPoints.First<Point>(), allPoints.Last<Point>());
				connection.SetConnectionEndPoints(points);
				if (allPoints.Count > 2)
				{
					IList<Point> intermediatePoints = allPoints.Clone<Point>();
					intermediatePoints.RemoveAt(0);
					intermediatePoints.RemoveLast<Point>();
					connection.SetConnectionPoints(intermediatePoints);
				}
				connection.Update(false);
			}
		}
		/// <summary>
		/// Dragged shapes are excluded so the items never hit themselves. Sorting ascending by
		/// ZIndex and taking the last IDragDropAware match picks the topmost drop target. Returns
		/// null when no drag is active or nothing qualifies.
		/// </summary>
		private IDragDropAware GetTopShapeUnderCurrentPoint()
		{
			if (this.draggingModels != null)
			{
				IEnumerable<IShape> shapesUnderPoint = from i in this.Graph.Shapes.Except(this.draggingModels.OfType<IShape>())
				where i.IsEnabled && i.Visibility == Visibility.Visible && i.Bounds.Contains(this.currentDragPoint, i.RotationAngle)
				orderby i.ZIndex
				select i;
				return shapesUnderPoint.OfType<IDragDropAware>().LastOrDefault<IDragDropAware>();
			}
			return null;
		}
		/// <summary>
		/// Dragging always fires. A new target that differs from the last raises DragEnter for the
		/// new shape first, then DragLeave for the old one on the same args object, then records
		/// the new target. The same target raises nothing further.
		/// </summary>
		private void OnDragging(Point oldValue, Point newValue, IEnumerable<IDiagramItem> items, IDragDropAware shape)
		{
			DragItemsEventArgs dragItemsEventArgs = new DragItemsEventArgs(oldValue, newValue, items);
			if (this.Dragging != null)
			{
				this.Dragging(this, dragItemsEventArgs);
			}
			if (shape != null)
			{
				if (this.lastDragOverShape == null || this.lastDragOverShape != shape)
				{
					if (this.DragEnter != null)
					{
						dragItemsEventArgs.DragOverShape = shape;
						this.DragEnter(this, dragItemsEventArgs);
					}
					if (this.lastDragOverShape != null)
					{
						this.OnDragLeave(dragItemsEventArgs);
					}
					this.lastDragOverShape = shape;
					return;
				}
			}
			// Reached only when shape is null or unchanged, so in practice this raises DragLeave
			// when the pointer moves off every target.
			if (this.lastDragOverShape != null && (shape == null || this.lastDragOverShape != shape))
			{
				this.OnDragLeave(dragItemsEventArgs);
			}
		}
		private void OnDragLeave(DragItemsEventArgs args)
		{
			if (this.DragLeave != null)
			{
				args.DragOverShape = this.lastDragOverShape;
				this.DragLeave(this, args);
			}
			this.lastDragOverShape = null;
		}
		/// <summary>
		/// IsDragging is set before the event, so handlers see a drag in progress. Cancel turns it
		/// back off, and with no handlers the drag always starts.
		/// </summary>
		private bool OnStartDragging(Point currentPoint)
		{
			this.IsDragging = true;
			if (this.StartDragging != null)
			{
				CancelingPositionChangedEventArgs cancelingPositionChangedEventArgs = new CancelingPositionChangedEventArgs(this.startDragPoint, currentPoint);
				this.StartDragging(this, cancelingPositionChangedEventArgs);
				this.IsDragging = !cancelingPositionChangedEventArgs.Cancel;
			}
			return this.IsDragging;
		}
		private void OnCompleteDragging()
		{
			// The args span the whole drag, from the press point to the final tracked point.
			DragItemsEventArgs dragItemsEventArgs = new DragItemsEventArgs(this.startDragPoint, this.currentDragPoint, this.draggingModels);
			dragItemsEventArgs.DragOverShape = this.lastDragOverShape;
			if (this.CompleteDragging != null)
			{
				this.CompleteDragging(this, dragItemsEventArgs);
			}
		}
		/// <summary>
		/// Drop fires only if a target is under the pointer at release; the return value tells
		/// whether one was.
		/// </summary>
		private bool OnDrop()
		{
			if (this.lastDragOverShape != null)
			{
				DragItemsEventArgs dragItemsEventArgs = new DragItemsEventArgs(this.startDragPoint, this.currentDragPoint, this.draggingModels);
				dragItemsEventArgs.DragOverShape = this.lastDragOverShape;
				if (this.Drop != null)
				{
					this.Drop(this, dragItemsEventArgs);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// An end moves only when it is unattached. When the connection is the only dragged item,
		/// an end also moves only if the other end is free too, so a half-attached connection
		/// dragged alone stays put. Intermediate points shift when other items are dragged or an
		/// end moved, except on Bezier connections. Example: dragged with shapes, a connection with
		/// only its Source attached moves its end point and every intermediate point.
		/// </summary>
		private bool DragConnection(IConnection connection, Vector offset)
		{
			Point startPoint = connection.StartPoint;
			Point endPoint = connection.EndPoint;
			bool isDraggedAlone = this.draggingModels.Count<IDiagramItem>() == 1;
			bool endMoved = false;
			if (connection.Source == null && (connection.Target == null || !isDraggedAlone))
			{
				connection.StartPoint = new Point(startPoint.X + offset.X, startPoint.Y + offset.Y);
				endMoved = true;
			}
			if (connection.Target == null && (connection.Source == null || !isDraggedAlone))
			{
				connection.EndPoint = new Point(endPoint.X + offset.X, endPoint.Y + offset.Y);
				endMoved = true;
			}
			if (!isDraggedAlone || endMoved)
			{
				IList<Point> connectionPoints = connection.ConnectionPoints;
				if (connectionPoints.Any<Point>() && connection.ConnectionType != ConnectionType.Bezier)
				{
					for (int i = 0; i < connection.ConnectionPoints.Count; i++)
					{
						// Writes in place into the list returned by ConnectionPoints.
						connectionPoints[i] = new Point(connectionPoints[i].X + offset.X, connectionPoints[i].Y + offset.Y);
					}
				}
			}
			connection.Update(false);
			return endMoved;
		}
	}
}
