namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Draws the background cell grid of the diagram.
    /// </summary>
    public class BackgroundGrid : BackgroundGridBase, IThemable
    {
        /// <summary>
        /// Identifies the CellSize attached dependency property.
        /// </summary>
        public static readonly DependencyProperty CellSizeProperty = DependencyPropertyExtensions.RegisterAttached(
            "CellSize",
            typeof(Size),
            typeof(BackgroundGrid),
            new PropertyMetadata(DefaultCellSize, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the LineStroke attached dependency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeProperty = DependencyPropertyExtensions.RegisterAttached(
            "LineStroke",
            typeof(Brush),
            typeof(BackgroundGrid),
            new PropertyMetadata(DefaultLineStroke, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the LineStrokeThickness attached dependency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeThicknessProperty =
            DependencyPropertyExtensions.RegisterAttached(
                "LineStrokeThickness",
                typeof(double),
                typeof(BackgroundGrid),
                new PropertyMetadata(DefaultLineStrokeThickness, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the LineStrokeDashArray attached dependency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeDashArrayProperty =
            DependencyPropertyExtensions.RegisterAttached(
                "LineStrokeDashArray",
                typeof(DoubleCollection),
                typeof(BackgroundGrid),
                new PropertyMetadata(DefaultLineStrokeDashArray, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the IsGridVisible attached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsGridVisibleProperty = DependencyPropertyExtensions.RegisterAttached(
            "IsGridVisible",
            typeof(bool),
            typeof(BackgroundGrid),
            new PropertyMetadata(true, OnIsGridVisiblePropertyChanged));

        /// <summary>
        /// Identifies the IsDynamic attached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDynamicProperty = DependencyPropertyExtensions.RegisterAttached(
            "IsDynamic",
            typeof(bool),
            typeof(BackgroundGrid),
            new PropertyMetadata(DefaultIsDynamic));

        /// <summary>
        /// Registers the default style key so the theme's implicit style for BackgroundGrid is
        /// found instead of the base class style.
        /// </summary>
        static BackgroundGrid()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(BackgroundGrid),
                new FrameworkPropertyMetadata(typeof(BackgroundGrid)));
        }

        /// <summary>
        /// Gets the size of the cell.
        /// </summary>
        /// <value>The size of the cell.</value>
        protected override Size CellSize
        {
            // Falls back to the default when the grid is not yet attached to a diagram, so drawing
            // before attachment still gets a 20 by 20 cell.
            get
            {
                if (this.Diagram != null)
                {
                    return GetCellSize(this.Diagram);
                }

                return DefaultCellSize;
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
            get
            {
                if (this.Diagram != null)
                {
                    return GetIsDynamic(this.Diagram);
                }

                return DefaultIsDynamic;
            }
        }

        /// <summary>
        /// Each default is built fresh on every read, so the dash array and brush defaults are new
        /// instances rather than a shared object.
        /// </summary>
        private static Size DefaultCellSize
        {
            get
            {
                return new Size(20.0, 20.0);
            }
        }

        private static Brush DefaultLineStroke
        {
            get
            {
                // The grid line default is parsed from a hex ARGB string on every call, giving an
                // opaque light grey brush.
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
                // An empty dash array draws solid lines.
                return new DoubleCollection();
            }
        }

        /// <summary>
        /// Attached IsDynamic has no change callback, so changing it does not refresh the grid by
        /// itself; the new value is read on the next refresh.
        /// </summary>
        private static bool DefaultIsDynamic
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the size of the cell.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <returns>The size of the cell.</returns>
        public static Size GetCellSize(DependencyObject obj)
        {
            return (Size)obj.GetValue(CellSizeProperty);
        }

        /// <summary>
        /// Sets the size of the cell.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <param name="value">The size of the cell.</param>
        public static void SetCellSize(DependencyObject obj, Size value)
        {
            obj.SetValue(CellSizeProperty, value);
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

        /// <summary>
        /// Gets a value indicating whether the grid is dynamic.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <returns><c>true</c> if it is dynamic; otherwise, <c>false</c>.</returns>
        public static bool GetIsDynamic(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDynamicProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the grid is dynamic.
        /// </summary>
        /// <param name="obj">Diagram instance.</param>
        /// <param name="value"><c>true</c> if it is dynamic; otherwise, <c>false</c>.</param>
        public static void SetIsDynamic(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDynamicProperty, value);
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            // Visibility is applied after the template so the IsGridVisible value set on the
            // diagram before the template loaded takes effect.
            base.OnApplyTemplate();
            UpdateVisibility();
        }

        /// <summary>
        /// Resets the theme.
        /// </summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(BackgroundGrid));
        }

        /// <summary>
        /// The attached properties are set on the RadDiagram, not on the grid, so the callback
        /// finds the diagram's grid and redraws it; setting them on any other object changes
        /// nothing.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram contentElement = d as RadDiagram;
            if (contentElement != null)
            {
                BackgroundGrid bg = contentElement.BackgroundGrid;
                if (bg != null)
                {
                    // Refresh is called with true for any line or cell size change so the whole
                    // grid is redrawn.
                    bg.Refresh(true);
                }
            }
        }

        /// <summary>
        /// Visibility changes only collapse or show the grid, without a redraw.
        /// </summary>
        private static void OnIsGridVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram contentElement = d as RadDiagram;
            if (contentElement != null)
            {
                BackgroundGrid bg = contentElement.BackgroundGrid;
                if (bg != null)
                {
                    bg.UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Does nothing while Diagram is null; the visibility is picked up again in
        /// OnApplyTemplate.
        /// </summary>
        private void UpdateVisibility()
        {
            if (this.Diagram != null)
            {
                // Collapsed rather than Hidden, so a hidden grid takes no layout space.
                this.Visibility = GetIsGridVisible(this.Diagram) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Sets the theme default style key once the element is initialized, the same key
            // ResetTheme restores.
            StyleManager.SetDefaultStyleKey(this, typeof(BackgroundGrid));
        }
    }
}
