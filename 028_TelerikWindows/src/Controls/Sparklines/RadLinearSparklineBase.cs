/*
 * Turns the bound data into a polyline and a set of highlighted indicator points for linear
 * sparklines. Data, visible-data, range and size changes each rebuild LinePoints from the visible
 * ScatterDataPoints, then show or hide the line depending on how many points came out.
 * SynchronizeIndicatorsData rebuilds IndicatorsPoints by running the marker, negative, first,
 * last, low and high passes in that order over the shared VisualDataPoint objects, then adds newly
 * chosen points, removes points no longer in VisualDataPoints and collapses the rest. Zoom factor
 * and visible X origin are pushed to the scatter panel so that indicators line up with the line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Describes a base class for linear sparkline.
    /// </summary>
    public abstract class RadLinearSparklineBase : RadIndicatedSparklineBase
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the LinePoints dependency property.
        /// </summary>
        public static readonly DependencyProperty LinePointsProperty
            = DependencyProperty.Register("LinePoints", typeof(PointCollection), typeof(RadLinearSparklineBase), new PropertyMetadata());

        /// <summary>
        /// Identifies the IndicatorsPoints dependency property.
        /// </summary>
        public static readonly DependencyProperty IndicatorsPointsProperty
            = DependencyProperty.Register("IndicatorsPoints", typeof(DataPointCollection), typeof(RadLinearSparklineBase), new PropertyMetadata());

        /// <summary>
        /// Identifies the IndicatorsVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty IndicatorsVisibilityProperty
            = DependencyProperty.Register("IndicatorsVisibility", typeof(Visibility), typeof(RadLinearSparklineBase), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Identifies the IndicatorsVisibility dependency property.
        /// </summary>
        [Obsolete("Use IndicatorsVisibilityProperty instead.")]
        public static readonly DependencyProperty IndicatorsVisiblityProperty
            = DependencyProperty.Register("IndicatorsVisiblity", typeof(Visibility), typeof(RadLinearSparklineBase), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Identifies the MarkersBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkersBrushProperty
            = DependencyProperty.Register("MarkersBrush", typeof(Brush), typeof(RadLinearSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));

        /// <summary>
        /// Identifies the MarkersStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkersStyleProperty
            = DependencyProperty.Register("MarkersStyle", typeof(Style), typeof(RadLinearSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));

        /// <summary>
        /// Identifies the ShowMarkers dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowMarkersProperty
            = DependencyProperty.Register("ShowMarkers", typeof(bool), typeof(RadLinearSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));

        /// <summary>
        /// Identifies the IndicatorStyleProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty IndicatorStyleProperty
            = DependencyProperty.Register("IndicatorStyle", typeof(Style), typeof(RadLinearSparklineBase), new PropertyMetadata());

        #endregion Dependency Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RadLinearSparklineBase"/> class.
        /// </summary>
        protected RadLinearSparklineBase()
        {
            // Created up front so that Count, Clear and AddRange in this class always have a
            // collection to work on; the setter is private, so this instance is kept for the
            // control's lifetime.
            this.IndicatorsPoints = new DataPointCollection();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating the style to be used for Indicators on RadSparkline
        /// </summary>
        [Description("Gets or sets the IndicatorStyle")]
        public Style IndicatorStyle
        {
            get { return (Style)this.GetValue(RadLinearSparklineBase.IndicatorStyleProperty); }
            set { this.SetValue(RadLinearSparklineBase.IndicatorStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the brush to be used for data points of the
        /// RadSparkline
        /// </summary>
        [Description("Gets or sets the markers brush")]
        public Brush MarkersBrush
        {
            get { return (Brush)this.GetValue(RadLinearSparklineBase.MarkersBrushProperty); }
            set { this.SetValue(RadLinearSparklineBase.MarkersBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the Style to be used for data points with value 
        /// of RadSparkline
        /// </summary>
        [Description("Gets or sets the markers style")]
        public Style MarkersStyle
        {
            get { return (Style)this.GetValue(RadLinearSparklineBase.MarkersStyleProperty); }
            set { this.SetValue(RadLinearSparklineBase.MarkersStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether RadSparkline should indicate data points.
        /// </summary>
        [Description("Gets or sets a value indicating whether to show markers")]
        public bool ShowMarkers
        {
            get { return (bool)this.GetValue(RadLinearSparklineBase.ShowMarkersProperty); }
            set { this.SetValue(RadLinearSparklineBase.ShowMarkersProperty, value); }
        }

        /// <summary>
        /// Gets the line points.
        /// </summary>
        public PointCollection LinePoints
        {
            get { return (PointCollection)this.GetValue(RadLinearSparklineBase.LinePointsProperty); }
            protected set { this.SetValue(RadLinearSparklineBase.LinePointsProperty, value); }
        }

        /// <summary>
        /// Gets the indicators points.
        /// </summary>
        public DataPointCollection IndicatorsPoints
        {
            get { return (DataPointCollection)this.GetValue(RadLinearSparklineBase.IndicatorsPointsProperty); }
            private set { this.SetValue(RadLinearSparklineBase.IndicatorsPointsProperty, value); }
        }

        /// <summary>
        /// Gets the indicators visibility.
        /// </summary>
        public Visibility IndicatorsVisibility
        {
            get { return (Visibility)this.GetValue(RadLinearSparklineBase.IndicatorsVisibilityProperty); }
            private set { this.SetValue(RadLinearSparklineBase.IndicatorsVisibilityProperty, value); }
        }
              
        /// <summary>
        /// Gets the indicators visibility.
        /// </summary>
        [Obsolete("Please, use IndicatorsVisibility property instead.")]
        public Visibility IndicatorsVisiblity
        {
            // Reads and writes IndicatorsVisibilityProperty, so both property names share one
            // value.
            get { return (Visibility)this.GetValue(RadLinearSparklineBase.IndicatorsVisibilityProperty); }
            private set { this.SetValue(RadLinearSparklineBase.IndicatorsVisibilityProperty, value); }
        }

        private ScatterPanel IndicatorsPanel
        {
            get
            {
                // Returns null while no indicators container exists, so every caller checks the
                // result before use.
                if (this.IndicatorsContainer != null)
                {
                    return (this.IndicatorsContainer as IndicatorsContainer).IndicatorsPanel;
                }

                return null;
            }
        }

        #endregion Public Properties

        #region Public Methods

        internal override IDataPointsCollectionView<SparkDataPoint> GenerateDataPointsView(System.Collections.IEnumerable newSource)
        {
            // The view is built of ScatterDataPoint items, which CalculateBaseLinePoints relies on
            // when it casts each visible point to ScatterDataPoint.
            return new DataPointsCollectionView<ScatterDataPoint>(newSource);
        }

        /// <summary>
        /// Updates the zoom settings on the items panels.
        /// </summary>
        internal override void UpdateItemsPanelsZoomSettings()
        {
            base.UpdateItemsPanelsZoomSettings();

            var indicatorsPanel = this.IndicatorsPanel;
            if (indicatorsPanel != null)
            {
                // Uses the same ZoomFactor and VisibleXRangeOrigin as CalculateBaseLinePoints, so
                // indicator positions match the line's X coordinates.
                indicatorsPanel.ZoomFactor = this.ZoomFactor;
                indicatorsPanel.PanelOffset = this.VisibleXRangeOrigin;
            }
        }

        protected PointCollection CalculateBaseLinePoints()
        {
            PointCollection points = new PointCollection();

            // Maps relative coordinates to pixels: x scales the offset from the visible origin by
            // the zoomed width, and y is flipped because screen Y grows downward. Example:
            // ActualWidth 100, ZoomFactor 2, origin 0.25, XRelativePoint 0.5 gives x = 200 * 0.25
            // = 50; ActualHeight 40 and YRelativePoint 0.75 give y = 40 - 30 = 10.
            double currentWidth = this.ActualWidth * this.ZoomFactor;
            double xRangeStart = this.VisibleXRangeOrigin;

            double currentHeight = this.ActualHeight;

            // A zero width or height, or a null set of visible points, yields an empty collection
            // rather than null, so UpdateLineVisibility can read Count safely.
            if (currentWidth > 0 && currentHeight > 0)
            {
                var visualDataPoints = this.VisibleVisualDataPoints;

                if (visualDataPoints == null)
                {
                    return points;
                }

                foreach (ScatterDataPoint point in visualDataPoints)
                {
                    double x = currentWidth * (point.XRelativePoint - xRangeStart);
                    double y = currentHeight - (currentHeight * point.YRelativePoint);

                    Point newPoint = new Point(x, y);

                    points.Add(newPoint);
                }
            }

            return points;
        }

        protected override void OnDataChanged()
        {
            base.OnDataChanged();
            // Points are recomputed before UpdateLineVisibility because that method decides from
            // LinePoints.Count; reversing the order would judge the stale line.
            this.SynchronizePoints();
            this.UpdateLineVisibility();
        }

        protected override void OnVisibleDataChanged()
        {
            base.OnVisibleDataChanged();
            this.SynchronizePoints();
            this.UpdateLineVisibility();
        }

        protected override void OnEmptyPointBehaviorChanged()
        {
            base.OnEmptyPointBehaviorChanged();
            // Only the indicator visuals are resynchronized here; LinePoints is not recomputed by
            // this handler.
            this.SynchronizeIndicatorsVisuals();
        }

        protected override void OnRangeChanged()
        {
            base.OnRangeChanged();
            this.SynchronizePoints();
            this.UpdateLineVisibility();
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);
            this.SynchronizePoints();
            this.UpdateLineVisibility();
        }

        protected override void SynchronizeIndicatorsData()
        {
            // Indicators are rebuilt only when there is a view and at least one visual point,
            // which is the precondition for the First and Last calls in the populate passes.
            if (this.DataPointsView != null && this.VisualDataPoints.Count() > 0)
            {
                this.PopulateIndicators();

                if (this.IndicatorsPoints.Count != 0)
                {
                    // Visibility follows the outcome of PopulateIndicators: Visible when at least
                    // one indicator remains, Collapsed otherwise.
                    this.IndicatorsVisibility = Visibility.Visible;
                }
                else
                {
                    this.IndicatorsVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                // On the empty path the collection is cleared but IndicatorsVisibility keeps its
                // previous value.
                this.IndicatorsPoints.Clear();
            }
        }

        protected virtual void SynchronizePoints()
        {
            // Replaces the whole collection instead of editing it, so anything bound to LinePoints
            // sees a property change.
            this.LinePoints = this.CalculateBaseLinePoints();
        }      

        /// <summary>
        /// Updates the items panels.
        /// </summary>
        protected override void UpdateItemsPanels()
        {
            var indicatorsPanel = this.IndicatorsPanel;
            if (indicatorsPanel != null)
            {
                // Only the indicators panel is invalidated; its arrange pass picks up the zoom
                // settings set above.
                indicatorsPanel.InvalidateArrange();
            }
        }

        protected virtual void UpdateLineVisibility()
        {
            // A line needs at least two points; with zero or one point the line geometry is
            // hidden.
            if (this.LinePoints.Count > 1)
            {
                this.ShowLineGeometry();
            }
            else
            {
                this.HideLineGeometry();
            }
        }

        /// <summary>
        /// Empty hooks; derived sparklines override them to toggle their own line element.
        /// </summary>
        protected virtual void ShowLineGeometry() { }

        protected virtual void HideLineGeometry() { }

        #endregion Public Methods

        #region Private Methods

        private void AddIndicators(System.Collections.IEnumerable items)
        {
            // The whole range is added between SuspendNotifications and ResumeNotifications rather
            // than one Add at a time.
            this.IndicatorsPoints.SuspendNotifications();
            this.IndicatorsPoints.AddRange(items.Cast<SparkDataPoint>());
            this.IndicatorsPoints.ResumeNotifications();
        }

        private void PopulateFirstPointIndicators(IList<SparkDataPoint> indicators)
        {
            if (this.ShowFirstPointIndicator)
            {
                // Taken from all VisualDataPoints, not only the visible ones, so the first point
                // is flagged even when scrolled out of view.
                var point = this.VisualDataPoints.First();
                point.Visibility = Visibility.Visible;
                point.Brush = this.FirstPointBrush;
                point.Style = this.FirstPointStyle;
                point.Type = SparklineItemType.First;
                indicators.AddIfNotContained(point);
            }
        }

        private void PopulateHighPointIndicators(IList<SparkDataPoint> indicators)
        {
            if (this.ShowHighPointIndicators)
            {
                var visualDataPoints = this.VisualDataPoints;
                // The maximum is taken over all points, but only visible points equal to it are
                // flagged, and every tie is flagged: values 3, 7, 7 mark both 7s. Max skips nulls;
                // if every YValue is null the result is null and the lifted == then matches points
                // whose YValue is null.
                double? maxByPoint = visualDataPoints.Max(pMax => pMax.YValue);
                Brush brush = this.HighPointBrush;
                Style style = this.HighPointStyle;

                foreach (VisualDataPoint point in this.VisibleVisualDataPoints.Where(point => point.YValue == maxByPoint))
                {
                    point.Visibility = Visibility.Visible;
                    point.Brush = brush;
                    point.Style = style;
                    point.Type = SparklineItemType.High;
                    indicators.AddIfNotContained(point);
                }
            }
        }

        /// <summary>
        /// Passes run from least to most specific and each one overwrites Brush, Style and Type on
        /// the same point objects, so a point that is both a marker and the high point ends up with
        /// the High settings.
        /// </summary>
        private void PopulateIndicators()
        {
            List<SparkDataPoint> nextIndicators = new List<SparkDataPoint>();

            this.PopulateMarkers(nextIndicators);
            this.PopulateNegativePointsIndicators(nextIndicators);
            this.PopulateFirstPointIndicators(nextIndicators);
            this.PopulateLastPointIndicators(nextIndicators);
            this.PopulateLowPointIndicators(nextIndicators);
            this.PopulateHighPointIndicators(nextIndicators);

            if (nextIndicators.Count > 0)
            {
                // Except compares with SparkDataPoint.Equals and GetHashCode, which match on
                // XValue, YValue and DataItem, so a point already in IndicatorsPoints is not added
                // again.
                var indicatorsToAdd = nextIndicators.Except(this.IndicatorsPoints);
                if (indicatorsToAdd.Count() > 0)
                {
                    this.AddIndicators(indicatorsToAdd);
                }
            }

            if (this.IndicatorsPoints.Count != 0)
            {
                // Points whose data left VisualDataPoints are dropped; ToList materializes the
                // query first because it reads IndicatorsPoints, which RemoveIndicators then
                // changes.
                var indicatorsToRemove = this.IndicatorsPoints.Except(this.VisualDataPoints.Cast<SparkDataPoint>());
                if (indicatorsToRemove.Count() > 0)
                {
                    this.RemoveIndicators(indicatorsToRemove.ToList());
                }

                // Points still present but not chosen in this pass stay in the collection and are
                // only collapsed, so they can be shown again later without re-adding.
                var indicatorsToCollapse = this.IndicatorsPoints.Except(nextIndicators);
                foreach (VisualDataPoint sparkDataPoint in indicatorsToCollapse)
                {
                    sparkDataPoint.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void PopulateLastPointIndicators(IList<SparkDataPoint> indicators)
        {
            if (this.ShowLastPointIndicator)
            {
                // Mirrors the first-point pass using the last of all VisualDataPoints.
                var point = this.VisualDataPoints.Last();
                point.Visibility = Visibility.Visible;
                point.Brush = this.LastPointBrush;
                point.Style = this.LastPointStyle;
                point.Type = SparklineItemType.Last;
                indicators.AddIfNotContained(point);
            }
        }

        private void PopulateLowPointIndicators(IList<SparkDataPoint> indicators)
        {
            if (this.ShowLowPointIndicators)
            {
                var visualDataPoints = this.VisualDataPoints;
                // Mirrors the high-point pass: Min over all points, ties included, only visible
                // matches flagged.
                double? minByPoint = visualDataPoints.Min(pMin => pMin.YValue);
                Brush brush = this.LowPointBrush;
                Style style = this.LowPointStyle;

                foreach (VisualDataPoint point in this.VisibleVisualDataPoints.Where(point => point.YValue == minByPoint))
                {
                    point.Visibility = Visibility.Visible;
                    point.Brush = brush;
                    point.Style = style;
                    point.Type = SparklineItemType.Low;
                    indicators.AddIfNotContained(point);
                }
            }
        }

        private void PopulateMarkers(IList<SparkDataPoint> indicators)
        {
            // Every visible point becomes a Marker first; later passes then retype the special
            // points.
            if (this.ShowMarkers)
            {
                var brush = this.MarkersBrush;
                var style = this.MarkersStyle;

                foreach (VisualDataPoint point in this.VisibleVisualDataPoints)
                {
                    point.Visibility = Visibility.Visible;
                    point.Brush = brush;
                    point.Style = style;
                    point.Type = SparklineItemType.Marker;
                    indicators.AddIfNotContained(point);
                }
            }
        }

        private void PopulateNegativePointsIndicators(IList<SparkDataPoint> indicators)
        {
            // With ShowAsZero, empty points read as 0.0 and so are not treated as negative.
            if (this.ShowNegativePointIndicators)
            {
                var brush = this.NegativePointBrush;
                var style = this.NegativePointStyle;

                var visibleNegativeDataPoints = from point in this.VisibleVisualDataPoints
                                                where point.YValue < 0.0 //Skip empty points - RadSparklineBase.YValueProperty is null, when point is empty
                                                select point;
                foreach (VisualDataPoint point in visibleNegativeDataPoints)
                {
                    point.Visibility = Visibility.Visible;
                    point.Brush = brush;
                    point.Style = style;
                    point.Type = SparklineItemType.Negative;
                    indicators.AddIfNotContained(point);
                }
            }
        }

        private void RemoveIndicators(System.Collections.IEnumerable items)
        {
            // Removals are batched between SuspendNotifications and ResumeNotifications, like
            // AddIndicators.
            this.IndicatorsPoints.SuspendNotifications();

            foreach (SparkDataPoint sparkDataPoint in items)
            {
                this.IndicatorsPoints.Remove(sparkDataPoint);
            }

            this.IndicatorsPoints.ResumeNotifications();
        }

        #endregion Private Methods
    }
}
