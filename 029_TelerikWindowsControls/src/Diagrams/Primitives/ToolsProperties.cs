using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    /// <summary>
    /// A class defining the attached to the tools properties.
    /// </summary>
    public static class ToolsProperties
    {
        /// <summary>
        /// Identifies the TextShapeStyle attached property.
        /// </summary>
        public static readonly DependencyProperty TextShapeStyleProperty = DependencyProperty.RegisterAttached("TextShapeStyle", typeof(Style), typeof(ToolsProperties), new PropertyMetadata(null));

        /// <summary>
        /// Gets the value of the <see cref="TextShapeStyleProperty"/> attached property
        /// </summary>
        /// <returns>
        /// Value of the attached TextShapeStyle property
        /// </returns>
        /// <param name="obj">An <see cref="T:System.Windows.DependencyObject" /> passed value.</param>
        public static Style GetTextShapeStyle(DependencyObject obj)
        {
            return (Style)obj.GetValue(TextShapeStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="TextShapeStyleProperty"/> attached property
        /// </summary>
        /// <param name="obj">An <see cref="T:System.Windows.DependencyObject" /> on which to set the attached property.</param>
        /// <param name="value">An <see cref="T:System.Object" /> to set.</param>
        public static void SetTextShapeStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(TextShapeStyleProperty, value);
        }

    }
}
