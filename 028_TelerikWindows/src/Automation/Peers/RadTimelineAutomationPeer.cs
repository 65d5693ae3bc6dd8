using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Timeline;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes RadTimeline control functionality to UI Automation.
    /// </summary>
    public class RadTimelineAutomationPeer : FrameworkElementAutomationPeer, ISelectionProvider
    {
        /// <summary>
        /// Initializes a new instance of the RadTimelineAutomationPeer class.
        /// </summary>
        /// <param name="owner">The associated RadTimeline.</param>
        public RadTimelineAutomationPeer(Telerik.Windows.Controls.RadTimeline owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Multiple selection is reported only for SelectionMode.Multiple; Single and Extended both
        /// report false.
        /// </summary>
        bool ISelectionProvider.CanSelectMultiple
        {
            get
            {
                return this.OwningTimeline.SelectionMode == System.Windows.Controls.SelectionMode.Multiple;
            }
        }

        /// <summary>
        /// An empty selection is always allowed.
        /// </summary>
        bool ISelectionProvider.IsSelectionRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Null when the owner is not a RadTimeline; GetSelection then returns null.
        /// </summary>
        internal RadTimeline OwningTimeline
        {
            get
            {
                return this.Owner as RadTimeline;
            }
        }

        /// <summary>
        /// Collects selected item controls from the timeline's children. Entries stay null for
        /// items that have no automation peer, so the array length always equals the number of
        /// selected controls.
        /// </summary>
        IRawElementProviderSimple[] ISelectionProvider.GetSelection()
        {
            // Stays null when there is no owning timeline.
            IRawElementProviderSimple[] simpleProviders = null;
            if (this.OwningTimeline != null)
            {
                IList<TimelineItemControlBase> selections = this.OwningTimeline.GetChildren<TimelineItemControlBase>().Where(item => item.IsSelected).ToList();
                simpleProviders = new IRawElementProviderSimple[selections.Count];
                for (int i = 0; i < selections.Count; i++)
                {
                    TimelineItemControlBase control = selections[i];
                    AutomationPeer peer = UIElementAutomationPeer.FromElement(control);
                    if (peer != null)
                    {
                        simpleProviders[i] = this.ProviderFromPeer(peer);
                    }
                }
            }

            return simpleProviders;
        }

        /// <summary>
        /// Gets the control pattern for the associated RadTimeline.
        /// </summary>
        /// <param name="patternInterface">The control pattern.</param>
        /// <returns>The control pattern for the associated RadTimeline.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // Only the Selection pattern is exposed; every other pattern request returns null
            // without asking the base class.
            if (patternInterface == PatternInterface.Selection)
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Gets the name of the control type.
        /// </summary>
        /// <returns>Control type name.</returns>
        protected override string GetClassNameCore()
        {
            return "RadTimeline";
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        /// <returns>Localized control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            return "timeline";
        }

        /// <summary>
        /// Gets the AutomationControlType for the associated RadTimeline.
        /// </summary>
        /// <returns>The AutomationControlType for the associated RadTimeline.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }
    }
}
