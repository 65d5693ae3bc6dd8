/*
 * Turns a sparkline's data into per-point visuals and marks points as negative or plain. When a
 * template is applied or the data or visible data changes, the indicated sparkline runs
 * SynchronizeIndicatorsData; the item-drawn variant points the template's container at
 * DataPointsView and sets Type, Brush and Style on each VisualDataPoint. The container follows its
 * ItemsSource, and any collection notification makes it rebuild one element per item, each styled
 * through a binding to its item. Changes to any indicator property re-run the same data pass, so
 * the points and the container stay in step with both the data and the settings.
 */
namespace Telerik.Windows.Controls.Sparklines
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using Telerik.Windows.Data;

    /// <summary>
    /// How a point without a Y value is drawn: as a gap, as zero, or left out.
    /// </summary>
    public enum EmptyPointBehavior
    {
        ShowAsBlank,
        ShowAsZero,
        Zero
    }

    /// <summary>
    /// The kind of a point; in the shown code only Negative and None are ever assigned, by
    /// RadItemDrawnSparklineBase.
    /// </summary>
    public enum SparklineItemType
    {
        None,
        Marker,
        First,
        Last,
        High,
        Low,
        Negative
    }

    public enum ColumnLayoutMode
    {
        Normal,
        Stacked
    }

    /// <summary>
    /// The projection of a sparkline's source into data points, with the paths of their values.
    /// </summary>
    public interface IDataPointsCollectionView<out T> : IEnumerable<T>, INotifyCollectionChanged, IDisposable
    {
        event EventHandler<ItemChangedEventArgs> ItemChanged;

        string XValuePath { get; set; }

        string YValuePath { get; set; }
    }

    /// <summary>
    /// A sparkline that shades the band between NormalRangeBottom and NormalRangeTop.
    /// </summary>
    public interface ISupportsNormalRange
    {
        double NormalRangeTop { get; }

        double NormalRangeBottom { get; }
    }

    /// <summary>
    /// The untyped face of <see cref="IndicatorsContainerBase{TItem,TPanel}"/>: the items it shows.
    /// </summary>
    public abstract class IndicatorsContainerBase : Control
    {
        /// <summary>
        /// Defaults to null with a change callback, so each new effective value moves the
        /// subscription and rebuilds the panel; setting the value already held raises no callback.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(IndicatorsContainerBase), new PropertyMetadata(null, OnItemsSourceChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Called with no detail of what changed, so an implementation must rebuild from the whole
        /// current source.
        /// </summary>
        internal abstract void Rebuild();

        /// <summary>
        /// Unhooks the old collection before hooking the new one, so the container listens to only
        /// the current source and a replaced collection no longer triggers rebuilds. A source that
        /// does not raise CollectionChanged, such as an array, is shown once and later edits to it
        /// are not seen.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = (IndicatorsContainerBase)d;
            var oldSource = e.OldValue as INotifyCollectionChanged;
            if (oldSource != null)
            {
                oldSource.CollectionChanged -= container.OnSourceCollectionChanged;
            }

            var newSource = e.NewValue as INotifyCollectionChanged;
            if (newSource != null)
            {
                newSource.CollectionChanged += container.OnSourceCollectionChanged;
            }

            container.Rebuild();
        }

        /// <summary>
        /// Every action, whether add, remove or reset, leads to a full rebuild: adding one item to
        /// a 50-item source recreates all 51 elements.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Rebuild();
        }
    }

    /// <summary>
    /// Shows one <typeparamref name="TItem"/> per source item, with the item as its DataContext and
    /// the item's Style as its style, on a <typeparamref name="TPanel"/> that places it.
    /// </summary>
    public abstract class IndicatorsContainerBase<TItem, TPanel> : IndicatorsContainerBase
        where TItem : FrameworkElement, new()
        where TPanel : Panel, new()
    {
        /// <summary>
        /// Created once in the constructor and never replaced; it is the control's only visual
        /// child.
        /// </summary>
        private readonly TPanel hostPanel;

        protected IndicatorsContainerBase()
        {
            this.hostPanel = new TPanel();
            // Registering the panel as a visual child is what lets VisualChildrenCount and
            // GetVisualChild report it.
            this.AddVisualChild(this.hostPanel);
        }

        internal TPanel HostPanel
        {
            get { return this.hostPanel; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Index 0 is the only valid index; any other index throws, matching the count of one.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return this.hostPanel;
        }

        /// <summary>
        /// The constraint goes to the panel unchanged, and the control asks for exactly the panel's
        /// desired size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            this.hostPanel.Measure(constraint);
            return this.hostPanel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The panel fills the whole final rectangle from the origin, so it gets all the room
            // the control is given.
            this.hostPanel.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        internal override void Rebuild()
        {
            // Clearing first means a null source leaves the panel empty rather than showing stale
            // elements.
            this.hostPanel.Children.Clear();
            IEnumerable source = this.ItemsSource;
            if (source == null)
            {
                return;
            }

            foreach (object item in source)
            {
                // Each item becomes the DataContext of a new element, so the element's bindings
                // read from that item.
                var element = new TItem { DataContext = item };
                // The binding has no Source, so it reads the item's property named by
                // StylePropertyName; a style set on the item later reaches the element only if the
                // item reports the change.
                element.SetBinding(FrameworkElement.StyleProperty, new Binding(VisualDataPoint.StylePropertyName));
                this.hostPanel.Children.Add(element);
            }
        }
    }

    /// <summary>
    /// A sparkline that marks its first, last, highest, lowest and negative points.
    /// </summary>
    public abstract class RadIndicatedSparklineBase : RadSparklineBase
    {
        /// <summary>
        /// All fifteen properties share OnIndicatorPropertyChanged, so changing any brush, style or
        /// show flag resynchronizes the points. Brushes and styles default to null and the show
        /// flags to false.
        /// </summary>
        public static readonly DependencyProperty FirstPointBrushProperty = DependencyProperty.Register("FirstPointBrush", typeof(Brush), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty FirstPointStyleProperty = DependencyProperty.Register("FirstPointStyle", typeof(Style), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty LastPointBrushProperty = DependencyProperty.Register("LastPointBrush", typeof(Brush), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty LastPointStyleProperty = DependencyProperty.Register("LastPointStyle", typeof(Style), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty HighPointBrushProperty = DependencyProperty.Register("HighPointBrush", typeof(Brush), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty HighPointStyleProperty = DependencyProperty.Register("HighPointStyle", typeof(Style), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty LowPointBrushProperty = DependencyProperty.Register("LowPointBrush", typeof(Brush), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty LowPointStyleProperty = DependencyProperty.Register("LowPointStyle", typeof(Style), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty NegativePointBrushProperty = DependencyProperty.Register("NegativePointBrush", typeof(Brush), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty NegativePointStyleProperty = DependencyProperty.Register("NegativePointStyle", typeof(Style), typeof(RadIndicatedSparklineBase), new PropertyMetadata(OnIndicatorPropertyChanged));
        public static readonly DependencyProperty ShowFirstPointIndicatorProperty = DependencyProperty.Register("ShowFirstPointIndicator", typeof(bool), typeof(RadIndicatedSparklineBase), new PropertyMetadata(false, OnIndicatorPropertyChanged));
        public static readonly DependencyProperty ShowLastPointIndicatorProperty = DependencyProperty.Register("ShowLastPointIndicator", typeof(bool), typeof(RadIndicatedSparklineBase), new PropertyMetadata(false, OnIndicatorPropertyChanged));
        public static readonly DependencyProperty ShowHighPointIndicatorsProperty = DependencyProperty.Register("ShowHighPointIndicators", typeof(bool), typeof(RadIndicatedSparklineBase), new PropertyMetadata(false, OnIndicatorPropertyChanged));
        public static readonly DependencyProperty ShowLowPointIndicatorsProperty = DependencyProperty.Register("ShowLowPointIndicators", typeof(bool), typeof(RadIndicatedSparklineBase), new PropertyMetadata(false, OnIndicatorPropertyChanged));
        public static readonly DependencyProperty ShowNegativePointIndicatorsProperty = DependencyProperty.Register("ShowNegativePointIndicators", typeof(bool), typeof(RadIndicatedSparklineBase), new PropertyMetadata(false, OnIndicatorPropertyChanged));

        /// <summary>
        /// A template part of this name must be an IndicatorsContainerBase; any other element or a
        /// missing part leaves IndicatorsContainer null.
        /// </summary>
        internal const string IndicatorsContainerPartName = "PART_IndicatorsContainer";

        public Brush FirstPointBrush { get { return (Brush)this.GetValue(FirstPointBrushProperty); } set { this.SetValue(FirstPointBrushProperty, value); } }

        public Style FirstPointStyle { get { return (Style)this.GetValue(FirstPointStyleProperty); } set { this.SetValue(FirstPointStyleProperty, value); } }

        public Brush LastPointBrush { get { return (Brush)this.GetValue(LastPointBrushProperty); } set { this.SetValue(LastPointBrushProperty, value); } }

        public Style LastPointStyle { get { return (Style)this.GetValue(LastPointStyleProperty); } set { this.SetValue(LastPointStyleProperty, value); } }

        public Brush HighPointBrush { get { return (Brush)this.GetValue(HighPointBrushProperty); } set { this.SetValue(HighPointBrushProperty, value); } }

        public Style HighPointStyle { get { return (Style)this.GetValue(HighPointStyleProperty); } set { this.SetValue(HighPointStyleProperty, value); } }

        public Brush LowPointBrush { get { return (Brush)this.GetValue(LowPointBrushProperty); } set { this.SetValue(LowPointBrushProperty, value); } }

        public Style LowPointStyle { get { return (Style)this.GetValue(LowPointStyleProperty); } set { this.SetValue(LowPointStyleProperty, value); } }

        public Brush NegativePointBrush { get { return (Brush)this.GetValue(NegativePointBrushProperty); } set { this.SetValue(NegativePointBrushProperty, value); } }

        public Style NegativePointStyle { get { return (Style)this.GetValue(NegativePointStyleProperty); } set { this.SetValue(NegativePointStyleProperty, value); } }

        public bool ShowFirstPointIndicator { get { return (bool)this.GetValue(ShowFirstPointIndicatorProperty); } set { this.SetValue(ShowFirstPointIndicatorProperty, value); } }

        public bool ShowLastPointIndicator { get { return (bool)this.GetValue(ShowLastPointIndicatorProperty); } set { this.SetValue(ShowLastPointIndicatorProperty, value); } }

        public bool ShowHighPointIndicators { get { return (bool)this.GetValue(ShowHighPointIndicatorsProperty); } set { this.SetValue(ShowHighPointIndicatorsProperty, value); } }

        public bool ShowLowPointIndicators { get { return (bool)this.GetValue(ShowLowPointIndicatorsProperty); } set { this.SetValue(ShowLowPointIndicatorsProperty, value); } }

        public bool ShowNegativePointIndicators { get { return (bool)this.GetValue(ShowNegativePointIndicatorsProperty); } set { this.SetValue(ShowNegativePointIndicatorsProperty, value); } }

        /// <summary>
        /// Gets the template's container of indicator or item visuals, null before the template.
        /// </summary>
        internal IndicatorsContainerBase IndicatorsContainer { get; private set; }

        public override void OnApplyTemplate()
        {
            // The part is looked up before the base call and the final sync, so the sync at the
            // end already sees the new container.
            this.IndicatorsContainer = this.GetTemplateChild(IndicatorsContainerPartName) as IndicatorsContainerBase;
            base.OnApplyTemplate();
            this.SynchronizeIndicatorsData();
        }

        /// <summary>
        /// Shared static callback; sender is always the instance whose property changed.
        /// </summary>
        protected static void OnIndicatorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((RadIndicatedSparklineBase)sender).SynchronizeIndicatorsVisuals();
        }

        protected override void OnDataChanged()
        {
            // Base runs first, so the indicator pass sees the data state that base has just
            // updated.
            base.OnDataChanged();
            this.SynchronizeIndicatorsData();
        }

        protected override void OnVisibleDataChanged()
        {
            // Same order as for data changes: base first, then the indicator pass over the visible
            // data.
            base.OnVisibleDataChanged();
            this.SynchronizeIndicatorsData();
        }

        /// <summary>
        /// Rebuilds the set of indicated points from the data.
        /// </summary>
        protected virtual void SynchronizeIndicatorsData()
        {
        }

        /// <summary>
        /// Reapplies the indicator settings (shown kinds, brushes, styles) to the points.
        /// </summary>
        protected void SynchronizeIndicatorsVisuals()
        {
            // A change to a single brush or style costs a full pass over all points, the same as a
            // data change.
            this.SynchronizeIndicatorsData();
        }
    }

    /// <summary>
    /// A sparkline that draws one visual per data point (columns, scatter marks): its container
    /// shows every point of the data.
    /// </summary>
    public abstract class RadItemDrawnSparklineBase : RadIndicatedSparklineBase
    {
        protected override void SynchronizeIndicatorsData()
        {
            IndicatorsContainerBase container = this.IndicatorsContainer;
            // The view is assigned only when the container holds a different reference, so
            // repeated syncs leave ItemsSource alone and do not set off a rebuild each time.
            if (container != null && !object.ReferenceEquals(container.ItemsSource, this.DataPointsView))
            {
                container.ItemsSource = this.DataPointsView;
            }

            // With no points yet the pass stops after wiring the container, which is still pointed
            // at the view.
            var points = this.VisualDataPoints;
            if (points == null)
            {
                return;
            }

            // Each pass resets every point's Type, Brush and Style, so nothing left over from an
            // earlier pass survives.
            foreach (VisualDataPoint point in points)
            {
                // The test is strict: -0.5 counts as negative, while 0 does not, and a NaN value
                // compares false and stays None.
                bool negative = point.YValue < 0.0;
                point.Type = negative ? SparklineItemType.Negative : SparklineItemType.None;
                // Brush and Style are given only when the point is negative and
                // ShowNegativePointIndicators is true; otherwise both are set to null. For
                // example, y = -2 with the flag off gets Type Negative but no brush or style, and
                // turning the flag off clears them on the next pass.
                point.Brush = negative && this.ShowNegativePointIndicators ? this.NegativePointBrush : null;
                point.Style = negative && this.ShowNegativePointIndicators ? this.NegativePointStyle : null;
            }
        }
    }
}

namespace Telerik.Windows.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A horizontal axis line drawn at the sparkline's zero position.
    /// </summary>
    public class RadHorizontalDataAxis : Control
    {
        static RadHorizontalDataAxis()
        {
            // Overrides the default style key so the theme style keyed by this type supplies the
            // axis template instead of Control's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadHorizontalDataAxis), new FrameworkPropertyMetadata(typeof(RadHorizontalDataAxis)));
        }
    }
}
