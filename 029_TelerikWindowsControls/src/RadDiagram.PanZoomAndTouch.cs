/*
 * Connects the diagram's Zoom and Position properties to the transformation service and adapts the
 * diagram to the touch framework. When a transformation starts, the diagram realizes the items the
 * viewport will reach. When it completes, the resulting scale or translation is written back to
 * Zoom or Position. Flags raised during that write-back turn ZoomInternal and PanInternal into
 * no-ops, so the service is not asked to reapply a transformation it has just finished.
 * TouchableDiagram maps touch scale and scroll offsets onto Zoom and Position and forwards taps to
 * the controller as mouse events. DiagramTouchHandler claims a touch for panning and zooming only
 * when it lands on empty canvas.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.Input.Touch;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;

namespace Telerik.Windows.Controls
{
    public partial class RadDiagram : ISupportContainerGenerator<RadDiagramItem>, IThemable, IGraphInternal, IGraph, ISerializable, ISupportManipulation
    {
        #region events --> diagram panning and zooming

        /// <summary>
        /// On an async transformation, the visible surface rectangle is mapped through the
        /// transformation into base coordinates and merged with the current Viewport. The merged
        /// area is realized and virtualization is blocked, so items the animation will sweep over
        /// exist before they appear. Nothing is realized or blocked when the merged area equals the
        /// current Viewport.
        /// </summary>
        private void PanAndZoomService_TransformationStarted(object sender, DiagramTransformationEventArgs e)
        {
            if (this.itemInformationAdorner != null)
            {
                this.itemInformationAdorner.IsAdditionalContentVisible = false;
            }

            if (e.IsAsync)
            {
                Rect viewPort = new Rect(0, 0, this.ItemsSurfaceActualWidth, this.ItemsSurfaceActualHeight);
                Rect transformedViewport = e.FromTransformedToBase(viewPort);
                Rect unionViewport = Utils.Union(transformedViewport, this.Viewport);

                if (unionViewport != this.Viewport)
                {
                    VirtualizationService.Realize(unionViewport);
                    VirtualizationService.IsBlocked = true;
                }
            }
        }

        /// <summary>
        /// A zoom copies ScaleX into Zoom; any other type copies the translation into Position. The
        /// in-progress flag makes ZoomInternal or PanInternal ignore any call reached while the
        /// property is being set.
        /// </summary>
        private void PanAndZoomService_TransformationCompleted(object sender, DiagramTransformationEventArgs e)
        {
            if (e.TransformationType == DiagramTransformationType.Zoom)
            {
                this.isZoomProcessingInProgress = true;
                this.Zoom = this.transformationService.ScaleX;
                this.isZoomProcessingInProgress = false;
            }
            else
            {
                this.isPanProcessingInProgress = true;
                this.Position = new Point(this.transformationService.TranslationX, this.transformationService.TranslationY);
                this.isPanProcessingInProgress = false;
            }

            // Virtualization stays blocked while any transformation is still running or viewport
            // updates are suppressed. Only the final completion unblocks it and refreshes the
            // viewport and the adorner position.
            if (!this.transformationService.IsTransformationRunning && !this.suppressViewportUpdate)
            {
                VirtualizationService.IsBlocked = false;
                UpdateViewport();
                UpdateItemInformationAdornerPosition();
            }
        }

        /// <summary>
        /// Performs real diagram panning transformation.
        /// </summary>
        /// <param name="newPosition">The new position.</param>
        /// <param name="useAnimation">if set to <c>true</c> [use animation].</param>
        private void PanInternal(Point newPosition, bool useAnimation = true)
        {
            if (!this.isPanProcessingInProgress)
            {
                this.transformationService.Pan(newPosition.X, newPosition.Y, useAnimation);
            }
        }

        /// <summary>
        /// Performs real diagram zooming transformations.
        /// </summary>
        /// <param name="newZoom">The new zoom.</param>
        /// <param name="newZoomPoint">The point of zoom.</param>
        /// <param name="zoomType">Type of the zoom (absolute or relative).</param>
        /// <param name="useAnimation">if set to <c>true</c> [use animation].</param>
        private void ZoomInternal(double newZoom, Point newZoomPoint, ZoomType zoomType, bool useAnimation)
        {
            if (!this.isZoomProcessingInProgress)
            {
                this.transformationService.Zoom(newZoom, newZoomPoint, zoomType, useAnimation);
            }
        }

        /// <summary>
        /// Changes diagram zoom by supplied factor (in or out).
        /// </summary>
        /// <param name="factor">The increment or decrement that should be applied.</param>
        /// <param name="targetPoint">The point of zoom.</param>
        /// <param name="useAnimation">If true, animates the zooming.</param>
        /// <param name="isZoomIn">Indicates whether diagram should zoom in or zoom out.</param>
        private void ChangeZoom(double? factor, Point? targetPoint, bool useAnimation, bool isZoomIn)
        {
            // While a zoom animation is running, the next step starts from its TargetZoom rather
            // than the current Zoom. For example, with Zoom at 1.2 on the way to 1.5, a further
            // zoom-in builds on 1.5, so quick repeated calls accumulate.
            bool isZoomTransformationRunning = this.transformationService.IsZoomTransformationRunning;
            double currentZoom = isZoomTransformationRunning ? this.transformationService.TargetZoom : this.Zoom;
            double newZoom = this.CalculateNewZoom(currentZoom, factor, isZoomIn);
            Point newZoomPoint = this.CalculateNewZoomPoint(targetPoint);

            // Handlers of this event can set Handled to cancel the zoom or change TargetZoom. The
            // zoom applied is args.TargetZoom, not the newZoom computed above.
            DiagramZoomEventArgs args = new DiagramZoomEventArgs(currentZoom, newZoomPoint, newZoom, isZoomTransformationRunning);
            this.RaiseEvent(args);

            if (!args.Handled)
            {
                this.ZoomInternal(args.TargetZoom, newZoomPoint, ZoomType.Incremental, useAnimation);
            }
        }

        /// <summary>
        /// Falls back to the items surface center, then converts the point to untransformed diagram
        /// coordinates.
        /// </summary>
        private Point CalculateNewZoomPoint(Point? targetPoint)
        {
            Point newZoomPoint = targetPoint.HasValue ? targetPoint.Value : this.ItemsSurfaceCenter;
            Point transformedPoint = this.transformationService.TransformToOriginal(newZoomPoint);
            return transformedPoint;
        }

        Cursor IGraph.Cursor
        {
            get
            {
                return Cursor;
            }

            set
            {
                Cursor = value;
            }
        }

        /// <summary>
        /// Determines whether the supplied container is expanded.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <returns>True if the container is not collapsed, otherwise false.</returns>
        private static bool IsContainerExpanded(IContainerShape container)
        {
            return !container.IsCollapsed;
        }

        /// <summary>
        /// Keeps only weak references to the diagram and the panel, so this adapter does not keep
        /// them alive; Diagram yields null after the diagram is collected.
        /// </summary>
        internal class TouchableDiagram : TouchableElementBase
        {
            private readonly WeakReference diagram;

            private Point lastMousePosition;

            public TouchableDiagram(RadDiagram diagram, System.Windows.Controls.Panel touchablePanel)
                : base(new WeakReference(touchablePanel))
            {
                // Only the diagram is checked here; the panel goes straight to the base
                // constructor.
                if (diagram == null)
                {
                    throw new ArgumentNullException("diagram", "RadDiagram parameter must not be null");
                }

                this.diagram = new WeakReference(diagram);
            }

            /// <summary>
            /// Touch scale is uniform: the getter reports Zoom for both axes, and the setter uses
            /// only Width.
            /// </summary>
            public override Size ScaleFactor
            {
                get
                {
                    double value = this.Diagram.Zoom;
                    return new Size(value, value);
                }

                set
                {
                    // Width is turned into an incremental zoom about the surface center without
                    // animation. For example, Zoom 1 and Width 1.25 give ZoomIn(0.25); Width 0.8
                    // gives ZoomOut(0.2); an equal value does nothing.
                    double zoomDelta = value.Width - this.Diagram.Zoom;
                    Point center = new Point(
                        this.Diagram.ItemsSurfaceActualWidth / 2, 
                        this.Diagram.ItemsSurfaceActualHeight / 2);

                    if (zoomDelta > 0)
                    {
                        this.Diagram.ZoomIn(zoomDelta, center, false);
                    }
                    else if (zoomDelta < 0)
                    {
                        this.Diagram.ZoomOut(-zoomDelta, center, false);
                    }
                }
            }

            /// <summary>
            /// Taps are handled, and the tap-and-hold override below is an empty body.
            /// </summary>
            public override bool HandleTap
            {
                get { return true; }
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
                get { return true; }
            }

            public override bool CanScale
            {
                get { return true; }
            }

            /// <summary>
            /// The offsets are Position negated, and the ScrollTo methods negate back. For example,
            /// offset 50 sets Position.X to -50, which reads back as 50.
            /// </summary>
            public override double HorizontalOffset
            {
                get { return -this.Diagram.Position.X; }
            }

            public override double VerticalOffset
            {
                get { return -this.Diagram.Position.Y; }
            }

            /// <summary>
            /// Infinite extents mean the touch framework has no scroll limit.
            /// </summary>
            public override double ExtentWidth
            {
                get { return Double.PositiveInfinity; }
            }

            public override double ExtentHeight
            {
                get { return Double.PositiveInfinity; }
            }

            internal RadDiagram Diagram
            {
                get { return this.diagram.Target as RadDiagram; }
            }

            
            /// <summary>
            /// Each tap is sent to the controller with both the raw point and the point converted
            /// to diagram coordinates. The raw point is stored for TapUp, which receives no
            /// position of its own.
            /// </summary>
            public override void TapDown(Point position, int taps)
            {
                Point transformed = this.Diagram.transformationService.TransformToOriginal(position);
                this.Diagram.controller.MouseDown(new PointerArgs(position, transformed));
                this.lastMousePosition = position;
            }

            public override void TapMove(Point position)
            {
                Point transformed = this.Diagram.transformationService.TransformToOriginal(position);
                this.Diagram.controller.MouseMove(new PointerArgs(position, transformed));
                this.lastMousePosition = position;
            }

            public override void TapUp()
            {
                // If no move happened since the tap down, this uses the tap down point.
                Point transformed = this.Diagram.transformationService.TransformToOriginal(this.lastMousePosition);
                this.Diagram.controller.MouseUp(new PointerArgs(this.lastMousePosition, transformed));
            }

            public override void TapAndHold(Point position)
            {
            }

            public override void ScrollToHorizontalOffset(double offset)
            {
                this.Diagram.Position = new Point(-offset, this.Diagram.Position.Y);
            }

            public override void ScrollToVerticalOffset(double offset)
            {
                this.Diagram.Position = new Point(this.Diagram.Position.X, -offset);
            }
        }

        /// <summary>
        /// Decides whether a touch becomes a framework pan or zoom gesture or is left to the
        /// diagram's own tools.
        /// </summary>
        internal class DiagramTouchHandler : TouchHandler
        {
            internal DiagramTouchHandler(TouchHandlersController controller, TouchableDiagram touchElement)
                : base(controller, touchElement)
            {
                // This check runs only after the base constructor has already received
                // touchElement.
                if (touchElement == null)
                {
                    throw new ArgumentNullException("touchElement", "TouchableDiagram parameter must not be null");
                }
            }

            /// <summary>
            /// Null when the touch element is not a TouchableDiagram or the diagram has been
            /// collected.
            /// </summary>
            private RadDiagram Diagram
            {
                get
                {
                    TouchableDiagram td = this.TouchableElement as TouchableDiagram;

                    if (td != null)
                    {
                        return td.Diagram;
                    }

                    return null;
                }
            }

            /// <summary>
            /// Registers a TouchDown.
            /// </summary>
            /// <param name="args">The args.</param>
            public override void RegisterTouchDown(Input.Touch.HandlerArgs.TouchHandlerArgs args)
            {
                RadDiagram diagram = this.Diagram;

                if (diagram != null)
                {
                    var hitTestService = diagram.ServiceLocator.GetService<IHitTestService>();

                    // Simulated touches, or a diagram without a hit-test service, are never
                    // registered here.
                    if (!args.IsSimulated && hitTestService != null)
                    {
                        // must transform it on which the diagram is transformed
                        Point correctedTouchPoint = diagram.transformationService.TransformToOriginal(args.PrimaryTouchPoint);

                        var hittedItems = hitTestService.GetItemsNearPoint(correctedTouchPoint, 0);
                        // Among items near the point, only the top-most by ZIndex that reports
                        // IsMouseOver counts as a touched shape.
                        var hittedItem = hittedItems.Where(x => x.IsMouseOver).OrderBy(x => x.ZIndex).LastOrDefault();
                        bool shapeIsTouched = (hittedItem != null);

                        var adornerService = diagram.ServiceLocator.GetService<IAdornerService>();

                        // The rotation handle's hit radius grows with zoom; at zoom 2 it is twice
                        // the base constant.
                        double radius = DiagramConstants.RotationHitTestRadius * diagram.Zoom;
                        bool rotationPointIsNotTouched = !adornerService.RotationPoint().AroundPoint(correctedTouchPoint, radius);

                        // The resize check tests all four corners against ResizeActivationRadius,
                        // in diagram coordinates.
                        bool resizingPointIsNotTouched = !adornerService.TopLeft().AroundPoint(correctedTouchPoint, adornerService.ResizeActivationRadius) &&
                            !adornerService.TopRight().AroundPoint(correctedTouchPoint, adornerService.ResizeActivationRadius) &&
                            !adornerService.BottomLeft().AroundPoint(correctedTouchPoint, adornerService.ResizeActivationRadius) &&
                            !adornerService.BottomRight().AroundPoint(correctedTouchPoint, adornerService.ResizeActivationRadius);

                        // This check uses the raw touch point, not the converted one, because it
                        // hit-tests the diagram's visual tree.
                        bool connectionPoinIsNotTouched = IsConnectionPointNotTouched(diagram, args.PrimaryTouchPoint);
                        
                        // notTouched is true when a shape, the rotation handle, any resize corner
                        // or a connection edit point is hit. Only when none is hit is the touch
                        // registered with the base handler and marked handled.
                        bool notTouched = shapeIsTouched || !rotationPointIsNotTouched
                                          || !resizingPointIsNotTouched || !connectionPoinIsNotTouched;

                        if (!notTouched)
                        {
                            base.RegisterTouchDown(args);
                            args.Handled = true;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns true when the diagram is null or no visual under the point lies inside a
            /// ConnectionEditPointControl. Hit testing stops at the first match.
            /// </summary>
            private static bool IsConnectionPointNotTouched(RadDiagram diagram, Point interractionPoint)
            {
                bool connectionPointIsNotTouched = true;

                if (diagram == null)
                {
                    return connectionPointIsNotTouched;
                }

                HitTestResultCallback hitTestCallback = result =>
                {
                    if (result != null && result.VisualHit != null &&
                        result.VisualHit.ParentOfType<ConnectionEditPointControl>() != null)
                    {
                        connectionPointIsNotTouched = false;
                        return HitTestResultBehavior.Stop;
                    }

                    return HitTestResultBehavior.Continue;
                };

                VisualTreeHelper.HitTest(diagram, null, hitTestCallback, new PointHitTestParameters(interractionPoint));

                return connectionPointIsNotTouched;
            }
        }
        #endregion
    }
}
