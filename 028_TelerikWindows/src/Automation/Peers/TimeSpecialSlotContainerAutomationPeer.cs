using System.Windows.Automation.Peers;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents an automation peer exposing specific information about the TimeSpecialSlotContainer.
    /// </summary>
    public class TimeSpecialSlotContainerAutomationPeer : ItemsControlAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpecialSlotContainerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner of the TimeSpecialSlotContainerAutomationPeer .</param>
        public TimeSpecialSlotContainerAutomationPeer(TimeSpecialSlotContainer owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the class for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string containing the name.</returns>
        protected override string GetClassNameCore()
        {
            // Automation clients match on this fixed class name to find the special slot
            // container.
            return "TimeSpecialSlotContainer";
        }

        /// <summary>
        /// Gets the localized control type for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string localized by the UI Automation client.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Screen readers announce this string in place of the generic "list".
            return "special slot container";
        }

        /// <summary>
        /// Gets the System.Windows.Automation.Peers.AutomationControlType.
        /// </summary>
        /// <returns>List.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // List is reported so that each special slot is exposed as one of its items.
            return AutomationControlType.List;
        }

        /// <summary>
        /// Returns a item automation peer for a specific item.
        /// </summary>
        /// <param name="item">The item for which the peer is retrieved.</param>
        /// <returns> The item automation peer for the specified time slot.</returns>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Each item gets a TimeSpecialSlotControlAutomationPeer whose parent is this peer.
            return new TimeSpecialSlotControlAutomationPeer(item, this);
        }
    }
}
