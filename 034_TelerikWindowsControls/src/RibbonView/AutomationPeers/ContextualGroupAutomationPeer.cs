/*
 * Shows a ribbon contextual group to UI Automation as a Group with a toggle pattern bound to the
 * group's IsActive flag. Toggling flips the flag, and ToggleState reads On for true and Off for
 * false. The class name and the name are the owner's full and short runtime type names. The second
 * class only forwards the constructor.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.ContextualGroupAutomationPeer ustead.", false)]
    public class ContextualGroupAutomationPeer : System.Windows.Automation.Peers.FrameworkElementAutomationPeer, IToggleProvider
    {
        public ContextualGroupAutomationPeer(RadRibbonContextualGroup owner)
            : base(owner)
        { }

        public ToggleState ToggleState
        {
            get
            {
                if (this.OwnerAsRadRibbonContextualGroup().IsActive)
                {
                    return ToggleState.On;
                }
                else
                {
                    return ToggleState.Off;
                }
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Toggle)
            {
                return this;
            }
            return base.GetPattern(patternInterface);
        }

        public void Toggle()
        {
            // Reads IsActive and writes its negation, so two calls restore the original state.
            this.OwnerAsRadRibbonContextualGroup().IsActive = !this.OwnerAsRadRibbonContextualGroup().IsActive;
        }

        protected override string GetClassNameCore()
        {
            return base.Owner.GetType().FullName;
        }

        protected override string GetNameCore()
        {
            return base.Owner.GetType().Name;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Group;
        }

        /// <summary>
        /// Throws InvalidOperationException if Owner is not a RadRibbonContextualGroup, which the
        /// constructor's parameter type already ensures.
        /// </summary>
        private RadRibbonContextualGroup OwnerAsRadRibbonContextualGroup()
        {
            var owner = base.Owner as RadRibbonContextualGroup;
            if (owner == null)
            {
                throw new InvalidOperationException("The Owner have to be RadRibbonContextualGroup");
            }
            return owner;
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class ContextualGroupAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.ContextualGroupAutomationPeer
    {
        public ContextualGroupAutomationPeer(Telerik.Windows.Controls.RadRibbonContextualGroup owner)
            : base(owner)
        {
        }
    }
}
