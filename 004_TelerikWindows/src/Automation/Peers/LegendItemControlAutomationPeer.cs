/*
 * Exposes a legend item to UI Automation. Its name is the text of the item's content, its control
 * type is HeaderItem and its localized type label is fixed.
 * LegendItemControl.OnCreateAutomationPeer creates it.
 */
using Telerik.Windows.Controls.Legend;

namespace Telerik.Windows.Automation.Peers
{
    public class LegendItemControlAutomationPeer : System.Windows.Automation.Peers.FrameworkElementAutomationPeer
    {
        public LegendItemControlAutomationPeer(LegendItemControl owner)
            : base(owner)
        {
        }

        protected override string GetNameCore()
        {
            var item = this.Owner as LegendItemControl;
            // Returns an empty name when the owner is not a LegendItemControl or has no content,
            // so ToString is never called on null.
            if (item == null || item.Content == null)
            {
                return string.Empty;
            }

            return item.Content.ToString();
        }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return "legend item control";
        }

        protected override System.Windows.Automation.Peers.AutomationControlType GetAutomationControlTypeCore()
        {
            return System.Windows.Automation.Peers.AutomationControlType.HeaderItem;
        }
    }
}
