/*
 * Represents one ribbon tab as a UI Automation tab item whose selection state is the
 * RadRibbonView's SelectedItem. EnsureTabControl reaches the ribbon through the owner of the
 * parent RibbonViewAutomationPeer and throws if either one is missing. Select and AddToSelection
 * first require the peer to be enabled, then assign the tab's item as SelectedItem. The children
 * are the peers of the tab's RadRibbonGroup containers. RaiseAutomationIsSelectedChanged reports
 * selection changes to clients.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.RibbonTabAutomationPeer ustead.", false)]
    public class RibbonTabAutomationPeer : System.Windows.Automation.Peers.ItemAutomationPeer, ISelectionItemProvider
    {
        public RibbonTabAutomationPeer(object item, RibbonViewAutomationPeer ribbonAutomationPeer)
            : base(item, ribbonAutomationPeer)
        {
        }

        public bool IsSelected
        {
            get
            {
                ItemsControlAutomationPeer peer = this.ItemsControlAutomationPeer;
                
                if (peer != null)
                {
                    RadRibbonView ribbonOwner = peer.Owner as RadRibbonView;
                    if (ribbonOwner != null)
                    {
                        // Compares the selected item with this peer's item by reference. The
                        // result is false whenever there is no parent peer or its owner is not a
                        // RadRibbonView.
                        return ribbonOwner.SelectedItem == this.Item;
                    }
                }
                return false;
            }
        }

        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // The ribbon's peer is the selection container for every tab.
                return this.ProviderFromPeer(this.ItemsControlAutomationPeer);
            }
        }

        /// <summary>
        /// Can be null when the tab has no generated container, and GetChildrenCore then returns null.
        /// EnsureTabControl throws when the peer has no ribbon owner.
        /// </summary>
        private RadRibbonTab TabOwner
        {
            get
            {
                return this.EnsureTabControl().ItemContainerGenerator.ContainerFromItem(base.Item) as RadRibbonTab;
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.SelectionItem)
            {
                return this;
            }
            // Any other pattern yields null instead of the base class answer, so the tab exposes
            // only SelectionItem.
            return null;
        }

        public object GetItem()
        {
            return this.Item;
        }

        public void AddToSelection()
        {
            EnsureEnabled();
            EnsureTabControl().SelectedItem = Item;
        }

        /// <summary>
        /// Only checks that the peer is enabled. The ribbon's selection is not changed, so a tab
        /// cannot be deselected this way.
        /// </summary>
        public void RemoveFromSelection()
        {
            EnsureEnabled();
        }

        public void Select()
        {
            EnsureEnabled();
            EnsureTabControl().SelectedItem = Item;
        }

        internal void RaiseAutomationIsSelectedChanged(bool isSelected)
        {
            // The old value is taken as the opposite of the new one, so true raises a change from
            // false to true.
            RaisePropertyChangedEvent(SelectionItemPatternIdentifiers.IsSelectedProperty, !isSelected, isSelected);
        }

        protected override string GetNameCore()
        {
            string name = base.GetNameCore();

            // When the base name is empty, falls back to the item's primary text from TextSearch,
            // with an empty string as the default.
            if (string.IsNullOrEmpty(name))
            {
                name = TextSearch.GetPrimaryText(this.Item, string.Empty);
            }

            return name;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // TabOwner looks up the container on each access, and a missing container or an empty
            // tab gives null. Only RadRibbonGroup containers contribute, and groups that yield no
            // peer are dropped.
            if (this.TabOwner == null || this.TabOwner.Items.Count <= 0)
            {
                return null;
            }

            List<AutomationPeer> peers = new List<AutomationPeer>(this.TabOwner.Items.Count);
            for (int i = 0; i < this.TabOwner.Items.Count; i++)
            {
                RadRibbonGroup group = this.TabOwner.ItemContainerGenerator.ContainerFromIndex(i) as RadRibbonGroup;
                if (group != null)
                {
                    AutomationPeer peer = UIElementAutomationPeer.FromElement(group);
                    if (peer == null)
                    {
                        peer = UIElementAutomationPeer.CreatePeerForElement(group);
                    }

                    if (peer != null)
                    {
                        peers.Add(peer);
                    }
                }
            }

            return peers;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.TabItem;
        }

        protected override string GetClassNameCore()
        {
            return "RadRibbonTab";
        }

        /// <summary>
        /// Throws InvalidOperationException when the tab has no parent items-control peer, or when
        /// that peer's owner is not a RadRibbonView.
        /// </summary>
        private RadRibbonView EnsureTabControl()
        {
            ItemsControlAutomationPeer peer = this.ItemsControlAutomationPeer;
            if (peer == null)
            {
                throw new InvalidOperationException("The ribbon tab is not associated with RibbonView's automation peer");
            }
            RadRibbonView ribbonOwner = peer.Owner as RadRibbonView;

            if (ribbonOwner == null)
            {
                throw new InvalidOperationException("The ribbon tab's Owner have to be RadRibbonView");
            }

            return ribbonOwner;
        }

        /// <summary>
        /// Throws ElementNotEnabledException for a disabled peer before any selection change is
        /// made.
        /// </summary>
        private void EnsureEnabled()
        {
            if (!IsEnabled())
            {
                throw new ElementNotEnabledException();
            }
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public class RibbonTabAutomationPeer : Telerik.Windows.Controls.RibbonView.AutomationPeers.RibbonTabAutomationPeer
    {
        public RibbonTabAutomationPeer(object item, RibbonViewAutomationPeer ribbonAutomationPeer)
            : base(item, ribbonAutomationPeer)
        {
        }
    }
}
