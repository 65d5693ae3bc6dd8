using System.Windows;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents an item for the scatter sparkline indicators container.
    /// </summary>
    public class ScatterItem : SparklineItemBase
    {
        /// <summary>
        /// Initializes the <see cref="ScatterItem"/> class.
        /// </summary>       
        static ScatterItem()
        {
            // Pointing the default style key at this type lets themes supply a
            // ScatterItem-specific template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ScatterItem), new FrameworkPropertyMetadata(typeof(ScatterItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScatterItem"/> class.
        /// </summary>
        public ScatterItem()
        {
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // This registers the default style key with StyleManager, so themed styles resolve to
            // ScatterItem rather than to SparklineItemBase.
            StyleManager.SetDefaultStyleKey(this, typeof(ScatterItem));
        }
    }
}
