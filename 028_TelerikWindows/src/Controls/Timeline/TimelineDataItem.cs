namespace Telerik.Windows.Controls.Timeline
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using Telerik.Windows.Data;

    /// <summary>
    /// Wraps one source item of the timeline: its Start, Duration and group are read through the
    /// timeline's paths, and the layout stamps its row and index on it.
    /// </summary>
    public class TimelineDataItem : DataItemBase
    {
        private string startPath;
        private string durationPath;
        private string groupPath;
        private string toolTipPath;
        private bool isSelected;
        private object toolTipTemplate;

        public string StartPath
        {
            get { return this.startPath; }
            set { this.UpdatePropertyRegistration(this.startPath, value, "Start"); this.startPath = value; }
        }

        public string DurationPath
        {
            get { return this.durationPath; }
            set { this.UpdatePropertyRegistration(this.durationPath, value, "Duration"); this.durationPath = value; }
        }

        public string GroupPath
        {
            get { return this.groupPath; }
            set { this.UpdatePropertyRegistration(this.groupPath, value, "Group"); this.groupPath = value; }
        }

        public string ToolTipPath
        {
            get { return this.toolTipPath; }
            set { this.UpdatePropertyRegistration(this.toolTipPath, value, "ToolTip"); this.toolTipPath = value; }
        }

        public string ToolTipFormat { get; set; }

        /// <summary>
        /// Gets or sets the tooltip template; it is held untyped so the item stays a plain class
        /// that loads without the WPF framework.
        /// </summary>
        public DataTemplate ToolTipTemplate
        {
            get { return (DataTemplate)this.toolTipTemplate; }
            set { this.toolTipTemplate = value; }
        }

        /// <summary>
        /// Gets the start read through StartPath; DateTime.MinValue when there is none.
        /// </summary>
        public DateTime Start
        {
            get
            {
                object value = string.IsNullOrEmpty(this.StartPath) ? null : this.GetValue(this.StartPath);
                return value is DateTime ? (DateTime)value : value != null ? Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture) : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the duration read through DurationPath; zero (an instant item) when there is none.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                object value = string.IsNullOrEmpty(this.DurationPath) ? null : this.GetValue(this.DurationPath);
                return value is TimeSpan ? (TimeSpan)value : value != null ? TimeSpan.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture) : TimeSpan.Zero;
            }
        }

        public DateTime End
        {
            get { return this.Start + this.Duration; }
        }

        public long Ticks
        {
            get { return this.Duration.Ticks; }
        }

        public object Group
        {
            get { return string.IsNullOrEmpty(this.GroupPath) ? null : this.GetValue(this.GroupPath); }
        }

        /// <summary>
        /// Gets the tooltip content: the value at ToolTipPath, formatted by ToolTipFormat when set.
        /// </summary>
        public object ToolTip
        {
            get
            {
                object value = string.IsNullOrEmpty(this.ToolTipPath) ? this.DataItem : this.GetValue(this.ToolTipPath);
                return string.IsNullOrEmpty(this.ToolTipFormat) || value == null ? value : string.Format(System.Globalization.CultureInfo.CurrentCulture, this.ToolTipFormat, value);
            }
        }

        public int Index { get; set; }

        public int OriginalIndex { get; set; }

        public int RowIndex { get; set; }

        public int RowsInGroup { get; set; }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
    }

    /// <summary>
    /// The timeline's projection of its items source into <see cref="TimelineDataItem"/>s; the
    /// paths set here reach every item, present and future.
    /// </summary>
    public class TimelineDataView : ObservableProjectedView<TimelineDataItem>
    {
        private string startPath;
        private string durationPath;
        private string groupPath;
        private string toolTipPath;
        private string toolTipFormat;
        private DataTemplate toolTipTemplate;

        public TimelineDataView(IEnumerable source)
            : base(source)
        {
        }

        public string StartPath
        {
            get { return this.startPath; }
            set { this.startPath = value; this.Configure(); }
        }

        public string DurationPath
        {
            get { return this.durationPath; }
            set { this.durationPath = value; this.Configure(); }
        }

        public string GroupPath
        {
            get { return this.groupPath; }
            set { this.groupPath = value; this.Configure(); }
        }

        public string ToolTipPath
        {
            get { return this.toolTipPath; }
            set { this.toolTipPath = value; this.Configure(); }
        }

        public string ToolTipFormat
        {
            get { return this.toolTipFormat; }
            set { this.toolTipFormat = value; this.Configure(); }
        }

        public DataTemplate ToolTipTemplate
        {
            get { return this.toolTipTemplate; }
            set { this.toolTipTemplate = value; this.Configure(); }
        }

        protected override void OnItemAdded(TimelineDataItem addedItem)
        {
            this.ConfigureItem(addedItem);
        }

        private void Configure()
        {
            foreach (TimelineDataItem item in this)
            {
                this.ConfigureItem(item);
            }
        }

        private void ConfigureItem(TimelineDataItem item)
        {
            item.StartPath = this.startPath;
            item.DurationPath = this.durationPath;
            item.GroupPath = this.groupPath;
            item.ToolTipPath = this.toolTipPath;
            item.ToolTipFormat = this.toolTipFormat;
            item.ToolTipTemplate = this.toolTipTemplate;
        }
    }

    /// <summary>
    /// A run of overlapping items laid out together, with the rows they take. Compared with a
    /// DateTime it gives 0 when the date lies inside, so Array.BinarySearch finds the visible groups.
    /// </summary>
    public class GroupData : IComparable
    {
        public int RowsCount { get; set; }

        public List<TimelineDataItem> DataItems { get; set; }

        public long StartTicks { get; set; }

        public long EndTicks { get; set; }

        public int CompareTo(object obj)
        {
            long ticks = ((DateTime)obj).Ticks;
            return this.EndTicks < ticks ? -1 : this.StartTicks > ticks ? 1 : 0;
        }
    }

    /// <summary>
    /// One edge (start or end) of an item, ordered by date; at equal dates starts come first, so an
    /// instant item opens before it closes.
    /// </summary>
    internal class EdgeData : IComparable<EdgeData>
    {
        public EdgeData(TimelineDataItem dataItem, bool isStart)
        {
            this.DataItem = dataItem;
            this.IsStart = isStart;
            this.Date = isStart ? dataItem.Start : dataItem.End;
        }

        public TimelineDataItem DataItem { get; private set; }

        public bool IsStart { get; private set; }

        public DateTime Date { get; private set; }

        public int CompareTo(EdgeData other)
        {
            int result = this.Date.CompareTo(other.Date);
            return result != 0 ? result : other.IsStart.CompareTo(this.IsStart);
        }
    }

    /// <summary>
    /// A free range of a row, from StartDate to EndDate. Compared with a DateTime it gives 0 when
    /// the date lies inside, so Array.BinarySearch finds the slot that holds a date.
    /// </summary>
    internal struct RowSlot : IComparable
    {
        public RowSlot(DateTime startDate, DateTime endDate)
            : this()
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public int CompareTo(object obj)
        {
            if (obj is DateTime)
            {
                DateTime date = (DateTime)obj;
                return this.EndDate < date ? -1 : this.StartDate > date ? 1 : 0;
            }

            RowSlot other = (RowSlot)obj;
            return this.StartDate.CompareTo(other.StartDate);
        }
    }

    /// <summary>
    /// A row shaped by instant items: their dates break the row into free slots, and a durable item
    /// fits only inside one slot, so it never covers an instant item of this row.
    /// </summary>
    internal class RowData : RowDataBase
    {
        private RowSlot[] slots = new RowSlot[0];

        public RowData(int rowIndex)
            : base(rowIndex)
        {
            this.BreakPoints = new List<DateTime>();
            this.IsFree = true;
        }

        public List<DateTime> BreakPoints { get; private set; }

        public bool IsFree { get; set; }

        internal void BreakRow()
        {
            List<RowSlot> result = new List<RowSlot>();
            DateTime start = DateTime.MinValue;
            foreach (DateTime point in this.BreakPoints)
            {
                result.Add(new RowSlot(start, point));
                start = point;
            }

            result.Add(new RowSlot(start, DateTime.MaxValue));
            this.slots = result.ToArray();
        }

        internal override bool FitItem(TimelineDataItem dataItem)
        {
            int startIndex = Array.BinarySearch(this.slots, dataItem.Start);
            int endIndex = Array.BinarySearch(this.slots, dataItem.End);
            return startIndex >= 0 && startIndex == endIndex && dataItem.Start > this.slots[startIndex].StartDate && dataItem.End < this.slots[startIndex].EndDate;
        }
    }

    public enum GroupExpandMode
    {
        None,
        Single,
        Multiple
    }
}

namespace Telerik.Windows.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using Telerik.Windows;

    /// <summary>
    /// Reports the items added to and removed from a selection.
    /// </summary>
    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public SelectionChangeEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            this.AddedItems = addedItems;
            this.RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; private set; }

        public IList<object> RemovedItems { get; private set; }
    }
}
