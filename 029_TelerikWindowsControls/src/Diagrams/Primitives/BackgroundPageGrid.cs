namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Draws the background page grid of the diagram.
    /// </summary>
    public class BackgroundPageGrid : BackgroundGridBase, IThemable
    {
        /// <summary>
        /// Identifies the PageSize attached dependency property.
        /// </summary>
        public static readonly DependencyProperty PageSizeProperty = DependencyPropertyExtensions.RegisterAttached(
            "PageSize",
            typeof(Size),
            typeof(BackgroundPageGrid),
            new PropertyMetadata(DefaultPageSize, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the LineStroke attached dependency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeProperty = DependencyPropertyExtensions.RegisterAttached(
            "LineStroke",
            typeof(Brush),
            typeof(BackgroundPageGrid),
            new PropertyMetadata(DefaultLineStroke, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the LineStrokeThickness attached dependency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeThicknessProperty =
            DependencyPropertyExtensions.RegisterAttached(
                "LineStrokeThickness", typeof(double), typeof(BackgroundPageGrid),
                new PropertyMetadata(DefaultLineStrokeThickness, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the LineStrokeDashArray attached dependency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeDashArrayProperty =
            DependencyPropertyExtensions.RegisterAttached(
                "LineStrokeDashArray", typeof(DoubleCollection), typeof(BackgroundPageGrid),
                new PropertyMetadata(DefaultLineStrokeDashArray, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the IsGridVisible attached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsGridVisibleProperty = DependencyPropertyExtensions.RegisterAttached(
            "IsGridVisible", typeof(bool), typeof(BackgroundPageGrid),
            new PropertyMetadata(true, OnIsGridVisiblePropertyChanged));

        /// <summary>
        /// Registers the default style key so the theme's implicit style for BackgroundPageGrid is
        /// found.
        /// </summary>
        static BackgroundPageGrid()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(BackgroundPageGrid),
                new FrameworkPropertyMetadata(typeof(BackgroundPageGrid)));
        }

        /// <summary>
        /// Gets the size of the cell.
        /// </summary>
        /// <value>The size of the cell.</value>
        protected override Size CellSize
        {
            // The base class draws cells, so here one cell is one page; with no diagram the page
            // default of 1092 by 763 is used.
            get
            {
                if (this.Diagram != null)
                {
                    return GetPageSize(this.Diagram);
                }

                return DefaultPageSize;
            }
        }

        /// <summary>
        /// Gets the color of the grid line.
        /// </summary>
        /// <value>The color of the grid line.</value>
        protected override Brush LineStroke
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

        /// <summary>
        /// Gets the thickness of the grid line.
        /// </summary>
        /// <value>The thickness of the grid line.</value>
        protected override double LineStrokeThickness
        {
            get
            {
                if (this.Diagram != null)
                {
                    return GetLineStrokeThickness(this.Diagram);
                }

                return DefaultLineStrokeThickness;
            }
        }

        /// <summary>
        /// Gets the dash array of the grid line.
        /// </summary>
        /// <value>The dash array of the grid line.</value>
        protected override DoubleCollection LineStrokeDashArray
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

        /// <summary>
        /// Gets a value indicating whether the grid is dynamic.
        /// </summary>
        /// <value><c>true</c> if it is dynamic; otherwise, <c>false</c>.</value>
        protected override bool IsDynamic
        {
            // The page grid is always dynamic; it has no IsDynamic attached property.
            get
            {
                return true;
            }
        }

        private static Size DefaultPageSize
        {
            get
            {
                return new Size(1092.0, 763.0);
            }
        }

        /// <summary>
        /// Defaults are new instances on each read, matching the cell grid's light grey solid
        /// one-pixel line.
        /// </summary>
        private static Brush DefaultLineStroke
        {
            get
            {
                return ColorUtilities.ParseToBrush("#FFDCDCDC");
            }
        }

        private static double DefaultLineStrokeThickness
        {
            get
            {
                return 1.0;
            }
        }

        private static DoubleCollection DefaultLineStrokeDashArray
        {
            get
            {
                // An empty dash array draws solid page lines.
                return new DoubleCollection();
            }
        }

        /// <summary>
        /// Gets the size of the page.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <returns>The size of the page.</returns>
        public static Size GetPageSize(DependencyObject obj)
        {
            return (Size)obj.GetValue(PageSizeProperty);
        }

        /// <summary>
        /// Sets the size of the page.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <param name="value">The size of the page.</param>
        public static void SetPageSize(DependencyObject obj, Size value)
        {
            obj.SetValue(PageSizeProperty, value);
        }

        /// <summary>
        /// Gets the color of the grid line.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <returns>The color of the grid line.</returns>
        public static Brush GetLineStroke(DependencyObject obj)
        {
            return (Brush)obj.GetValue(LineStrokeProperty);
        }

        /// <summary>
        /// Sets the color of the grid line.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <param name="value">The color of the grid line.</param>
        public static void SetLineStroke(DependencyObject obj, Brush value)
        {
            obj.SetValue(LineStrokeProperty, value);
        }

        /// <summary>
        /// Gets the thickness of the grid line.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <returns>The thickness of the grid line.</returns>
        public static double GetLineStrokeThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(LineStrokeThicknessProperty);
        }

        /// <summary>
        /// Sets the thickness of the grid line.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <param name="value">The thickness of the grid line.</param>
        public static void SetLineStrokeThickness(DependencyObject obj, double value)
        {
            obj.SetValue(LineStrokeThicknessProperty, value);
        }

        /// <summary>
        /// Gets the dash array of the grid line.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <returns>The dash array of the grid line.</returns>
        public static DoubleCollection GetLineStrokeDashArray(DependencyObject obj)
        {
            return (DoubleCollection)obj.GetValue(LineStrokeDashArrayProperty);
        }

        /// <summary>
        /// Sets the dash array of the grid line.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <param name="value">The dash array of the grid line.</param>
        public static void SetLineStrokeDashArray(DependencyObject obj, DoubleCollection value)
        {
            obj.SetValue(LineStrokeDashArrayProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the grid is visible.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <returns><c>true</c> if it is visible; otherwise, <c>false</c>.</returns>
        public static bool GetIsGridVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsGridVisibleProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the grid is visible.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <param name="value"><c>true</c> if it is visible; otherwise, <c>false</c>.</param>
        public static void SetIsGridVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsGridVisibleProperty, value);
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateVisibility();
        }

        /// <summary>
        /// Resets the theme.
        /// </summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(BackgroundPageGrid));
        }

        /// <summary>
        /// The attached properties live on the RadDiagram, so the callback redraws that diagram's
        /// page grid; other owners are ignored.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram contentElement = d as RadDiagram;
            if (contentElement != null)
            {
                BackgroundPageGrid bg = contentElement.BackgroundPageGrid;
                if (bg != null)
                {
                    bg.Refresh(true);
                }
            }
        }

        /// <summary>
        /// Only visibility is updated here; no redraw is done.
        /// </summary>
        private static void OnIsGridVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram contentElement = d as RadDiagram;
            if (contentElement != null)
            {
                BackgroundPageGrid bg = contentElement.BackgroundPageGrid;
                if (bg != null)
                {
                    bg.UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Does nothing while Diagram is null; OnApplyTemplate applies it later.
        /// </summary>
        private void UpdateVisibility()
        {
            if (this.Diagram != null)
            {
                this.Visibility = GetIsGridVisible(this.Diagram) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Sets the theme default style key after initialization, the same key ResetTheme
            // restores.
            StyleManager.SetDefaultStyleKey(this, typeof(BackgroundPageGrid));
        }
    }
}
