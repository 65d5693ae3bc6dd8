using System.Windows.Automation.Peers;
using Telerik.Windows.Controls.Timeline;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes TimelineGroupPeriodControl functionality to UI automation.
    /// </summary>
    public class TimelineGroupPeriodControlAutomationPeer : ItemAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the TimelineGroupPeriodControlAutomationPeer class.
        /// </summary>
        /// <param name="item">The associated item.</param>
        /// <param name="itemsControlAutomationPeer">The associated TimelineGroupPeriodContainerAutomationPeer.</param>
        public TimelineGroupPeriodControlAutomationPeer(
            object item, ItemsControlAutomationPeer itemsControlAutomationPeer)
            : base(item, itemsControlAutomationPeer)
        {
        }

        /// <summary>
        /// Gets the name of the control type.
        /// </summary>
        /// <returns>Control type name.</returns>
        protected override string GetClassNameCore()
        {
            return "TimelineGroupPeriodControl";
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        /// <returns>Localized control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Text that screen readers announce for this control type.
            return "group period";
        }

        /// <summary>
        /// Gets the AutomationControlType for the associated TimelineGroupPeriodControlAutomationPeer.
        /// </summary>
        /// <returns>The AutomationControlType for the associated TimelineGroupPeriodControlAutomationPeer.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as a list item of the group period container's list.
            return AutomationControlType.ListItem;
        }
    }
}
