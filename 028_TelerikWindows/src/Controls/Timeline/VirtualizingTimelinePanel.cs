using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using Telerik.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.TimeBar;
using System.Windows.Controls.Primitives;
namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Represents a panel that contains grouped items.
    /// </summary>
    public class VirtualizingTimelinePanel : VirtualizingPanel, IWeakEventListener<RadRoutedEventArgs>
    {
        #region Constructor
        /// <summary>
        /// Initialized a new instance of the <see cref="VirtualizingTimelinePanel"/> class.
        /// </summary>
        public VirtualizingTimelinePanel()
        {
            // Every resize replaces the clip with a rectangle of the new size, so children placed
            // outside the panel (items that start before the visible period) are never drawn past
            // its bounds.
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the period end.
        /// </summary>
        /// <value>The period end.</value>
        public DateTime PeriodEnd { get; set; }

        /// <summary>
        /// Gets or sets the period start.
        /// </summary>
        /// <value>The period start.</value>
        public DateTime PeriodStart { get; set; }

        /// <summary>
        /// Gets or sets the Slider property.
        /// </summary>
        public RadSlider Slider
        {
            get { return (RadSlider)this.GetValue(VirtualizingTimelinePanel.SliderProperty); }
            set { this.SetValue(VirtualizingTimelinePanel.SliderProperty, value); }
        }

        /// <summary>
        /// gets or sets the Padding property.
        /// </summary>
        public Thickness Padding
        {
            get { return (Thickness)this.GetValue(VirtualizingTimelinePanel.PaddingProperty); }
            set { this.SetValue(VirtualizingTimelinePanel.PaddingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visible period end.
        /// </summary>
        /// <value>The visible period end.</value>
        public DateTime VisiblePeriodEnd { get; set; }

        /// <summary>
        /// Gets or sets the visible period start.
        /// </summary>
        /// <value>The visible period start.</value>
        public DateTime VisiblePeriodStart { get; set; }

        /// <summary>
        /// Gets an array with all of the panel's groups.
        /// </summary>
        public GroupData[] DataGroups
        {
            get
            {
                // Returns null when there is no owner, no groups or an empty group list; every
                // caller must handle null rather than an empty array.
                TimelineItemGroupControl itemGroupControl = this.GetParent() as TimelineItemGroupControl;
                if (itemGroupControl == null || itemGroupControl.DataGroups == null || itemGroupControl.DataGroups.Count() == 0)
                {
                    return null;
                }

                // The cast and copy happen only when the owner's collection is not already an
                // array, so an array is returned as the owner's own instance.
                if (!(itemGroupControl.DataGroups is GroupData[]))
                {
                    return itemGroupControl.DataGroups.Cast<GroupData>().ToArray<GroupData>();
                }

                return (GroupData[])itemGroupControl.DataGroups;
            }
        }
        #endregion

        #region Private properties
        /// <summary>
        /// Gets or sets the pixels per tick.
        /// </summary>
        /// <value>The pixels per tick.</value>
        private double PixelsPerTick
        {
            get
            {
                return this.pixelsPerTicks;
            }
            set
            {
                // Unchanged values return early so OnPixelsPerTickChanged only fires on a real
                // change.
                if (this.pixelsPerTicks == value)
                {
                    return;
                }

                double oldValue = this.pixelsPerTicks;
                this.pixelsPerTicks = value;
                this.OnPixelsPerTickChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Gets the maximum rows count across all groups.
        /// </summary>
        private int RowsCount
        {
            get
            {
                GroupData[] groups = this.DataGroups;
                if (groups == null)
                {
                    return 0;
                }

                // The tallest group sets the row count, because all groups share the same vertical
                // space.
                return groups.Max(group => group.RowsCount);
            }
        }
        #endregion

        #region Public methods
        void IWeakEventListener<RadRoutedEventArgs>.ReceiveWeakEvent(object sender, RadRoutedEventArgs args)
        {
            this.OnSliderSelectionChanged(sender, args);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a derived <see cref="T:System.Windows.FrameworkElement"/> object.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Without a slider there is no visible period to map, so the base layout is used and
            // no timeline placement happens.
            if (this.Slider == null)
            {
                return base.ArrangeOverride(finalSize);
            }

            Size panelSize = base.ArrangeOverride(finalSize);

            this.UpdateScroll(panelSize);

            // Positions are relative to the visible start, so an item starting before it gets a
            // negative x and is clipped.
            long viewStart = this.VisiblePeriodStart.Ticks;
            double previousSize = 0;      // The width of the previous item should be taken into account when measuring/arranging the next one.
            double remainderOut = 0;
            // The gap before the first item is sized only to carry its fractional pixel into the
            // first item's width, keeping rounding the same as in measure.
            if (this.InternalChildren.Count > 0)
            {
                // Check if first item starts not at first pixel
                TimelineDataItem firstItem = (TimelineDataItem)(this.InternalChildren[0] as FrameworkElement).DataContext;
                if (firstItem.Duration > TimeSpan.Zero)
                {
                    long ticks = firstItem.Start.Ticks - viewStart;
                    this.CalculateItemSize(ticks, previousSize, out remainderOut);
                    previousSize = remainderOut;
                }
            }

            var top = this.Padding.Top;
            double pixelsPerTick = this.PixelsPerTick;
            foreach (FrameworkElement child in this.InternalChildren)
            {
                TimelineDataItem item = (TimelineDataItem)child.DataContext;
                double height = child.DesiredSize.Height;

                // For example, with 1000 pixels over 10,000,000 visible ticks (0.0001 pixels per
                // tick), an item 2,500,000 ticks after the view start begins at x = 250.
                double startX = (item.Start.Ticks - viewStart) * pixelsPerTick;
                double startY = item.RowIndex * height;

                /// If all rows can't fit in the control, they will be stretched so that they don't intersect.
                if (item.RowsInGroup * height > panelSize.Height)
                {
                    // For example, 5 rows of 30 pixels in a 100-pixel panel start every 20 pixels,
                    // so rows overlap their height instead of running past the bottom.
                    startY = item.RowIndex * (panelSize.Height / item.RowsInGroup);
                }

                double width = child.DesiredSize.Width;
                if (item.Duration > TimeSpan.Zero)
                {
                    // Each width is floored, and the dropped fraction is passed to the next item
                    // so rounding errors do not add up along the row.
                    width = this.CalculateItemSize(item.Ticks, previousSize, out remainderOut, child);
                    previousSize = remainderOut;
                }
                else
                {
                    /// Instant items start where their Start property is set.
                    startX = startX - width / 2;
                }

                child.Arrange(new Rect(startX, startY + top, width, height));
            }
            
            return panelSize;
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent element can give to the child elements.</param>
        /// <returns>The size that this element determines it needs during layout, based on its calculations of child element allocated sizes.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.Slider == null)
            {
                return base.MeasureOverride(availableSize);
            }

            // Infinite sizes become 0, so an unbounded width gives an empty size before any child
            // is realized.
            Size panelSize = CalculateAvailableSize(availableSize);
            if (panelSize.Width == 0.0)
            {
                return Size.Empty;
            }

            // The scale must be refreshed before virtualizing, because item visibility and widths
            // depend on the current slider selection.
            this.UpdateScroll(panelSize);
            this.VirtualizeChildren();

            // One item is realized only for this measurement to get a row height when the panel
            // has no children yet.
            double maxRowHeight = this.MeasureRow(availableSize);

            /// The width of the previous item should be taken into account when measuring/arranging the next one.
            double remainderInTimeline = 0;       // Distance in pixels which is passed over between two adjacent TimelineItemControls so that next item won't start at incorrect location.
            double remainderOut = 0;

            foreach (FrameworkElement child in this.InternalChildren)
            {
                TimelineDataItem item = (TimelineDataItem)child.DataContext;
                // Instant items are measured with the full available width; their arranged width
                // comes from their desired size.
                double width = availableSize.Width;

                /// Instant items are the same width as the control, i.e. they are starting indicators and it doesn't matter how wide they are.
                if (item.Duration > TimeSpan.Zero)
                {
                    width = this.CalculateItemSize(item.Ticks, remainderInTimeline, out remainderOut, child);
                    remainderInTimeline = remainderOut;
                }

                child.Measure(new Size(width, availableSize.Height));

                panelSize.Height = Math.Max(panelSize.Height, child.DesiredSize.Height);

                maxRowHeight = Math.Max(maxRowHeight, child.DesiredSize.Height);
            }

            if (!double.IsInfinity(availableSize.Height))
            {
                // With a bounded height the panel never asks for more than is available;
                // ArrangeOverride then squeezes the rows to fit.
                panelSize.Height = Math.Min(availableSize.Height, maxRowHeight * this.RowsCount);
            }
            else
            {
                panelSize.Height = maxRowHeight * this.RowsCount;
            }

            return panelSize;
        }

        /// <summary>
        /// Called when <see cref="P:System.Windows.Controls.Primitives.FlowLayoutVirtualizingPanel.InternalChildren"/> properties has been changed.
        /// </summary>
        protected virtual void OnChildrenChanged()
        {
        }

        /// <summary>
        /// Called when pixels per tick value has been changed.
        /// </summary>
        protected virtual void OnPixelsPerTickChanged(double oldValue, double newValue)
        {
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Slider property changed callback.
        /// </summary>
        private static void OnSliderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VirtualizingTimelinePanel timelinePanel = sender as VirtualizingTimelinePanel;
            RadSlider slider = e.NewValue as RadSlider;

            // The old slider's subscription is always removed first, so a panel never listens to
            // two sliders.
            if (timelinePanel.sliderSelectionChangedToken != null)
            {
                timelinePanel.sliderSelectionChangedToken.Unsubscribe();
                timelinePanel.sliderSelectionChangedToken = null;
            }

            if (slider != null)
            {
                // A weak subscription keeps the slider from holding the panel alive.
                timelinePanel.sliderSelectionChangedToken = WeakEvent.Subscribe<RadSlider, RadRoutedEventArgs>("SelectionChanged", slider, timelinePanel);
            }
        }

        private static void OnPaddingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VirtualizingTimelinePanel panel = sender as VirtualizingTimelinePanel;
            panel.InvalidateMeasure();
        }

        private static Size CalculateAvailableSize(Size availableSize)
        {
            var width = double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
            var height = double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height;

            return new Size(width, height);
        }

        /// <summary>
        /// Calculates the pixels per tick for the specified size and ticks.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="ticks">The ticks.</param>
        /// <returns>The value of the pixels per tick.</returns>
        private static double CalculatePixelsPerTick(double size, long ticks)
        {
            // A zero or negative visible period would give infinity or NaN; 0 is used then, which
            // collapses every item to zero width.
            double result = size / ticks;
            if (double.IsInfinity(result) || double.IsNaN(result))
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Calculates the item size without the remainder(floor of the double).
        /// </summary>
        /// <param name="ticks">Ticks between the item start and the last item end.</param>
        /// <param name="remainderIn">The remainder.</param>
        /// <param name="remainderOut">The out remainder.</param>
        /// <returns>The rounded item size.</returns>
        private double CalculateItemSize(long ticks, double remainderIn, out double remainderOut, FrameworkElement child = null)
        {
            // The incoming remainder is added before clamping and flooring, so the fraction from
            // the previous item moves into this one.
            double itemSize = this.CalculateItemSize(ticks) + remainderIn;
            if (child != null)
            {
                TimelineItemControl timelineItemControl = child.GetChildren<TimelineItemControl>().FirstOrDefault<TimelineItemControl>();
                if (timelineItemControl != null)
                {
                    double maxWidth = timelineItemControl.MaxWidth;
                    double minWidth = timelineItemControl.MinWidth;

                    // The size is clamped to the inner item control's MinWidth and MaxWidth; the
                    // leftover fraction is taken after clamping.
                    if (itemSize < minWidth)
                    {
                        itemSize = minWidth;
                    }
                    else if (itemSize > maxWidth)
                    {
                        itemSize = maxWidth;
                    }
                }
            }
            // For example, 12.7 plus a carried 0.6 gives 13.3, returned as 13 with 0.3 carried to
            // the next item.
            double result = Math.Floor(itemSize);
            remainderOut = itemSize - result;

            return result;
        }

        /// <summary>
        /// Calculates the size of the item with the specified ticks.
        /// </summary>
        /// <param name="ticks">The ticks.</param>
        /// <returns></returns>
        private double CalculateItemSize(long ticks)
        {
            return ticks * this.PixelsPerTick;
        }

        /// <summary>
        /// Calculates the pixels per tick for the specified size.
        /// </summary>
        private double CalculatePixelsPerTick(double size)
        {
            return CalculatePixelsPerTick(size, this.VisiblePeriodEnd.Ticks - this.VisiblePeriodStart.Ticks);
        }

        private void CleanUp(List<int> edgeIndeces, int startIndex, int endIndex, bool childrenChanged)
        {
            var generator = this.ItemContainerGenerator as IRecyclingItemContainerGenerator;

            // Children are walked backwards so removing one does not shift the indices still to be
            // visited.
            for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
            {
                var childGeneratorPos = new GeneratorPosition(i, 0);
                int index = generator.IndexFromGeneratorPosition(childGeneratorPos);
                // A child stays if it is in the middle item range or listed among visible
                // edge-group items; all others are removed and given back to the generator.
                if (index < startIndex || index > endIndex)
                {
                    if (!edgeIndeces.Contains(index))
                    {
                        this.RemoveInternalChildRange(i, 1);
                        generator.Remove(childGeneratorPos, 1);

                        childrenChanged = true;
                    }
                }
            }

            if (childrenChanged)
            {
                this.OnChildrenChanged();
            }
        }

        private void OnSliderSelectionChanged(object sender, RadRoutedEventArgs e)
        {
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Handles the SizeChanged event.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RectangleGeometry geometry = new RectangleGeometry();
            geometry.Rect = new Rect(new Point(0, 0), e.NewSize);
            this.Clip = geometry;
        }

        private bool TryGetVisibleGroupRange(out int startIndex, out int endIndex)
        {
            startIndex = -1;
            endIndex = -1;

            GroupData[] groups = this.DataGroups;
            if (groups == null || groups.Count() == 0)
            {
                return false;
            }

            // The binary searches below assume the groups are ordered so that comparing them to a
            // DateTime follows time order.
            GroupData[] data = groups.Cast<GroupData>().ToArray<GroupData>();
            if (data == null)
            {
                return false;
            }

            startIndex = Array.BinarySearch(data, this.VisiblePeriodStart);
            if (startIndex < 0)
            {
                // A complement result is the first group after the searched date; past the end
                // means no group is visible.
                startIndex = ~startIndex;
            }

            if (startIndex >= data.Length)
            {
                return false;
            }

            endIndex = Array.BinarySearch(data, this.VisiblePeriodEnd);
            if (endIndex < 0)
            {
                endIndex = ~endIndex;
            }

            if (endIndex >= data.Length)
            {
                // The end index is clamped to the last group so a visible end beyond all groups
                // still includes it.
                endIndex = data.Length - 1;
            }

            return true;
        }

        private void GetVisibleItemRange(out int startIndex, out int endIndex, int groupStartIndex, int groupEndIndex)
        {
            startIndex = -1;
            endIndex = -1;

            GroupData[] groups = this.DataGroups;

            // Empty groups at either end are skipped by one step only; the range takes the first
            // item of the start group and the last item of the end group.
            if (0 <= groupStartIndex && groupStartIndex <= groupEndIndex && groupEndIndex < groups.Length)
            {
                if (groups[groupStartIndex].DataItems == null)
                {
                    ++groupStartIndex;
                }

                if (groups[groupEndIndex].DataItems == null)
                {
                    --groupEndIndex;
                }

                if (groupStartIndex <= groupEndIndex)
                {
                    startIndex = groups[groupStartIndex].DataItems[0].Index;
                    endIndex = groups[groupEndIndex].DataItems[groups[groupEndIndex].DataItems.Count - 1].Index;
                }
            }
        }

        private void UpdateScroll(Size size)
        {
            if (this.Slider != null)
            {
                // The full period and visible period always follow the slider, which makes the
                // slider the only source of the time window.
                this.PeriodStart = this.Slider.Minimum.ToDateTime();
                this.PeriodEnd = this.Slider.Maximum.ToDateTime();
                this.VisiblePeriodStart = this.Slider.Selection.Start.ToDateTime();
                this.VisiblePeriodEnd = this.Slider.Selection.End.ToDateTime();
            }
            this.PixelsPerTick = this.CalculatePixelsPerTick(size.Width);
        }

        [Conditional("DEBUG")]
        private void VerifyRealizedChild(UIElement child, int childIndex)
        {
            FrameworkElement childElement = (FrameworkElement)this.InternalChildren[childIndex];
            Debug.Assert(child == childElement, "InternalChildren is out of sync with generator index mapping.");
        }

        private void VirtualizeChildren()
        {
            int groupStartIndex;
            int groupEndIndex;
            if (!this.TryGetVisibleGroupRange(out groupStartIndex, out groupEndIndex))
            {
                return;
            }

            List<int> visibleIndeces;
            var children = this.InternalChildren;
            bool childrenChanged = this.VirtualizeEdgeGroupChildren(groupStartIndex, out visibleIndeces);
            int startIndex;
            int endIndex;

            // Edge groups are checked item by item for overlap; the groups strictly between them
            // are realized whole.
            this.GetVisibleItemRange(out startIndex, out endIndex, groupStartIndex + 1, groupEndIndex - 1);
            if (startIndex >= 0 && endIndex >= 0)
            {
                var childGenerator = this.ItemContainerGenerator;
                var position = childGenerator.GeneratorPositionFromIndex(startIndex);
                // A nonzero offset means the item has no container yet, so it goes after the
                // nearest realized child.
                int childIndex = position.Offset == 0 ? position.Index : position.Index + 1;

                using (childGenerator.StartAt(position, GeneratorDirection.Forward, true))
                {
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        bool newlyRealized;
                        var child = childGenerator.GenerateNext(out newlyRealized) as UIElement;

                        if (newlyRealized)
                        {
                            // Figure out if we need to insert the child at the end or somewhere in the middle
                            if (childIndex >= children.Count)
                            {
                                this.AddInternalChild(child);
                            }
                            else
                            {
                                this.InsertInternalChild(childIndex, child);
                            }

                            childGenerator.PrepareItemContainer(child);
                            childrenChanged = true;
                        }
                        else if (!this.InternalChildren.Contains(child))
                        {
                            /// Reinsert the item in case it is lost because of TimelinePanel recycling.
                            this.InsertInternalChild(childIndex, child);
                            childGenerator.PrepareItemContainer(child);

                            childrenChanged = true;
                        }

                        // The child index advances for every item, keeping it in step with the
                        // generator's order.
                        ++childIndex;
                    }
                }
            }

            // With a single visible group the end group equals the start group and is not handled
            // twice.
            if (groupStartIndex < groupEndIndex)
            {
                List<int> groupEndVisibleIndeces;
                // The edge call is made first so it always runs, rather than being skipped when
                // childrenChanged is already true.
                childrenChanged = this.VirtualizeEdgeGroupChildren(groupEndIndex, out groupEndVisibleIndeces) || childrenChanged;
                visibleIndeces.AddRange(groupEndVisibleIndeces);
            }

            this.CleanUp(visibleIndeces, startIndex, endIndex, childrenChanged);
        }

        private bool VirtualizeEdgeGroupChildren(int groupIndex, out List<int> visibleIndeces)
        {
            visibleIndeces = new List<int>();

            GroupData groupData = this.DataGroups[groupIndex];
            if (groupData.DataItems == null)
            {
                return false;
            }

            DateTime visibleStart = this.VisiblePeriodStart;
            DateTime visibleEnd = this.VisiblePeriodEnd;

            bool childrenChanged = false;
            var children = this.InternalChildren;
            var childGenerator = this.ItemContainerGenerator;

            foreach (TimelineDataItem item in groupData.DataItems)
            {
                // An item is visible if it starts before the visible end and ends at or after the
                // visible start.
                if (item.Start < visibleEnd)
                {
                    if (item.End >= visibleStart)
                    {
                        var position = childGenerator.GeneratorPositionFromIndex(item.Index);
                        int childIndex = position.Offset == 0 ? position.Index : position.Index + 1;

                        using (childGenerator.StartAt(position, GeneratorDirection.Forward, true))
                        {
                            bool newlyRealized;
                            var child = childGenerator.GenerateNext(out newlyRealized) as UIElement;

                            if (newlyRealized)
                            {
                                // Figure out if we need to insert the child at the end or somewhere in the middle
                                if (childIndex >= children.Count)
                                {
                                    this.AddInternalChild(child);
                                }
                                else
                                {
                                    this.InsertInternalChild(childIndex, child);
                                }

                                childGenerator.PrepareItemContainer(child);
                                childrenChanged = true;
                            }
                            else if (!this.InternalChildren.Contains(child))
                            {
                                /// Reinsert the item in case it is lost because of TimelinePanel recycling.
                                this.InsertInternalChild(childIndex, child);
                                childGenerator.PrepareItemContainer(child);

                                childrenChanged = true;
                            }
                            else
                            {
                                this.VerifyRealizedChild(child, childIndex);
                            }
                        }

                        visibleIndeces.Add(item.Index);
                    }
                }
            }

            return childrenChanged;
        }

        private ItemsControl GetParent()
        {
            return ItemsControl.GetItemsOwner(this);
        }

        private double MeasureRow(Size availableSize)
        {
            double result = 0;
            FrameworkElement child = this.AddChildToMeasure();

            if (child != null)
            {
                child.Measure(new Size(availableSize.Width, availableSize.Height));
                result = child.DesiredSize.Height;

                // The measuring child is removed at once; this happens only when it was added to
                // an empty panel, so it is at index 0.
                this.RemoveChildToMeasure();
            }

            return result;
        }

        private FrameworkElement AddChildToMeasure()
        {
            // A measuring child is added only when the panel is empty; otherwise null is returned
            // and MeasureRow yields 0.
            if (this.InternalChildren.Count <= 0)
            {
                GroupData[] groups = this.DataGroups;
                if (groups == null || groups.Count() == 0)
                {
                    return null;
                }

                GroupData dataGroup = this.DataGroups.FirstOrDefault<GroupData>(dataGroup1 => (dataGroup1.DataItems != null) && (dataGroup1.DataItems.Count > 0));
                if (dataGroup == null)
                {
                    return null;
                }

                FrameworkElement child = null;
                var children = this.InternalChildren;
                var childGenerator = this.ItemContainerGenerator;
                GeneratorPosition position = childGenerator.GeneratorPositionFromIndex(dataGroup.DataItems[0].Index);
                int childIndex = position.Offset == 0 ? position.Index : position.Index + 1;

                using (childGenerator.StartAt(position, GeneratorDirection.Forward, true))
                {
                    bool newlyRealized;
                    var child1 = childGenerator.GenerateNext(out newlyRealized) as UIElement;

                    if (newlyRealized)
                    {
                        // Figure out if we need to insert the child at the end or somewhere in the middle
                        if (childIndex >= children.Count)
                        {
                            this.AddInternalChild(child1);
                        }
                        else
                        {
                            this.InsertInternalChild(childIndex, child1);
                        }

                        childGenerator.PrepareItemContainer(child1);
                    }
                    else if (!children.Contains(child1))
                    {
                        /// Reinsert the item in case it is lost because of TimelinePanel recycling.
                        this.InsertInternalChild(childIndex, child1);
                        childGenerator.PrepareItemContainer(child1);
                    }
                    else
                    {
                        this.VerifyRealizedChild(child1, childIndex);
                    }

                    child = child1 as FrameworkElement;
                }

                return child;
            }

            return null;
        }

        private void RemoveChildToMeasure()
        {
            var generator = this.ItemContainerGenerator as IRecyclingItemContainerGenerator;
            GeneratorPosition position = new GeneratorPosition(0, 0);
            this.RemoveInternalChildRange(0, 1);
            generator.Remove(position, 1);
        }
        #endregion

        #region Dependency properties
        /// <summary>
        /// Changing the slider rewires the selection subscription; changing the padding invalidates
        /// measure.
        /// </summary>
        public static readonly DependencyProperty SliderProperty = DependencyPropertyExtensions.Register("Slider", typeof(RadSlider), typeof(VirtualizingTimelinePanel), new PropertyMetadata(new PropertyChangedCallback(VirtualizingTimelinePanel.OnSliderChanged)));

        public static readonly DependencyProperty PaddingProperty = DependencyPropertyExtensions.Register("Padding", typeof(Thickness), typeof(VirtualizingTimelinePanel), new PropertyMetadata(new PropertyChangedCallback(VirtualizingTimelinePanel.OnPaddingChanged)));
        #endregion

        #region Fields
        private double pixelsPerTicks;
        private WeakEvent.WeakEventToken<RadRoutedEventArgs> sliderSelectionChangedToken;
        #endregion

    }
}
