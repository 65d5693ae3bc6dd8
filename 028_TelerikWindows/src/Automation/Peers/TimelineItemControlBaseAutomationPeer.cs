/*
 * Exposes a timeline item control to UI Automation through the SelectionItem pattern, and turns
 * Select, AddToSelection and RemoveFromSelection into calls on the RadTimeline found as the
 * owner's visual ancestor. That ancestor is looked up again on each access, and the selection
 * methods use it without a null check, so they need the item to sit inside a RadTimeline in the
 * visual tree. The class name and localized control type come from the owner's runtime type, so
 * derived item controls report their own names.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Timeline;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Exposes TimelineItemControlBase functionality to UI Automation.
    /// </summary>
    public class TimelineItemControlBaseAutomationPeer : FrameworkElementAutomationPeer, ISelectionItemProvider
    {
        /// <summary>
        /// Initializes a new instance of the TimelineItemControlBaseAutomationPeer class.
        /// </summary>
        /// <param name="owner">The associated TimelineItemControlBase.</param>
        public TimelineItemControlBaseAutomationPeer(TimelineItemControlBase owner)
            : base(owner)
        {
        }

        /// <summary>
        /// FromElement only finds an existing peer and does not create one, so this is null when
        /// there is no RadTimeline ancestor or that timeline has no peer yet.
        /// </summary>
        IRawElementProviderSimple ISelectionItemProvider.SelectionContainer
        {
            get
            {
                RadTimeline timeline = this.OwningTimeline;
                if (timeline != null)
                {
                    AutomationPeer peer = UIElementAutomationPeer.FromElement(timeline);
                    if (peer != null)
                    {
                        return this.ProviderFromPeer(peer);
                    }
                }

                return null;
            }
        }

        bool ISelectionItemProvider.IsSelected
        {
            get
            {
                return this.OwningTimelineItemControl.IsSelected;
            }
        }

        internal TimelineItemControlBase OwningTimelineItemControl
        {
            get
            {
                return this.Owner as TimelineItemControlBase;
            }
        }

        internal RadTimeline OwningTimeline
        {
            get
            {
                return this.Owner.GetVisualParent<RadTimeline>();
            }
        }

        void ISelectionItemProvider.AddToSelection()
        {
            // An item that is already selected returns early, so repeated calls change nothing.
            if (this.OwningTimelineItemControl.IsSelected)
            {
                return;
            }

            // In Single mode, adding to a selection that is not empty throws
            // InvalidOperationException instead of replacing the current selection.
            if (this.OwningTimeline.SelectionMode == System.Windows.Controls.SelectionMode.Single && this.OwningTimeline.SelectedItem != null)
            {
                throw new InvalidOperationException("Operation Cannot Be Performed");
            }

            this.OwningTimeline.ChangeSelection(this.OwningTimelineItemControl);
        }

        void ISelectionItemProvider.RemoveFromSelection()
        {
            // Unselected items return early, so ChangeSelection is only reached for a selected
            // item: Multiple mode passes the item itself and every other mode passes null.
            if (!this.OwningTimelineItemControl.IsSelected)
            {
                return;
            }

            if (this.OwningTimeline.SelectionMode == System.Windows.Controls.SelectionMode.Multiple)
            {
                this.OwningTimeline.ChangeSelection(this.OwningTimelineItemControl);
            }
            else
            {
                this.OwningTimeline.ChangeSelection(null);
            }
        }

        void ISelectionItemProvider.Select()
        {
            // Clearing first drops any earlier selection before this item reaches ChangeSelection,
            // whatever the SelectionMode.
            this.OwningTimeline.ClearSelection();
            this.OwningTimeline.ChangeSelection(this.OwningTimelineItemControl);
        }

        /// <summary>
        /// Gets the pattern for the associated TimelineItemControlBase.
        /// </summary>
        /// <param name="patternInterface">The specified PatternInterface.</param>
        /// <returns>The pattern for the associated TimelineItemControlBase.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // Only SelectionItem is supported; every other pattern gets null rather than the base
            // implementation's answer.
            if (patternInterface == PatternInterface.SelectionItem)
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
            return this.Owner.GetType().Name;
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        /// <returns>Localized control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // The control type name is turned into readable words, e.g. a type named
            // TimelineFooBarControl becomes FooBarControl, then FooBar, then " Foo Bar" after a
            // space is inserted before each capital that starts a word, and finally "foo bar".
            // Regex.Replace removes every occurrence of Timeline and Control, not only a prefix or
            // suffix.
            string localized = this.Owner.GetType().Name;
            localized = Regex.Replace(localized, "Timeline", string.Empty);
            localized = Regex.Replace(localized, "Control", string.Empty);
            localized = Regex.Replace(localized, @"((?<=[a-z])[A-Z]|[A-Z](?=[a-z]))", " $1");
            return localized.Trim().ToLower();
        }

        /// <summary>
        /// Gets the AutomationControlType for the associated TimelineItemControlBase.
        /// </summary>
        /// <returns>The AutomationControlType for the associated TimelineItemControlBase.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }
    }
}
