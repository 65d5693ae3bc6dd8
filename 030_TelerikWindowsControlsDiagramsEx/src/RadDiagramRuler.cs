/*
 * Draws a scale of ticks and labels beside a RadDiagram, plus a marker that follows the pointer.
 * Changes to the diagram's viewport, to Placement, MeasurementUnit or StartOffset, and calls to
 * Refresh all end in UpdateScale. UpdateScale turns the diagram viewport into the range the ruler
 * shows and passes it, with the zoom and ScaleDefinitions, to the RulerVirtualizingPanel found in
 * the template. That panel gets a RulerContainerGenerator bound to
 * GetContainerTypeForItemOverride, so a subclass decides which element displays each item.
 * UpdateScale does nothing until OnApplyTemplate has found the panel and Diagram is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    [TemplatePart(Name = PartRootPanel, Type = typeof(RulerVirtualizingPanel))]
    [TemplatePart(Name = PartMouseIndicator, Type = typeof(Path))]
    [ContentProperty("ScaleDefinitions")]
    public class RadDiagramRuler : Control
    {
        /// <summary>
        /// Changing the diagram moves the ViewportChanged and MouseMove subscriptions from the old
        /// diagram to the new one, then redraws.
        /// </summary>
        public static readonly DependencyProperty DiagramProperty = DependencyPropertyExtensions.Register(
            "Diagram",
            typeof(RadDiagram),
            typeof(RadDiagramRuler),
            new PropertyMetadata(null, OnDiagramPropertyChanged));

        public static readonly DependencyProperty PlacementProperty = DependencyPropertyExtensions.Register(
            "Placement",
            typeof(Dock),
            typeof(RadDiagramRuler),
            new PropertyMetadata(Dock.Top, OnPlacementPropertyChanged));

        public static readonly DependencyProperty MeasurementUnitProperty = DependencyPropertyExtensions.Register(
            "MeasurementUnit",
            typeof(MeasurementUnit),
            typeof(RadDiagramRuler),
            new PropertyMetadata(MeasurementUnit.Dip, OnMeasurementUnitPropertyChanged));

        public static readonly DependencyProperty StartOffsetProperty = DependencyPropertyExtensions.Register(
            "StartOffset",
            typeof(double),
            typeof(RadDiagramRuler),
            new PropertyMetadata(0.0, OnStartOffsetPropertyChanged));

        public static readonly DependencyProperty MouseIndicatorVisibilityProperty = DependencyPropertyExtensions.Register(
            "MouseIndicatorVisibility",
            typeof(Visibility),
            typeof(RadDiagramRuler),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty MouseIndicatorStyleProperty = DependencyPropertyExtensions.Register(
            "MouseIndicatorStyle",
            typeof(Style),
            typeof(RadDiagramRuler),
            new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// No change callback is given here, so assigning a new collection redraws only on the next
        /// UpdateScale, for example through Refresh.
        /// </summary>
        public static readonly DependencyProperty ScaleDefinitionsProperty = DependencyPropertyExtensions.Register(
            "ScaleDefinitions",
            typeof(DiagramScaleDefinitionCollection),
            typeof(RadDiagramRuler));

        private const string PartRootPanel = "RootPanel";

        private const string PartMouseIndicator = "MouseIndicator";

        /// <summary>
        /// Holds the placement and position of the mouse indicator. Its transform is attached to
        /// the indicator path in OnApplyTemplate, and UpdateMouseIndicator changes it.
        /// </summary>
        private readonly PlacementTransform mouseIndicatorPlacement;

        /// <summary>
        /// These identifiers are created once in the static constructor and shared by every ruler.
        /// Identifiers compare by container type, so recycled containers are pooled per element
        /// type.
        /// </summary>
        private static readonly ContainerTypeIdentifier containerTypeSmallTick;

        private static readonly ContainerTypeIdentifier containerTypeMediumSmallTick;

        private static readonly ContainerTypeIdentifier containerTypeMediumLargeTick;

        private static readonly ContainerTypeIdentifier containerTypeLargeTick;

        private static readonly ContainerTypeIdentifier containerTypeLabel;

        private RulerVirtualizingPanel rootPanel;

        private Path mouseIndicator;

        /// <summary>
        /// The field names do not match the element types. The small-tick field creates
        /// XSmallTickContainer, the medium-small field SmallTickContainer, the medium-large field
        /// MediumTickContainer and the large field LargeTickContainer.
        /// </summary>
        static RadDiagramRuler()
        {
            containerTypeSmallTick = ContainerTypeIdentifier.FromType<XSmallTickContainer>();
            containerTypeMediumSmallTick = ContainerTypeIdentifier.FromType<SmallTickContainer>();
            containerTypeMediumLargeTick = ContainerTypeIdentifier.FromType<MediumTickContainer>();
            containerTypeLargeTick = ContainerTypeIdentifier.FromType<LargeTickContainer>();
            containerTypeLabel = ContainerTypeIdentifier.FromType<LabelContainer>();

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadDiagramRuler),
                new FrameworkPropertyMetadata(typeof(RadDiagramRuler)));
        }

        public RadDiagramRuler()
        {
            this.mouseIndicatorPlacement = new PlacementTransform();

            // The control is re-clipped to its bounds at every size change, so ticks and labels
            // positioned beyond the edges are not drawn outside the ruler.
            this.SizeChanged += (_, __) =>
                {
                    this.Clip = new RectangleGeometry()
                        {
                            Rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight)
                        };
                };
            // Pointer movement over the ruler itself also moves the indicator, in addition to
            // movement over the attached diagram.
            this.MouseMove += this.OnMouseMove;
        }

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

        public Dock Placement
        {
            get
            {
                return (Dock)this.GetValue(PlacementProperty);
            }

            set
            {
                this.SetValue(PlacementProperty, value);
            }
        }

        public MeasurementUnit MeasurementUnit
        {
            get
            {
                return (MeasurementUnit)this.GetValue(MeasurementUnitProperty);
            }

            set
            {
                this.SetValue(MeasurementUnitProperty, value);
            }
        }

        public double StartOffset
        {
            get
            {
                return (double)this.GetValue(StartOffsetProperty);
            }

            set
            {
                this.SetValue(StartOffsetProperty, value);
            }
        }

        public Visibility MouseIndicatorVisibility
        {
            get
            {
                return (Visibility)this.GetValue(MouseIndicatorVisibilityProperty);
            }

            set
            {
                this.SetValue(MouseIndicatorVisibilityProperty, value);
            }
        }

        public Style MouseIndicatorStyle
        {
            get
            {
                return (Style)this.GetValue(MouseIndicatorStyleProperty);
            }

            set
            {
                this.SetValue(MouseIndicatorStyleProperty, value);
            }
        }

        public DiagramScaleDefinitionCollection ScaleDefinitions
        {
            get
            {
                return (DiagramScaleDefinitionCollection)this.GetValue(ScaleDefinitionsProperty);
            }

            set
            {
                this.SetValue(ScaleDefinitionsProperty, value);
            }
        }

        /// <summary>
        /// Clears the panel before recomputing. The other update paths skip this and let the panel
        /// reuse what it already shows.
        /// </summary>
        public void Refresh()
        {
            this.UpdateScale(isFullRefreshForced: true);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no RulerVirtualizingPanel named RootPanel, rootPanel stays null
            // and UpdateScale returns without drawing.
            this.rootPanel = this.GetTemplateChild(PartRootPanel) as RulerVirtualizingPanel;

            if (this.rootPanel != null)
            {
                // The generator calls the virtual override for every item, so a subclass's mapping
                // is the one the panel uses.
                var containerGenerator = new RulerContainerGenerator(
                    this.GetContainerTypeForItemOverride);
                this.rootPanel.Initialize(containerGenerator);
            }

            this.mouseIndicator = this.GetTemplateChild(PartMouseIndicator) as Path;
            if (this.mouseIndicator != null)
            {
                // Attaches the indicator to the placement transform, so later SetPlacement and
                // SetPosition calls move it without touching the path again.
                this.mouseIndicator.RenderTransform = this.mouseIndicatorPlacement.GetTransform();
                if (this.mouseIndicator.Data != null)
                {
                    // Replaces the template's geometry with this ruler's own clone, so the path
                    // stops using the instance supplied by the template, which other rulers may
                    // share.
                    this.mouseIndicator.Data = this.mouseIndicator.Data.Clone();
                }
            }

            // Defers the first draw, and the placing of the indicator at the origin, until after
            // OnApplyTemplate returns. Both steps read ActualWidth and ActualHeight.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        this.UpdateScale();
                        this.UpdateMouseIndicator(new Point(0, 0));
                    }));
        }

        /// <summary>
        /// Maps each item to the element type that displays it. Label goes to LabelContainer,
        /// Undefined (an item without a definition) to XSmallTickContainer, SmallTick to
        /// SmallTickContainer and MediumTick to MediumTickContainer. Null and every other type go
        /// to LargeTickContainer. Subclasses can return other identifiers; two identifiers for the
        /// same element type count as equal, so their containers share one recycling pool.
        /// </summary>
        protected internal virtual ContainerTypeIdentifier GetContainerTypeForItemOverride(RulerScaleItem scaleItem)
        {
            if (scaleItem == null)
            {
                return containerTypeLargeTick;
            }

            if (scaleItem.ItemType == DiagramScaleItemType.Label)
            {
                return containerTypeLabel;
            }

            if (scaleItem.ItemType == DiagramScaleItemType.Undefined)
            {
                return containerTypeSmallTick;
            }

            if (scaleItem.ItemType == DiagramScaleItemType.SmallTick)
            {
                return containerTypeMediumSmallTick;
            }

            if (scaleItem.ItemType == DiagramScaleItemType.MediumTick)
            {
                return containerTypeMediumLargeTick;
            }

            return containerTypeLargeTick;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Sets the default style key through StyleManager as well as through the
            // DefaultStyleKey override made in the static constructor.
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramRuler));
        }

        /// <summary>
        /// The static callbacks ignore objects that are not rulers. Placement, MeasurementUnit and
        /// StartOffset changes all redraw the scale.
        /// </summary>
        private static void OnDiagramPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var ruler = d as RadDiagramRuler;
            if (ruler != null)
            {
                ruler.OnDiagramChanged((RadDiagram)args.OldValue, (RadDiagram)args.NewValue);
            }
        }

        private static void OnPlacementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var ruler = d as RadDiagramRuler;
            if (ruler != null)
            {
                ruler.UpdateScale();
            }
        }

        private static void OnMeasurementUnitPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var ruler = d as RadDiagramRuler;
            if (ruler != null)
            {
                ruler.UpdateScale();
            }
        }

        private static void OnStartOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var ruler = d as RadDiagramRuler;
            if (ruler != null)
            {
                ruler.UpdateScale();
            }
        }

        /// <summary>
        /// Fires when the diagram pans or zooms. UpdateScale reads the new Viewport and Zoom from
        /// the Diagram property, not from the event arguments.
        /// </summary>
        private void OnDiagramViewportChanged(object sender, PropertyEventArgs<Rect> e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                this.UpdateScale();
            }
        }

        /// <summary>
        /// Unhooking the old diagram stops it from driving this ruler and from holding a reference
        /// to it through the handlers. Null is allowed on either side: a null new diagram leaves
        /// the ruler unsubscribed, and UpdateScale then returns without changing the panel.
        /// </summary>
        private void OnDiagramChanged(RadDiagram oldDiagram, RadDiagram newDiagram)
        {
            if (oldDiagram != null)
            {
                oldDiagram.ViewportChanged -= this.OnDiagramViewportChanged;
                oldDiagram.MouseMove -= this.OnDiagramMouseMove;
            }

            if (newDiagram != null)
            {
                newDiagram.ViewportChanged += this.OnDiagramViewportChanged;
                newDiagram.MouseMove += this.OnDiagramMouseMove;
            }

            this.UpdateScale();
        }

        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.UpdateMouseIndicator(e.GetPosition(this));
        }

        /// <summary>
        /// The position is taken relative to the ruler, so a pointer over the diagram is given in
        /// the ruler's own coordinates and the indicator lines up with it.
        /// </summary>
        private void OnDiagramMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.UpdateMouseIndicator(e.GetPosition(this));
        }

        /// <summary>
        /// Turns the diagram viewport, which is in diagram coordinates, into the range shown along
        /// the ruler's axis. Example: a Top ruler 800 wide at zoom 2, with viewport X 100 and
        /// StartOffset 0, gets X 100 and Width 400, so it shows diagram coordinates 100 to 500.
        /// Only the axis along the ruler changes; the other axis keeps the viewport values.
        /// </summary>
        private void UpdateScale(bool isFullRefreshForced = false)
        {
            var diagram = this.Diagram;
            if (this.rootPanel != null && diagram != null)
            {
                if (isFullRefreshForced)
                {
                    this.rootPanel.Clear();
                }

                var scaleViewbox = diagram.Viewport;
                if (this.Placement == Dock.Top || this.Placement == Dock.Bottom)
                {
                    // StartOffset shifts the shown range in diagram units, not in pixels.
                    scaleViewbox.X += this.StartOffset;
                    scaleViewbox.Width = this.ActualWidth / diagram.Zoom;
                }
                else
                {
                    scaleViewbox.Y += this.StartOffset;
                    scaleViewbox.Height = this.ActualHeight / diagram.Zoom;
                }
                this.rootPanel.Refresh(scaleViewbox, diagram.Zoom, this.Placement, this.MeasurementUnit, this.ScaleDefinitions);
            }
        }

        private void UpdateMouseIndicator(Point position)
        {
            // Placement and size are set on every move, so a resize or placement change since the
            // last move is picked up before positioning.
            this.mouseIndicatorPlacement.SetPlacement(this.Placement, this.ActualWidth, this.ActualHeight);
            this.mouseIndicatorPlacement.SetPosition(position);
        }
    }
}
