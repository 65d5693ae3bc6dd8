using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Represents a template selector that controls what template to use for RadTimeline items depending on their duration value.
    /// </summary>
    public sealed class TimelineItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the template that will be used for timeline items with zero duration.
        /// </summary>
        public DataTemplate TimelineInstantItemTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the template that is used for timeline items.
        /// </summary>
        public DataTemplate TimelineItemTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Controls what template will be used depending on the timeline item duration.
        /// </summary>
        /// <param name="item">The timeline item.</param>
        /// <param name="container">The RadTimeline control.</param>
        /// <returns>Either the item template or the TimelineInstantItemTemplate.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            TimelineDataItem dataItem = item as TimelineDataItem;

            if (dataItem == null)
            {
                // Items that are not TimelineDataItem fall back to the base selector.
                return base.SelectTemplate(item, container);
            }

            // Only an exactly zero duration picks the instant template; any other duration uses
            // the regular template.
            if (dataItem.Duration == TimeSpan.Zero)
            {
                return this.TimelineInstantItemTemplate;
            }

            return this.TimelineItemTemplate;
        }
    }
}
