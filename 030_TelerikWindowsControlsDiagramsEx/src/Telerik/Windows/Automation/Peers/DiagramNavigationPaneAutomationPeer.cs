namespace Telerik.Windows.Automation.Peers
{
    using System.Collections.Generic;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using Telerik.Windows.Controls.Diagrams.Extensions;

    /// <summary>
    /// Implements an automation peer for the <see cref="RadDiagramNavigationPane"/>
    /// which is a container control to host the RadNavigationView control.
    /// </summary>
    public class DiagramNavigationPaneAutomationPeer : FrameworkElementAutomationPeer, IExpandCollapseProvider
    {
        /// <summary>
        /// <see cref="DiagramNavigationPaneAutomationPeer"/> constructor.
        /// </summary>
        /// <param name="owner">
        /// The owner for the peer.
        /// </param>
        public DiagramNavigationPaneAutomationPeer(RadDiagramNavigationPane owner)
            :base(owner)
        {
        }

        /// <summary>
        /// Gets the NavigationPane owner for the peer.
        /// </summary>
        public RadDiagramNavigationPane NavigationPaneOwner
        {
            get
            {
                // Every member that goes through NavigationPaneOwner throws
                // InvalidOperationException if Owner is not a RadDiagramNavigationPane.
                if (!(this.Owner is RadDiagramNavigationPane))
                {
                    throw new System.InvalidOperationException("The Owner has to be of type RadDiagramNavigationPane!");
                }

                return this.Owner as RadDiagramNavigationPane;
            }
        }

        /// <summary>
        /// Gets the expand-collapse state of the element.
        /// </summary>
        public ExpandCollapseState ExpandCollapseState
        {
            get
            {
                // The pane's IsExpanded flag has only two values, so only Expanded or Collapsed is
                // ever reported, never PartiallyExpanded or LeafNode.
                if (this.NavigationPaneOwner.IsExpanded)
                {
                    return ExpandCollapseState.Expanded;
                }
                else
                {
                    return ExpandCollapseState.Collapsed;
                }
            }
        }

        /// <summary>
        /// Will collapse the RadDiagramNavigationPane through automation.
        /// </summary>
        public void Collapse()
        {
            // Collapse and Expand only set IsExpanded, so the reported state always follows that
            // property.
            this.NavigationPaneOwner.IsExpanded = false;
        }

        /// <summary>
        /// Will expand the RadDiagramNavigationPane through automation.
        /// </summary>
        public void Expand()
        {
            this.NavigationPaneOwner.IsExpanded = true;
        }

        /// <summary>
        /// Returns the pattern interface for the peer.
        /// </summary>
        /// <param name="patternInterface">Specifies the pattern.</param>
        /// <returns>The expand-collapse provider.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // Returning the peer itself exposes its IExpandCollapseProvider members. All other
            // patterns fall back to the base peer.
            if (patternInterface == PatternInterface.ExpandCollapse)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Return the component class name as peer class name.
        /// </summary>
        /// <returns>When overridden in a derived class, gets the class name for peer.</returns>
        protected override string GetClassNameCore()
        {
            // The class name is the owner's full type name, including its namespace. GetNameCore
            // uses the short name instead.
            return this.Owner.GetType().ToString();
        }

        /// <summary>
        /// Protected override Collection.
        /// </summary>
        /// <returns>Collection.</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Children are exactly those from the base peer; no extra peers are added.
            List<AutomationPeer> basePeers = base.GetChildrenCore();
            return basePeers;
        }

        /// <summary>
        /// Gets the control type for the peer.
        /// </summary>
        /// <returns>AutomationControlType.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        /// <summary>
        /// Gets the name for the peer.
        /// </summary>
        /// <returns>The name as a string.</returns>
        protected override string GetNameCore()
        {
            return this.Owner.GetType().Name;
        }

        /// <summary>
        /// Indicates whether the peer is enabled.
        /// </summary>
        /// <returns>True if enabled, else false.</returns>
        protected override bool IsEnabledCore()
        {
            // Enabled state mirrors the owner's IsEnabled, so automation clients see the same
            // state as the control.
            return this.NavigationPaneOwner.IsEnabled;
        }
    }
}
