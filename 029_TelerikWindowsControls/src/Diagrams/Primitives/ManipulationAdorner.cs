namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// The frame drawn around the selected items, with resize handles at its corners and a rotation handle
    /// above its top edge. It lies in diagram coordinates and tells the adorner service where its handles are.
    /// </summary>
    public class ManipulationAdorner : DiagramAdornerBase, IAdornerPartResolver
    {
        /// <summary>
        /// Identifies the <see cref="IsResizingEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsResizingEnabledProperty = DependencyProperty.Register("IsResizingEnabled", typeof(bool), typeof(ManipulationAdorner), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsRotationEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRotationEnabledProperty = DependencyProperty.Register("IsRotationEnabled", typeof(bool), typeof(ManipulationAdorner), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="ResizeHandleSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ResizeHandleSizeProperty = DependencyProperty.Register("ResizeHandleSize", typeof(double), typeof(ManipulationAdorner), new PropertyMetadata(8d));

        /// <summary>
        /// Identifies the <see cref="RotationHandleSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RotationHandleSizeProperty = DependencyProperty.Register("RotationHandleSize", typeof(double), typeof(ManipulationAdorner), new PropertyMetadata(10d));

        /// <summary>
        /// Identifies the <see cref="RotationHandleDistance"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RotationHandleDistanceProperty = DependencyProperty.Register("RotationHandleDistance", typeof(double), typeof(ManipulationAdorner), new PropertyMetadata(20d));

        static ManipulationAdorner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ManipulationAdorner), new FrameworkPropertyMetadata(typeof(ManipulationAdorner)));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the resize handles are shown and active.
        /// </summary>
        public bool IsResizingEnabled
        {
            get { return (bool)this.GetValue(IsResizingEnabledProperty); }
            set { this.SetValue(IsResizingEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rotation handle is shown and active.
        /// </summary>
        public bool IsRotationEnabled
        {
            get { return (bool)this.GetValue(IsRotationEnabledProperty); }
            set { this.SetValue(IsRotationEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the side of a square resize handle; handles are centered on the frame's corners.
        /// </summary>
        public double ResizeHandleSize
        {
            get { return (double)this.GetValue(ResizeHandleSizeProperty); }
            set { this.SetValue(ResizeHandleSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the diameter of the rotation handle.
        /// </summary>
        public double RotationHandleSize
        {
            get { return (double)this.GetValue(RotationHandleSizeProperty); }
            set { this.SetValue(RotationHandleSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets how far above the frame's top edge the rotation handle's center lies.
        /// </summary>
        public double RotationHandleDistance
        {
            get { return (double)this.GetValue(RotationHandleDistanceProperty); }
            set { this.SetValue(RotationHandleDistanceProperty, value); }
        }

        /// <summary>
        /// Gets the resolver of the adorner's parts, which is the adorner itself.
        /// </summary>
        public IAdornerPartResolver PartResolver
        {
            get { return this; }
        }

        private double Scale
        {
            get { return this.Diagram != null && this.Diagram.Zoom > 0 ? this.Diagram.Zoom : 1d; }
        }

        /// <summary>
        /// Shows or hides the adorner for the selected items and enables the handles that all of them allow.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        /// <param name="show">True to show the adorner.</param>
        public void Update(IEnumerable<IDiagramItem> selectedItems, bool show)
        {
            var items = selectedItems.ToList();
            bool visible = show && items.Count > 0;
            this.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
            {
                return;
            }

            // A lone connection is edited through its own points, so the frame has no handles for it.
            bool onlyConnection = items.Count == 1 && items[0] is IConnection;
            this.IsResizingEnabled = !onlyConnection && (this.Diagram == null || this.Diagram.IsResizingEnabled) && items.All(i => i.IsResizingEnabled);
            this.IsRotationEnabled = !onlyConnection && (this.Diagram == null || this.Diagram.IsRotationEnabled) && items.All(i => i.IsRotationEnabled);
        }

        /// <summary>
        /// Gets the distance from a handle's center within which the mouse grabs it.
        /// </summary>
        public double GetResizeActivationRadius()
        {
            return this.IsResizingEnabled && this.Visibility == Visibility.Visible ? this.ResizeHandleSize / this.Scale : 0d;
        }

        /// <summary>
        /// Gets the offset of the rotation handle's center from the frame's top center.
        /// </summary>
        /// <param name="isTransformed">True for screen units, false for diagram units.</param>
        public Point GetRotationElementOffset(bool isTransformed)
        {
            return new Point(0, -this.ToUnits(this.RotationHandleDistance, isTransformed));
        }

        /// <summary>
        /// Gets the bounds of the rotation handle in diagram coordinates (or screen units when transformed).
        /// </summary>
        public Rect GetRotationElementBounds(bool isTransformed)
        {
            var bounds = new Rect(this.Position, new Size(this.ActualWidth, this.ActualHeight));
            Point center = bounds.CenterTop(this.Rotation.Angle, new Point(), this.GetRotationElementOffset(false));
            double size = this.RotationHandleSize;
            var handle = new Rect(center.X - (size / 2), center.Y - (size / 2), size, size);
            if (isTransformed)
            {
                handle = new Rect(handle.X * this.Scale, handle.Y * this.Scale, handle.Width * this.Scale, handle.Height * this.Scale);
            }

            return handle;
        }

        /// <summary>
        /// Gets the offset of the top left handle's center from the frame's corner.
        /// </summary>
        public Point GetTopLeftResizeHandleOffset(bool isTransformed)
        {
            return new Point();
        }

        /// <summary>
        /// Gets the offset of the top right handle's center from the frame's corner.
        /// </summary>
        public Point GetTopRightResizeHandleOffset(bool isTransformed)
        {
            return new Point();
        }

        /// <summary>
        /// Gets the offset of the bottom left handle's center from the frame's corner.
        /// </summary>
        public Point GetBottomLeftResizeHandleOffset(bool isTransformed)
        {
            return new Point();
        }

        /// <summary>
        /// Gets the offset of the bottom right handle's center from the frame's corner.
        /// </summary>
        public Point GetBottomRightResizeHandleOffset(bool isTransformed)
        {
            return new Point();
        }

        private double ToUnits(double value, bool isTransformed)
        {
            // The adorner lies in the zoomed panel, so its handle sizes are diagram units; screen units scale by zoom.
            return isTransformed ? value * this.Scale : value;
        }
    }
}
