/*
 * Draws a grid of Line shapes into the template panel named LinesPanel, taking its cell size,
 * stroke, dash pattern and thickness from attached properties set on the ancestor RadDiagram. When
 * one of those properties changes on a RadDiagram, the static callbacks notify every GraphPaper
 * below that diagram and copy the new value onto BackgroundGrid. Cell size and thickness changes,
 * and size changes of the panel, rebuild all lines through Redraw, while stroke and dash changes
 * are applied to the existing lines in place. Nothing is drawn until OnApplyTemplate has found the
 * panel and the control has a positive, finite actual size.
 */
namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Telerik.Windows.Diagrams.Core;
    using Orientation = Telerik.Windows.Diagrams.Core.Orientation;

    /// <summary>
    /// Represents graph paper that can be set on canvas
    /// </summary>
    [TemplatePart(Name = PartLinesPanel, Type = typeof(Panel))]
    [Obsolete("This class and all its properties are obsolete and will be removed shortly. Use BackgroundGrid class instead.", false)]
    public class GraphPaper : Control, IThemable
    {
        /// <summary>
        /// Identifies the <c cref="CellSizeProperty"/> depency property.
        /// </summary>
        public static readonly DependencyProperty CellSizeProperty = DependencyPropertyExtensions.RegisterAttached(
            "CellSize",
            typeof(Size),
            typeof(GraphPaper),
            new PropertyMetadata(new Size(20d, 20d), OnCellSizePropertyChanged));

        /// <summary>
        /// Identifies the <c cref="LineStrokeDashArrayProperty"/> depency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeDashArrayProperty = DependencyPropertyExtensions.RegisterAttached(
            "LineStrokeDashArray",
            typeof(DoubleCollection),
            typeof(GraphPaper),
            new PropertyMetadata(DefaultLineStrokeDashArray, OnLineStrokeDashArrayPropertyChanged));

        /// <summary>
        /// Identifies the <c cref="LineStrokeProperty"/> depency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeProperty = DependencyPropertyExtensions.RegisterAttached(
            "LineStroke",
            typeof(Brush),
            typeof(GraphPaper),
            new PropertyMetadata(DefaultLineStroke, OnLineStrokePropertyChanged));

        /// <summary>
        /// Identifies the <c cref="LineThicknessProperty"/> depency property.
        /// </summary>
        public static readonly DependencyProperty LineThicknessProperty = DependencyPropertyExtensions.RegisterAttached(
            "LineThickness",
            typeof(double),
            typeof(GraphPaper),
            new PropertyMetadata(1d, OnLineThicknessPropertyChanged));

        /// <summary>
        /// Must match the name of the panel in the control template; without a Panel of that name
        /// no lines are ever drawn.
        /// </summary>
        private const string PartLinesPanel = "LinesPanel";
        /// <summary>
        /// Null until OnApplyTemplate finds the template part; while subscribed, its SizeChanged
        /// event triggers Redraw.
        /// </summary>
        private Panel panel;
        /// <summary>
        /// Cache for the Diagram property; it is filled on first successful lookup and not cleared
        /// afterwards.
        /// </summary>
        private RadDiagram diagram;

        /// <summary>
        /// Initializes static members of the <see cref="GraphPaper"/> class.
        /// </summary>
        static GraphPaper()
        {
            // Points the default style lookup at this type so the GraphPaper template, which
            // supplies LinesPanel, is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphPaper), new FrameworkPropertyMetadata(typeof(GraphPaper)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphPaper"/> class.
        /// </summary>
        public GraphPaper()
        {
            // Renders the control through a cached bitmap, so the many Line children are
            // rasterized together.
            this.CacheMode = new BitmapCache();
        }

        private static Brush DefaultLineStroke
        {
            // Parsed anew on each access, so every caller gets its own brush instance.
            get { return ColorUtilities.ParseToBrush("#FFDCDCDC"); }
        }

        private static DoubleCollection DefaultLineStrokeDashArray
        {
            // A new empty collection on each access; an empty dash array draws solid lines.
            get { return new DoubleCollection(); }
        }

        /// <summary>
        /// Size.Empty without a diagram has negative infinite dimensions, so Redraw divides to a
        /// line count of zero and draws nothing.
        /// </summary>
        private Size CellSize
        {
            get
            {
                if (this.Diagram != null)
                {
                    return GetCellSize(this.Diagram);
                }

                return Size.Empty;
            }
        }

        private Brush LineStroke
        {
            get
            {
                if (this.Diagram != null)
                {
                    return GetLineStroke(this.Diagram);
                }

                return DefaultLineStroke;
            }
        }

        private DoubleCollection LineStrokeDashArray
        {
            get
            {
                if (this.Diagram != null)
                {
                    return GetLineStrokeDashArray(this.Diagram);
                }

                return DefaultLineStrokeDashArray;
            }
        }

        private double LineThickness
        {
            get
            {
                if (this.Diagram != null)
                {
                    return GetLineThickness(this.Diagram);
                }

                // Without a diagram new lines get zero thickness.
                return 0d;
            }
        }

        /// <summary>
        /// Looked up by walking up to the nearest RadDiagram ancestor; while none is found the
        /// field stays null and the search is repeated on the next access.
        /// </summary>
        private RadDiagram Diagram
        {
            get
            {
                if (this.diagram == null)
                {
                    this.diagram = this.ParentOfType<RadDiagram>();
                }

                return this.diagram;
            }
        }

        /// <summary>
        /// Gets the value of CellSize.
        /// </summary>
        /// <param name="obj">Object to set the value to.</param>
        /// <returns>CellSize value.</returns>
        public static Size GetCellSize(DependencyObject obj)
        {
            return (Size)obj.GetValue(CellSizeProperty);
        }

        /// <summary>
        /// Gets the value of LineStroke.
        /// </summary>
        /// <param name="obj">Object to set the value to.</param>
        /// <returns>LineStroke value.</returns>
        public static Brush GetLineStroke(DependencyObject obj)
        {
            return (Brush)obj.GetValue(LineStrokeProperty);
        }

        /// <summary>
        /// Gets the value of LineStrokeDashArray.
        /// </summary>
        /// <param name="obj">Object to set the value to.</param>
        /// <returns>LineStrokeDashArray value.</returns>
        public static DoubleCollection GetLineStrokeDashArray(DependencyObject obj)
        {
            return (DoubleCollection)obj.GetValue(LineStrokeDashArrayProperty);
        }

        /// <summary>
        /// Gets the value of LineThickness.
        /// </summary>
        /// <param name="obj">Object to set the value to.</param>
        /// <returns>LineThickness value.</returns>
        public static double GetLineThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(LineThicknessProperty);
        }

        /// <summary>
        /// Sets the value of CellSize.
        /// </summary>
        /// <param name="obj">Object to set the value to.</param>
        /// <param name="value">The CellSize value.</param>
        public static void SetCellSize(DependencyObject obj, Size value)
        {
            obj.SetValue(CellSizeProperty, value);
        }

        /// <summary>
        /// Sets the value of LineStroke.
        /// </summary>
        /// <param name="obj">Object to set the value to.</param>
        /// <param name="value">The LineStroke value.</param>
        public static void SetLineStroke(DependencyObject obj, Brush value)
        {
            obj.SetValue(LineStrokeProperty, value);
        }

        /// <summary>
        /// Sets the value of LineStrokeDashArray.
        /// </summary>
        /// <param name="obj">Object to set the value to.</param>
        /// <param name="value">The LineStrokeDashArray value.</param>
        public static void SetLineStrokeDashArray(DependencyObject obj, DoubleCollection value)
        {
            obj.SetValue(LineStrokeDashArrayProperty, value);
        }

        /// <summary>
        /// Sets the value of LineThickness.
        /// </summary>
        /// <param name="obj">Object to set the value to.</param>
        /// <param name="value">The LineThickness value.</param>
        public static void SetLineThickness(DependencyObject obj, double value)
        {
            obj.SetValue(LineThicknessProperty, value);
        }

        /// <summary>
        /// Called when ApplyTemplate is called.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Detaches from the previous panel first, so a re-applied template leaves no handler
            // on the old panel.
            if (this.panel != null)
            {
                this.panel.SizeChanged -= this.GraphPaperSizeChanged;
            }

            this.panel = this.GetTemplateChild(PartLinesPanel) as Panel;
            if (this.panel != null)
            {
                this.panel.SizeChanged += this.GraphPaperSizeChanged;
            }
        }

        /// <summary>
        /// Reset the internal theming mechanism.
        /// </summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(GraphPaper));
        }

        /// <summary>
        /// Called when initialized
        /// </summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Sets the theming default style key once the control is initialized; ResetTheme
            // repeats the same call.
            StyleManager.SetDefaultStyleKey(this, typeof(GraphPaper));
        }

        /// <summary>
        /// Only reacts when the property was set on a RadDiagram; values set on other objects are
        /// stored but change nothing here.
        /// </summary>
        private static void OnCellSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagram = d as RadDiagram;
            if (diagram != null)
            {
                // Every GraphPaper below the diagram is refreshed, then the same value is
                // forwarded to BackgroundGrid.
                var graphPapers = diagram.ChildrenOfType<GraphPaper>();
                foreach (var graphPaper in graphPapers)
                {
                    graphPaper.OnCellSizeChanged();
                }

                BackgroundGrid.SetCellSize(diagram, (Size)e.NewValue);
            }
        }

        private static void OnLineStrokeDashArrayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagram = d as RadDiagram;
            var lineStrokeDashArray = e.NewValue as DoubleCollection;
            // A null new value is ignored entirely: lines keep their old dash pattern and
            // BackgroundGrid is not updated.
            if (diagram != null && lineStrokeDashArray != null)
            {
                var graphPapers = diagram.ChildrenOfType<GraphPaper>();
                foreach (var graphPaper in graphPapers)
                {
                    graphPaper.OnLineStrokeDashArrayChanged(lineStrokeDashArray);
                }

                BackgroundGrid.SetLineStrokeDashArray(diagram, (DoubleCollection)e.NewValue);
            }
        }

        private static void OnLineStrokePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagram = d as RadDiagram;
            var lineStroke = e.NewValue as Brush;
            // As with the dash array, a null brush skips both the existing lines and
            // BackgroundGrid.
            if (diagram != null && lineStroke != null)
            {
                var graphPapers = diagram.ChildrenOfType<GraphPaper>();
                foreach (var graphPaper in graphPapers)
                {
                    graphPaper.OnLineStrokeChanged(lineStroke);
                }

                BackgroundGrid.SetLineStroke(diagram, (Brush)e.NewValue);
            }
        }

        private static void OnLineThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagram = d as RadDiagram;
            if (diagram != null)
            {
                var graphPapers = diagram.ChildrenOfType<GraphPaper>();
                foreach (var graphPaper in graphPapers)
                {
                    graphPaper.OnLineThicknessChanged();
                }

                // The value is forwarded to BackgroundGrid as its stroke thickness.
                BackgroundGrid.SetLineStrokeThickness(diagram, (double)e.NewValue);
            }
        }

        private static bool IsNumberValid(double size)
        {
            // Rejects zero, negatives, infinities and NaN, such as the zero actual size before the
            // first layout pass.
            return !(size <= 0) && !double.IsInfinity(size) && !double.IsNaN(size);
        }

        private void DrawLines(double numberOfLines, Orientation lineOriantation)
        {
            // The count may be fractional and the loop runs while i is below it: a height of 110
            // with cell height 20 gives 5.5, so six lines are drawn at 0, 20, 40, 60, 80 and 100.
            for (int i = 0; i < numberOfLines; i++)
            {
                // Horizontal lines are spaced by cell height, vertical lines by cell width.
                double roundedLineSize = (lineOriantation == Orientation.Horizontal) ? this.CellSize.Height : this.CellSize.Width;
                double coord = i * roundedLineSize;
                // An odd or fractional thickness shifts the line half a unit, so a 1-wide line
                // sits at 0.5, 20.5 and so on and a stroke centered there covers whole pixels; a
                // thickness of 2 stays at 0, 20.
                coord += (this.LineThickness % 2 == 0) ? 0 : 0.5;
                var line = this.CreateLine();
                // Horizontal lines span the full actual width at y equal to coord; vertical lines
                // span the full actual height at x equal to coord.
                line.X1 = (lineOriantation == Orientation.Horizontal) ? 0 : coord;
                line.X2 = (lineOriantation == Orientation.Horizontal) ? this.ActualWidth : coord;
                line.Y1 = (lineOriantation == Orientation.Horizontal) ? coord : 0;
                line.Y2 = (lineOriantation == Orientation.Horizontal) ? coord : this.ActualHeight;
                this.panel.Children.Add(line);
            }
        }

        private void GraphPaperSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Redraw measures this control's ActualWidth and ActualHeight, not the panel's size.
            this.Redraw();
        }

        private void OnCellSizeChanged()
        {
            this.Redraw();
        }

        private void OnLineStrokeChanged(Brush newValue)
        {
            // Existing lines are recolored in place without a redraw; before the template is
            // applied there are no lines to update.
            if (this.panel != null)
            {
                foreach (var line in this.panel.Children.OfType<Line>())
                {
                    line.Stroke = newValue;
                }
            }
        }

        private void OnLineStrokeDashArrayChanged(DoubleCollection newValue)
        {
            if (this.panel != null)
            {
                foreach (var line in this.panel.Children.OfType<Line>())
                {
                    // Each line gets its own clone of the collection, so no two lines share one
                    // DoubleCollection instance.
                    line.StrokeDashArray = newValue.Clone();
                }
            }
        }

        private void OnLineThicknessChanged()
        {
            this.Redraw();
        }

        private void Redraw()
        {
            // Before the template is applied or before a valid layout size exists, the existing
            // lines are left as they are.
            if (this.panel == null || !IsNumberValid(this.ActualWidth) || !IsNumberValid(this.ActualHeight))
            {
                return;
            }

            // Clearing first is required; otherwise every redraw would add a second set of lines
            // on top of the old ones.
            this.panel.Children.Clear();

            // A cell dimension within 1e-06 of zero yields zero lines instead of dividing by zero;
            // for example a width of 200 and cell width 20 gives 10 vertical lines.
            double numberOfHorizontalLines = (Math.Abs(this.CellSize.Height - 0) > 1e-06) ? this.ActualHeight / this.CellSize.Height : 0;
            double numberOfVerticalLines = (Math.Abs(this.CellSize.Width - 0) > 1e-06) ? this.ActualWidth / this.CellSize.Width : 0;
            // Horizontal lines are added first, so they come before the vertical ones in the
            // panel's children.
            this.DrawLines(numberOfHorizontalLines, Orientation.Horizontal);
            this.DrawLines(numberOfVerticalLines, Orientation.Vertical);
        }

        private Line CreateLine()
        {
            // Each new line reads the current stroke settings from the diagram and clones the dash
            // array so later in-place updates affect only that line.
            return new Line()
            {
                StrokeThickness = this.LineThickness,
                Stroke = this.LineStroke,
                StrokeDashArray = this.LineStrokeDashArray.Clone()
            };
        }
    }
}
