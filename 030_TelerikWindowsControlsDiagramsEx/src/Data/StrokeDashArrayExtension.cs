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
    /// that returns the available StrokeDashArray in the predefined collection.
    /// </summary>
    public class StrokeDashArrayExtension : MarkupExtension
    {
        /// <summary>
        /// Returns the available StrokeDashArray in the predefined collection.
        /// </summary>
        /// <param name="serviceProvider">The IServiceProvider instance.</param>
        /// <returns>Returns available StrokeDashArray values.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each pair is dash length then gap length, in multiples of stroke thickness. {1, 0}
            // has no gap and draws a solid line. A new list is built on every call.
            return new List<DoubleCollection>
                       {
                            new DoubleCollection {1, 3}, 
                            new DoubleCollection {4, 4}, 
                            new DoubleCollection {10, 10}, 
                            new DoubleCollection { 15, 15 },
                            new DoubleCollection {2, 10}, 
                            new DoubleCollection {10, 3}, 
                            new DoubleCollection {20, 6}, 
                            new DoubleCollection {1, 0} 
                       };
        }
    }
}
