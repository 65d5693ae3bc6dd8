using System.Windows.Automation.Peers;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents an automation peer exposing specific information about the ItemControl.
    /// </summary>
    public class ItemControlAutomationPeer : ItemAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemControlAutomationPeer"/> class.
        /// </summary>
        /// <param name="item">The item that is associated with this System.Windows.Automation.Peers.ItemAutomationPeer.</param>
        /// <param name="itemsControlAutomationPeer">The System.Windows.Automation.Peers.ItemsControlAutomationPeer object to use as a parent of the System.Windows.Automation.Peers.ItemAutomationPeer.</param>
        public ItemControlAutomationPeer(object item, ItemsControlAutomationPeer itemsControlAutomationPeer)
            : base(item, itemsControlAutomationPeer)
        {
        }

        /// <summary>
        /// Gets the name of the class for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string containing the name.</returns>
        protected override string GetClassNameCore()
        {
            // Automation clients match on this fixed class name to find individual items.
            return "ItemControl";
        }

        /// <summary>
        /// Gets the localized control type for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string localized by the UI Automation client.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Screen readers announce this string as the item's type.
            return "item control";
        }

        /// <summary>
        /// Gets the System.Windows.Automation.Peers.AutomationControlType.
        /// </summary>
        /// <returns>ListItem.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // ListItem pairs with the List type reported by ItemContainerAutomationPeer.
            return AutomationControlType.ListItem;
        }
    }
}
