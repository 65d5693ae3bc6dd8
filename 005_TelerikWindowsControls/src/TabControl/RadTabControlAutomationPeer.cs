namespace Telerik.Windows.Controls
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Exposes a <see cref="RadTabControl"/> to UI automation as a tab list whose items are its tabs.
    /// </summary>
    /// <remarks>
    /// It stands in this namespace because the ribbon's peers in Telerik.Windows.Controls.RibbonView.AutomationPeers
    /// derive from it without importing another.
    /// </remarks>
    public class RadTabControlAutomationPeer : SelectorAutomationPeer
    {
        public RadTabControlAutomationPeer(RadTabControl owner)
            : base(owner)
        {
        }

        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            return new RadTabItemAutomationPeer(item, this);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Tab;
        }

        protected override string GetClassNameCore()
        {
            return "RadTabControl";
        }
    }

    /// <summary>
    /// Exposes a tab of a <see cref="RadTabControl"/> to UI automation.
    /// </summary>
    public class RadTabItemAutomationPeer : SelectorItemAutomationPeer
    {
        public RadTabItemAutomationPeer(object item, RadTabControlAutomationPeer tabControlAutomationPeer)
            : base(item, tabControlAutomationPeer)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.TabItem;
        }

        protected override string GetClassNameCore()
        {
            return "RadTabItem";
        }
    }
}
