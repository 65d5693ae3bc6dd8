namespace Telerik.Windows.Automation.Peers
{
    using Telerik.Windows.Controls.RibbonView.Primitives;

    /// <summary>
    /// Exposes <see cref="WindowTitle"/> types to UI automation.
    /// </summary>
    public class WindowTitleAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.WindowTitleAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowTitleAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="T:System.Windows.FrameworkElement"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.</param>
        public WindowTitleAutomationPeer(WindowTitle owner)
            : base(owner)
        {
        }
    }
}
