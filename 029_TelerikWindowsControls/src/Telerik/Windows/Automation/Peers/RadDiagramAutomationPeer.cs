/*
 * Exposes a RadDiagram to UI Automation as a custom control that supports the Selection and Scroll
 * patterns. GetPattern returns the peer itself for both patterns. GetChildrenCore stores the base
 * class's child peers in diagramItemsPeers, and GetSelection filters that stored list by the
 * diagram's SelectedItems, so selection can only be reported after children have been requested.
 * Scroll requests become calls to the diagram's Scroll method: fixed steps for ScrollAmount
 * values, or an offset worked out from the viewport and item bounds for SetScrollPercent. Both
 * axes report as scrollable with NoScroll percents, and view sizes come from the diagram's
 * Viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Automation peer class to support  <see cref="RadDiagram"/> control automation.
    /// </summary>
    public class RadDiagramAutomationPeer : FrameworkElementAutomationPeer, ISelectionProvider, IScrollProvider
    {
        /// <summary>
        /// Child peers from the most recent GetChildrenCore call. GetSelection reads only this
        /// list, so it stays null, and the reported selection stays empty, until a client has asked
        /// for children.
        /// </summary>
        private List<AutomationPeer> diagramItemsPeers;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner RadDiagram.</param>
        public RadDiagramAutomationPeer(RadDiagram owner)
            : base(owner)
        {
        }

        /// <summary>
        /// A constant answer that is not derived from the diagram's state.
        /// </summary>
        bool ISelectionProvider.IsSelectionRequired
        {
            get
            {
                return true;
            }
        }

        bool ISelectionProvider.CanSelectMultiple
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always NoScroll, so clients cannot read a position, but SetScrollPercent still moves the
        /// view.
        /// </summary>
        double IScrollProvider.HorizontalScrollPercent
        {
            get
            {
                return ScrollPatternIdentifiers.NoScroll;
            }
        }

        double IScrollProvider.HorizontalViewSize
        {
            get
            {
                // Returns NaN when the owner is not a RadDiagram.
                if (this.DiagramOwner != null)
                {
                    return this.DiagramOwner.Viewport.Width;
                }

                return double.NaN;
            }
        }

        bool IScrollProvider.HorizontallyScrollable
        {
            get
            {
                return true;
            }
        }

        double IScrollProvider.VerticalScrollPercent
        {
            get
            {
                return ScrollPatternIdentifiers.NoScroll;
            }
        }

        double IScrollProvider.VerticalViewSize
        {
            get
            {
                if (this.DiagramOwner != null)
                {
                    return this.DiagramOwner.Viewport.Height;
                }

                return double.NaN;
            }
        }

        bool IScrollProvider.VerticallyScrollable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The as-cast yields null when the owner is not a RadDiagram.
        /// </summary>
        private RadDiagram DiagramOwner
        {
            get
            {
                return this.Owner as RadDiagram;
            }
        }

        /// <summary>
        /// Both patterns are served by this object, so Selection and Scroll calls land in the
        /// explicit interface members of this class.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            switch (patternInterface)
            {
                case PatternInterface.Selection:
                case PatternInterface.Scroll:
                    {
                        return this;
                    }

                default:
                    {
                        return base.GetPattern(patternInterface);
                    }
            }
        }

        IRawElementProviderSimple[] ISelectionProvider.GetSelection()
        {
            // The selected items are copied to a list so each peer's item can be tested with
            // Contains.
            var selectedItems = this.DiagramOwner.SelectedItems.ToList();

            // Returns an empty array when nothing is selected or when no child peers have been
            // stored yet.
            if (selectedItems == null || selectedItems.Count == 0 || this.diagramItemsPeers == null || this.diagramItemsPeers.Count <= 0)
            {
                return new IRawElementProviderSimple[0];
            }

            List<IRawElementProviderSimple> values = new List<IRawElementProviderSimple>();

            foreach (var peer in this.diagramItemsPeers)
            {
                var itemPeer = peer as RadDiagramItemAutomationPeer;
                // Peers of other types are skipped. A match is made on the data item that GetItem
                // returns, compared against the diagram's SelectedItems.
                if (itemPeer != null && selectedItems.Contains(itemPeer.GetItem()))
                {
                    // Peers that yield no provider are dropped rather than added as null.
                    IRawElementProviderSimple peerProvider = this.ProviderFromPeer(itemPeer);
                    if (peerProvider != null)
                    {
                        values.Add(peerProvider);
                    }
                }
            }

            return values.ToArray();
        }

        /// <summary>
        /// Applies the horizontal amount first, then the vertical amount, each as a separate
        /// diagram Scroll call.
        /// </summary>
        void IScrollProvider.Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
        {
            this.ScrollHorizontally(horizontalAmount);
            this.ScrollVertically(verticalAmount);
        }

        /// <summary>
        /// Places the viewport's top-left at the given percent of the range the diagram's scrollbars
        /// cover (the items' bounds joined with the viewport, less the viewport size), and scrolls by
        /// the difference scaled by Zoom, as the scrollbars do. NoScroll leaves that axis as it is.
        /// </summary>
        void IScrollProvider.SetScrollPercent(double horizontalPercent, double verticalPercent)
        {
            // Nothing happens when there is no diagram owner or when the viewport is empty.
            if (this.DiagramOwner != null && !this.DiagramOwner.Viewport.IsEmpty)
            {
                Rect viewport = this.DiagramOwner.Viewport;
                Rect bounds = Utils.Union(this.DiagramOwner.CalculateEnclosingBounds(true, true), viewport);
                // Example: bounds Left 0 and Width 1000, with the viewport at X 200 and Width 400,
                // and 50 percent gives x = 0 + (1000 - 400) * 50 / 100 = 300.
                double x = horizontalPercent == ScrollPatternIdentifiers.NoScroll ? viewport.X : bounds.Left + ((bounds.Width - viewport.Width) * horizontalPercent / 100);
                double y = verticalPercent == ScrollPatternIdentifiers.NoScroll ? viewport.Y : bounds.Top + ((bounds.Height - viewport.Height) * verticalPercent / 100);
                // Continuing the example with Zoom 2, the horizontal delta is (200 - 300) * 2 =
                // -200. The delta is the current position minus the target, multiplied by Zoom.
                this.DiagramOwner.Scroll((viewport.X - x) * this.DiagramOwner.Zoom, (viewport.Y - y) * this.DiagramOwner.Zoom);
            }
        }

        protected override string GetNameCore()
        {
            if (this.GetClassNameCore() == null)
            {
                return string.Empty;
            }

            // The name is the last dot-separated segment of the owner's type name. For example,
            // "Telerik.Windows.Controls.RadDiagram" gives "RadDiagram".
            return this.GetClassNameCore().Split('.').LastOrDefault();
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().ToString();
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> values = new List<AutomationPeer>();

            // Refreshes the list that GetSelection reads on every call. The returned list is a
            // separate copy, so changes a caller makes to it leave the stored list unchanged.
            this.diagramItemsPeers = base.GetChildrenCore();

            if (this.diagramItemsPeers != null)
            {
                foreach (var diagramItemPeer in this.diagramItemsPeers)
                {
                    values.Add(diagramItemPeer);
                }
            }

            return values;
        }

        /// <summary>
        /// Maps the amount to a fixed delta for the diagram's Scroll method: 5 for small steps, 20
        /// for large steps, negated for decrements. NoAmount and any other value do nothing.
        /// </summary>
        private void ScrollHorizontally(ScrollAmount amount)
        {
            if (this.DiagramOwner == null)
            {
                return;
            }

            switch (amount)
            {
                case ScrollAmount.NoAmount:
                    break;
                case ScrollAmount.LargeDecrement:
                    this.DiagramOwner.Scroll(-20, 0);
                    break;
                case ScrollAmount.SmallDecrement:
                    this.DiagramOwner.Scroll(-5, 0);
                    break;
                case ScrollAmount.LargeIncrement:
                    this.DiagramOwner.Scroll(20, 0);
                    break;
                case ScrollAmount.SmallIncrement:
                    this.DiagramOwner.Scroll(5, 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same deltas as ScrollHorizontally, applied to the vertical argument only.
        /// </summary>
        private void ScrollVertically(ScrollAmount amount)
        {
            if (this.DiagramOwner == null)
            {
                return;
            }

            switch (amount)
            {
                case ScrollAmount.NoAmount:
                    break;
                case ScrollAmount.LargeDecrement:
                    this.DiagramOwner.Scroll(0, -20);
                    break;
                case ScrollAmount.SmallDecrement:
                    this.DiagramOwner.Scroll(0, -5);
                    break;
                case ScrollAmount.LargeIncrement:
                    this.DiagramOwner.Scroll(0, 20);
                    break;
                case ScrollAmount.SmallIncrement:
                    this.DiagramOwner.Scroll(0, 5);
                    break;
                default:
                    break;
            }
        }
    }
}
