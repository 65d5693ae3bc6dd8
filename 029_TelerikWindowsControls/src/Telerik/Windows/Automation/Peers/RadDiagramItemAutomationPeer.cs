/*
 * Exposes one diagram item to UI Automation as a custom element with the SelectionItem and
 * ScrollItem patterns, keeping the parent RadDiagram passed at construction. Each member resolves
 * the item's container by asking the diagram's ContainerGenerator for the container of Owner. It
 * then reads or sets IsSelected on that container, or passes the container to the diagram's
 * SelectedItem or BringIntoView. GetItem maps the container back to its data item, which the
 * diagram's peer compares against SelectedItems when it builds the selection. Members that change
 * the selection throw ElementNotEnabledException while the peer is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Windows;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Automation peer class to support  diagram items automation for <see cref="RadDiagram"/>.
    /// </summary>
    public class RadDiagramItemAutomationPeer : FrameworkElementAutomationPeer, ISelectionItemProvider, IScrollItemProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramItemAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The diagram item owner.</param>
        /// <param name="diagram">The parent RadDiagram.</param>
        public RadDiagramItemAutomationPeer(RadDiagramItem owner, RadDiagram diagram)
            : base(owner)
        {
            // May be null, and every member checks it before using it.
            this.Diagram = diagram;
        }

        private RadDiagram Diagram
        {
            get;
            set;
        }

        private RadDiagramItem DiagramItemOwner
        {
            get
            {
                if (this.Diagram == null)
                {
                    return null;
                }

                // The container is resolved again on each access, with Owner passed as the item.
                // The result is null when the generator returns nothing that is a RadDiagramItem.
                return this.Diagram.ContainerGenerator.ContainerFromItem(this.Owner) as RadDiagramItem;
            }
        }

        bool ISelectionItemProvider.IsSelected
        {
            get
            {
                // An unresolved container reads as not selected.
                if (this.DiagramItemOwner == null)
                {
                    return false;
                }

                return this.DiagramItemOwner.IsSelected;
            }
        }

        IRawElementProviderSimple ISelectionItemProvider.SelectionContainer
        {
            get
            {
                if (this.Diagram == null)
                {
                    return null;
                }

                // Gets the diagram element's peer, creating it if needed, and wraps it as a
                // provider. The result is null when no peer is produced.
                AutomationPeer diagramPeer = UIElementAutomationPeer.CreatePeerForElement(this.Diagram);
                return diagramPeer != null ? this.ProviderFromPeer(diagramPeer) : null;
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            switch (patternInterface)
            {
                case PatternInterface.ScrollItem:
                case PatternInterface.SelectionItem:
                    {
                        return this;
                    }

                default:
                    {
                        return base.GetPattern(patternInterface);
                    }
            }
        }

        public object GetItem()
        {
            if (this.Diagram != null)
            {
                // Maps the resolved container back to its data item.
                // RadDiagramAutomationPeer.GetSelection compares this value with the diagram's
                // SelectedItems.
                return this.Diagram.ContainerGenerator.ItemFromContainer(this.DiagramItemOwner);
            }

            return null;
        }

        void ISelectionItemProvider.AddToSelection()
        {
            // Throws before any state changes if the peer is disabled.
            this.EnsureEnabled();

            if (this.DiagramItemOwner != null)
            {
                // Sets IsSelected directly, so other selected items stay selected.
                this.DiagramItemOwner.IsSelected = true;
            }
        }

        void ISelectionItemProvider.RemoveFromSelection()
        {
            this.EnsureEnabled();

            if (this.DiagramItemOwner != null)
            {
                this.DiagramItemOwner.IsSelected = false;
            }
        }

        void ISelectionItemProvider.Select()
        {
            this.EnsureEnabled();

            if (this.Diagram != null)
            {
                // Replaces the selection through SelectedItem, passing the container rather than
                // the data item.
                this.Diagram.SelectedItem = this.DiagramItemOwner;
            }
        }

        void IScrollItemProvider.ScrollIntoView()
        {
            if (this.Diagram != null)
            {
                // Unlike the selection members, this member has no enabled check.
                this.Diagram.BringIntoView(this.DiagramItemOwner, 1.0, true);
            }
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Returns null, not an empty list, when there is no container or the container has no
            // content.
            if (this.DiagramItemOwner == null || this.DiagramItemOwner.Content == null)
            {
                return null;
            }

            List<AutomationPeer> values = new List<AutomationPeer>();
            // Content that is not a UIElement produces an empty list.
            UIElement uiElementContent = this.DiagramItemOwner.Content as UIElement;

            if (uiElementContent != null)
            {
                // Reuses an existing peer for the content first, and creates one only when none
                // exists.
                AutomationPeer automationPeer = UIElementAutomationPeer.FromElement(uiElementContent);

                if (automationPeer == null)
                {
                    automationPeer = UIElementAutomationPeer.CreatePeerForElement(uiElementContent);
                }

                if (automationPeer != null)
                {
                    values.Add(automationPeer);
                }
            }
            
            return values;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().ToString();
        }

        protected override string GetNameCore()
        {
            if (this.GetClassNameCore() == null)
            {
                return string.Empty;
            }

            // The name is the last dot-separated segment of the owner's type name, the same rule
            // the diagram's peer uses.
            return this.GetClassNameCore().Split('.').LastOrDefault();
        }

        private void EnsureEnabled()
        {
            // IsEnabled comes from the automation peer base class, so selection calls fail with
            // ElementNotEnabledException while the element is disabled.
            if (!this.IsEnabled())
            {
                throw new ElementNotEnabledException();
            }
        }
    }
}
