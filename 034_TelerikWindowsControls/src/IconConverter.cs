using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telerik.Windows.Controls
{
	/// <summary>
	/// A converter used in the RadRibbonButton.
	/// </summary>
	public class IconConverter : IValueConverter
    {
		/// <summary>
		/// This method is called when the source changes and it needs to be converted.
		/// </summary>
		/// <param name="value">The object.</param>
		/// <param name="targetType">The type.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The converted object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// A BitmapImage is passed through as is, without any search for a frame.
			if (value != null && value is BitmapImage)
			{
				return value;
			}

            // This converter analyzes the source that is sent from the user for the small and large icons
            // and sets the right sources for the small and large icons.
            BitmapFrame bitmapFrame = value as BitmapFrame;
            // For multi-frame sources, such as icons, the first frame that is 16x16 in Bgra32 or
            // Bgr24 wins. If no frame matches, the source given is returned.
            if (bitmapFrame != null && bitmapFrame.Decoder != null)
            {
				// We are only interested in the 16/16 icon, because the button
				// can't show any other icons in the small size
                foreach (BitmapFrame frame in bitmapFrame.Decoder.Frames)
                {
                    BitmapSource thumbnail = GetThumbnail(frame);

                    if(thumbnail != null)
                    {
                        return thumbnail;
                    }
                }

				// If we can't find it we use the original one
				return value;
            }

            if (value is ImageSource)
            {
                return value;
            }

            // Anything that is not an ImageSource, including null, gives null, so the bound image
            // shows nothing.
            return null;
        }

        /// <summary>
        /// Unused.
        /// </summary>
        /// <param name="value">Unused.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>Nothing.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static BitmapSource GetThumbnail(BitmapFrame frame)
        {
            // A frame that throws while its size or format is read counts as not matching, and the
            // search moves on to the next frame.
            try
            {
                if (frame != null && frame.PixelWidth == 16 && frame.PixelHeight == 16)
                {
					if (frame.Format == System.Windows.Media.PixelFormats.Bgra32 || frame.Format == System.Windows.Media.PixelFormats.Bgr24)
					{
						return frame;
					}
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
