namespace Telerik.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Defines a custom converter which converts window state to boolean value.
    /// </summary>
    public class BooleanToWindowStateConverter : IValueConverter
    {
        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The type of the target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// Returns boolean value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a WindowState; a null or other type throws on the cast.
            WindowState state = (WindowState)value;
            // Only Maximized gives true; Normal and Minimized both give false.
            if (state == WindowState.Maximized)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Modifies the target data before passing it to the source object.
        /// </summary>
        /// <param name="value">The target data being passed to the source.</param>
        /// <param name="targetType">The type of the target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// Returns window state value.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool; false maps back to Normal, never to Minimized.
            bool state = (bool)value;
            if (state)
            {
                return WindowState.Maximized;
            }
            else
            {
                return WindowState.Normal;
            }
        }
    }
}
