namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents the medium ruler ticks. 
    /// </summary>
    public class MediumTickContainer : Control, IRulerItemContainer
    {   
        /// <summary>
        /// Initializes static members of the <see cref="MediumTickContainer"/> class.
        /// </summary>
        static MediumTickContainer()
        {
            // Points the default style at this type, so each tick size gets its own template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MediumTickContainer),
                new FrameworkPropertyMetadata(typeof(MediumTickContainer)));
        }

        /// <summary>
        /// Holds the scale item that the panel reads to position this tick.
        /// </summary>
        RulerScaleItem IRulerItemContainer.DataItem
        {
            get;
            set;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            // Also registers the style key with StyleManager for theming.
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(MediumTickContainer));
        }
    }
}
