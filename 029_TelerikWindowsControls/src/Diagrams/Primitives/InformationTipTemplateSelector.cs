namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents selector for the information tip items.
    /// </summary>
    public class InformationTipTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the width height template.
        /// </summary>
        /// <value>The width height template.</value>
        public DataTemplate SizeChangedTemplate { get; set; }

        /// <summary>
        /// Gets or sets the position template.
        /// </summary>
        /// <value>The position template.</value>
        public DataTemplate PositionChangedTemplate { get; set; }

        /// <summary>
        /// Gets or sets the angle template.
        /// </summary>
        /// <value>The angle template.</value>
        public DataTemplate RotationChangedTemplate { get; set; }

        /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate" /> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate" /> or null. The default value is null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            // The tip content's runtime type picks the template: Point for move, Size for resize,
            // double for the rotation angle. Boxed values must match exactly, so an int or float
            // angle gets no template.
            if (item is Point)
            {
                return this.PositionChangedTemplate;
            }

            if (item is Size)
            {
                return this.SizeChangedTemplate;
            }

            if (item is double)
            {
                return this.RotationChangedTemplate;
            }

            // Any other type, or a template property left unset, gives null and WPF's default
            // content display.
            return null;
        }
    }
}
