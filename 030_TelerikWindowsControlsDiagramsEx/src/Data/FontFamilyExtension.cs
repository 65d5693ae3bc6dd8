namespace Telerik.Windows.Controls.Diagrams.Extensions.Data
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents a markup extension for the RadConnectorPropertyGrid
    /// that returns the available fonts in the predefined set.
    /// </summary>
    public class FontFamilyExtension : MarkupExtension
    {
        /// <summary>
        /// Returns the available fonts in the predefined set.
        /// </summary>
        /// <param name="serviceProvider">The IServiceProvider instance.</param>
        /// <returns>Returns available fonts.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Families are created by name and are not checked against installed fonts. WPF falls
            // back when a name is not found.
            return new List<FontFamily>
                       {
                           new FontFamily("Portable User Interface"), 
                           new FontFamily("Segoe UI"),
                           new FontFamily("Arial"),
                           new FontFamily("Arial Black"),
                           new FontFamily("Calibri"),
                           new FontFamily("Comic Sans MS"),
                           new FontFamily("Courier New"),
                           new FontFamily("Georgia"),
                           new FontFamily("Lucida Sans Unicode"),
                           new FontFamily("Times New Roman"),
                           new FontFamily("Trebuchet MS"),
                           new FontFamily("Verdana")
                       };
        }
    }
}
