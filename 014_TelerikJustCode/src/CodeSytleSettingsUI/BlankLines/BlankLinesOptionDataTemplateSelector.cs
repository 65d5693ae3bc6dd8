/*
 * Picks the item template for a blank-lines option: items with a null or empty Description get
 * SimpleItemTemplate, and all others get DescriptedItemTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telerik.JustCode.CodeSytleSettingsUI.BlankLines
{
    public class BlankLinesOptionDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SimpleItemTemplate { get; set; }

        public DataTemplate DescriptedItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a BlankLinesOptionViewModel; the cast throws for any other type.
            var vm = (BlankLinesOptionViewModel)item;
            if (vm.Description == string.Empty || vm.Description == null)
            {
                return this.SimpleItemTemplate;
            }
            else
            {
                return this.DescriptedItemTemplate;
            }
        }
    }
}
