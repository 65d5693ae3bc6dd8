using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls.Sparklines;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a linear sparkline - a line that can visualize series of data values in a form of a connected line.
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
    [TemplatePart(Name = "PART_IndicatorsContainer", Type = typeof(IndicatorsContainer))]
    [StyleTypedProperty(Property = "LineShapeStyle", StyleTargetType = typeof(Polyline))]
    public class RadLinearSparkline : RadLinearSparklineBase, ISupportsNormalRange
    {
        /// <summary>
        /// Identified the <see cref="NormalRangeBottom"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeBottomProperty = DependencyProperty.Register(
            "NormalRangeBottom", typeof(double), typeof(RadLinearSparkline),
            new PropertyMetadata(double.NaN, OnNormalRangePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="NormalRangeFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeFillProperty = DependencyProperty.Register(
            "NormalRangeFill", typeof(Brush), typeof(RadLinearSparkline),
            new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="NormalRangeRect"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeRectProperty = DependencyProperty.Register(
            "NormalRangeRect", typeof(Rect), typeof(RadLinearSparkline),
            new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="NormalRangeTop"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeTopProperty = DependencyProperty.Register(
            "NormalRangeTop", typeof(double), typeof(RadLinearSparkline),
            new PropertyMetadata(double.NaN, OnNormalRangePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="NormalRangeVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeVisibilityProperty = DependencyProperty.Register(
            "NormalRangeVisibility", typeof(Visibility), typeof(RadLinearSparkline),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Identifies the <see cref="ShowNormalRange"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowNormalRangeProperty = DependencyProperty.Register(
            "ShowNormalRange", typeof(bool), typeof(RadLinearSparkline),
            new PropertyMetadata(true, OnShowNormalRangeChanged));

        /// <summary>
        /// Identifies the <see cref="LineStroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LineStrokeProperty = DependencyProperty.Register(
            "LineStroke", typeof(Brush), typeof(RadLinearSparkline),
            new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="LineShapeStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LineShapeStyleProperty = DependencyProperty.Register(
            "LineShapeStyle", typeof(Style), typeof(RadLinearSparkline),
            new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="LineShapeVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LineShapeVisibilityProperty = DependencyProperty.Register(
            "LineShapeVisibility", typeof(Visibility), typeof(RadLinearSparkline),
            new PropertyMetadata());

        /// <summary>
        /// Initializes the <see cref="RadLinearSparkline"/> class.
        /// </summary>
        static RadLinearSparkline()
        {
            // Pointing the default style key at this type makes WPF look up the RadLinearSparkline
            // style in the theme dictionaries instead of the base class style; without it the
            // control would render with the base template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadLinearSparkline), new FrameworkPropertyMetadata(typeof(RadLinearSparkline)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadLinearSparkline"/> class.
        /// </summary>
        public RadLinearSparkline()
        {
        }

        /// <summary>
        /// Gets or sets the normal range bottom
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the normal range bottom")]
        public double NormalRangeBottom
        {
            get
            {
                // The cast is safe because the property is registered as double with a default of
                // NaN, so an unset value reads back as NaN rather than zero.
                return (double)this.GetValue(NormalRangeBottomProperty);
            }
            set
            {
                // Setting this value raises OnNormalRangePropertyChanged, which recomputes the
                // band rectangle and its visibility.
                this.SetValue(NormalRangeBottomProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the normal range brush
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the normal range brush")]
        public Brush NormalRangeFill
        {
            get
            {
                return (Brush)this.GetValue(NormalRangeFillProperty);
            }
            set
            {
                this.SetValue(NormalRangeFillProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the normal range top
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the normal range top")]
        public double NormalRangeTop
        {
            get
            {
                return (double)this.GetValue(NormalRangeTopProperty);
            }
            set
            {
                // Like NormalRangeBottom, a change here recomputes NormalRangeRect and
                // re-evaluates NormalRangeVisibility through the shared change callback.
                this.SetValue(NormalRangeTopProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show normal range
        /// </summary>
        [System.ComponentModel.Description("Gets or sets a value indicating whether to show normal range")]
        public bool ShowNormalRange
        {
            get
            {
                return (bool)this.GetValue(ShowNormalRangeProperty);
            }
            set
            {
                // Changing this only re-evaluates visibility; the band rectangle is left as it
                // was, since it does not depend on this flag.
                this.SetValue(ShowNormalRangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the line stroke
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the line stroke")]
        public Brush LineStroke
        {
            get
            {
                return (Brush)this.GetValue(LineStrokeProperty);
            }
            set
            {
                this.SetValue(LineStrokeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the LineShapeStyle
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the LineShapeStyle")]
        public Style LineShapeStyle
        {
            get
            {
                return (Style)this.GetValue(LineShapeStyleProperty);
            }
            set
            {
                this.SetValue(LineShapeStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the LineShapeVisibility
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Visibility LineShapeVisibility
        {
            get
            {
                return (Visibility)this.GetValue(LineShapeVisibilityProperty);
            }
            internal set
            {
                // The setter is internal so that only ShowLineGeometry and HideLineGeometry drive
                // the line's visibility, keeping it in step with the geometry state.
                this.SetValue(LineShapeVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the normal range rectangle.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public Rect NormalRangeRect
        {
            get
            {
                return (Rect)this.GetValue(NormalRangeRectProperty);
            }
            private set
            {
                // The setter is private because the rectangle is always derived from the range
                // bounds, the render size and YRange, never supplied by callers.
                this.SetValue(NormalRangeRectProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the normal range visibility.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public Visibility NormalRangeVisibility
        {
            get
            {
                return (Visibility)this.GetValue(NormalRangeVisibilityProperty);
            }
            private set
            {
                // The setter is private because visibility is derived only in
                // ToggleNormalRangeVisibility from ShowNormalRange and the two bounds.
                this.SetValue(NormalRangeVisibilityProperty, value);
            }
        }

        /// <summary>
        /// This method is called when the data changes and is the first in the chain to parse it after that.
        /// </summary>
        protected override void OnDataChanged()
        {
            // The base call runs first so YRange reflects the new data before the band rectangle
            // is scaled against it.
            base.OnDataChanged();
            // The band has to be recomputed here because new data can change YRange, which moves
            // the band's pixel position even when the bounds stay the same.
            this.NormalRangeRect = SparklineExtensions.CalculateNormalRect(this, this.RenderSize, YRange);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            // The base call comes first so the initialization done by the base class is in place
            // before the default style key is assigned.
            base.OnInitialized(e);
            // This registers the default style key with StyleManager as well, so themed styles
            // resolve to this type and not to the base sparkline.
            StyleManager.SetDefaultStyleKey(this, typeof(RadLinearSparkline));
        }

        /// <summary>
        /// This method is called when the indicators`s panen is resized due to changes in the host`s size or a different data source.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The base handler runs first so the indicator layout reacts to the new size before
            // the band is recomputed.
            base.OnSizeChanged(sender, e);
            // RenderSize is read after the size change, so the band rectangle is scaled to the new
            // pixel dimensions.
            this.NormalRangeRect = SparklineExtensions.CalculateNormalRect(this, this.RenderSize, YRange);
        }

        /// <summary>
        /// Shows the line geometry.
        /// </summary>
        protected override void ShowLineGeometry()
        {
            // This is called by the base class when the line geometry should be drawn; the
            // template binds to LineShapeVisibility.
            LineShapeVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the line geometry.
        /// </summary>
        protected override void HideLineGeometry()
        {
            // Collapsed is used rather than Hidden, so the line takes no layout space while it is
            // not drawn.
            LineShapeVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called when the NormalRange changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private static void OnNormalRangePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type's properties, so the sender is expected
            // to be a RadLinearSparkline.
            var radLinearSparkline = sender as RadLinearSparkline;
            // The rectangle is recomputed before visibility is toggled, so the band never shows
            // with a stale rectangle.
            radLinearSparkline.NormalRangeRect = SparklineExtensions.CalculateNormalRect(radLinearSparkline, radLinearSparkline.RenderSize, radLinearSparkline.YRange);
            radLinearSparkline.ToggleNormalRangeVisibility();
        }

        /// <summary>
        /// Called when the ShowNormalRange changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private static void OnShowNormalRangeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radLinearSparkline = sender as RadLinearSparkline;
            radLinearSparkline.ToggleNormalRangeVisibility();
        }

        /// <summary>
        /// Toggles the normal range visibility.
        /// </summary>
        private void ToggleNormalRangeVisibility()
        {
            // One defined bound is enough to show the band. For example Top = 10 with Bottom = NaN
            // shows it, while both NaN hides it even if ShowNormalRange is true.
            bool shouldShowNormalRange = (this.ShowNormalRange && (!double.IsNaN(NormalRangeTop) || !double.IsNaN(NormalRangeBottom)));
            if (shouldShowNormalRange)
            {
                this.NormalRangeVisibility = Visibility.Visible;
            }
            else
            {
                this.NormalRangeVisibility = Visibility.Collapsed;
            }
        }
    }
}
