namespace Telerik.Windows.Controls.Sparklines
{
	/// <summary>
	/// Represents a container class for hosting <see cref="IndicatorItem"/> instances.
	/// </summary>
	public class IndicatorsContainer : IndicatorsContainerBase<IndicatorItem, ScatterPanel>
	{
		/// <summary>
		/// Gets the indicators panel.
		/// </summary>
		/// <value>The indicators panel.</value>
		internal ScatterPanel IndicatorsPanel
		{
			get
			{
				// The indicators panel is simply the host panel of the base container, typed as
				// ScatterPanel.
				return this.HostPanel;
			}
		}
	}
}
