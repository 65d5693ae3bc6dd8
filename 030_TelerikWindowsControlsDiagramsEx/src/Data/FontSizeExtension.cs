namespace Telerik.Windows.Controls.Diagrams.Extensions.Data
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Markup;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents a markup extension for the RadConnectorPropertyGrid
    /// that returns the available font sizes in the predefined set.
    /// </summary>
    public class FontSizeExtension : MarkupExtension
    {
        /// <summary>
        /// Returns the available font sizes in the predefined set.
        /// </summary>
        /// <param name="serviceProvider">The IServiceProvider instance.</param>
        /// <returns>Returns available font sizes.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Ascending sizes in device-independent units. A new list is built on every call.
            return new List<double>
                       {
                            8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72
                       };
        }
    }
}
