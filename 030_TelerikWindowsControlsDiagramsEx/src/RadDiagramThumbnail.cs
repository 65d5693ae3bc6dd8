/*
 * Draws a scaled-down image of a RadDiagram on a template canvas and overlays a rectangle that
 * marks the diagram's current viewport, so the user can pan and zoom the diagram from the
 * thumbnail. Setting Diagram hooks the diagram's size, viewport, layout, command and graph-source
 * events. Those handlers recompute imageRectangle (the diagram-space area the image covers),
 * regenerate ImageSource and map the diagram viewport into canvas coordinates as ViewportRect.
 * Mouse input runs the other way: clicks and drags move ViewportRect and convert its top-left back
 * to diagram coordinates for BringIntoView, while the wheel zooms the diagram. The shouldRefresh
 * flag silences the diagram handlers while the graph source is being replaced.
 */
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Automation.Peers;
    using System.Linq;

    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents a RadDiagramThumbnail.
    /// </summary>
    [TemplatePart(Name = PartViewportRect, Type = typeof(Rectangle))]
    [TemplatePart(Name = PartMainCanvas, Type = typeof(Canvas))]
    public class RadDiagramThumbnail : Control
    {
        #region Properties

        /// <summary>
        /// Identifies the ImageSource dependency property.
        /// </summary>
// ReSharper disable InconsistentNaming
        public static readonly DependencyProperty ImageSourceProperty;
// ReSharper restore InconsistentNaming

        /// <summary>
        /// Identifies the ViewportRect dependency property.
        /// </summary>
// ReSharper disable InconsistentNaming
        public static readonly DependencyProperty ViewportRectProperty;
// ReSharper restore InconsistentNaming

        /// <summary>
        /// Identifies the viewport rectangle part.
        /// </summary>
        private const string PartViewportRect = "PART_viewportRect";

        /// <summary>
        /// Identifies the main canvas part.
        /// </summary>
        private const string PartMainCanvas = "PART_mainCanvas";

        /// <summary>
        /// Identifies the Diagram dependency property.
        /// </summary>
        public static readonly DependencyProperty DiagramProperty = Telerik.Windows.Controls.DependencyPropertyExtensions.Register("Diagram", typeof(RadDiagram), typeof(RadDiagramThumbnail), new PropertyMetadata(null, OnDiagramPropertyChanged));

        /// <summary>
        /// Identifies the ViewportStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportStyleProperty = DependencyProperty.Register("ViewportStyle", typeof(Style), typeof(RadDiagramThumbnail), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the IsAutoRefreshEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAutoRefreshEnabledProperty = DependencyProperty.Register("IsAutoRefreshEnabled", typeof(bool), typeof(RadDiagramThumbnail), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the ViewportRect dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey ViewportRectPropertyKey = Telerik.Windows.Controls.DependencyPropertyExtensions.RegisterReadOnly("ViewportRect", typeof(Rect), typeof(RadDiagramThumbnail), new PropertyMetadata(default(Rect), OnViewportRectPropertyChanged));

        /// <summary>
        /// Identifies the ImageSource dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey ImageSourcePropertyKey = Telerik.Windows.Controls.DependencyPropertyExtensions.RegisterReadOnly("ImageSource", typeof(ImageSource), typeof(RadDiagramThumbnail), new PropertyMetadata(null));

        /// <summary>
        /// Template part whose size and location mirror ViewportRect; it stays null when the
        /// template lacks PART_viewportRect, and every use checks for that.
        /// </summary>
        private Rectangle viewportRectangle;
        /// <summary>
        /// Template canvas whose actual size is the pixel space for both the image and
        /// ViewportRect, and the divisor in every diagram-to-thumbnail conversion.
        /// </summary>
        private Canvas mainCanvas;
        /// <summary>
        /// Last known diagram size. When it is zero, GetDiagramWidth and GetDiagramHeight fall back
        /// to the diagram's ActualWidth and ActualHeight.
        /// </summary>
        private Size diagramSize;
        /// <summary>
        /// Pointer position, in thumbnail coordinates, recorded on left button down; drag offsets
        /// are measured from it.
        /// </summary>
        private Point dragStartPoint;
        /// <summary>
        /// ViewportRect top-left at the moment the button went down; drags add the pointer offset
        /// to this, not to the current position.
        /// </summary>
        private Point positionOnDragStart;
        /// <summary>
        /// Becomes true only after the pointer moves more than 2 pixels with the button held; only
        /// then is the mouse captured and the viewport moved.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// While true, UpdateViewportSizeAndPosition returns early, so diagram viewport changes
        /// cannot move the rectangle out from under the user's drag.
        /// </summary>
        private bool isLeftButtonDown;
        /// <summary>
        /// Diagram-space rectangle rendered into ImageSource; its size against the canvas size
        /// gives the scale between thumbnail pixels and diagram units.
        /// </summary>
        private Rect imageRectangle;
        /// <summary>
        /// Cleared when the diagram reports GraphSourceChanging and set again on
        /// GraphSourceChanged. While false, the size, refresh and viewport handlers do nothing.
        /// </summary>
        private bool shouldRefresh = true;

        static RadDiagramThumbnail()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagramThumbnail), new FrameworkPropertyMetadata(typeof(RadDiagramThumbnail)));
            // Static field initializers run before this body, so the read-only keys already exist
            // when their public identifiers are taken from them.
            ImageSourceProperty = ImageSourcePropertyKey.DependencyProperty;
            ViewportRectProperty = ViewportRectPropertyKey.DependencyProperty;
            RadComboBox comboBox = new RadComboBox();
            if (comboBox != null)
            {
                comboBox = null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramThumbnail" /> class.
        /// </summary>
        public RadDiagramThumbnail()
        {
            // These handlers live for the control's lifetime; OnLoaded and OnUnloaded use them to
            // attach and detach the diagram's events.
            this.SizeChanged += this.OnSizeChanged;
            this.Loaded += this.OnLoaded;            
            this.Unloaded += this.OnUnloaded;            
        }

        /// <summary>
        /// Gets the image source.
        /// </summary>
        /// <value>The image source.</value>
        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)this.GetValue(ImageSourceProperty);
            }

            private set
            {
                this.SetValue(ImageSourcePropertyKey, value);
            }
        }

        /// <summary>
        /// Gets the size and location of the viewport.
        /// </summary>
        /// <value>The viewport rect.</value>
        public Rect ViewportRect
        {
            get
            {
                return (Rect)this.GetValue(ViewportRectProperty);
            }

            private set
            {
                this.SetValue(ViewportRectPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets the aspect ratio between the diagram and current viewport.
        /// </summary>
        public double Zoom
        {
            get
            {
                if (this.Diagram != null)
                {
                    return this.Diagram.Zoom;
                }

                // Falls back to 1 without a diagram, so the divisions by Zoom in
                // UpdateViewportSizeAndPosition stay finite.
                return 1;
            }
        }

        /// <summary>
        /// Gets or sets the viewport style.
        /// </summary>
        /// <value>The viewport style.</value>
        public Style ViewportStyle
        {
            get
            {
                return (Style)this.GetValue(ViewportStyleProperty);
            }

            set
            {
                this.SetValue(ViewportStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the diagram.
        /// </summary>
        /// <value>The diagram.</value>
        public RadDiagram Diagram
        {
            get
            {
                return (RadDiagram)this.GetValue(DiagramProperty);
            }

            set
            {
                this.SetValue(DiagramProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsAutoRefreshEnabled property.
        /// </summary>
        public bool IsAutoRefreshEnabled
        {
            get
            {
                return (bool)this.GetValue(IsAutoRefreshEnabledProperty);
            }

            set
            {
                this.SetValue(IsAutoRefreshEnabledProperty, value);
            }
        }

        private bool ShouldCalculate
        {
            get
            {
                // A zero-sized or collapsed thumbnail has no pixel space to map into; both refresh
                // paths skip work rather than divide by a zero canvas size.
                return this.ActualWidth != 0 && this.ActualHeight != 0 && this.Visibility != Visibility.Collapsed;
            }
        }
        #endregion        

        #region Methods
        /// <summary>
        /// Refreshes the image background.
        /// </summary>
        public void RefreshThumbnail()
        {
            // The image must be rebuilt first because the viewport mapping reads imageRectangle,
            // which OnVisualChange sets.
            this.OnVisualChange();
            this.UpdateViewportSizeAndPosition();
        }

        /// <summary>
        /// Called when [apply template].
        /// </summary>
        public override void OnApplyTemplate()
        {           
            base.OnApplyTemplate();

            // The template can be applied more than once, so handlers on the previous canvas are
            // removed before the part is looked up again.
            if (this.mainCanvas != null)
            {
                this.mainCanvas.Loaded -= this.OnMainCanvasLoaded;
                this.mainCanvas.SizeChanged -= this.OnMainCanvasSizeChanged;
            }

            this.mainCanvas = this.GetTemplateChild(PartMainCanvas) as Canvas;
            if (this.mainCanvas != null)
            {
                this.mainCanvas.Loaded += this.OnMainCanvasLoaded;
                this.mainCanvas.SizeChanged += this.OnMainCanvasSizeChanged;
            }

            // Places the new rectangle part at the current ViewportRect right away instead of
            // waiting for the next viewport change.
            this.viewportRectangle = this.GetTemplateChild(PartViewportRect) as Rectangle;
            this.UpdateViewportBorderSizeAndPosition();
        }

        /// <summary>
        /// Clips the FrameworkElement instance to its actual size.
        /// </summary>
        /// <param name="frameworkElement">FrameworkElement instance to be clipped and its actual size.</param>
        protected virtual void ClipFrameworkElement(FrameworkElement frameworkElement)
        {
            // Clipping to the element's own bounds hides any part of the image or viewport
            // rectangle that falls outside the canvas, for example while the viewport is dragged
            // past an edge.
            frameworkElement.Clip = new RectangleGeometry { Rect = new Rect(0, 0, frameworkElement.ActualWidth, frameworkElement.ActualHeight) };
        }

        /// <summary>
        /// Gets the image rectangle.
        /// </summary>
        /// <returns>The image rectangle size.</returns>
        protected virtual Rect GetImageRectangle()
        {
            // Without a canvas there is no aspect ratio to fit, so an empty Rect is returned.
            if (this.mainCanvas == null)
            {
                return default(Rect);
            }

            // The area covers at least the diagram control's size and at least the bounds of its
            // content, whichever is larger on each axis.
            var bounds = this.Diagram.CalculateEnclosingBounds(true, true);
            double aspectRatio = this.mainCanvas.ActualWidth / this.mainCanvas.ActualHeight;
            double heightDouble = Math.Max(this.GetDiagramHeight(), bounds.Height);
            double widthDouble = Math.Max(this.GetDiagramWidth(), bounds.Width);
            double diagramAspectRatio = widthDouble / heightDouble;

            Size diagramSize = new Size(widthDouble, heightDouble);
            Size size = new Size();
            // Widens whichever side is needed so the area matches the canvas aspect ratio, keeping
            // the image undistorted. Example: a 200x100 canvas (ratio 2) and an 800x600 diagram
            // (ratio 1.33) take this branch and give a 1200x600 area.
            if (aspectRatio >= diagramAspectRatio)
            {
                size.Height = diagramSize.Height;
                size.Width = diagramSize.Height * aspectRatio;
            }
            else
            {
                size.Width = diagramSize.Width;
                size.Height = diagramSize.Width / aspectRatio;
            }

            // The first assignment is replaced by the next line. The area is centred on the
            // content bounds: with bounds centred at (400,300) and a 1200x600 area, the top-left
            // is (-200,0).
            Point point = bounds.TopLeft();
            point = new Point(bounds.CenterX() - (size.Width / 2), bounds.CenterY() - (size.Height / 2));
            // Invalid coordinates, for example from empty content bounds, fall back to the origin.
            if (Utils.IsNanOrInfinity(point.X) || Utils.IsNanOrInfinity(point.Y))
            {
                point = default(Point);
            }

            return new Rect(point, size);
        }

        /// <summary>
        /// Called when [diagram changed].
        /// </summary>
        /// <param name="oldDiagram">Old diagram.</param>
        /// <param name="newDiagram">New diagram.</param>
        protected virtual void OnDiagramChanged(RadDiagram oldDiagram, RadDiagram newDiagram)
        {             
            if (oldDiagram != null)
            {
                DetachEvents(oldDiagram);
            }

            if (newDiagram != null)
            {
                this.AttachEvents(newDiagram);
                // Caches the new diagram's current size so GetImageRectangle has a width and
                // height before the diagram reports a SizeChanged.
                if (this.diagramSize.Width != newDiagram.ActualWidth || this.diagramSize.Height != newDiagram.ActualHeight)
                {
                    this.diagramSize = new Size(newDiagram.ActualWidth, newDiagram.ActualHeight);
                }

                // The refresh does nothing until the diagram is loaded and the thumbnail has a
                // visible size; the diagram's Loaded handler retries later.
                this.TyrToRefreshThumbnail();
            }
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown" /> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.dragStartPoint = e.GetPosition(this);
            this.isLeftButtonDown = true;
            var viewport = this.ViewportRect;
            // A click outside the viewport first re-centres the rectangle on the click and pans
            // the diagram there; a click inside leaves it in place so a drag can start from it.
            if (!viewport.Contains(this.dragStartPoint))
            {
                this.ViewportRect = new Rect(new Point(this.dragStartPoint.X - (this.ViewportRect.Width / 2), this.dragStartPoint.Y - (this.ViewportRect.Height / 2)), this.ViewportRect.ToSize());
                this.SetDiagramPosition();
            }

            // Taken after any re-centring, so a drag that follows a jump continues from the new
            // position.
            this.positionOnDragStart = this.ViewportRect.TopLeft;
            e.Handled = true;
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonUp" /> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            this.isLeftButtonDown = false;
            this.isDragging = false;
            // Releasing capture here matches CaptureMouse in OnMouseMove; the flags are reset even
            // if no drag began.
            this.ReleaseMouseCapture();
            e.Handled = true;
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseMove" /> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.isLeftButtonDown)
            {
                Point position = e.GetPosition(this);
                var xOffset = position.X - this.dragStartPoint.X;
                var yOffset = position.Y - this.dragStartPoint.Y;
                if (this.isDragging)
                {
                    var size = this.ViewportRect.ToSize();
                    var halfWidth = size.Width / 2;
                    var halfHeight = size.Height / 2;
                    Point viewportPoint = new Point(this.positionOnDragStart.X + xOffset, this.positionOnDragStart.Y + yOffset);
                    // Clamps the top-left so at least half the viewport stays over the canvas.
                    // Example: with a canvas 200 wide and a viewport 60 wide, X stays within -30
                    // and 170.
                    var viewportPointX = Math.Max(-halfWidth, Math.Min(viewportPoint.X, this.mainCanvas.ActualWidth - halfWidth));
                    var viewportPointY = Math.Max(-halfHeight, Math.Min(viewportPoint.Y, this.mainCanvas.ActualHeight - halfHeight));
                    this.ViewportRect = new Rect(new Point(viewportPointX, viewportPointY), size);
                    this.SetDiagramPosition();
                }
                else
                {
                    // The 2-pixel dead zone lets a plain click stay a click; capturing on entering
                    // drag keeps moves arriving after the pointer leaves the control.
                    if (Math.Abs(xOffset) > 2 || Math.Abs(yOffset) > 2)
                    {
                        this.isDragging = true;
                        this.CaptureMouse();
                    }
                }
            }
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseWheel" /> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (this.Diagram == null)
            {
                return;
            }

            // The pointer position inside the viewport rectangle is scaled from thumbnail pixels
            // to diagram size to give the zoom origin.
            Point currentPosition = e.GetPosition(this.viewportRectangle);
            Point originPoint = new Point(currentPosition.X * (this.diagramSize.Width / this.ViewportRect.Width), currentPosition.Y * (this.diagramSize.Height / this.ViewportRect.Height));
            // A zero-sized viewport can make the scaling produce NaN (0 times infinity); the zoom
            // then centres on the diagram viewport's top-left.
            originPoint = (double.IsNaN(originPoint.X) || double.IsNaN(originPoint.Y)) ? this.Diagram.Viewport.TopLeft() : originPoint;

            if (e.Delta > 0)
            {
                // A positive wheel delta zooms in and any other value zooms out; the diagram's own
                // attached setting decides whether the zoom animates.
                this.Diagram.ZoomIn(null, originPoint, DiagramAnimations.GetIsZoomAnimationEnabled(this.Diagram));
            }
            else
            {
                this.Diagram.ZoomOut(null, originPoint, DiagramAnimations.GetIsZoomAnimationEnabled(this.Diagram));
            }

            e.Handled = true;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized" /> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized" /> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Telerik.Windows.Controls.StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramThumbnail));
        }

        /// <summary>
        /// Called when [ViewportRect property changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnViewportRectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thumbnail = d as RadDiagramThumbnail;
            if (thumbnail != null)
            {
                // Every change to ViewportRect, whether from a drag or from the diagram, is
                // mirrored into the visual rectangle part here.
                thumbnail.UpdateViewportBorderSizeAndPosition();
            }
        }

        /// <summary>
        /// Called when [Diagram property changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnDiagramPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thumbnail = d as RadDiagramThumbnail;
            if (thumbnail != null)
            {
                // Casting with as passes null for a cleared property, and OnDiagramChanged skips
                // the null side.
                thumbnail.OnDiagramChanged(e.OldValue as RadDiagram, e.NewValue as RadDiagram);
            }
        }

        /// <summary>
        /// Tries to refresh thumbnail.
        /// </summary>
        private void TyrToRefreshThumbnail()
        {
            // With auto refresh off, event-driven refreshes stop; a caller can still invoke
            // RefreshThumbnail directly.
            if (this.IsAutoRefreshEnabled)
            {
                this.RefreshThumbnail();
            }
        }

        /// <summary>
        /// Updates the size and position of the viewport.
        /// </summary>
        private void UpdateViewportSizeAndPosition()
        {
            // Skips while the user holds the button so the diagram's own viewport events do not
            // fight the drag.
            if (this.Diagram == null || !this.Diagram.IsLoaded || this.isLeftButtonDown || this.mainCanvas == null || !this.ShouldCalculate)
            {
                return;
            }

            // Converts the diagram viewport to canvas pixels. Example: canvas 200 wide, diagram
            // 800 wide, image 1200 wide and zoom 1 give 200*800/1200 = 133.3 pixels.
            var viewportActualWidth = (this.mainCanvas.ActualWidth * (this.diagramSize.Width / this.imageRectangle.Width)) / this.Zoom;
            var viewportActualHeight = (this.mainCanvas.ActualHeight * (this.diagramSize.Height / this.imageRectangle.Height)) / this.Zoom;

            double x, y;
            // Offsets from the image's origin are divided by diagram units per pixel. Example:
            // viewport X 0, image X -200 and 1200/200 = 6 units per pixel give x = 33.3.
            x = (Diagram.Viewport.X - this.imageRectangle.X) / (this.imageRectangle.Width / this.mainCanvas.ActualWidth);
            y = (Diagram.Viewport.Y - this.imageRectangle.Y) / (this.imageRectangle.Height / this.mainCanvas.ActualHeight);

            // A zero-width or zero-height image rectangle yields infinities, and such a result is
            // dropped, keeping the previous ViewportRect.
            if (!double.IsInfinity(x) && !double.IsInfinity(y) && !double.IsInfinity(viewportActualWidth) && !double.IsInfinity(viewportActualHeight) && viewportActualHeight >= 0 && viewportActualWidth >= 0)
            {
                this.ViewportRect = new Rect(new Point(x, y), new Size(viewportActualWidth, viewportActualHeight));
            }
        }

        /// <summary>
        /// Called when [size changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The sender is this control itself, since the handler is attached in the constructor.
            var thumbnail = sender as RadDiagramThumbnail;
            if (thumbnail != null)
            {              
                thumbnail.TyrToRefreshThumbnail();
            }
        }

        /// <summary>
        /// Called when [visual change].
        /// </summary>
        private void OnVisualChange()
        {
            if (this.Diagram == null || !this.Diagram.IsLoaded || !this.ShouldCalculate)
            {
                return;
            }

            // imageRectangle is stored before rendering because the viewport mapping and
            // CalculateDiagramPoint read it afterwards.
            this.imageRectangle = this.GetImageRectangle();
            this.CreateBackgroundImage(this.imageRectangle);
        }

        /// <summary>
        /// Detaches the events.
        /// </summary>
        private void DetachEvents(RadDiagram diagram)
        {
            // Handlers must be removed with the same delegates used in AttachEvents, so the two
            // lists are kept in step.
            if (diagram == null)
            {
                return;
            }

            diagram.SizeChanged -= this.OnDiagramSizeChanged;
            diagram.Loaded -= this.OnRefreshThumbnail;
            diagram.ViewportChanged -= this.OnDiagramViewportChanged;
            diagram.ConnectionManipulationCompleted -= this.OnRefreshThumbnail;
            diagram.DiagramLayoutComplete -= this.OnRefreshThumbnail;
            diagram.CommandExecuted -= this.OnDiagramCommandExecuted;
            diagram.VisualChildrenChanged -= this.OnRefreshThumbnail;
            diagram.GraphSourceChanged -= this.OnGraphSourceChanged;
            diagram.GraphSourceChanging -= this.OnDiagramGraphSourceChanging;
        }

        /// <summary>
        /// Attaches the events.
        /// </summary>
        private void AttachEvents(RadDiagram diagram)
        {
            if (diagram == null)
            {
                return;
            }

            // Most content changes (load, connection edits, layout, child changes, commands) go
            // through OnRefreshThumbnail; viewport changes only move the rectangle without
            // redrawing the image.
            diagram.SizeChanged += this.OnDiagramSizeChanged;
            diagram.Loaded += this.OnRefreshThumbnail;
            diagram.ViewportChanged += this.OnDiagramViewportChanged;
            diagram.ConnectionManipulationCompleted += this.OnRefreshThumbnail;
            diagram.DiagramLayoutComplete += this.OnRefreshThumbnail;
            diagram.CommandExecuted += this.OnDiagramCommandExecuted;
            diagram.VisualChildrenChanged += this.OnRefreshThumbnail;
            diagram.GraphSourceChanged += this.OnGraphSourceChanged;
            diagram.GraphSourceChanging += this.OnDiagramGraphSourceChanging;
        }

        private void OnDiagramGraphSourceChanging(object sender, EventArgs e)
        {
            // Between GraphSourceChanging and GraphSourceChanged the diagram's content is in flux,
            // so refreshes are suppressed until the change completes.
            this.shouldRefresh = false;
        }

        private void OnGraphSourceChanged(object sender, EventArgs e)
        {
            this.shouldRefresh = true;
            this.TyrToRefreshThumbnail();
        }

        private void OnDiagramCommandExecuted(object sender, CommandRoutedEventArgs e)
        {
            // Commands named "Add Connection" do not trigger a redraw; every other executed
            // command does.
            if (!"Add Connection".Equals(e.Command.Name))
            {
                this.OnRefreshThumbnail(sender, e);
            }
        }

        private void OnRefreshThumbnail(object sender, EventArgs e)
        {
            if (!this.shouldRefresh)
            {
                return;
            }

            // Queued on the dispatcher so the refresh runs after the raising event handler
            // returns, rather than inside it.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.TyrToRefreshThumbnail();
                }));
        }

        private void OnDiagramViewportChanged(object sender, PropertyEventArgs<Rect> e)
        {
            if (this.shouldRefresh)
            {
                this.UpdateViewportSizeAndPosition();
            }
        }

        /// <summary>
        /// Creates the background image.
        /// </summary>
        /// <param name="imageRect">The rectangle of the image.</param>
        private void CreateBackgroundImage(Rect imageRect)
        {
            // Rendering needs a loaded diagram, a canvas to size the output, and a finite image
            // rectangle; otherwise the previous ImageSource is kept.
            if (this.Diagram == null || !this.Diagram.IsLoaded || this.mainCanvas == null || Utils.IsNanOrInfinity(imageRect.Width) || Utils.IsNanOrInfinity(imageRect.Height) || Utils.IsNanOrInfinity(imageRect.X) || Utils.IsNanOrInfinity(imageRect.Y))
            {
                return;
            }

            // The diagram region imageRect is rendered at the canvas's pixel size at 96 DPI with
            // zero margin, so one image pixel maps to one canvas unit.
            this.ImageSource = DiagramExtensions.CreateDiagramImage(
                    this.Diagram,
                    imageRect,
                    new Size(this.mainCanvas.ActualWidth, this.mainCanvas.ActualHeight),
                    null,
                    new Thickness(),
                    96);
        }

        private void OnDiagramSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!this.shouldRefresh)
            {
                return;
            }

            this.diagramSize = e.NewSize;
            Rect rect = this.GetImageRectangle();
            // The image is regenerated only when the computed area really changed, since rendering
            // the diagram is the costly step.
            if (this.imageRectangle != rect)
            {
                this.imageRectangle = rect;
                this.CreateBackgroundImage(this.imageRectangle);
            }

            this.UpdateViewportSizeAndPosition();
        }

        private void SetDiagramPosition()
        {
            // The viewport's top-left is converted back to diagram coordinates, and the diagram is
            // scrolled there at its current zoom.
            Point point = this.CalculateDiagramPoint(this.ViewportRect.TopLeft);
            if (this.Diagram != null)
            {
                this.Diagram.BringIntoView(point, this.Zoom, DiagramAnimations.GetIsPanAnimationEnabled(this.Diagram));
            }
        }

        private Point CalculateDiagramPoint(Point thumbnailPoint)
        {
            if (this.mainCanvas == null || this.Diagram == null)
            {
                return default(Point);
            }

            // This is the inverse of the mapping in UpdateViewportSizeAndPosition: pixels times
            // diagram units per pixel, plus the image origin. Example: x 33.3 times 6 plus -200
            // gives 0.
            var viewX = (thumbnailPoint.X * (this.imageRectangle.Width / this.mainCanvas.ActualWidth)) + this.imageRectangle.X;
            var viewY = (thumbnailPoint.Y * (this.imageRectangle.Height / this.mainCanvas.ActualHeight)) + this.imageRectangle.Y;

            return new Point(viewX, viewY);
        }

        private void UpdateViewportBorderSizeAndPosition()
        {
            if (this.viewportRectangle == null)
            {
                return;
            }

            var viewPortRect = this.ViewportRect;
            // The rectangle part is grown by twice the stroke thickness and shifted back by one
            // stroke thickness, so its stroke surrounds ViewportRect instead of covering it.
            var halfThickness = this.viewportRectangle.StrokeThickness;
            var fullThickness = halfThickness * 2;
            this.viewportRectangle.Width = viewPortRect.Width + fullThickness;
            this.viewportRectangle.Height = viewPortRect.Height + fullThickness;
            this.viewportRectangle.SetLocation(viewPortRect.X - halfThickness, viewPortRect.Y - halfThickness);
        }

        private void OnMainCanvasLoaded(object sender, RoutedEventArgs e)
        {
            // The clip must follow the canvas's actual size, so it is set on load and again on
            // each resize.
            this.ClipFrameworkElement(sender as FrameworkElement);
        }

        private void OnMainCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ClipFrameworkElement(sender as FrameworkElement);
        }

        private double GetDiagramHeight()
        {
            // A stored size of zero means no size has been recorded yet, so the live control size
            // is used.
            if (this.diagramSize.Height != 0)
            {
                return this.diagramSize.Height;
            }

            return this.Diagram.ActualHeight;
        }

        private double GetDiagramWidth()
        {
            if (this.diagramSize.Width != 0)
            {
                return this.diagramSize.Width;
            }

            return this.Diagram.ActualWidth;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching first means a second Loaded, for example after the control is re-parented,
            // cannot attach the same handlers twice.
            this.DetachEvents(this.Diagram);
            this.AttachEvents(this.Diagram);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching on unload keeps the diagram's events from reaching a thumbnail that is no
            // longer shown.
            this.DetachEvents(this.Diagram);
        }
        #endregion
    }
}
