/*
 * Turns a Rect into a RectangleGeometry for use as a clip. Rect.Empty, null or a non-Rect value
 * gives null, which leaves the element unclipped. ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Sparklines
{
	/// <summary>
	/// Implements convertation between <see cref="Rect"/> and <see cref="Geometry"/> through two-way binding.
	/// </summary>
    public class RectToRectangleGeometryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The unboxing cast throws on null or on any other type; the catch turns that into
                // null.
                Rect rect = (Rect)value;

                if (rect == Rect.Empty)
                {
                    return null;
                }

                return new RectangleGeometry { Rect = rect };
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
