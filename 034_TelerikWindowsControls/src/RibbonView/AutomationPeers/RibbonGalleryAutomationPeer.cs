/*
 * Reuses the gallery peer for ribbon galleries without changes, so the class name and the name
 * reported are RadRibbonGallery's own runtime type names. The second class only forwards the
 * constructor.
 */
using System;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.RibbonGalleryAutomationPeer ustead.", false)]
    public class RibbonGalleryAutomationPeer : GalleryAutomationPeer
    {
        public RibbonGalleryAutomationPeer(RadRibbonGallery owner)
            : base(owner)
        {
        }      
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class RibbonGalleryAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.RibbonGalleryAutomationPeer
    {
        public RibbonGalleryAutomationPeer(Telerik.Windows.Controls.RadRibbonGallery owner)
            : base(owner)
        {
        }
    }
}
