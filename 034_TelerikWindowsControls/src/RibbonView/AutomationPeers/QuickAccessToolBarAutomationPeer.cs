/*
 * Exposes the quick access toolbar to UI Automation as a ToolBar with a fixed class name. All
 * other answers come from FrameworkElementAutomationPeer, and the second class only forwards the
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.QuickAccessToolBarAutomationPeer ustead.", false)]
    public class QuickAccessToolBarAutomationPeer : FrameworkElementAutomationPeer
    {
        public QuickAccessToolBarAutomationPeer(QuickAccessToolBar owner)
            : base(owner)
        { }

        protected override string GetClassNameCore()
        {
            return "QuickAccessToolBar";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ToolBar;
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class QuickAccessToolBarAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.QuickAccessToolBarAutomationPeer
    {
        public QuickAccessToolBarAutomationPeer(Telerik.Windows.Controls.QuickAccessToolBar owner)
            : base(owner)
        {
        }
    }
}
