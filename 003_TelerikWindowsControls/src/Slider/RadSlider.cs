/*
 * Defines the range type a slider selects, the argument types of its drag events, and the slider
 * itself, which adds a selected range beside RangeBase's single Value. Every write to Selection
 * passes through CoerceSelection, which clamps the range into Minimum..Maximum and widens it to
 * MinimumRangeSpan; changes to any of those three limits re-run the coercion. Drags on the range
 * thumbs are converted into value units through ValuePerPixel and written back to Selection, whose
 * change callback places the thumbs on the range canvas and raises SelectionChanged. Drags on the
 * track's own thumb move Value instead, and every hooked thumb's drag start and end are re-raised
 * as the slider's routed events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A range from <see cref="Start"/> to <see cref="End"/>.
    /// </summary>
    public struct SelectionRange<T> : IEquatable<SelectionRange<T>>
    {
        /// <summary>
        /// Chains to this() so the struct's fields are assigned before its auto-property setters
        /// run. No order of start and end is enforced here; RadSlider's coercion handles that.
        /// </summary>
        public SelectionRange(T start, T end)
            : this()
        {
            this.Start = start;
            this.End = end;
        }

        public T Start { get; private set; }

        public T End { get; private set; }

        public static bool operator ==(SelectionRange<T> left, SelectionRange<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SelectionRange<T> left, SelectionRange<T> right)
        {
            return !left.Equals(right);
        }

        public bool Equals(SelectionRange<T> other)
        {
            // Both ends are compared with T's default comparer, so two double ranges are equal
            // only when both ends are equal values.
            return EqualityComparer<T>.Default.Equals(this.Start, other.Start) && EqualityComparer<T>.Default.Equals(this.End, other.End);
        }

        public override bool Equals(object obj)
        {
            return obj is SelectionRange<T> && this.Equals((SelectionRange<T>)obj);
        }

        public override int GetHashCode()
        {
            // End's hash is multiplied by 397 before the XOR, so swapped ranges such as (1, 2) and
            // (2, 1) usually hash differently.
            return EqualityComparer<T>.Default.GetHashCode(this.Start) ^ (EqualityComparer<T>.Default.GetHashCode(this.End) * 397);
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", this.Start, this.End);
        }
    }

    /// <summary>Arguments of the slider's DragStarted event.</summary>
    public class RadDragStartedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Filled by OnThumbDragStarted from the thumb's own offsets, with the slider as source
        /// whichever thumb was grabbed.
        /// </summary>
        public RadDragStartedEventArgs(RoutedEvent routedEvent, object source, double horizontalOffset, double verticalOffset)
            : base(routedEvent, source)
        {
            this.HorizontalOffset = horizontalOffset;
            this.VerticalOffset = verticalOffset;
        }

        public double HorizontalOffset { get; private set; }

        public double VerticalOffset { get; private set; }
    }

    /// <summary>Arguments of the slider's DragCompleted event.</summary>
    public class RadDragCompletedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Filled by OnThumbDragCompleted from the thumb's total changes and canceled flag.
        /// </summary>
        public RadDragCompletedEventArgs(RoutedEvent routedEvent, object source, double horizontalChange, double verticalChange, bool canceled)
            : base(routedEvent, source)
        {
            this.HorizontalChange = horizontalChange;
            this.VerticalChange = verticalChange;
            this.Canceled = canceled;
        }

        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }

        public bool Canceled { get; private set; }
    }

    /// <summary>
    /// A horizontal slider with a value thumb and a selected range: the range's start and end
    /// thumbs move its ends, the middle thumb moves it whole; it stays within Minimum and Maximum
    /// and at least <see cref="MinimumRangeSpan"/> wide.
    /// </summary>
    [Themable]
    [TemplatePart(Name = "PART_Track", Type = typeof(Track))]
    [TemplatePart(Name = "PART_RangeCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_SelectionStartThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_SelectionMiddleThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_SelectionEndThumb", Type = typeof(Thumb))]
    public class RadSlider : RangeBase, IThemable
    {
        /// <summary>Identifies the Selection dependency property.</summary>
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register("Selection", typeof(SelectionRange<double>), typeof(RadSlider), new FrameworkPropertyMetadata(default(SelectionRange<double>), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionChanged, CoerceSelection));

        /// <summary>Identifies the MinimumRangeSpan dependency property.</summary>
        public static readonly DependencyProperty MinimumRangeSpanProperty = DependencyProperty.Register("MinimumRangeSpan", typeof(double), typeof(RadSlider), new PropertyMetadata(0d, OnRangeLimitChanged));

        /// <summary>Identifies the SelectionChanged routed event.</summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadSlider));

        /// <summary>Identifies the DragStarted routed event.</summary>
        public static readonly RoutedEvent DragStartedEvent = EventManager.RegisterRoutedEvent("DragStarted", RoutingStrategy.Bubble, typeof(EventHandler<RadDragStartedEventArgs>), typeof(RadSlider));

        /// <summary>Identifies the DragCompleted routed event.</summary>
        public static readonly RoutedEvent DragCompletedEvent = EventManager.RegisterRoutedEvent("DragCompleted", RoutingStrategy.Bubble, typeof(EventHandler<RadDragCompletedEventArgs>), typeof(RadSlider));

        /// <summary>
        /// The thumbs currently hooked to the drag handlers: the track's value thumb plus whichever
        /// range thumbs the template provides. It is kept so OnApplyTemplate can unhook them when
        /// the template is replaced.
        /// </summary>
        private readonly List<Thumb> thumbs = new List<Thumb>();
        private Track track;
        private Canvas rangeCanvas;
        private Thumb startThumb;
        private Thumb middleThumb;
        private Thumb endThumb;

        static RadSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadSlider), new FrameworkPropertyMetadata(typeof(RadSlider)));
            // Minimum and Maximum get a change callback that re-coerces Selection, so narrowing
            // the limits pulls the range back inside them.
            MinimumProperty.OverrideMetadata(typeof(RadSlider), new FrameworkPropertyMetadata(OnRangeLimitChanged));
            MaximumProperty.OverrideMetadata(typeof(RadSlider), new FrameworkPropertyMetadata(OnRangeLimitChanged));
        }

        /// <summary>Occurs when the selected range changes.</summary>
        public event RadRoutedEventHandler SelectionChanged
        {
            add { this.AddHandler(SelectionChangedEvent, value); }
            remove { this.RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>Occurs when a thumb starts being dragged.</summary>
        public event EventHandler<RadDragStartedEventArgs> DragStarted
        {
            add { this.AddHandler(DragStartedEvent, value); }
            remove { this.RemoveHandler(DragStartedEvent, value); }
        }

        /// <summary>Occurs when a thumb is released.</summary>
        public event EventHandler<RadDragCompletedEventArgs> DragCompleted
        {
            add { this.AddHandler(DragCompletedEvent, value); }
            remove { this.RemoveHandler(DragCompletedEvent, value); }
        }

        /// <summary>Gets or sets the selected range.</summary>
        public SelectionRange<double> Selection
        {
            get { return (SelectionRange<double>)this.GetValue(SelectionProperty); }
            set { this.SetValue(SelectionProperty, value); }
        }

        /// <summary>Gets or sets the smallest width of the selected range.</summary>
        public double MinimumRangeSpan
        {
            get { return (double)this.GetValue(MinimumRangeSpanProperty); }
            set { this.SetValue(MinimumRangeSpanProperty, value); }
        }

        /// <summary>Resets the theme.</summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadSlider));
        }

        /// <summary>Looks up the track and the range thumbs.</summary>
        public override void OnApplyTemplate()
        {
            // Handlers come off the previous template's thumbs before the list is rebuilt.
            foreach (var thumb in this.thumbs)
            {
                thumb.DragStarted -= this.OnThumbDragStarted;
                thumb.DragDelta -= this.OnThumbDragDelta;
                thumb.DragCompleted -= this.OnThumbDragCompleted;
            }

            this.thumbs.Clear();
            base.OnApplyTemplate();
            this.track = this.GetTemplateChild("PART_Track") as Track;
            this.rangeCanvas = this.GetTemplateChild("PART_RangeCanvas") as Canvas;
            this.startThumb = this.GetTemplateChild("PART_SelectionStartThumb") as Thumb;
            this.middleThumb = this.GetTemplateChild("PART_SelectionMiddleThumb") as Thumb;
            this.endThumb = this.GetTemplateChild("PART_SelectionEndThumb") as Thumb;

            // The track's own thumb drives Value and the three range thumbs drive Selection; any
            // part that is missing is skipped.
            foreach (var thumb in new[] { this.track != null ? this.track.Thumb : null, this.startThumb, this.middleThumb, this.endThumb })
            {
                if (thumb != null)
                {
                    thumb.DragStarted += this.OnThumbDragStarted;
                    thumb.DragDelta += this.OnThumbDragDelta;
                    thumb.DragCompleted += this.OnThumbDragCompleted;
                    this.thumbs.Add(thumb);
                }
            }

            if (this.rangeCanvas != null)
            {
                // Thumb positions depend on the canvas width through ValuePerPixel, so they are
                // recomputed on every resize.
                this.rangeCanvas.SizeChanged += (s, e) => this.ArrangeRangeThumbs();
            }

            // Places the thumbs at once for the current Selection. Before layout the width is
            // zero, so this call does nothing and the resize handler places them later.
            this.ArrangeRangeThumbs();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadSlider));
        }

        /// <summary>
        /// Clamps both ends into Minimum..Maximum and collapses a reversed range onto its start. A
        /// range narrower than the span is then widened by moving its end right, or its start left
        /// once the end meets Maximum; the span itself is limited to 0..(Maximum - Minimum). With
        /// limits 0..10 and span 3, (9, 12) clamps to (9, 10), which is too narrow, so end =
        /// min(10, 12) = 10 and start = 7, giving (7, 10). A reversed (5, 2) becomes (5, 5) and
        /// then (5, 8).
        /// </summary>
        private static object CoerceSelection(DependencyObject d, object baseValue)
        {
            var slider = (RadSlider)d;
            var range = (SelectionRange<double>)baseValue;
            double min = slider.Minimum, max = slider.Maximum;
            double span = Math.Min(Math.Max(0, slider.MinimumRangeSpan), max - min);
            double start = Math.Max(min, Math.Min(range.Start, max));
            double end = Math.Max(min, Math.Min(range.End, max));
            if (end < start)
            {
                end = start;
            }

            if (end - start < span)
            {
                end = Math.Min(max, start + span);
                start = end - span;
            }

            return new SelectionRange<double>(start, end);
        }

        private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (RadSlider)d;
            slider.ArrangeRangeThumbs();
            slider.RaiseEvent(new RadRoutedEventArgs(SelectionChangedEvent, slider));
        }

        /// <summary>
        /// Shared by Minimum, Maximum and MinimumRangeSpan. Re-coercing keeps Selection valid under
        /// the new limits, and if the range moves, its change callback raises SelectionChanged.
        /// </summary>
        private static void OnRangeLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(SelectionProperty);
        }

        /// <summary>
        /// The number of value units covered by one pixel of the range canvas, or of the slider
        /// when there is no canvas. For example, Minimum 0 and Maximum 100 across 200 pixels gives
        /// 0.5. A result of zero means there is no width yet, and a drag then produces a zero
        /// delta.
        /// </summary>
        private double ValuePerPixel
        {
            get
            {
                double width = this.rangeCanvas != null ? this.rangeCanvas.ActualWidth : this.ActualWidth;
                return width > 0 ? (this.Maximum - this.Minimum) / width : 0;
            }
        }

        private void ArrangeRangeThumbs()
        {
            // Skips the work until the canvas exists and has width, or when Maximum equals
            // Minimum, because positions are divided by ValuePerPixel.
            if (this.rangeCanvas == null || this.ValuePerPixel == 0)
            {
                return;
            }

            // Example: Minimum 0, 0.5 units per pixel and Selection (10, 40) give left 20 and
            // right 80.
            double left = (this.Selection.Start - this.Minimum) / this.ValuePerPixel;
            double right = (this.Selection.End - this.Minimum) / this.ValuePerPixel;
            if (this.startThumb != null)
            {
                // The start thumb sits just left of the range, with its right edge at left.
                Canvas.SetLeft(this.startThumb, left - this.startThumb.ActualWidth);
            }

            if (this.middleThumb != null)
            {
                // The middle thumb covers the range itself, 60 pixels wide in the example; its
                // width never goes negative.
                Canvas.SetLeft(this.middleThumb, left);
                this.middleThumb.Width = Math.Max(0, right - left);
            }

            if (this.endThumb != null)
            {
                // The end thumb begins where the range ends.
                Canvas.SetLeft(this.endThumb, right);
            }
        }

        private void OnThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            this.RaiseEvent(new RadDragStartedEventArgs(DragStartedEvent, this, e.HorizontalOffset, e.VerticalOffset));
        }

        private void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only horizontal movement counts for the range thumbs; for example, 10 pixels at 0.5
            // units per pixel moves 5 units.
            double delta = e.HorizontalChange * this.ValuePerPixel;
            var range = this.Selection;
            if (sender == this.startThumb)
            {
                // The start may not pass End minus the span; the lower bound at Minimum is left to
                // CoerceSelection.
                this.Selection = new SelectionRange<double>(Math.Min(range.Start + delta, range.End - this.MinimumRangeSpan), range.End);
            }
            else if (sender == this.endThumb)
            {
                // The end may not fall below Start plus the span; the upper bound at Maximum is
                // left to CoerceSelection.
                this.Selection = new SelectionRange<double>(range.Start, Math.Max(range.End + delta, range.Start + this.MinimumRangeSpan));
            }
            else if (sender == this.middleThumb)
            {
                // The shift is clamped so the whole range stays within the limits and keeps its
                // width. With (10, 40) in 0..100, a delta of -15 becomes max(-10, min(-15, 60)) =
                // -10, giving (0, 30).
                delta = Math.Max(this.Minimum - range.Start, Math.Min(delta, this.Maximum - range.End));
                this.Selection = new SelectionRange<double>(range.Start + delta, range.End + delta);
            }
            else if (this.track != null)
            {
                // Any other hooked thumb is the track's value thumb; Track converts both offsets
                // into a value change that is added to its current value.
                this.Value = this.track.Value + this.track.ValueFromDistance(e.HorizontalChange, e.VerticalChange);
            }
        }

        private void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Re-raised with the slider as source, whichever thumb was released.
            this.RaiseEvent(new RadDragCompletedEventArgs(DragCompletedEvent, this, e.HorizontalChange, e.VerticalChange, e.Canceled));
        }
    }
}
