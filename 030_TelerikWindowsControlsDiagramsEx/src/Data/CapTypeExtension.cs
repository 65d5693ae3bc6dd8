namespace Telerik.Windows.Controls.Diagrams.Extensions.Data
{
    using System;
    using System.Windows;
    using System.Windows.Markup;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents a markup extension for the RadConnectorPropertyGrid
    /// that returns the available cap types.
    /// </summary>
    public class CapTypeExtension : MarkupExtension
    {
        /// <summary>
        /// Returns the available cap types.
        /// </summary>
        /// <param name="serviceProvider">The IServiceProvider instance.</param>
        /// <returns>Returns the available cap types.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Lists every value of the CapType enumeration.
            return Utils.GetEnumValues<CapType>();
        }
    }
}
