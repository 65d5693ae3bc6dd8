using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Used to display the items selected in the <see cref="RadAutoCompleteBox"/> when <see cref="RadAutoCompleteBox.SelectionMode"/> is set to <see cref="Primitives.AutoCompleteSelectionMode.Multiple"/>.
    /// </summary>
    public class AutoCompleteBoxesItemsControl : ItemsControl
    {
        /// <summary>
        /// Identifies the <see cref="BoxesItemTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BoxesItemTemplateProperty =
            DependencyProperty.Register("BoxesItemTemplate", typeof(DataTemplate), typeof(AutoCompleteBoxesItemsControl), null);

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoCompleteBoxesItemsControl" /> class.
        /// </summary>
        public AutoCompleteBoxesItemsControl()
        {
        }

        /// <summary>
        /// Gets or sets a <see cref="DataTemplate"/> used to display the items in the <see cref="RadAutoCompleteBox"/> when multiple selection is enabled.
        /// </summary>
        public DataTemplate BoxesItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(BoxesItemTemplateProperty);
            }
            set
            {
                this.SetValue(BoxesItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// true if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // A watermark text box among the items is used as its own container, so it is shown
            // directly instead of inside a RadAutoCompleteBoxItem.
            return item is RadWatermarkTextBox;
        }

        /// <summary>
        /// Prepares the container for an item.
        /// </summary>
        /// <param name="element">Element used to diplsay the specified item.</param>
        /// <param name="item">Specified item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Skips base preparation and theming for the text box that is its own container.
            if (item is RadWatermarkTextBox)
            {
                return;
            }

            base.PrepareContainerForItemOverride(element, item);

            RadAutoCompleteBoxItem boxesItem = element as RadAutoCompleteBoxItem;

            if (boxesItem != null)
            {
                System.Windows.Controls.ContentControl contentControl = boxesItem as System.Windows.Controls.ContentControl;
                // The template is applied only when one is set, so an existing ContentTemplate is
                // kept otherwise.
                if (contentControl != null && this.BoxesItemTemplate != null)
                {
                    contentControl.ContentTemplate = this.BoxesItemTemplate;
                }

                StyleManager.SetThemeFromParent(element, this);
            }
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns><see cref="RadAutoCompleteBoxItem"/></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadAutoCompleteBoxItem();
        }
    }
}
