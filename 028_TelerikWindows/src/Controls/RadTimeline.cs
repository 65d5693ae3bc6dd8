/*
 * Lays out the objects of ItemsSource as timeline rows, keeps two mirrored selection lists, and
 * manages annotation controls drawn over the timeline. A TimelineDataView wraps ItemsSource.
 * Whenever the source, a layout path, AutoSort or an item's Start or Duration changes,
 * GenerateGroups rebuilds GroupedDataItems, and for ungrouped data also DataGroups and DataItems,
 * by sweeping item start and end edges into clusters of overlapping items and giving each item a
 * row. Selection is held twice: as user data items in SelectedItems and as TimelineDataItem
 * wrappers in selectedTimelineItems. A change on either list is copied to the other while the
 * IsSelectionHandlingSuspended flag blocks the echo, then SelectedItem is re-derived and
 * SelectionChanged is raised. Annotations come from AnnotationsSource or are added directly, and
 * they wait in a pending list until OnApplyTemplate finds the annotations panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Telerik.Windows.Controls.Timeline;
using Telerik.Windows.Data;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.ComponentModel;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// All state lives in dependency properties registered in field initializers and the static
    /// constructor. The instance constructor then creates, in order, the default template selector,
    /// the empty layout lists, the two selection collections and the annotation collection.
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
    [TemplatePart(Name = TimelineItemContainerPartName, Type = typeof(TimelineItemContainer))]
    [TemplatePart(Name = "PART_TimelinePeriodContainer", Type = typeof(TimelinePeriodContainer))]
    [TemplatePart(Name = "PART_TimelineGroupPeriodContainer", Type = typeof(TimelineGroupPeriodContainer))]
    public class RadTimeline : TimeBarBase
    {
        internal const int AnnotationZIndex = 300;

        /// <summary>
        /// The part names below are looked up in OnApplyTemplate with GetTemplateChild and an
        /// as-cast. If a part is missing, the matching property stays null: annotations then stay
        /// pending and the scroll bar handler does nothing.
        /// </summary>
        private const string TimelineAnnotationsPanelPartName = "PART_TimelineAnnotationsPanel";
        internal const string ItemTemplateSelectorPropertyName = "ItemTemplateSelector";
        private const string TimelineItemContainerPartName = "PART_TimelineItemContainer";


        #region Selection

        /// <summary>
        /// CLR wrapper over the routed SelectionChangedEvent. Handlers are added and removed on the
        /// routed event system while holding a lock on this instance.
        /// </summary>
        public event EventHandler<SelectionChangeEventArgs> SelectionChanged
        {
            add
            {
                lock (this)
                {
                    this.AddHandler(RadTimeline.SelectionChangedEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.RemoveHandler(RadTimeline.SelectionChangedEvent, value);
                }
            }
        }
        
        /// <summary>
        /// Bubbles, so ancestors can also handle it. Within this class it is raised only by
        /// RaiseSelectionEvent, which passes the added and removed data items and never passes null
        /// lists.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(EventHandler<SelectionChangeEventArgs>), typeof(RadTimeline));

        /// <summary>
        /// Assigned in the static constructor from SelectedItemsPropertyKey. That works because
        /// static field initializers, including the key's registration, run before the static
        /// constructor body.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty;

        /// <summary>
        /// Defaults to false. Until it is enabled, CoerceSelectedItem turns every SelectedItem
        /// value into null, and SelectedItemsChanging cancels edits to SelectedItems unless
        /// handling is suspended.
        /// </summary>
        public static readonly DependencyProperty IsSelectionEnabledProperty =
            DependencyPropertyExtensions.Register("IsSelectionEnabled", typeof(bool), typeof(RadTimeline), new PropertyMetadata(false, OnIsSelectionEnabledChanged));

        /// <summary>
        /// Defaults to Single. In Single mode SelectedItemsChanged throws for any change made
        /// directly to SelectedItems, so callers must use SelectedItem instead.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyPropertyExtensions.Register("SelectionMode", typeof(SelectionMode), typeof(RadTimeline), new PropertyMetadata(SelectionMode.Single, OnSelectionModeChanged));

        /// <summary>
        /// CoerceSelectedItem runs before OnSelectedItemChanged, so the changed callback only ever
        /// sees a value that passed the coercion rule, or null.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyPropertyExtensions.Register("SelectedItem", typeof(object), typeof(RadTimeline), new PropertyMetadata(null, OnSelectedItemChanged, CoerceSelectedItem));

        private static readonly DependencyPropertyKey SelectedItemsPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("SelectedItems", typeof(IList<object>), typeof(RadTimeline), new PropertyMetadata());

        /// <summary>
        /// Wrapper-side selection list. SelectedItems holds the matching user data items.
        /// UpdateSelectedItem takes element 0 of this list as the source of SelectedItem, so list
        /// order decides which item is "the" selected one.
        /// </summary>
        private TimelineSelectionChanger<TimelineDataItem> selectedTimelineItems;

        [Description("Gets or sets selected item property")]
        [Category("Common Properties")]
        public object SelectedItem
        {
            get
            {
                return this.GetValue(SelectedItemProperty);
            }
            set
            {
                this.SetValue(SelectedItemProperty, value);
            }
        }
        [Description("Gets the selected items property")]
        [Category("Common Properties")]
        public IList SelectedItems
        {
            get { return this.GetValue(SelectedItemsProperty) as IList; }
            private set { this.SetValue(SelectedItemsPropertyKey, value); }
        }
        
        public bool IsSelectionEnabled
        {
            get { return (bool)this.GetValue(RadTimeline.IsSelectionEnabledProperty); }
            set { this.SetValue(RadTimeline.IsSelectionEnabledProperty, value); }
        }
        
        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)this.GetValue(RadTimeline.SelectionModeProperty); }
            set { this.SetValue(RadTimeline.SelectionModeProperty, value); }
        }

        /// <summary>
        /// Gives internal code the wrapper list. Mutating it raises SelectedTimelineItemsChanged,
        /// which mirrors the change into SelectedItems and raises SelectionChanged.
        /// </summary>
        internal IList SelectedTimelineItems
        {
            get { return this.selectedTimelineItems; }
        }


        /// <summary>
        /// Read by the extended-selection paths. When the shortcut key is held, the clicked or
        /// dragged items are added to or toggled in the current selection instead of replacing it.
        /// </summary>
        private static bool IsShortcutKeyDown
        {
            get { return KeyboardModifiers.IsShortcutKeyDown; }
        }

        /// <summary>
        /// Re-entrancy guard. It is set while one list's handler copies a change into the other
        /// list, or while UpdateSelectedItem assigns SelectedItem, so the notifications caused by
        /// that copy are ignored instead of being mirrored back.
        /// </summary>
        private bool IsSelectionHandlingSuspended
        {
            get;
            set;
        }



        /// <summary>
        /// Entry point for a click on an item container. The container's DataContext must be a
        /// TimelineDataItem; otherwise the wrapper is null. In Single mode, and in Extended mode
        /// without the shortcut key, a null wrapper clears the whole selection, while Multiple mode
        /// ignores it.
        /// </summary>
        internal void ChangeSelection(TimelineItemControlBase container)
        {
            var timelineDataItem = TimelineItemFromContainer(container);
            this.ChangeSelection(timelineDataItem);
        }

        /// <summary>
        /// Applies a set of containers as the new selection. The clear and the add run inside one
        /// suspended batch on the wrapper list. Without the shortcut key, wrappers whose containers
        /// are not in the set are deselected first; with it, the set is added to what is already
        /// selected. AddRangeDistinct skips wrappers that are already present.
        /// </summary>
        internal void ChangeExtendedSelection(IEnumerable<TimelineItemControlBase> selectedContainers)
        {
            var timelineItems = this.selectedTimelineItems;
            timelineItems.SuspendNotifications();
            if (!IsShortcutKeyDown)
            {
                this.ClearSelection(selectedContainers);
            }
            timelineItems.AddRangeDistinct(NewSelectedTimelineItems(selectedContainers));
            timelineItems.ResumeNotifications();
        }

        /// <summary>
        /// Removes every wrapper from selectedTimelineItems by passing the list itself as the items
        /// to clear. It returns what was removed, which the Reset branch of SelectedItemsChanged
        /// uses to compute the net change.
        /// </summary>
        internal IList<object> ClearSelection()
        {
            return this.ClearSelection((IList<TimelineDataItem>)this.selectedTimelineItems);
        }


        /// <summary>
        /// The static property callbacks only forward to instance methods on the sender cast to
        /// RadTimeline.
        /// </summary>
        private static void OnIsSelectionEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radTimeline = sender as RadTimeline;
            radTimeline.IsSelectionEnabledChanged();
        }

        private static void OnSelectionModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
            var radTimeline = sender as RadTimeline;
            radTimeline.SelectionModeChanged();
        }

        /// <summary>
        /// Keeps a value only when selection is enabled and a wrapper for it exists in
        /// GroupedDataItems. Example: setting SelectedItem before ItemsSource is assigned stores
        /// null, because GroupedDataItems is still the empty list created by the constructor.
        /// Setting an object that is not in the source also stores null.
        /// </summary>
        private static object CoerceSelectedItem(DependencyObject sender, object value)
        {
            var radTimeline = sender as RadTimeline;
            if (radTimeline.IsSelectionEnabled && radTimeline.TimelineItemFromItem(value) != null)
            {
                return value;
            }
            return null;
        }
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radTimeline = sender as RadTimeline;
            radTimeline.SelectedItemChanged(e.NewValue);
        }

        /// <summary>
        /// Called once from the constructor. SelectedItems gets a Changing hook, which may veto an
        /// edit, and a Changed hook. The wrapper list only gets a Changed hook, because its changes
        /// come from this class.
        /// </summary>
        private void InitializeSelection()
        {
            var selectedItems = new TimelineSelectionChanger<object>();
            selectedItems.CollectionChanging += this.SelectedItemsChanging;
            selectedItems.CollectionChanged += this.SelectedItemsChanged;
            this.SelectedItems = selectedItems;

            this.selectedTimelineItems = new TimelineSelectionChanger<TimelineDataItem>();
            this.selectedTimelineItems.CollectionChanged += this.SelectedTimelineItemsChanged;
        }

		/// <summary>
		/// Turning selection off clears everything, but only when SelectedItem is non-null.
		/// UpdateSelectedItem keeps SelectedItem equal to the first wrapper's data item, so a
		/// non-null SelectedItem means the wrapper list is not empty. The removal goes through the
		/// wrapper list, whose change handler updates SelectedItems.
		/// </summary>
		private void IsSelectionEnabledChanged()
		{
            if (!this.IsSelectionEnabled && SelectedItem != null)
		    {
		        this.ClearSelection();
		    }
        }
        
        /// <summary>
        /// Switching to Single with more than one item selected keeps only SelectedItem and
        /// deselects the rest. Example: selected wrappers A, B and C with A first leaves only A.
        /// Switching to Multiple or Extended, or to Single with zero or one item selected, leaves
        /// the selection as it is.
        /// </summary>
        private void SelectionModeChanged()
        {
            if (this.SelectionMode == SelectionMode.Single && this.SelectedItems.Count > 1)
            {
                this.ClearSelection(this.SelectedItem);
            }
		}

        /// <summary>
        /// Runs when SelectedItem is set from outside; UpdateSelectedItem assigns it while
        /// suspended, so that path returns here. Whatever the SelectionMode, the whole selection is
        /// replaced by the new item's wrapper, and null clears everything.
        /// </summary>
        private void SelectedItemChanged(object newItem)
        {
            if (this.IsSelectionHandlingSuspended)
            {
                return;
            }
            TimelineDataItem timelineItem = TimelineItemFromItem(newItem);
            this.SetSingleSelection(timelineItem);
        }

        /// <summary>
        /// Veto step for edits to SelectedItems. While disabled, every edit is cancelled. On Add,
        /// it also cancels duplicates and objects with no wrapper in GroupedDataItems. It is
        /// skipped while suspended, so internal mirroring from the wrapper list is never vetoed.
        /// </summary>
        private void SelectedItemsChanging(object sender, CollectionChangingEventArgs e)
        {
            if (this.IsSelectionHandlingSuspended)
            {
                return;
            }
            if (!this.IsSelectionEnabled)
            {
                e.Cancel = true;
            }
            if (e.Action == System.ComponentModel.CollectionChangeAction.Add)
            {
                if (this.SelectedItems.Contains(e.Item) || this.TimelineItemFromItem(e.Item) == null)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Mirrors a direct edit of SelectedItems into the wrapper list. Internal code reaches
        /// SelectedItems only while suspended, so the Single-mode exception below applies only to
        /// edits made by callers. The flag is set first, so the wrapper list's own change handler
        /// ignores the update.
        /// </summary>
        private void SelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.IsSelectionHandlingSuspended)
            {
                return;
            }
            if (this.SelectionMode == SelectionMode.Single)
            {
                throw new InvalidOperationException("Can only change SelectedItems collection in multiple selection modes. Use SelectedItem in single select modes.");
            }

            this.SuspendSelectionHandling();
            var selectedTimelineItems = this.selectedTimelineItems;
            IList<object> addedItems = new List<object>();
            IList<object> removedItems = new List<object>();
            selectedTimelineItems.SuspendNotifications();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // NewSelectedTimelineItems marks each wrapper IsSelected as AddRangeDistinct
                    // enumerates it. The return value is only what was actually added, and that
                    // feeds the event.
                    addedItems = selectedTimelineItems.AddRangeDistinct(this.NewSelectedTimelineItems(e.NewItems));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    removedItems = selectedTimelineItems.RemoveRangeDistinct(this.OldSelectedTimelineItems(e.OldItems));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Only the first new and first old element are used, so this branch handles
                    // single-item replacement. The old wrapper is reported as removed whatever
                    // ReplaceDistinct does.
                    var newTimelineItem = NewSelectedTimelineItem(e.NewItems[0]);
                    var oldTimelineItem = OldSelectedTimelineItem(e.OldItems[0]);
                    removedItems = new List<object>{ oldTimelineItem };
                    addedItems = selectedTimelineItems.ReplaceDistinct(newTimelineItem, oldTimelineItem, e.NewStartingIndex);
                    break;
                // Example: the wrappers were A and B, and SelectedItems now holds B and C.
                // ClearSelection removes A and B, then AddRangeDistinct adds B and C. The Except
                // calls give removed = [A] and added = [C], so B, which stays selected, is not
                // reported.
                case NotifyCollectionChangedAction.Reset:
                    var oldTimelineItems = this.ClearSelection();
                    var newTimelineItems = selectedTimelineItems.AddRangeDistinct(this.NewSelectedTimelineItems(this.SelectedItems));
                    removedItems = oldTimelineItems.Except(newTimelineItems).ToList();
                    addedItems = newTimelineItems.Except(oldTimelineItems).ToList();
                    break;
                default:
                    throw new NotSupportedException("Operation is not supported.");
            }
            selectedTimelineItems.ResumeNotifications();
            // Runs after notifications resume, so SelectedItem reflects the final first wrapper.
            this.UpdateSelectedItem();

            // In this handler the lists hold wrappers. They are unwrapped so that SelectionChanged
            // carries the same objects that appear in SelectedItems.
            var removed = removedItems.Select(timelineItem => ItemFromTimelineItem(timelineItem as TimelineDataItem)).ToList();
            var added = addedItems.Select(timelineItem => ItemFromTimelineItem(timelineItem as TimelineDataItem)).ToList();
            this.RaiseSelectionEvent(added, removed);

            this.ResumeSelectionHandling();
        }

        /// <summary>
        /// Reverse direction: changes to the wrapper list from clicks, SetSingleSelection,
        /// ClearSelection and similar paths are copied into SelectedItems. Here AddRangeDistinct
        /// and RemoveRangeDistinct run on SelectedItems, so the lists they return already hold data
        /// items. Setting the flag first makes SelectedItemsChanging and SelectedItemsChanged
        /// return early for these edits.
        /// </summary>
        private void SelectedTimelineItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.IsSelectionHandlingSuspended)
            {
                return;
            }

            this.SuspendSelectionHandling();
            // SelectedItems is set only once, in InitializeSelection, to a
            // TimelineSelectionChanger<object>.
            var selectedItems = this.SelectedItems as TimelineSelectionChanger<object>;
            if (selectedItems == null)
            {
                return;
            }
            selectedItems.SuspendNotifications();
            IList<object> addedItems = null;
            IList<object> removedItems = null;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // NewSelectedItems unwraps the added wrappers and drops any whose DataItem is
                    // null.
                    addedItems = selectedItems.AddRangeDistinct(NewSelectedItems(e.NewItems));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    removedItems = selectedItems.RemoveRangeDistinct(OldSelectedItems(e.OldItems));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    var newItem = ItemFromTimelineItem(e.NewItems[0] as TimelineDataItem);
                    var oldItem = ItemFromTimelineItem(e.OldItems[0] as TimelineDataItem);
                    removedItems = new List<object> { oldItem };
                    addedItems = selectedItems.ReplaceDistinct(newItem, oldItem, e.NewStartingIndex);
                    break;
                // Removes everything SelectedItems holds, walked backwards by OldSelectedItems,
                // and re-adds the data item of every current wrapper. The net added and removed
                // sets are then computed the same way as in the opposite handler.
                case NotifyCollectionChangedAction.Reset:
                    var oldItems = selectedItems.RemoveRangeDistinct(OldSelectedItems((IList<object>)selectedItems));
                    var newItems = selectedItems.AddRangeDistinct(NewSelectedItems(this.selectedTimelineItems));
                    removedItems = oldItems.Except(newItems).ToList();
                    addedItems = newItems.Except(oldItems).ToList();
                    break;
                default:
                    throw new NotSupportedException("Operation is not supported.");
            }
            selectedItems.ResumeNotifications();
            this.UpdateSelectedItem();

            // In the Add and Remove branches one of the two lists stays null; RaiseSelectionEvent
            // turns it into an empty list.
            this.RaiseSelectionEvent(addedItems, removedItems);
            this.ResumeSelectionHandling();
        }

        /// <summary>
        /// A plain boolean, not a counter. UpdateSelectedItem suspends and resumes on its own, so
        /// after it returns the flag is already false, even inside a handler that set it earlier.
        /// </summary>
        private void SuspendSelectionHandling()
        {
            this.IsSelectionHandlingSuspended = true;
        }

        private void ResumeSelectionHandling()
        {
            this.IsSelectionHandlingSuspended = false;
        }

        /// <summary>
        /// Removes the given wrappers, setting IsSelected false as they are enumerated. It suspends
        /// the wrapper list only if that list is not already suspended, so when SetSingleSelection
        /// calls it inside its own batch, the caller's batch is not resumed early.
        /// </summary>
        private IList<object> ClearSelection(IList<TimelineDataItem> itemsToClear)
        {
            IList<object> removedItems = null;
            var timelineItems = this.selectedTimelineItems;
            var suspendedNotifications = timelineItems.NotificationsSuspended;
            if (!suspendedNotifications)
            {
                timelineItems.SuspendNotifications();
            }
            removedItems = timelineItems.RemoveRangeDistinct(OldSelectedTimelineItems(itemsToClear));
            if (!suspendedNotifications)
            {
                timelineItems.ResumeNotifications();
            }
            return removedItems;
        }

        /// <summary>
        /// Used by SelectionModeChanged. The data item is mapped to its wrapper, and every other
        /// wrapper is removed. If the item has no wrapper, the skip target is null and every
        /// wrapper is removed.
        /// </summary>
        private void ClearSelection(object itemToSkip)
        {
            var timelineItems = this.selectedTimelineItems;
            var timelineItemToSkip = TimelineItemFromItem(itemToSkip);
            timelineItems.SuspendNotifications();
            timelineItems.RemoveItems(OldSelectedTimelineItems(timelineItems, timelineItemToSkip));
            timelineItems.ResumeNotifications();
        }

        /// <summary>
        /// Removes every wrapper except the given one. It does not suspend notifications itself;
        /// SetSingleSelection provides the batch.
        /// </summary>
        private void ClearSelection(TimelineDataItem timelineItemToSkip)
        {
            var timelineItems = this.selectedTimelineItems;
            timelineItems.RemoveItems(OldSelectedTimelineItems(timelineItems, timelineItemToSkip));
        }

        /// <summary>
        /// Keeps wrappers whose realized container is in containersToSkip and removes the rest. A
        /// wrapper with no realized container gets null from ContainerFromTimelineItem, so it is
        /// removed unless the set contains null.
        /// </summary>
        private void ClearSelection(IEnumerable<TimelineItemControlBase> containersToSkip)
        {
            var timelineItems = this.selectedTimelineItems;
            timelineItems.RemoveItems(this.OldSelectedTimelineItems(timelineItems, containersToSkip));
        }

        /// <summary>
        /// Dispatches on SelectionMode. Single, and any value other than Multiple or Extended,
        /// takes the replace-all path.
        /// </summary>
        private void ChangeSelection(TimelineDataItem timelineDataItem)
        {
            if (this.SelectionMode == SelectionMode.Multiple)
            {
                this.SetMultipleSelection(timelineDataItem);
            }
            else if (this.SelectionMode == SelectionMode.Extended)
            {
                this.SetExtendedSelection(timelineDataItem);
            }
            else
            {
                this.SetSingleSelection(timelineDataItem);
            }
        }

        /// <summary>
        /// IsSelected is set on the new wrapper before the others are cleared.
        /// ClearSelection(wrapper) skips it, so its flag is not reset. AddDistinct leaves the list
        /// unchanged when the wrapper is already the only selected one. A null wrapper clears
        /// everything.
        /// </summary>
        private void SetSingleSelection(TimelineDataItem timelineDataItem)
        {
            if (timelineDataItem != null)
            {
                timelineDataItem.IsSelected = true;
            }
            var timelineItems = this.selectedTimelineItems;
            timelineItems.SuspendNotifications();
            if (timelineDataItem == null)
            {
                this.ClearSelection();
            }
            else
            {
                this.ClearSelection(timelineDataItem);
                timelineItems.AddDistinct(timelineDataItem);
            }
            timelineItems.ResumeNotifications();
        }

        /// <summary>
        /// Toggle. Example: with A selected, a click makes A's IsSelected false and removes it; a
        /// second click sets it true and adds it again. Each add or remove is a separate,
        /// unsuspended change, and a null wrapper is ignored.
        /// </summary>
        private void SetMultipleSelection(TimelineDataItem timelineDataItem)
        {
            if (timelineDataItem != null)
            {
                timelineDataItem.IsSelected = !timelineDataItem.IsSelected;
            }
            if (timelineDataItem != null)
            {
                var selectedItems = this.selectedTimelineItems;
                if (timelineDataItem.IsSelected)
                {
                    selectedItems.AddDistinct(timelineDataItem);
                }
                else
                {
                    selectedItems.Remove(timelineDataItem);
                }
            }
        }

        /// <summary>
        /// Extended mode: with the shortcut key held it toggles like Multiple, otherwise it
        /// replaces like Single.
        /// </summary>
        private void SetExtendedSelection(TimelineDataItem timelineItem)
        {
            if (IsShortcutKeyDown)
            {
                this.SetMultipleSelection(timelineItem);
                return;
            }
            this.SetSingleSelection(timelineItem);
        }

        /// <summary>
        /// SelectedItem becomes the data item of the first wrapper, or null when none is selected.
        /// It is assigned while suspended, so SelectedItemChanged does not collapse a multiple
        /// selection to one item. Coercion still runs, so the stored value is null when selection
        /// is disabled.
        /// </summary>
        private void UpdateSelectedItem()
        {
            var timelineItems = this.selectedTimelineItems;
            object item = null;
            if (timelineItems.Count > 0)
            {
                item = ItemFromTimelineItem(timelineItems[0]);
            }

            this.SuspendSelectionHandling();
            if (this.SelectedItem != item)
            {
                this.SelectedItem = item;
            }
            this.ResumeSelectionHandling();
        }

        /// <summary>
        /// Substitutes empty lists for null so SelectionChangeEventArgs always receives two lists.
        /// </summary>
        private void RaiseSelectionEvent(IList<object> addedItems, IList<object> removedItems)
        {
            var addedItemsValue = addedItems ?? new List<object>();
            var removedItemsValue = removedItems ?? new List<object>();
            var args = new SelectionChangeEventArgs(addedItemsValue, removedItemsValue) { RoutedEvent = SelectionChangedEvent };
            this.RaiseEvent(args);
        }
        #endregion Selection


        #region Annotations

        /// <summary>
        /// When set, Annotations is rebuilt with one TimelineAnnotation per source item. If the
        /// source implements INotifyCollectionChanged, later edits to it are tracked incrementally.
        /// </summary>
        public static readonly DependencyProperty AnnotationsSourceProperty =
            DependencyPropertyExtensions.Register("AnnotationsSource", typeof(IEnumerable), typeof(RadTimeline), new PropertyMetadata(AnnotationsSourcePropertyChanged));
        /// <summary>
        /// The start, duration, z-index and content paths are bound on each annotation built from
        /// data, to StartDate, Duration, Canvas.ZIndex and Content respectively. The content
        /// template is set as a plain value.
        /// </summary>
        public static readonly DependencyProperty AnnotationStartPathProperty =
            DependencyPropertyExtensions.Register("AnnotationStartPath", typeof(string), typeof(RadTimeline), new PropertyMetadata(AnnotationStartPathPropertyChanged));
        public static readonly DependencyProperty AnnotationDurationPathProperty =
            DependencyPropertyExtensions.Register("AnnotationDurationPath", typeof(string), typeof(RadTimeline), new PropertyMetadata(AnnotationDurationPathPropertyChanged));
        public static readonly DependencyProperty AnnotationZIndexPathProperty =
            DependencyPropertyExtensions.Register("AnnotationZIndexPath", typeof(string), typeof(RadTimeline), new PropertyMetadata(AnnotationZIndexPathPropertyChanged));
        public static readonly DependencyProperty AnnotationContentPathProperty =
            DependencyPropertyExtensions.Register("AnnotationContentPath", typeof(string), typeof(RadTimeline), new PropertyMetadata(AnnotationContentPathPropertyChanged));
        public static readonly DependencyProperty AnnotationContentTemplateProperty =
            DependencyPropertyExtensions.Register("AnnotationContentTemplate", typeof(DataTemplate), typeof(TimeBarBase), new PropertyMetadata(AnnotationContentTemplatePropertyChanged));

        /// <summary>
        /// Read-only key. The collection is created once, in InitializeAnnotations, and receives
        /// this control in its constructor.
        /// </summary>
        private static readonly DependencyPropertyKey AnnotationsPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("Annotations", typeof(TimelineAnnotationCollection), typeof(RadTimeline), new PropertyMetadata());

        public static readonly DependencyProperty AnnotationsProperty;

        /// <summary>
        /// Annotations added before a panel exists. They are logical children of the timeline until
        /// AttachAnnotations moves them into the panel.
        /// </summary>
        private List<TimelineAnnotation> unattachedAnnotations;

        [Description("Gets the annotations.")]
        [Category("Common Properties")]
        public TimelineAnnotationCollection Annotations
        {
            get { return (TimelineAnnotationCollection)this.GetValue(RadTimeline.AnnotationsProperty); }
        }

        [Description("Gets or sets annotations source property")]
        [Category("Common Properties")]
        public IEnumerable AnnotationsSource
        {
            get
            {
                return this.GetValue(AnnotationsSourceProperty) as IEnumerable;
            }
            set
            {
                this.SetValue(AnnotationsSourceProperty, value);
            }
        }

        [Category("Common Properties")]
        [Description("Gets or sets the annotation start path property")]
        public string AnnotationStartPath
        {
            get
            {
                return (string)this.GetValue(AnnotationStartPathProperty);
            }
            set
            {
                this.SetValue(AnnotationStartPathProperty, value);
            }
        }

        [Description("Gets or sets the annotation duration path property")]
        [Category("Common Properties")]
        public string AnnotationDurationPath
        {
            get
            {
                return (string)this.GetValue(AnnotationDurationPathProperty);
            }
            set
            {
                this.SetValue(AnnotationDurationPathProperty, value);
            }
        }

        [Description("Gets or sets the annotation z-index path property")]
        [Category("Common Properties")]
        public string AnnotationZIndexPath
        {
            get
            {
                return (string)this.GetValue(AnnotationZIndexPathProperty);
            }
            set
            {
                this.SetValue(AnnotationZIndexPathProperty, value);
            }
        }

        [Description("Gets or sets the annotation content path property")]
        [Category("Common Properties")]
        public string AnnotationContentPath
        {
            get
            {
                return (string)this.GetValue(AnnotationContentPathProperty);
            }
            set
            {
                this.SetValue(AnnotationContentPathProperty, value);
            }
        }

        [Description("Gets or sets the annotation content template property")]
        [Category("Common Properties")]
        public DataTemplate AnnotationContentTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(AnnotationContentTemplateProperty);
            }
            set
            {
                this.SetValue(AnnotationContentTemplateProperty, value);
            }
        }

        /// <summary>
        /// Set in OnApplyTemplate. It is null before the template is applied or when the template
        /// has no annotations panel part.
        /// </summary>
        internal TimelineAnnotationsPanel TimelineAnnotationsPanel
        {
            get;
            set;
        }
        
        /// <summary>
        /// Without a panel, the annotation becomes a logical child of the timeline and is queued
        /// for AttachAnnotations. With a panel, it gets the timeline's theme, joins the panel, has
        /// its template applied at once, and the panel is remeasured to place it.
        /// </summary>
        internal void OnAnnotationAdded(TimelineAnnotation annotation)
		{
            var panel = this.TimelineAnnotationsPanel;
            if (panel == null)
		    {
		        this.AddLogicalChild(annotation);
                this.unattachedAnnotations.Add(annotation);
		        return;
		    }
            this.AttachAnnotation(annotation);
		    annotation.ApplyTemplate();
		    panel.InvalidateMeasure();
        }

        /// <summary>
        /// Pending annotations are only taken off the queue. Attached ones leave the panel, lose
        /// their DataContext so their bindings no longer point at the data item, and the panel is
        /// remeasured.
        /// </summary>
        internal void OnAnnotationRemoved(TimelineAnnotation annotation)
		{
            if (this.TimelineAnnotationsPanel == null)
		    {
                this.unattachedAnnotations.Remove(annotation);
		        return;
		    }
		    this.TimelineAnnotationsPanel.Children.Remove(annotation);
		    annotation.DataContext = null;
            this.TimelineAnnotationsPanel.InvalidateMeasure();
        }
        
        private static void AnnotationsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((RadTimeline)sender).AnnotationsSourcePropertyChanged(e.NewValue as IEnumerable, e.OldValue as IEnumerable);
        }

        private static void AnnotationStartPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radTimeline = sender as RadTimeline;
            radTimeline.UpdateAnnotationStartPaths();
        }

        private static void AnnotationDurationPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radTimeline = sender as RadTimeline;
            radTimeline.UpdateAnnotationDurationPaths();
        }

        private static void AnnotationZIndexPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radTimeline = sender as RadTimeline;
            radTimeline.UpdateAnnotationZIndexPaths();
        }

        private static void AnnotationContentPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radTimeline = sender as RadTimeline;
            radTimeline.UpdateAnnotationContentPaths();
        }

        private static void AnnotationContentTemplatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var radTimeline = sender as RadTimeline;
            radTimeline.UpdateAnnotationContentTemplates();
        }

        /// <summary>
        /// Unlocks Annotations and clears it, unhooks the old source and hooks the new one, then
        /// adds one annotation per item. It relocks only when a new source exists, so with a null
        /// source Annotations can be edited directly again.
        /// </summary>
        private void AnnotationsSourcePropertyChanged(IEnumerable newSource, IEnumerable oldSource)
		{
            var annotations = this.Annotations;
            annotations.IsReadOnly = false;
            annotations.Clear();

            if (oldSource != null)
            {
                var entry = oldSource as INotifyCollectionChanged;
                if (entry != null)
                {
                    entry.CollectionChanged -= this.AnnotationsSourceCollectionChanged;
                }
            }

            if (newSource != null)
            {
                var entry = newSource as INotifyCollectionChanged;
                if (entry != null)
                {
                    entry.CollectionChanged += this.AnnotationsSourceCollectionChanged;
                }
            }

            this.AddAnnotationItems(newSource);
            annotations.IsReadOnly = newSource != null;
        }

        /// <summary>
        /// Incremental sync with the bound source. The collection is unlocked just for this edit,
        /// then relocked whenever AnnotationsSource is still set.
        /// </summary>
        private void AnnotationsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var annotations = this.Annotations;
            annotations.IsReadOnly = false;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.AddAnnotationItems(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    this.RemoveAnnotationItems(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Writes the new annotation at the source's index, which relies on Annotations
                    // holding items in the same order as the source.
                    this.ReplaceAnnotationItem(e.NewItems[0], e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    this.Annotations.Clear();
                    // A Reset carries no item lists, so the whole collection is rebuilt from the
                    // sender itself.
                    this.AddAnnotationItems(sender as IEnumerable);
                    break;
            }
            annotations.IsReadOnly = this.AnnotationsSource != null;
        }

        /// <summary>
        /// The theme is copied from the timeline before the annotation joins the panel, so its
        /// template resolves with the timeline's theme. The panel must be non-null here.
        /// </summary>
        private void AttachAnnotation(TimelineAnnotation annotation)
		{
            StyleManager.SetThemeFromParent(annotation, this);
            this.TimelineAnnotationsPanel.Children.Add(annotation);
        }

        /// <summary>
        /// A null source is a no-op. Every data item gets a fresh TimelineAnnotation, even when the
        /// same object already has one.
        /// </summary>
        private void AddAnnotationItems(IEnumerable data)
        {
            if (data == null)
            {
                return;
            }
            var annotations = this.Annotations;
            foreach (object item in data)
            {
                var annotation = this.CreateAnnotation(item);
                annotations.Add(annotation);
            }
        }

        /// <summary>
        /// Each removed data item is matched to its annotation by DataContext. First throws
        /// InvalidOperationException when no annotation has that data item.
        /// </summary>
        private void RemoveAnnotationItems(IEnumerable data)
        {
            if (data == null)
            {
                return;
            }
            var annotations = this.Annotations;
            foreach (object item in data)
            {
                var annotation = this.FindAnnotationFromDataItem(item);
                annotations.Remove(annotation);
            }
        }

        /// <summary>
        /// The new annotation replaces the one at that index through the collection indexer.
        /// </summary>
        private void ReplaceAnnotationItem(object dataItem, int index)
        {
            var annotation = this.CreateAnnotation(dataItem);
            this.Annotations[index] = annotation;
        }

        /// <summary>
        /// DataContext is set before the bindings, so each path resolves against the data item. All
        /// five settings are taken from the timeline's values at creation time.
        /// </summary>
        private TimelineAnnotation CreateAnnotation(object dataItem)
        {
            var annotation = new TimelineAnnotation();
            annotation.DataContext = dataItem;

            this.SetAnnotationStartPath(annotation);
            this.SetAnnotationDurationPath(annotation);
            this.SetAnnotationZIndexPath(annotation);
            this.SetAnnotationContentPath(annotation);
            this.SetAnnotationContentTemplate(annotation);
            return annotation;
        }

        /// <summary>
        /// Matches with == on object, that is by reference, not by Equals.
        /// </summary>
        private TimelineAnnotation FindAnnotationFromDataItem(object dataItem)
        {
            return this.Annotations.Cast<TimelineAnnotation>()
                .Where(child => child.DataContext == dataItem)
                .First();
        }

        /// <summary>
        /// Called from the constructor after InitializeSelection, so the pending list exists before
        /// any annotation can be added.
        /// </summary>
        private void InitializeAnnotations()
        {
            this.unattachedAnnotations = new List<TimelineAnnotation>();
            var timelineAnnotations = new TimelineAnnotationCollection(this);
            this.SetValue(AnnotationsPropertyKey, timelineAnnotations);
        }

        /// <summary>
        /// Called from OnApplyTemplate once the panel has been looked up. Each pending annotation
        /// stops being a logical child of the timeline before it becomes a panel child, and the
        /// queue is emptied, so a later template application moves only annotations queued after
        /// this run.
        /// </summary>
        private void AttachAnnotations()
        {
            if (this.TimelineAnnotationsPanel == null)
		    {
		        return;
		    }
            foreach (var annotation in this.unattachedAnnotations)
            {
                this.RemoveLogicalChild(annotation);
                this.AttachAnnotation(annotation);
            }
            this.unattachedAnnotations.Clear();
        }

        /// <summary>
        /// These five helpers each push one current timeline property onto one annotation.
        /// CreateAnnotation uses all of them, and each Update method uses one of them.
        /// </summary>
        private void SetAnnotationStartPath(TimelineAnnotation annotation)
        {
            annotation.SetAnnotationBinding(TimelineAnnotation.StartDateProperty, this.AnnotationStartPath);
        }

        private void SetAnnotationDurationPath(TimelineAnnotation annotation)
        {
            annotation.SetAnnotationBinding(TimelineAnnotation.DurationProperty, this.AnnotationDurationPath);
        }

        private void SetAnnotationZIndexPath(TimelineAnnotation annotation)
        {
            annotation.SetAnnotationBinding(Canvas.ZIndexProperty, this.AnnotationZIndexPath);
        }

        private void SetAnnotationContentPath(TimelineAnnotation annotation)
        {
            annotation.SetAnnotationBinding(TimelineAnnotation.ContentProperty, this.AnnotationContentPath);
        }

        private void SetAnnotationContentTemplate(TimelineAnnotation annotation)
        {
            annotation.SetAnnotationProperty(TimelineAnnotation.ContentTemplateProperty, this.AnnotationContentTemplate);
        }

        /// <summary>
        /// Re-applies the start path to annotations already in the panel, skipping children that
        /// are not annotations. Pending annotations are not touched by this or by the other Update
        /// methods below.
        /// </summary>
        private void UpdateAnnotationStartPaths()
        {
            var panel = this.TimelineAnnotationsPanel;
            if (panel != null)
		    {
                foreach (var child in panel.Children)
                {
                    var annotation = child as TimelineAnnotation;
                    if (annotation != null)
                    {
                        this.SetAnnotationStartPath(annotation);
                    }
                }
            }
        }

        private void UpdateAnnotationDurationPaths()
        {
            var panel = this.TimelineAnnotationsPanel;
            if (panel != null)
		    {
                foreach (var child in panel.Children)
                {
                    var annotation = child as TimelineAnnotation;
                    if (annotation != null)
                    {
                        this.SetAnnotationDurationPath(annotation);
                    }
                }
            }
        }

        private void UpdateAnnotationZIndexPaths()
        {
            var panel = this.TimelineAnnotationsPanel;
            if (panel != null)
		    {
                foreach (var child in panel.Children)
                {
                    var annotation = child as TimelineAnnotation;
                    if (annotation != null)
                    {
                        this.SetAnnotationZIndexPath(annotation);
                    }
                }
            }
        }

        private void UpdateAnnotationContentPaths()
        {
            var panel = this.TimelineAnnotationsPanel;
            if (panel != null)
		    {
                foreach (var child in panel.Children)
                {
                    var annotation = child as TimelineAnnotation;
                    if (annotation != null)
                    {
                        this.SetAnnotationContentPath(annotation);
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as the path updates, but it sets the template value directly instead of
        /// binding.
        /// </summary>
        private void UpdateAnnotationContentTemplates()
        {
            var panel = this.TimelineAnnotationsPanel;
            if (panel != null)
		    {
                foreach (var child in panel.Children)
                {
                    var annotation = child as TimelineAnnotation;
                    if (annotation != null)
                    {
                        this.SetAnnotationContentTemplate(annotation);
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Read-only keys for the outputs of GenerateGroups. The public DependencyProperty fields
        /// below are taken from them in the static constructor.
        /// </summary>
        private static readonly DependencyPropertyKey DataItemsPropertyKey;
        private static readonly DependencyPropertyKey DataGroupsPropertyKey;
        private static readonly DependencyPropertyKey GroupedDataItemsPropertyKey;

        public static readonly DependencyProperty DataItemsProperty;
        public static readonly DependencyProperty DataGroupsProperty;
        public static readonly DependencyProperty GroupedDataItemsProperty;

        /// <summary>
        /// Inputs to the layout. They are registered in the static constructor; their change
        /// callbacks push values into projectedView when it exists.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty;
        public static readonly DependencyProperty StartPathProperty;
        public static readonly DependencyProperty DurationPathProperty;
        public static readonly DependencyProperty GroupPathProperty;
        public static readonly DependencyProperty ToolTipPathProperty;
        public static readonly DependencyProperty ToolTipFormatProperty;
        public static readonly DependencyProperty ToolTipTemplateProperty;
        public static readonly DependencyProperty TimelineItemTemplateProperty;
        public static readonly DependencyProperty TimelineInstantItemTemplateProperty;
        public static readonly DependencyProperty ItemTemplateSelectorProperty;
        public static readonly DependencyProperty AutoSortProperty;
        public static readonly DependencyProperty GroupExpandModeProperty;
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty;

        /// <summary>
        /// Null while ItemsSource is null. Every path callback checks it before pushing a value,
        /// and ConfigureProjectedView copies all paths when a new view is created.
        /// </summary>
        private TimelineDataView projectedView;

        /// <summary>
        /// Keys are registered before their DependencyProperty is read at the end.
        /// SelectedItemsPropertyKey and AnnotationsPropertyKey come from field initializers, which
        /// have already run by then.
        /// </summary>
        static RadTimeline()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTimeline), new FrameworkPropertyMetadata(typeof(RadTimeline)));

            ItemsSourceProperty = DependencyPropertyExtensions.Register("ItemsSource", typeof(IEnumerable), typeof(RadTimeline),
                new PropertyMetadata(ItemsSourcePropertyChanged));

            StartPathProperty = DependencyPropertyExtensions.Register("StartPath", typeof(string), typeof(RadTimeline),
                new PropertyMetadata(StartPathPropertyChanged));

            DurationPathProperty = DependencyPropertyExtensions.Register("DurationPath", typeof(string), typeof(RadTimeline),
                new PropertyMetadata(DurationPathPropertyChanged));

            GroupPathProperty = DependencyPropertyExtensions.Register("GroupPath", typeof(string), typeof(RadTimeline),
                new PropertyMetadata(GroupPathPropertyChanged));

            ToolTipPathProperty = DependencyPropertyExtensions.Register("ToolTipPath", typeof(string), typeof(TimeBarBase), new PropertyMetadata(ToolTipPathPropertyChanged));

            ToolTipFormatProperty = DependencyPropertyExtensions.Register("ToolTipFormat", typeof(string), typeof(TimeBarBase), new PropertyMetadata(ToolTipFormatPropertyChanged));

            ToolTipTemplateProperty = DependencyPropertyExtensions.Register("ToolTipTemplate", typeof(DataTemplate), typeof(TimeBarBase), new PropertyMetadata(ToolTipTemplatePropertyChanged));

            TimelineItemTemplateProperty = DependencyPropertyExtensions.Register("TimelineItemTemplate", typeof(DataTemplate), typeof(RadTimeline),
                new PropertyMetadata(TimelineItemTemplateChanged));

            TimelineInstantItemTemplateProperty = DependencyPropertyExtensions.Register("TimelineInstantItemTemplate", typeof(DataTemplate), typeof(RadTimeline),
                new PropertyMetadata(TimelineInstantItemTemplateChanged));

            ItemTemplateSelectorProperty = DependencyPropertyExtensions.Register(ItemTemplateSelectorPropertyName, typeof(DataTemplateSelector), typeof(RadTimeline), new PropertyMetadata());

            // True selects GenerateGroupsDefaultOrder, where rows follow the sweep over start and
            // end edges. False selects GenerateGroupsCustomOrder, where rows follow the source
            // order recorded in OriginalIndex.
            AutoSortProperty = DependencyPropertyExtensions.Register("AutoSort", typeof(bool), typeof(RadTimeline), new PropertyMetadata(true, OnAutoSortChanged));

            GroupExpandModeProperty = DependencyPropertyExtensions.Register("GroupExpandMode", typeof(GroupExpandMode), typeof(RadTimeline),
                new PropertyMetadata(GroupExpandMode.None));

            // Registered with DependencyProperty.Register directly, unlike the others, and
            // defaults to Disabled.
            VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(RadTimeline),
                new PropertyMetadata(ScrollBarVisibility.Disabled, OnVerticalScrollBarVisibilityChanged));

            DataItemsPropertyKey = DependencyPropertyExtensions.RegisterReadOnly("DataItems", typeof(IEnumerable<TimelineDataItem>), typeof(RadTimeline), new PropertyMetadata());
            DataGroupsPropertyKey = DependencyPropertyExtensions.RegisterReadOnly("DataGroups", typeof(List<GroupData>), typeof(RadTimeline), new PropertyMetadata());
            GroupedDataItemsPropertyKey = DependencyPropertyExtensions.RegisterReadOnly("GroupedDataItems", typeof(IEnumerable<TimelineDataItemGroup>), typeof(RadTimeline), new PropertyMetadata());

            RadTimeline.DataItemsProperty = DataItemsPropertyKey.DependencyProperty;
            RadTimeline.DataGroupsProperty = DataGroupsPropertyKey.DependencyProperty;
            RadTimeline.SelectedItemsProperty = SelectedItemsPropertyKey.DependencyProperty;
            RadTimeline.GroupedDataItemsProperty = GroupedDataItemsPropertyKey.DependencyProperty;
            RadTimeline.AnnotationsProperty = AnnotationsPropertyKey.DependencyProperty;
        }

        /// <summary>
        /// Null-safe unwrap of a wrapper to its user data item.
        /// </summary>
        private static object ItemFromTimelineItem(TimelineDataItem timelineDataItem)
        {
            object item = null;
            if (timelineDataItem != null)
            {
                item = timelineDataItem.DataItem;
            }
            return item;
        }

        /// <summary>
        /// Returns null for a null container or for a DataContext that is not a TimelineDataItem.
        /// </summary>
        private static TimelineDataItem TimelineItemFromContainer(TimelineItemControlBase container)
        {
            TimelineDataItem timelineDataItem = null;
            if (container != null && container.DataContext != null)
            {
                timelineDataItem = container.DataContext as TimelineDataItem;
            }
            return timelineDataItem;
        }

        /// <summary>
        /// Lazy iterator: IsSelected is set only as the caller enumerates it, and containers
        /// without a wrapper are skipped.
        /// </summary>
        private static IEnumerable<TimelineDataItem> NewSelectedTimelineItems(IEnumerable<TimelineItemControlBase> newContainers)
        {
            foreach (var container in newContainers)
            {
                var timelineDataItem = TimelineItemFromContainer(container);
                if (timelineDataItem != null)
                {
                    timelineDataItem.IsSelected = true;
                    yield return timelineDataItem;
                }
            }
        }

        /// <summary>
        /// Each element of the non-generic list is cast to TimelineDataItem, so an element of
        /// another type throws InvalidCastException. Null elements and wrappers with a null
        /// DataItem yield nothing.
        /// </summary>
        private static IEnumerable<object> NewSelectedItems(IList newTimelineItems)
        {
            foreach (TimelineDataItem timelineDataItem in newTimelineItems)
            {
                var item = ItemFromTimelineItem(timelineDataItem);
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Walks from the end, so if the list is the one being emptied while this lazy sequence is
        /// consumed, removing the current element does not shift the elements still to be visited.
        /// It sets IsSelected false on each wrapper it yields.
        /// </summary>
        private static IEnumerable<TimelineDataItem> OldSelectedTimelineItems(IList<TimelineDataItem> oldTimelineItems)
        {
            for (var i = oldTimelineItems.Count() - 1; i >= 0; i--)
            {
                var timelineDataItem = oldTimelineItems[i];
                timelineDataItem.IsSelected = false;
                yield return timelineDataItem;
            }
        }

        /// <summary>
        /// Same backward walk, but the skipped wrapper, compared by reference, is neither
        /// deselected nor yielded.
        /// </summary>
        private static IEnumerable<TimelineDataItem> OldSelectedTimelineItems(IList<TimelineDataItem> oldTimelineItems, TimelineDataItem timelineItemToSkip)
        {
            for (var i = oldTimelineItems.Count() - 1; i >= 0; i--)
            {
                var timelineDataItem = oldTimelineItems[i];
                if (timelineItemToSkip != timelineDataItem)
                {
                    timelineDataItem.IsSelected = false;
                    yield return timelineDataItem;
                }
            }
        }

        /// <summary>
        /// Unwraps wrappers taken from change-event item lists, dropping any with a null DataItem.
        /// </summary>
        private static IEnumerable<object> OldSelectedItems(IList oldTimelineItems)
        {
            foreach (TimelineDataItem timelineDataItem in oldTimelineItems)
            {
                var item = ItemFromTimelineItem(timelineDataItem);
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Backward walk over a data-item list. The Reset branch passes SelectedItems itself here
        /// while removing from it.
        /// </summary>
        private static IEnumerable<object> OldSelectedItems(IList<object> oldItems)
        {
            for (var i = oldItems.Count() - 1; i >= 0; i--)
            {
                var item = oldItems[i];
                yield return item;
            }
        }

        /// <summary>
        /// Linear scan of the item container's children, matching by Equals on the wrapper. It
        /// returns null when the container part is missing or the wrapper has no realized
        /// container.
        /// </summary>
        private TimelineItemControlBase ContainerFromTimelineItem(TimelineDataItem timelineItem)
        {
            var container = this.TimelineItemContainer;
            if (container != null)
            {
                foreach (var child in container.GetChildren<TimelineItemControlBase>())
                {
                    if (child.DataContext != null)
                    {
                        var childTimelineItem = child.DataContext as TimelineDataItem;
                        if (childTimelineItem != null)
                        {
                            if (childTimelineItem.Equals(timelineItem))
                            {
                                return child;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search through every group's wrappers, comparing with DataItem.Equals. Every
        /// wrapper's DataItem must be non-null for this call to work. The result depends on
        /// GroupedDataItems, so lookups fail until GenerateGroups has run with data.
        /// </summary>
        private TimelineDataItem TimelineItemFromItem(object dataItem)
        {
            foreach (var group in this.GroupedDataItems)
            {
                foreach (var item in group.DataItems)
                {
                    if (item.DataItem.Equals(dataItem))
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Data-item variants for the SelectedItems side. Null or unknown objects are skipped or
        /// give null, and found wrappers get IsSelected set to true as they are yielded or
        /// returned.
        /// </summary>
        private IEnumerable<TimelineDataItem> NewSelectedTimelineItems(IList newItems)
        {
            foreach (var item in newItems)
            {
                if (item != null)
                {
                    var timelineItem = this.TimelineItemFromItem(item);
                    if (timelineItem != null)
                    {
                        timelineItem.IsSelected = true;
                        yield return timelineItem;
                    }
                }
            }
        }

        private TimelineDataItem NewSelectedTimelineItem(object item)
        {
            if (item != null)
            {
                var timelineItem = this.TimelineItemFromItem(item);
                if (timelineItem != null)
                {
                    timelineItem.IsSelected = true;
                    return timelineItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Counterparts that clear IsSelected instead, again skipping null and unknown objects.
        /// </summary>
        private IEnumerable<TimelineDataItem> OldSelectedTimelineItems(IList oldItems)
        {
            foreach (var item in oldItems)
            {
                if (item != null)
                {
                    var timelineItem = this.TimelineItemFromItem(item);
                    if (timelineItem != null)
                    {
                        timelineItem.IsSelected = false;
                        yield return timelineItem;
                    }
                }
            }
        }

        private TimelineDataItem OldSelectedTimelineItem(object item)
        {
            if (item != null)
            {
                var timelineItem = this.TimelineItemFromItem(item);
                if (timelineItem != null)
                {
                    timelineItem.IsSelected = false;
                    return timelineItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Backward walk that deselects and yields only wrappers whose realized container is not in
        /// containersToSkip. It performs one container scan per wrapper.
        /// </summary>
        private IEnumerable<TimelineDataItem> OldSelectedTimelineItems(IList<TimelineDataItem> oldTimelineItems, IEnumerable<TimelineItemControlBase> containersToSkip)
        {
            for (var i = oldTimelineItems.Count() - 1; i >= 0; i--)
            {
                var timelineDataItem = oldTimelineItems[i];
                if (!containersToSkip.Contains(this.ContainerFromTimelineItem(timelineDataItem)))
                {
                    timelineDataItem.IsSelected = false;
                    yield return timelineDataItem;
                }
            }
        }


        /// <summary>
        /// The template selector is built first, from the template properties' default values;
        /// later template changes reach it through the change callbacks. The three layout lists
        /// start as empty lists, so TimelineItemFromItem can iterate before any source is set.
        /// </summary>
        public RadTimeline()
        {
            this.ItemTemplateSelector = this.CreateDefaultTemplateSelector();
            this.DataGroups = new List<GroupData>();
            this.DataItems = new List<TimelineDataItem>();
            this.GroupedDataItems = new List<TimelineDataItemGroup>();
            this.InitializeSelection();
            this.InitializeAnnotations();
        }

        [Description("Gets or sets items source property")]
        [Category("Common Properties")]
        public IEnumerable ItemsSource
        {
            get
            {
                return this.GetValue(ItemsSourceProperty) as IEnumerable;
            }
            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        [Category("Common Properties")]
        [Description("Gets or sets the start path property")]
        public string StartPath
        {
            get
            {
                return (string)this.GetValue(StartPathProperty);
            }
            set
            {
                this.SetValue(StartPathProperty, value);
            }
        }

        [Description("Gets or sets the duration path property")]
        [Category("Common Properties")]
        public string DurationPath
        {
            get
            {
                return (string)this.GetValue(DurationPathProperty);
            }
            set
            {
                this.SetValue(DurationPathProperty, value);
            }
        }

        [Description("Gets or sets the group path property")]
        [Category("Common Properties")]
        public string GroupPath
        {
            get
            {
                return (string)this.GetValue(GroupPathProperty);
            }
            set
            {
                this.SetValue(GroupPathProperty, value);
            }
        }

        [Category("Common Properties")]
        [Description("Gets or sets the tooltip path property")]
        public string ToolTipPath
        {
            get
            {
                return (string)this.GetValue(ToolTipPathProperty);
            }
            set
            {
                this.SetValue(ToolTipPathProperty, value);
            }
        }

        [Category("Common Properties")]
        [Description("Gets or sets the tooltip format property")]
        public string ToolTipFormat
        {
            get
            {
                return (string)this.GetValue(ToolTipFormatProperty);
            }
            set
            {
                this.SetValue(ToolTipFormatProperty, value);
            }
        }

        [Description("Gets or sets the tooltip template property")]
        [Category("Common Properties")]
        public DataTemplate ToolTipTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ToolTipTemplateProperty);
            }
            set
            {
                this.SetValue(ToolTipTemplateProperty, value);
            }
        }

        [Description("Gets or sets the event template property")]
        [Category("Common Properties")]
        public DataTemplate TimelineItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(TimelineItemTemplateProperty);
            }
            set
            {
                this.SetValue(TimelineItemTemplateProperty, value);
            }
        }

        [Category("Common Properties")]
        [Description("Gets or sets the instant event template property")]
        public DataTemplate TimelineInstantItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(TimelineInstantItemTemplateProperty);
            }
            set
            {
                this.SetValue(TimelineInstantItemTemplateProperty, value);
            }
        }

        public DataTemplateSelector ItemTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)this.GetValue(ItemTemplateSelectorProperty);
            }
            set
            {
                this.SetValue(ItemTemplateSelectorProperty, value);
            }
        }

        public bool AutoSort
        {
            get
            {
                return (bool)this.GetValue(AutoSortProperty);
            }
            set
            {
                this.SetValue(AutoSortProperty, value);
            }
        }

        public GroupExpandMode GroupExpandMode
        {
            get
            {
                return (GroupExpandMode)this.GetValue(GroupExpandModeProperty);
            }
            set
            {
                this.SetValue(GroupExpandModeProperty, value);
            }
        }

        [Description("Gets or sets a value that indicates whether a vertical scrollBar should be displayed.")]
        [Category("Behavior")]
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get
            {
                return (ScrollBarVisibility)this.GetValue(VerticalScrollBarVisibilityProperty);
            }
            set
            {
                this.SetValue(VerticalScrollBarVisibilityProperty, value);
            }
        }

        /// <summary>
        /// DataItems, DataGroups and GroupedDataItems are outputs only; GenerateGroups replaces
        /// them with new lists on each run.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerable<TimelineDataItem> DataItems
        {
            get { return (IEnumerable<TimelineDataItem>)this.GetValue(DataItemsProperty); }
            private set { this.SetValue(DataItemsPropertyKey, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public List<GroupData> DataGroups
        {
            get { return (List<GroupData>)this.GetValue(DataGroupsProperty); }
            private set { this.SetValue(DataGroupsPropertyKey, value); }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerable<TimelineDataItemGroup> GroupedDataItems
        {
            // GenerateGroups always stores a List<TimelineDataItemGroup>, so this cast succeeds.
            get { return (IList<TimelineDataItemGroup>)this.GetValue(GroupedDataItemsProperty); }
            private set { this.SetValue(GroupedDataItemsPropertyKey, value); }
        }

        internal TimelineItemContainer TimelineItemContainer
        {
            get;
            set;
        }

        /// <summary>
        /// Grouping is on whenever GroupPath is non-empty. Each item's Group value, the grouping
        /// key, comes from the view's GroupPath.
        /// </summary>
        private bool IsDataGrouped
        {
            get
            {
                return !string.IsNullOrEmpty(this.GroupPath);
            }
        }

        /// <summary>
        /// Parts are looked up after the base template is applied. Pending annotations can only be
        /// attached after TimelineAnnotationsPanel has been set, which is why this order is needed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.TimelineItemContainer = this.GetTemplateChild(TimelineItemContainerPartName) as TimelineItemContainer;
            this.TimelineAnnotationsPanel = this.GetTemplateChild(TimelineAnnotationsPanelPartName) as TimelineAnnotationsPanel;
            this.AttachAnnotations();
        }

        /// <summary>
        /// Sets the default style key for StyleManager once the control is initialized.
        /// </summary>
        [Description("Raises the E:System.Windows.FrameworkElement.Initialized event. This method is invoked whenever P:System.Windows.FrameworkElement.IsInitialized is set to true internally.")]
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadTimeline));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadTimelineAutomationPeer(this);
        }

        /// <summary>
        /// Each layout path is pushed into the view and the layout is rebuilt. Before ItemsSource
        /// is set nothing happens, and ConfigureProjectedView later copies the current path.
        /// </summary>
        private static void StartPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            if (timeline.projectedView != null)
            {
                timeline.projectedView.StartPath = timeline.StartPath;
                timeline.GenerateGroups();
            }
        }

        private static void DurationPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            if (timeline.projectedView != null)
            {
                timeline.projectedView.DurationPath = timeline.DurationPath;
                timeline.GenerateGroups();
            }
        }

        private static void GroupPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            if (timeline.projectedView != null)
            {
                timeline.projectedView.GroupPath = timeline.GroupPath;
                timeline.GenerateGroups();
            }
        }

        /// <summary>
        /// Tooltip settings are only passed to the view; they do not change the layout, so no
        /// regeneration follows.
        /// </summary>
        private static void ToolTipPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            if (timeline.projectedView != null)
            {
                timeline.projectedView.ToolTipPath = timeline.ToolTipPath;
            }
        }

        private static void ToolTipFormatPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            if (timeline.projectedView != null)
            {
                timeline.projectedView.ToolTipFormat = timeline.ToolTipFormat;
            }
        }

        private static void ToolTipTemplatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            if (timeline.projectedView != null)
            {
                timeline.projectedView.ToolTipTemplate = timeline.ToolTipTemplate;
            }
        }

        /// <summary>
        /// The new template reaches the selector only when it is a TimelineItemTemplateSelector, so
        /// a custom ItemTemplateSelector is not changed.
        /// </summary>
        private static void TimelineItemTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            TimelineItemTemplateSelector selector = timeline.ItemTemplateSelector as TimelineItemTemplateSelector;
            if (selector != null)
            {
                selector.TimelineItemTemplate = e.NewValue as DataTemplate;
            }
        }

        private static void TimelineInstantItemTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            TimelineItemTemplateSelector selector = timeline.ItemTemplateSelector as TimelineItemTemplateSelector;
            if (selector != null)
            {
                selector.TimelineInstantItemTemplate = e.NewValue as DataTemplate;
            }
        }

        /// <summary>
        /// Switches between sweep layout and source-order layout by rebuilding the groups, but only
        /// once there is a view.
        /// </summary>
        private static void OnAutoSortChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            if (timeline.projectedView != null)
            {
                timeline.GenerateGroups();
            }
        }

        /// <summary>
        /// Resets the groups panel's scroll bar and remeasures the panel, so the new visibility
        /// takes effect. It does nothing before the template supplies the item container.
        /// </summary>
        private static void OnVerticalScrollBarVisibilityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadTimeline timeline = sender as RadTimeline;
            if (timeline.TimelineItemContainer != null)
            {
                TimelineItemGroupsPanel panel = timeline.TimelineItemContainer.GetItemsPanel() as TimelineItemGroupsPanel;
                if (panel != null)
                {
                    if (panel.VerticalScrollBar != null)
                    {
                        panel.VerticalScrollBar.ResetScollBarSelection();
                    }
                    panel.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Each item contributes a start edge (true) and an end edge (false). Their relative order
        /// comes from EdgeData's own comparison.
        /// </summary>
        private static IEnumerable<EdgeData> GetEdges(TimelineDataItem data)
        {
            yield return new EdgeData(data, true);
            yield return new EdgeData(data, false);
        }

        private static void ItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((RadTimeline)sender).ItemsSourcePropertyChanged(e.NewValue as IEnumerable);
        }

        /// <summary>
        /// Sweep layout. currentLevel counts items that have started but not ended, and each time
        /// it falls back to zero, the items seen since the last time form one GroupData cluster.
        /// Rows are reused as items end, so the RowsCount of a cluster is its largest overlap,
        /// unless instant rows raise it.
        /// </summary>
        private static void GenerateGroupsDefaultOrder(List<TimelineDataItem> dataItems, IList<GroupData> dataGroups, long periodStartTicks)
        {
            int index = 0;
            int currentLevel = 0;
            int rowCount = 0;
            List<TimelineDataItem> processedItems = new List<TimelineDataItem>();
            long groupStartTicks = periodStartTicks;
            long groupEndTicks = periodStartTicks;
            List<int> reusedRowIndices = new List<int>();

            // Rows for zero-duration items are built once for the whole list passed in, before the
            // sweep, so those items already hold their RowIndex.
            RowData[] instantItemsRows = GenerateInstantItemsRows(dataItems).ToArray();

            var edges = dataItems.SelectMany(GetEdges).OrderBy(e => e);

            // Example with no instant items and edges sorted as A start, B start, B end, A end, C
            // start, C end. A gets row 0 and B gets row 1. B's end puts row 1 in the reuse pool
            // and A's end puts row 0 there. The level then reaches zero, so a cluster with
            // RowsCount 2 holding A and B is added. C then opens a new cluster at row 0.
            foreach (EdgeData edge in edges)
            {
                TimelineDataItem data = edge.DataItem;
                bool isInstant = data.Duration == TimeSpan.Zero;
                if (edge.IsStart)
                {
                    currentLevel++;
                    data.Index = index++;
                    // rowCount is reset to zero only when a cluster closes, and becomes at least 1
                    // after any start, so this branch runs once per cluster, at its first start
                    // edge.
                    if (rowCount == 0)
                    {
                        groupStartTicks = data.Start.Ticks;
                    }

                    if (!isInstant)
                    {
                        bool rowFound = false;

                        //iterate all created rows. If a row is freed and can accept the new data, assign the data
                        foreach (var instantItemsRow in instantItemsRows)
                        {
                            rowFound = instantItemsRow.IsFree && instantItemsRow.FitItem(data);
                            if (rowFound)
                            {
                                data.RowIndex = instantItemsRow.RowIndex;
                                instantItemsRow.IsFree = false;
                                break;
                            }
                            rowCount = Math.Max(rowCount, instantItemsRow.RowIndex + 1);
                        }

                        //create new row and assign item to it
                        if (!rowFound)
                        {
                            // Without freed rows the item opens the next row. Otherwise it takes
                            // the lowest freed index. Example: if rows 3 and 1 were freed, it
                            // takes row 1, and row 3 stays in the pool.
                            if (reusedRowIndices.Count == 0)
                            {
                                data.RowIndex = rowCount;
                            }
                            else
                            {
                                data.RowIndex = reusedRowIndices.Min();
                                reusedRowIndices.Remove(data.RowIndex);
                            }
                        }
                    }

                    // Also covers instant items, whose RowIndex came from
                    // GenerateInstantItemsRows.
                    rowCount = Math.Max(rowCount, data.RowIndex + 1);
                    processedItems.Add(data);
                }
                else
                {
                    currentLevel--;
                    if (!isInstant)
                    {
                        //if instant items do not overlay at least an instant item, free the row and expose it for reuse
                        if (data.RowIndex < instantItemsRows.Length)
                        {
                            instantItemsRows[data.RowIndex].IsFree = true;
                        }
                        else
                        {
                            reusedRowIndices.Add(data.RowIndex);
                        }
                    }

                    // The cluster closes. Its end time is the End of the item whose end edge
                    // closed it, and processedItems is copied because it is cleared right after.
                    // The row pool is reset so the next cluster starts at row 0.
                    if (currentLevel == 0)
                    {
                        groupEndTicks = data.End.Ticks;
                        RadTimeline.AddGroup(rowCount, processedItems.ToList(), dataGroups, groupStartTicks, groupEndTicks);
                        rowCount = 0;
                        processedItems.Clear();
                        reusedRowIndices.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Same clustering as the sweep layout, but no rows are assigned during the sweep. isFirst
        /// plays the role rowCount plays there, and AddGroupCustomOrder assigns rows per cluster.
        /// </summary>
        private static void GenerateGroupsCustomOrder(List<TimelineDataItem> dataItems, IList<GroupData> dataGroups, long periodStartTicks)
        {
            int index = 0;
            int currentLevel = 0;

            bool isFirst = true;
            List<TimelineDataItem> processedItems = new List<TimelineDataItem>();
            long groupStartTicks = periodStartTicks;
            long groupEndTicks = periodStartTicks;

            var edges = dataItems.SelectMany(GetEdges).OrderBy(e => e);

            foreach (EdgeData edge in edges)
            {
                TimelineDataItem data = edge.DataItem;

                if (edge.IsStart)
                {
                    currentLevel++;
                    data.Index = index++;

                    if (isFirst)
                    {
                        isFirst = false;
                        groupStartTicks = data.Start.Ticks;
                    }

                    processedItems.Add(data);
                }
                else
                {
                    currentLevel--;

                    if (currentLevel == 0)
                    {
                        groupEndTicks = data.End.Ticks;
                        RadTimeline.AddGroupCustomOrder(processedItems.ToList(), dataGroups, groupStartTicks, groupEndTicks);
                        isFirst = true;
                        processedItems.Clear();
                    }
                }
            }
        }
        
        /// <summary>
        /// Zero-duration items that share a Start get rows 0, 1, 2 and so on, and each of those
        /// rows records that date as a break point. Example: X and Y at t1 and Z at t2 give X row
        /// 0, Y row 1 and Z row 0; row 0 has break points t1 and t2, row 1 only t1. BreakRow then
        /// runs on every row.
        /// </summary>
        private static List<RowData> GenerateInstantItemsRows(IList<TimelineDataItem> items)
        {
            var instantItemsRows = new List<RowData>();
            
            var groupedInstantItems = from item in items.Where(item => item.Duration == TimeSpan.Zero).OrderBy(item => item.Start)
                                      group item by item.Start into datesGroup
                                      orderby datesGroup.Key
                                      select datesGroup;
            foreach (var dateGroup in groupedInstantItems)
            {
                var instantItems = dateGroup.ToList();
                for (int i = 0, count = instantItems.Count; i < count; i++)
                {
                    int rowIndex = i;
                    instantItems[i].RowIndex = rowIndex;
                    if (instantItemsRows.Count() <= rowIndex)
                    {
                        instantItemsRows.Add(new RowData(rowIndex));
                    }
                    instantItemsRows[rowIndex].BreakPoints.Add(dateGroup.Key);
                }
            }

            foreach (var instantItemsRow in instantItemsRows)
            {
                instantItemsRow.BreakRow();
            }

            return instantItemsRows;
        }

        /// <summary>
        /// Stamps the cluster's row count onto every item in it before recording the cluster.
        /// </summary>
        private static void AddGroup(int rowsCount, List<TimelineDataItem> dataItems, IList<GroupData> dataGroups, long startTicks, long endTicks)
        {
            if (dataItems != null)
            {
                dataItems.ForEach(row => row.RowsInGroup = rowsCount);
            }
            dataGroups.Add(new GroupData()
            {
                RowsCount = rowsCount,
                DataItems = dataItems,
                StartTicks = startTicks,
                EndTicks = endTicks
            });
        }

        /// <summary>
        /// Rows are filled in source order (OriginalIndex). Each item goes to the first existing
        /// row whose FitItem accepts it, otherwise to a new row with the next index. RowsCount is
        /// the number of rows created.
        /// </summary>
        private static void AddGroupCustomOrder(List<TimelineDataItem> dataItems, IList<GroupData> dataGroups, long startTicks, long endTicks)
        {
            List<RowDataCustomOrder> uniqueRows = new List<RowDataCustomOrder>();

            int newIndex = 0;

            var orderedItems = dataItems.OrderBy(item => item.OriginalIndex);

            foreach (var item in orderedItems)
            {
                bool fitted = false;

                foreach (RowDataCustomOrder row in uniqueRows)
                {
                    fitted = row.FitItem(item);
                    if (fitted)
                    {
                        item.RowIndex = row.RowIndex;
                        break;
                    }
                }


                if (!fitted)
                {
                    RowDataCustomOrder row = new RowDataCustomOrder(newIndex++);
                    uniqueRows.Add(row);

                    fitted = row.FitItem(item);

                    if (fitted)
                    {
                        item.RowIndex = row.RowIndex;
                    }
                }
            }

            RadTimeline.AddGroup(uniqueRows.Count, dataItems, dataGroups, startTicks, endTicks);
        }

        /// <summary>
        /// The outputs are replaced with empty lists first, so every early return, whether there is
        /// no view, StartPath is empty or the view is empty, leaves an empty layout. In the grouped
        /// branch only GroupedDataItems is filled; DataGroups and DataItems stay empty.
        /// </summary>
        private void GenerateGroups() 
        {
            this.DataGroups = new List<GroupData>();
            this.DataItems = new List<TimelineDataItem>();
            this.GroupedDataItems = new List<TimelineDataItemGroup>();

            if (this.projectedView == null || String.IsNullOrEmpty(this.StartPath))
            {
                return;
            }

            var dataItems = this.projectedView.ToList();

            if (dataItems.Count == 0)
            {
                return;
            }

            // OriginalIndex records each item's position in the view's list, and only the
            // custom-order layout reads it.
            if (!AutoSort)
            {
                for (int i = 0, count = dataItems.Count(); i < count; i++)
                {
                    dataItems[i].OriginalIndex = i;
                }
            }

            bool makeGroups = true;

            IEnumerable<IGrouping<object, TimelineDataItem>> itemsByGroupName = null;
            if (this.IsDataGrouped)
            {
                itemsByGroupName = dataItems.GroupBy(item => item.Group);
                // If any item has a null group key, the grouped branch is skipped and every item
                // is laid out in one unnamed group. Example: Group values "X", "Y" and null give
                // one group, not three.
                if (itemsByGroupName.Any(group => group.Key == null))
                {
                    makeGroups = false;
                }
            }

            // Initial cluster bounds only; each cluster overwrites its start with the Start of its
            // first item.
            long periodStartTicks = this.PeriodStart.Ticks;

            if (this.IsDataGrouped)
            {
                if (makeGroups && itemsByGroupName != null) //grouped data
                {
                    var newGroupedDataItems = new List<TimelineDataItemGroup>();
                    foreach (var groupDataItems in itemsByGroupName)
                    {
                        // Keys are non-null here because of the makeGroups check, and their
                        // ToString becomes the group name.
                        var name = groupDataItems.Key.ToString();
                        var model = new TimelineDataItemGroup(name);
                        newGroupedDataItems.Add(model);
                        var groupedTimelineItems = groupDataItems.ToList();
                        var dataGroups = model.DataGroups;
                        if (this.AutoSort)
                        {
                            GenerateGroupsDefaultOrder(groupedTimelineItems, dataGroups, periodStartTicks);
                        }
                        else
                        {
                            GenerateGroupsCustomOrder(groupedTimelineItems, dataGroups, periodStartTicks);
                        } 
                    }
                    this.GroupedDataItems = newGroupedDataItems;
                    return;
                }
            }
            //ungrouped data
            var dataItemGroups = new List<TimelineDataItemGroup>();
            var noGroupName = new TimelineDataItemGroup(null);
            dataItemGroups.Add(noGroupName);
            var unsortedItems = dataItems.ToList();
            var newDataGroups = noGroupName.DataGroups;

            if (this.AutoSort)
            {
                GenerateGroupsDefaultOrder(unsortedItems, newDataGroups, periodStartTicks);
            }
            else
            {
                GenerateGroupsCustomOrder(unsortedItems, newDataGroups, periodStartTicks);
            }
            this.GroupedDataItems = dataItemGroups;
            this.DataGroups = noGroupName.DataGroups;
            this.DataItems = noGroupName.DataItems;

        }

        /// <summary>
        /// Selection is cleared first, while the old wrappers can still be found in
        /// GroupedDataItems. The old view is unhooked and disposed, the new one gets every path
        /// through ConfigureProjectedView, and then the layout is rebuilt. A null source leaves an
        /// empty layout.
        /// </summary>
        private void ItemsSourcePropertyChanged(IEnumerable newSource) 
        {
            this.ClearSelection();
            if (projectedView != null)
            {
                projectedView.ItemChanged -= new EventHandler<ItemChangedEventArgs>(ProjectedViewItemChanged);
                projectedView.CollectionChanged -= ProjectedViewCollectionChanged;
                projectedView.Dispose();
            }
            if (newSource == null) 
            {
                projectedView = null;
            } 
            else 
            {
                projectedView = new TimelineDataView(newSource);
                projectedView.ItemChanged += new EventHandler<ItemChangedEventArgs>(ProjectedViewItemChanged);
                projectedView.CollectionChanged += ProjectedViewCollectionChanged;
                ConfigureProjectedView();
            }

            GenerateGroups();
        }

        /// <summary>
        /// Remove and Replace deselect the removed wrappers, Reset clears all selection, and Add
        /// and Move leave the selection as it is. Every action rebuilds the layout.
        /// </summary>
        private void ProjectedViewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    var removedItems = e.OldItems.Cast<TimelineDataItem>().ToList();
                    this.ClearSelection(removedItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    this.ClearSelection();
                    break;
            }
            this.GenerateGroups();
        }

        /// <summary>
        /// Only Start and Duration changes on an item rebuild the layout; changes to other
        /// properties do not.
        /// </summary>
        private void ProjectedViewItemChanged(object sender, ItemChangedEventArgs e)
        {
            if (e.PropertyName == "Start" || e.PropertyName == "Duration")
            {
                GenerateGroups();
            }
        }

        /// <summary>
        /// Copies all six settings into a new view; the caller rebuilds the groups afterwards.
        /// </summary>
        private void ConfigureProjectedView()
        {
            projectedView.StartPath = StartPath;
            projectedView.DurationPath = DurationPath;
            projectedView.GroupPath = GroupPath;
            projectedView.ToolTipPath = ToolTipPath;
            projectedView.ToolTipTemplate = ToolTipTemplate;
            projectedView.ToolTipFormat = ToolTipFormat;
        }

        /// <summary>
        /// Captures the template property values at construction; later changes are pushed in by
        /// TimelineItemTemplateChanged and TimelineInstantItemTemplateChanged.
        /// </summary>
        private DataTemplateSelector CreateDefaultTemplateSelector()
        {
            TimelineItemTemplateSelector selector = new TimelineItemTemplateSelector()
            {
                TimelineInstantItemTemplate = this.TimelineInstantItemTemplate,
                TimelineItemTemplate = this.TimelineItemTemplate
            };
            return selector;
        }
    }
}
