/*
 * Shows and applies path and pencil drawing on a RadDiagram. It listens to the diagram's
 * IDrawingService Drawing event and turns each event's anchor and control points into segments.
 * Path edits go through draw commands, which are undoable when requested, while pencil geometry is
 * rewritten directly. Styling comes from attached properties read off the diagram at each event
 * and copied onto the drawn shape. The subscription follows both the Diagram property and the
 * service locator's ServiceRegistered event, so a replaced drawing service gets the handler moved
 * to it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    /// <summary>
    /// Adorner for the RadDiagram's drawing functionality.
    /// </summary>
    public class DrawingAdorner : DiagramAdornerBase, IThemable
    {
        #region Dependency Properties

        /// <summary>
        /// These attached properties are read from the diagram, not the adorner, each time a
        /// drawing event arrives. The defaults are filled, open, EvenOdd, no fill or stroke brush,
        /// and a thickness of 1.
        /// </summary>
        public static readonly DependencyProperty IsShapeFilledProperty = DependencyProperty.RegisterAttached("IsShapeFilled", typeof(bool), typeof(DrawingAdorner), new PropertyMetadata(true));

        public static readonly DependencyProperty IsShapeClosedProperty = DependencyProperty.RegisterAttached("IsShapeClosed", typeof(bool), typeof(DrawingAdorner), new PropertyMetadata(false));

        public static readonly DependencyProperty FillRuleProperty = DependencyProperty.RegisterAttached("FillRule", typeof(FillRule), typeof(DrawingAdorner), new PropertyMetadata(FillRule.EvenOdd));

        public static readonly DependencyProperty FillProperty = DependencyProperty.RegisterAttached("Fill", typeof(Brush), typeof(DrawingAdorner), null);

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.RegisterAttached("Stroke", typeof(Brush), typeof(DrawingAdorner), null);
        
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.RegisterAttached("StrokeThickness", typeof(double), typeof(DrawingAdorner), new PropertyMetadata(1.0));
       
        #endregion
        
        /// <summary>
        /// Template parts found in OnApplyTemplate. The drawing handler writes to both without a
        /// null check, so the template must supply them before drawing starts.
        /// </summary>
        private Path startHandlesPathControl;

        private Path endHandlesPathControl;

        /// <summary>
        /// Backing field for the overridden Diagram property, which adds event wiring to the base
        /// auto-property.
        /// </summary>
        private RadDiagram diagram;
        /// <summary>
        /// Initializes static members of the <see cref="DrawingAdorner"/> class. 
        /// </summary>
        static DrawingAdorner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawingAdorner), new FrameworkPropertyMetadata(typeof(DrawingAdorner)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingAdorner"/> class.
        /// </summary>
        public DrawingAdorner()
        {
        }

        public override RadDiagram Diagram
        {
            get
            {
                return this.diagram;
            }

            set
            {
                if (this.diagram != value)
                {
                    // Detaching runs before the field is replaced because DrawingService reads
                    // this.Diagram. Swapping first would unhook from the new diagram's service and
                    // leave the old service still calling in.
                    if (this.diagram != null && this.diagram.ServiceLocator != null)
                    {
                        this.diagram.ServiceLocator.ServiceRegistered -= this.OnServiceLocatorServiceRegistered;
                        this.DetachDrawingServiceEvents(this.DrawingService);
                    }

                    this.diagram = value;

                    // Nothing is wired when the new diagram is null or has no service locator yet.
                    if (this.diagram != null && this.diagram.ServiceLocator != null)
                    {
                        this.diagram.ServiceLocator.ServiceRegistered += this.OnServiceLocatorServiceRegistered;
                        this.AttachDrawingServiceEvents(this.DrawingService);
                    }
                }
            }
        }

        public IDrawingService DrawingService
        {
            get
            {
                // Looked up on every access, so it follows service replacement. It dereferences
                // Diagram, so Diagram must be set.
                return this.Diagram.ServiceLocator.GetService<IDrawingService>();
            }
        }

        public static Brush GetFill(DependencyObject obj)
        {
            return (Brush)obj.GetValue(FillProperty);
        }

        public static void SetFill(DependencyObject obj, Brush value)
        {
            obj.SetValue(FillProperty, value);
        }

        public static double GetStrokeThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(StrokeThicknessProperty);
        }

        public static void SetStrokeThickness(DependencyObject obj, double value)
        {
            obj.SetValue(StrokeThicknessProperty, value);
        }

        public static Brush GetStroke(DependencyObject obj)
        {
            return (Brush)obj.GetValue(StrokeProperty);
        }

        public static void SetStroke(DependencyObject obj, Brush value)
        {
            obj.SetValue(StrokeProperty, value);
        }

        public static FillRule GetFillRule(DependencyObject obj)
        {
            return (FillRule)obj.GetValue(FillRuleProperty);
        }

        public static void SetFillRule(DependencyObject obj, FillRule value)
        {
            obj.SetValue(FillRuleProperty, value);
        }

        public static bool GetIsShapeClosed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsShapeClosedProperty);
        }

        public static void SetIsShapeClosed(DependencyObject obj, bool value)
        {
            obj.SetValue(IsShapeClosedProperty, value);
        }

        public static bool GetIsShapeFilled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsShapeFilledProperty);
        }

        public static void SetIsShapeFilled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsShapeFilledProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Either field becomes null if the part is missing or is not a Path.
            this.startHandlesPathControl = this.GetTemplateChild("StartHandlesPathControl") as Path;
            this.endHandlesPathControl = this.GetTemplateChild("EndHandlesPathControl") as Path;
        }

        /// <summary>
        /// With isLastState false, drops the final anchor and the final control point, and lists of
        /// one or zero points become empty. Example: anchors A, B, C give A, B, and a single anchor
        /// A gives none.
        /// </summary>
        private static DrawingState GetDrawingState(DrawingEventArgs e, bool isLastState = true)
        {
            var anchorPoints = e.AnchorPoints.ToList();
            var controlPoints = e.ControlPoints.ToList();

            if (!isLastState)
            {
                anchorPoints = new System.Collections.Generic.List<Point>(
                    anchorPoints.Count > 1 ? anchorPoints.Take(anchorPoints.Count - 1) : Enumerable.Empty<Point>());
                controlPoints = new System.Collections.Generic.List<Point>(
                    controlPoints.Count > 1 ? controlPoints.Take(controlPoints.Count - 1) : Enumerable.Empty<Point>());
            }

            var drawingState = new DrawingState
            {
                AnchorPoints = anchorPoints, 
                ControlPoints = controlPoints
            };

            return drawingState;
        }

        private static void SetDrawingAdornerPropertiesToShape(RadDiagramShape shape, DrawingShapeInfo shapeInfo)
        {
            shape.Padding = new Thickness(0);
            // An unfilled shape gets a new transparent brush rather than null. FillRule and
            // IsShapeClosed are not applied here; they only reach the drawing service.
            shape.Background = !shapeInfo.IsShapeFilled ? new SolidColorBrush(Colors.Transparent) : shapeInfo.Fill;
            shape.BorderBrush = shapeInfo.Stroke;
            shape.StrokeThickness = shapeInfo.StrokeThickness;
        }

        private void OnServiceLocatorServiceRegistered(object sender, ServiceRegisterEventArgs e)
        {
            // Other service registrations are ignored, and only a new IDrawingService moves the
            // handler. The old service may be null, which DetachDrawingServiceEvents tolerates.
            var newDrawingService = e.NewService as IDrawingService;
            if (newDrawingService != null)
            {
                this.DetachDrawingServiceEvents(e.OldService as IDrawingService);
                this.AttachDrawingServiceEvents(newDrawingService);
            }
        }

        private void OnDrawingServiceDrawing(object sender, DrawingEventArgs e)
        {
            // With no shape or no anchors there is nothing to show, so both handle paths are
            // cleared.
            if (e.Shape == null || e.AnchorPoints.Count() == 0)
            {
                this.startHandlesPathControl.Data = null;
                this.endHandlesPathControl.Data = null;
                return;
            }

            var segments = DrawingToolSegment.GetSegments(e.AnchorPoints, e.ControlPoints);

            // Style snapshot taken from the diagram's attached properties for this one event.
            var drawingModification = new DrawingShapeInfo
            {
                IsShapeFilled = GetIsShapeFilled(this.Diagram),
                IsShapeClosed = GetIsShapeClosed(this.Diagram),
                FillRule = GetFillRule(this.Diagram),
                Stroke = GetStroke(this.Diagram),
                StrokeThickness = GetStrokeThickness(this.Diagram),
                Fill = GetFill(this.Diagram),
            };
            
            // Tool names arrive as strings and are compared against the MouseTool enum names
            // produced by ToString.
            if (e.ToolName == MouseTool.PathTool.ToString())
            {
                // Handles stay visible only while the diagram's active tool is still PathTool and
                // the drawing is not completed.
                this.SetHandlesGeometries(segments, this.Diagram.ActiveTool != MouseTool.PathTool || e.IsCompleted);

                // While drawing, oldState lacks the last anchor and control point, so the two
                // states differ by the point just added. When completed, both states hold every
                // point.
                var oldState = GetDrawingState(e, e.IsCompleted);
                var newState = GetDrawingState(e);

                var command = this.DrawingService.CreateDrawCommand(e.Shape, oldState, newState, e.IsCompleted, e.IsUndoable, drawingModification);
                // Undoable commands go through the diagram's UndoRedoService; the others are
                // executed once, directly.
                if (e.IsUndoable)
                {
                    this.Diagram.UndoRedoService.ExecuteCommand(command, null);
                }
                else
                {
                    command.Execute(null);
                }
            }
            else if (e.ToolName == MouseTool.PencilTool.ToString() && !e.IsCompleted)
            {
                // Pencil strokes bypass commands: on every event before completion, the geometry
                // is rebuilt from all segments and the shape is moved to the normalization point.
                // On completion this branch is skipped, so nothing is rewritten.
                e.Shape.Geometry = this.DrawingService.CreateShapeGeometry(segments, drawingModification);
                e.Shape.Position = DrawingToolSegment.GetNormalizationPoint(segments);
            }

            // Runs for every tool name, including names that match neither branch, whenever the
            // shape is a RadDiagramShape.
            var diagramShape = e.Shape as RadDiagramShape;
            if (diagramShape != null)
            {
                SetDrawingAdornerPropertiesToShape(diagramShape, drawingModification);
            }
        }

        private void SetHandlesGeometries(System.Collections.Generic.IEnumerable<DrawingToolSegment> segments, bool isDrawingCompleted)
        {
            // Only the last segment gets handles. The start handle joins its first anchor to its
            // first control point. The end handle joins its second control point to the point that
            // Utils.MirrorPoint returns for that control point and the second anchor.
            var lastSegment = segments.Last();
            var fillRule = GetFillRule(this.Diagram);
            this.startHandlesPathControl.Data = isDrawingCompleted ? null : this.DrawingService.CreateHandlesGeometry(lastSegment.AnchorPoint1, lastSegment.ControlPoint1, fillRule);
            var endAnchorHandle = Utils.MirrorPoint(lastSegment.ControlPoint2, lastSegment.AnchorPoint2);
            this.endHandlesPathControl.Data = isDrawingCompleted ? null : this.DrawingService.CreateHandlesGeometry(lastSegment.ControlPoint2, endAnchorHandle, fillRule);
        }
        
        /// <summary>
        /// Both helpers accept null, so callers can pass the result of a service lookup directly.
        /// </summary>
        private void AttachDrawingServiceEvents(IDrawingService service)
        {
            if (service != null)
            {
                service.Drawing += this.OnDrawingServiceDrawing;
            }
        }

        private void DetachDrawingServiceEvents(IDrawingService service)
        {
            if (service != null)
            {
                service.Drawing -= this.OnDrawingServiceDrawing;
            }
        }
    }
}
