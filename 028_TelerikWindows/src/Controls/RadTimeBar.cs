/*
 * Implements a time bar control whose main state is a selected date range kept inside the period
 * and bounded by minimum and maximum selection lengths. Selection is the master value:
 * SelectionStart and SelectionEnd are coerced to mirror it, and setting either edge rebuilds
 * Selection from the last requested range. A set of re-entrancy flags stops these three coercions
 * from looping. Property changes also copy the period and visible period into virtualizing
 * content, toggle the edge indicators, and defer SelectionChanged until initialization ends. Four
 * routed commands snap the selection to group-interval boundaries or scroll the visible period to
 * show the selection.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a control for navigating items through selection.
    /// </summary>
    [TemplatePart(Name = RadTimeBar.SelectionThumbPartName, Type = typeof(SelectionThumb))]
    [TemplatePart(Name = "PART_GroupContainer", Type = typeof(GroupContainer))]
    [StyleTypedProperty(Property = "SelectionVisibilityIndicatorStyle", StyleTargetType = typeof(SelectionVisibilityIndicator))]    
    [TelerikToolboxCategory("Visualization")]
    [TemplatePart(Name = "PART_ItemContainer", Type = typeof(ItemContainer))]
    [StyleTypedProperty(Property = "SelectionThumbStyle", StyleTargetType = typeof(SelectionThumb))]
    public class RadTimeBar : TimeBarBase, IRangeSelector<DateTime>
    {
        /// <summary>
        /// Identifies the SelectionChanged event.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTimeBar));

        /// <summary>
        /// Identifies the HoveredPeriodChanged event.
        /// </summary>
        public static readonly RoutedEvent HoveredPeriodChangedEvent = EventManager.RegisterRoutedEvent("HoveredPeriodChanged", RoutingStrategy.Bubble, typeof(EventHandler<HoveredPeriodEventArgs>), typeof(RadTimeBar));

        /// <summary>
        /// Identifies the HoveredPeriod dependency property.
        /// </summary>
        public static readonly DependencyProperty HoveredPeriodProperty =
            DependencyProperty.Register(
                "HoveredPeriod",
                typeof(SelectionRange<DateTime>?),
                typeof(RadTimeBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the ActualSelectionStart dependency property.
        /// </summary>
        public static readonly DependencyProperty ActualSelectionStartProperty =
            DependencyProperty.Register(
                "ActualSelectionStart",
                typeof(DateTime),
                typeof(RadTimeBar),
                new PropertyMetadata(OnActualSelectionPropertyChanged));

        /// <summary>
        /// Identifies the ActualSelectionEnd dependency property.
        /// </summary>
        public static readonly DependencyProperty ActualSelectionEndProperty =
            DependencyProperty.Register(
                "ActualSelectionEnd",
                typeof(DateTime),
                typeof(RadTimeBar),
                new PropertyMetadata(OnActualSelectionPropertyChanged));

        /// <summary>
        /// Identifies the Selection dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty = DependencyPropertyExtensions.Register(
            "Selection",
            typeof(SelectionRange<DateTime>),
            typeof(RadTimeBar),
            new FrameworkPropertyMetadata(default(SelectionRange<DateTime>), OnSelectionPropertyChanged, CoerceSelection));

        /// <summary>
        /// Identifies the SelectionEnd dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionEndProperty = DependencyPropertyExtensions.Register(
            "SelectionEnd",
            typeof(DateTime),
            typeof(RadTimeBar),
            new FrameworkPropertyMetadata(DateTime.MinValue, OnSelectionEndPropertyChanged, CoerceSelectionEnd));

        /// <summary>
        /// Identifies the SelectionStart dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionStartProperty = DependencyPropertyExtensions.Register(
            "SelectionStart",
            typeof(DateTime),
            typeof(RadTimeBar),
            new FrameworkPropertyMetadata(DateTime.MinValue, OnSelectionStartPropertyChanged, CoerceSelectionStart));

        /// <summary>
        /// Identifies the MinSelectionRange dependency property.
        /// </summary>
        public static readonly DependencyProperty MinSelectionRangeProperty = DependencyPropertyExtensions.Register(
            "MinSelectionRange",
            typeof(TimeSpan),
            typeof(RadTimeBar),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnMinSelectionPropertyChanged, CoerceMinSelectionRange));

        /// <summary>
        /// Identifies the MaxSelectionRange dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxSelectionRangeProperty = DependencyPropertyExtensions.Register(
            "MaxSelectionRange",
            typeof(TimeSpan),
            typeof(RadTimeBar),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnMaxSelectionPropertyChanged, CoerceMaxSelectionRange));

        /// <summary>
        /// Identifies the SelectionTitleFormatString dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionTitleFormatStringProperty =
            DependencyProperty.Register(
                "SelectionTitleFormatString",
                typeof(string),
                typeof(RadTimeBar),
                new PropertyMetadata("{0:d} - {1:d}"));

        /// <summary>
        /// Name of the template part looked up in OnApplyTemplate to find the selection thumb.
        /// </summary>
        private const string SelectionThumbPartName = "PART_SelectionThumb";

        /// <summary>
        /// Identifies the SelectionThumbStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionThumbStyleProperty =
            DependencyProperty.Register(
                "SelectionThumbStyle",
                typeof(Style),
                typeof(RadTimeBar),
                new PropertyMetadata());

        /// <summary>
        /// Identifies the SelectionVisibilityIndicatorStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionVisibilityIndicatorStyleProperty =
            DependencyProperty.Register(
                "SelectionVisibilityIndicatorStyle",
                typeof(Style),
                typeof(RadTimeBar),
                new PropertyMetadata());

        /// <summary>
        /// Identifies the IsSnapToIntervalEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSnapToIntervalEnabledProperty =
            DependencyProperty.Register(
                "IsSnapToIntervalEnabled",
                typeof(bool),
                typeof(RadTimeBar),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the EnableSparklineVirtualization dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableSparklineVirtualizationProperty = DependencyPropertyExtensions.Register(
            "EnableSparklineVirtualization",
            typeof(bool),
            typeof(RadTimeBar),
            new PropertyMetadata(true, OnEnableSparklineVirtualizationChanged));

        /// <summary>
        /// Registered read-only, so only this class can change the value through the key; the
        /// public identifier is taken from this key in the static constructor.
        /// </summary>
        private static readonly DependencyPropertyKey LeftSelectionIndicatorVisibilityPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly(
                "LeftSelectionIndicatorVisibility",
                typeof(Visibility),
                typeof(RadTimeBar),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Read-only counterpart of the left key, set from UpdateSelectionIndicatorsVisibility.
        /// </summary>
        private static readonly DependencyPropertyKey RightSelectionIndicatorVisibilityPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly(
                "RightSelectionIndicatorVisibility",
                typeof(Visibility),
                typeof(RadTimeBar),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Identifies the LeftSelectionIndicatorVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty LeftSelectionIndicatorVisibilityProperty;

        /// <summary>
        /// Identifies the RightSelectionIndicatorVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty RightSelectionIndicatorVisibilityProperty;

        /// <summary>
        /// Set when Selection changes before the control is initialized, so that EndSelectionInit
        /// raises SelectionChanged once later.
        /// </summary>
        private bool isSelectionDirty;
        /// <summary>
        /// True while CoerceSelectionStart is writing Selection; CoerceSelection and
        /// OnSelectionPropertyChanged read it to know the start edge is the one being changed.
        /// </summary>
        private bool isCoercingSelectionStart;
        /// <summary>
        /// True while CoerceSelectionEnd is writing Selection; it makes CoerceSelection use
        /// CoerceLeftToBounds and stops OnSelectionPropertyChanged from re-coercing SelectionEnd.
        /// </summary>
        private bool isCoercingSelectionEnd;
        /// <summary>
        /// True while Selection itself is being pushed into SelectionStart and SelectionEnd; the
        /// edge coercions then only read Selection and do not write it back.
        /// </summary>
        private bool isCoercingSelection;
        private SelectionThumb selectionThumb;
        private ISupportsDateTimeVirtualization virtualizedChild;
        /// <summary>
        /// Last Selection value requested before coercion, recorded by CoerceSelection; a
        /// single-edge change is combined with the other edge of this value, not of the coerced
        /// one.
        /// </summary>
        private SelectionRange<DateTime> desiredSelection;
        #region Static members

        /// <summary>
        /// Runs once per type: sets the default style key, exposes the read-only properties from
        /// their keys, and hooks the routed command handlers.
        /// </summary>
        static RadTimeBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTimeBar), new FrameworkPropertyMetadata(typeof(RadTimeBar)));

            // The public read-only identifiers must come from the keys; they are assigned here
            // because the key fields are initialized before this constructor runs.
            LeftSelectionIndicatorVisibilityProperty = LeftSelectionIndicatorVisibilityPropertyKey.DependencyProperty;
            RightSelectionIndicatorVisibilityProperty = RightSelectionIndicatorVisibilityPropertyKey.DependencyProperty;

            RegisterCommands();
        }
        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the RadTimeBar class.
        /// </summary>
        public RadTimeBar()
        {
        }
        #endregion

        #region Public events

        /// <summary>
        /// Occurs when the Selection changes.
        /// </summary>
        [Description("Occurs when the Selection changes.")]
        public event RadRoutedEventHandler SelectionChanged
        {
            // Handlers are stored on the element's routed-event store, not in a delegate field;
            // the lock serializes add and remove calls made on this instance.
            add
            {
                lock (this)
                {
                    this.AddHandler(SelectionChangedEvent, value);
                }
            }

            remove
            {
                lock (this)
                {
                    this.RemoveHandler(SelectionChangedEvent, value);
                }
            }
        }

        /// <summary>
        /// Occurs when the HoveredPeriod changes.
        /// </summary>
        [Description("Occurs when the HoveredPeriod changes.")]
        public event EventHandler<HoveredPeriodEventArgs> HoveredPeriodChanged
        {
            // Same pattern as SelectionChanged: the handler is kept by the routed-event system
            // under HoveredPeriodChangedEvent.
            add
            {
                lock (this)
                {
                    this.AddHandler(HoveredPeriodChangedEvent, value);
                }
            }

            remove
            {
                lock (this)
                {
                    this.RemoveHandler(HoveredPeriodChangedEvent, value);
                }
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets the hovered period in the RadTimeBar.
        /// </summary>
        [Description("Gets the hovered period in the RadTimeBar.")]
        public SelectionRange<DateTime>? HoveredPeriod
        {
            // Nullable: null means no period is under the pointer.
            get
            {
                return (SelectionRange<DateTime>?)this.GetValue(HoveredPeriodProperty);
            }

            // Private so that changes go through ChangeHoveredPeriod, which also raises the event.
            private set
            {
                this.SetValue(HoveredPeriodProperty, value);
            }
        }

        /// <summary>
        /// Gets the actual SelectionStart. The default value is DateTime.MinValue.
        /// </summary>
        [Browsable(false)]
        [Description("Gets the actual SelectionStart. The default value is DateTime.MinValue.")]
        public DateTime ActualSelectionStart
        {
            // Written only by OnSelectionPropertyChanged from the coerced Selection; its change
            // callback refreshes the edge indicators.
            get
            {
                return (DateTime)this.GetValue(ActualSelectionStartProperty);
            }

            private set
            {
                this.SetValue(ActualSelectionStartProperty, value);
            }
        }

        /// <summary>
        /// Gets the actual SelectionEnd. The default value is DateTime.MinValue.
        /// </summary>
        [Browsable(false)]
        [Description("Gets the actual SelectionEnd. The default value is DateTime.MinValue.")]
        public DateTime ActualSelectionEnd
        {
            // Mirrors the end of the coerced Selection; compared against the visible period end to
            // show the right indicator.
            get
            {
                return (DateTime)this.GetValue(ActualSelectionEndProperty);
            }

            private set
            {
                this.SetValue(ActualSelectionEndProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected period in the RadTimeBar.
        /// </summary>
        [Category("Period")]
        [Description("Gets or sets the selected period in the RadTimeBar.")]
        public SelectionRange<DateTime> Selection
        {
            // Master selection value; the coerce callback limits it to the period and the min and
            // max lengths, and the change callback updates SelectionStart, SelectionEnd and the
            // actual values.
            get
            {
                return (SelectionRange<DateTime>)this.GetValue(SelectionProperty);
            }

            set
            {
                this.SetValue(SelectionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the end of the selected period.
        /// </summary>
        [Description("Gets or sets the end of the selected period.")]
        [TypeConverter(typeof(DateTimeTypeConverter))]
        [Category("Period")]
        public DateTime SelectionEnd
        {
            // Reads the coerced end; CoerceSelectionEnd always returns Selection.End, so this
            // never differs from Selection.End after coercion.
            get
            {
                return (DateTime)this.GetValue(SelectionEndProperty);
            }

            // Setting this alone changes Selection to the requested start plus this end, then
            // takes its coerced end.
            set
            {
                this.SetValue(SelectionEndProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the start of the selected period.
        /// </summary>
        [TypeConverter(typeof(DateTimeTypeConverter))]
        [Category("Period")]
        [Description("Gets or sets the start of the selected period.")]
        public DateTime SelectionStart
        {
            // Reads the coerced start, which CoerceSelectionStart takes from Selection.Start.
            get
            {
                return (DateTime)this.GetValue(SelectionStartProperty);
            }

            // Setting this alone changes Selection to this start plus the last requested end.
            set
            {
                this.SetValue(SelectionStartProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum possible Selection of the RadTimeBar.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets the minimum possible Selection of the RadTimeBar.")]
        public TimeSpan MinSelectionRange
        {
            // Coerced into the period bounds and capped by a positive MaxSelectionRange; a change
            // re-coerces the max value and Selection.
            get
            {
                return (TimeSpan)this.GetValue(MinSelectionRangeProperty);
            }

            set
            {
                this.SetValue(MinSelectionRangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum possible Selection of the RadTimeBar.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets the maximum possible Selection of the RadTimeBar.")]
        public TimeSpan MaxSelectionRange
        {
            // TimeSpan.Zero here turns off the cross-check against MinSelectionRange in both
            // coerce callbacks.
            get
            {
                return (TimeSpan)this.GetValue(MaxSelectionRangeProperty);
            }

            set
            {
                this.SetValue(MaxSelectionRangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the format string for the selection title.
        /// </summary>
        [Description("Gets or sets the format string for the selection title.")]
        [Category("Appearance")]
        public string SelectionTitleFormatString
        {
            get
            {
                return (string)this.GetValue(SelectionTitleFormatStringProperty);
            }

            set
            {
                this.SetValue(SelectionTitleFormatStringProperty, value);
            }
        }

        /// <summary>
        /// Gets the Visibility of the left SelectionVisibilityIndicator.
        /// </summary>
        [Description("Gets the Visibility of the left SelectionVisibilityIndicator.")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Visibility LeftSelectionIndicatorVisibility
        {
            // Visible only when the selection starts before the visible period.
            get
            {
                return (Visibility)this.GetValue(LeftSelectionIndicatorVisibilityProperty);
            }

            private set
            {
                this.SetValue(LeftSelectionIndicatorVisibilityPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the Style of the SelectionThumb.
        /// </summary>
        [Description("Gets or sets the Style of the SelectionThumb.")]
        public Style SelectionThumbStyle
        {
            get
            {
                return (Style)this.GetValue(SelectionThumbStyleProperty);
            }

            set
            {
                this.SetValue(SelectionThumbStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Style of both SelectionVisibilityIndicators.
        /// </summary>
        [Description("Gets or sets the Style of both SelectionVisibilityIndicators.")]
        public Style SelectionVisibilityIndicatorStyle
        {
            get
            {
                return (Style)this.GetValue(SelectionVisibilityIndicatorStyleProperty);
            }

            set
            {
                this.SetValue(SelectionVisibilityIndicatorStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets the Visibility of the right SelectionVisibilityIndicator.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Description("Gets the Visibility of the right SelectionVisibilityIndicator.")]
        public Visibility RightSelectionIndicatorVisibility
        {
            // Visible only when the selection ends after the visible period.
            get
            {
                return (Visibility)this.GetValue(RightSelectionIndicatorVisibilityProperty);
            }

            private set
            {
                this.SetValue(RightSelectionIndicatorVisibilityPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether snapping to intervals is enabled.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets a value that indicates whether snapping to intervals is enabled.")]
        public bool IsSnapToIntervalEnabled
        {
            get
            {
                return (bool)this.GetValue(IsSnapToIntervalEnabledProperty);
            }

            set
            {
                this.SetValue(IsSnapToIntervalEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether data virtualization is enabled for the child sparkline.
        /// </summary>
        [Description("Gets or sets a value that indicates whether data virtualization is enabled for the child sparkline.")]
        [Category("Behavior")]
        public bool EnableSparklineVirtualization
        {
            get
            {
                return (bool)this.GetValue(EnableSparklineVirtualizationProperty);
            }

            set
            {
                this.SetValue(EnableSparklineVirtualizationProperty, value);
            }
        }

        /// <summary>
        /// Content that takes date virtualization; the time bar feeds it its period and visible
        /// period while EnableSparklineVirtualization is true.
        /// </summary>
        internal ISupportsDateTimeVirtualization VirtualizedChild
        {
            get
            {
                return this.virtualizedChild;
            }

            // Assigning a new child pushes the current period and visible period at once, so it
            // need not wait for the next period change.
            set
            {
                this.virtualizedChild = value;
              
                var supportsVirt = this.virtualizedChild;
                if (supportsVirt != null && this.EnableSparklineVirtualization)
                {
                    
                        supportsVirt.PeriodStart = this.PeriodStart;
                        supportsVirt.PeriodEnd = this.PeriodEnd;
                        supportsVirt.VisiblePeriod = this.ActualVisiblePeriodRange;
                }
            }
        }

        /// <summary>
        /// Wrapper for the template thumb; the setter moves the scroll handlers from the old thumb
        /// to the new one so a replaced thumb no longer drives this control.
        /// </summary>
        internal SelectionThumb SelectionThumb
        {
            get
            {
                return this.selectionThumb;
            }

            set
            {
                // Detaching first keeps a thumb from an earlier template from still suspending or
                // resuming notifications.
                if (this.selectionThumb != null)
                {
                    this.selectionThumb.ScrollStarted -= this.OnSelectionThumbScrollStarted;
                    this.selectionThumb.ScrollCompleted -= this.OnSelectionThumbScrollCompleted;
                }

                this.selectionThumb = value;

                if (this.selectionThumb != null)
                {
                    this.selectionThumb.ScrollStarted += this.OnSelectionThumbScrollStarted;
                    this.selectionThumb.ScrollCompleted += this.OnSelectionThumbScrollCompleted;
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or 
        /// internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. 
        /// In simplest terms, this means the method is called just before a UI element displays in an application. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as cast leaves the thumb null when the part is missing or of another type; the
            // setter then only detaches the old handlers.
            this.SelectionThumb = this.GetTemplateChild(SelectionThumbPartName) as SelectionThumb;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Finishes initialization in order: interval descriptors first, then the minimum zoom
        /// coercion, then the deferred SelectionChanged, then the deferred visible period work.
        /// </summary>
        internal override void EndControlInit()
        {
            this.SynchronizeIntervalDescriptors();

            this.CoerceValue(ActualMinZoomRangeProperty);
            this.EndSelectionInit();
            this.EndVisiblePeriodInit();
        }

        /// <summary>
        /// Raises HoveredPeriodChanged only on a real change; passing the same value twice raises
        /// nothing.
        /// </summary>
        internal void ChangeHoveredPeriod(SelectionRange<DateTime>? hoveredPeriod)
        {
            if (this.HoveredPeriod != hoveredPeriod)
            {
                this.HoveredPeriod = hoveredPeriod;
                this.OnHoveredPeriodChanged(hoveredPeriod);
            }
        }

        /// <summary>
        /// After the base work, the edge indicators are rechecked against the new visible range and
        /// the range is passed to virtualizing content.
        /// </summary>
        internal override void OnActualVisiblePeriodRangeChanged()
        {
            base.OnActualVisiblePeriodRangeChanged();

            this.UpdateSelectionIndicatorsVisibility();
            var supportsVirt = this.VirtualizedChild;
            if (supportsVirt != null && this.EnableSparklineVirtualization)
            {
                supportsVirt.VisiblePeriod = this.ActualVisiblePeriodRange;
            }
        }

        /// <summary>
        /// Every value that depends on the period is re-coerced; Selection comes last because its
        /// coercion reads the freshly coerced MinSelectionRange and MaxSelectionRange.
        /// </summary>
        internal override void OnPeriodEndPropertyChanged()
        {
            this.CoerceValue(ActualMinZoomRangeProperty);
            this.CoerceValue(VisiblePeriodProperty);
            this.CoerceValue(MinSelectionRangeProperty);
            this.CoerceValue(MaxSelectionRangeProperty);
            this.CoerceValue(SelectionProperty);

            this.OnDurationChanged();

            var supportsVirt = this.VirtualizedChild;
            if (supportsVirt != null && this.EnableSparklineVirtualization)
            {
                supportsVirt.PeriodStart = this.PeriodStart;
                supportsVirt.PeriodEnd = this.PeriodEnd;
            }
        }

        /// <summary>
        /// PeriodEnd is coerced first because the later coercions read PeriodEnd, which may depend
        /// on the new start.
        /// </summary>
        internal override void OnPeriodStartPropertyChanged()
        {
            this.CoerceValue(PeriodEndProperty);

            this.CoerceValue(ActualMinZoomRangeProperty);
            this.CoerceValue(VisiblePeriodProperty);
            this.CoerceValue(MinSelectionRangeProperty);
            this.CoerceValue(MaxSelectionRangeProperty);
            this.CoerceValue(SelectionProperty);

            this.OnDurationChanged();

            var supportsVirt = this.VirtualizedChild;
            if (supportsVirt != null && this.EnableSparklineVirtualization)
            {
                supportsVirt.PeriodStart = this.PeriodStart;
                supportsVirt.PeriodEnd = this.PeriodEnd;
            }
        }

        /// <summary>
        /// Selection is set first; its change callback already updates both edges, and the two
        /// following writes run with isCoercingSelection set so the edge coercions only copy
        /// Selection back instead of rebuilding it.
        /// </summary>
        internal void SetSelection(SelectionRange<DateTime> selection)
        {
            this.Selection = selection;
            // Without this flag, a start differing from desiredSelection.Start would make
            // CoerceSelectionStart write Selection again.
            this.isCoercingSelection = true;
            this.SelectionStart = selection.Start;
            this.SelectionEnd = selection.End;
            this.isCoercingSelection = false;
        }

        /// <summary>
        /// Convenience overload used by the group-interval commands.
        /// </summary>
        internal void SetSelection(DateTime selectionStart, DateTime selectionEnd)
        {
            this.SetSelection(new SelectionRange<DateTime>(selectionStart, selectionEnd));
        }
        #endregion

        #region Overriden protected methods

        /// <summary>
        /// Raises the Initialized event. This method is invoked whenever IsInitialized is set to true internally.
        /// </summary>
        /// <param name="e">The RoutedEventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Registers the default style key with the StyleManager when initialization is
            // signaled.
            StyleManager.SetDefaultStyleKey(this, typeof(RadTimeBar));
        }

        /// <summary>
        /// Returns the class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to be used by the automation infrastructure.
        /// </summary>
        /// <returns>
        /// The <see cref="T:Telerik.Windows.Automation.Peers.RadTimeBarAutomationPeer"/> subclass to return.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadTimeBarAutomationPeer(this);
        }

        /// <summary>
        /// Content that draws only a part of the period (a sparkline) is joined to the time bar,
        /// which then hands it the period and the visible period.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // Content that does not take date virtualization clears VirtualizedChild, since the as
            // cast gives null.
            base.OnContentChanged(oldContent, newContent);
            var supportsVirt = newContent as ISupportsDateTimeVirtualization;
            if (supportsVirt != null)
            {
                // The owner is set before VirtualizedChild so the child knows its owner when it
                // receives the period values.
                supportsVirt.Owner = this;
            }

            this.VirtualizedChild = supportsVirt;
        }
        #endregion

        #region  Protected members

        /// <summary>
        /// Called when the Selection changes.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            // Raised without old or new values; handlers read Selection from the control.
            this.RaiseEvent(new RadRoutedEventArgs(SelectionChangedEvent));
        }

        /// <summary>
        /// Called when the HoveredPeriod changes.
        /// </summary>
        /// <param name="hoveredPeriod">The new value of the hovered period.</param>
        protected virtual void OnHoveredPeriodChanged(SelectionRange<DateTime>? hoveredPeriod)
        {
            this.RaiseEvent(new HoveredPeriodEventArgs(HoveredPeriodChangedEvent, hoveredPeriod));
        }
        #endregion

        #region Private members

        /// <summary>
        /// Records the requested value in desiredSelection and returns the selection limited by the
        /// period and the min and max lengths. When the change came from SelectionEnd it uses
        /// CoerceLeftToBounds, in every other case CoerceRightToBounds, so the bounding method
        /// depends on which edge was edited.
        /// </summary>
        private static object CoerceSelection(DependencyObject sender, object desiredSelection)
        {
            var timeBar = sender as RadTimeBar;
            var periodStart = timeBar.PeriodStart;
            var periodEnd = timeBar.PeriodEnd;
            var minSelection = timeBar.MinSelectionRange;
            var maxSelection = timeBar.MaxSelectionRange;
            var selection = (SelectionRange<DateTime>)desiredSelection;

            // Stored before coercion so a later single-edge change combines with what was asked
            // for, not with a clamped value.
            timeBar.desiredSelection = selection;

            if (timeBar.isCoercingSelectionEnd)
            {
                return selection.CoerceLeftToBounds(periodStart, periodEnd, minSelection, maxSelection);
            }

            return selection.CoerceRightToBounds(periodStart, periodEnd, minSelection, maxSelection);
        }

        /// <summary>
        /// When SelectionEnd is set on its own, builds a new Selection from the requested start and
        /// this end and assigns it, then returns the coerced Selection.End so both stay equal. If
        /// the requested end matches desiredSelection.End, nothing is written and the current
        /// Selection.End is returned.
        /// </summary>
        private static object CoerceSelectionEnd(DependencyObject sender, object desiredSelectionEnd)
        {
            var timeBar = sender as RadTimeBar;
            var desiredEnd = (DateTime)desiredSelectionEnd;

            if (!timeBar.isCoercingSelection && timeBar.desiredSelection.End != desiredEnd)
            {
                // Flag tells CoerceSelection which bounding method to use and keeps
                // OnSelectionPropertyChanged from coercing SelectionEnd while this coercion is
                // still running.
                timeBar.isCoercingSelectionEnd = true;
                timeBar.Selection = new SelectionRange<DateTime>(timeBar.desiredSelection.Start, desiredEnd);
                timeBar.isCoercingSelectionEnd = false;
            }

            return timeBar.Selection.End;
        }

        /// <summary>
        /// Mirror of CoerceSelectionEnd for the start edge: a direct change rebuilds Selection with
        /// the last requested end, and the returned value is always the coerced Selection.Start.
        /// </summary>
        private static object CoerceSelectionStart(DependencyObject sender, object desiredSelectionStart)
        {
            var timeBar = sender as RadTimeBar;
            var desiredStart = (DateTime)desiredSelectionStart;

            if (!timeBar.isCoercingSelection && timeBar.desiredSelection.Start != desiredStart)
            {
                // While set, OnSelectionPropertyChanged skips re-coercing SelectionStart, because
                // this callback returns the value itself.
                timeBar.isCoercingSelectionStart = true;
                timeBar.Selection = new SelectionRange<DateTime>(desiredStart, timeBar.desiredSelection.End);
                timeBar.isCoercingSelectionStart = false;
            }

            return timeBar.Selection.Start;
        }

        /// <summary>
        /// Limits the minimum length through CoerceToBounds with the period edges, then caps it at
        /// a positive MaxSelectionRange; for example a requested 3 hours with a 2-hour maximum
        /// gives 2 hours, while a maximum of zero caps nothing.
        /// </summary>
        private static object CoerceMinSelectionRange(DependencyObject sender, object desiredMinSelectionRange)
        {
            var timeBar = sender as RadTimeBar;
            var periodStart = timeBar.PeriodStart;
            var periodEnd = timeBar.PeriodEnd;
            var maxSelection = timeBar.MaxSelectionRange;
            var minSelectionRange = (TimeSpan)desiredMinSelectionRange;

            minSelectionRange = minSelectionRange.CoerceToBounds(periodStart, periodEnd);

            if (TimeSpan.Zero < maxSelection && maxSelection < minSelectionRange)
            {
                minSelectionRange = maxSelection;
            }

            return minSelectionRange;
        }

        /// <summary>
        /// Limits the maximum length the same way, then raises a positive maximum that is below
        /// MinSelectionRange up to it; for example maximum 1 hour with minimum 2 hours gives 2
        /// hours, while zero stays zero.
        /// </summary>
        private static object CoerceMaxSelectionRange(DependencyObject sender, object desiredMaxSelectionRange)
        {
            var timeBar = sender as RadTimeBar;
            var periodStart = timeBar.PeriodStart;
            var periodEnd = timeBar.PeriodEnd;
            var minSelection = timeBar.MinSelectionRange;
            var maxSelectionRange = (TimeSpan)desiredMaxSelectionRange;

            maxSelectionRange = maxSelectionRange.CoerceToBounds(periodStart, periodEnd);

            if (TimeSpan.Zero < maxSelectionRange && maxSelectionRange < minSelection)
            {
                maxSelectionRange = minSelection;
            }

            return maxSelectionRange;
        }

        /// <summary>
        /// Pushes the coerced Selection into SelectionStart and SelectionEnd, then into the actual
        /// values, then raises or defers SelectionChanged. isCoercingSelection is held during the
        /// pushes so the edge coercions only copy from Selection.
        /// </summary>
        private static void OnSelectionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var timeBar = sender as RadTimeBar;
            var newSelection = timeBar.Selection;

            var oldSelection = (SelectionRange<DateTime>)e.OldValue;

            timeBar.isCoercingSelection = true;

            // When the new range starts after the old end, the end is updated before the start so
            // SelectionStart never goes past SelectionEnd in between; for example old 1–3 and new
            // 5–7 moves the end to 7 first, then the start to 5.
            if (newSelection.Start > oldSelection.End && !timeBar.isCoercingSelectionEnd)
            {
                timeBar.CoerceValue(SelectionEndProperty);
            }
            // Skipped while the start edge is being coerced, because CoerceSelectionStart returns
            // Selection.Start itself once this callback ends.
            if (!timeBar.isCoercingSelectionStart)
            {
                timeBar.CoerceValue(SelectionStartProperty);
            }
            // The normal order, end after start, for a new range that overlaps or precedes the old
            // end; exactly one of this branch and the first one runs.
            if (newSelection.Start <= oldSelection.End && !timeBar.isCoercingSelectionEnd)
            {
                timeBar.CoerceValue(SelectionEndProperty);
            }

            timeBar.isCoercingSelection = false;

            // Actual values follow Selection, and their change callback updates the edge indicator
            // visibility.
            timeBar.ActualSelectionStart = newSelection.Start;
            timeBar.ActualSelectionEnd = newSelection.End;

            // The event is raised only if the value really changed; before initialization it is
            // deferred.
            timeBar.RaiseSelectionChanged((SelectionRange<DateTime>)e.OldValue);
        }

        /// <summary>
        /// Shared by both actual values, so changing either edge rechecks both indicators.
        /// </summary>
        private static void OnActualSelectionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var timeBar = sender as RadTimeBar;
            timeBar.UpdateSelectionIndicatorsVisibility();
        }

        private static void OnSelectionEndPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnSelectionStartPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Min and max depend on each other; the max value is re-coerced first, then Selection
        /// under both new limits.
        /// </summary>
        private static void OnMinSelectionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var timeBar = sender as RadTimeBar;
            timeBar.CoerceValue(MaxSelectionRangeProperty);
            timeBar.CoerceValue(SelectionProperty);
        }

        /// <summary>
        /// Same cross-update from the max side: the min value is re-coerced, then Selection.
        /// </summary>
        private static void OnMaxSelectionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var timeBar = sender as RadTimeBar;
            timeBar.CoerceValue(MinSelectionRangeProperty);
            timeBar.CoerceValue(SelectionProperty);
        }

        private static void OnEnableSparklineVirtualizationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var timeBar = sender as RadTimeBar;
            timeBar.OnEnableSparklineVirtualizationChanged();
        }

        /// <summary>
        /// Binds each RadTimeBarCommands command to its execute and can-execute handlers for this
        /// control type.
        /// </summary>
        private static void RegisterCommands()
        {
            RegisterCommand(RadTimeBarCommands.SelectGroupInterval, OnSelectGroupIntervalExecuted, OnQuerySelectGroupIntervalCanExecute);
            RegisterCommand(RadTimeBarCommands.SelectGroupIntervalStart, OnSelectGroupIntervalStartExecuted, OnQuerySelectGroupIntervalStartCanExecute);
            RegisterCommand(RadTimeBarCommands.SelectGroupIntervalEnd, OnSelectGroupIntervalEndExecuted, OnQuerySelectGroupIntervalEndCanExecute);
            RegisterCommand(RadTimeBarCommands.CenterSelection, OnCenterSelectionExecuted, OnQueryCenterSelectionCanExecute);
        }

        /// <summary>
        /// The interval commands need a current group interval, since they call
        /// ExtractIntervalStart and IncrementByCurrentInterval on it.
        /// </summary>
        private static void OnQuerySelectGroupIntervalCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var rtb = sender as RadTimeBar;
            e.CanExecute = rtb != null && rtb.CurrentGroupInterval != null;
        }

        private static void OnQuerySelectGroupIntervalStartCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var rtb = sender as RadTimeBar;
            e.CanExecute = rtb != null && rtb.CurrentGroupInterval != null;
        }

        private static void OnQuerySelectGroupIntervalEndCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var rtb = sender as RadTimeBar;
            e.CanExecute = rtb != null && rtb.CurrentGroupInterval != null;
        }

        /// <summary>
        /// Centering moves the visible period, so it is off when ScrollMode is None.
        /// </summary>
        private static void OnQueryCenterSelectionCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var rtb = sender as RadTimeBar;
            e.CanExecute = rtb != null && rtb.ScrollMode != ScrollMode.None;
        }

        /// <summary>
        /// Widens the selection to whole group intervals: a start not on a boundary moves back to
        /// the start of its interval and an end not on a boundary moves forward to the end of its
        /// interval. A selection already aligned on both edges grows by one interval on each side.
        /// A selection covering the whole period is left as it is.
        /// </summary>
        private static void OnSelectGroupIntervalExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var rtb = sender as RadTimeBar;
            if (rtb != null)
            {
                var start = rtb.PeriodStart;
                var end = rtb.PeriodEnd;
                var selectionStart = rtb.SelectionStart;
                var selectionEnd = rtb.SelectionEnd;
                
                if (selectionStart == start && selectionEnd == end)
                {
                    return;
                }

                // One tick before the end, so an end lying exactly on a boundary counts as the
                // last tick of the interval before it, not the first tick of the next one.
                var currentDate = new DateTime(selectionEnd.Ticks - 1);
                var currentSelectionStart = rtb.CurrentGroupInterval.ExtractIntervalStart(currentDate);
                var currentSelectionEnd = rtb.CurrentGroupInterval.IncrementByCurrentInterval(currentSelectionStart);
                
                var nextSelectionStart = rtb.CurrentGroupInterval.ExtractIntervalStart(selectionStart);
                // True when the start is already aligned or sits at the period start, which cannot
                // move further back.
                if (nextSelectionStart == selectionStart || start == selectionStart)
                {
                    // Both edges are aligned (or at the period bounds), so the selection grows
                    // instead of staying the same. For example, with a day interval, if
                    // ExtractIntervalStart gives the day start and IncrementByCurrentInterval adds
                    // a day, a selection from the 3rd 00:00 to the 5th 00:00 becomes the 2nd to
                    // the 6th.
                    if (currentSelectionEnd == selectionEnd || end == selectionEnd)
                    {
                        // One tick before the start falls in the previous interval, so its start
                        // is one interval earlier.
                        var workaroundDate = new DateTime(selectionStart.Ticks - 1);
                        nextSelectionStart = rtb.CurrentGroupInterval.ExtractIntervalStart(workaroundDate);

                        // The end itself, not end minus a tick, lies in the next interval, so its
                        // end is one interval later.
                        var workaroundDate2 = selectionEnd;
                        currentSelectionStart = rtb.CurrentGroupInterval.ExtractIntervalStart(workaroundDate2);
                        currentSelectionEnd = rtb.CurrentGroupInterval.IncrementByCurrentInterval(currentSelectionStart);
                    }
                }

                // The result goes through SetSelection, so coercion can still clamp it to the
                // period and the length limits.
                rtb.SetSelection(nextSelectionStart, currentSelectionEnd);
            }
        }

        /// <summary>
        /// Moves only the start: to the start of its interval, or, if already on a boundary, to the
        /// start of the interval before. The end stays at Selection.End.
        /// </summary>
        private static void OnSelectGroupIntervalStartExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var rtb = sender as RadTimeBar;
            if (rtb != null)
            {
                var selectionStart = rtb.SelectionStart;
                var selectionEnd = rtb.SelectionEnd;
                
                if (selectionStart == rtb.PeriodStart && selectionEnd == rtb.PeriodEnd)
                {
                    return;
                }

                // For example, with an hour interval, a start at 10:20 would move back to 10:00
                // and a start at 10:00 to 09:00, if ExtractIntervalStart returns the hour start.
                var currentSelectionStart = rtb.CurrentGroupInterval.ExtractIntervalStart(selectionStart);
                if (currentSelectionStart == selectionStart)
                {
                    var workaroundDate = new DateTime(selectionStart.Ticks - 1);
                    currentSelectionStart = rtb.CurrentGroupInterval.ExtractIntervalStart(workaroundDate);
                }

                rtb.SetSelection(currentSelectionStart, rtb.Selection.End);
            }
        }

        /// <summary>
        /// Moves only the end: to the end of the interval holding the tick before it, or, if that
        /// is already the end, one interval further. The start stays at Selection.Start.
        /// </summary>
        private static void OnSelectGroupIntervalEndExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var rtb = sender as RadTimeBar;
            if (rtb != null)
            {
                var selectionStart = rtb.SelectionStart;
                var selectionEnd = rtb.SelectionEnd;

                if (selectionStart == rtb.PeriodStart && selectionEnd == rtb.PeriodEnd)
                {
                    return;
                }
                // Using the tick before the end makes an aligned end resolve to its own interval,
                // which the check below then detects.
                var workaroundDate = new DateTime(selectionEnd.Ticks - 1);
                var currentSelectionStart = rtb.CurrentGroupInterval.ExtractIntervalStart(workaroundDate);
                var currentSelectionEnd = rtb.CurrentGroupInterval.IncrementByCurrentInterval(currentSelectionStart);
                // The end is already on a boundary, so the interval starting at the end is used,
                // which pushes the end one interval later; for example with an hour interval 11:00
                // becomes 12:00, while 10:40 becomes 11:00.
                if (currentSelectionEnd == selectionEnd)
                {
                    var referenceDate = selectionEnd;
                    currentSelectionStart = rtb.CurrentGroupInterval.ExtractIntervalStart(referenceDate);
                    currentSelectionEnd = rtb.CurrentGroupInterval.IncrementByCurrentInterval(currentSelectionStart);
                }

                rtb.SetSelection(rtb.Selection.Start, currentSelectionEnd);
            }
        }

        /// <summary>
        /// Sets a new visible period so that the selection is shown. A selection wider than the
        /// view is either zoomed to fit (ScrollAndZoom) or shown from one edge at the current
        /// width; otherwise the view keeps its width and moves so the two midpoints match, clamped
        /// into the period.
        /// </summary>
        private static void OnCenterSelectionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var rtb = sender as RadTimeBar;
            if (rtb != null)
            {
                var selectionStart = rtb.SelectionStart;
                var selectionEnd = rtb.SelectionEnd;
                var visibleStart = rtb.VisiblePeriodStart;
                var visibleEnd = rtb.VisiblePeriodEnd;

                var visibleDuration = visibleEnd.Ticks - visibleStart.Ticks;
                var selectionDuration = selectionEnd.Ticks - selectionStart.Ticks;

                DateTime newVisibleStart;
                DateTime newVisibleEnd;

                // The selection cannot fit in the current width.
                if (visibleDuration < selectionDuration)
                {
                    // Zooming is allowed, so the view becomes exactly the selection.
                    if (rtb.ScrollMode == ScrollMode.ScrollAndZoom)
                    {
                        newVisibleStart = selectionStart;
                        newVisibleEnd = selectionEnd;
                    }
                    else if (visibleStart > selectionStart)
                    {
                        // The view starts after the selection, so it is moved back to begin at the
                        // selection start with its width unchanged.
                        newVisibleStart = selectionStart;
                        newVisibleEnd = newVisibleStart.AddTicks(visibleDuration);
                    }
                    else
                    {
                        // Otherwise the view is aligned to end at the selection end, showing the
                        // selection's right part.
                        newVisibleEnd = selectionEnd;
                        newVisibleStart = newVisibleEnd.AddTicks(-visibleDuration);
                    }
                }
                else
                {
                    // Difference between the selection midpoint and the view midpoint; for example
                    // a view from hour 10 to 20 and a selection from 30 to 34 give 32 − 15 = 17,
                    // so the view moves to 27–37.
                    var delta = selectionStart.Ticks + selectionDuration / 2 - (visibleStart.Ticks + visibleDuration / 2);

                    newVisibleStart = new DateTime(visibleStart.Ticks + delta);

                    // Clamping the start first keeps the view from moving before the period start.
                    if (newVisibleStart < rtb.PeriodStart)
                    {
                        newVisibleStart = rtb.PeriodStart;
                    }

                    newVisibleEnd = new DateTime(newVisibleStart.Ticks + visibleDuration);

                    // If the moved view passes the period end, it is pinned to that end and
                    // shifted back by its width, so its width is kept.
                    if (newVisibleEnd > rtb.PeriodEnd)
                    {
                        newVisibleEnd = rtb.PeriodEnd;
                        newVisibleStart = new DateTime(newVisibleEnd.Ticks - visibleDuration);
                    }
                }

                // SetVisiblePeriod is given the new start and end.
                rtb.SetVisiblePeriod(newVisibleStart, newVisibleEnd);
            }
        }

        /// <summary>
        /// Raises SelectionChanged only for a real change; before initialization it only marks the
        /// selection dirty, and EndSelectionInit raises one event for all such early changes.
        /// </summary>
        private void RaiseSelectionChanged(SelectionRange<DateTime> oldSelection)
        {
            if (this.Selection != oldSelection)
            {
                if (this.IsInitialized)
                {
                    this.OnSelectionChanged();
                }
                else
                {
                    this.isSelectionDirty = true;
                }
            }
        }

        /// <summary>
        /// Visible range notifications are suspended while the thumb is dragged and resumed when it
        /// ends, so the two handlers must stay paired.
        /// </summary>
        private void OnSelectionThumbScrollStarted(object sender, RadRoutedEventArgs e)
        {
            this.SuspendVisibleRangeNotifications();
        }

        private void OnSelectionThumbScrollCompleted(object sender, RadRoutedEventArgs e)
        {
            this.ResumeVisibleRangeNotifications();
        }

        /// <summary>
        /// Compares the actual selection with the visible period: the left indicator shows when the
        /// selection starts before it and the right one when it ends after it, both collapsed
        /// otherwise.
        /// </summary>
        private void UpdateSelectionIndicatorsVisibility()
        {
            var visiblePeriod = this.ActualVisiblePeriodRange;

            var leftVisibility = Visibility.Collapsed;
            if (this.ActualSelectionStart < visiblePeriod.Start)
            {
                leftVisibility = Visibility.Visible;
            }

            var rightVisibility = Visibility.Collapsed;
            if (this.ActualSelectionEnd > visiblePeriod.End)
            {
                rightVisibility = Visibility.Visible;
            }

            this.LeftSelectionIndicatorVisibility = leftVisibility;
            this.RightSelectionIndicatorVisibility = rightVisibility;
        }

        /// <summary>
        /// Called from EndControlInit; raises the event deferred by RaiseSelectionChanged and
        /// clears the flag so it fires only once.
        /// </summary>
        private void EndSelectionInit()
        {
            if (this.isSelectionDirty)
            {
                this.OnSelectionChanged();
                this.isSelectionDirty = false;
            }
        }

        /// <summary>
        /// Switching virtualization on hands the child the current period values; switching off
        /// clears them to null. In both cases the owner's measure is invalidated so the child is
        /// laid out again with the new values.
        /// </summary>
        private void OnEnableSparklineVirtualizationChanged()
        {
            var supportsVirt = this.VirtualizedChild;
            if (supportsVirt != null)
            {
                if (this.EnableSparklineVirtualization)
                {
                    supportsVirt.PeriodStart = this.PeriodStart;
                    supportsVirt.PeriodEnd = this.PeriodEnd;
                    supportsVirt.VisiblePeriod = this.ActualVisiblePeriodRange;
                }
                else
                {
                    supportsVirt.PeriodStart = null;
                    supportsVirt.PeriodEnd = null;
                    supportsVirt.VisiblePeriod = null;
                }

                if (supportsVirt.Owner != null)
                {
                    supportsVirt.Owner.InvalidateMeasure();
                }
            }
        }

        #endregion
    }
}
