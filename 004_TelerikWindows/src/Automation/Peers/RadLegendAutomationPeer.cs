/*
 * Exposes a legend to UI Automation as a Custom control. Its automation children are the peers of
 * the LegendItemControl elements found under it, so automation clients can walk from the legend
 * into each item.
 */
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Legend;

namespace Telerik.Windows.Automation.Peers
{
    public class RadLegendAutomationPeer : System.Windows.Automation.Peers.FrameworkElementAutomationPeer
    {
        public RadLegendAutomationPeer(RadLegend owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return "rad legend";
        }

        protected override System.Windows.Automation.Peers.AutomationControlType GetAutomationControlTypeCore()
        {
            return System.Windows.Automation.Peers.AutomationControlType.Custom;
        }

        protected override List<System.Windows.Automation.Peers.AutomationPeer> GetChildrenCore()
        {
            var items = new List<System.Windows.Automation.Peers.AutomationPeer>();
            // Visits the LegendItemControl elements that GetChildren yields from the owner, in
            // that order.
            foreach (var item in (this.Owner as RadLegend).GetChildren<LegendItemControl>())
            {
                // Reuses a peer already attached to the item if there is one, otherwise creates
                // one. For a LegendItemControl, creation goes through its OnCreateAutomationPeer
                // and yields a LegendItemControlAutomationPeer.
                var peer = System.Windows.Automation.Peers.UIElementAutomationPeer.FromElement(item) ?? System.Windows.Automation.Peers.UIElementAutomationPeer.CreatePeerForElement(item);
                items.Add(peer);
            }

            return items;
        }
    }
}
