/*
 * Exposes the ribbon's application button to UI Automation as an expand/collapse control. It opens
 * the application menu or, when the ribbon has none, the backstage. The state getter, Expand and
 * Collapse all check RibbonOwner.ApplicationMenu first, so on a ribbon with both they only ever
 * drive the menu. The Obsolete attribute passes false, so uses compile with a warning. The
 * same-named class in Telerik.Windows.Automation.Peers only forwards its constructor.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.ApplicationButtonAutomationPeer ustead.", false)]
    public class ApplicationButtonAutomationPeer : ButtonAutomationPeer, IExpandCollapseProvider
    {
        /// <summary>
        /// ribbonOwner must not be null, because every pattern member dereferences it.
        /// </summary>
        public ApplicationButtonAutomationPeer(Button owner, RadRibbonView ribbonOwner)
            : base(owner)
        {
            this.RibbonOwner = ribbonOwner;
        }

        public ExpandCollapseState ExpandCollapseState
        {
            get
            {
                if (this.RibbonOwner.ApplicationMenu != null)
                {
                    if (this.RibbonOwner.IsApplicationMenuOpen)
                    {
                        return ExpandCollapseState.Expanded;
                    }
                    else
                    {
                        return ExpandCollapseState.Collapsed;
                    }                    
                }
                else
                {
                    // Without an application menu, the state reflects IsBackstageOpen even when no
                    // Backstage is set, while Expand and Collapse then change nothing.
                    if (this.RibbonOwner.IsBackstageOpen)
                    {
                        return ExpandCollapseState.Expanded;
                    }
                    else
                    {
                        return ExpandCollapseState.Collapsed;
                    }
                } 
            }
        }

        private RadRibbonView RibbonOwner
        {
            get;
            set;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.ExpandCollapse)
            {
                // The peer itself serves as the IExpandCollapseProvider.
                return this;
            }
            
            return base.GetPattern(patternInterface);
        }

        public void Collapse()
        {
            if (this.RibbonOwner.ApplicationMenu != null)
            {
                this.RibbonOwner.IsApplicationMenuOpen = false;
                return;
            }

            if (this.RibbonOwner.Backstage != null)
            {
                this.RibbonOwner.IsBackstageOpen = false;
            }
        }

        public void Expand()
        {
            if (this.RibbonOwner.ApplicationMenu != null)
            {
                this.RibbonOwner.IsApplicationMenuOpen = true;
                return;
            }

            if (this.RibbonOwner.Backstage != null)
            {
                this.RibbonOwner.IsBackstageOpen = true;
            }
        }

        internal void RaiseExpandCollapseAutomationEvent(Boolean oldValue, Boolean newValue)
        {
            // Maps each boolean to a state, so (false, true) raises a change from Collapsed to
            // Expanded.
            RaisePropertyChangedEvent(ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
                                      oldValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed,
                                      newValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
        }

        protected override string GetClassNameCore()
        {
            // The class name is reported as a drop-down button, and the name below is fixed
            // regardless of the button's content.
            return "RadDropDownButton";
        }

        protected override string GetNameCore()
        {
            return "Application Button";
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class ApplicationButtonAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.ApplicationButtonAutomationPeer
    {
        public ApplicationButtonAutomationPeer(Button owner, Telerik.Windows.Controls.RadRibbonView ribbonOwner)
            : base(owner, ribbonOwner)
        {
        }
    }
}
