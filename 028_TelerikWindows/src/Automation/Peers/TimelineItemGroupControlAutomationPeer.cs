using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Timeline;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes TimelineItemGroupControl functionality to UI Automation.
    /// </summary>
    public class TimelineItemGroupControlAutomationPeer : FrameworkElementAutomationPeer, IExpandCollapseProvider
    {
        /// <summary>
        /// Initializes a new instance of the TimelineItemGroupControlAutomationPeer class.
        /// </summary>
        /// <param name="owner">The associated TimelineItemGroupControl.</param>
        public TimelineItemGroupControlAutomationPeer(TimelineItemGroupControl owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Maps IsExpanded directly; the partially expanded and leaf-node states are never
        /// reported.
        /// </summary>
        ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
        {
            get
            {
                if (this.OwningItemGroupControl.IsExpanded)
                {
                    return ExpandCollapseState.Expanded;
                }

                return ExpandCollapseState.Collapsed;
            }
        }

        internal TimelineItemGroupControl OwningItemGroupControl
        {
            get
            {
                return this.Owner as TimelineItemGroupControl;
            }
        }

        /// <summary>
        /// Disabled controls reject the call with ElementNotEnabledException, as UI Automation
        /// expects.
        /// </summary>
        void IExpandCollapseProvider.Collapse()
        {
            if (!this.IsEnabled())
            {
                throw new ElementNotEnabledException();
            }

            this.OwningItemGroupControl.IsExpanded = false;
        }

        /// <summary>
        /// Disabled controls reject the call with ElementNotEnabledException, as UI Automation
        /// expects.
        /// </summary>
        void IExpandCollapseProvider.Expand()
        {
            if (!this.IsEnabled())
            {
                throw new ElementNotEnabledException();
            }

            this.OwningItemGroupControl.IsExpanded = true;
        }

        /// <summary>
        /// Gets the pattern for the associated TimelineItemGroupControl.
        /// </summary>
        /// <param name="patternInterface">The specified PatternInterface.</param>
        /// <returns>The pattern for the associated TimelineItemGroupControl.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // ExpandCollapse is handled here; other patterns fall through to the base peer, unlike
            // the item peer which returns null.
            if (patternInterface == PatternInterface.ExpandCollapse)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Gets the name of the control type.
        /// </summary>
        /// <returns>Control type name.</returns>
        protected override string GetClassNameCore()
        {
            return "TimelineItemGroupControl";
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        /// <returns>Localized control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            return "item group";
        }

        /// <summary>
        /// Gets the AutomationControlType for the associated TimelineItemGroupControl.
        /// </summary>
        /// <returns>The AutomationControlType for the associated TimelineItemGroupControl.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as a list item of the item container's list.
            return AutomationControlType.ListItem;
        }

        /// <summary>
        /// Populates the collection of children to expose to UI automation.
        /// </summary>
        /// <returns>The collection of children.</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Exposes every TimelineItemControlBase descendant, reusing existing peers and
            // creating missing ones.
            List<AutomationPeer> children = new List<AutomationPeer>();
            IEnumerable<TimelineItemControlBase> baseItems = this.Owner.ChildrenOfType<TimelineItemControlBase>();
            foreach (TimelineItemControlBase baseItem in baseItems)
            {
                AutomationPeer peer = UIElementAutomationPeer.FromElement(baseItem);
                if (peer == null)
                {
                    peer = UIElementAutomationPeer.CreatePeerForElement(baseItem);
                }

                // Elements that yield no peer are skipped so the child list never holds nulls.
                if (peer != null)
                {
                    children.Add(peer);
                }
            }

            return children;
        }
    }
}
