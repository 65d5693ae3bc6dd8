using System.Windows.Automation.Peers;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents an automation peer exposing specific information about the TimeSpecialSlotControl.
    /// </summary>
    public class TimeSpecialSlotControlAutomationPeer : ItemAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpecialSlotControlAutomationPeer"/> class.
        /// </summary>
        /// <param name="item">The item that is associated with this System.Windows.Automation.Peers.ItemAutomationPeer.</param>
        /// <param name="itemsControlAutomationPeer">The System.Windows.Automation.Peers.ItemsControlAutomationPeer object to use as a parent of the System.Windows.Automation.Peers.ItemAutomationPeer.</param>
        public TimeSpecialSlotControlAutomationPeer(object item, ItemsControlAutomationPeer itemsControlAutomationPeer)
            : base(item, itemsControlAutomationPeer)
        {
        }

        /// <summary>
        /// Gets the name of the class for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string containing the name.</returns>
        protected override string GetClassNameCore()
        {
            // Automation clients match on this fixed class name to find special slots.
            return "TimeSpecialSlotControl";
        }

        /// <summary>
        /// Gets the localized control type for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string localized by the UI Automation client.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Screen readers announce this shorter string as the slot's type.
            return "special slot";
        }

        /// <summary>
        /// Gets the System.Windows.Automation.Peers.AutomationControlType.
        /// </summary>
        /// <returns>ListItem.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // ListItem pairs with the List type of TimeSpecialSlotContainerAutomationPeer.
            return AutomationControlType.ListItem;
        }
    }
}
