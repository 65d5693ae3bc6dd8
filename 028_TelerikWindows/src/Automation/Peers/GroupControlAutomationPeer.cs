using System.Windows.Automation.Peers;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents an automation peer exposing specific information about the GroupControl.
    /// </summary>
    public class GroupControlAutomationPeer : ItemAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupControlAutomationPeer"/> class.
        /// </summary>
        /// <param name="item">The item that is associated with this System.Windows.Automation.Peers.ItemAutomationPeer.</param>
        /// <param name="itemsControlAutomationPeer">
        /// The System.Windows.Automation.Peers.ItemsControlAutomationPeer object to use as a parent of the System.Windows.Automation.Peers.ItemAutomationPeer.
        /// </param>
        public GroupControlAutomationPeer(object item, ItemsControlAutomationPeer itemsControlAutomationPeer)
            : base(item, itemsControlAutomationPeer)
        {
        }

        /// <summary>
        /// Gets the name of the class for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string containing the name.</returns>
        protected override string GetClassNameCore()
        {
            // Automation clients match on this fixed class name to find group items.
            return "GroupControl";
        }

        /// <summary>
        /// Gets the localized control type for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string localized by the UI Automation client.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Screen readers announce this string as the item type.
            return "group control";
        }

        /// <summary>
        /// Gets the System.Windows.Automation.Peers.AutomationControlType.
        /// </summary>
        /// <returns>ListItem.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // ListItem matches the List type reported by GroupContainerAutomationPeer, which
            // creates these peers.
            return AutomationControlType.ListItem;
        }
    }
}
