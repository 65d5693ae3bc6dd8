namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents adorner for the groups.
    /// </summary>
    public class GroupsAdorner : ItemsControl, IThemable
    {
        /// <summary>
        /// Initializes the <see cref="GroupsAdorner"/> class.
        /// </summary>
        static GroupsAdorner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupsAdorner), new FrameworkPropertyMetadata(typeof(GroupsAdorner)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupsAdorner"/> class.
        /// </summary>
        public GroupsAdorner()
        {
        }

        /// <summary>
        /// Explicit implementation, so ResetTheme can only be called through IThemable.
        /// </summary>
        void IThemable.ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(GroupsAdorner));
        }

        /// <summary>
        /// A group with no generated container is ignored.
        /// </summary>
        internal void UpdateGroupPosition(IGroup group)
        {
            if (group == null)
            {
                return;
            }

            var visualGroup = this.ItemContainerGenerator.ContainerFromItem(group) as FrameworkElement;
            if (visualGroup != null)
            {
                SetPosition(visualGroup, group);
            }
        }

        /// <summary>
        /// Creates the element that is used to display a given group.
        /// </summary>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.Shapes.Rectangle"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each group is shown as a plain Rectangle, styled through the item container style.
            return new Rectangle();
        }

        /// <summary>
        /// Called to create set and initial values and to bind to selection changed event.
        /// </summary>
        /// <param name="element">The container element.</param>
        /// <param name="item">The data item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var groupToPrepare = item as IGroup;
            if (groupToPrepare == null)
            {
                return;
            }

            // Paired with the removal in ClearContainerForItemOverride; without that removal a
            // dropped group would keep this adorner alive and keep updating it.
            groupToPrepare.SelectionChanged += this.GroupSelectionChanged;
            // Set at preparation so unselected groups start collapsed.
            SetVisibility(groupToPrepare);
        }

        /// <summary>
        /// Called to unsubscribe for selection changed event.
        /// </summary>
        /// <param name="element">The container element.</param>
        /// <param name="item">The data item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            var group = item as IGroup;
            if (group != null)
            {
                group.SelectionChanged -= this.GroupSelectionChanged;
            }
        }

        /// <summary>
        /// Called when initialized
        /// </summary>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(GroupsAdorner));
        }

        private static void SetPosition(FrameworkElement visualGroup, IGroup group)
        {
            var bounds = group.GetBounds();
            // Empty bounds leave the rectangle at its last layout.
            if (bounds != Rect.Empty)
            {
                visualGroup.SetLayout(bounds);
            }
        }

        private void GroupSelectionChanged(object sender, EventArgs e)
        {
            var group = sender as IGroup;
            // Visibility is set first; the position is updated even when the group has just been
            // deselected.
            SetVisibility(group);
            this.UpdateGroupPosition(group);
        }

        private void SetVisibility(IGroup group)
        {
            if (group == null)
            {
                return;
            }

            var visualGroup = this.ItemContainerGenerator.ContainerFromItem(group) as FrameworkElement;
            if (visualGroup != null)
            {
                // Collapsed rather than Hidden, so an unselected group's outline takes no layout
                // space.
                visualGroup.Visibility = group.IsSelected ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
