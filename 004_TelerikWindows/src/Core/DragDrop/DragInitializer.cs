/*
 * Turns a press and a move on one element into a drag, and shows the dragged visual while the drag
 * runs. DragInitializer keeps the press point in the element's own coordinates, whether it came
 * from the mouse or from the touch entry points. It starts a drag once the pointer has moved the
 * system drag distance on either axis. StartDrag raises DragInitialize so that handlers can supply
 * the data and the visual, then calls DragDropManager.DoDragDrop. DragOperation puts the visual
 * into the adorner layer of the window content, through UIElementAdorner, and moves it on each
 * relayed drag-over. Show must come before any move, and Close removes the visual again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// Starts the drags of one element: a press followed by a move past the system drag distance
    /// raises <see cref="DragDropManager.DragInitializeEvent"/> on it and, unless a handler cancels,
    /// begins <see cref="DragDropManager.DoDragDrop"/>.
    /// </summary>
    public class DragInitializer
    {
        /// <summary>
        /// Null means no press is pending; otherwise it holds a position relative to Element.
        /// </summary>
        private Point? startPoint;

        public UIElement Element { get; private set; }

        /// <summary>
        /// Uses the preview (tunneling) events, so presses reach the initializer even when a child
        /// handles the bubbling mouse events.
        /// </summary>
        public void Initialize(UIElement element)
        {
            this.Element = element;
            element.PreviewMouseLeftButtonDown += this.OnMouseDown;
            element.PreviewMouseMove += this.OnMouseMove;
            element.PreviewMouseLeftButtonUp += this.OnMouseUp;
        }

        /// <summary>
        /// Touch positions arrive relative to owner and are converted into Element's coordinates.
        /// </summary>
        internal void DragSourceTapDown(Point position, UIElement owner)
        {
            this.startPoint = this.ToElement(position, owner);
        }

        internal void DragSourceOnTapMove(Point position, UIElement owner)
        {
            this.TryStartDrag(this.ToElement(position, owner));
        }

        internal void DragSourceTapUp(UIElement owner)
        {
            this.startPoint = null;
        }

        /// <summary>
        /// Starts the drag at once, from the last press (or the element's origin).
        /// </summary>
        internal void StartDrag()
        {
            // The press point is read and cleared first, so a single press can start at most one
            // drag; the next drag needs a new press. With no press recorded, the start point is
            // (0,0).
            Point start = this.startPoint ?? new Point();
            this.startPoint = null;
            // Refuses to start while another drag is running, or when both drag properties are now
            // off.
            if (this.Element == null || DragDropManager.IsDragInProgress || !CanDrag(this.Element))
            {
                return;
            }

            var args = new DragInitializeEventArgs(DragDropManager.DragInitializeEvent, this.Element);
            // Raised on Element and bubbling up, so handlers added with AddDragInitializeHandler
            // on an ancestor can fill in Data and DragVisual. If no handler sets Data, DoDragDrop
            // sends an empty string.
            this.Element.RaiseEvent(args);
            if (args.Cancel)
            {
                return;
            }

            DragDropManager.DoDragDrop(this.Element, args.Data, args.AllowedEffects, DragDropKeyStates.LeftMouseButton, args.DragVisual, start, args.DragVisualOffset);
        }

        private static bool CanDrag(UIElement element)
        {
            return DragDropManager.GetAllowDrag(element) || DragDropManager.GetAllowCapturedDrag(element);
        }

        /// <summary>
        /// Converts owner coordinates into Element coordinates. For example, if Element sits at
        /// (50,20) inside owner with no transform, a touch at (60,25) becomes (10,5). No conversion
        /// is done when owner is null or is Element itself.
        /// </summary>
        private Point ToElement(Point position, UIElement owner)
        {
            if (owner == null || owner == this.Element || this.Element == null)
            {
                return position;
            }

            return owner.TranslatePoint(position, this.Element);
        }

        private void TryStartDrag(Point current)
        {
            if (!this.startPoint.HasValue)
            {
                return;
            }

            // Either axis alone is enough. A press at (10,10) followed by a move to (12,15) gives
            // the delta (2,5); the drag starts if 5 reaches the vertical minimum, whatever the
            // horizontal delta is.
            Vector delta = current - this.startPoint.Value;
            if (Math.Abs(delta.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(delta.Y) >= SystemParameters.MinimumVerticalDragDistance)
            {
                this.StartDrag();
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press while both properties are off clears the start point, so the moves that
            // follow cannot start a drag.
            this.startPoint = CanDrag(this.Element) ? e.GetPosition(this.Element) : (Point?)null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // A move with the left button already released clears a press whose button-up this
            // element never saw.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                this.startPoint = null;
                return;
            }

            // With AllowCapturedDrag set this check is skipped, so a drag can start even while
            // another element holds the capture. Capture held by Element itself never blocks a
            // drag.
            if (!DragDropManager.GetAllowCapturedDrag(this.Element) && Mouse.Captured != null && Mouse.Captured != this.Element)
            {
                // Another element holds the mouse (a thumb, a scroll bar): its gesture wins.
                return;
            }

            this.TryStartDrag(e.GetPosition(this.Element));
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.startPoint = null;
        }
    }

    /// <summary>
    /// The drag in progress: shows its visual in the window's adorner layer, following the pointer.
    /// The layer takes no hit tests, so the drag-over and drop reach the element under the pointer.
    /// </summary>
    public class DragOperation
    {
        /// <summary>
        /// The window's content, or the source when it has no window. Both the pointer positions
        /// and the adorner use this element's coordinates.
        /// </summary>
        private readonly UIElement adorned;
        private readonly Point offset;
        /// <summary>
        /// Null when there is no visual or no UIElement source; then Show, Close and every move do
        /// nothing.
        /// </summary>
        private readonly DragHelper.UIElementAdorner adorner;
        private AdornerLayer layer;

        internal DragOperation(UIElement source, object dragVisual, Point offset)
        {
            this.offset = offset;
            if (dragVisual != null && source != null)
            {
                // Positions are taken in the window content's coordinates (no screen units).
                var window = Window.GetWindow(source);
                this.adorned = (window != null ? window.Content as UIElement : null) ?? source;
                // A visual that is not a UIElement is wrapped in a ContentControl, so any data
                // object can be shown through a template.
                this.adorner = new DragHelper.UIElementAdorner(dragVisual as UIElement ?? new ContentControl { Content = dragVisual }, this.adorned);
            }
        }

        /// <summary>
        /// Gets the root of the element's tree: its window, else its top visual parent.
        /// </summary>
        public static DependencyObject GetRootVisual(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            var window = Window.GetWindow(element);
            if (window != null)
            {
                return window;
            }

            // Walks visual parents for Visual nodes and logical parents for all others, and
            // returns the last non-null node it reaches.
            DependencyObject root = element;
            DependencyObject parent = element;
            while (parent != null)
            {
                root = parent;
                parent = parent is Visual ? VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
            }

            return root;
        }

        internal void DragSourceTapMove(Point position, UIElement owner)
        {
            // The PresentationSource check skips an owner that is no longer shown, since
            // TranslatePoint needs both elements in one connected tree.
            if (owner != null && this.adorned != null && PresentationSource.FromVisual(owner) != null)
            {
                this.MoveTo(owner.TranslatePoint(position, this.adorned));
            }
        }

        /// <summary>
        /// Closing here and in DoDragDrop's finally is harmless, because Close does nothing the
        /// second time.
        /// </summary>
        internal void DragSourceTapUp(Point position, UIElement owner)
        {
            this.Close();
        }

        internal void Show()
        {
            // The layer is looked up when the drag starts. If no adorner layer sits above the
            // adorned element, the visual is simply not shown.
            this.layer = this.adorner != null ? AdornerLayer.GetAdornerLayer(this.adorned) : null;
            if (this.layer != null)
            {
                this.layer.Add(this.adorner);
            }
        }

        internal void Close()
        {
            if (this.layer != null)
            {
                this.layer.Remove(this.adorner);
                // Clearing the layer makes any later Close do nothing.
                this.layer = null;
            }
        }

        internal void MoveVisual(System.Windows.DragEventArgs e)
        {
            if (this.adorned != null && PresentationSource.FromVisual(this.adorned) != null)
            {
                // Gets the pointer relative to the adorned element, which is the coordinate space
                // of the adorner offsets.
                this.MoveTo(e.GetPosition(this.adorned));
            }
        }

        private void MoveTo(Point point)
        {
            if (this.adorner == null)
            {
                return;
            }

            // The offset moves the visual away from the pointer: with an offset of (-10,-10) and
            // the pointer at (100,50), the visual's top-left corner lands at (90,40).
            this.adorner.LeftOffset = point.X + this.offset.X;
            this.adorner.TopOffset = point.Y + this.offset.Y;
        }
    }

    /// <summary>
    /// Helpers for showing drag visuals.
    /// </summary>
    internal static class DragHelper
    {
        /// <summary>
        /// Shows an element over the adorned element, moved by <see cref="LeftOffset"/> and <see cref="TopOffset"/>.
        /// </summary>
        internal class UIElementAdorner : Adorner
        {
            private readonly UIElement child;
            private double leftOffset;
            private double topOffset;

            public UIElementAdorner(UIElement child, UIElement adornedElement)
                : base(adornedElement)
            {
                this.child = child;
                // Adds the single child that VisualChildrenCount and GetVisualChild report;
                // GetVisualChild ignores its index and always returns this child.
                this.AddVisualChild(child);
                // Lets the pointer pass through to the elements below, so drag-over and drop reach
                // real targets.
                this.IsHitTestVisible = false;
            }

            public double LeftOffset
            {
                get { return this.leftOffset; }
                // Each setter asks the layer to place the adorner again, so setting both offsets
                // updates it twice.
                set { this.leftOffset = value; this.UpdatePosition(); }
            }

            public double TopOffset
            {
                get { return this.topOffset; }
                set { this.topOffset = value; this.UpdatePosition(); }
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return this.child;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                // The child is measured at its own size, not at the adorned element's size.
                this.child.Measure(constraint);
                return this.child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                this.child.Arrange(new Rect(finalSize));
                return finalSize;
            }

            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                var result = new GeneralTransformGroup();
                result.Children.Add(base.GetDesiredTransform(transform));
                // Added after the layer's own transform, so the offsets are in the adorned
                // element's coordinates.
                result.Children.Add(new TranslateTransform(this.leftOffset, this.topOffset));
                return result;
            }

            private void UpdatePosition()
            {
                // Before Show adds the adorner it has no parent, so nothing is updated; the
                // offsets set so far take effect once it is added.
                var layer = VisualTreeHelper.GetParent(this) as AdornerLayer;
                if (layer != null)
                {
                    layer.Update(this.AdornedElement);
                }
            }
        }
    }
}
