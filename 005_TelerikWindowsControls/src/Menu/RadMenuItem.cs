namespace Telerik.Windows.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A menu item whose child items are menu items of the same kind. It keeps the menu item's default style.
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }
    }
}
