using System.Windows;
using System.Windows.Automation.Peers;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents an automation peer exposing specific information about the GroupContainer.
    /// </summary>
    public class GroupContainerAutomationPeer : ItemsControlAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupContainerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner of the GroupContainerAutomationPeer.</param>
        public GroupContainerAutomationPeer(GroupContainer owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the class for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string containing the name.</returns>
        protected override string GetClassNameCore()
        {
            // This fixed class name is what automation tests match on, so it must stay stable.
            return "GroupContainer";
        }

        /// <summary>
        /// Gets the localized control type for this System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>A string localized by the UI Automation client.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Screen readers announce this string in place of the generic "list".
            return "group container";
        }

        /// <summary>
        /// Gets the System.Windows.Automation.Peers.AutomationControlType.
        /// </summary>
        /// <returns>List.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // List is reported so that assistive tools treat the container as a collection of the
            // GroupControl list items it creates.
            return AutomationControlType.List;
        }

        /// <summary>
        /// Returns a item automation peer for a specific item.
        /// </summary>
        /// <param name="item">The item for which the peer is retrieved.</param>
        /// <returns>The item automation peer for the specified item.</returns>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Every item gets a GroupControlAutomationPeer parented to this peer, giving a List to
            // ListItem hierarchy.
            return new GroupControlAutomationPeer(item, this);
        }
    }
}
