using Telerik.Windows.Controls;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes <see cref="RadRibbonView"/> types to UI automation.
    /// </summary>
    public class RibbonViewAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.RibbonViewAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonViewAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="RadRibbonView"/> instance.</param>
        public RibbonViewAutomationPeer(RadRibbonView owner)
            : base(owner)
        {
        }
    }
}
