/*
 * Presents a RadGallery to UI Automation as a list box whose items get GalleryItemAutomationPeer
 * instances. The class name and the name are the owner's full and short runtime type names.
 */
using System;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.GalleryAutomationPeer ustead.", false)]
    public class GalleryAutomationPeer : RadListBoxAutomationPeer
    {
        public GalleryAutomationPeer(RadGallery owner)
            : base(owner)
        {
        }

        protected override System.Windows.Automation.Peers.ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // A null item still gets a peer here, unlike in the backstage peer.
            return new GalleryItemAutomationPeer(item, this);
        }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().FullName;
        }

        protected override string GetNameCore()
        {
            return this.Owner.GetType().Name;
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class GalleryAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.GalleryAutomationPeer
    {
        public GalleryAutomationPeer(Telerik.Windows.Controls.RadGallery owner)
            : base(owner)
        {
        }
    }
}
