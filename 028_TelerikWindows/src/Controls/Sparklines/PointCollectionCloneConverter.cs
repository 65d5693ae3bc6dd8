/*
 * Binding converter that hands the target a cloned PointCollection, so the target does not share
 * the source's instance. Any input other than a PointCollection, including null, gives null.
 * ConvertBack throws NotImplementedException, so the binding cannot write values back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Sparklines
{
	/// <summary>
	/// Implements convertation between <see cref="PointCollection"/> and <see cref="Geometry"/> through two-way binding.
	/// </summary>
    public class PointCollectionCloneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PointCollection pointCollection = value as PointCollection;
            if (pointCollection != null)
            {
                return pointCollection.Clone();
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
