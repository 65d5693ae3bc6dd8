/*
 * Hosts expandable group controls and coordinates how they open and close. A child group reports
 * each accepted IsExpanded change to ExpandCollapseGroup. Depending on GroupExpandMode, that
 * method collapses the other groups, animates the change together with the height changes of other
 * expanded groups, or lets the group switch its own visual state. Changing GroupExpandMode expands
 * every group when the new mode is None and collapses every group otherwise, with each group's
 * animation suspended for the change. While coordinated animations run, child resizing in the
 * items panel is suspended, and it resumes once no group in the panel is still animating.
 */
namespace Telerik.Windows.Controls.Timeline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents an ItemsControl that expands and collapses it's child items.
    /// </summary>
    public class ExpandableHeaderedItemsContainer : ItemsControl
    {
        internal const string GroupExpandModePropertyName = "GroupExpandMode";

        /// <summary>
        /// Defaults to None. In that mode prepared containers are forced expanded, and switching to
        /// it expands all groups.
        /// </summary>
        public static readonly DependencyProperty GroupExpandModeProperty = DependencyPropertyExtensions.Register(GroupExpandModePropertyName, typeof(GroupExpandMode), typeof(ExpandableHeaderedItemsContainer), new PropertyMetadata(GroupExpandMode.None, OnGroupExpandModeChanged));

        /// <summary>
        /// Gets or sets a value that indicates how many child items can be expanded simultaneously
        /// </summary>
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

        /// <summary>
        /// Called by a group after its IsExpanded value has changed and its Expanded or Collapsed
        /// event was raised, so the group already holds the new value here.
        /// </summary>
        internal void ExpandCollapseGroup(ExpandableHeaderedItemsControl group)
        {
            var groupExpandMode = this.GroupExpandMode;
            var isGroupExpanded = group.IsExpanded;
            // In Single mode, opening a group closes every other group; each of those changes
            // re-enters this method through that group's own IsExpanded handler.
            if (isGroupExpanded && groupExpandMode == GroupExpandMode.Single)
            {
                this.CollapseAllAnimated(group);
            }

            // Only Multiple mode with an animatable group takes the coordinated path; None and
            // Single modes fall through to the group switching its own state, which animates it
            // alone when it can.
            if (group.ShouldPlayAnimation && groupExpandMode == GroupExpandMode.Multiple)
            {
                // Heights of the other expanded groups are read before this group changes the
                // layout, so they can be compared with their heights afterward.
                var expandedGroups = this.GetExpandedGroupsStartHeight(group);
                // Applies the group's target visual state and content visibility with a layout
                // update, and suspends child resizing in the panel until EndGroupAnimation resumes
                // it.
                this.PrepareExpandCollapseAnimation(group);
                // For example, a neighbour that was 200 high and is 120 after the layout pass gets
                // a resize animation from 200 to 120; unchanged neighbours get none.
                var resizeAnimations = BeginResizeAnimations(expandedGroups);
                
                // A collapse animation is started before the neighbours' resize animations, and an
                // expand animation after them.
                if (!isGroupExpanded)
                {
                    this.RunCollapseAnimation(group);
                }

                this.RunResizeAnimations(resizeAnimations);

                if (isGroupExpanded)
                {
                    this.RunExpandAnimation(group);
                }
            }
            else
            {
                group.ExpandCollapse();
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var dataItemGroup = item as TimelineDataItemGroup;
            var expandableItem = element as ExpandableHeaderedItemsControl;
            if (expandableItem != null)
            {
                // Containers for items that are not keyed groups, and every container in None
                // mode, start expanded. IsExpanded is set before IsLinked, so the group's change
                // handler returns early and raises no events here.
                if (dataItemGroup == null || dataItemGroup.GroupKey == null || this.GroupExpandMode == GroupExpandMode.None)
                {
                    expandableItem.IsExpanded = true;
                }

                // Linking lets later IsExpanded changes raise events and reach
                // ExpandCollapseGroup.
                expandableItem.IsLinked = true;
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var expandableItem = element as ExpandableHeaderedItemsControl;
            if (expandableItem != null)
            {
                // Unlinking stops a cleared container from reporting expand changes back to this
                // container.
                expandableItem.IsLinked = false;
            }

            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Returns only the groups whose content height changed across the layout pass, each mapped
        /// to a two-element array of start and end height, and pins each one at its start height so
        /// its animation begins there.
        /// </summary>
        private static Dictionary<ExpandableHeaderedItemsControl, double[]> BeginResizeAnimations(Dictionary<ExpandableHeaderedItemsControl, double> expandedGroups)
        {
            var resizingGroups = new Dictionary<ExpandableHeaderedItemsControl, double[]>();
            foreach (var kvp in expandedGroups)
            {
                var group = kvp.Key;
                var startSize = kvp.Value;
                // Read after PrepareExpandCollapseAnimation updated the layout, so this is the
                // height the group will settle at.
                var endSize = group.ContentControl.ActualHeight;
                if (startSize != endSize)
                {
                    group.BeginAnimation(startSize);
                    resizingGroups.Add(group, new[] { startSize, endSize });
                }
            }
            
            return resizingGroups;
        }
        
        private static void OnGroupExpandModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var groupsContainer = sender as ExpandableHeaderedItemsContainer;
            if (groupsContainer != null)
            {
                groupsContainer.OnGroupExpandModeChanged();
            }
        }

        private void OnGroupExpandModeChanged()
        {
            // Switching to any mode other than None collapses all groups, so every mode change
            // starts from a uniform state.
            if (this.GroupExpandMode == GroupExpandMode.None)
            {
                this.ExpandAll();
            }
            else
            {
                this.CollapseAll();
            }
        }

        private void ExpandAll()
        {
            var panel = this.GetItemsPanel();
            if (panel != null)
            {
                foreach (object item in panel.Children)
                {
                    var groupItem = item as ExpandableHeaderedItemsControl;
                    if (groupItem != null)
                    {
                        // Suspending makes ShouldPlayAnimation false, so the change is applied
                        // without animation; the group's events are still raised if it is linked.
                        groupItem.SuspendAnimation();
                        groupItem.IsExpanded = true;
                        groupItem.ResumeAnimation();
                    }
                }
            }
        }

        private void CollapseAll()
        {
            var panel = this.GetItemsPanel();
            if (panel != null)
            {
                foreach (object item in panel.Children)
                {
                    var groupItem = item as ExpandableHeaderedItemsControl;
                    if (groupItem != null)
                    {
                        groupItem.SuspendAnimation();
                        groupItem.IsExpanded = false;
                        groupItem.ResumeAnimation();
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsExpanded without suspending animation, so each collapsed group may animate on its
        /// own through its change handler.
        /// </summary>
        private void CollapseAllAnimated(ExpandableHeaderedItemsControl groupToSkip)
        {
            var panel = this.GetItemsPanel();
            if (panel != null)
            {
                foreach (object item in panel.Children)
                {
                    var groupItem = item as ExpandableHeaderedItemsControl;
                    if (groupItem != null && groupItem != groupToSkip)
                    {
                        groupItem.IsExpanded = false;
                    }
                }
            }
        }

        private Dictionary<ExpandableHeaderedItemsControl, double> GetExpandedGroupsStartHeight(ExpandableHeaderedItemsControl groupToSkip)
        {
            var result = new Dictionary<ExpandableHeaderedItemsControl, double>();
            // Only a TimelineItemGroupsPanel is inspected; with any other panel no heights are
            // collected and no resize animations run.
            var panel = this.GetItemsPanel() as TimelineItemGroupsPanel;
            if (panel != null)
            {
                foreach (ExpandableHeaderedItemsControl group in panel.Children)
                {
                    if (groupToSkip != group && group.IsExpanded)
                    {
                        var startHeight = group.ContentControl.ActualHeight;
                        result.Add(group, startHeight);
                    }
                }
            }

            return result;
        }

        private void PrepareExpandCollapseAnimation(ExpandableHeaderedItemsControl group)
        {
            group.PrepareForAnimation();
            var panel = this.GetItemsPanel() as TimelineItemGroupsPanel;
            if (panel != null)
            {
                panel.SuspendChildrenResize();
            }
        }

        /// <summary>
        /// Completion callback of every coordinated animation; child resizing resumes only when the
        /// last animating group in the panel finishes, so overlapping collapse, expand and resize
        /// animations share one suspension.
        /// </summary>
        private void EndGroupAnimation(ExpandableHeaderedItemsControl group)
        {
            group.EndAnimation();
            var panel = this.GetItemsPanel() as TimelineItemGroupsPanel;
            if (panel != null)
            {
                var playingAnimation = panel.ChildrenOfType<ExpandableHeaderedItemsControl>().Any(child => child.IsPlayingAnimation);
                if (!playingAnimation)
                {
                    panel.ResumeChildrenResize();
                }
            }
        }

        private void RunCollapseAnimation(ExpandableHeaderedItemsControl group)
        {
            // The collapse animation starts from the content's current ActualHeight, with the
            // content made visible again for its duration.
            group.BeginAnimation(group.ContentControl.ActualHeight);
            group.PlayAnimation(() => this.EndGroupAnimation(group), ExpandableHeaderedItemsControl.CollapseAnimationName);
        }

        private void RunExpandAnimation(ExpandableHeaderedItemsControl group)
        {
            // The expand animation starts from zero height.
            group.BeginAnimation(0);
            group.PlayAnimation(() => this.EndGroupAnimation(group), ExpandableHeaderedItemsControl.ExpandAnimationName);
        }

        private void RunResizeAnimations(Dictionary<ExpandableHeaderedItemsControl, double[]> resizeAnimations)
        {
            foreach (var kvp in resizeAnimations)
            {
                var group = kvp.Key;
                var heights = kvp.Value;
                // The start and end heights are passed as the resize animation's arguments.
                group.PlayAnimation(() => this.EndGroupAnimation(group), ExpandableHeaderedItemsControl.ResizeAnimationName, heights);
            }
        }
    }
}
