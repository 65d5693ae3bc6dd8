using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A list of times of day: the hours from <see cref="StartTime"/> to <see cref="EndTime"/>, or
    /// the items given to it; the selected one is <see cref="SelectedTime"/>.
    /// </summary>
    [Themable]
    public class RadClock : RadListBox, IThemable
    {
        /// <summary>Identifies the SelectedTime dependency property.</summary>
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register("SelectedTime", typeof(TimeSpan?), typeof(RadClock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged));

        /// <summary>Identifies the StartTime dependency property.</summary>
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(TimeSpan), typeof(RadClock), new PropertyMetadata(TimeSpan.Zero, OnTimeRangeChanged));

        /// <summary>Identifies the EndTime dependency property.</summary>
        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime", typeof(TimeSpan), typeof(RadClock), new PropertyMetadata(new TimeSpan(23, 59, 59), OnTimeRangeChanged));

        private IEnumerable sourceItems;
        private IEnumerable shownItems;
        private bool isSyncingSelection;

        static RadClock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadClock), new FrameworkPropertyMetadata(typeof(RadClock)));
        }

        /// <summary>Gets or sets the selected time.</summary>
        public TimeSpan? SelectedTime
        {
            get { return (TimeSpan?)this.GetValue(SelectedTimeProperty); }
            set { this.SetValue(SelectedTimeProperty, value); }
        }

        /// <summary>Gets or sets the first time shown.</summary>
        public TimeSpan StartTime
        {
            get { return (TimeSpan)this.GetValue(StartTimeProperty); }
            set { this.SetValue(StartTimeProperty, value); }
        }

        /// <summary>Gets or sets the last time that may be shown.</summary>
        public TimeSpan EndTime
        {
            get { return (TimeSpan)this.GetValue(EndTimeProperty); }
            set { this.SetValue(EndTimeProperty, value); }
        }

        /// <summary>Resets the theme.</summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadClock));
        }

        /// <summary>
        /// Gives the items to show: the items set on the clock, else each hour from StartTime to
        /// EndTime.
        /// </summary>
        protected virtual IEnumerable GenerateItemsSource()
        {
            if (this.ItemsSource != null)
            {
                return this.ItemsSource;
            }

            var items = new List<TimeSpan>();
            for (var time = this.StartTime; time <= this.EndTime; time = time.Add(TimeSpan.FromHours(1)))
            {
                items.Add(time);
            }

            return items;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadClock));
            this.RefreshItems();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadClockItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadClockItem();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // SelectedTime is updated before SelectionChanged is raised, so its handlers read the
            // time just picked.
            if (!this.isSyncingSelection)
            {
                this.isSyncingSelection = true;
                this.SelectedTime = this.SelectedItem as TimeSpan?;
                this.isSyncingSelection = false;
            }

            base.OnSelectionChanged(e);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadClockAutomationPeer(this);
        }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var clock = (RadClock)d;
            if (!clock.isSyncingSelection)
            {
                clock.isSyncingSelection = true;
                clock.SelectedItem = e.NewValue;
                clock.isSyncingSelection = false;
            }
        }

        private static void OnTimeRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var clock = (RadClock)d;
            if (clock.IsInitialized)
            {
                clock.RefreshItems();
            }
        }

        /// <summary>
        /// Shows what <see cref="GenerateItemsSource"/> makes of the items given to the clock (or
        /// of none); the given items are kept for the next refresh.
        /// </summary>
        private void RefreshItems()
        {
            if (!ReferenceEquals(this.ItemsSource, this.shownItems))
            {
                this.sourceItems = this.ItemsSource;
            }

            this.ItemsSource = this.sourceItems;
            this.shownItems = this.GenerateItemsSource();
            this.ItemsSource = this.shownItems;
            this.isSyncingSelection = true;
            this.SelectedItem = this.SelectedTime;
            this.isSyncingSelection = false;
        }
    }
}
