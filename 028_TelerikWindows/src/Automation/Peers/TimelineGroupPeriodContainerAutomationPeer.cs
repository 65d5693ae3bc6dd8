using System.Windows.Automation.Peers;
using Telerik.Windows.Controls.Timeline;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes TimelineGroupPeriodContainer functionality to UI Automation.
    /// </summary>
    public class TimelineGroupPeriodContainerAutomationPeer : ItemsControlAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the TimelineGroupPeriodContainerAutomationPeer class.
        /// </summary>
        /// <param name="owner">The associated TimelineGroupPeriodContainer.</param>
        public TimelineGroupPeriodContainerAutomationPeer(TimelineGroupPeriodContainer owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the control type.
        /// </summary>
        /// <returns>Control type name.</returns>
        protected override string GetClassNameCore()
        {
            return "TimelineGroupPeriodContainer";
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        /// <returns>Localized control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Text that screen readers announce for this control type.
            return "group period container";
        }

        /// <summary>
        /// Gets the AutomationControlType for the associated TimelineGroupPeriodContainer.
        /// </summary>
        /// <returns>The AutomationControlType for the associated TimelineGroupPeriodContainer.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Exposed as a list so its group periods appear as list items.
            return AutomationControlType.List;
        }

        /// <summary>
        /// Creates peers for the associated TimelineGroupPeriodControlAutomationPeer instances.
        /// </summary>
        /// <param name="item">The item associated with the control.</param>
        /// <returns>The peer for the associated TimelineGroupPeriodControlAutomationPeer.</returns>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Each data item gets an item peer, so items without generated containers can still be
            // reported.
            return new TimelineGroupPeriodControlAutomationPeer(item, this);
        }
    }
}
