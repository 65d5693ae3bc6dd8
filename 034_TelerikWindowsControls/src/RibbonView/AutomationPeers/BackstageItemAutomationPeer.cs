/*
 * Gives each backstage item a UI Automation peer that acts either as a selectable tab or as a
 * button, depending on its container's IsSelectable. GetPattern offers SelectionItem for
 * selectable items and Invoke for the rest. Invoke runs the container's click only in that second
 * case. The class in the second namespace only forwards the constructor.
 */
using System;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.BackstageAutomationPeer ustead.", false)]
    public class BackstageItemAutomationPeer : RadTabItemAutomationPeer, IInvokeProvider
    {
        public BackstageItemAutomationPeer(object item, BackstageAutomationPeer backstageAutomationPeer)
            : base(item, backstageAutomationPeer)
        { }

        /// <summary>
        /// Looked up again on every access. It is null when the parent peer's owner is not a
        /// RadRibbonBackstage or the item has no generated container yet. Invoke then does nothing
        /// and GetPattern falls back to the tab item behaviour.
        /// </summary>
        private RadRibbonBackstageItem BackstageItem
        {
            get
            {
                var backstageOwner = this.ItemsControlAutomationPeer.Owner as RadRibbonBackstage;

                if (backstageOwner != null)
                {
                    return backstageOwner.ItemContainerGenerator.ContainerFromItem(this.Item) as RadRibbonBackstageItem;
                }

                return null;
            }
        }

        public void Invoke()
        {
            // A disabled or selectable item is ignored silently here; no exception is raised.
            if (this.IsEnabled() && this.BackstageItem != null && !this.BackstageItem.IsSelectable)
            {
                this.BackstageItem.ExecuteClick();
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (this.BackstageItem == null)
            {
                return base.GetPattern(patternInterface);
            }

            bool selectionPattern = patternInterface == PatternInterface.SelectionItem && this.BackstageItem.IsSelectable;
            bool invokePattern = patternInterface == PatternInterface.Invoke && !this.BackstageItem.IsSelectable;

            if (selectionPattern || invokePattern)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }
    
        protected override string GetClassNameCore()
        {
            return "RadRibbonBackstageItem";
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class BackstageItemAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.BackstageItemAutomationPeer
    {
        public BackstageItemAutomationPeer(object item, BackstageAutomationPeer backstageAutomationPeer)
            : base(item, backstageAutomationPeer)
        {
        }
    }
}
