using System.Windows.Automation.Peers;
using Telerik.Windows.Controls.Timeline;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes TimelinePeriodContainer functionality to UI automation.
    /// </summary>
    public class TimelinePeriodContainerAutomationPeer : ItemsControlAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the TimelinePeriodContainerAutomationPeer class.
        /// </summary>
        /// <param name="owner">The associated TimelinePeriodContainer.</param>
        public TimelinePeriodContainerAutomationPeer(TimelinePeriodContainer owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the control type.
        /// </summary>
        /// <returns>Control type name.</returns>
        protected override string GetClassNameCore()
        {
            return "TimelinePeriodContainer";
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        /// <returns>Localized control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Text that screen readers announce for this control type.
            return "period container";
        }

        /// <summary>
        /// Gets the AutomationControlType for the associated TimelinePeriodContainerAutomationPeer.
        /// </summary>
        /// <returns>The AutomationControlType for the associated TimelinePeriodContainerAutomationPeer.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Exposed as a list whose entries are the periods.
            return AutomationControlType.List;
        }

        /// <summary>
        /// Creates peers for the associated TimelinePeriodControlAutomationPeer instances.
        /// </summary>
        /// <param name="item">The item associated with the control.</param>
        /// <returns>The peer for the associated TimelinePeriodControlAutomationPeer.</returns>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Each data item gets an item peer, so periods without generated containers can still
            // be reported.
            return new TimelinePeriodControlAutomationPeer(item, this);
        }
    }
}
