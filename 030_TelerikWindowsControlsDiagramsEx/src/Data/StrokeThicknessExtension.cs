namespace Telerik.Windows.Controls.Diagrams.Extensions.Data
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Markup;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents a markup extension for the RadConnectorPropertyGrid
    /// that returns the available StrokeThickness in the predefined interval.
    /// </summary>
    public class StrokeThicknessExtension : MarkupExtension
    {
        /// <summary>
        /// Returns the available StrokeThickness in the predefined interval.
        /// </summary>
        /// <param name="serviceProvider">The IServiceProvider instance.</param>
        /// <returns>Returns available StrokeThickness values.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Whole thicknesses from 1 to 9. A new list is built on every call.
            return new List<double>
                       {
                            1d, 2d, 3d, 4d, 5d, 6d, 7d, 8d, 9d
                       };
        }
    }
}
