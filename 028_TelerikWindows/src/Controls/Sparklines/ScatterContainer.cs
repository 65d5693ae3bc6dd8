namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents an indicators container for the <see cref="RadScatterSparkline"/> control.
    /// </summary>
    public class ScatterContainer : IndicatorsContainerBase<ScatterItem, ScatterPanel>
    {
        /// <summary>
        /// Gets the scatter panel.
        /// </summary>
        /// <value>The scatter panel.</value>
        internal ScatterPanel ScatterPanel
        {
            get
            {
                // HostPanel is typed as ScatterPanel by the generic base argument, so no cast is
                // needed here.
                return this.HostPanel;
            }
        }
    }
}
