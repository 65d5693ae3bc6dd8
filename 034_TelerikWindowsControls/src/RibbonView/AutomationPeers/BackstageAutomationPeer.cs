/*
 * Describes the ribbon backstage to UI Automation as a tab control whose items get
 * BackstageItemAutomationPeer instances. The class name and the name are the owner's runtime
 * FullName and Name. The class in the second namespace only forwards the constructor.
 */
using System;
using System.Windows.Automation.Peers;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.BackstageAutomationPeer ustead.", false)]
    public class BackstageAutomationPeer : RadTabControlAutomationPeer
    {
        public BackstageAutomationPeer(RadRibbonBackstage owner)
            : base(owner)
        { }

        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // A null item gets no peer at all.
            if (item != null)
            {
                return new BackstageItemAutomationPeer(item, this);
            }

            return null;
        }

        protected override string GetClassNameCore()
        {
            return base.Owner.GetType().FullName;
        }

        protected override string GetNameCore()
        {
            return base.Owner.GetType().Name;
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class BackstageAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.BackstageAutomationPeer
    {
        public BackstageAutomationPeer(Telerik.Windows.Controls.RadRibbonBackstage owner)
            : base(owner)
        {
        }
    }
}
