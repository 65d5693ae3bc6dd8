namespace Telerik.Windows.Controls.Diagrams.Extensions.Data
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Markup;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents a markup extension for the RadConnectorPropertyGrid
    /// that returns the available colors for the RadColorPalettes in the predefined dictionary.
    /// </summary>
    public class GradientColorsExtension : MarkupExtension
    {
        /// <summary>
        /// Returns the available colors for the RadColorPalettes in the predefined dictionary.
        /// </summary>
        /// <param name="serviceProvider">The IServiceProvider instance.</param>
        /// <returns>Returns the available colors for the RadColorPalettes.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            ResourceDictionary dict = new ResourceDictionary();
            // The dictionary is loaded from this assembly's own resources, so the path follows the
            // assembly name.
            string uri = string.Format("/{0};component/Resources/GradientColorsStyles.xaml", Utils.GetAssemblyName(this.GetType().Assembly));
            dict.Source = new Uri(uri, UriKind.RelativeOrAbsolute);
            // Only ColorStyle entries are kept, ordered by OrderId. Other resources in the
            // dictionary are ignored.
            return dict.Values.OfType<ColorStyle>().OrderBy(cs => cs.OrderId).ToList();
        }
    }
}
