/*
 * Builds one status string from a control's size, brushes, data context, focus, font, alignment,
 * language, spacing, tab and visibility properties, so a test can compare a control's visible
 * state as text. Each value is followed by the "!#" separator, including the last one, and the
 * order of the appends fixes each field's position. A null control yields an empty string instead
 * of an exception.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Contains automation extension used for testing.
    /// </summary>
    public static class AutomationExtensions
    {
        /// <summary>
        /// Returns base control status string.
        /// </summary>
        public static string GetBaseControlItemStatus(this Control element)
        {
           
            if (element != null)
            {
                StringBuilder stBuilder = new StringBuilder();
                // Values go through parameterless ToString, so numbers and thicknesses are
                // formatted with the current culture; for example, ActualHeight 20.5 and
                // ActualWidth 100 begin the string as "20.5!#100!#" under an English culture.
                stBuilder.Append(string.Format("{0}!#", element.ActualHeight.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.ActualWidth.ToString()));
                // A null brush still produces an empty field rather than being skipped, so every
                // later field keeps its position; with no background the width field is followed
                // directly by "!#!#".
                stBuilder.Append(string.Format("{0}!#", (element.Background != null ? element.Background.ToString() : string.Empty)));
                stBuilder.Append(string.Format("{0}!#", (element.BorderBrush != null ? element.BorderBrush.ToString() : string.Empty)));
                stBuilder.Append(string.Format("{0}!#", element.BorderThickness.ToString()));
                // The data context contributes whatever its own ToString returns, which for an
                // object without an override is its type name.
                stBuilder.Append(string.Format("{0}!#", (element.DataContext != null ? element.DataContext.ToString() : string.Empty)));
                stBuilder.Append(string.Format("{0}!#", element.FlowDirection.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.Focusable.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.FontFamily.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.FontSize.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.FontStyle.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.FontWeight.ToString()));
                stBuilder.Append(string.Format("{0}!#", (element.Foreground != null ? element.Foreground.ToString() : string.Empty)));
                stBuilder.Append(string.Format("{0}!#", element.HorizontalAlignment.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.HorizontalContentAlignment.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.IsFocused.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.IsTabStop.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.IsVisible.ToString()));
                // The language field holds only the IETF tag, such as "en-US", not the XmlLanguage
                // object.
                stBuilder.Append(string.Format("{0}!#", (element.Language != null ? element.Language.IetfLanguageTag : string.Empty)));
                stBuilder.Append(string.Format("{0}!#", element.Margin.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.MaxHeight.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.MaxWidth.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.MinHeight.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.MinWidth.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.Opacity.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.Padding.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.TabIndex.ToString()));
                stBuilder.Append(string.Format("{0}!#", (element.Tag != null ? element.Tag.ToString() : string.Empty)));
                stBuilder.Append(string.Format("{0}!#", element.VerticalAlignment.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.VerticalContentAlignment.ToString()));
                stBuilder.Append(string.Format("{0}!#", element.Visibility.ToString()));
                // There are 31 fields, and the string always ends with "!#", so splitting on that
                // separator gives one trailing empty entry after them.
                return stBuilder.ToString();

            }
            return string.Empty;
        }
    }
}
