/*
 * Presents a ribbon group to UI Automation as a Group. Its children are the peers of its generated
 * item containers, in item order, and its name is the group's Header when that is a string. The
 * second class only forwards the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.RibbonGroupAutomationPeer ustead.", false)]
    public class RibbonGroupAutomationPeer : System.Windows.Automation.Peers.FrameworkElementAutomationPeer
    {
        public RibbonGroupAutomationPeer(RadRibbonGroup owner)
            : base(owner)
        { }

        private RadRibbonGroup GroupOwner
        {
            get
            {
                return this.Owner as RadRibbonGroup;
            }
        }
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Group;
        }

        /// <summary>
        /// Returns null, not an empty list, for a group with no items. Indexes without a generated
        /// container, or whose container is not a FrameworkElement, are skipped.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            if (this.GroupOwner.Items.Count <= 0)
            {
                return null;
            }

            List<AutomationPeer> peers = new List<AutomationPeer>(this.GroupOwner.Items.Count);
            for (int i = 0; i < this.GroupOwner.Items.Count; i++)
            {
                FrameworkElement groupsHeader = this.GroupOwner.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (groupsHeader != null)
                {
                    AutomationPeer peer = UIElementAutomationPeer.FromElement(groupsHeader);
                    if (peer == null)
                    {
                        peer = UIElementAutomationPeer.CreatePeerForElement(groupsHeader);
                    }
                    // When an element yields no peer of its own, its children's peers are lifted
                    // into this list instead, so their content stays reachable.
                    if (peer == null)
                    {
                        List<AutomationPeer> children = new FrameworkElementAutomationPeer(groupsHeader).GetChildren();
                        if (children != null && children.Count > 0)
                        {
                            peers.AddRange(children);
                        }
                    }

                    if (peer != null)
                    {
                        peers.Add(peer);
                    }
                }
            }

            return peers;
        }

        protected override string GetClassNameCore()
        {
            return "RadRibbonGroup";
        }

        protected override string GetNameCore()
        {
            // A header that is not a string, such as a UI element, gives an empty name.
            return this.GroupOwner.Header as string ?? string.Empty;
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class RibbonGroupAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.RibbonGroupAutomationPeer
    {
        public RibbonGroupAutomationPeer(Telerik.Windows.Controls.RadRibbonGroup owner)
            : base(owner)
        {
        }
    }
}
