/*
 * Labels gallery items for UI Automation with a fixed class name and a name taken from the data
 * item's short runtime type name. The second class only forwards the constructor.
 */
using System;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.GalleryItemAutomationPeer ustead.", false)]
    public class GalleryItemAutomationPeer : RadListBoxItemAutomationPeer
    {
        public GalleryItemAutomationPeer(object owner, RadListBoxAutomationPeer selectorAutomationPeer)
            : base(owner, selectorAutomationPeer)
        {
        }

        protected override string GetClassNameCore()
        {
            return "RadGalleryItem";
        }

        protected override string GetNameCore()
        {
            // Every item of the same type gets the same name, so string items are all named
            // "String".
            return base.Item.GetType().Name;
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class GalleryItemAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.GalleryItemAutomationPeer
    {
        public GalleryItemAutomationPeer(object owner, RadListBoxAutomationPeer selectorAutomationPeer)
            : base(owner, selectorAutomationPeer)
        {
        }
    }
}
