/*
 * Picks an item container style by matching type names against a list of type-name/style pairs.
 * SelectStyle first looks for an entry whose TypeName equals the item's runtime type name. If none
 * matches, it tries the container's type name. The static helpers ask an ItemsControl's
 * ItemContainerStyleSelector for a style and assign it to an element whose Style is still null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Collections;
using System.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// ContentProperty lets XAML give the Style as the element's child content, without a
    /// ContainerStyle attribute.
    /// </summary>
    [ContentProperty("ContainerStyle")]
    public class CustomContainerStyle
    {
        /// <summary>
        /// Compared with ordinal, case-sensitive equality against Type.Name, which has no
        /// namespace, so types that share a short name in different namespaces match the same
        /// entry.
        /// </summary>
        public string TypeName
        {
            get;
            set;
        }

        public Style ContainerStyle
        {
            get;
            set;
        }
    }

    [ContentProperty("ContainerStyles")]
    public class CustomContainerStyleSelector : StyleSelector
    {
        public CustomContainerStyleSelector()
        {
            this.ContainerStyles = new List<CustomContainerStyle>();
        }

        public IList ContainerStyles
        {
            get;
            private set;
        }

        /// <summary>
        /// Example: for an item of type Person in a ListBoxItem container, "Person" is looked up
        /// first and then "ListBoxItem". When the item is its own container, the second lookup is
        /// skipped because it would repeat the first. Returns null if neither name matches.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            string typeName = item.GetType().Name;
            Style style = GetStyle(typeName);
            if (style == null && !Object.ReferenceEquals(item, container))
            {
                typeName = container.GetType().Name;
                style = GetStyle(typeName);
            }
            return style;
        }

        internal static Style GetContainerStyle(ItemsControl itemsControl, object item, DependencyObject element)
        {
            Style elementStyle = null;
            if (itemsControl.ItemContainerStyleSelector != null)
            {
                elementStyle = itemsControl.ItemContainerStyleSelector.SelectStyle(item, element);
            }
            return elementStyle;
        }

        /// <summary>
        /// Never replaces a Style that GetValue already reports. Returns true only when a new style
        /// was actually assigned.
        /// </summary>
        internal static bool SetContainerStyle(ItemsControl itemsControl, object item, DependencyObject element)
        {
            object localStyle = element.GetValue(FrameworkElement.StyleProperty);
            if (localStyle == null)
            {
                Style newStyle = GetContainerStyle(itemsControl, item, element);
                if (newStyle != null)
                {
                    element.SetValue(FrameworkElement.StyleProperty, newStyle);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entries are scanned in list order and the first match wins, so duplicate TypeNames after
        /// the first are never used. Entries that are null or not CustomContainerStyle are skipped.
        /// </summary>
        internal Style GetStyle(string typeName)
        {
            foreach (object customStyleObject in this.ContainerStyles)
            {
                CustomContainerStyle customStyle = customStyleObject as CustomContainerStyle;
                if (customStyle != null)
                {
                    if (customStyle.TypeName == typeName)
                    {
                        return customStyle.ContainerStyle;
                    }
                }
            }
            return null;
        } 
    }
}
