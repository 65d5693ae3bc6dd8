using System.Windows.Automation.Peers;
using Telerik.Windows.Controls.Timeline;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes TimelinePeriodControl functionality to UI automation.
    /// </summary>
    public class TimelinePeriodControlAutomationPeer : ItemAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the TimelinePeriodControlAutomationPeer class.
        /// </summary>
        /// <param name="item">The associated item.</param>
        /// <param name="itemsControlAutomationPeer">The associated TimelinePeriodContainerAutomationPeer.</param>
        public TimelinePeriodControlAutomationPeer(object item, ItemsControlAutomationPeer itemsControlAutomationPeer)
            : base(item, itemsControlAutomationPeer)
        {
        }

        /// <summary>
        /// Gets the name of the control type.
        /// </summary>
        /// <returns>Control type name.</returns>
        protected override string GetClassNameCore()
        {
            return "TimelinePeriodControl";
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        /// <returns>Localized control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Text that screen readers announce for this control type.
            return "period";
        }

        /// <summary>
        /// Gets the AutomationControlType for the associated TimelinePeriodControlAutomationPeer.
        /// </summary>
        /// <returns>The AutomationControlType for the associated TimelinePeriodControlAutomationPeer.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as a list item of the period container's list.
            return AutomationControlType.ListItem;
        }
    }
}
