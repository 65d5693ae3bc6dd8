namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Telerik.Windows.Automation.Peers;

    /// <summary>
    /// Exposes <see cref="T:RadRibbonView"/> types to UI automation.
    /// </summary>
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.RibbonViewAutomationPeer ustead.", false)]
    public class RibbonViewAutomationPeer : ItemsControlAutomationPeer, ISelectionProvider
    {
        /// <summary>
        /// Holds the tab peers from the last GetChildrenCore call; GetSelection searches only this
        /// list, so it is null or stale until the children have been built.
        /// </summary>
        private List<AutomationPeer> ribbonTabsPeers;

        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonViewAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="T:Telerik.Windows.Controls.RadRibbonView"/> instance.</param>
        public RibbonViewAutomationPeer(RadRibbonView owner)
            : base(owner)
        {
        }

        #region ISelectionProvider Members

        /// <summary>
        /// Gets a value indicating whether the UI Automation provider requires at least one <see cref="P:RibbonView.Items"/> to be selected.
        /// </summary>
        /// <returns>true if selection is required; otherwise, false. The default is true.</returns>
        public bool IsSelectionRequired
        {
            get
            {
                // The ribbon always reports a selected tab to automation clients.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the UI Automation provider allows more than one <see cref="P:RadRibbonTab"/> to be selected.
        /// </summary>
        /// <returns>true if the container accepts multiple selection; otherwise, false. The default is false.</returns>
        public bool CanSelectMultiple
        {
            get
            {
                // Only one tab can be the selected item at a time.
                return false;
            }
        }

        private RadRibbonView RibbonOwner
        {
            get
            {
                return this.Owner as RadRibbonView;
            }
        }

        /// <summary>
        /// Returns the object that supports the specified control pattern of the element that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </summary>
        /// <param name="patternInterface">Identifies the control pattern implemented by the <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.</param>
        /// <returns>The current <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> instance if <paramref name="patternInterface"/> is the control pattern intended for extension by the developer; otherwise, null.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // Selection is served by this peer itself; every other pattern goes to the
            // items-control base.
            if (patternInterface == PatternInterface.Selection)
            {
                return this;
            }
            else
            {
                return base.GetPattern(patternInterface);
            }
        }

        /// <summary>
        /// Gets a collection of UI items that represent the selected items in a container.
        /// </summary>
        /// <returns>A collection of UI Automation providers that represent the selected items.</returns>
        public IRawElementProviderSimple[] GetSelection()
        {
            // With no selected item or no cached tab peers, an empty array is returned rather than
            // null.
            if (this.RibbonOwner.SelectedItem != null && this.ribbonTabsPeers != null && this.ribbonTabsPeers.Count > 0)
            {
                // The cast assumes every cached child is a tab peer, which holds because
                // CreateItemAutomationPeer creates only that type.
                foreach (RibbonTabAutomationPeer tabPeer in this.ribbonTabsPeers)
                {
                    // Resets each tab peer's child cache before it is compared, so the peers
                    // reflect the tab's current content.
                    tabPeer.ResetChildrenCache();
                    if (tabPeer != null && tabPeer.GetItem() == this.RibbonOwner.SelectedItem)
                    {
                        IRawElementProviderSimple itemPeer = this.ProviderFromPeer(tabPeer);
                        if (itemPeer != null)
                        {
                            // Returns at most one provider, matching CanSelectMultiple being
                            // false.
                            return new List<IRawElementProviderSimple>() { itemPeer }.ToArray();
                        }
                    }
                }
            }

            return new IRawElementProviderSimple[] { };
        }

        internal void RaiseSelectionPropertyChanged(int oldValue, int newValue)
        {
            // The old and new values are passed as integers, not as provider arrays.
            this.RaisePropertyChangedEvent(SelectionPatternIdentifiers.SelectionProperty, oldValue, newValue);
        }

        #endregion

        /// <summary>
        /// Gets the name of the automation peer.
        /// </summary>
        /// <returns>The name of the automation peer.</returns>
        protected override string GetNameCore()
        {
            string owner = base.GetNameCore();
            // Falls back to a fixed name when neither the owner nor its automation properties give
            // one.
            if (String.IsNullOrEmpty(owner))
            {
                owner = "Rad Ribbon View";
            }

            return owner;
        }

        /// <summary>
        /// Gets the automation peer types.
        /// </summary>
        /// <returns>The automation peer types.</returns>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // A null item gets no peer, so it leaves no entry among the children.
            if (item != null)
            {
                return new RibbonTabAutomationPeer(item, this);
            }
            return null;
        }

        /// <summary>
        /// Gets the type of automation.
        /// </summary>
        /// <returns>The automation type.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Tab;
        }

        /// <summary>
        /// Gets the class name.
        /// </summary>
        /// <returns>The class name.</returns>
        protected override string GetClassNameCore()
        {
            return "RadRibbonView";
        }

        /// <summary>
        /// Gets the clickable point.
        /// </summary>
        /// <returns>The clickable point.</returns>
        protected override System.Windows.Point GetClickablePointCore()
        {
            // NaN for both coordinates tells clients there is no clickable point on the ribbon as
            // a whole.
            return new System.Windows.Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <returns>The children.</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // A collapsed ribbon exposes no children at all, and the cached tab peers are left as
            // they were.
            if (this.RibbonOwner.IsCollapsed)
            {
                return null;
            }

            // The order children are added here is the order automation clients walk them: quick
            // access toolbar, title, application button, contextual groups, tabs, then minimize
            // and help buttons.
            List<AutomationPeer> peers = new List<AutomationPeer>();

            AutomationPeer quickAccessToolBarPeer;
            if (this.RibbonOwner.QuickAccessToolBar != null)
            {
                quickAccessToolBarPeer = UIElementAutomationPeer.CreatePeerForElement(this.RibbonOwner.QuickAccessToolBar);
                if (quickAccessToolBarPeer != null)
                {
                    peers.Add(quickAccessToolBarPeer);
                }
            }

            AutomationPeer windowTitlePeer;
            if (this.RibbonOwner.WindowTitle != null)
            {
                windowTitlePeer = UIElementAutomationPeer.CreatePeerForElement(this.RibbonOwner.WindowTitle);
                if (windowTitlePeer != null)
                {
                    peers.Add(windowTitlePeer);
                }
            }


            if (this.RibbonOwner.ApplicationButtonElement != null)
            {
                AutomationPeer appButtonPeer = null;
                // The application button gets a dedicated peer built with the ribbon as a second
                // argument, not the generic peer for the element.
                appButtonPeer = new ApplicationButtonAutomationPeer(this.RibbonOwner.ApplicationButtonElement, this.RibbonOwner);
                if (appButtonPeer != null)
                {
                    peers.Add(appButtonPeer);
                }
            }
            
            foreach (RadRibbonContextualGroup group in this.RibbonOwner.ContextualGroups)
            {
                AutomationPeer groupPeer = UIElementAutomationPeer.CreatePeerForElement(group);
                if (groupPeer != null)
                {
                    peers.Add(groupPeer);
                }
            }

            // The base call builds the tab peers through CreateItemAutomationPeer; keeping them
            // here is what lets GetSelection find the selected tab.
            this.ribbonTabsPeers = base.GetChildrenCore();
            if (this.ribbonTabsPeers != null)
            {
                foreach (AutomationPeer tabPeer in this.ribbonTabsPeers)
                {
                    peers.Add(tabPeer);
                }
            }

            // The minimize and help buttons are listed only while their visibility is Visible;
            // hidden or collapsed buttons are left out.
            if (this.RibbonOwner.MinimizeButton != null && this.RibbonOwner.MinimizeButtonVisibility == System.Windows.Visibility.Visible)
            {
                AutomationPeer minimizeButtonPeer = UIElementAutomationPeer.CreatePeerForElement(this.RibbonOwner.MinimizeButton);
                if (minimizeButtonPeer != null)
                {
                    peers.Add(minimizeButtonPeer);
                }
            }

            if (this.RibbonOwner.HelpButton != null && this.RibbonOwner.HelpButtonVisibility == System.Windows.Visibility.Visible)
            {
                AutomationPeer helpButtonPeer = UIElementAutomationPeer.CreatePeerForElement(this.RibbonOwner.HelpButton);
                if (helpButtonPeer != null)
                {
                    peers.Add(helpButtonPeer);
                }
            }

            return peers;
        }
    }
}
