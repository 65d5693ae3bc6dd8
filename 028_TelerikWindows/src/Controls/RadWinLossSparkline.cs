using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Sparklines;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a sparkline that visualizes data in a columnar fashion. In this column sparkline, zero is the middle of the available screen space. 
    /// Therefore, the typical use of the column sparkline is to visualize changes from zero (previous value or a benchmark).
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
    [TemplatePart(Name = "PART_IndicatorsContainer", Type = typeof(ColumnsContainer))]
    public class RadWinLossSparkline : RadColumnSparkline
    {
        /// <summary>
        /// Pointing the default style key at this type makes WPF use the RadWinLossSparkline theme
        /// style instead of the RadColumnSparkline style.
        /// </summary>
        static RadWinLossSparkline()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadWinLossSparkline), new FrameworkPropertyMetadata(typeof(RadWinLossSparkline)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadWinLossSparkline"/> class.
        /// </summary>
        public RadWinLossSparkline()
        {
            // This is set in the constructor, so negative (loss) indicators are on by default, but
            // a value set later in XAML still overrides it.
            ShowNegativePointIndicators = true;
        }

        /// <summary>
        /// Generates the data points view.
        /// </summary>
        internal override IDataPointsCollectionView<SparkDataPoint> GenerateDataPointsView(IEnumerable newSource)
        {
            // Points are wrapped as WinLossDataPoint so that they are drawn with win/loss
            // semantics rather than as plain column values.
            return new DataPointsCollectionView<WinLossDataPoint>(newSource);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true
        /// internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // This registers the default style key with StyleManager, so themes resolve the
            // win/loss style and not the inherited column style.
            StyleManager.SetDefaultStyleKey(this, typeof(RadWinLossSparkline));
        }

        /// <summary>
        /// Calculates the Y position of the zero line, which is the middle of the available height.
        /// </summary>
        protected override void CalculateYPosition()
        {
            // The zero line is fixed at half the height whatever the data range is. For example,
            // ActualHeight 40 gives 40 - 20 = 20.
            this.ZeroYPosition = this.ActualHeight - 0.5 * this.ActualHeight;
        }
    }
}
