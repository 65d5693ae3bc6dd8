/*
 * Abstract base for sparkline controls. It turns ItemsSource into a data-point view built by the
 * subclass's GenerateDataPointsView, keeps a cached, filtered list of visual points, derives X and
 * Y data ranges from that list and the bound properties, and positions the axis line from the Y
 * range. Source, value-path, item and empty-point changes all clear the shared
 * visualDataPointsCached flag and then run, in order, empty-value propagation, index assignment,
 * range update and OnDataChanged. When the data's first X-valued point is a date-time point and
 * the period and visible period are set, date-time virtualization takes over: the X range becomes
 * the period in ticks, a zoom factor and visible origin are computed, and only points in the
 * visible period are returned, found by binary search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.TimeBar;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Base class which provides functionality common for all sparkline types.
    /// </summary>
    public abstract class RadSparklineBase : Control, ISupportsDateTimeVirtualization
    {
        /// <summary>
        /// Defines YValuePath dependency property.
        /// </summary>
        public static readonly DependencyProperty YValuePathProperty = DependencyProperty.Register("YValuePath", typeof(string), typeof(RadSparklineBase), new PropertyMetadata(YValuePathPropertyChanged));

        /// <summary>
        /// Defines XValuePath dependency property.
        /// </summary>
        public static readonly DependencyProperty XValuePathProperty = DependencyProperty.Register("XValuePath", typeof(string), typeof(RadSparklineBase), new PropertyMetadata(XValuePathPropertyChanged));

        /// <summary>
        /// Defines AutoRange dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoRangeProperty = DependencyProperty.Register("AutoRange", typeof(bool), typeof(RadSparklineBase), new PropertyMetadata(true, OnAutoRangeChanged));

        /// <summary>
        /// Defines dependency property for the axis visibility.
        /// </summary>
        public static readonly DependencyProperty AxisVisibilityProperty = DependencyProperty.Register("AxisVisibility", typeof(Visibility), typeof(RadSparklineBase), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Defines AxisStroke dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisStrokeProperty = DependencyProperty.Register("AxisStroke", typeof(Brush), typeof(RadSparklineBase), new PropertyMetadata());

        /// <summary>
        /// Defines ItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(RadSparklineBase), new PropertyMetadata(ItemsSourcePropertyChanged));

        /// <summary>
        /// Defines MaxYValue dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxYValueProperty = DependencyProperty.Register("MaxYValue", typeof(double), typeof(RadSparklineBase), new PropertyMetadata(double.NaN, OnMinMaxChanged));

        /// <summary>
        /// Defines MinYValue dependency property.
        /// </summary>
        public static readonly DependencyProperty MinYValueProperty = DependencyProperty.Register("MinYValue", typeof(double), typeof(RadSparklineBase), new PropertyMetadata(double.NaN, OnMinMaxChanged));

        /// <summary>
        /// Defines MinXValue dependency property.
        /// </summary>
        public static readonly DependencyProperty MinXValueProperty = DependencyProperty.Register("MinXValue", typeof(double), typeof(RadSparklineBase), new PropertyMetadata(double.NaN, OnMinMaxChanged));

        /// <summary>
        /// Defines MaxXValue dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxXValueProperty = DependencyProperty.Register("MaxXValue", typeof(double), typeof(RadSparklineBase), new PropertyMetadata(double.NaN, OnMinMaxChanged));

        /// <summary>
        /// Defines EmptyPointBehavior dependency property.
        /// </summary>
        public static readonly DependencyProperty EmptyPointBehaviorProperty = DependencyProperty.Register("EmptyPointBehavior", typeof(EmptyPointBehavior), typeof(RadSparklineBase), new PropertyMetadata(OnEmptyPointBehaviorChanged));

        /// <summary>
        /// Defines ShowAxis dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAxisProperty = DependencyProperty.Register("ShowAxis", typeof(bool), typeof(RadSparklineBase), new PropertyMetadata(OnShowAxisChanged));

        /// <summary>
        /// Defines ZeroYPosition dependency property.
        /// </summary>
        public static readonly DependencyProperty ZeroYPositionProperty = DependencyProperty.Register("ZeroYPosition", typeof(double), typeof(RadSparklineBase), new PropertyMetadata());

        /// <summary>
        /// Defines AxisOriginValue dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisOriginValueProperty = DependencyProperty.Register("AxisOriginValue", typeof(double), typeof(RadSparklineBase), new PropertyMetadata(default(double), OnAxisOriginValueChanged));

        /// <summary>
        /// Defines AxisWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisWidthProperty = DependencyProperty.Register("AxisWidth", typeof(double), typeof(RadSparklineBase), new PropertyMetadata());

        /// <summary>
        /// X and Y data ranges, recomputed only by UpdateRange and then assigned to every visual
        /// point; they keep their previous values when there are no points.
        /// </summary>
        private DataRange xRange;
        private DataRange yRange;
        /// <summary>
        /// Scaled position of the visible period's start within XRange when virtualization is on,
        /// otherwise 0.
        /// </summary>
        private double visibleXRangeOrigin;
        /// <summary>
        /// View generated from ItemsSource; null while ItemsSource is null, and replaced (after
        /// disposing the old one) on every source change.
        /// </summary>
        private IDataPointsCollectionView<SparkDataPoint> projectedView;
        /// <summary>
        /// Cache flag for visualDataPoints; any change to data, value paths, indices or empty-point
        /// handling sets it to false so the next read of VisualDataPoints rebuilds the list.
        /// </summary>
        private bool visualDataPointsCached;
        private IEnumerable<VisualDataPoint> visualDataPoints;
        private DateTime? periodStart;
        private DateTime? periodEnd;
        /// <summary>
        /// Period and visible period pushed in through ISupportsDateTimeVirtualization; each setter
        /// compares the virtualization state before and after assignment to decide what to
        /// recompute.
        /// </summary>
        private SelectionRange<DateTime>? visiblePeriod;
        /// <summary>
        /// True when the first point with an X value after the last source change reports
        /// IsDateTimePoint; false for a null source.
        /// </summary>
        private bool isDateTime;
        /// <summary>
        /// Ratio of the full scaled X span to the visible scaled span; 1 when virtualization is
        /// off.
        /// </summary>
        private double zoomFactor = 1d;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadSparklineBase"/> class.
        /// </summary>
        protected RadSparklineBase()
        {
            // ZeroYPosition depends on ActualHeight, so it is recomputed on every size change.
            this.SizeChanged += this.OnSizeChanged;
            TelerikLicense.Verify(this);
        }

        /// <summary>
        /// Gets or sets the AutoRange
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the AutoRange")]
        public bool AutoRange
        {
            // When true (the default), UpdateRange ignores the four Min/Max properties and uses
            // the data extrema; when false, only the bounds left as NaN are filled from the data.
            get { return (bool)this.GetValue(AutoRangeProperty); }
            set { this.SetValue(AutoRangeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the AxisOriginValue
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the AxisOriginValue")]
        public double AxisOriginValue
        {
            // Y value at which the axis line is drawn; a change recomputes ZeroYPosition directly
            // without touching the ranges.
            get { return (double)this.GetValue(AxisOriginValueProperty); }
            set { this.SetValue(AxisOriginValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the AxisWidth
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the AxisWidth")]
        public double AxisWidth
        {
            // Written by MeasureOverride with the measured width, so any value set from outside is
            // overwritten on the next measure pass.
            get { return (double)this.GetValue(AxisWidthProperty); }
            set { this.SetValue(AxisWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the axis stroke
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the axis stroke")]
        public Brush AxisStroke
        {
            get { return (Brush)this.GetValue(AxisStrokeProperty); }
            set { this.SetValue(AxisStrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the EmptyPointBehavior
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the EmptyPointBehavior")]
        public EmptyPointBehavior EmptyPointBehavior
        {
            // Copied onto every visual point; with EmptyPointBehavior.Zero the empty points are
            // also filtered out of VisualDataPoints.
            get { return (EmptyPointBehavior)this.GetValue(EmptyPointBehaviorProperty); }
            set { this.SetValue(EmptyPointBehaviorProperty, value); }
        }

        /// <summary>
        /// Gets or sets items source property
        /// </summary>
        [System.ComponentModel.Description("Gets or sets items source property")]
        public IEnumerable ItemsSource
        {
            // Any stored value that is not an IEnumerable reads back as null because of the "as"
            // cast.
            get { return this.GetValue(ItemsSourceProperty) as IEnumerable; }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MaxYValue
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the MaxYValue")]
        public double MaxYValue
        {
            // Defaults to NaN, meaning "take from data"; an explicit value is used only while
            // AutoRange is false, and X bounds are further replaced by the period ticks under
            // virtualization.
            get { return (double)this.GetValue(MaxYValueProperty); }
            set { this.SetValue(MaxYValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MinYValue
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the MinYValue")]
        public double MinYValue
        {
            get { return (double)this.GetValue(MinYValueProperty); }
            set { this.SetValue(MinYValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MinXValue
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the MinXValue")]
        public double MinXValue
        {
            get { return (double)this.GetValue(MinXValueProperty); }
            set { this.SetValue(MinXValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MaxXValue
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the MaxXValue")]
        public double MaxXValue
        {
            get { return (double)this.GetValue(MaxXValueProperty); }
            set { this.SetValue(MaxXValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show axis
        /// </summary>
        [System.ComponentModel.Description("Gets or sets a value indicating whether to show axis")]
        public bool ShowAxis
        {
            // Only mirrored into AxisVisibility by OnShowAxisChanged: true gives Visible, false
            // gives Collapsed.
            get { return (bool)this.GetValue(ShowAxisProperty); }
            set { this.SetValue(ShowAxisProperty, value); }
        }

        /// <summary>
        /// Gets or sets the X value path
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the X value path")]
        public string XValuePath
        {
            // A null or empty path switches the control into indexed mode, where UpdateIndeces
            // numbers the points in order.
            get { return (string)this.GetValue(XValuePathProperty); }
            set { this.SetValue(XValuePathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Y value path
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the Y value path")]
        public string YValuePath
        {
            get { return (string)this.GetValue(YValuePathProperty); }
            set { this.SetValue(YValuePathProperty, value); }
        }

        /// <summary>
        /// Gets the zero Y position
        /// </summary>
        public double ZeroYPosition
        {
            // Pixel offset of the axis line from the top edge, set only by CalculateYPosition.
            get { return (double)this.GetValue(ZeroYPositionProperty); }
            internal set
            {
                this.SetValue(ZeroYPositionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets axis visibility.
        /// </summary>
        public Visibility AxisVisibility
        {
            // Private setter: the value follows ShowAxis and starts as Collapsed.
            get { return (Visibility)this.GetValue(AxisVisibilityProperty); }
            private set { this.SetValue(AxisVisibilityProperty, value); }
        }

        /// <summary>
        /// Element that receives InvalidateMeasure when a change of IsDateTime turns virtualization
        /// on or off.
        /// </summary>
        FrameworkElement ISupportsDateTimeVirtualization.Owner { get; set; }

        DateTime? ISupportsDateTimeVirtualization.PeriodStart
        {
            get
            {
                return this.periodStart;
            }

            set
            {
                // Assigning the same value does nothing, so repeated pushes of an unchanged period
                // cause no recomputation.
                if (this.periodStart == value)
                {
                    return;
                }

                // Virtualization state before the assignment, kept to tell whether this change
                // switched it on or off.
                var oldAdjustActualEnd = this.IsVirtualizationEnabled;
                this.periodStart = value;

                // If virtualization is off and was off before, the period has no effect on ranges
                // or zoom, so nothing is recomputed.
                if (!this.IsVirtualizationEnabled && oldAdjustActualEnd == this.IsVirtualizationEnabled)
                {
                    return;
                }

                // PeriodStart becomes the X minimum in UpdateRange while virtualization is on, so
                // the range, axis position, origin and zoom are all refreshed in that order.
                this.UpdateRange();
                this.OnRangeChanged();
                this.OnVisibleDataChanged();
            }
        }

        DateTime? ISupportsDateTimeVirtualization.PeriodEnd
        {
            get
            {
                return this.periodEnd;
            }

            set
            {
                if (this.periodEnd == value)
                {
                    return;
                }

                var oldAdjustActualEnd = this.IsVirtualizationEnabled;
                this.periodEnd = value;

                if (!this.IsVirtualizationEnabled && oldAdjustActualEnd == this.IsVirtualizationEnabled)
                {
                    return;
                }

                // Same refresh as for PeriodStart; PeriodEnd becomes the X maximum in UpdateRange.
                this.UpdateRange();
                this.OnRangeChanged();
                this.OnVisibleDataChanged();
            }
        }

        SelectionRange<DateTime>? ISupportsDateTimeVirtualization.VisiblePeriod
        {
            get
            {
                return this.visiblePeriod;
            }

            set
            {
                if (this.visiblePeriod == value)
                {
                    return;
                }

                var oldAdjustActualEnd = this.IsVirtualizationEnabled;
                this.visiblePeriod = value;

                if (!this.IsVirtualizationEnabled && oldAdjustActualEnd == this.IsVirtualizationEnabled)
                {
                    return;
                }

                // UpdateRange reads the period, not the visible period, so the ranges are rebuilt
                // only when this assignment flipped the virtualization state; otherwise only
                // origin and zoom change.
                if (oldAdjustActualEnd != this.IsVirtualizationEnabled)
                {
                    this.UpdateRange();
                    this.OnRangeChanged();
                }

                this.OnVisibleDataChanged();
            }
        }

        /// <summary>
        /// Reports only the capability (date-time data); the internal IsVirtualizationEnabled also
        /// requires valid period values.
        /// </summary>
        bool ISupportsDateTimeVirtualization.IsVirtualizationEnabled
        {
            get { return this.IsDateTime; }
        }

        internal DateTime? PeriodStart
        {
            get
            {
                return ((ISupportsDateTimeVirtualization)this).PeriodStart;
            }
        }

        internal DateTime? PeriodEnd
        {
            get
            {
                return ((ISupportsDateTimeVirtualization)this).PeriodEnd;
            }
        }

        internal SelectionRange<DateTime>? VisiblePeriod
        {
            get
            {
                return ((ISupportsDateTimeVirtualization)this).VisiblePeriod;
            }
        }

        /// <summary>
        /// Null whenever ItemsSource is null; several methods use this to skip work.
        /// </summary>
        internal IDataPointsCollectionView<SparkDataPoint> DataPointsView
        {
            get { return this.projectedView; }
        }

        /// <summary>
        /// Indexed mode is chosen purely by XValuePath being null or empty, regardless of the data.
        /// </summary>
        internal bool UsingIndexedMode
        {
            get
            {
                return string.IsNullOrEmpty(this.XValuePath);
            }
        }

        internal DataRange XRange
        {
            get { return this.xRange; }
        }

        internal DataRange YRange
        {
            get { return this.yRange; }
        }

        internal double ZoomFactor
        {
            get
            {
                return this.zoomFactor;
            }

            set
            {
                this.zoomFactor = value;
            }
        }

        internal double VisibleXRangeOrigin
        {
            get
            {
                return this.visibleXRangeOrigin;
            }

            set
            {
                this.visibleXRangeOrigin = value;
            }
        }

        /// <summary>
        /// Returns the full cached list when there are no points or virtualization is off;
        /// otherwise builds a new list of the points inside the visible period on each read.
        /// </summary>
        internal IEnumerable<VisualDataPoint> VisibleVisualDataPoints
        {
            get
            {
                var dataPoints = this.VisualDataPoints;

                if (dataPoints == null || !this.IsVirtualizationEnabled)
                {
                    return dataPoints;
                }

                return this.GetVisibleVisualDataPoints();
            }
        }

        /// <summary>
        /// Requires date-time data, both period ends set and different, and a visible period with
        /// different start and end; an empty visible span would leave the zoom-factor denominator
        /// in OnVisibleDataChanged at zero.
        /// </summary>
        internal bool IsVirtualizationEnabled
        {
            get
            {
                return ((ISupportsDateTimeVirtualization)this).IsVirtualizationEnabled
                       && this.PeriodStart.HasValue
                       && this.PeriodEnd.HasValue
                       && this.PeriodStart.Value != this.PeriodEnd.Value
                       && this.VisiblePeriod.HasValue
                       && this.VisiblePeriod.Value.Start != this.VisiblePeriod.Value.End;
            }
        }

        /// <summary>
        /// Built lazily from DataPointsView: each item is cast to VisualDataPoint, points without
        /// an X value are dropped, and under EmptyPointBehavior.Zero empty points are dropped too.
        /// Stays null when there is no view.
        /// </summary>
        protected IEnumerable<VisualDataPoint> VisualDataPoints
        {
            get
            {
                if (!this.visualDataPointsCached)
                {
                    IEnumerable<VisualDataPoint> dataPoints = null;

                    if (this.DataPointsView != null)
                    {
                        dataPoints = this.DataPointsView.Cast<VisualDataPoint>().Where(dataPoint => dataPoint.XValue.HasValue);

                        if (this.EmptyPointBehavior == EmptyPointBehavior.Zero)
                        {
                            dataPoints = dataPoints.Where(dataPoint => !dataPoint.IsEmpty);
                        }

                        // Materialized so later Count, ElementAt and ToArray calls work on a fixed
                        // list instead of re-running the filters on the view.
                        dataPoints = dataPoints.ToList();
                    }

                    this.visualDataPoints = dataPoints;
                    this.visualDataPointsCached = true;
                }

                return this.visualDataPoints;
            }
        }

        private bool IsDateTime
        {
            get
            {
                return this.isDateTime;
            }

            set
            {
                if (this.isDateTime == value)
                {
                    return;
                }

                // Same before/after comparison as the period setters, so setting IsDateTime only
                // triggers work when virtualization is or becomes active.
                var oldAdjustActualEnd = this.IsVirtualizationEnabled;
                this.isDateTime = value;

                if (!this.IsVirtualizationEnabled && oldAdjustActualEnd == this.IsVirtualizationEnabled)
                {
                    return;
                }

                this.UpdateRange();
                this.OnRangeChanged();
                this.OnVisibleDataChanged();

                // Owner is re-measured only when the enabled state actually flipped, not when
                // virtualization merely stayed on.
                if (oldAdjustActualEnd == this.IsVirtualizationEnabled)
                {
                    return;
                }

                var timeBar = ((ISupportsDateTimeVirtualization)this).Owner;

                if (timeBar == null)
                {
                    return;
                }

                timeBar.InvalidateMeasure();
            }
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Applies current zoom settings once the template has been applied, through the
            // subclass hook.
            this.UpdateItemsPanelsZoomSettings();
        }

        internal virtual void UpdateItemsPanelsZoomSettings()
        {
        }

        /// <summary>
        /// Supplied by each sparkline type; called for every non-null ItemsSource, and the returned
        /// view is disposed when the source changes again.
        /// </summary>
        internal abstract IDataPointsCollectionView<SparkDataPoint> GenerateDataPointsView(IEnumerable newSource);

        /// <inheritdoc />
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadSparklineBaseAutomationPeer(this);
        }

        /// <summary>
        /// Calculates the Y position of axis line.
        /// </summary>
        protected virtual void CalculateYPosition()
        {
            // Treats yRange.ScaleToRange as a fraction of the height measured from the bottom: a
            // fraction of 0.25 with ActualHeight 200 gives 200 - 50 = 150 pixels from the top.
            this.ZeroYPosition = this.ActualHeight - this.yRange.ScaleToRange(this.AxisOriginValue) * this.ActualHeight;
        }

        /// <summary>
        /// Contains the logic executed when the range has changed.
        /// </summary>
        protected virtual void OnRangeChanged()
        {
            this.CalculateYPosition();
        }

        /// <summary>
        /// Measures the child elements of the sparkline in anticipation of arranging them during the arrange pass.
        /// </summary>
        /// <param name="availableSize">
        /// An upper limit <see cref="T:System.Windows.Size" /> that should not be exceeded.
        /// </param>
        /// <returns>
        /// A <see cref="T:System.Windows.Size" /> that represents the size that is required to arrange child content.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // With unbounded space in a dimension the control reports 0 in that dimension instead
            // of the base size; the resulting width is stored as AxisWidth.
            var result = base.MeasureOverride(availableSize);

            if (double.IsInfinity(availableSize.Height))
            {
                result.Height = 0;
            }

            if (double.IsInfinity(availableSize.Width))
            {
                result.Width = 0;
            }

            this.AxisWidth = result.Width;

            return result;
        }

        /// <summary>
        /// Contains the logic executed when the data has changed.
        /// </summary>
        protected virtual void OnDataChanged()
        {
            // Without a view there is no range worth positioning the axis from, so the axis
            // position is left as it is.
            if (this.projectedView == null)
            {
                return;
            }

            this.CalculateYPosition();
        }

        /// <summary>
        /// Contains the logic executed when the visible data has changed.
        /// </summary>
        protected virtual void OnVisibleDataChanged()
        {
            // Origin is the scaled visible start, and zoom is the full scaled X span divided by
            // the scaled visible span. If ScaleToRange maps the period linearly onto 0..1 and the
            // visible period covers the second quarter, the origin is 0.25 and zoom = 1 / (0.5 -
            // 0.25) = 4.
            if (this.IsVirtualizationEnabled)
            {
                var visiblePeriod = this.VisiblePeriod.Value;
                this.VisibleXRangeOrigin = this.XRange.ScaleToRange(visiblePeriod.Start.Ticks);

                // Calculate zoom factor.
                this.ZoomFactor = (this.XRange.ScaleToRange(this.XRange.Max) - this.XRange.ScaleToRange(this.XRange.Min))
                     / (this.XRange.ScaleToRange(visiblePeriod.End.Ticks) - this.VisibleXRangeOrigin);
            }
            else
            {
                this.VisibleXRangeOrigin = 0;
                this.ZoomFactor = 1;
            }

            // Zoom settings are pushed before the panels are updated so the panels lay out with
            // the new origin and factor.
            this.UpdateItemsPanelsZoomSettings();
            this.UpdateItemsPanels();
        }

        /// <summary>
        /// Called when <see cref="EmptyPointBehavior"/> has changed.
        /// </summary>
        protected virtual void OnEmptyPointBehaviorChanged()
        {
            // The cache must be dropped first, because the Zero behavior changes which points the
            // filter keeps.
            this.visualDataPointsCached = false;

            var goodDataPoints = this.VisualDataPoints;

            // the handling should only be done if there are any data points in the collection
            if (goodDataPoints == null || goodDataPoints.Count() <= 0)
            {
                return;
            }

            // Points get the new behavior before they are re-indexed and the ranges are rebuilt
            // from them.
            this.UpdateEmptyValues(goodDataPoints);
            this.UpdateIndeces();
            this.UpdateRange();
            this.OnDataChanged();
            this.UpdateItemsPanels();
        }

        /// <summary>
        /// Handles SizeChanged event.
        /// </summary>
        /// <param name="sender">
        /// Sender object.
        /// </param>
        /// <param name="e">
        /// A System.Windows.SizeChangedEventArgs that contains the event data.
        /// </param>
        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CalculateYPosition();
        }

        /// <summary>
        /// Updates the items panels.
        /// </summary>
        protected virtual void UpdateItemsPanels()
        {
        }

        /// <summary>
        /// Static callbacks registered only on RadSparklineBase properties; each forwards to an
        /// instance method on the sender.
        /// </summary>
        private static void ItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var that = sender as RadSparklineBase;
            that.OnItemsSourceChanged(e.NewValue as IEnumerable);
        }

        private static void OnAutoRangeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as RadSparklineBase).UpdateRange();
        }

        private static void OnAxisOriginValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as RadSparklineBase).CalculateYPosition();
        }

        private static void OnEmptyPointBehaviorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as RadSparklineBase).OnEmptyPointBehaviorChanged();
        }

        /// <summary>
        /// Any of the four explicit bounds rebuilds the ranges and then the axis position.
        /// </summary>
        private static void OnMinMaxChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var sp = sender as RadSparklineBase;
            sp.UpdateRange();
            sp.OnRangeChanged();
        }

        private static void OnShowAxisChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var that = sender as RadSparklineBase;

            if ((bool)e.NewValue)
            {
                that.AxisVisibility = Visibility.Visible;
                return;
            }

            that.AxisVisibility = Visibility.Collapsed;
        }

        private static void XValuePathPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var sparkline = target as RadSparklineBase;
            sparkline.OnXValuePathPropertyChanged();
        }

        private static void YValuePathPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var sparkline = target as RadSparklineBase;
            sparkline.OnYValuePathPropertyChanged();
        }

        /// <summary>
        /// Scans points for X and Y minima and maxima, skipping NaN values and null Y values.
        /// Starts from sentinel values, so with no usable Y value minY stays double.MaxValue and
        /// maxY double.MinValue. For Y values 3, NaN, 7 the result is minY 3 and maxY 7.
        /// </summary>
        private static void GetExtrema(out double minY, out double maxY, out double minX, out double maxX, IEnumerable<VisualDataPoint> dataPoints)
        {
            minY = double.MaxValue;
            maxY = double.MinValue;
            minX = double.MaxValue;
            maxX = double.MinValue;

            foreach (var dataPoint in dataPoints)
            {
                // The direct cast is reached only with points from VisualDataPoints, which has
                // already dropped points without an X value.
                var xValue = (double)dataPoint.XValue;

                if (!double.IsNaN(xValue))
                {
                    if (minX > xValue)
                    {
                        minX = xValue;
                    }

                    if (maxX < xValue)
                    {
                        maxX = xValue;
                    }
                }

                if (dataPoint.YValue != null)
                {
                    var yValue = (double)dataPoint.YValue;

                    if (!double.IsNaN(yValue))
                    {
                        if (minY > yValue)
                        {
                            minY = yValue;
                        }

                        if (maxY < yValue)
                        {
                            maxY = yValue;
                        }
                    }
                }
            }
        }

        private void OnXValuePathPropertyChanged()
        {
            // Without a view the new path stays only in the property; UpdateProjectedView applies
            // it when the next view is generated.
            if (this.projectedView == null)
            {
                return;
            }

            // Cache is cleared before the view re-reads values so the following index and range
            // steps see the new X values.
            this.visualDataPointsCached = false;
            this.projectedView.XValuePath = this.XValuePath;
            this.OnValuePathChanged();
        }

        private void OnYValuePathPropertyChanged()
        {
            if (this.projectedView == null)
            {
                return;
            }

            this.visualDataPointsCached = false;
            this.projectedView.YValuePath = this.YValuePath;
            this.OnValuePathChanged();
        }

        private void UpdateProjectedView()
        {
            if (this.projectedView == null)
            {
                return;
            }

            this.projectedView.XValuePath = this.XValuePath;
            this.projectedView.YValuePath = this.YValuePath;
        }

        private void ProjectedViewItemChanged(object sender, ItemChangedEventArgs e)
        {
            // Only X and Y changes can move points or ranges; other item property changes are
            // ignored.
            if (e.PropertyName == "XValue" || e.PropertyName == "YValue")
            {
                this.visualDataPointsCached = false;
                this.OnValuePathChanged();
            }
        }

        private void ProjectedViewCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Added items receive the current EmptyPointBehavior; then indices, ranges and axis
            // position are rebuilt for the whole collection.
            this.visualDataPointsCached = false;

            if (e.NewItems != null)
            {
                this.UpdateEmptyValues(e.NewItems.Cast<VisualDataPoint>());
            }

            this.UpdateIndeces();
            this.UpdateRange();
            this.OnDataChanged();
        }

        /// <summary>
        /// Initial processing of a newly generated view, in the same order as the collection-change
        /// path.
        /// </summary>
        private void OnDataPointsViewChanged()
        {
            var dataPoints = this.VisualDataPoints;

            if (dataPoints != null)
            {
                this.UpdateEmptyValues(dataPoints);
            }

            this.UpdateIndeces();
            this.UpdateRange();
            this.OnDataChanged();
        }

        private void OnItemsSourceChanged(IEnumerable newSource)
        {
            // The old view is disposed and its handlers detached so it no longer drives this
            // control.
            if (this.projectedView != null)
            {
                ((IDisposable)this.projectedView).Dispose();
                this.projectedView.ItemChanged -= this.ProjectedViewItemChanged;
                this.projectedView.CollectionChanged -= this.ProjectedViewCollectionChanged;
            }

            this.visualDataPointsCached = false;

            var isSourceDateTime = false;

            if (newSource == null)
            {
                this.projectedView = null;
                this.OnDataChanged();
            }
            else
            {
                // The view gets the current value paths before the first pass reads point values,
                // and handlers are attached only after that pass.
                this.projectedView = this.GenerateDataPointsView(newSource);
                this.UpdateProjectedView();
                this.OnDataPointsViewChanged();

                this.projectedView.ItemChanged += this.ProjectedViewItemChanged;
                this.projectedView.CollectionChanged += this.ProjectedViewCollectionChanged;

                var dataPoints = this.VisualDataPoints;
                if (dataPoints != null)
                {
                    // Date-time detection looks only at the first point that has an X value; an
                    // empty list leaves it false.
                    var firstPoint = dataPoints.FirstOrDefault(dataPoint => dataPoint.XValue.HasValue);

                    isSourceDateTime = firstPoint != null && firstPoint.IsDateTimePoint;
                }
            }

            // The IsDateTime setter may in turn rebuild ranges, refresh zoom and re-measure Owner.
            this.IsDateTime = isSourceDateTime;
        }

        private void OnValuePathChanged()
        {
            this.UpdateIndeces();
            this.UpdateRange();
            // Panels are updated before OnDataChanged recomputes the axis position.
            this.UpdateItemsPanels();
            this.OnDataChanged();
        }

        private void UpdateEmptyValues(IEnumerable<VisualDataPoint> dataPointsToUpdate)
        {
            foreach (var dataPoint in dataPointsToUpdate)
            {
                // Each point stores the control's behavior.
                dataPoint.EmptyPointBehavior = this.EmptyPointBehavior;
            }

            // Cleared because the Zero filter in VisualDataPoints depends on the points' empty
            // state.
            this.visualDataPointsCached = false;
        }

        private void UpdateIndeces()
        {
            // Only in indexed mode are X positions assigned here; with an X path the points keep
            // the values read from the data.
            var dataPoints = this.VisualDataPoints;

            if (!this.UsingIndexedMode || dataPoints == null)
            {
                return;
            }

            this.visualDataPointsCached = false;

            // Indices follow the order of the filtered list, so three kept points get XIndex 0, 1
            // and 2, and filtered-out points receive no new index.
            var xValue = 0;

            foreach (var dataPoint in dataPoints)
            {
                dataPoint.XIndex = xValue++;
            }
        }

        private void UpdateRange()
        {
            var dataPoints = this.VisualDataPoints;

            // Short-circuit keeps Count from running on a null list; with no points the ranges
            // keep their previous values.
            var hasDataPoints = this.DataPointsView != null && dataPoints.Count() > 0;

            if (!hasDataPoints)
            {
                return;
            }

            var minY = this.MinYValue;
            var maxY = this.MaxYValue;
            var minX = this.MinXValue;
            var maxX = this.MaxXValue;

            double actualMinY;
            double actualMaxY;
            double actualMinX;
            double actualMaxX;
            GetExtrema(out actualMinY, out actualMaxY, out actualMinX, out actualMaxX, dataPoints);

            if (this.AutoRange)
            {
                minY = actualMinY;
                maxY = actualMaxY;

                minX = actualMinX;
                maxX = actualMaxX;
            }
            else
            {
                // With AutoRange off, NaN bounds fall back to the data: MinYValue 0, MaxYValue NaN
                // and data Y values 2..9 give a Y range of 0..9.
                if (double.IsNaN(minY))
                {
                    minY = actualMinY;
                }

                if (double.IsNaN(maxY))
                {
                    maxY = actualMaxY;
                }

                if (double.IsNaN(minX))
                {
                    minX = actualMinX;
                }

                if (double.IsNaN(maxX))
                {
                    maxX = actualMaxX;
                }
            }

            // Under virtualization the X range is the whole period in ticks, overriding both data
            // and explicit bounds, so scaled positions are relative to the period.
            if (this.IsVirtualizationEnabled)
            {
                minX = this.PeriodStart.Value.Ticks;
                maxX = this.PeriodEnd.Value.Ticks;
            }

            var dataRange = new DataRange(minY, maxY);
            if (dataRange != this.yRange)
            {
                this.yRange = dataRange;
            }

            dataRange = new DataRange(minX, maxX);
            if (dataRange != this.xRange)
            {
                this.xRange = dataRange;
            }

            // Every kept point receives the same Y and X ranges to scale its own values.
            for (var i = 0; i < dataPoints.Count(); i++)
            {
                var dataPoint = dataPoints.ElementAt(i);
                dataPoint.YRange = this.YRange;
                dataPoint.XRange = this.XRange;
            }
        }

        /// <summary>
        /// Returns the points covering the visible period plus one neighbor on each side when the
        /// period edges fall between points. Relies on the array being in ascending X order and on
        /// VisualDataPoint comparing itself with a tick count, since Array.BinarySearch compares
        /// elements with the searched value.
        /// </summary>
        private IEnumerable<VisualDataPoint> GetVisibleVisualDataPoints()
        {
            var visibleDataPoints = new List<VisualDataPoint>();

            var visiblePeriod = this.VisiblePeriod.Value;
            var visiblePeriodStart = visiblePeriod.Start;
            var visiblePeriodEnd = visiblePeriod.End;
            long visiblePeriodStartTicks = visiblePeriodStart.Ticks;
            long visiblePeriodEndTicks = visiblePeriodEnd.Ticks;

            int startIndex = -1;
            int endIndex = -1;
            var visualDataPointsArray = this.VisualDataPoints.ToArray();

            if (visualDataPointsArray != null)
            {
                startIndex = Array.BinarySearch(visualDataPointsArray, visiblePeriodStartTicks);

                if (startIndex < 0)
                {
                    // Not found: ~startIndex is the first point after the visible start, so minus
                    // one takes the last point before it, clamped at 0. For points at 10, 20, 30
                    // and a start of 25, the search returns ~2 and startIndex becomes 1. An empty
                    // array yields 0, which is not less than the length, so an empty list is
                    // returned.
                    startIndex = Math.Max(0, ~startIndex - 1);

                    if (startIndex >= visualDataPointsArray.Length)
                    {
                        return visibleDataPoints;
                    }
                }
                else
                {
                    // Found: BinarySearch may hit any of several equal entries, so this walks back
                    // to the earliest point with the same X value.
                    for (int i = startIndex - 1; i >= 0; i--)
                    {
                        if (visualDataPointsArray[startIndex].XValue == visualDataPointsArray[i].XValue)
                        {
                            startIndex = i;
                        }
                    }
                }

                endIndex = Array.BinarySearch(visualDataPointsArray, visiblePeriodEndTicks);

                if (endIndex < 0)
                {
                    // Not found: ~endIndex is the first point after the visible end, which is
                    // kept; past the last point it is clamped. For points at 10, 20, 30, an end of
                    // 25 gives 2 and an end of 35 gives 3, clamped to 2.
                    endIndex = ~endIndex;

                    if (endIndex >= visualDataPointsArray.Length)
                    {
                        endIndex = visualDataPointsArray.Length - 1;
                    }
                }
                else
                {
                    // Found: walks forward to the last point sharing the found X value.
                    for (int i = endIndex + 1, count = visualDataPointsArray.Length; i < count; i++)
                    {
                        if (visualDataPointsArray[endIndex].XValue == visualDataPointsArray[i].XValue)
                        {
                            endIndex = i;
                        }
                    }
                }

                // Copies the inclusive index range into the result list.
                for (int i = startIndex; i <= endIndex; i++)
                {
                    visibleDataPoints.Add(visualDataPointsArray[i]);
                }
            }

            return visibleDataPoints;
        }
    }
}
