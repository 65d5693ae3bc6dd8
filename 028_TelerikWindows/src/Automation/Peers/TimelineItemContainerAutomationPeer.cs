using System.Collections.Generic;
using System.Windows.Automation.Peers;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Timeline;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes TimelineItemContainer functionality to UI automation.
    /// </summary>
    public class TimelineItemContainerAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the TimelineItemContainerAutomationPeer class.
        /// </summary>
        /// <param name="owner">The associated TimelineItemContainer.</param>
        public TimelineItemContainerAutomationPeer(TimelineItemContainer owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the control type.
        /// </summary>
        /// <returns>Control type name.</returns>
        protected override string GetClassNameCore()
        {
            return "TimelineItemContainer";
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        /// <returns>Localized control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            return "item container";
        }

        /// <summary>
        /// Gets the AutomationControlType for the associated TimelineItemContainer.
        /// </summary>
        /// <returns>The AutomationControlType for the associated TimelineItemContainer.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Exposed as a list whose children are the item group controls.
            return AutomationControlType.List;
        }

        /// <summary>
        /// Populates the collection of children to expose to UI automation.
        /// </summary>
        /// <returns>The collection of children.</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Only TimelineItemGroupControl descendants are exposed, which skips any intermediate
            // elements between the container and the groups.
            List<AutomationPeer> children = new List<AutomationPeer>();
            IEnumerable<TimelineItemGroupControl> groups = this.Owner.ChildrenOfType<TimelineItemGroupControl>();
            foreach (TimelineItemGroupControl group in groups)
            {
                // An existing peer is reused so repeated calls return the same automation element;
                // one is created only when none exists.
                AutomationPeer peer = UIElementAutomationPeer.FromElement(group);
                if (peer == null)
                {
                    peer = UIElementAutomationPeer.CreatePeerForElement(group);
                }
                // Added without a null check, unlike the group peer's children.
                children.Add(peer);
            }

            return children;
        }
    }
}
