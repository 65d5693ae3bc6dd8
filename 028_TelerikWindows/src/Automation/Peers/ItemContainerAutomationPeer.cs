using System.Windows.Automation.Peers;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents an automation peer exposing specific information about the ItemContainer.
    /// </summary>
    public class ItemContainerAutomationPeer : ItemsControlAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemContainerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner of the ItemContainerAutomationPeer.</param>
        public ItemContainerAutomationPeer(ItemContainer owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the class for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string containing the name.</returns>
        protected override string GetClassNameCore()
        {
            // Automation clients match on this fixed class name to find the item container.
            return "ItemContainer";
        }

        /// <summary>
        /// Gets the localized control type for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string localized by the UI Automation client.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Screen readers announce this string instead of the generic "list".
            return "item container";
        }

        /// <summary>
        /// Gets the System.Windows.Automation.Peers.AutomationControlType.
        /// </summary>
        /// <returns>List.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // List is reported so that the ItemControl children are exposed as list items.
            return AutomationControlType.List;
        }

        /// <summary>
        /// Returns a item automation peer for a specific item.
        /// </summary>
        /// <param name="item">The item for which the peer is retrieved.</param>
        /// <returns> The item automation peer for the specified item.</returns>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Each item is wrapped in an ItemControlAutomationPeer whose parent is this peer.
            return new ItemControlAutomationPeer(item, this);
        }
    }
}
