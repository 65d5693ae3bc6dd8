using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Sparklines;
using System.ComponentModel;
using System.Collections;
using System.Windows.Markup;


namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a scatter sparkline - a control that represents a collection of points,
    /// specified by Cartesian X and Y coordinates.
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
    [TemplatePart(Name = "PART_IndicatorsContainer", Type = typeof(IndicatorsContainer))]
    public class RadScatterSparkline : RadItemDrawnSparklineBase, ISupportsNormalRange
    {
        /// <summary>
        /// Identified the <see cref="NormalRangeBottom"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeBottomProperty = DependencyProperty.Register(
            "NormalRangeBottom", typeof(double), typeof(RadScatterSparkline),
            new PropertyMetadata(double.NaN, OnNormalRangePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="NormalRangeFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeFillProperty = DependencyProperty.Register(
            "NormalRangeFill", typeof(Brush), typeof(RadScatterSparkline),
            new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="NormalRangeRect"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeRectProperty = DependencyProperty.Register(
            "NormalRangeRect", typeof(Rect), typeof(RadScatterSparkline),
            new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="NormalRangeTop"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeTopProperty = DependencyProperty.Register(
            "NormalRangeTop", typeof(double), typeof(RadScatterSparkline),
            new PropertyMetadata(double.NaN, OnNormalRangePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="NormalRangeVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalRangeVisibilityProperty = DependencyProperty.Register(
            "NormalRangeVisibility", typeof(Visibility), typeof(RadScatterSparkline),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Identifies the <see cref="ShowNormalRange"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowNormalRangeProperty = DependencyProperty.Register(
            "ShowNormalRange", typeof(bool), typeof(RadScatterSparkline),
            new PropertyMetadata(true, OnShowNormalRangeChanged));

        /// <summary>
        /// Initializes the <see cref="RadScatterSparkline"/> class.
        /// </summary>       
        static RadScatterSparkline()
        {
            // Pointing the default style key at this type makes WPF use the RadScatterSparkline
            // theme style instead of the base class style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadScatterSparkline), new FrameworkPropertyMetadata(typeof(RadScatterSparkline)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadScatterSparkline"/> class.
        /// </summary>
        public RadScatterSparkline()
            : base()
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
                // The property is registered with a default of NaN, which means the bound is
                // unset; that is how ToggleNormalRangeVisibility decides whether to show the band.
                return (double)this.GetValue(NormalRangeBottomProperty);
            }
            set
            {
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
                this.SetValue(ShowNormalRangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the normal range rectangle.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Rect NormalRangeRect
        {
            get
            {
                return (Rect)this.GetValue(NormalRangeRectProperty);
            }
            private set
            {
                // The setter is private because the rectangle is only ever derived from the
                // bounds, the render size and YRange.
                this.SetValue(NormalRangeRectProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the normal range visibility.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Visibility NormalRangeVisibility
        {
            get
            {
                return (Visibility)this.GetValue(NormalRangeVisibilityProperty);
            }
            protected set
            {
                // The setter is protected, unlike the linear sparkline's private setter, so
                // derived types may drive the band visibility as well.
                this.SetValue(NormalRangeVisibilityProperty, value);
            }
        }

        private ScatterPanel ScatterPanel
        {
            get
            {
                // The IndicatorsContainer is expected to be a ScatterContainer; it is null before
                // the template is applied, and then this property returns null.
                return this.IndicatorsContainer != null
                       ? (this.IndicatorsContainer as ScatterContainer).ScatterPanel
                       : null;
            }
        }

        /// <summary>
        /// Generates the data points view.
        /// </summary>
        internal override IDataPointsCollectionView<SparkDataPoint> GenerateDataPointsView(System.Collections.IEnumerable newSource)
        {
            // ScatterDataPoint is used so that each point carries the X and Y relative positions
            // that ScatterPanel reads when it arranges items.
            return new DataPointsCollectionView<ScatterDataPoint>(newSource);
        }

        /// <summary>
        /// Updates the items panels zoom settings.
        /// </summary>
        internal override void UpdateItemsPanelsZoomSettings()
        {
            // The base settings are applied first, then the scatter panel is given the same zoom
            // and offset so its point positions match the visible X range.
            base.UpdateItemsPanelsZoomSettings();

            if (ScatterPanel != null)
            {
                ScatterPanel.ZoomFactor = this.ZoomFactor;
                // VisibleXRangeOrigin is in the same relative 0..1 units as XRelativePoint, which
                // ScatterPanel subtracts before scaling by the width.
                ScatterPanel.PanelOffset = this.VisibleXRangeOrigin;
            }
        }

        /// <summary>
        /// This method is called when the data changes and is the first in the chain to parse it after that.
        /// </summary>
        protected override void OnDataChanged()
        {
            base.OnDataChanged();
            // New data can change YRange, so the band rectangle is recomputed after the base has
            // processed the data.
            this.NormalRangeRect = SparklineExtensions.CalculateNormalRect(this, this.RenderSize, YRange);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. 
        /// This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // This registers the default style key with StyleManager, so themes resolve the
            // scatter style rather than the base sparkline style.
            StyleManager.SetDefaultStyleKey(this, typeof(RadScatterSparkline));
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);
            // RenderSize is read after the base handler runs, so the band is scaled to the new
            // size.
            this.NormalRangeRect = SparklineExtensions.CalculateNormalRect(this, this.RenderSize, YRange);
        }

        /// <summary>
        /// This method updates every IPanel inside the Indicator with the latest zoom and visibility settings.
        /// </summary>
        protected override void UpdateItemsPanels()
        {
            if (ScatterPanel != null)
            {
                // Only arrange is invalidated, because a zoom or visibility change moves points
                // without changing their measured size.
                ScatterPanel.InvalidateArrange();
            }
        }

        /// <summary>
        /// Called when the NormalRange changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private static void OnNormalRangePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radScatterSparkline = sender as RadScatterSparkline;
            // The rectangle is computed before visibility is toggled, so a newly shown band has a
            // current rectangle.
            radScatterSparkline.NormalRangeRect = SparklineExtensions.CalculateNormalRect(radScatterSparkline, radScatterSparkline.RenderSize, radScatterSparkline.YRange);
            radScatterSparkline.ToggleNormalRangeVisibility();
        }

        /// <summary>
        /// Called when the ShowNormalRange changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private static void OnShowNormalRangeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radScatterSparkline = sender as RadScatterSparkline;
            radScatterSparkline.ToggleNormalRangeVisibility();
        }

        /// <summary>
        /// Toggles the normal range visibility.
        /// </summary>
        private void ToggleNormalRangeVisibility()
        {
            // The band shows when ShowNormalRange is true and at least one bound is not NaN; with
            // both bounds NaN it stays collapsed.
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
