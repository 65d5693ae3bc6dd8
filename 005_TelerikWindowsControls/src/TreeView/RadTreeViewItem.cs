namespace Telerik.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// An item of a <see cref="RadTreeView"/>: a header over its child items.
    /// </summary>
    public class RadTreeViewItem : HeaderedItemsControl
    {
        static RadTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTreeViewItem), new FrameworkPropertyMetadata(typeof(RadTreeViewItem)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }
    }
}
