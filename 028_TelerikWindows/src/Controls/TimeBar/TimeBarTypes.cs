/*
 * Builds the time bar's period headers and lets the user drag its selection. A header row
 * (TimeIntervalContainerBase) measures the text width of every interval format with its own font.
 * It hands those widths, and its width per visible tick, to the time bar's ViewManager. The view
 * manager sorts the interval descriptors by minimum period length, picks an item interval and a
 * group interval, has each one build its PeriodSpan list for the visible range, and then raises
 * ViewChanged. TimeBarPanel places each child at the period it is or carries, scaling ticks to
 * pixels from its slider's selection. SelectionThumb and the header controls turn mouse input into
 * selection, hover and zoom calls on the time bar.
 */
namespace Telerik.Windows.Controls.TimeBar
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using Telerik.Windows.Data;

    /// <summary>
    /// A child of a time bar (a sparkline) that draws only the visible part of the period.
    /// </summary>
    public interface ISupportsDateTimeVirtualization
    {
        FrameworkElement Owner { get; set; }

        DateTime? PeriodStart { get; set; }

        DateTime? PeriodEnd { get; set; }

        SelectionRange<DateTime>? VisiblePeriod { get; set; }

        bool IsVirtualizationEnabled { get; }
    }

    /// <summary>
    /// Gives the special slots (such as weekends) that lie in a visible period.
    /// </summary>
    public interface ITimeRangeGenerator
    {
        IEnumerable<IPeriodSpan> GetRanges(SelectionRange<DateTime> visiblePeriod);
    }

    public interface IPeriodSpan
    {
        DateTime Start { get; }

        DateTime End { get; }
    }

    public interface ISelectionRegion
    {
        Point OriginPoint { get; set; }

        Point CurrentPoint { get; set; }
    }

    public interface IRangeSelector<T>
    {
        SelectionRange<T> Selection { get; set; }
    }

    /// <summary>
    /// One period of an interval, from Start to End, with its header text.
    /// </summary>
    public class PeriodSpan : IPeriodSpan
    {
        public PeriodSpan(DateTime start, DateTime end)
        {
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// GeneratePeriods uses this constructor; the public one leaves Interval and FormattedValue
        /// null.
        /// </summary>
        internal PeriodSpan(DateTime start, DateTime end, IntervalBase interval, string formattedValue)
            : this(start, end)
        {
            this.Interval = interval;
            this.FormattedValue = formattedValue;
        }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        /// <summary>
        /// Nothing here orders the bounds, so a span whose End precedes its Start has a negative
        /// duration.
        /// </summary>
        public TimeSpan Duration
        {
            get { return this.End - this.Start; }
        }

        public IntervalBase Interval { get; private set; }

        public string FormattedValue { get; private set; }

        public override string ToString()
        {
            // Falls back to the start, formatted in the current culture, when no header text was
            // given, as for spans made by the public constructor.
            return this.FormattedValue ?? this.Start.ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Holds one interval of the time bar with the period bounds it is cut over and the periods
    /// the view shows for it.
    /// </summary>
    public class IntervalDescriptor
    {
        public IntervalDescriptor(IntervalBase interval)
        {
            this.Interval = interval;
            // Starts empty. GeneratePeriods replaces the collection instead of refilling it, so a
            // holder of an earlier collection keeps seeing that collection's old contents.
            this.Periods = new RadObservableCollection<PeriodSpan>();
        }

        public IntervalBase Interval { get; private set; }

        public RadObservableCollection<PeriodSpan> Periods { get; internal set; }

        /// <summary>
        /// Stays at DateTime.MinValue until UpdatePeriodRange is called. With both bounds at that
        /// value, GeneratePeriods clamps `to` to MinValue, the loop never runs, and no periods are
        /// produced.
        /// </summary>
        public DateTime PeriodStart { get; private set; }

        public DateTime PeriodEnd { get; private set; }

        /// <summary>
        /// Sets the bounds that GeneratePeriods clips to; nothing here checks that start precedes
        /// end.
        /// </summary>
        public void UpdatePeriodRange(DateTime periodStart, DateTime periodEnd)
        {
            this.PeriodStart = periodStart;
            this.PeriodEnd = periodEnd;
        }

        /// <summary>
        /// Builds the periods that meet [from, to], clipped to the period bounds, each headed by
        /// the longest format that fits its width at the given scale.
        /// </summary>
        internal void GeneratePeriods(DateTime from, DateTime to, double pixelsPerTick, IDictionary<string, double> formatWidths)
        {
            // Built in a local and assigned at the end, so Periods switches in one step from the
            // old list to the complete new one.
            var periods = new RadObservableCollection<PeriodSpan>();
            // Clamp the requested range to the period bounds before any period is cut.
            if (from < this.PeriodStart)
            {
                from = this.PeriodStart;
            }

            if (to > this.PeriodEnd)
            {
                to = this.PeriodEnd;
            }

            // The first period begins at the interval start the interval reports for `from`, which
            // can lie before `from` and before PeriodStart; the clipping below trims it.
            DateTime start = this.Interval.ExtractIntervalStart(from);
            while (start < to)
            {
                DateTime end = this.Interval.IncrementByCurrentInterval(start);
                // Stops if an increment does not move forward, which would otherwise loop forever.
                if (end <= start)
                {
                    break;
                }

                // Only periods that cross a bound are clipped. For example, with day periods and
                // PeriodEnd at noon, the last day ends at noon and gets half a day's width.
                DateTime clippedStart = start < this.PeriodStart ? this.PeriodStart : start;
                DateTime clippedEnd = end > this.PeriodEnd ? this.PeriodEnd : end;
                // Pixel width of the clipped period. For example, a one-hour period
                // (36,000,000,000 ticks) at 1e-9 pixels per tick is 36 pixels wide.
                double width = (clippedEnd - clippedStart).Ticks * pixelsPerTick;
                // Formatters are tried in order, and the first whose measured width fits is used,
                // so their order sets the preference. Unmeasured formats count as
                // DefaultFormatWidth. If none fits, the last formatter is used, so an empty
                // Formatters makes Last throw.
                string format = this.Interval.Formatters.FirstOrDefault(f => ViewManager.GetFormatWidth(formatWidths, f) <= width) ?? this.Interval.Formatters.Last();
                // The header text is formatted from the unclipped start, while the span holds the
                // clipped bounds.
                periods.Add(new PeriodSpan(clippedStart, clippedEnd, this.Interval, this.Interval.FormatPeriod(start, format)));
                // The next period starts where this one ended, so the periods are contiguous.
                start = end;
            }

            this.Periods = periods;
        }
    }

    /// <summary>
    /// Chooses the intervals the time bar shows at its current scale: the item interval is the
    /// shortest one whose periods are wide enough for a header, and the group interval is the
    /// next longer one. Their periods are built for the visible range.
    /// </summary>
    public class ViewManager
    {
        /// <summary>
        /// Width in pixels assumed for any format that no header row has measured yet.
        /// </summary>
        internal const double DefaultFormatWidth = 40;
        private readonly ObservableItemCollection<IntervalDescriptor> descriptors;
        /// <summary>
        /// Set by RequestRefreshView, so that the next UpdateView refreshes even when the scale and
        /// range are unchanged.
        /// </summary>
        private bool refreshRequested;

        public ViewManager(ObservableItemCollection<IntervalDescriptor> descriptors)
        {
            this.descriptors = descriptors;
            this.IntervalFormatsToMeasure = new Dictionary<string, double>();
            // Any change to the descriptor set rebuilds the view at once with the current scale
            // and range.
            this.descriptors.CollectionChanged += (s, e) => this.RefreshView();
        }

        public event EventHandler ViewChanged;

        /// <summary>
        /// Gets the measured header width of each format, in pixels.
        /// </summary>
        public Dictionary<string, double> IntervalFormatsToMeasure { get; private set; }

        /// <summary>
        /// Stays zero until the first UpdateView. RefreshView picks no descriptors while this is
        /// not positive and finite.
        /// </summary>
        public double PixelsPerTick { get; private set; }

        public DateTime VisibleStart { get; private set; }

        public DateTime VisibleEnd { get; private set; }

        public IntervalDescriptor CurrentItemDescriptor { get; private set; }

        public IntervalDescriptor CurrentGroupDescriptor { get; private set; }

        /// <summary>
        /// Sets the scale and the visible range the view is built for.
        /// </summary>
        public void UpdateView(double pixelsPerTick, DateTime visibleStart, DateTime visibleEnd)
        {
            // Compared before the new values are stored, so the refresh runs only when something
            // changed or a refresh was requested.
            bool changed = this.refreshRequested || this.PixelsPerTick != pixelsPerTick || this.VisibleStart != visibleStart || this.VisibleEnd != visibleEnd;
            this.PixelsPerTick = pixelsPerTick;
            this.VisibleStart = visibleStart;
            this.VisibleEnd = visibleEnd;
            if (changed)
            {
                this.RefreshView();
            }
        }

        public void ClearCurrentDescriptors()
        {
            this.CurrentItemDescriptor = null;
            this.CurrentGroupDescriptor = null;
        }

        /// <summary>
        /// Defers the refresh to the next view update.
        /// </summary>
        public void RequestRefreshView()
        {
            this.refreshRequested = true;
        }

        /// <summary>
        /// Clears both current descriptors first. When no interval fits, or the scale is unusable,
        /// ViewChanged is still raised, with both descriptors null.
        /// </summary>
        public void RefreshView()
        {
            this.refreshRequested = false;
            this.ClearCurrentDescriptors();
            if (this.PixelsPerTick > 0 && !double.IsInfinity(this.PixelsPerTick))
            {
                // OrderBy is stable, so descriptors with equal minimum lengths keep their
                // collection order, and the first match below is the shortest fitting interval.
                var ordered = this.descriptors.OrderBy(d => d.Interval.MinimumPeriodLength).ToList();
                // A descriptor fits when its shortest period is at least as wide in pixels as its
                // last (fallback) format. For example, at 1e-9 pixels per tick an hour is 36 px,
                // which fails against an unmeasured format's 40 px, so a longer interval is tried.
                int itemIndex = ordered.FindIndex(d => d.Interval.MinimumPeriodLength.Ticks * this.PixelsPerTick >= GetFormatWidth(this.IntervalFormatsToMeasure, d.Interval.Formatters.Last()));
                if (itemIndex >= 0)
                {
                    this.CurrentItemDescriptor = ordered[itemIndex];
                    this.CurrentItemDescriptor.GeneratePeriods(this.VisibleStart, this.VisibleEnd, this.PixelsPerTick, this.IntervalFormatsToMeasure);
                    // The group is the next longer interval, so the longest interval, when it is
                    // the item, gets no group.
                    if (itemIndex + 1 < ordered.Count)
                    {
                        this.CurrentGroupDescriptor = ordered[itemIndex + 1];
                        this.CurrentGroupDescriptor.GeneratePeriods(this.VisibleStart, this.VisibleEnd, this.PixelsPerTick, this.IntervalFormatsToMeasure);
                    }
                }
            }

            // Copied to a local before the null check so the delegate that was checked is the one
            // invoked.
            var handler = this.ViewChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns DefaultFormatWidth for formats that are not in the dictionary.
        /// </summary>
        internal static double GetFormatWidth(IDictionary<string, double> widths, string format)
        {
            double width;
            return widths.TryGetValue(format, out width) ? width : DefaultFormatWidth;
        }
    }

    /// <summary>
    /// The draggable selection of <see cref="RadTimeBar"/>: dragging it moves the selection
    /// through the period, keeping its length.
    /// </summary>
    public class SelectionThumb : Control, IPeriodSpan
    {
        /// <summary>
        /// Bubbling events raised when a drag of the thumb begins and when it ends.
        /// </summary>
        public static readonly RoutedEvent ScrollStartedEvent = EventManager.RegisterRoutedEvent("ScrollStarted", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(SelectionThumb));
        public static readonly RoutedEvent ScrollCompletedEvent = EventManager.RegisterRoutedEvent("ScrollCompleted", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(SelectionThumb));

        /// <summary>
        /// Pointer position relative to the time bar when the drag began; null when no drag is in
        /// progress.
        /// </summary>
        private Point? dragOrigin;
        /// <summary>
        /// Selection at drag start. Each move offsets this value rather than the current selection,
        /// so truncation does not build up over many moves.
        /// </summary>
        private SelectionRange<DateTime> dragSelection;

        static SelectionThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionThumb), new FrameworkPropertyMetadata(typeof(SelectionThumb)));
        }

        public event RadRoutedEventHandler ScrollStarted
        {
            add { this.AddHandler(ScrollStartedEvent, value); }
            remove { this.RemoveHandler(ScrollStartedEvent, value); }
        }

        public event RadRoutedEventHandler ScrollCompleted
        {
            add { this.AddHandler(ScrollCompletedEvent, value); }
            remove { this.RemoveHandler(ScrollCompletedEvent, value); }
        }

        public SelectionThumb()
        {
            // Subscribes on Loaded, once the thumb is in the tree where the time bar can be found.
            // Removing the handler first keeps repeated loads from adding it twice.
            this.Loaded += (s, e) =>
            {
                RadTimeBar timeBar = this.TimeBar;
                if (timeBar != null)
                {
                    timeBar.SelectionChanged -= this.OnTimeBarSelectionChanged;
                    timeBar.SelectionChanged += this.OnTimeBarSelectionChanged;
                }
            };
        }

        /// <summary>
        /// Gets the start of the selection; the thumb is laid out over it by a
        /// <see cref="TimeBarPanel"/>.
        /// </summary>
        public DateTime Start
        {
            // MinValue when the thumb has no time bar ancestor; the same holds for End.
            get { return this.TimeBar != null ? this.TimeBar.ActualSelectionStart : DateTime.MinValue; }
        }

        public DateTime End
        {
            get { return this.TimeBar != null ? this.TimeBar.ActualSelectionEnd : DateTime.MinValue; }
        }

        private RadTimeBar TimeBar
        {
            // Looked up in the tree on every access, so it is null while the thumb is detached.
            get { return this.ParentOfType<RadTimeBar>(); }
        }

        private void OnTimeBarSelectionChanged(object sender, RadRoutedEventArgs e)
        {
            // The parent panel lays the thumb out by its Start and End, so it is re-arranged when
            // the selection moves.
            UIElement panel = VisualTreeHelper.GetParent(this) as UIElement;
            if (panel != null)
            {
                panel.InvalidateArrange();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            RadTimeBar timeBar = this.TimeBar;
            // No drag starts without a time bar or if mouse capture fails, so dragOrigin stays
            // null and moves are ignored.
            if (timeBar == null || !this.CaptureMouse())
            {
                return;
            }

            this.dragOrigin = e.GetPosition(timeBar);
            this.dragSelection = timeBar.Selection;
            // Marked handled so ancestor handlers that skip handled events do not also act on this
            // press.
            e.Handled = true;
            this.RaiseEvent(new RadRoutedEventArgs(ScrollStartedEvent, this));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            RadTimeBar timeBar = this.TimeBar;
            // With no time bar or a zero scale, the move does nothing.
            double pixelsPerTick = timeBar == null ? 0 : timeBar.ViewManager.PixelsPerTick;
            if (!this.dragOrigin.HasValue || pixelsPerTick <= 0)
            {
                return;
            }

            // The pixel distance since the press is converted to ticks and truncated toward zero.
            // For example, 50 px at 1e-9 px per tick is 5e10 ticks, about 83 minutes.
            long shift = (long)((e.GetPosition(timeBar).X - this.dragOrigin.Value.X) / pixelsPerTick);
            TimeSpan length = this.dragSelection.End - this.dragSelection.Start;
            // Clamps the start so the selection stays inside the period: it is at most PeriodEnd
            // minus the length and at least PeriodStart. PeriodStart wins when the selection is
            // longer than the period.
            long startTicks = Math.Max(timeBar.PeriodStart.Ticks, Math.Min(timeBar.PeriodEnd.Ticks - length.Ticks, this.dragSelection.Start.Ticks + shift));
            DateTime start = new DateTime(startTicks);
            timeBar.SetSelection(start, start + length);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Only a drag that started on this thumb releases capture and raises ScrollCompleted.
            if (this.dragOrigin.HasValue)
            {
                this.dragOrigin = null;
                this.ReleaseMouseCapture();
                this.RaiseEvent(new RadRoutedEventArgs(ScrollCompletedEvent, this));
            }
        }
    }

    /// <summary>
    /// The marker shown at a side of the time bar when the selection runs past the visible period.
    /// </summary>
    public class SelectionVisibilityIndicator : Control
    {
        static SelectionVisibilityIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionVisibilityIndicator), new FrameworkPropertyMetadata(typeof(SelectionVisibilityIndicator)));
        }
    }

    internal static class TimeBarPanelBase
    {
        /// <summary>
        /// An infinite side counts as zero.
        /// </summary>
        public static Size CalculateAvailableSize(Size availableSize)
        {
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }
    }

    /// <summary>
    /// Lays children out along the time axis of a slider (whose values are ticks): a child whose
    /// DataContext is a period goes where the period lies in the slider's selection.
    /// </summary>
    public class TimeBarPanel : Panel
    {
        /// <summary>
        /// A change of slider moves the SelectionChanged subscription from the old slider to the
        /// new one.
        /// </summary>
        public static readonly DependencyProperty SliderProperty = DependencyProperty.Register("Slider", typeof(RadSlider), typeof(TimeBarPanel), new PropertyMetadata(null, OnSliderChanged));

        public TimeBarPanel()
        {
            this.SizeChanged += this.OnSizeChanged;
        }

        public RadSlider Slider
        {
            get { return (RadSlider)this.GetValue(SliderProperty); }
            set { this.SetValue(SliderProperty, value); }
        }

        /// <summary>
        /// These bounds are copied from the slider by UpdateScroll at each measure and arrange;
        /// without a slider they keep their last values.
        /// </summary>
        internal DateTime PeriodStart { get; set; }

        internal DateTime PeriodEnd { get; set; }

        internal DateTime VisiblePeriodStart { get; set; }

        internal DateTime VisiblePeriodEnd { get; set; }

        internal double PixelsPerTick { get; set; }

        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Children without a period are measured at the whole width, and the others at their
        /// period's width at the current scale. The height is the tallest child, or the available
        /// height when that is larger (zero when unbounded).
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = TimeBarPanelBase.CalculateAvailableSize(availableSize);
            this.UpdateScroll(size);
            foreach (UIElement child in this.Children)
            {
                IPeriodSpan period = GetPeriod(child);
                double width = period == null ? size.Width : this.CalculateItemSize((period.End - period.Start).Ticks);
                child.Measure(new Size(width, availableSize.Height));
                size.Height = Math.Max(size.Height, child.DesiredSize.Height);
            }

            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Recomputes the scale for the final width, which can differ from the width used in
            // measure.
            this.UpdateScroll(finalSize);
            foreach (UIElement child in this.Children)
            {
                IPeriodSpan period = GetPeriod(child);
                if (period != null)
                {
                    // Offsets are measured from the visible start, so periods that begin before it
                    // get negative offsets and extend past the left edge.
                    child.Arrange(new Rect(this.CalculateOffset(period.Start), 0, this.CalculateItemSize((period.End - period.Start).Ticks), finalSize.Height));
                }
            }

            return finalSize;
        }

        internal void UpdateScroll(Size size)
        {
            if (this.Slider != null)
            {
                // Slider values are ticks, converted with ToDateTime; the slider's selection is
                // the visible period.
                this.PeriodStart = this.Slider.Minimum.ToDateTime();
                this.PeriodEnd = this.Slider.Maximum.ToDateTime();
                this.VisiblePeriodStart = this.Slider.Selection.Start.ToDateTime();
                this.VisiblePeriodEnd = this.Slider.Selection.End.ToDateTime();
            }

            long ticks = this.VisiblePeriodEnd.Ticks - this.VisiblePeriodStart.Ticks;
            // For example, 600 px over a one-day selection (864,000,000,000 ticks) gives about
            // 6.9e-10 px per tick. An empty or reversed selection gives zero, which collapses
            // every period to zero width.
            this.PixelsPerTick = ticks > 0 ? size.Width / ticks : 0;
        }

        internal double CalculateOffset(DateTime date)
        {
            return (date.Ticks - this.VisiblePeriodStart.Ticks) * this.PixelsPerTick;
        }

        internal double CalculateItemSize(long ticks)
        {
            // Negative durations give zero width.
            return Math.Max(0, ticks * this.PixelsPerTick);
        }

        private static IPeriodSpan GetPeriod(UIElement child)
        {
            FrameworkElement element = child as FrameworkElement;
            // A child that is itself a period, such as SelectionThumb, takes precedence over its
            // DataContext.
            return child as IPeriodSpan ?? (element == null ? null : element.DataContext as IPeriodSpan);
        }

        private static void OnSliderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeBarPanel panel = (TimeBarPanel)d;
            RadSlider oldSlider = e.OldValue as RadSlider;
            if (oldSlider != null)
            {
                oldSlider.SelectionChanged -= panel.OnSliderSelectionChanged;
            }

            RadSlider newSlider = e.NewValue as RadSlider;
            if (newSlider != null)
            {
                newSlider.SelectionChanged += panel.OnSliderSelectionChanged;
            }

            // Remeasures so the layout follows the new slider's range.
            panel.InvalidateMeasure();
        }

        private void OnSliderSelectionChanged(object sender, RadRoutedEventArgs e)
        {
            this.InvalidateMeasure();
        }
    }

    /// <summary>
    /// Base of the rows of period headers: it lays its periods out on a <see cref="TimeBarPanel"/>
    /// bound to the time bar's slider, and tells the time bar's view manager its width and the
    /// measured widths of the header formats, from which the shown intervals are chosen.
    /// </summary>
    public abstract class TimeIntervalContainerBase : ItemsControl
    {
        /// <summary>
        /// Found on Loaded and cleared on Unloaded, so UpdateView does nothing while the container
        /// is detached.
        /// </summary>
        private TimeBarBase timeBar;

        protected TimeIntervalContainerBase()
        {
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
            // The container's width sets the scale, so a resize refreshes the view.
            this.SizeChanged += (s, e) => this.UpdateView();
        }

        internal TimeBarBase TimeBar
        {
            get { return this.timeBar; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TimeIntervalControl();
        }

        /// <summary>
        /// Items that are already header controls are used as their own containers; any other item
        /// gets a TimeIntervalControl.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TimeIntervalControlBase;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.timeBar = this.ParentOfType<TimeBarBase>();
            if (this.timeBar != null)
            {
                this.timeBar.VisiblePeriodChanged += this.OnVisiblePeriodChanged;
                this.UpdateView();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.timeBar != null)
            {
                this.timeBar.VisiblePeriodChanged -= this.OnVisiblePeriodChanged;
                this.timeBar = null;
            }
        }

        private void OnVisiblePeriodChanged(object sender, RadRoutedEventArgs e)
        {
            this.UpdateView();
        }

        private void UpdateView()
        {
            TimeBarBase owner = this.timeBar;
            // Does nothing before the time bar is found or before the container has a width.
            if (owner == null || this.ActualWidth <= 0)
            {
                return;
            }

            ViewManager viewManager = owner.ViewManager;
            // Header text is measured in this container's font, so the widths match what its
            // headers show.
            var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            foreach (IntervalBase interval in owner.Intervals)
            {
                foreach (string format in interval.Formatters)
                {
                    // Every format is rendered for one fixed sample moment, so the widths of
                    // different formats are compared on the same value.
                    string sample = interval.FormatPeriod(new DateTime(2000, 12, 28, 23, 59, 59, 999), format);
                    var text = new FormattedText(sample, CultureInfo.CurrentCulture, this.FlowDirection, typeface, this.FontSize, Brushes.Black);
                    // Stores the measured width plus 8 pixels for each format string. The
                    // dictionary belongs to the view manager, so a later row overwrites an earlier
                    // row's value for the same format.
                    viewManager.IntervalFormatsToMeasure[format] = text.WidthIncludingTrailingWhitespace + 8;
                }
            }

            long ticks = owner.VisiblePeriodEnd.Ticks - owner.VisiblePeriodStart.Ticks;
            // An empty or reversed visible period leaves the view unchanged. For example, 800 px
            // over ten days (8.64e12 ticks) gives about 9.3e-11 px per tick.
            if (ticks > 0)
            {
                viewManager.UpdateView(this.ActualWidth / ticks, owner.VisiblePeriodStart, owner.VisiblePeriodEnd);
            }
        }
    }

    /// <summary>
    /// Base of a period header: hovering it reports the period to the time bar, a click selects
    /// it and a double click drills the view into it.
    /// </summary>
    public abstract class TimeIntervalControlBase : ContentControl
    {
        private IPeriodSpan Period
        {
            // The period comes from DataContext; a header without one ignores hover, click and
            // double click.
            get { return this.DataContext as IPeriodSpan; }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            RadTimeBar timeBar = this.ParentOfType<RadTimeBar>();
            IPeriodSpan period = this.Period;
            if (timeBar != null && period != null)
            {
                // Passes the bounds as a new range rather than the span itself.
                timeBar.ChangeHoveredPeriod(new SelectionRange<DateTime>(period.Start, period.End));
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            RadTimeBar timeBar = this.ParentOfType<RadTimeBar>();
            if (timeBar != null)
            {
                // Leaving the header clears the hover with null, whether or not it had a period.
                timeBar.ChangeHoveredPeriod(null);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RadTimeBar timeBar = this.ParentOfType<RadTimeBar>();
            IPeriodSpan period = this.Period;
            // Skipped when a handler already handled the release. Handling it here keeps ancestors
            // that skip handled events from acting on it too.
            if (timeBar != null && period != null && !e.Handled)
            {
                timeBar.SetSelection(period.Start, period.End);
                e.Handled = true;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            TimeBarBase timeBar = this.ParentOfType<TimeBarBase>();
            IPeriodSpan period = this.Period;
            // Zooms into the period only in ScrollAndZoom mode.
            if (timeBar != null && period != null && timeBar.ScrollMode == ScrollMode.ScrollAndZoom)
            {
                timeBar.SetVisiblePeriod(period.Start, period.End);
            }
        }
    }

    /// <summary>
    /// A period header of the time bar.
    /// </summary>
    public class TimeIntervalControl : TimeIntervalControlBase
    {
    }

    /// <summary>
    /// The row of group period headers.
    /// </summary>
    public class GroupContainer : TimeIntervalContainerBase
    {
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.GroupContainerAutomationPeer(this);
        }
    }

    /// <summary>
    /// The row of item period headers.
    /// </summary>
    public class ItemContainer : TimeIntervalContainerBase
    {
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.ItemContainerAutomationPeer(this);
        }
    }

    /// <summary>
    /// Shows the special slots of the visible period.
    /// </summary>
    public class TimeSpecialSlotContainer : ItemsControl
    {
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.TimeSpecialSlotContainerAutomationPeer(this);
        }
    }
}

namespace Telerik.Windows.Controls.Gestures.Touch
{
    using System;
    using Telerik.Windows.Input.Touch;

    /// <summary>
    /// Base of the touch targets of the time bar controls: they tap and scroll vertically, but
    /// neither scroll horizontally nor scale.
    /// </summary>
    internal abstract class TimeBarBaseTouchableElement : TouchableElementBase
    {
        /// <summary>
        /// The owner is held through the WeakReference passed on to the base.
        /// </summary>
        protected TimeBarBaseTouchableElement(WeakReference owner)
            : base(owner)
        {
        }

        public abstract TimeBarBase TimeBarBase { get; }

        /// <summary>
        /// Only taps are handled; tap-and-hold, horizontal and vertical scrolling and scaling are
        /// all refused by the overrides below.
        /// </summary>
        public override bool HandleTap
        {
            get { return true; }
        }

        public override bool HandleTapAndHold
        {
            get { return false; }
        }

        public override bool CanHorizontallyScroll
        {
            get { return false; }
        }

        public override bool CanVerticallyScroll
        {
            get { return false; }
        }

        public override bool CanScale
        {
            get { return false; }
        }
    }
}
