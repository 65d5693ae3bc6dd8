/*
 * Converts a WPF Visibility to a bool for two-way bindings, returning true only for Visible, and
 * maps bools back to Visible or Collapsed; one shared instance is exposed for reuse.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Telerik.Windows.Controls.Diagrams
{
    internal class VisibilityToNullableBooleanConverter : IValueConverter
    {
        private static readonly VisibilityToNullableBooleanConverter instance = new VisibilityToNullableBooleanConverter();

        public static VisibilityToNullableBooleanConverter Instance
        {
            get
            {
                return VisibilityToNullableBooleanConverter.instance;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if value is null or not a Visibility.
            Visibility visibility = (Visibility)value;
            switch (visibility)
            {
                case Visibility.Collapsed:
                    return false;
                case Visibility.Visible:
                    return true;
                // Hidden yields false like Collapsed, so a round trip turns Hidden into Collapsed.
                case Visibility.Hidden:
                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-bool value becomes false and thus Collapsed.
            return (value as bool?).GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
