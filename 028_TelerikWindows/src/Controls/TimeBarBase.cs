/*
 * Maps a whole period (PeriodStart to PeriodEnd) onto a visible window that the user can scroll
 * and zoom with a slider from the template, with the mouse wheel and with three class-level
 * commands. VisiblePeriod is the central value. Its coercion clamps it into the period and to a
 * minimum zoom span, and its change callback pushes the result into VisiblePeriodStart,
 * VisiblePeriodEnd and the slider selection. Slider selection changes flow back through
 * ActualVisiblePeriodRange and UpdateVisibleRange. Intervals are turned into interval descriptors,
 * and the view manager's ViewChanged event picks the current item and group intervals and their
 * period lists. Several boolean flags block re-entrant coercion and hold back VisiblePeriodChanged
 * during drags, wheel zoom or scroll, and initialization; EndInit or
 * ResumeVisibleRangeNotifications then raises it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls.TimeBar;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a base class for a TimeBar control.
    /// </summary>
    [TemplatePart(Name = SliderPartName, Type = typeof(RadSlider))]
    [StyleTypedProperty(Property = "SliderStyle", StyleTargetType = typeof(RadSlider))]
    [StyleTypedProperty(Property = "PeriodHeaderStyle", StyleTargetType = typeof(System.Windows.Controls.Border))]
    [StyleTypedProperty(Property = "GroupPeriodHeaderStyle", StyleTargetType = typeof(System.Windows.Controls.Border))]
    [TelerikToolboxCategory("Visualization")]
    public abstract class TimeBarBase : System.Windows.Controls.ContentControl, System.ComponentModel.ISupportInitialize
    {
        /// <summary>
        /// Identifies the VisiblePeriodChanged routed event.
        /// </summary>
        public static readonly RoutedEvent VisiblePeriodChangedEvent = EventManager.RegisterRoutedEvent("VisiblePeriodChanged", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(TimeBarBase));

        /// <summary>
        /// Identifies the GroupIntervalChanged routed event.
        /// </summary>
        public static readonly RoutedEvent GroupIntervalChangedEvent = EventManager.RegisterRoutedEvent("GroupIntervalChanged", RoutingStrategy.Bubble, typeof(EventHandler<DrillEventArgs>), typeof(TimeBarBase));

        /// <summary>
        /// Identifies the ItemIntervalChanged routed event.
        /// </summary>
        public static readonly RoutedEvent ItemIntervalChangedEvent = EventManager.RegisterRoutedEvent("ItemIntervalChanged", RoutingStrategy.Bubble, typeof(EventHandler<DrillEventArgs>), typeof(TimeBarBase));

        /// <summary>
        /// Identifies the ActualVisiblePeriodRange dependency property.
        /// </summary>
        public static readonly DependencyProperty ActualVisiblePeriodRangeProperty = DependencyProperty.Register("ActualVisiblePeriodRange", typeof(SelectionRange<DateTime>), typeof(TimeBarBase), new PropertyMetadata(OnActualVisiblePeriodRangeChanged));

        /// <summary>
        /// Identifies the ActualMinZoomRange dependency property.
        /// </summary>
        public static readonly DependencyProperty ActualMinZoomRangeProperty = DependencyPropertyExtensions.Register("ActualMinZoomRange", typeof(TimeSpan), typeof(TimeBarBase), new FrameworkPropertyMetadata(TimeSpan.Zero, OnActualMinZoomRangePropertyChanged, CoerceActualMinZoomRange));

        /// <summary>
        /// Identifies the PeriodEnd dependency property.
        /// </summary>
        public static readonly DependencyProperty PeriodEndProperty = DependencyPropertyExtensions.Register("PeriodEnd", typeof(DateTime), typeof(TimeBarBase), new FrameworkPropertyMetadata(DateTime.MinValue, OnPeriodEndPropertyChanged, CoercePeriodEnd));

        /// <summary>
        /// Identifies the PeriodStart dependency property.
        /// </summary>
        public static readonly DependencyProperty PeriodStartProperty = DependencyPropertyExtensions.Register("PeriodStart", typeof(DateTime), typeof(TimeBarBase), new FrameworkPropertyMetadata(DateTime.MinValue, OnPeriodStartPropertyChanged));

        /// <summary>
        /// Identifies the VisiblePeriod dependency property.
        /// </summary>
        public static readonly DependencyProperty VisiblePeriodProperty = DependencyPropertyExtensions.Register("VisiblePeriod", typeof(SelectionRange<DateTime>), typeof(TimeBarBase), new FrameworkPropertyMetadata(default(SelectionRange<DateTime>), OnVisiblePeriodPropertyChanged, CoerceVisiblePeriod));

        /// <summary>
        /// Identifies the VisiblePeriodEnd dependency property.
        /// </summary>
        public static readonly DependencyProperty VisiblePeriodEndProperty = DependencyPropertyExtensions.Register("VisiblePeriodEnd", typeof(DateTime), typeof(TimeBarBase), new FrameworkPropertyMetadata(DateTime.MinValue, OnVisiblePeriodEndPropertyChanged, CoerceVisiblePeriodEnd));

        /// <summary>
        /// Identifies the VisiblePeriodStart dependency property.
        /// </summary>
        public static readonly DependencyProperty VisiblePeriodStartProperty = DependencyPropertyExtensions.Register("VisiblePeriodStart", typeof(DateTime), typeof(TimeBarBase), new FrameworkPropertyMetadata(DateTime.MinValue, OnVisiblePeriodStartPropertyChanged, CoerceVisiblePeriodStart));

        /// <summary>
        /// Identifies the LargeChange dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(TimeSpan), typeof(TimeBarBase), new PropertyMetadata());

        /// <summary>
        /// Identifies the SmallChange dependency property.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(TimeSpan), typeof(TimeBarBase), new PropertyMetadata());

        /// <summary>
        /// Identifies the MinZoomRange dependency property.
        /// </summary>
        public static readonly DependencyProperty MinZoomRangeProperty = DependencyPropertyExtensions.Register("MinZoomRange",
            typeof(TimeSpan),
            typeof(TimeBarBase),
            new PropertyMetadata(TimeSpan.Zero, OnMinZoomRangePropertyChanged));

        /// <summary>
        /// Identifies the ScrollMode dependency property.
        /// </summary>
        public static readonly DependencyProperty ScrollModeProperty = DependencyProperty.Register("ScrollMode", typeof(ScrollMode),
            typeof(TimeBarBase), new PropertyMetadata(ScrollMode.ScrollAndZoom));

        /// <summary>
        /// Identifies the SpecialSlotsGenerator dependency property.
        /// </summary>
        public static readonly DependencyProperty SpecialSlotsGeneratorProperty = DependencyProperty.Register(
            "SpecialSlotsGenerator", typeof(ITimeRangeGenerator), typeof(TimeBarBase), new PropertyMetadata(OnSpecialSlotsGeneratorPropertyChanged));

        /// <summary>
        /// Identifies the SliderStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty SliderStyleProperty =
            DependencyProperty.Register("SliderStyle", typeof(Style), typeof(TimeBarBase), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the PeriodHeaderStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty PeriodHeaderStyleProperty =
            DependencyProperty.Register("PeriodHeaderStyle", typeof(Style), typeof(TimeBarBase), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the GroupPeriodHeaderStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupPeriodHeaderStyleProperty =
            DependencyProperty.Register("GroupPeriodHeaderStyle", typeof(Style), typeof(TimeBarBase), new PropertyMetadata(null));

        /// <summary>
        /// Pixel budget for the automatic minimum zoom. CoerceActualMinZoomRange sets the shortest
        /// visible span to period length × ActualWidth / 30000. At that zoom level the whole period
        /// is about 30000 pixels wide, whatever the control's width.
        /// </summary>
        internal static readonly int VirtualWidthLimit = 30000;

        /// <summary>
        /// Keys for the read-only properties below. Only the private setters and the constructor
        /// write through them; callers see just the public DependencyProperty fields taken from
        /// these keys.
        /// </summary>
        private static readonly DependencyPropertyKey IntervalsPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("Intervals", typeof(IntervalCollection), typeof(TimeBarBase), new PropertyMetadata());
        private static readonly DependencyPropertyKey IntervalGroupsPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("IntervalGroups", typeof(IEnumerable<PeriodSpan>), typeof(TimeBarBase), new PropertyMetadata());
        private static readonly DependencyPropertyKey IntervalItemsPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("IntervalItems", typeof(IEnumerable<PeriodSpan>), typeof(TimeBarBase), new PropertyMetadata());
        /// <summary>
        /// The change callback forwards old and new values to OnGroupIntervalChanged, so every
        /// assignment in OnViewChanged that changes the value raises GroupIntervalChanged.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentGroupIntervalPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("CurrentGroupInterval", typeof(IntervalBase), typeof(TimeBarBase), new PropertyMetadata(OnCurrentGroupIntervalPropertyChanged));
        /// <summary>
        /// As for the group interval: a changed value raises ItemIntervalChanged through
        /// OnItemIntervalChanged.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentItemIntervalPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("CurrentItemInterval", typeof(IntervalBase), typeof(TimeBarBase), new PropertyMetadata(OnCurrentItemIntervalPropertyChanged));
        private static readonly DependencyPropertyKey SpecialSlotsPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("SpecialSlots", typeof(IEnumerable<IPeriodSpan>), typeof(TimeBarBase), new PropertyMetadata());

        /// <summary>
        /// Identifies the Intervals dependency property.
        /// </summary>
        public static readonly DependencyProperty IntervalsProperty = IntervalsPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the IntervalGroups dependency property.
        /// </summary>
        public static readonly DependencyProperty IntervalGroupsProperty = IntervalGroupsPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the IntervalItems dependency property.
        /// </summary>
        public static readonly DependencyProperty IntervalItemsProperty = IntervalItemsPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the CurrentGroupInterval dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentGroupIntervalProperty = CurrentGroupIntervalPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the CurrentItemInterval dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentItemIntervalProperty = CurrentItemIntervalPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the SpecialSlots dependency property.
        /// </summary>
        public static readonly DependencyProperty SpecialSlotsProperty = SpecialSlotsPropertyKey.DependencyProperty;

        /// <summary>
        /// OnApplyTemplate looks up the slider under this name. A template without such a part
        /// leaves Slider null.
        /// </summary>
        private const string SliderPartName = "PART_Slider";

        /// <summary>
        /// Set when the visible period has changed but VisiblePeriodChanged is still pending:
        /// before initialization, while notifications are suspended, or after the VisiblePeriod
        /// callback runs. EndVisiblePeriodInit and ResumeVisibleRangeNotifications read it.
        /// </summary>
        private bool isVisibleRangeDirty;
        /// <summary>
        /// True while the slider is being dragged and during wheel zoom and scroll.
        /// OnSliderSelectionChanged then only marks the range dirty instead of applying it.
        /// </summary>
        private bool visibleRangeNotificationsSuspended;

        /// <summary>
        /// True while CoerceVisiblePeriodStart is writing VisiblePeriod. It tells
        /// OnVisiblePeriodPropertyChanged not to coerce VisiblePeriodStart again from inside that
        /// same coercion.
        /// </summary>
        private bool isCoercingVisiblePeriodStart;
        /// <summary>
        /// Counterpart of the flag above, for VisiblePeriodEnd.
        /// </summary>
        private bool isCoercingVisiblePeriodEnd;
        /// <summary>
        /// True while VisiblePeriod is being pushed out to Start, End and the slider. The Start and
        /// End coercions then skip writing back into VisiblePeriod, and OnSliderSelectionChanged
        /// skips UpdateVisibleRange, which stops the loop.
        /// </summary>
        private bool isCoercingVisiblePeriod;

        /// <summary>
        /// Built from the distinct Intervals by SynchronizeIntervalDescriptors. The same collection
        /// object is handed to the view manager in the constructor.
        /// </summary>
        private ObservableItemCollection<IntervalDescriptor> intervalDescriptors;
        private ViewManager viewManager;
        private RadSlider slider;

        // A cache for the value coerced by the VisiblePeriod dependency property. This value is passed to the VisiblePeriodStart and VisiblePeriodEnd coercion callbacks.
        private SelectionRange<DateTime> desiredVisiblePeriod;

        /// <summary>
        /// Class-wide setup runs once per type: command bindings for the three expand commands, and
        /// the default style key.
        /// </summary>
        static TimeBarBase()
        {
            RegisterCommands();
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeBarBase), new FrameworkPropertyMetadata(typeof(TimeBarBase)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeBarBase"/> class.
        /// </summary>
        protected TimeBarBase()
        {
            TelerikLicense.Verify(this);

            // Empty collections are set up front so bindings see non-null values before the first
            // view refresh replaces them.
            this.IntervalGroups = new RadObservableCollection<PeriodSpan>();
            this.IntervalItems = new RadObservableCollection<PeriodSpan>();
            this.SpecialSlots = new RadObservableCollection<IPeriodSpan>();
            this.intervalDescriptors = new ObservableItemCollection<IntervalDescriptor>();
            // The view manager receives the descriptor collection that
            // SynchronizeIntervalDescriptors later clears and refills.
            this.viewManager = new ViewManager(this.IntervalDescriptors);
            // ViewChanged is the only path that sets CurrentItemInterval, CurrentGroupInterval,
            // SmallChange and LargeChange.
            this.viewManager.ViewChanged += this.OnViewChanged;
            // Width feeds the automatic minimum zoom, so a resize has to recompute it.
            this.SizeChanged += this.OnSizeChanged;

            // Intervals is read-only, so the instance is created here and set through its key. Its
            // CollectionChanged handler rebuilds descriptors once the control is initialized.
            var intervals = new IntervalCollection();
            ((INotifyCollectionChanged)intervals).CollectionChanged += this.IntervalsChanged;
            this.SetValue(IntervalsPropertyKey, intervals);
        }

        /// <summary>
        /// Occurs when the VisiblePeriodStart or the VisiblePeriodEnd change.
        /// </summary>
        [Description("Occurs when the VisiblePeriodStart or the VisiblePeriodEnd change.")]
        public event RadRoutedEventHandler VisiblePeriodChanged
        {
            // Handlers go into the element's routed-event store, so OnVisiblePeriodChanged reaches
            // them through RaiseEvent.
            add
            {
                lock (this)
                {
                    this.AddHandler(VisiblePeriodChangedEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.RemoveHandler(VisiblePeriodChangedEvent, value);
                }
            }
        }

        /// <summary>
        /// Occurs when the CurrentGroupInterval changes.
        /// </summary>
        [Description("Occurs when the CurrentGroupInterval changes.")]
        public event EventHandler<DrillEventArgs> GroupIntervalChanged
        {
            // Raised from the CurrentGroupInterval change callback with the old and new interval.
            add
            {
                lock (this)
                {
                    this.AddHandler(GroupIntervalChangedEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.RemoveHandler(GroupIntervalChangedEvent, value);
                }
            }
        }

        /// <summary>
        /// Occurs when the CurrentItemInterval changes.
        /// </summary>
        [Description("Occurs when the CurrentItemInterval changes.")]
        public event EventHandler<DrillEventArgs> ItemIntervalChanged
        {
            // Raised from the CurrentItemInterval change callback with the old and new interval.
            add
            {
                lock (this)
                {
                    this.AddHandler(ItemIntervalChangedEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.RemoveHandler(ItemIntervalChangedEvent, value);
                }
            }
        }

        /// <summary>
        /// Gets the actual visible period range. 
        /// </summary>
        [Description("Gets the actual visible period range.")]
        [Browsable(false)]
        public SelectionRange<DateTime> ActualVisiblePeriodRange
        {
            // Holds the slider's current selection converted to DateTime, or VisiblePeriod when
            // there is no slider. While a drag is in progress it can be ahead of VisiblePeriod.
            // Each change regenerates SpecialSlots.
            get
            {
                return (SelectionRange<DateTime>)this.GetValue(ActualVisiblePeriodRangeProperty);
            }
            private set
            {
                this.SetValue(ActualVisiblePeriodRangeProperty, value);
            }
        }

        /// <summary>
        /// Equals MinZoomRange when that is positive. Otherwise it is derived from the period
        /// length and ActualWidth. VisiblePeriod coercion and the slider's MinimumRangeSpan both
        /// use it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Description("Gets the actual MinZoomRange.")]
        public TimeSpan ActualMinZoomRange
        {
            get
            {
                return (TimeSpan)this.GetValue(TimeBarBase.ActualMinZoomRangeProperty);
            }
            private set
            {
                this.SetValue(TimeBarBase.ActualMinZoomRangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the end of the period that the control visualizes. The PeriodEnd value itself is excluded from the period.
        /// </summary>
        [TypeConverter(typeof(DateTimeTypeConverter))]
        [Description("Gets or sets the end of the period that the control visualizes. The PeriodEnd value itself is excluded from the period.")]
        [Category("Period")]
        public DateTime PeriodEnd
        {
            // The coercion bounds the value by PeriodStart through CoerceRightBound. A change
            // updates the minimum zoom and VisiblePeriod, then refreshes the view.
            get
            {
                return (DateTime)this.GetValue(TimeBarBase.PeriodEndProperty);
            }
            set
            {
                this.SetValue(TimeBarBase.PeriodEndProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the start of the period that the control visualizes.
        /// </summary>
        [Description("Gets or sets the start of the period that the control visualizes.")]
        [Category("Period")]
        [TypeConverter(typeof(DateTimeTypeConverter))]
        public DateTime PeriodStart
        {
            // A change re-coerces PeriodEnd first, because that coercion reads PeriodStart, then
            // updates the minimum zoom, VisiblePeriod and the view.
            get
            {
                return (DateTime)this.GetValue(PeriodStartProperty);
            }
            set
            {
                this.SetValue(PeriodStartProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visible period.
        /// </summary>
        [Description("Gets or sets the visible period.")]
        [Category("Period")]
        public SelectionRange<DateTime> VisiblePeriod
        {
            // Coerced into PeriodStart..PeriodEnd with a span of at least ActualMinZoomRange. A
            // zero-length value falls back to the whole period.
            get
            {
                return (SelectionRange<DateTime>)this.GetValue(TimeBarBase.VisiblePeriodProperty);
            }
            set
            {
                this.SetValue(TimeBarBase.VisiblePeriodProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the end of the visible period.
        /// </summary>
        [TypeConverter(typeof(DateTimeTypeConverter))]
        [Description("Gets or sets the end of the visible period.")]
        [Category("Period")]
        public DateTime VisiblePeriodEnd
        {
            // Writes are redirected through VisiblePeriod: the coercion always returns
            // VisiblePeriod.End, so the stored value can differ from the one assigned.
            get
            {
                return (DateTime)this.GetValue(TimeBarBase.VisiblePeriodEndProperty);
            }
            set
            {
                this.SetValue(TimeBarBase.VisiblePeriodEndProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the start of the visible period.
        /// </summary>
        [TypeConverter(typeof(DateTimeTypeConverter))]
        [Description("Gets or sets the start of the visible period.")]
        [Category("Period")]
        public DateTime VisiblePeriodStart
        {
            // Same redirection as VisiblePeriodEnd: the coercion always returns
            // VisiblePeriod.Start.
            get
            {
                return (DateTime)this.GetValue(TimeBarBase.VisiblePeriodStartProperty);
            }
            set
            {
                this.SetValue(TimeBarBase.VisiblePeriodStartProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the System.TimeSpan value to add to or subtract from VisiblePeriodStart when the user clicks on the track of the slider.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Gets or sets the TimeSpan value to add to or subtract from VisiblePeriodStart when the user clicks on the track of the slider.")]
        [Category("Behavior")]
        public TimeSpan LargeChange
        {
            // OnViewChanged overwrites it with the current group interval's MinimumPeriodLength
            // whenever a group descriptor is present.
            get
            {
                return (TimeSpan)this.GetValue(LargeChangeProperty);
            }
            set
            {
                this.SetValue(LargeChangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the TimeSpan value to add to or subtract from VisiblePeriodStart when the user clicks on the increase 
        /// or decrease handles of the slider. The SmallChange also determines the zoom step.
        /// </summary>
        [Description("Gets or sets the TimeSpan value to add to or subtract from VisiblePeriodStart when the user clicks on the increase or decrease handles of the slider. The SmallChange also determines the zoom step.")]
        [Category("Behavior")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public TimeSpan SmallChange
        {
            // OnViewChanged overwrites it with the current item interval's MinimumPeriodLength.
            // Wheel zoom passes it to CalculateLeftRightStep, which throws unless it is positive,
            // and wheel scroll uses it as the shift.
            get
            {
                return (TimeSpan)this.GetValue(TimeBarBase.SmallChangeProperty);
            }
            set
            {
                this.SetValue(TimeBarBase.SmallChangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum TimeSpan that the control can zoom in to.
        /// </summary>
        [Description("Gets or sets the minimum TimeSpan that the control can zoom in to.")]
        [Category("Behavior")]
        public TimeSpan MinZoomRange
        {
            // Zero or a negative value lets ActualMinZoomRange be computed from the width. A
            // positive value is used as-is.
            get
            {
                return (TimeSpan)this.GetValue(TimeBarBase.MinZoomRangeProperty);
            }
            set
            {
                this.SetValue(TimeBarBase.MinZoomRangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that determines how manipulation input influences the horizontal scrolling and zooming behavior of the control.
        /// </summary>
        [Description("Gets or sets a value that determines how manipulation input influences the horizontal scrolling and zooming behavior of the control.")]
        [Category("Behavior")]
        public ScrollMode ScrollMode
        {
            // On the mouse wheel, None ignores input, ScrollAndZoom zooms, and any other value
            // scrolls. Only ScrollAndZoom enables the three expand commands.
            get
            {
                return (ScrollMode)this.GetValue(TimeBarBase.ScrollModeProperty);
            }
            set
            {
                this.SetValue(TimeBarBase.ScrollModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets an ITimeRangeGenerator instance that generates special IPeriodSpan slots for the current VisiblePeriod.
        /// </summary>
        [Category("Common Properties")]
        [Description("Gets or sets an ITimeRangeGenerator instance that generates special IPeriodSpan slots for the current VisiblePeriod.")]
        public ITimeRangeGenerator SpecialSlotsGenerator
        {
            // Changing it regenerates SpecialSlots, or clears them when set to null.
            get
            {
                return (ITimeRangeGenerator)this.GetValue(SpecialSlotsGeneratorProperty);
            }
            set
            {
                this.SetValue(SpecialSlotsGeneratorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Style of the RadSlider.
        /// </summary>
        [Description("Gets or sets the Style of the RadSlider.")]
        public Style SliderStyle
        {
            get
            {
                return (Style)this.GetValue(SliderStyleProperty);
            }
            set
            {
                this.SetValue(SliderStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the HeaderStyle for every period item.
        /// </summary>
        [Description("Gets or sets the HeaderStyle for every period item.")]
        public Style PeriodHeaderStyle
        {
            get
            {
                return (Style)this.GetValue(PeriodHeaderStyleProperty);
            }
            set
            {
                this.SetValue(PeriodHeaderStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the HeaderStyle for every group period item.
        /// </summary>
        [Description("Gets or sets the HeaderStyle for every group period item.")]
        public Style GroupPeriodHeaderStyle
        {
            get
            {
                return (Style)this.GetValue(GroupPeriodHeaderStyleProperty);
            }
            set
            {
                this.SetValue(GroupPeriodHeaderStyleProperty, value);
            }
        }

        /// <summary>
        /// A collection of intervals used by the control.
        /// </summary>
        [Description("A collection of intervals used by the control.")]
        [Category("Drill Behavior")]
        public IntervalCollection Intervals
        {
            // Changes made after initialization reset the group and item lists and rebuild the
            // descriptors. Changes made earlier are picked up by EndControlInit.
            get
            {
                return (IntervalCollection)this.GetValue(IntervalsProperty);
            }
        }

        /// <summary>
        /// Gets a collection of PeriodSpans used to generate the group period items.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Gets a collection of PeriodSpans used to generate the group period items.")]
        [Browsable(false)]
        public IEnumerable<PeriodSpan> IntervalGroups
        {
            // Replaced rather than modified: OnViewChanged assigns the current group descriptor's
            // Periods or a fresh empty collection.
            get
            {
                return (IEnumerable<PeriodSpan>)this.GetValue(TimeBarBase.IntervalGroupsProperty);
            }
            private set
            {
                this.SetValue(TimeBarBase.IntervalGroupsPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets a collection of PeriodSpans used to generate the period items.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Gets a collection of PeriodSpans used to generate the period items.")]
        [Browsable(false)]
        public IEnumerable<PeriodSpan> IntervalItems
        {
            // Replaced like IntervalGroups, with the current item descriptor's Periods or an empty
            // collection.
            get
            {
                return (IEnumerable<PeriodSpan>)this.GetValue(TimeBarBase.IntervalItemsProperty);
            }
            private set
            {
                this.SetValue(TimeBarBase.IntervalItemsPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets the current group interval.
        /// </summary>
        [Description("Gets the current group interval.")]
        [Category("Drill Behavior")]
        public IntervalBase CurrentGroupInterval
        {
            // Assigned only from OnViewChanged, and set to null when the view manager has no group
            // descriptor.
            get
            {
                return (IntervalBase)this.GetValue(TimeBarBase.CurrentGroupIntervalProperty);
            }
            private set
            {
                this.SetValue(TimeBarBase.CurrentGroupIntervalPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets the current item interval.
        /// </summary>
        [Description("Gets the current item interval.")]
        [Category("Drill Behavior")]
        public IntervalBase CurrentItemInterval
        {
            // Assigned only from OnViewChanged. While it is null the mouse wheel does nothing.
            get
            {
                return (IntervalBase)this.GetValue(TimeBarBase.CurrentItemIntervalProperty);
            }
            private set
            {
                this.SetValue(TimeBarBase.CurrentItemIntervalPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets a collection of IPeriodSpans used to generate the special slots.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Description("Gets a collection of IPeriodSpans used to generate the special slots.")]
        public IEnumerable<IPeriodSpan> SpecialSlots
        {
            // Produced by SpecialSlotsGenerator for ActualVisiblePeriodRange; replaced whenever
            // that range changes.
            get
            {
                return (IEnumerable<IPeriodSpan>)this.GetValue(TimeBarBase.SpecialSlotsProperty);
            }
            private set
            {
                this.SetValue(TimeBarBase.SpecialSlotsPropertyKey, value);
            }
        }

        internal ObservableItemCollection<IntervalDescriptor> IntervalDescriptors
        {
            get
            {
                return this.intervalDescriptors;
            }
        }

        internal ViewManager ViewManager
        {
            get
            {
                return this.viewManager;
            }
        }

        /// <summary>
        /// The old slider is unhooked before the new one is hooked, so re-applying the template
        /// does not leave drag and selection handlers on a discarded slider. Assigning null just
        /// detaches.
        /// </summary>
        internal RadSlider Slider
        {
            get
            {
                return this.slider;
            }
            set
            {
                if (this.slider != null)
                {
                    this.slider.DragStarted -= this.OnSliderDragStarted;
                    this.slider.SelectionChanged -= this.OnSliderSelectionChanged;
                    this.slider.DragCompleted -= this.OnSliderDragCompleted;
                }

                this.slider = value;

                if (this.slider != null)
                {
                    this.slider.DragStarted += this.OnSliderDragStarted;
                    this.slider.SelectionChanged += this.OnSliderSelectionChanged;
                    this.slider.DragCompleted += this.OnSliderDragCompleted;
                }
            }
        }

        /// <summary>
        /// True between the slider's DragStarted and DragCompleted. OnMouseWheel ignores input
        /// during that time.
        /// </summary>
        private bool IsDragging { get; set; }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as cast yields null when the part is missing or of another type. The Slider
            // setter then subscribes nothing, and VisiblePeriod changes write
            // ActualVisiblePeriodRange directly.
            this.Slider = this.GetTemplateChild(SliderPartName) as RadSlider;
        }

        /// <summary>
        /// Signals the object that initialization is complete.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
            // Runs after base.EndInit, so IsInitialized is already true when the descriptors are
            // built and the deferred event is raised.
            this.EndControlInit();
        }

        /// <summary>
        /// Converts a point inside the control to a DateTime value relative to the timeline.
        /// </summary>
        [Description("Converts a point inside the control to a DateTime value relative to the timeline.")]
        public DateTime ConvertPointToDateTime(Point coordinates)
        {
            // Pixels are converted to ticks by dividing by PixelsPerTick and added to
            // VisiblePeriodStart. For example, at 1e-9 pixels per tick, X = 50 gives 5e10 ticks,
            // which is 5000 seconds after the visible start. A negative X gives an earlier time.
            return new DateTime(this.VisiblePeriodStart.Ticks + (long)(coordinates.X / this.viewManager.PixelsPerTick));
        }

        /// <summary>
        /// Descriptors are built first, then the minimum zoom is recomputed from the final period.
        /// Last, the VisiblePeriodChanged held back during initialization is raised, if one is
        /// pending.
        /// </summary>
        internal virtual void EndControlInit()
        {
            this.SynchronizeIntervalDescriptors();

            this.CoerceValue(ActualMinZoomRangeProperty);

            this.EndVisiblePeriodInit();
        }

        internal virtual void OnPeriodEndPropertyChanged()
        {
            // ActualMinZoomRange is recomputed before VisiblePeriod, because CoerceVisiblePeriod
            // reads it.
            this.CoerceValue(ActualMinZoomRangeProperty);
            this.CoerceValue(VisiblePeriodProperty);

            this.OnDurationChanged();
        }

        internal virtual void OnPeriodStartPropertyChanged()
        {
            // PeriodEnd's coercion depends on PeriodStart, so it runs first; the steps after it
            // read the corrected PeriodEnd.
            this.CoerceValue(PeriodEndProperty);

            this.CoerceValue(ActualMinZoomRangeProperty);
            this.CoerceValue(VisiblePeriodProperty);

            this.OnDurationChanged();
        }

        /// <summary>
        /// Raises the pending VisiblePeriodChanged once and clears the dirty flag. With no pending
        /// change it does nothing.
        /// </summary>
        internal void EndVisiblePeriodInit()
        {
            if (this.isVisibleRangeDirty)
            {
                this.OnVisiblePeriodChanged();
                this.isVisibleRangeDirty = false;
            }
        }

        internal virtual void OnActualVisiblePeriodRangeChanged()
        {
            this.UpdateSpecialSlots();
        }

        /// <summary>
        /// Does nothing before initialization or for an empty period, where PeriodStart equals
        /// PeriodEnd. Otherwise it gives each descriptor the new bounds, clears the current
        /// descriptors and refreshes the view.
        /// </summary>
        internal void OnDurationChanged()
        {
            if (!this.IsInitialized || this.PeriodStart == this.PeriodEnd)
            {
                return;
            }

            var viewManager = this.ViewManager;
            if (viewManager != null)
            {
                // With no interval formats left to measure, the old group and item lists are
                // dropped here, before the refresh supplies new ones.
                if (viewManager.IntervalFormatsToMeasure.Count == 0)
                {
                    this.IntervalGroups = new RadObservableCollection<PeriodSpan>();
                    this.IntervalItems = new RadObservableCollection<PeriodSpan>();
                }
                foreach (var descriptor in this.IntervalDescriptors)
                {
                    descriptor.UpdatePeriodRange(this.PeriodStart, this.PeriodEnd);
                }

                viewManager.ClearCurrentDescriptors();
                // When either bound sits at DateTime.MinValue or MaxValue, a refresh is only
                // requested; otherwise the view is refreshed at once.
                if (this.PeriodEnd == DateTime.MinValue || this.PeriodEnd == DateTime.MaxValue ||
                    this.PeriodStart == DateTime.MinValue || this.PeriodStart == DateTime.MaxValue)
                {
                    viewManager.RequestRefreshView();
                }
                else
                {
                    viewManager.RefreshView();
                }
            }
        }

        /// <summary>
        /// While suspended, slider selection changes only update ActualVisiblePeriodRange and mark
        /// the range dirty.
        /// </summary>
        internal void SuspendVisibleRangeNotifications()
        {
            this.visibleRangeNotificationsSuspended = true;
        }

        /// <summary>
        /// The flag is cleared before the dirty check so the re-applied range is not suspended
        /// again. UpdateVisibleRange then applies ActualVisiblePeriodRange to VisiblePeriod and
        /// raises VisiblePeriodChanged.
        /// </summary>
        internal void ResumeVisibleRangeNotifications()
        {
            this.visibleRangeNotificationsSuspended = false;

            if (this.isVisibleRangeDirty)
            {
                this.UpdateVisibleRange();
            }
        }

        /// <summary>
        /// Rebuilds every descriptor from scratch. The clear and the adds are batched between
        /// SuspendNotifications and ResumeNotifications.
        /// </summary>
        internal void SynchronizeIntervalDescriptors()
        {
            this.IntervalDescriptors.SuspendNotifications();
            this.IntervalDescriptors.Clear();

            // IntervalEqualityComparer collapses equal intervals, so duplicates in Intervals yield
            // a single descriptor.
            IEnumerable<IntervalBase> distinctIntervals = this.Intervals.Distinct(new IntervalEqualityComparer());
            foreach (IntervalBase interval in distinctIntervals)
            {
                IntervalDescriptor descriptor = new IntervalDescriptor(interval);
                descriptor.UpdatePeriodRange(this.PeriodStart, this.PeriodEnd);
                this.IntervalDescriptors.Add(descriptor);
            }

            this.IntervalDescriptors.ResumeNotifications();
        }

        /// <summary>
        /// VisiblePeriod is set first and coerced there. Its callback already pushes Start and End;
        /// the explicit writes below run with isCoercingVisiblePeriod set, so their coercions only
        /// copy VisiblePeriod back and never write to it.
        /// </summary>
        internal void SetVisiblePeriod(SelectionRange<DateTime> visiblePeriod)
        {
            this.VisiblePeriod = visiblePeriod;

            this.isCoercingVisiblePeriod = true;
            this.VisiblePeriodStart = visiblePeriod.Start;
            this.VisiblePeriodEnd = visiblePeriod.End;
            this.isCoercingVisiblePeriod = false;
        }

        /// <summary>
        /// Pairs the two bounds into a range; callers such as zoom, scroll and the commands pass
        /// raw dates.
        /// </summary>
        internal void SetVisiblePeriod(DateTime visiblePeriodStart, DateTime visiblePeriodEnd)
        {
            this.SetVisiblePeriod(new SelectionRange<DateTime>(visiblePeriodStart, visiblePeriodEnd));
        }

        /// <summary>
        /// Registers a command with this instance of <see cref="TimeBarBase"/>.
        /// </summary>
        /// <param name="command">The command to register.</param>
        /// <param name="executed">The executed event handler.</param>
        /// <param name="canExecute">The <see cref="ICommand.CanExecute"/> event handler.</param>
        protected static void RegisterCommand(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            // A class binding applies to every instance of TimeBarBase and its subclasses. That is
            // why the handlers are static and cast the sender.
            CommandManager.RegisterClassCommandBinding(typeof(TimeBarBase), new CommandBinding(command, executed, canExecute));
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="Mouse.MouseWheelEvent"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event. 
        /// </summary>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> that contains the event data. The event data reports that the mouse wheel has been rotated. The <see cref="MouseWheelEventArgs.Delta"/>  property reports the distance rotated.</param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (this.IsDragging)
            {
                return;
            }
            // Input is ignored with no wheel movement, with scrolling switched off, or before any
            // item interval exists. Until an item interval exists, SmallChange has not been set
            // from a descriptor.
            if (e.Delta == 0 || this.CurrentItemInterval == null || this.ScrollMode == ScrollMode.None)
            {
                return;
            }

            var p = e.GetPosition(this);
            // Pointer position as a fraction of the width, clamped to 0..1. For example, X = 300
            // on a 1200-pixel control gives 0.25. This fraction decides how each zoom step is
            // split between the two ends.
            double percentage = p.X / this.ActualWidth;
            if (percentage < 0)
            {
                percentage = 0;
            }
            else if (percentage > 1)
            {
                percentage = 1;
            }

            // Wheel forward zooms in (ScrollAndZoom) or scrolls toward earlier times; wheel
            // backward zooms out or scrolls toward later times.
            if (e.Delta > 0)
            {
                if (this.ScrollMode == ScrollMode.ScrollAndZoom)
                {
                    this.ZoomIn(percentage);
                }
                else
                {
                    this.ScrollLeft();
                }
            }
            else if (e.Delta < 0)
            {
                if (this.ScrollMode == ScrollMode.ScrollAndZoom)
                {
                    this.ZoomOut(percentage);
                }
                else
                {
                    this.ScrollRight();
                }
            }
        }

        /// <summary>
        /// Raises the Initialized event. This method is invoked whenever IsInitialized is set to true internally.
        /// </summary>
        /// <param name="e">The RoutedEventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Sets the style key used by the theming style manager on each instance, in addition
            // to the DefaultStyleKey set in the static constructor.
            StyleManager.SetDefaultStyleKey(this, typeof(TimeBarBase));
        }

        /// <summary>
        /// Invoked when the VisiblePeriodChanged event is raised.
        /// </summary>
        protected virtual void OnVisiblePeriodChanged()
        {
            // Bubbles from this element. Called from UpdateVisibleRange and EndVisiblePeriodInit.
            this.RaiseEvent(new RadRoutedEventArgs(VisiblePeriodChangedEvent));
        }

        /// <summary>
        /// Invoked when the GroupIntervalChanged event is raised.
        /// </summary>
        /// <param name="oldInterval">The old interval.</param>
        /// <param name="newInterval">The new interval.</param>
        protected virtual void OnGroupIntervalChanged(IntervalBase oldInterval, IntervalBase newInterval)
        {
            // Carries both intervals in DrillEventArgs. Either one can be null when the view
            // manager has no group descriptor.
            this.RaiseEvent(new DrillEventArgs(GroupIntervalChangedEvent, oldInterval, newInterval));
        }

        /// <summary>
        /// Invoked when the ItemIntervalChanged event is raised.
        /// </summary>
        /// <param name="oldInterval">The old interval.</param>
        /// <param name="newInterval">The new interval.</param>
        protected virtual void OnItemIntervalChanged(IntervalBase oldInterval, IntervalBase newInterval)
        {
            // Either interval can be null when the view manager has no item descriptor and the
            // descriptor list is empty.
            this.RaiseEvent(new DrillEventArgs(ItemIntervalChangedEvent, oldInterval, newInterval));
        }

        /// <summary>
        /// Handles the SelectionChanged event of the slider.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        protected virtual void OnSliderSelectionChanged(object sender, RadRoutedEventArgs e)
        {
            // The slider works in tick values stored as doubles, which are converted back to
            // DateTime here.
            var selection = (sender as RadSlider).Selection;

            var start = selection.Start.ToDateTime();
            var end = selection.End.ToDateTime();

            // Updated on every selection change, including during drags and during VisiblePeriod's
            // own push, so special slots follow the slider live.
            this.ActualVisiblePeriodRange = new SelectionRange<DateTime>(start, end);

            // The change came from OnVisiblePeriodPropertyChanged setting Slider.Selection;
            // applying it again would re-enter VisiblePeriod.
            if (this.isCoercingVisiblePeriod)
            {
                return;
            }

            // Applied at once only after initialization and outside a drag, zoom or scroll.
            // Otherwise it is deferred and replayed from ActualVisiblePeriodRange later.
            if (this.IsInitialized && !this.visibleRangeNotificationsSuspended)
            {
                this.UpdateVisibleRange(new SelectionRange<DateTime>(start, end));
            }
            else
            {
                this.isVisibleRangeDirty = true;
            }
        }

        /// <summary>
        /// A positive request is returned unchanged. Otherwise the value is period length ×
        /// ActualWidth / VirtualWidthLimit. For example, a one-day period (864e9 ticks) at width
        /// 600 gives 1.728e10 ticks, or 28.8 minutes. If that comes out as zero, for instance at
        /// zero width, the request itself is returned.
        /// </summary>
        private static object CoerceActualMinZoomRange(DependencyObject sender, object desiredActualMinZoomRange)
        {
            TimeBarBase item = sender as TimeBarBase;
            var minZoomRange = (TimeSpan)desiredActualMinZoomRange;

            if (minZoomRange > TimeSpan.Zero)
            {
                return minZoomRange;
            }

            DateTime start = item.PeriodStart;
            DateTime end = item.PeriodEnd;
            double width = item.ActualWidth;

            var range = (end - start).Ticks;
            long minZoomRangewithLimiterConsidered = Convert.ToInt64(range * width / TimeBarBase.VirtualWidthLimit);
            
            if (minZoomRange.Ticks < minZoomRangewithLimiterConsidered)
            {
                return new TimeSpan(minZoomRangewithLimiterConsidered);
            }
            return minZoomRange;
        }

        /// <summary>
        /// The period end is bounded against the current PeriodStart by the CoerceRightBound
        /// extension.
        /// </summary>
        private static object CoercePeriodEnd(DependencyObject sender, object desiredPeriodEnd)
        {
            TimeBarBase item = sender as TimeBarBase;
            DateTime periodStart = item.PeriodStart;
            DateTime value = (DateTime)desiredPeriodEnd;

            return value.CoerceRightBound(periodStart);
        }

        /// <summary>
        /// The raw request is cached in desiredVisiblePeriod before any clamping, so the Start and
        /// End coercions can pair a new bound with the other bound as the caller asked, not as
        /// clamped.
        /// </summary>
        private static object CoerceVisiblePeriod(DependencyObject sender, object desiredVisiblePeriod)
        {
            TimeBarBase item = sender as TimeBarBase;
            DateTime periodStart = item.PeriodStart;
            DateTime periodEnd = item.PeriodEnd;
            TimeSpan minZoomRange = item.ActualMinZoomRange;

            var value = (SelectionRange<DateTime>)desiredVisiblePeriod;
            item.desiredVisiblePeriod = value;

            // A zero-length request, such as both bounds left at the same value, shows the whole
            // period.
            if (value.End - value.Start == TimeSpan.Zero)
            {
                return new SelectionRange<DateTime>(periodStart, periodEnd);
            }

            // Clamping into the period and to the minimum span is done by the CoerceRightToBounds
            // extension. The two checks below only decide which of its bounds to keep.
            var coercedValue = value.CoerceRightToBounds(periodStart, periodEnd, minZoomRange, TimeSpan.Zero);
            // An end left at DateTime.MinValue means only the start was given, so the window runs
            // from the clamped start to PeriodEnd.
            if (value.End == DateTime.MinValue)
            {
                return new SelectionRange<DateTime>(coercedValue.Start, periodEnd);
            }

            // Likewise, a start left at DateTime.MinValue means only the end was given, so the
            // window begins at PeriodStart.
            if (value.Start == DateTime.MinValue)
            {
                return new SelectionRange<DateTime>(periodStart, coercedValue.End);
            }

            // This is a last minute protection when coercions are around visible period.
            if (coercedValue.End - coercedValue.Start == TimeSpan.Zero)
            {
                // If clamping collapsed the range to zero length, the whole period is used instead
                // of an empty window.
                return new SelectionRange<DateTime>(periodStart, periodEnd);
            }
            return coercedValue;
        }

        /// <summary>
        /// A direct assignment that differs from the cached end is turned into a new VisiblePeriod
        /// made of the cached start and this end. The flag keeps VisiblePeriod's callback from
        /// coercing End again inside this coercion. For example, with a cached request of hour 2 to
        /// hour 5 and an assigned end at hour 8, VisiblePeriod becomes (2, 8) before clamping.
        /// </summary>
        private static object CoerceVisiblePeriodEnd(DependencyObject sender, object desiredVisiblePeriodEnd)
        {
            TimeBarBase item = sender as TimeBarBase;
            var value = (DateTime)desiredVisiblePeriodEnd;

            if (!item.isCoercingVisiblePeriod && item.desiredVisiblePeriod.End != value)
            {
                item.isCoercingVisiblePeriodEnd = true;

                item.VisiblePeriod = new SelectionRange<DateTime>(item.desiredVisiblePeriod.Start, value);

                item.isCoercingVisiblePeriodEnd = false;
            }

            // Allow the value in VisiblePeriod to propagate.
            // Particularly the VisiblePeriod value might be different from the value the user tries to set.
            return item.VisiblePeriod.End;
        }

        /// <summary>
        /// Mirror of CoerceVisiblePeriodEnd. A new start is paired with the cached end and sent
        /// through VisiblePeriod, and VisiblePeriod.Start is returned.
        /// </summary>
        private static object CoerceVisiblePeriodStart(DependencyObject sender, object desiredVisiblePeriodStart)
        {
            TimeBarBase item = sender as TimeBarBase;
            var value = (DateTime)desiredVisiblePeriodStart;

            if (!item.isCoercingVisiblePeriod && item.desiredVisiblePeriod.Start != value)
            {
                item.isCoercingVisiblePeriodStart = true;

                item.VisiblePeriod = new SelectionRange<DateTime>(value, item.desiredVisiblePeriod.End);

                item.isCoercingVisiblePeriodStart = false;
            }

            return item.VisiblePeriod.Start;
        }

        private static void OnActualMinZoomRangePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = sender as TimeBarBase;
            var slider = item.Slider;

            if (slider != null)
            {
                // The slider uses double tick values, so its minimum selection span is given in
                // ticks.
                slider.MinimumRangeSpan = item.ActualMinZoomRange.Ticks;
            }

            // A larger minimum can make the current window too short, so VisiblePeriod is clamped
            // again.
            item.CoerceValue(VisiblePeriodProperty);
        }

        private static void OnMinZoomRangePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = sender as TimeBarBase;
            // Assigning ActualMinZoomRange runs its coercion, which replaces a zero or negative
            // value with the width-derived minimum.
            item.ActualMinZoomRange = item.MinZoomRange;
        }

        private static void OnActualVisiblePeriodRangeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            // The static callbacks from here on only cast the sender and forward to instance
            // methods, which subclasses can override where they are virtual.
            item.OnActualVisiblePeriodRangeChanged();
        }

        private static void OnPeriodEndPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            item.OnPeriodEndPropertyChanged();
        }

        private static void OnPeriodStartPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            item.OnPeriodStartPropertyChanged();
        }

        private static void OnVisiblePeriodPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;

            // The new value is read from the property, which already holds the coerced value.
            var newVisiblePeriod = item.VisiblePeriod;
            var oldVisiblePeriod = (SelectionRange<DateTime>)e.OldValue;

            // Set for the whole push, so the Start and End coercions skip writing back and the
            // slider's SelectionChanged handler returns early.
            item.isCoercingVisiblePeriod = true;

            // The order of the End and Start updates keeps Start no later than End at each step.
            // For example, moving from (2, 5) to (8, 10) updates End first, giving (2, 10) and
            // then (8, 10); updating Start first would pass through (8, 5). When the new start
            // does not pass the old end, Start goes first.
            if (newVisiblePeriod.Start > oldVisiblePeriod.End && !item.isCoercingVisiblePeriodEnd)
            {
                item.CoerceValue(VisiblePeriodEndProperty);
            }

            if (!item.isCoercingVisiblePeriodStart)
            {
                item.CoerceValue(VisiblePeriodStartProperty);
            }

            if (newVisiblePeriod.Start <= oldVisiblePeriod.End && !item.isCoercingVisiblePeriodEnd)
            {
                item.CoerceValue(VisiblePeriodEndProperty);
            }

            if (item.Slider != null)
            {
                // Setting the selection raises SelectionChanged, which updates
                // ActualVisiblePeriodRange.
                item.Slider.Selection = new SelectionRange<double>(newVisiblePeriod.Start.Ticks, newVisiblePeriod.End.Ticks);
            }
            else
            {
                // With no slider, nothing else would update the actual range, so it is copied
                // here.
                item.ActualVisiblePeriodRange = newVisiblePeriod;
            }

            item.isCoercingVisiblePeriod = false;
            // Marks VisiblePeriodChanged as pending. ResumeVisibleRangeNotifications or
            // EndVisiblePeriodInit raises it later.
            item.isVisibleRangeDirty = true;
        }

        private static void OnVisiblePeriodEndPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnVisiblePeriodStartPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCurrentGroupIntervalPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = sender as TimeBarBase;
            var oldInterval = e.OldValue as IntervalBase;
            var newInterval = e.NewValue as IntervalBase;
            // Both values go through as casts, so a null on either side is passed on unchanged.
            item.OnGroupIntervalChanged(oldInterval, newInterval);
        }

        private static void OnCurrentItemIntervalPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = sender as TimeBarBase;
            var oldInterval = e.OldValue as IntervalBase;
            var newInterval = e.NewValue as IntervalBase;
            item.OnItemIntervalChanged(oldInterval, newInterval);
        }

        private static void OnSpecialSlotsGeneratorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = sender as TimeBarBase;
            item.OnSpecialSlotsGeneratorChanged();
        }

        private static void RegisterCommands()
        {
            // Each expand command is bound with its own can-execute handler; all three handlers
            // apply the same ScrollMode check.
            RegisterCommand(RadTimeBarCommands.ExpandVisiblePeriod, OnExpandVisiblePeriodExecuted, OnQueryExpandVisiblePeriodCanExecute);
            RegisterCommand(RadTimeBarCommands.ExpandVisiblePeriodToStart, OnExpandVisiblePeriodToStartExecuted, OnQueryExpandVisiblePeriodToStartCanExecute);
            RegisterCommand(RadTimeBarCommands.ExpandVisiblePeriodToEnd, OnExpandVisiblePeriodToEndExecuted, OnQueryExpandVisiblePeriodToEndCanExecute);
        }

        private static void OnQueryExpandVisiblePeriodCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            // A sender that is not a TimeBarBase, or any ScrollMode other than ScrollAndZoom,
            // disables the command.
            e.CanExecute = item != null && item.ScrollMode == ScrollMode.ScrollAndZoom;
        }

        private static void OnQueryExpandVisiblePeriodToStartCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            e.CanExecute = item != null && item.ScrollMode == ScrollMode.ScrollAndZoom;
        }

        private static void OnQueryExpandVisiblePeriodToEndCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            e.CanExecute = item != null && item.ScrollMode == ScrollMode.ScrollAndZoom;
        }

        private static void OnExpandVisiblePeriodExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            if (item != null)
            {
                // Shows the whole period. The bounds still pass through VisiblePeriod coercion,
                // and VisiblePeriodChanged is raised only when a later resume or initialization
                // end finds the range dirty.
                item.SetVisiblePeriod(item.PeriodStart, item.PeriodEnd);
            }
        }

        private static void OnExpandVisiblePeriodToStartExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            if (item != null)
            {
                // Keeps the current end and moves the start back to PeriodStart.
                item.SetVisiblePeriod(item.PeriodStart, item.VisiblePeriodEnd);
            }
        }

        private static void OnExpandVisiblePeriodToEndExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TimeBarBase item = sender as TimeBarBase;
            if (item != null)
            {
                // Keeps the current start and moves the end out to PeriodEnd.
                item.SetVisiblePeriod(item.VisiblePeriodStart, item.PeriodEnd);
            }
        }

        /// <summary>
        /// Splits twice the step between the two ends in proportion to the pointer fraction. For
        /// example, a one-hour step at 0.25 gives a 2-hour total: 30 minutes on the left and 90
        /// minutes on the right. Zooming in by these amounts leaves the time under the pointer in
        /// place, because s + 0.25R equals (s + 30 min) + 0.25(R − 2 h). Any step of zero or less
        /// throws ArgumentException.
        /// </summary>
        private static void CalculateLeftRightStep(TimeSpan step, double centerOffsetPercentage, out TimeSpan leftStep, out TimeSpan rightStep)
        {
            if (step <= TimeSpan.Zero)
            {
                throw new ArgumentException("step should be largen than Zero");
            }

            var stepDuration = step.Ticks * 2;
            var leftStepDuration = Convert.ToInt64(stepDuration * centerOffsetPercentage);
            var rightStepDuration = stepDuration - leftStepDuration;

            leftStep = TimeSpan.FromTicks(leftStepDuration);
            rightStep = TimeSpan.FromTicks(rightStepDuration);
        }

        private void IntervalsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Before initialization, EndControlInit builds the descriptors once, so earlier edits
            // are ignored here.
            if (!this.IsInitialized)
            {
                return;
            }

            this.IntervalGroups = new RadObservableCollection<PeriodSpan>();
            this.IntervalItems = new RadObservableCollection<PeriodSpan>();

            this.SynchronizeIntervalDescriptors();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ActualMinZoomRange depends on ActualWidth. Recoercing it also re-clamps
            // VisiblePeriod through its change callback when the value moves.
            this.CoerceValue(ActualMinZoomRangeProperty);
        }

        private void OnSliderDragStarted(object sender, RadDragStartedEventArgs e)
        {
            this.IsDragging = true;
            // Suspending lets the slider move freely during the drag; only
            // ActualVisiblePeriodRange follows it.
            this.SuspendVisibleRangeNotifications();
        }

        private void OnSliderDragCompleted(object sender, RadDragCompletedEventArgs e)
        {
            this.IsDragging = false;
            // On resume, the final dragged range is applied to VisiblePeriod and
            // VisiblePeriodChanged is raised once, if anything changed.
            this.ResumeVisibleRangeNotifications();
        }
        private void OnViewChanged(object sender, EventArgs e)
        {
            // The item descriptor supplies the period items, the current item interval and the
            // SmallChange step used by wheel zoom and scroll.
            if (this.ViewManager.CurrentItemDescriptor != null)
            {
                this.IntervalItems = this.ViewManager.CurrentItemDescriptor.Periods;
                this.CurrentItemInterval = this.ViewManager.CurrentItemDescriptor.Interval;

                this.SmallChange = this.ViewManager.CurrentItemDescriptor.Interval.MinimumPeriodLength;
            }
            else if (this.IntervalDescriptors.Count == 0)
            {
                this.CurrentItemInterval = null;
                this.IntervalItems = new RadObservableCollection<PeriodSpan>();
            }

            // The group descriptor supplies the groups, the current group interval and
            // LargeChange. Without one, the group side is always cleared.
            if (this.ViewManager.CurrentGroupDescriptor != null)
            {
                this.IntervalGroups = this.ViewManager.CurrentGroupDescriptor.Periods;
                this.CurrentGroupInterval = this.ViewManager.CurrentGroupDescriptor.Interval;

                this.LargeChange = this.ViewManager.CurrentGroupDescriptor.Interval.MinimumPeriodLength;
            }
            else
            {
                this.CurrentGroupInterval = null;
                this.IntervalGroups = new RadObservableCollection<PeriodSpan>();
            }
        }

        private void UpdateVisibleRange()
        {
            // Replays the range last reported by the slider, or by VisiblePeriod when there is no
            // slider, into VisiblePeriod.
            this.UpdateVisibleRange(this.ActualVisiblePeriodRange);
        }

        private void UpdateVisibleRange(SelectionRange<DateTime> visiblePeriod)
        {
            // The range passes through VisiblePeriod coercion before the event is raised, so
            // handlers see the clamped value.
            this.SetVisiblePeriod(visiblePeriod);
            this.OnVisiblePeriodChanged();
        }

        private void ZoomIn(double centerOffsetPercentage)
        {
            // Works from the slider's actual range, not VisiblePeriod, so a pending drag position
            // is taken into account.
            var end = this.ActualVisiblePeriodRange.End;
            var start = this.ActualVisiblePeriodRange.Start;
            var minRangeTimeSpan = this.ActualMinZoomRange;

            // Already at the minimum span, so there is nothing to zoom. Spans that are shorter but
            // not equal carry on to the checks below.
            if (end - start == minRangeTimeSpan)
            {
                return;
            }

            TimeSpan leftStep;
            TimeSpan rightStep;
            CalculateLeftRightStep(this.SmallChange, centerOffsetPercentage, out leftStep, out rightStep);

            var newStart = start.Add(leftStep);
            var newEnd = end.Subtract(rightStep);

            // A full step would undershoot the minimum, so half of the excess is used as the step
            // instead. For example, with a 10 h range, a 9 h minimum and a 1 h SmallChange, the
            // full step gives 8 h. The step becomes 30 minutes, the total trim is 1 h, and the
            // result is exactly 9 h.
            if (newEnd - newStart < minRangeTimeSpan)
            {
                // we need to calculate left and right small change, because the range will otherwise be incorrect
                var stepTimeSpan = TimeSpan.FromTicks(((end - start) - minRangeTimeSpan).Ticks / 2);
                // No excess over the minimum is left, so no zoom is possible.
                if (stepTimeSpan <= TimeSpan.Zero)
                {
                    return;
                }

                CalculateLeftRightStep(stepTimeSpan, centerOffsetPercentage, out leftStep, out rightStep);

                newStart = start.Add(leftStep);
                newEnd = end.Subtract(rightStep);

                // Tick rounding in the split can still leave the span just under the minimum; in
                // that case the zoom is skipped.
                if (newEnd - newStart < minRangeTimeSpan)
                {
                    return;
                }
            }

            // Suspending around the change makes the slider's echo only mark the range dirty. The
            // resume then applies ActualVisiblePeriodRange and raises VisiblePeriodChanged once.
            this.SuspendVisibleRangeNotifications();
            this.SetVisiblePeriod(newStart, newEnd);
            this.ResumeVisibleRangeNotifications();
        }

        private void ZoomOut(double centerOffsetPercentage)
        {
            TimeSpan leftStep;
            TimeSpan rightStep;

            // The same pointer-weighted split as ZoomIn, applied outward. No bound is checked
            // here; VisiblePeriod coercion clamps the result to the period.
            CalculateLeftRightStep(this.SmallChange, centerOffsetPercentage, out leftStep, out rightStep);

            var start = this.ActualVisiblePeriodRange.Start.Subtract(leftStep);
            var end = this.ActualVisiblePeriodRange.End.Add(rightStep);

            this.SuspendVisibleRangeNotifications();
            this.SetVisiblePeriod(start, end);
            this.ResumeVisibleRangeNotifications();
        }

        private void ScrollLeft()
        {
            var step = this.SmallChange;
            var visiblePeriodDuration = this.VisiblePeriodEnd - this.VisiblePeriodStart;

            // The start moves earlier by SmallChange and is clamped into the period, and the
            // duration is kept. For example, with a window of hour 1 to hour 5 and a 2-hour step,
            // the start clamps to hour 0 and the end becomes hour 4.
            var newVisiblePeriodStart = this.VisiblePeriodStart.Subtract(step).CoerceToBounds(this.PeriodStart, this.PeriodEnd);
            var newVisiblePeriodEnd = newVisiblePeriodStart.Add(visiblePeriodDuration);

            this.SuspendVisibleRangeNotifications();
            this.SetVisiblePeriod(newVisiblePeriodStart, newVisiblePeriodEnd);
            this.ResumeVisibleRangeNotifications();
        }

        private void ScrollRight()
        {
            var step = this.SmallChange;
            var visiblePeriodDuration = this.VisiblePeriodEnd - this.VisiblePeriodStart;

            // Mirror of ScrollLeft: the end moves later by SmallChange and is clamped into the
            // period, and the start is placed one duration before it.
            var newVisiblePeriodEnd = this.VisiblePeriodEnd.Add(step).CoerceToBounds(this.PeriodStart, this.PeriodEnd);
            var newVisiblePeriodStart = newVisiblePeriodEnd.Subtract(visiblePeriodDuration);

            this.SuspendVisibleRangeNotifications();
            this.SetVisiblePeriod(newVisiblePeriodStart, newVisiblePeriodEnd);
            this.ResumeVisibleRangeNotifications();
        }

        private void OnSpecialSlotsGeneratorChanged()
        {
            if (this.SpecialSlotsGenerator == null)
            {
                // Removing the generator clears the slots with an empty collection rather than
                // leaving stale ones.
                this.SpecialSlots = new RadObservableCollection<PeriodSpan>();
            }
            else
            {
                this.UpdateSpecialSlots();
            }
        }

        private void UpdateSpecialSlots()
        {
            // With no generator the existing slots stay as they are. Otherwise they are
            // regenerated for the slider's actual range, so they follow drags live.
            if (this.SpecialSlotsGenerator != null)
            {
                this.SpecialSlots = this.SpecialSlotsGenerator.GetRanges(this.ActualVisiblePeriodRange);
            }
        }
    }
}
