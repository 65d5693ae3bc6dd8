using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
	/// <summary>
	/// The value converter used for converting <see cref="Telerik.Windows.Diagrams.Core.ItemVisibility"/> to <see cref="Visibility"/>.
	/// </summary>
    public class ItemVisibilityToVisibilityConverter : IValueConverter
    {
        static ItemVisibilityToVisibilityConverter()
        {
            // This default instance can be replaced through the public setter.
            Instance = new ItemVisibilityToVisibilityConverter();
        }

		/// <summary>
		/// Gets or sets the instance of the converter.
		/// </summary>
		/// <value>The instance of the converter.</value>
        public static ItemVisibilityToVisibilityConverter Instance { get; set; }

		/// <summary>
		/// Converts <see cref="Telerik.Windows.Diagrams.Core.ItemVisibility"/> to <see cref="Visibility"/>.
		/// </summary>
        /// <param name="value">The <see cref="Telerik.Windows.Diagrams.Core.ItemVisibility"/> value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The <see cref="Visibility"/> value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ItemVisibility)
            {
                ItemVisibility visibility = (ItemVisibility)value;
                switch (visibility)
                {
                    case ItemVisibility.Visible:
                        return Visibility.Visible;
                    case ItemVisibility.Hide:
                        return Visibility.Collapsed;
                    // The element stays in layout and hit testing; only Visible keeps it hit testable,
                    // so this value does not convert like Hide.
                    case ItemVisibility.InvisibleButHitTestable:
                        return Visibility.Visible;
                }
            }

            // A value that is not an ItemVisibility, or is not listed above, is returned
            // unchanged.
            return value;
        }

		/// <summary>
		/// Converts the <see cref="Visibility"/> to <see cref="Telerik.Windows.Diagrams.Core.ItemVisibility"/>.
		/// </summary>
		/// <param name="value">The <see cref="System.Windows.Visibility"/> value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The <see cref="Telerik.Windows.Diagrams.Core.ItemVisibility"/> value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility)
            {
                Visibility visibility = (Visibility)value;
                switch (visibility)
                {
                    case Visibility.Visible:
                        return ItemVisibility.Visible;
                    case Visibility.Collapsed:
                        return ItemVisibility.Hide;
                    // Both Collapsed and Hidden become Hide, so InvisibleButHitTestable is never
                    // restored by a round trip.
                    case Visibility.Hidden:
                        return ItemVisibility.Hide;
                }
            }

            // Values that do not match are passed back unchanged.
            return value;
        }
    }
}
