namespace Telerik.Windows.Automation.Peers
{
    using Telerik.Windows.Controls;

    /// <summary>
    /// Exposes <see cref="RadRibbonView"/> types to UI automation.
    /// </summary>
    public class RibbonWindowAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.RibbonWindowAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonWindowAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="RadRibbonWindow"/> instance.</param>
        public RibbonWindowAutomationPeer(RadRibbonWindow owner)
            : base(owner)
        {
        }
    }
}
