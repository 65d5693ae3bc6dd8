/*
 * Groups buttons so they look joined. Items that are not already RadButtonGroupItem get wrapped in
 * a new one, and each container takes its theme from the group. The container of the item at index
 * 0 is marked as the first container. When items are added, replaced or the whole collection is
 * reset, control items lose their border and the listed ribbon button types are set to small size.
 * Removed or moved items are left as they are.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Telerik.Windows.Controls.RibbonView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents control that displays a group of items with buttons which are visually connected.
    /// </summary>
    [Themable]
    public class RadButtonGroup : ItemsControl, IThemable
    {
        static RadButtonGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadButtonGroup), new FrameworkPropertyMetadata(typeof(RadButtonGroup)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadButtonGroup"/> class.
        /// </summary>
        public RadButtonGroup()
        {
            TelerikLicense.Verify(this); 
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Resets theme to the default value.
        /// </summary>
        public void ResetTheme()
        {
            // Sets the same default style key that OnInitialized applies, so the group goes back
            // to its own type's style.
            StyleManager.SetDefaultStyleKey(this, typeof(RadButtonGroup));
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Add and Replace only process the incoming items. A Reset gives no list of new items,
            // so the whole Items collection is processed again.
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Replace)
            {
                SetButtonSizeToItems(e.NewItems);
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                SetButtonSizeToItems(this.Items);
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            StyleManager.SetThemeFromParent(element, this);

            // IndexOf returns the first match. If the first item is added again later, its second
            // container is also found at index 0 and flagged as first.
            int index = this.Items.IndexOf(item);

            if (index == 0)
            {
                var buttonItem = element as RadButtonGroupItem;
                if (buttonItem != null)
                {
                    buttonItem.SetIsFirstContainer(true);
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadButtonGroupItem();
        }

        /// <summary>
        /// An item that is already a RadButtonGroupItem is used as its own container. Any other
        /// item gets a new RadButtonGroupItem from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is RadButtonGroupItem);
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadButtonGroup));
        }

        /// <summary>
        /// OfType skips items that are not controls, such as plain data objects. For example, a
        /// RadRibbonButton gets a zero border and Small size, a RadColorPicker keeps its border,
        /// and a plain Button loses its border but keeps its size.
        /// </summary>
        private static void SetButtonSizeToItems(IEnumerable items)
        {
            foreach (var item in items.OfType<Control>())
            {
                if (!(item is RadColorPicker))
                {
                    item.BorderThickness = new Thickness(0);
                }

                if (item is RadRibbonButton)
                {
                    item.SetValue(RadRibbonButton.SizeProperty, ButtonSize.Small);
                }
                else if (item is RadRibbonDropDownButton)
                {
                    item.SetValue(RadRibbonDropDownButton.SizeProperty, ButtonSize.Small);
                }
                else if (item is RadRibbonToggleButton)
                {
                    item.SetValue(RadRibbonToggleButton.SizeProperty, ButtonSize.Small);
                }
                else if (item is RadRibbonSplitButton)
                {
                    item.SetValue(RadRibbonSplitButton.SizeProperty, ButtonSize.Small);
                }
                else if (item is RadRibbonRadioButton)
                {
                    item.SetValue(RadRibbonRadioButton.SizeProperty, ButtonSize.Small);
                }
            }
        }
    }
}
